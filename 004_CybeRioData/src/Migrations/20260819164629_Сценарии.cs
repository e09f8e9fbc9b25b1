using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    // Атрибуты — в 20260819164629_Сценарии.Designer.cs.
#if ПОВТОР
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260819164629_Сценарии")]
#endif
    public partial class Сценарии : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Сценарии",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Сценарии", x => x.Ид);
                });

            migrationBuilder.CreateTable(
                name: "ВопросыСценариев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Ключ = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Подпись = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Умолчание = table.Column<string>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ВопросыСценариев", x => x.Ид);
                    table.ForeignKey(
                        name: "FK_ВопросыСценариев_Сценарии_СценарийИд",
                        column: x => x.СценарийИд,
                        principalTable: "Сценарии",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ЗапускиСценариев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    ГруппаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Ответы = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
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

            migrationBuilder.CreateTable(
                name: "СтрокиСценариев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СценарийИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    СчётКудаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Вид = table.Column<int>(type: "INTEGER", nullable: false),
                    КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    МагазинИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СуммаФормула = table.Column<string>(type: "TEXT", maxLength: 400, nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    УчастникИд = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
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
                    table.ForeignKey(
                        name: "FK_СтрокиСценариев_Счета_СчётКудаИд",
                        column: x => x.СчётКудаИд,
                        principalTable: "Счета",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ВопросыСценариев_РевизияUtc",
                table: "ВопросыСценариев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ВопросыСценариев_СценарийИд",
                table: "ВопросыСценариев",
                column: "СценарийИд");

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
