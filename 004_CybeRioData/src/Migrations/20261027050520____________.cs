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
        // Existing rows in Счета get false, because a NOT NULL column added to a populated SQLite
        // table needs a default. SQLite stores the bool as INTEGER 0 or 1.
        migrationBuilder.AddColumn<bool>(
            name: "ВнеИтогов",
            table: "Счета",
            type: "INTEGER",
            nullable: false,
            defaultValue: false);

        // DateTime and Guid values are stored as TEXT, because SQLite has no native types for
        // them.
        migrationBuilder.CreateTable(
            name: "КассыКлассов",
            columns: table => new {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                ИменаПоУмолчанию = table.Column<bool>(type: "INTEGER", nullable: false),
                ШаблонНомера = table.Column<string>(type: "TEXT", nullable: true),
                ЗначениеПоУмолчанию = table.Column<int>(type: "INTEGER", nullable: false),
                ДобавленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                ИзмененоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                ИдентификаторБД = table.Column<Guid>(type: "TEXT", nullable: false),
            },
            constraints: table => {
                table.PrimaryKey("PK_КассыКлассов", x => x.Ид);
                // Deleting a project keeps the fund and only clears its project link, so ПроектИд
                // must stay nullable.
                table.ForeignKey(
                    name: "FK_КассыКлассов_Проекты_ПроектИд",
                    column: x => x.ПроектИд,
                    principalTable: "Проекты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
                // Restrict means an account cannot be deleted while any fund still points at it.
                // The fund has to be removed or moved to another account first.
                table.ForeignKey(
                    name: "FK_КассыКлассов_Счета_СчётИд",
                    column: x => x.СчётИд,
                    principalTable: "Счета",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        // Сумма is a long stored as INTEGER. ДатаОкончания may be null, which leaves a period with
        // no set end.
        migrationBuilder.CreateTable(
            name: "СборыКассы",
            columns: table => new {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                КассаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                ДатаНачала = table.Column<DateOnly>(type: "TEXT", nullable: false),
                ДатаОкончания = table.Column<DateOnly>(type: "TEXT", nullable: true),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Закрыт = table.Column<bool>(type: "INTEGER", nullable: false),
                Комментарий = table.Column<string>(type: "TEXT", nullable: true),
                ДобавленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                ИзмененоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                ИдентификаторБД = table.Column<Guid>(type: "TEXT", nullable: false),
            },
            constraints: table => {
                table.PrimaryKey("PK_СборыКассы", x => x.Ид);
                // Deleting a fund cascades to its collection periods.
                table.ForeignKey(
                    name: "FK_СборыКассы_КассыКлассов_КассаИд",
                    column: x => x.КассаИд,
                    principalTable: "КассыКлассов",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a project leaves the period in place with an empty project link.
                table.ForeignKey(
                    name: "FK_СборыКассы_Проекты_ПроектИд",
                    column: x => x.ПроектИд,
                    principalTable: "Проекты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
            });

        migrationBuilder.CreateTable(
            name: "СемьиКлассов",
            columns: table => new {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                КассаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Закрыт = table.Column<bool>(type: "INTEGER", nullable: false),
                Номер = table.Column<int>(type: "INTEGER", nullable: false),
                ДобавленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                ИзмененоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                ИдентификаторБД = table.Column<Guid>(type: "TEXT", nullable: false),
            },
            constraints: table => {
                table.PrimaryKey("PK_СемьиКлассов", x => x.Ид);
                // Deleting a fund cascades to its member families.
                table.ForeignKey(
                    name: "FK_СемьиКлассов_КассыКлассов_КассаИд",
                    column: x => x.КассаИд,
                    principalTable: "КассыКлассов",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a contact keeps the family row and only clears the link.
                table.ForeignKey(
                    name: "FK_СемьиКлассов_Контакты_КонтактИд",
                    column: x => x.КонтактИд,
                    principalTable: "Контакты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
            });

        // Every payment must reference a family, a period and a transaction, since all three
        // foreign keys are NOT NULL. The schema does not require the family and the period to
        // belong to the same fund.
        migrationBuilder.CreateTable(
            name: "ВзносыКассы",
            columns: table => new {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                СемьяИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СборИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ОперацияИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ДобавленоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                ИзмененоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                ИдентификаторБД = table.Column<Guid>(type: "TEXT", nullable: false),
            },
            constraints: table => {
                table.PrimaryKey("PK_ВзносыКассы", x => x.Ид);
                // Deleting a ledger transaction also deletes the payment rows linked to it. The
                // fund's record of a family's payment therefore never outlives the transaction
                // behind it.
                table.ForeignKey(
                    name: "FK_ВзносыКассы_Операции_ОперацияИд",
                    column: x => x.ОперацияИд,
                    principalTable: "Операции",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // A payment row is removed when its collection period is deleted. This also
                // happens when the fund itself is deleted, through the cascade from КассыКлассов
                // to СборыКассы.
                table.ForeignKey(
                    name: "FK_ВзносыКассы_СборыКассы_СборИд",
                    column: x => x.СборИд,
                    principalTable: "СборыКассы",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // A payment row is also removed when its family is deleted. Because both the
                // family and the period cascade from the fund, deleting one fund clears all its
                // families, periods and payments in a single chain.
                table.ForeignKey(
                    name: "FK_ВзносыКассы_СемьиКлассов_СемьяИд",
                    column: x => x.СемьяИд,
                    principalTable: "СемьиКлассов",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
            });

        // SQLite does not index foreign-key columns automatically, so each foreign key gets its
        // own index. Without them, cascades and lookups by parent would scan the whole child
        // table.
        migrationBuilder.CreateIndex(
            name: "IX_ВзносыКассы_ОперацияИд",
            table: "ВзносыКассы",
            column: "ОперацияИд");

        // Each table also indexes РевизияUtc, which allows searching for rows by that nullable
        // timestamp.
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
