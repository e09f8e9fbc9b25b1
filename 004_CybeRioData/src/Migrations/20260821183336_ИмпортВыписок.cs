/*
 * Up adds a nullable ОтпечатокИмпорта text column to Операции and creates the ПамятьИмпорта table,
 * whose rows pair a required Ключ of up to 300 characters with a required СтатьяИд pointing at
 * Статьи. It then adds non-unique indexes on the new column and on three ПамятьИмпорта columns.
 * Down undoes these changes, dropping the table, then the index, then the column.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ИмпортВыписок : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing Операции rows get null and need no default
            // value.
            migrationBuilder.AddColumn<string>(
                name: "ОтпечатокИмпорта",
                table: "Операции",
                type: "TEXT",
                maxLength: 64,
                nullable: true);

            migrationBuilder.CreateTable(
                name: "ПамятьИмпорта",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Ключ = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПамятьИмпорта", x => x.Ид);
                    // Cascade means deleting a Статьи row also deletes every ПамятьИмпорта row
                    // that refers to it.
                    table.ForeignKey(
                        name: "FK_ПамятьИмпорта_Статьи_СтатьяИд",
                        column: x => x.СтатьяИд,
                        principalTable: "Статьи",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index is not unique, so several operations may share the same ОтпечатокИмпорта
            // value, and any number may have null.
            migrationBuilder.CreateIndex(
                name: "IX_Операции_ОтпечатокИмпорта",
                table: "Операции",
                column: "ОтпечатокИмпорта");

            // This index is also not unique, so the same Ключ may appear in more than one row.
            migrationBuilder.CreateIndex(
                name: "IX_ПамятьИмпорта_Ключ",
                table: "ПамятьИмпорта",
                column: "Ключ");

            migrationBuilder.CreateIndex(
                name: "IX_ПамятьИмпорта_РевизияUtc",
                table: "ПамятьИмпорта",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ПамятьИмпорта_СтатьяИд",
                table: "ПамятьИмпорта",
                column: "СтатьяИд");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ПамятьИмпорта");

            // The index must be dropped before its column, since SQLite will not drop a column
            // that an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_Операции_ОтпечатокИмпорта",
                table: "Операции");

            migrationBuilder.DropColumn(
                name: "ОтпечатокИмпорта",
                table: "Операции");
        }
    }
}
