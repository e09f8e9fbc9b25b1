/*
 * EF Core migration that adds two nullable columns, ДеньМесяца and ОтложеноДо, to the Сроки table,
 * and drops both on rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261031141620_ОтложенныйПлатёж")]
    public partial class ОтложенныйПлатёж : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows in Сроки stay valid without a default value.
            migrationBuilder.AddColumn<int>(
                name: "ДеньМесяца",
                table: "Сроки",
                type: "INTEGER",
                nullable: true);

            // The DateOnly value is kept in a TEXT column, so it is stored and read back as text.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ОтложеноДо",
                table: "Сроки",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values written to them since Up ran.
            migrationBuilder.DropColumn(
                name: "ДеньМесяца",
                table: "Сроки");

            migrationBuilder.DropColumn(
                name: "ОтложеноДо",
                table: "Сроки");
        }
    }
}
