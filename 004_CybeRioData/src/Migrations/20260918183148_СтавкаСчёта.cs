/*
 * Adds to the Счета table five nullable columns: ДеньНачисления, НачислятьРазВМесяцев,
 * СтавкаСотых, and two references, one to Статьи and one back to Счета itself. It also adds a
 * nullable reference from Повторения to Счета. Up adds the columns first, then their indexes, then
 * the foreign keys that use them. Down removes the same objects in the reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class СтавкаСчёта : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so existing rows simply get NULL and no default
            // value has to be supplied.
            migrationBuilder.AddColumn<int>(
                name: "ДеньНачисления",
                table: "Счета",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "НачислятьРазВМесяцев",
                table: "Счета",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "СтавкаСотых",
                table: "Счета",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "СтатьяНачисленияИд",
                table: "Счета",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "СчётНачисленияИд",
                table: "Счета",
                type: "TEXT",
                nullable: true);

            // NULL here means the Повторения row is not tied to any account.
            migrationBuilder.AddColumn<Guid>(
                name: "СтавкаСчётаИд",
                table: "Повторения",
                type: "TEXT",
                nullable: true);

            // Each new reference column gets a plain, non-unique index, so several rows may point
            // at the same target.
            migrationBuilder.CreateIndex(
                name: "IX_Счета_СтатьяНачисленияИд",
                table: "Счета",
                column: "СтатьяНачисленияИд");

            migrationBuilder.CreateIndex(
                name: "IX_Счета_СчётНачисленияИд",
                table: "Счета",
                column: "СчётНачисленияИд");

            migrationBuilder.CreateIndex(
                name: "IX_Повторения_СтавкаСчётаИд",
                table: "Повторения",
                column: "СтавкаСчётаИд");

            // With Cascade, deleting an account also deletes every Повторения row whose
            // СтавкаСчётаИд points at it. This differs from the two Счета references below, which
            // only get cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_Повторения_Счета_СтавкаСчётаИд",
                table: "Повторения",
                column: "СтавкаСчётаИд",
                principalTable: "Счета",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_Счета_Статьи_СтатьяНачисленияИд",
                table: "Счета",
                column: "СтатьяНачисленияИд",
                principalTable: "Статьи",
                principalColumn: "Ид",
                onDelete: ReferentialAction.SetNull);

            // This is a self-reference inside Счета. Deleting an account sets СчётНачисленияИд to
            // NULL on any account that pointed to it, instead of deleting those accounts.
            migrationBuilder.AddForeignKey(
                name: "FK_Счета_Счета_СчётНачисленияИд",
                table: "Счета",
                column: "СчётНачисленияИд",
                principalTable: "Счета",
                principalColumn: "Ид",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first, then indexes, then columns, so that no key or index still
            // refers to a column when that column is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Повторения_Счета_СтавкаСчётаИд",
                table: "Повторения");

            migrationBuilder.DropForeignKey(
                name: "FK_Счета_Статьи_СтатьяНачисленияИд",
                table: "Счета");

            migrationBuilder.DropForeignKey(
                name: "FK_Счета_Счета_СчётНачисленияИд",
                table: "Счета");

            migrationBuilder.DropIndex(
                name: "IX_Счета_СтатьяНачисленияИд",
                table: "Счета");

            migrationBuilder.DropIndex(
                name: "IX_Счета_СчётНачисленияИд",
                table: "Счета");

            migrationBuilder.DropIndex(
                name: "IX_Повторения_СтавкаСчётаИд",
                table: "Повторения");

            // Dropping these columns discards their stored values, so running Up again after Down
            // leaves every row with NULL in them.
            migrationBuilder.DropColumn(
                name: "ДеньНачисления",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "НачислятьРазВМесяцев",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "СтавкаСотых",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "СтатьяНачисленияИд",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "СчётНачисленияИд",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "СтавкаСчётаИд",
                table: "Повторения");
        }
    }
}
