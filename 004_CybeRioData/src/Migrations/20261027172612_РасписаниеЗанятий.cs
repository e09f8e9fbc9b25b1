using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    // Атрибуты — в 20261027172612_РасписаниеЗанятий.Designer.cs.
#if ПОВТОР
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261027172612_РасписаниеЗанятий")]
#endif
    public partial class РасписаниеЗанятий : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so rows that already exist keep working without a schedule.
            migrationBuilder.AddColumn<string>(
                name: "Расписание",
                table: "ЗанятияСемьи",
                type: "TEXT",
                nullable: true);

            // SQLite has no date type, so the DateOnly value is stored as TEXT. Nullable, like the
            // schedule column, so existing rows need no default value.
            migrationBuilder.AddColumn<DateOnly>(
                name: "РасписаниеС",
                table: "ЗанятияСемьи",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column in SQLite may make EF Core rebuild the table, and any schedule
            // data is lost.
            migrationBuilder.DropColumn(
                name: "Расписание",
                table: "ЗанятияСемьи");

            migrationBuilder.DropColumn(
                name: "РасписаниеС",
                table: "ЗанятияСемьи");
        }
    }
}
