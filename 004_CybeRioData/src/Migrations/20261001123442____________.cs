using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    #pragma warning disable CA1861
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261001123442_СрокиИГараж")]
    public partial class СрокиИГараж : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Tables are created parent first: Машины before ПробегМашин and Сроки, and Сроки
            // before ОтметкиСроков, so every foreign key names a table that already exists. Машины
            // also points at Проекты and Счета, which this migration does not create, so they must
            // exist before it runs.
            migrationBuilder.CreateTable(
                name: "Машины",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Имя = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    ГосударственныйНомер = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СчётИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Заметка = table.Column<string>(type: "TEXT", nullable: true),
                    Архив = table.Column<bool>(type: "INTEGER", nullable: false),
                    ПорядокОтображения = table.Column<int>(type: "INTEGER", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаСоздания = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаУдаления = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ПользовательИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Ид is a Guid stored as TEXT rather than a number the database generates, so
                    // a client can create the id before the row reaches the database.
                    table.PrimaryKey("PK_Машины", x => x.Ид);
                    // Deleting a project or an account leaves the car in place and sets its link
                    // to null, which is why both link columns are nullable.
                    table.ForeignKey(
                        name: "FK_Машины_Проекты_ПроектИд",
                        column: x => x.ПроектИд,
                        principalTable: "Проекты",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Машины_Счета_СчётИд",
                        column: x => x.СчётИд,
                        principalTable: "Счета",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                });

            migrationBuilder.CreateTable(
                name: "ПробегМашин",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    МашинаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Пробег = table.Column<long>(type: "INTEGER", nullable: false),
                    Заметка = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаСоздания = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаУдаления = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ПользовательИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПробегМашин", x => x.Ид);
                    // Readings belong to one car: МашинаИд is required and deleting the car
                    // deletes its readings. Пробег is a long stored as an SQLite INTEGER.
                    table.ForeignKey(
                        name: "FK_ПробегМашин_Машины_МашинаИд",
                        column: x => x.МашинаИд,
                        principalTable: "Машины",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each period column is nullable on its own, so a deadline may repeat by months, by
            // days, by kilometres or by any mix of these. ПредупреждатьЗаДней is required, so
            // every deadline stores a warning lead time, even if it is zero.
            migrationBuilder.CreateTable(
                name: "Сроки",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Имя = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Вид = table.Column<int>(type: "INTEGER", nullable: false),
                    МашинаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ПодсказкаНачальнойДаты = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ПериодМесяцев = table.Column<int>(type: "INTEGER", nullable: true),
                    ПериодДней = table.Column<int>(type: "INTEGER", nullable: true),
                    ПериодКмМашины = table.Column<long>(type: "INTEGER", nullable: true),
                    ПредупреждатьЗаДней = table.Column<int>(type: "INTEGER", nullable: false),
                    СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Заметка = table.Column<string>(type: "TEXT", nullable: true),
                    Архив = table.Column<bool>(type: "INTEGER", nullable: false),
                    ПорядокОтображения = table.Column<int>(type: "INTEGER", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаСоздания = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаУдаления = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ПользовательИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Сроки", x => x.Ид);
                    // A deadline outlives its car: deleting the car only clears МашинаИд. A
                    // deadline with no car is still valid, and so is one with neither a car nor a
                    // budget item.
                    table.ForeignKey(
                        name: "FK_Сроки_Машины_МашинаИд",
                        column: x => x.МашинаИд,
                        principalTable: "Машины",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Сроки_Статьи_СтатьяИд",
                        column: x => x.СтатьяИд,
                        principalTable: "Статьи",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                });

            // Each mark stores the date and mileage it was planned for and the next date and
            // mileage. The next due point can be read from the latest mark without replaying the
            // whole history. All four values are nullable because a deadline may track only dates
            // or only mileage.
            migrationBuilder.CreateTable(
                name: "ОтметкиСроков",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СрокИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Пробег = table.Column<long>(type: "INTEGER", nullable: true),
                    ПлановаяДата = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ПлановыйПробег = table.Column<long>(type: "INTEGER", nullable: true),
                    СледующаяДата = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    СледующийПробег = table.Column<long>(type: "INTEGER", nullable: true),
                    Заметка = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаСоздания = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаУдаления = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ПользовательИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ОтметкиСроков", x => x.Ид);
                    // Marks cannot outlive their deadline: deleting the deadline deletes all of
                    // its marks.
                    table.ForeignKey(
                        name: "FK_ОтметкиСроков_Сроки_СрокИд",
                        column: x => x.СрокИд,
                        principalTable: "Сроки",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Машины_ПроектИд",
                table: "Машины",
                column: "ПроектИд");

            // Every table has a РевизияUtc column and an index on it, so rows changed after a
            // given moment can be found for syncing. ДатаУдаления is nullable and marks a soft
            // delete, so deleted rows still exist and can still be synced.
            migrationBuilder.CreateIndex(
                name: "IX_Машины_РевизияUtc",
                table: "Машины",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Машины_СчётИд",
                table: "Машины",
                column: "СчётИд");

            migrationBuilder.CreateIndex(
                name: "IX_ОтметкиСроков_РевизияUtc",
                table: "ОтметкиСроков",
                column: "РевизияUtc");

            // The composite key (СрокИд, Дата) serves both the foreign-key lookup and the
            // per-deadline history in date order, so there is no separate index on СрокИд. The
            // index is not unique, so two marks on the same date are allowed.
            migrationBuilder.CreateIndex(
                name: "IX_ОтметкиСроков_СрокИд_Дата",
                table: "ОтметкиСроков",
                columns: new[] { "СрокИд", "Дата" });

            // Like the index on marks, (МашинаИд, Дата) lets a car's readings be fetched in date
            // order, and it also covers the cascade lookup on МашинаИд.
            migrationBuilder.CreateIndex(
                name: "IX_ПробегМашин_МашинаИд_Дата",
                table: "ПробегМашин",
                columns: new[] { "МашинаИд", "Дата" });

            migrationBuilder.CreateIndex(
                name: "IX_ПробегМашин_РевизияUtc",
                table: "ПробегМашин",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Сроки_МашинаИд",
                table: "Сроки",
                column: "МашинаИд");

            migrationBuilder.CreateIndex(
                name: "IX_Сроки_РевизияUtc",
                table: "Сроки",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Сроки_СтатьяИд",
                table: "Сроки",
                column: "СтатьяИд");
        }
    }
}
