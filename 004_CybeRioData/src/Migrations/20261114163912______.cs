#nullable disable
#pragma warning disable CA1814 // Предпочитайте многомерные массивы jagged-массивам

namespace CybeRio.Data.Migrations;

using System;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <summary>
/// Добавляет таблицу «Эпохи» для каталога именованных периодов хронологии.
/// </summary>
[DbContext(typeof(КонтекстБазы))]
[Migration("20261114163912_Эпохи")]
public class Эпохи: Migration {
  /// <inheritdoc />
  protected override void Up(MigrationBuilder migrationBuilder) {
    // SQLite has no native Guid or date types, so every such column is stored as TEXT, and sorting
    // and comparison follow EF Core's text format. A null УдалёнUtc marks a row as not deleted.
    // Наименование is required and limited to 80 characters.
    _ = migrationBuilder.CreateTable(
      name: "Эпохи",
      columns: table => new {
        Ид = table.Column<Guid>(type: "TEXT", nullable: false),
        Начало = table.Column<DateOnly>(type: "TEXT", nullable: false),
        Наименование = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
        СозданUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
        РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
        УдалёнUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
        ТокенСервера = table.Column<Guid>(type: "TEXT", nullable: false)
      },
      constraints: table => table.PrimaryKey("PK_Эпохи", x => x.Ид));
    // The rollback drops the whole table, which also removes both indexes, so no separate
    // DropIndex is needed.
    _ = migrationBuilder.CreateIndex(name: "IX_Эпохи_Начало", table: "Эпохи", column: "Начало");
    _ = migrationBuilder.CreateIndex(name: "IX_Эпохи_РевизияUtc", table: "Эпохи", column: "РевизияUtc");
  }

  /// <inheritdoc />
  protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropTable(name: "Эпохи");
}
