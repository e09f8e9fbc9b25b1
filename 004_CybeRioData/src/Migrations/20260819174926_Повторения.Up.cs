/*
 * Replaces the rule and distribution tables with a single table of repetitions. It drops four
 * tables and renames the operation column that pointed to a rule so that it now points to a
 * repetition. It adds a nullable repetition date to operations and creates `Повторения` with a
 * nullable link to `Сценарии`. Indexes cover the operation pair and the repetition revision and
 * scenario columns. In this schema, Guid, date and string columns are stored as TEXT, while bool,
 * int and long columns are stored as INTEGER.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260819174926_Повторения")]
    public partial class Повторения : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nothing is copied out of the dropped tables before they go, so their rows are gone
            // once this step runs.
            migrationBuilder.DropTable(
                name: "СтрокиРаспределения");

            migrationBuilder.DropTable(
                name: "ШаблоныОпераций");

            migrationBuilder.DropTable(
                name: "Правила");

            migrationBuilder.DropTable(
                name: "Распределения");

            // A rename keeps the stored values, so operations that had `СозданаПравиломИд` keep
            // the same Guid under `ПовторениеИд`. This migration declares no foreign key on that
            // column.
            migrationBuilder.RenameColumn(
                name: "СозданаПравиломИд",
                table: "Операции",
                newName: "ПовторениеИд");

            // The column is nullable, so existing operations get null and need no backfill.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаПовторения",
                table: "Операции",
                type: "TEXT",
                nullable: true);

            // `Название` is the only string column with a length limit (200) and is required.
            // Nullable columns such as `ДатаОкончания`, `СколькоРаз`, `ПаузаДо` and the Guid links
            // may be left empty. `Сумма` is a long, and `Активно` and `СуммаУточняется` are bools
            // stored as integers.
            migrationBuilder.CreateTable(
                name: "Повторения",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Активно = table.Column<bool>(type: "INTEGER", nullable: false),
                    Вид = table.Column<int>(type: "INTEGER", nullable: false),
                    ДатаНачала = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ДатаОкончания = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ДеньМесяца = table.Column<int>(type: "INTEGER", nullable: false),
                    ДниНедели = table.Column<int>(type: "INTEGER", nullable: false),
                    ЗаведеноПо = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Каждые = table.Column<int>(type: "INTEGER", nullable: false),
                    КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    МагазинИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Месяц = table.Column<int>(type: "INTEGER", nullable: false),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    ОтветыСценария = table.Column<string>(type: "TEXT", nullable: true),
                    ПаузаДо = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Перенос = table.Column<int>(type: "INTEGER", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ПропущенныеДаты = table.Column<string>(type: "TEXT", nullable: true),
                    Расписание = table.Column<int>(type: "INTEGER", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СколькоРаз = table.Column<int>(type: "INTEGER", nullable: true),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                    СуммаУточняется = table.Column<bool>(type: "INTEGER", nullable: false),
                    СчётИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СчётКудаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // `Ид` alone is the key, so each repetition row is found by one Guid.
                    table.PrimaryKey("PK_Повторения", x => x.Ид);
                    // With SetNull, deleting a scenario keeps its repetitions and clears their
                    // `СценарийИд` instead of deleting them.
                    table.ForeignKey(
                        name: "FK_Повторения_Сценарии_СценарийИд",
                        column: x => x.СценарийИд,
                        principalTable: "Сценарии",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                });

            // With `ПовторениеИд` first, the index serves lookups by repetition alone as well as
            // by repetition and date together.
            migrationBuilder.CreateIndex(
                name: "IX_Операции_ПовторениеИд_ДатаПовторения",
                table: "Операции",
                columns: new[] { "ПовторениеИд", "ДатаПовторения" });

            // Indexes the revision time, so rows can be filtered or ordered by `РевизияUtc`
            // without a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_Повторения_РевизияUtc",
                table: "Повторения",
                column: "РевизияUtc");

            // Indexes the scenario link, which also backs the foreign key's SetNull updates when a
            // scenario is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Повторения_СценарийИд",
                table: "Повторения",
                column: "СценарийИд");
        }
    }
}
