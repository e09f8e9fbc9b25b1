/*
 * Extends an existing database schema with pet records. It adds two nullable columns to Сроки,
 * creates the pet table with optional links to Магазины and Проекты, and creates a weight-history
 * table owned by each pet and a standalone image table. It then adds indexes and finally links
 * Сроки to the pets. Guids and dates are stored as TEXT, booleans and enum-like integers as
 * INTEGER.
 */
using System;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261025050039_Питомцы")]
    public partial class Питомцы : Migration
    {
        /// <summary>
        /// Steps run in order, so each table named as a principal must exist before a foreign key
        /// points at it. That is why Питомцы is created before ВесПитомцев, and why the Сроки
        /// foreign key comes last.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both new Сроки columns are nullable, so rows already in the table take null and no
            // default value is needed.
            migrationBuilder.AddColumn<int>(
                name: "КаждыеДней",
                table: "Сроки",
                type: "INTEGER",
                nullable: true);

            // The column is added here, but its foreign key to Питомцы is only added at the end,
            // after that table exists.
            migrationBuilder.AddColumn<Guid>(
                name: "ПитомецИд",
                table: "Сроки",
                type: "TEXT",
                nullable: true);

            // The table has only its own key and no foreign key, so nothing in the schema ties an
            // image row to a pet or removes it with one.
            migrationBuilder.CreateTable(
                name: "КартинкиПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Данные = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_КартинкиПитомцев", x => x.Ид);
                });

            // Non-null columns such as Количество and Выбытие need no default because the table
            // starts empty. The maxLength values only set declared lengths on TEXT columns.
            migrationBuilder.CreateTable(
                name: "Питомцы",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    КлиникаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Вид = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Выбытие = table.Column<int>(type: "INTEGER", nullable: false),
                    ДатаВыбытия = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ДатаРождения = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Количество = table.Column<int>(type: "INTEGER", nullable: false),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Окрас = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    Пол = table.Column<int>(type: "INTEGER", nullable: false),
                    Порода = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РождениеПримерно = table.Column<bool>(type: "INTEGER", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Чип = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Питомцы", x => x.Ид);
                    // With SetNull, deleting a Магазины or Проекты row keeps the pet and clears
                    // the matching reference column. This is why КлиникаИд and ПроектИд must be
                    // nullable.
                    table.ForeignKey(
                        name: "FK_Питомцы_Магазины_КлиникаИд",
                        column: x => x.КлиникаИд,
                        principalTable: "Магазины",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Питомцы_Проекты_ПроектИд",
                        column: x => x.ПроектИд,
                        principalTable: "Проекты",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                });

            // Weight is held as a whole number of grams in a 64-bit column, and each row requires
            // an owning pet.
            migrationBuilder.CreateTable(
                name: "ВесПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Граммы = table.Column<long>(type: "INTEGER", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ВесПитомцев", x => x.Ид);
                    // With Cascade, deleting a pet row also deletes all of its weight rows.
                    table.ForeignKey(
                        name: "FK_ВесПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the new reference column so lookups of Сроки rows by pet, and the SetNull
            // pass when a pet is deleted, do not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_Сроки_ПитомецИд",
                table: "Сроки",
                column: "ПитомецИд");

            // The composite key order puts ПитомецИд first. The index therefore serves lookups by
            // pet alone, which includes the cascade delete, and lookups by pet and date range.
            migrationBuilder.CreateIndex(
                name: "IX_ВесПитомцев_ПитомецИд_Дата",
                table: "ВесПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            // Indexes on РевизияUtc support queries that filter or sort rows by revision time in
            // ВесПитомцев and Питомцы.
            migrationBuilder.CreateIndex(
                name: "IX_ВесПитомцев_РевизияUtc",
                table: "ВесПитомцев",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_КлиникаИд",
                table: "Питомцы",
                column: "КлиникаИд");

            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_ПроектИд",
                table: "Питомцы",
                column: "ПроектИд");

            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_РевизияUtc",
                table: "Питомцы",
                column: "РевизияUtc");

            // Added only after Питомцы exists. Deleting a pet then clears ПитомецИд in its Сроки
            // rows and keeps those rows.
            migrationBuilder.AddForeignKey(
                name: "FK_Сроки_Питомцы_ПитомецИд",
                table: "Сроки",
                column: "ПитомецИд",
                principalTable: "Питомцы",
                principalColumn: "Ид",
                onDelete: ReferentialAction.SetNull);
        }
    }
}
