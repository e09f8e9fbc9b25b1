using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260819164629_Сценарии")]
    public partial class Сценарии : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This table is the parent of the other three, so it must exist before any of them.
            // Their foreign keys on СценарийИд refer to it by name.
            migrationBuilder.CreateTable(
                name: "Сценарии",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Описание = table.Column<string>(type: "TEXT", nullable: true),
                    ТенантИд = table.Column<int>(type: "INTEGER", nullable: false),
                    Трекается = table.Column<bool>(type: "INTEGER", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдалёноUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ОбновлениеИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Ид is a Guid stored as TEXT, so the primary key compares strings in SQLite.
                    // Keys must keep one textual format throughout, or equal Guids will not match.
                    table.PrimaryKey("PK_Сценарии", x => x.Ид);
                });

            // Заголовок is capped at 60 characters and Вопрос at 200. These limits are part of the
            // model, since SQLite TEXT does not enforce maxLength by itself.
            migrationBuilder.CreateTable(
                name: "ВопросыСценариев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Индекс = table.Column<int>(type: "INTEGER", nullable: false),
                    Заголовок = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Вопрос = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Контекст = table.Column<string>(type: "TEXT", nullable: true),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдалёноUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ОбновлениеИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // A question belongs to exactly one scenario and is removed with it. Nothing
                    // here makes Индекс unique within a scenario, so two questions may share the
                    // same Индекс.
                    table.PrimaryKey("PK_ВопросыСценариев", x => x.Ид);
                    table.ForeignKey(
                        name: "FK_ВопросыСценариев_Сценарии_СценарийИд",
                        column: x => x.СценарийИд,
                        principalTable: "Сценарии",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // ЗаписанВремя is a DateOnly stored as TEXT and holds no time part. Ordering by it in
            // SQL follows the stored text form.
            migrationBuilder.CreateTable(
                name: "ЗапускиСценариев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    ЗаписанВремя = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ГруппаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Комментарий = table.Column<string>(type: "TEXT", nullable: true),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдалёноUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ОбновлениеИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ЗапускиСценариев", x => x.Ид);
                    table.ForeignKey(
                        name: "FK_ЗапускиСценариев_Сценарии_СценарийИд",
                        column: x => x.СценарийИд,
                        principalTable: "Сценарии",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // The three ВопросСчётаИд, ВопросСтатьиИд and ВопросСуммыИд columns are nullable Guids
            // with no foreign key. The database never checks that they name an existing question,
            // and deleting a question leaves them unchanged.
            migrationBuilder.CreateTable(
                name: "СтрокиСценариев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<int>(type: "INTEGER", nullable: false),
                    КоличествоСеансов = table.Column<int>(type: "INTEGER", nullable: false),
                    СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    СчётКудаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ВопросСчётаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ВопросСтатьиИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ВопросСуммыИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Сумма = table.Column<string>(type: "TEXT", maxLength: 400, nullable: false),
                    Комментарий = table.Column<string>(type: "TEXT", nullable: true),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдалёноUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ОбновлениеИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting a project keeps its planned lines and sets their ПроектИд to null.
                    // Deleting a budget category (Статьи) or an account (Счета) is refused while
                    // any line still points to it, so those lines must be removed or repointed
                    // first.
                    table.PrimaryKey("PK_СтрокиСценариев", x => x.Ид);
                    table.ForeignKey(
                        name: "FK_СтрокиСценариев_Проекты_ПроектИд",
                        column: x => x.ПроектИд,
                        principalTable: "Проекты",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_СтрокиСценариев_Статьи_СтатьяИд",
                        column: x => x.СтатьяИд,
                        principalTable: "Статьи",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                    // Of a line's links, only the one to its scenario cascades. Deleting a
                    // scenario row removes its lines, questions and runs in one step, while the
                    // Restrict keys here can still block that delete through the other tables.
                    table.ForeignKey(
                        name: "FK_СтрокиСценариев_Сценарии_СценарийИд",
                        column: x => x.СценарийИд,
                        principalTable: "Сценарии",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_СтрокиСценариев_Счета_СчётИд",
                        column: x => x.СчётИд,
                        principalTable: "Счета",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                    // СчётКудаИд points at Счета the same way СчётИд does, so one account can be
                    // referenced twice by the same line. Both keys use Restrict, and an account is
                    // only deletable once no line holds it on either side.
                    table.ForeignKey(
                        name: "FK_СтрокиСценариев_Счета_СчётКудаИд",
                        column: x => x.СчётКудаИд,
                        principalTable: "Счета",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                });

            // Every table gets an index on РевизияUtc, which serves range lookups by revision
            // time. A table added later in the same shape would need the same index to be queried
            // alike.
            migrationBuilder.CreateIndex(
                name: "IX_ВопросыСценариев_РевизияUtc",
                table: "ВопросыСценариев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ВопросыСценариев_СценарийИд",
                table: "ВопросыСценариев",
                column: "СценарийИд");

            // ГруппаИд is non-null with no foreign key, so its index only speeds lookups of runs
            // sharing a value. It does not make the value unique or check it.
            migrationBuilder.CreateIndex(
                name: "IX_ЗапускиСценариев_ГруппаИд",
                table: "ЗапускиСценариев",
                column: "ГруппаИд");

            migrationBuilder.CreateIndex(
                name: "IX_ЗапускиСценариев_РевизияUtc",
                table: "ЗапускиСценариев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ЗапускиСценариев_СценарийИд",
                table: "ЗапускиСценариев",
                column: "СценарийИд");

            // Each foreign-key column here gets its own index. That serves lookups from the parent
            // side, including the checks SQLite makes when a referenced project, category or
            // account is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_СтрокиСценариев_ПроектИд",
                table: "СтрокиСценариев",
                column: "ПроектИд");

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиСценариев_РевизияUtc",
                table: "СтрокиСценариев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиСценариев_СтатьяИд",
                table: "СтрокиСценариев",
                column: "СтатьяИд");

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиСценариев_СценарийИд",
                table: "СтрокиСценариев",
                column: "СценарийИд");

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиСценариев_СчётИд",
                table: "СтрокиСценариев",
                column: "СчётИд");

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиСценариев_СчётКудаИд",
                table: "СтрокиСценариев",
                column: "СчётКудаИд");

            migrationBuilder.CreateIndex(
                name: "IX_Сценарии_РевизияUtc",
                table: "Сценарии",
                column: "РевизияUtc");
        }
    }
}
