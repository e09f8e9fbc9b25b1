/*
 * Adds a nullable ОбщаяСтатьяИд column to Операции, indexes it, and links it to Статьи.Ид with
 * restricted deletion. Down undoes these steps in reverse order.
 */
namespace CybeRio.Data.Migrations;

using System;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class ОбщаяСтатьяЗаписи : Migration {
  /// <inheritdoc />
  protected override void Up(MigrationBuilder migrationBuilder) {
    // The column is nullable, so existing rows get null and need no default value.
    migrationBuilder.AddColumn<Guid>(
        name: "ОбщаяСтатьяИд",
        table: "Операции",
        type: "TEXT",
        nullable: true);

    migrationBuilder.CreateIndex(
        name: "IX_Операции_ОбщаяСтатьяИд",
        table: "Операции",
        column: "ОбщаяСтатьяИд");

    // Restrict makes deleting a Статьи row fail while any operation still references it, rather
    // than cascading.
    migrationBuilder.AddForeignKey(
        name: "FK_Операции_Статьи_ОбщаяСтатьяИд",
        table: "Операции",
        column: "ОбщаяСтатьяИд",
        principalTable: "Статьи",
        principalColumn: "Ид",
        onDelete: ReferentialAction.Restrict);
  }

  /// <inheritdoc />
  protected override void Down(MigrationBuilder migrationBuilder) {
    // The foreign key is dropped first because the index and the column it depends on cannot go
    // while it exists.
    migrationBuilder.DropForeignKey(
        name: "FK_Операции_Статьи_ОбщаяСтатьяИд",
        table: "Операции");

    migrationBuilder.DropIndex(
        name: "IX_Операции_ОбщаяСтатьяИд",
        table: "Операции");

    migrationBuilder.DropColumn(
        name: "ОбщаяСтатьяИд",
        table: "Операции");
  }
}
