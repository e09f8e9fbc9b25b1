using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations;

[DbContext(typeof(КонтекстБазы))]
[Migration("20261026204607_СемьяРодители")]
public partial class СемьяРодители : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // This is nullable, so existing members start with no doctor, and removing the contact
        // later clears the link through SetNull.
        migrationBuilder.AddColumn<Guid>(
            name: "ВрачИд",
            table: "ЛюдиСемьи",
            type: "TEXT",
            nullable: true);

        // Rows already in ЛюдиСемьи have no value for this column, so they take 0. Whatever
        // housing kind 0 maps to becomes every existing member's kind.
        migrationBuilder.AddColumn<int>(
            name: "Жильё",
            table: "ЛюдиСемьи",
            type: "INTEGER",
            nullable: false,
            defaultValue: 0);

        // This is nullable because a member may have no linked account. Deleting the account
        // clears the link.
        migrationBuilder.AddColumn<Guid>(
            name: "КотёлИд",
            table: "ЛюдиСемьи",
            type: "TEXT",
            nullable: true);

        // Доза and Группа are decimals stored as TEXT. Any sorting or comparing done in SQL on
        // them works on the text, not on the numeric value.
        migrationBuilder.CreateTable(
            name: "ЛекарстваСемьи",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ЧеловекИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Наименование = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Доза = table.Column<decimal>(type: "TEXT", nullable: false),
                ПериодиуностьДней = table.Column<int>(type: "INTEGER", nullable: false),
                Группа = table.Column<decimal>(type: "TEXT", nullable: false),
                ДатаСоздания = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                СрокИд = table.Column<Guid>(type: "TEXT", nullable: true),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Удалена = table.Column<bool>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                Версия = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СоздатьUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СохранитьUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                ВидимостьИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ЛекарстваСемьи", x => x.Ид);
                // Deleting a family member deletes all of that member's medicine rows with it.
                table.ForeignKey(
                    name: "FK_ЛекарстваСемьи_ЛюдиСемьи_ЧеловекИд",
                    column: x => x.ЧеловекИд,
                    principalTable: "ЛюдиСемьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a term or a budget category keeps the medicine row and only clears its
                // link. This is why СрокИд and СтатьяИд are nullable.
                table.ForeignKey(
                    name: "FK_ЛекарстваСемьи_Сроки_СрокИд",
                    column: x => x.СрокИд,
                    principalTable: "Сроки",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
                table.ForeignKey(
                    name: "FK_ЛекарстваСемьи_Статьи_СтатьяИд",
                    column: x => x.СтатьяИд,
                    principalTable: "Статьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.SetNull);
            });

        migrationBuilder.CreateIndex(
            name: "IX_ЛюдиСемьи_ВрачИд",
            table: "ЛюдиСемьи",
            column: "ВрачИд");

        migrationBuilder.CreateIndex(
            name: "IX_ЛюдиСемьи_КотёлИд",
            table: "ЛюдиСемьи",
            column: "КотёлИд");

        // This index lets rows changed since a given revision time be found without scanning the
        // whole table.
        migrationBuilder.CreateIndex(
            name: "IX_ЛекарстваСемьи_РевизияUtc",
            table: "ЛекарстваСемьи",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ЛекарстваСемьи_СрокИд",
            table: "ЛекарстваСемьи",
            column: "СрокИд");

        migrationBuilder.CreateIndex(
            name: "IX_ЛекарстваСемьи_СтатьяИд",
            table: "ЛекарстваСемьи",
            column: "СтатьяИд");

        migrationBuilder.CreateIndex(
            name: "IX_ЛекарстваСемьи_ЧеловекИд",
            table: "ЛекарстваСемьи",
            column: "ЧеловекИд");

        // SQLite cannot add a foreign key to an existing table, so EF Core rebuilds ЛюдиСемьи here
        // by copying its rows into a new table. The columns and indexes added above are carried
        // across in that copy.
        migrationBuilder.AddForeignKey(
            name: "FK_ЛюдиСемьи_Контакты_ВрачИд",
            table: "ЛюдиСемьи",
            column: "ВрачИд",
            principalTable: "Контакты",
            principalColumn: "Ид",
            onDelete: ReferentialAction.SetNull);

        migrationBuilder.AddForeignKey(
            name: "FK_ЛюдиСемьи_Счета_КотёлИд",
            table: "ЛюдиСемьи",
            column: "КотёлИд",
            principalTable: "Счета",
            principalColumn: "Ид",
            onDelete: ReferentialAction.SetNull);
    }
}
