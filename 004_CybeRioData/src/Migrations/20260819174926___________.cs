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
            // Allocation lines are dropped before the allocations table, and templates and rules
            // before it too, so that no remaining table still references one being dropped.
            migrationBuilder.DropTable(
                name: "СтрокиРаспределения");

            migrationBuilder.DropTable(
                name: "ШаблоныОпераций");

            migrationBuilder.DropTable(
                name: "Правила");

            migrationBuilder.DropTable(
                name: "Распределения");

            // Renaming keeps existing values, so rows that held the old rule id now carry that
            // same id as a recurrence id; no foreign key is declared on this column, so such ids
            // need not match any row in the new table.
            migrationBuilder.RenameColumn(
                name: "СозданаПравиломИд",
                table: "Операции",
                newName: "ПовторениеИд");

            // Nullable so existing transactions, and ones entered by hand, have no recurrence
            // date.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаПовторения",
                table: "Операции",
                type: "TEXT",
                nullable: true);

            // Dates are stored as TEXT and the amount as a 64-bit INTEGER, so sums are whole units
            // with no floating-point rounding; booleans are stored as INTEGER.
            migrationBuilder.CreateTable(
                name: "Повторения",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Описание = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Приостановлено = table.Column<bool>(type: "INTEGER", nullable: false),
                    ПриостановленоДо = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ВидПериодичности = table.Column<int>(type: "INTEGER", nullable: false),
                    Интервал = table.Column<int>(type: "INTEGER", nullable: false),
                    ДеньНедели = table.Column<int>(type: "INTEGER", nullable: false),
                    ДеньМесяца = table.Column<int>(type: "INTEGER", nullable: false),
                    Месяц = table.Column<int>(type: "INTEGER", nullable: false),
                    СдвигВыходных = table.Column<int>(type: "INTEGER", nullable: false),
                    ДатаНачала = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ДатаКонца = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ЧислоПовторений = table.Column<int>(type: "INTEGER", nullable: true),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Получатель = table.Column<string>(type: "TEXT", nullable: true),
                    ВидОперации = table.Column<int>(type: "INTEGER", nullable: false),
                    СчётИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СчётПолучателяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    КатегорияИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    КонтрагентИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ВалютаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                    Автопроводка = table.Column<bool>(type: "INTEGER", nullable: false),
                    Комментарий = table.Column<string>(type: "TEXT", nullable: true),
                    ДатаПоследнегоПовторения = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Метки = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Повторения", x => x.Ид);
                    // Deleting a scenario keeps its recurrences and clears their scenario id
                    // rather than removing them.
                    table.ForeignKey(
                        name: "FK_Повторения_Сценарии_СценарийИд",
                        column: x => x.СценарийИд,
                        principalTable: "Сценарии",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                });

            // Composite index on recurrence id then date lets a lookup find whether a given
            // recurrence already produced a transaction for a given date without scanning all
            // transactions.
            migrationBuilder.CreateIndex(
                name: "IX_Операции_ПовторениеИд_ДатаПовторения",
                table: "Операции",
                columns: new[] { "ПовторениеИд", "ДатаПовторения" });

            // Index on the revision timestamp supports finding records changed after a given time.
            migrationBuilder.CreateIndex(
                name: "IX_Повторения_РевизияUtc",
                table: "Повторения",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Повторения_СценарийИд",
                table: "Повторения",
                column: "СценарийИд");
        }
    }
}
