/*
 * Extends the Питомцы table with sixteen new columns, then creates three child tables
 * (ЗанятияПитомцев, ПоголовьеПитомцев, ПродукцияПитомцев), each tied to a Питомцы row by
 * ПитомецИд. After that it adds indexes to both the parent and the new tables. Every step goes
 * through EF Core's MigrationBuilder inside Up. The steps run in the order written: the new tables
 * must exist before their indexes are created, and the foreign keys need Питомцы and its Ид key to
 * already be in place. Column store types are given only as TEXT or INTEGER, so Guid, DateOnly,
 * DateTime and decimal values are all held as text.
 */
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
            // Declared nullable, so rows already in Питомцы take NULL here and need no default
            // value.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаПоступления",
                table: "Питомцы",
                type: "TEXT",
                nullable: true);

            // A long stored as INTEGER and nullable, so an existing row with no value reads back
            // as null rather than 0.
            migrationBuilder.AddColumn<long>(
                name: "Задаток",
                table: "Питомцы",
                type: "INTEGER",
                nullable: true);

            // maxLength 200 is recorded for this TEXT column; no default is needed because it is
            // nullable.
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

            // Plain nullable Guid column; this migration adds no foreign key for it, so its values
            // are not checked against any table.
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

            // Gets an index further down (IX_Питомцы_ПомётИд) but, like МатьИд and ОтецИд, no
            // foreign key in this migration.
            migrationBuilder.AddColumn<Guid>(
                name: "ПомётИд",
                table: "Питомцы",
                type: "TEXT",
                nullable: true);

            // Non-nullable, so defaultValue 0 is needed to fill the rows already in Питомцы;
            // without it, adding a NOT NULL column to a table that has rows would have no value to
            // use.
            migrationBuilder.AddColumn<int>(
                name: "Роль",
                table: "Питомцы",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Same pattern as Роль: NOT NULL with default 0, so every existing row starts with
            // Статус 0.
            migrationBuilder.AddColumn<int>(
                name: "Статус",
                table: "Питомцы",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // The only new column with a 60-character limit; the other new string columns in
            // Питомцы allow 200.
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

            // Goes with ЦенаЗанятия below, and both are nullable longs, unlike the non-nullable
            // Цена column in ЗанятияПитомцев.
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

            // All three new tables share the columns РевизияUtc, СозданоUtc, УдаленоUtc and
            // УстройствоИд; УдаленоUtc is the only one of these that is nullable.
            migrationBuilder.CreateTable(
                name: "ЗанятияПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Цена = table.Column<long>(type: "INTEGER", nullable: false),
                    Что = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is the Guid Ид alone, so one pet can have any number of rows
                    // here, even several with the same Дата.
                    table.PrimaryKey("PK_ЗанятияПитомцев", x => x.Ид);
                    // Cascade delete: removing a Питомцы row also removes all of its rows in this
                    // table.
                    table.ForeignKey(
                        name: "FK_ЗанятияПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Изменение is a non-nullable int and Причина is optional text of up to 200
            // characters.
            migrationBuilder.CreateTable(
                name: "ПоголовьеПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Изменение = table.Column<int>(type: "INTEGER", nullable: false),
                    Причина = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПоголовьеПитомцев", x => x.Ид);
                    // Same cascade rule as the other child tables, so deleting the pet deletes
                    // these rows too.
                    table.ForeignKey(
                        name: "FK_ПоголовьеПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Количество is a decimal stored as TEXT, and Мера is required text of up to 20
            // characters.
            migrationBuilder.CreateTable(
                name: "ПродукцияПитомцев",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Количество = table.Column<decimal>(type: "TEXT", nullable: false),
                    Мера = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Примечание = table.Column<string>(type: "TEXT", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    ЦенаЗаЕдиницу = table.Column<long>(type: "INTEGER", nullable: false),
                    Что = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ПродукцияПитомцев", x => x.Ид);
                    // Cascades from Питомцы like the two other child tables.
                    table.ForeignKey(
                        name: "FK_ПродукцияПитомцев_Питомцы_ПитомецИд",
                        column: x => x.ПитомецИд,
                        principalTable: "Питомцы",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after the new columns exist, since an index can only reference columns that
            // are already present.
            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_ПомётИд",
                table: "Питомцы",
                column: "ПомётИд");

            // Indexes Роль, the NOT NULL column that was filled with 0 above.
            migrationBuilder.CreateIndex(
                name: "IX_Питомцы_Роль",
                table: "Питомцы",
                column: "Роль");

            // The composite index leads with ПитомецИд, so it serves lookups by ПитомецИд alone as
            // well as by ПитомецИд together with Дата. No separate single-column index on the
            // foreign key is created.
            migrationBuilder.CreateIndex(
                name: "IX_ЗанятияПитомцев_ПитомецИд_Дата",
                table: "ЗанятияПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            // Supports filtering or ordering these rows by РевизияUtc; each new child table gets
            // the same kind of index.
            migrationBuilder.CreateIndex(
                name: "IX_ЗанятияПитомцев_РевизияUtc",
                table: "ЗанятияПитомцев",
                column: "РевизияUtc");

            // Same ПитомецИд, Дата layout as the index on ЗанятияПитомцев.
            migrationBuilder.CreateIndex(
                name: "IX_ПоголовьеПитомцев_ПитомецИд_Дата",
                table: "ПоголовьеПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            migrationBuilder.CreateIndex(
                name: "IX_ПоголовьеПитомцев_РевизияUtc",
                table: "ПоголовьеПитомцев",
                column: "РевизияUtc");

            // Same ПитомецИд, Дата layout as the indexes on the other two child tables.
            migrationBuilder.CreateIndex(
                name: "IX_ПродукцияПитомцев_ПитомецИд_Дата",
                table: "ПродукцияПитомцев",
                columns: new[] { "ПитомецИд", "Дата" });

            // The last step of Up; it can only run after ПродукцияПитомцев has been created
            // earlier in this method.
            migrationBuilder.CreateIndex(
                name: "IX_ПродукцияПитомцев_РевизияUtc",
                table: "ПродукцияПитомцев",
                column: "РевизияUtc");
        }
    }
