/*
 * Adds to table "Сроки" two nullable columns, "Сумма" and "СчётИд", indexes "СчётИд" and makes it
 * a foreign key to "Счета"."Ид"; Down undoes these steps in reverse order.
 */
using System;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261031130916_НапоминаниеОПлатеже")]
    public partial class НапоминаниеОПлатеже : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid with no value filled in.
            migrationBuilder.AddColumn<long>(
                name: "Сумма",
                table: "Сроки",
                type: "INTEGER",
                nullable: true);

            // A Guid held in a TEXT column, nullable so a row need not point at any row of
            // "Счета".
            migrationBuilder.AddColumn<Guid>(
                name: "СчётИд",
                table: "Сроки",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Сроки_СчётИд",
                table: "Сроки",
                column: "СчётИд");

            // SetNull clears "СчётИд" instead of deleting the "Сроки" row when its referenced
            // "Счета" row is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Сроки_Счета_СчётИд",
                table: "Сроки",
                column: "СчётИд",
                principalTable: "Счета",
                principalColumn: "Ид",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first, before the index and column it depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_Сроки_Счета_СчётИд",
                table: "Сроки");

            migrationBuilder.DropIndex(
                name: "IX_Сроки_СчётИд",
                table: "Сроки");

            migrationBuilder.DropColumn(
                name: "Сумма",
                table: "Сроки");

            migrationBuilder.DropColumn(
                name: "СчётИд",
                table: "Сроки");
        }
    }
}
