/*
 * Extends the EF Core schema bound to КонтекстБазы. Up first adds a non-nullable boolean column
 * ВнеИтогов to the existing Счета table. It then creates four linked tables, КассыКлассов,
 * СборыКассы, СемьиКлассов and ВзносыКассы, and finally their indexes. КассыКлассов references
 * Счета and, optionally, Проекты; СборыКассы and СемьиКлассов each reference КассыКлассов;
 * ВзносыКассы ties together one СборыКассы row, one СемьиКлассов row and one Операции row. The
 * tables are created in that order, so each principal table already exists when a foreign key
 * names it.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
[DbContext(typeof(КонтекстБазы))]
[Migration("20261027050520_КассаКласса")]
public partial class КассаКласса : Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder) {
        // Because the column is non-nullable, existing Счета rows need a value; defaultValue false
        // fills every existing row, and the bool is stored as INTEGER.
        migrationBuilder.AddColumn<bool>(
            name: "ВнеИтогов",
            table: "Счета",
            type: "INTEGER",
            nullable: false,
            defaultValue: false);

        // Guid and DateTime columns are stored as TEXT. All four new tables share the РевизияUtc,
        // СозданоUtc, nullable УдаленоUtc and УстройствоИд columns, and Название is capped at 200
        // characters wherever it appears.
        migrationBuilder.CreateTable(
            name: "КассыКлассов",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Архивная = table.Column<bool>(type: "INTEGER", nullable: false),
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
                // Ид is the only key here; no unique constraint is placed on any other column, so
                // two rows may share the same Название.
                table.PrimaryKey("PK_КассыКлассов", x => x.Ид);
                // SetNull works only because ПроектИд is nullable: deleting a Проекты row keeps
                // the КассыКлассов row and clears its ПроектИд.
                table.ForeignKey(
                    name: "FK_КассыКлассов_Проекты_ПроектИд",
                    column: x => x.ПроектИд,
                    principalTable: "Проекты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
                // Restrict blocks deleting a Счета row while any КассыКлассов row still points at
                // it, so those КассыКлассов rows must be removed or re-pointed first.
                table.ForeignKey(
                    name: "FK_КассыКлассов_Счета_СчётИд",
                    column: x => x.СчётИд,
                    principalTable: "Счета",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        // Дата and Срок are DateOnly stored as TEXT, and only Срок may be null. СНаСемью is a
        // 64-bit integer, so it can hold values beyond the int range used for Порядок.
        migrationBuilder.CreateTable(
            name: "СборыКассы",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                КассаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Закрыт = table.Column<bool>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СНаСемью = table.Column<long>(type: "INTEGER", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                Срок = table.Column<DateOnly>(type: "TEXT", nullable: true),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_СборыКассы", x => x.Ид);
                // Deleting a КассыКлассов row deletes all its СборыКассы rows, and those deletes
                // cascade on into ВзносыКассы.
                table.ForeignKey(
                    name: "FK_СборыКассы_КассыКлассов_КассаИд",
                    column: x => x.КассаИд,
                    principalTable: "КассыКлассов",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // Same SetNull rule as in КассыКлассов: a deleted Проекты row leaves the
                // СборыКассы row in place with a null ПроектИд.
                table.ForeignKey(
                    name: "FK_СборыКассы_Проекты_ПроектИд",
                    column: x => x.ПроектИд,
                    principalTable: "Проекты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
            });

        // КонтактИд is nullable, so a СемьиКлассов row can exist without any Контакты row.
        migrationBuilder.CreateTable(
            name: "СемьиКлассов",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                КассаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Архивная = table.Column<bool>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_СемьиКлассов", x => x.Ид);
                // Cascades from КассыКлассов just as СборыКассы does, so one КассыКлассов delete
                // removes both child sets.
                table.ForeignKey(
                    name: "FK_СемьиКлассов_КассыКлассов_КассаИд",
                    column: x => x.КассаИд,
                    principalTable: "КассыКлассов",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a Контакты row clears КонтактИд instead of removing the СемьиКлассов
                // row.
                table.ForeignKey(
                    name: "FK_СемьиКлассов_Контакты_КонтактИд",
                    column: x => x.КонтактИд,
                    principalTable: "Контакты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
            });

        // Created last because it references three tables created above plus the existing Операции
        // table; all three of its foreign key columns are non-nullable.
        migrationBuilder.CreateTable(
            name: "ВзносыКассы",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ОперацияИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СборИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СемьяИд = table.Column<Guid>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ВзносыКассы", x => x.Ид);
                // Deleting an Операции row removes every ВзносыКассы row tied to it.
                table.ForeignKey(
                    name: "FK_ВзносыКассы_Операции_ОперацияИд",
                    column: x => x.ОперацияИд,
                    principalTable: "Операции",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // This cascade and the СемьиКлассов cascade below give two paths down from one
                // КассыКлассов row. For example, deleting a КассыКлассов row with 2 СборыКассы and
                // 3 СемьиКлассов rows deletes those 5 rows and every ВзносыКассы row under any of
                // them.
                table.ForeignKey(
                    name: "FK_ВзносыКассы_СборыКассы_СборИд",
                    column: x => x.СборИд,
                    principalTable: "СборыКассы",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a single СемьиКлассов row removes its ВзносыКассы rows even though the
                // related СборыКассы row stays.
                table.ForeignKey(
                    name: "FK_ВзносыКассы_СемьиКлассов_СемьяИд",
                    column: x => x.СемьяИд,
                    principalTable: "СемьиКлассов",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
            });

        // Each foreign key column gets its own non-unique index, so finding children by parent,
        // including the lookups made when a parent is deleted, avoids a full scan. One ОперацияИд,
        // СборИд or СемьяИд value may appear in many rows.
        migrationBuilder.CreateIndex(
            name: "IX_ВзносыКассы_ОперацияИд",
            table: "ВзносыКассы",
            column: "ОперацияИд");

        // Every new table also gets a non-unique index on РевизияUtc, which serves filtering or
        // ordering by that column.
        migrationBuilder.CreateIndex(
            name: "IX_ВзносыКассы_РевизияUtc",
            table: "ВзносыКассы",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ВзносыКассы_СборИд",
            table: "ВзносыКассы",
            column: "СборИд");

        migrationBuilder.CreateIndex(
            name: "IX_ВзносыКассы_СемьяИд",
            table: "ВзносыКассы",
            column: "СемьяИд");

        migrationBuilder.CreateIndex(
            name: "IX_КассыКлассов_ПроектИд",
            table: "КассыКлассов",
            column: "ПроектИд");

        migrationBuilder.CreateIndex(
            name: "IX_КассыКлассов_РевизияUtc",
            table: "КассыКлассов",
            column: "РевизияUtc");

        // Also serves the Restrict check on Счета deletes, which must find any КассыКлассов row
        // whose СчётИд equals the deleted Ид.
        migrationBuilder.CreateIndex(
            name: "IX_КассыКлассов_СчётИд",
            table: "КассыКлассов",
            column: "СчётИд");

        migrationBuilder.CreateIndex(
            name: "IX_СборыКассы_КассаИд",
            table: "СборыКассы",
            column: "КассаИд");

        migrationBuilder.CreateIndex(
            name: "IX_СборыКассы_ПроектИд",
            table: "СборыКассы",
            column: "ПроектИд");

        migrationBuilder.CreateIndex(
            name: "IX_СборыКассы_РевизияUtc",
            table: "СборыКассы",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_СемьиКлассов_КассаИд",
            table: "СемьиКлассов",
            column: "КассаИд");

        // Covers the lookup for the SetNull update that runs when a Контакты row is deleted.
        migrationBuilder.CreateIndex(
            name: "IX_СемьиКлассов_КонтактИд",
            table: "СемьиКлассов",
            column: "КонтактИд");

        migrationBuilder.CreateIndex(
            name: "IX_СемьиКлассов_РевизияUtc",
            table: "СемьиКлассов",
            column: "РевизияUtc");
    }
}
