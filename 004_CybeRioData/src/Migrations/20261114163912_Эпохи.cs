/*
 * An Entity Framework Core migration that creates the Эпохи table with a Guid key, an 80-character
 * name, a start date, UTC timestamps for revision, creation and optional deletion, and a device
 * id; it then indexes the start and revision columns, and Down drops the whole table.
 */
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
public partial class Эпохи: Migration {
  /// <inheritdoc />
  protected override void Up(MigrationBuilder migrationBuilder) {
      // Every column, including the Guid, DateOnly and DateTime ones, is declared with column type
      // TEXT, and only УдаленоUtc accepts null.
      migrationBuilder.CreateTable(
          name: "Эпохи",
          columns: table => new
          {
              Ид = table.Column<Guid>(type: "TEXT", nullable: false),
              Название = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
              Начало = table.Column<DateOnly>(type: "TEXT", nullable: false),
              РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
              СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
              УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
              УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
          },
          constraints: table =>
          {
              // The key covers Ид alone, so each row needs its own Guid.
              table.PrimaryKey("PK_Эпохи", x => x.Ид);
          });

      // This index is not unique, so several epochs may share one start date.
      migrationBuilder.CreateIndex(
          name: "IX_Эпохи_Начало",
          table: "Эпохи",
          column: "Начало");

      // Indexing РевизияUtc lets queries filter or sort by revision time without scanning the
      // whole table.
      migrationBuilder.CreateIndex(
          name: "IX_Эпохи_РевизияUtc",
          table: "Эпохи",
          column: "РевизияUtc");
  }

  /// <inheritdoc />
  protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropTable(name: "Эпохи");
}
