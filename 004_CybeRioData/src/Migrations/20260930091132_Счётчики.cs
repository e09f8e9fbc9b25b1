/*
 * Adds meter storage to the SQLite schema. Up creates the Счётчики table, then ПоказанияСчётчиков
 * whose rows point to it, then indexes on both; Down drops the two tables in reverse order.
 * BuildTargetModel in this partial class describes the model that matches the schema Up leaves
 * behind, so any change to columns, keys or delete rules must be made in both places together.
 */
using System;

using Microsoft.EntityFrameworkCore.Migrations;


#pragma warning disable CA1814
namespace CybeRio.Data.Migrations;
public partial class Счётчики : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Created before ПоказанияСчётчиков because that table's foreign key names this one as its
        // principal. Both reference columns here are nullable, which the SetNull rules below
        // require.
        migrationBuilder.CreateTable(
            name: "Счётчики",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                ЕдиницаИзмеренияИд = table.Column<Guid>(type: "TEXT", nullable: true),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Знаков = table.Column<int>(type: "INTEGER", nullable: false),
                Номер = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                ДатаПоверки = table.Column<DateOnly>(type: "TEXT", nullable: true),
                ПередаватьС = table.Column<int>(type: "INTEGER", nullable: true),
                ПередаватьПо = table.Column<int>(type: "INTEGER", nullable: true),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Счётчики", x => x.Ид);
                // Deleting a unit row does not block or remove the meter; the meter stays and its
                // ЕдиницаИзмеренияИд becomes null.
                table.ForeignKey(
                    name: "FK_Счётчики_ЕдиницыИзмерения_ЕдиницаИзмеренияИд",
                    column: x => x.ЕдиницаИзмеренияИд,
                    principalTable: "ЕдиницыИзмерения",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
                // Same rule for articles: deleting the article keeps the meter and clears its
                // СтатьяИд.
                table.ForeignKey(
                    name: "FK_Счётчики_Статьи_СтатьяИд",
                    column: x => x.СтатьяИд,
                    principalTable: "Статьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
            });

        migrationBuilder.CreateTable(
            name: "ПоказанияСчётчиков",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                СчётчикИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Значение = table.Column<decimal>(type: "TEXT", nullable: false),
                Замена = table.Column<bool>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ПоказанияСчётчиков", x => x.Ид);
                // A hard delete of a meter removes all its readings with it. Setting УдаленоUtc is
                // only an update, so it leaves the readings untouched.
                table.ForeignKey(
                    name: "FK_ПоказанияСчётчиков_Счётчики_СчётчикИд",
                    column: x => x.СчётчикИд,
                    principalTable: "Счётчики",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
            });

        // РевизияUtc gets its own index here, as it does on the other tables in the model that
        // carry this column.
        migrationBuilder.CreateIndex(
            name: "IX_ПоказанияСчётчиков_РевизияUtc",
            table: "ПоказанияСчётчиков",
            column: "РевизияUtc");

        // СчётчикИд leads this composite index, so it also covers the foreign key and lookups of
        // one meter's readings by Дата; no separate СчётчикИд index is created. It is not unique,
        // so two readings for the same meter and date are accepted.
        migrationBuilder.CreateIndex(
            name: "IX_ПоказанияСчётчиков_СчётчикИд_Дата",
            table: "ПоказанияСчётчиков",
            columns: new[] { "СчётчикИд", "Дата" });

        // Indexes on the two nullable foreign keys let a SetNull delete of a unit or article find
        // the meters that refer to it without scanning the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_Счётчики_ЕдиницаИзмеренияИд",
            table: "Счётчики",
            column: "ЕдиницаИзмеренияИд");

        migrationBuilder.CreateIndex(
            name: "IX_Счётчики_РевизияUtc",
            table: "Счётчики",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Счётчики_СтатьяИд",
            table: "Счётчики",
            column: "СтатьяИд");
    }

    protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Readings are dropped first, the reverse of creation order, so no table is dropped while
        // another still references it. Indexes go with their tables, so none is dropped
        // separately.
        migrationBuilder.DropTable(
            name: "ПоказанияСчётчиков");

        migrationBuilder.DropTable(
            name: "Счётчики");
    }
}
#pragma warning restore CA1814
