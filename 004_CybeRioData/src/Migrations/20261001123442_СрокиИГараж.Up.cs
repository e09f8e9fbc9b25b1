/*
 * Schema migration for the SQLite database behind КонтекстБазы. Up adds two nullable columns to
 * Лоты and creates the СрокиАрестов table with an index; Down removes all three again.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261001123442_СрокиИГараж")]
    public partial class СрокиИГараж : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both new columns are nullable, so existing Лоты rows get NULL and no default value
            // is needed.
            migrationBuilder.AddColumn<string>(
                name: "Гараж",
                table: "Лоты",
                type: "TEXT",
                nullable: true);

            // decimal(18,2) keeps up to 18 digits, two after the point, for example
            // 1234567890123456.78.
            migrationBuilder.AddColumn<decimal>(
                name: "ПростроенныйГаражРублей",
                table: "Лоты",
                type: "decimal(18,2)",
                nullable: true);

            // Id is assigned by SQLite AUTOINCREMENT, and ДатаСрока is a nullable DateTime stored
            // as TEXT.
            migrationBuilder.CreateTable(
                name: "СрокиАрестов",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    СсылкаНаЛот = table.Column<string>(type: "TEXT", nullable: false),
                    ТипСрока = table.Column<string>(type: "TEXT", nullable: false),
                    ДатаСрока = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Описание = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_СрокиАрестов", x => x.Id);
                });

            // Only an index is created on СсылкаНаЛот; no foreign key is declared, so its values
            // are not checked against Лоты.
            migrationBuilder.CreateIndex(
                name: "IX_СрокиАрестов_СсылкаНаЛот",
                table: "СрокиАрестов",
                column: "СсылкаНаЛот");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index, so the index needs no separate drop.
            migrationBuilder.DropTable(
                name: "СрокиАрестов");

            migrationBuilder.DropColumn(
                name: "Гараж",
                table: "Лоты");

            migrationBuilder.DropColumn(
                name: "ПростроенныйГаражРублей",
                table: "Лоты");
        }
    }
}
