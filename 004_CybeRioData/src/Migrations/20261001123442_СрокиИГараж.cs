/*
 * Up adds four tables and then indexes them: Машины, its mileage log ПробегМашин, Сроки, and the
 * ОтметкиСроков rows that hang off each Сроки row. The tables are created in dependency order,
 * because each foreign key needs its target table to exist first. Машины comes before the two
 * tables that point at it, and Сроки comes before ОтметкиСроков. Проекты, Счета and Статьи must
 * already be in the schema when this runs. Every table has Ид, РевизияUtc, СозданоUtc, УдаленоUtc
 * and УстройствоИд, and each gets an index on РевизияUtc.
 */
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
            // Guids and dates are stored as TEXT, and booleans and numbers as INTEGER. Архивная is
            // a required flag, while УдаленоUtc is a separate nullable timestamp, so one can be
            // set without the other.
            migrationBuilder.CreateTable(
                name: "Машины",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СчётИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Архивная = table.Column<bool>(type: "INTEGER", nullable: false),
                    Госномер = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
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
                    table.PrimaryKey("PK_Машины", x => x.Ид);
                    // SetNull here and on the Счета key below means that deleting a project or an
                    // account only clears this column, and the car row stays.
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

            // Each mileage reading belongs to exactly one car, because МашинаИд is required here,
            // unlike in Сроки.
            migrationBuilder.CreateTable(
                name: "ПробегМашин",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    МашинаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Км = table.Column<long>(type: "INTEGER", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПробегМашин", x => x.Ид);
                    // Cascade means that deleting a Машины row also deletes all of its ПробегМашин
                    // rows.
                    table.ForeignKey(
                        name: "FK_ПробегМашин_Машины_МашинаИд",
                        column: x => x.МашинаИд,
                        principalTable: "Машины",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // МашинаИд and СтатьяИд are both optional, so a Сроки row can exist with no car and no
            // Статьи link. ДействуетДо, КаждыеКм, КаждыеМесяцев and СледующийКм are all nullable
            // while ЗаДней is required, so a row may hold date values, kilometre values, both or
            // neither.
            migrationBuilder.CreateTable(
                name: "Сроки",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    МашинаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                    Вид = table.Column<int>(type: "INTEGER", nullable: false),
                    ДействуетДо = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ЗаДней = table.Column<int>(type: "INTEGER", nullable: false),
                    КаждыеКм = table.Column<int>(type: "INTEGER", nullable: true),
                    КаждыеМесяцев = table.Column<int>(type: "INTEGER", nullable: true),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СледующийКм = table.Column<long>(type: "INTEGER", nullable: true),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Сроки", x => x.Ид);
                    // SetNull means that deleting a car keeps its Сроки rows and only sets their
                    // МашинаИд to null. This differs from the Cascade on ПробегМашин above.
                    table.ForeignKey(
                        name: "FK_Сроки_Машины_МашинаИд",
                        column: x => x.МашинаИд,
                        principalTable: "Машины",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a Статьи row likewise clears СтатьяИд and leaves the Сроки row in
                    // place.
                    table.ForeignKey(
                        name: "FK_Сроки_Статьи_СтатьяИд",
                        column: x => x.СтатьяИд,
                        principalTable: "Статьи",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.SetNull);
                });

            // Each mark holds paired before and after values next to its required Дата: БылоДо and
            // СталоДо for dates, БылоКм and СталоКм for kilometres. All four may be null.
            migrationBuilder.CreateTable(
                name: "ОтметкиСроков",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    СрокИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    БылоДо = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    БылоКм = table.Column<long>(type: "INTEGER", nullable: true),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Км = table.Column<long>(type: "INTEGER", nullable: true),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СталоДо = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    СталоКм = table.Column<long>(type: "INTEGER", nullable: true),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ОтметкиСроков", x => x.Ид);
                    // Cascade removes a Сроки row's marks along with it. Traced from a car delete:
                    // the car's mileage rows are deleted, its Сроки rows lose МашинаИд but remain,
                    // and so their ОтметкиСроков rows remain too.
                    table.ForeignKey(
                        name: "FK_ОтметкиСроков_Сроки_СрокИд",
                        column: x => x.СрокИд,
                        principalTable: "Сроки",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes on the foreign key columns help joins and help the lookups of referencing
            // rows that SetNull and Cascade need when a principal row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Машины_ПроектИд",
                table: "Машины",
                column: "ПроектИд");

            // An index on РевизияUtc lets queries that filter or sort by that timestamp avoid
            // scanning the whole table. The same index is added to each of the four tables.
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

            // This index is composite and not unique, so several marks for one Сроки row may share
            // a date. Because СрокИд is the leading column, lookups by СрокИд alone can use it,
            // and no separate single-column index on СрокИд is created.
            migrationBuilder.CreateIndex(
                name: "IX_ОтметкиСроков_СрокИд_Дата",
                table: "ОтметкиСроков",
                columns: new[] { "СрокИд", "Дата" });

            // This index works the same way for mileage. It is not unique, so two readings for one
            // car on the same Дата are allowed, and its leading МашинаИд column serves lookups by
            // car alone.
            migrationBuilder.CreateIndex(
                name: "IX_ПробегМашин_МашинаИд_Дата",
                table: "ПробегМашин",
                columns: new[] { "МашинаИд", "Дата" });

            migrationBuilder.CreateIndex(
                name: "IX_ПробегМашин_РевизияUtc",
                table: "ПробегМашин",
                column: "РевизияUtc");

            // Сроки gets plain single-column indexes on МашинаИд and СтатьяИд, because neither
            // column leads any composite index.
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
