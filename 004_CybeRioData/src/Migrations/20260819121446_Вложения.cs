/*
 * Lets a row in Вложения reference a project or an account, not just an operation. Up makes
 * ОперацияИд nullable, adds nullable ПроектИд and СчётИд columns, indexes both, and adds foreign
 * keys to Проекты and Счета that cascade on delete. Down undoes these steps in reverse order and
 * makes ОперацияИд required again. The Designer partial records the resulting model, in which
 * Вложение has three optional, cascading links.
 */
#nullable disable

namespace CybeRio.Data.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using CybeRio.Data;

    public partial class Вложения : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ОперацияИд must become nullable so that a row linked only to a project or account
            // can be stored; its existing index and key are left as they are.
            migrationBuilder.AlterColumn<Guid>(
                name: "ОперацияИд",
                table: "Вложения",
                type: "TEXT",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "TEXT");

            migrationBuilder.AddColumn<Guid>(
                name: "ПроектИд",
                table: "Вложения",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "СчётИд",
                table: "Вложения",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Вложения_ПроектИд",
                table: "Вложения",
                column: "ПроектИд");

            migrationBuilder.CreateIndex(
                name: "IX_Вложения_СчётИд",
                table: "Вложения",
                column: "СчётИд");

            // With Cascade, deleting a Проекты row also deletes every Вложения row whose ПроектИд
            // points to it; the Счета key below behaves the same way.
            migrationBuilder.AddForeignKey(
                name: "FK_Вложения_Проекты_ПроектИд",
                table: "Вложения",
                column: "ПроектИд",
                principalTable: "Проекты",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_Вложения_Счета_СчётИд",
                table: "Вложения",
                column: "СчётИд",
                principalTable: "Счета",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first, since a column still used by a constraint cannot be
            // dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Вложения_Проекты_ПроектИд",
                table: "Вложения");

            migrationBuilder.DropForeignKey(
                name: "FK_Вложения_Счета_СчётИд",
                table: "Вложения");

            migrationBuilder.DropIndex(
                name: "IX_Вложения_ПроектИд",
                table: "Вложения");

            migrationBuilder.DropIndex(
                name: "IX_Вложения_СчётИд",
                table: "Вложения");

            migrationBuilder.DropColumn(
                name: "ПроектИд",
                table: "Вложения");

            migrationBuilder.DropColumn(
                name: "СчётИд",
                table: "Вложения");

            // Rows whose ОперацияИд is null at this point are given this default when the column
            // becomes required again.
            migrationBuilder.AlterColumn<Guid>(
                name: "ОперацияИд",
                table: "Вложения",
                type: "TEXT",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "TEXT",
                oldNullable: true);
        }
    }
}
