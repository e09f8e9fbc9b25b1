/*
 * Schema migration for Entity Framework Core against a SQLite database, as its TEXT and INTEGER
 * column types show. Up adds three columns to ЛюдиСемьи and creates the ЛекарстваСемьи table,
 * keyed by Ид and tied to ЛюдиСемьи, Сроки and Статьи. It then indexes the new reference columns
 * and РевизияUtc. Last, it links the two new ЛюдиСемьи reference columns to Контакты and Счета, so
 * those columns exist before their foreign keys are declared.
 */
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
        // Nullable, so existing ЛюдиСемьи rows stay valid without a value and the SetNull rule
        // added at the end of Up can clear it.
        migrationBuilder.AddColumn<Guid>(
            name: "ВрачИд",
            table: "ЛюдиСемьи",
            type: "TEXT",
            nullable: true);

        // A non-null column added to a table that may already hold rows needs a default, so each
        // existing row gets 0.
        migrationBuilder.AddColumn<int>(
            name: "Жильё",
            table: "ЛюдиСемьи",
            type: "INTEGER",
            nullable: false,
            defaultValue: 0);

        // Nullable for the same reason as ВрачИд; its foreign key to Счета is added at the end of
        // Up.
        migrationBuilder.AddColumn<Guid>(
            name: "КотёлИд",
            table: "ЛюдиСемьи",
            type: "TEXT",
            nullable: true);

        // Guid columns are stored as TEXT, and the decimal columns ВДень and Остаток are TEXT too,
        // which is how the SQLite provider keeps decimals.
        migrationBuilder.CreateTable(
            name: "ЛекарстваСемьи",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                СрокИд = table.Column<Guid>(type: "TEXT", nullable: true),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                ЧеловекИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ВДень = table.Column<decimal>(type: "TEXT", nullable: false),
                ВУпаковке = table.Column<int>(type: "INTEGER", nullable: false),
                ЗаДней = table.Column<int>(type: "INTEGER", nullable: false),
                Закрыто = table.Column<bool>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Остаток = table.Column<decimal>(type: "TEXT", nullable: false),
                ОстатокНа = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ЛекарстваСемьи", x => x.Ид);
                // Cascade: deleting a ЛюдиСемьи row also deletes every ЛекарстваСемьи row whose
                // ЧеловекИд points to it.
                table.ForeignKey(
                    name: "FK_ЛекарстваСемьи_ЛюдиСемьи_ЧеловекИд",
                    column: x => x.ЧеловекИд,
                    principalTable: "ЛюдиСемьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                // SetNull keeps the medicine row when its Сроки row is deleted and clears СрокИд
                // instead, which is why that column is nullable; СтатьяИд below follows the same
                // rule.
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

        // Each foreign key column gets its own index, so joins and the delete rules can find
        // referencing rows without scanning the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_ЛюдиСемьи_ВрачИд",
            table: "ЛюдиСемьи",
            column: "ВрачИд");

        migrationBuilder.CreateIndex(
            name: "IX_ЛюдиСемьи_КотёлИд",
            table: "ЛюдиСемьи",
            column: "КотёлИд");

        // РевизияUtc is not a foreign key; this index only serves filtering or ordering by that
        // column.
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

        // Deleting a Контакты row sets ВрачИд to null rather than removing the ЛюдиСемьи row.
        migrationBuilder.AddForeignKey(
            name: "FK_ЛюдиСемьи_Контакты_ВрачИд",
            table: "ЛюдиСемьи",
            column: "ВрачИд",
            principalTable: "Контакты",
            principalColumn: "Ид",
            onDelete: ReferentialAction.SetNull);

        // Same SetNull rule for КотёлИд when its Счета row is deleted.
        migrationBuilder.AddForeignKey(
            name: "FK_ЛюдиСемьи_Счета_КотёлИд",
            table: "ЛюдиСемьи",
            column: "КотёлИд",
            principalTable: "Счета",
            principalColumn: "Ид",
            onDelete: ReferentialAction.SetNull);
    }
}
