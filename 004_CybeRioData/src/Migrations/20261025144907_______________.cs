using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
#pragma warning disable CA1814 // Предпочитайте массивы массивов вместо многомерных массивов

namespace CybeRio.Data.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261025144907_ПитомцыЗанятия")]
    public partial class ПитомцыЗанятия : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no date type, so EF Core stores DateOnly as TEXT; ordering and range
            // filters rely on that ISO text sorting the same as the dates.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаПоступления",
                table: "Питомцы",
                type: "TEXT",
                nullable: true);

            // Money amounts (Задаток, Цена, ЦенаЗанятия, and Сумма and Стоимость below) are stored
            // as INTEGER longs; null means no value entered, which differs from 0.
            migrationBuilder.AddColumn<long>(
                name: "Задаток",
                table: "Питомцы",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Кому",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Куратор",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            // МатьИд, ОтецИд and ПомётИд are plain Guid columns with no foreign key here, so
            // deleting a parent or litter leaves these values pointing at nothing; readers must
            // tolerate a missing target.
            migrationBuilder.AddColumn<Guid>(
                name: "МатьИд",
                table: "Питомцы",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ОтецИд",
                table: "Питомцы",
                type: "TEXT",
                nullable: true);

            // Free-text father for a sire not kept in this table; it can coexist with ОтецИд since
            // nothing here makes them exclusive.
            migrationBuilder.AddColumn<string>(
                name: "ОтецЧужой",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Откуда",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ПомётИд",
                table: "Питомцы",
                type: "TEXT",
                nullable: true);

            // Required column added to a table that may already have rows, so existing animals
            // take the default 0; whatever enum value 0 maps to becomes their role after the
            // upgrade.
            migrationBuilder.AddColumn<int>(
                name: "Роль",
                table: "Питомцы",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Same as Роль: existing rows get status 0, so 0 must stay a meaningful value of the
            // enum.
            migrationBuilder.AddColumn<int>(
                name: "Статус",
                table: "Питомцы",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "Телефон",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 60,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "УКого",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Хозяин",
                table: "Питомцы",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "Цена",
                table: "Питомцы",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ЦенаЗанятия",
                table: "Питомцы",
                type: "INTEGER",
                nullable: true);

            // Paid sessions per animal. The cascade below removes them when the animal row is
            // deleted, so deleting an animal silently drops its session history.
            migrationBuilder.CreateTable(
                name: "ЗанятияПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    КоличествоРаз = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                    Комментарий = table.Column<string>(type: "TEXT", nullable: true),
                    ОбновленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СоздатьUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Запись = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ЗанятияПитомцев", x => x.Ид);
                    // Cascade on ПитомецИд; SQLite enforces it only while foreign keys are
                    // switched on for the connection.
                    table.ForeignKey(
                        name: "FK_ЗанятияПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Herd operations; Операция is an int enum with no default, so every insert must set
            // it.
            migrationBuilder.CreateTable(
                name: "ПоголовьеПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Операция = table.Column<int>(type: "INTEGER", nullable: false),
                    Доп = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    ОбновленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СоздатьUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Запись = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПоголовьеПитомцев", x => x.Ид);
                    table.ForeignKey(
                        name: "FK_ПоголовьеПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Produced goods. Количество is a decimal stored as TEXT in SQLite, so numeric
            // comparison or summing in SQL works on strings; КоличествоТекст holds a separate
            // display form up to 20 characters.
            migrationBuilder.CreateTable(
                name: "ПродукцияПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Вид = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Количество = table.Column<decimal>(type: "TEXT", nullable: false),
                    КоличествоТекст = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Стоимость = table.Column<long>(type: "INTEGER", nullable: false),
                    Покупателю = table.Column<string>(type: "TEXT", nullable: true),
                    ОбновленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СоздатьUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Запись = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПродукцияПитомцев", x => x.Ид);
                    table.ForeignKey(
                        name: "FK_ПродукцияПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // ПомётИд has no foreign key, so no index is created for it automatically; this one
            // serves litter lookups.
            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_ПомётИд",
                table: "Питомцы",
                column: "ПомётИд");

            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_Роль",
                table: "Питомцы",
                column: "Роль");

            // Composite key order matters: the index serves filters on ПитомецИд alone or
            // ПитомецИд with a date range, but not Дата alone. It also covers the foreign key, so
            // no separate ПитомецИд index is needed.
            migrationBuilder.CreateIndex(
                name: "IX_ЗанятияПитомцев_ПитомецИд_Дата",
                table: "ЗанятияПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            // РевизияUtc is nullable; rows with null are still indexed and sort first in SQLite,
            // which revision scans must account for.
            migrationBuilder.CreateIndex(
                name: "IX_ЗанятияПитомцев_РевизияUtc",
                table: "ЗанятияПитомцев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ПоголовьеПитомцев_ПитомецИд_Дата",
                table: "ПоголовьеПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            migrationBuilder.CreateIndex(
                name: "IX_ПоголовьеПитомцев_РевизияUtc",
                table: "ПоголовьеПитомцев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ПродукцияПитомцев_ПитомецИд_Дата",
                table: "ПродукцияПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            migrationBuilder.CreateIndex(
                name: "IX_ПродукцияПитомцев_РевизияUtc",
                table: "ПродукцияПитомцев",
                column: "РевизияUtc");
        }
    }
