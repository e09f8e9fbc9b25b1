/*
 * Schema migration whose Up adds two nullable text columns to ЛюдиСемьи and ties КонтактИд to
 * Контакты through an index and a foreign key; Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <summary>
    /// Добавляет связи с учениками в таблицу ЛюдиСемьи:
    /// поля КонтактИд (Guid, FK на Контакты.Ид) и Телефон,
    /// а также индекс и внешний ключ.
    /// </summary>
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261027150630_СемьяУченики")]
    public partial class СемьяУченики : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so rows already in ЛюдиСемьи get a null link, and so the SetNull delete
            // rule below has a value to write.
            migrationBuilder.AddColumn<Guid>(
                name: "КонтактИд",
                table: "ЛюдиСемьи",
                type: "TEXT",
                nullable: true);

            // Телефон gets no index or constraint; it is plain optional text.
            migrationBuilder.AddColumn<string>(
                name: "Телефон",
                table: "ЛюдиСемьи",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_ЛюдиСемьи_КонтактИд",
                table: "ЛюдиСемьи",
                column: "КонтактИд");

            // Deleting a Контакты row sets КонтактИд to null in the family rows that point to it,
            // instead of deleting those rows.
            migrationBuilder.AddForeignKey(
                name: "FK_ЛюдиСемьи_Контакты_КонтактИд",
                table: "ЛюдиСемьи",
                column: "КонтактИд",
                principalTable: "Контакты",
                principalColumn: "Ид",
                onDelete: ReferentialAction.SetNull);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and the index are removed before the column they reference, mirroring
            // Up backwards.
            migrationBuilder.DropForeignKey(
                name: "FK_ЛюдиСемьи_Контакты_КонтактИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropIndex(
                name: "IX_ЛюдиСемьи_КонтактИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropColumn(
                name: "КонтактИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropColumn(
                name: "Телефон",
                table: "ЛюдиСемьи");
        }
    }
}
