using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CybeRio.Data.Migrations
{
    // Атрибуты — в 20261114143734_БанкИСрокВклада.Designer.cs.
#if ПОВТОР
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261114143734_БанкИСрокВклада")]
#endif
    public partial class БанкИСрокВклада : Migration
    {
        /// <summary>
        /// Both columns are nullable, so existing account rows need no default and keep null for
        /// bank and end date after the change.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "Банк",
                table: "Счета",
                type: "TEXT",
                maxLength: 100,
                nullable: true);

            // SQLite has no date type; EF Core stores DateOnly as TEXT.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаОкончания",
                table: "Счета",
                type: "TEXT",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any bank names and end dates already saved.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Банк",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "ДатаОкончания",
                table: "Счета");
        }
    }
}
