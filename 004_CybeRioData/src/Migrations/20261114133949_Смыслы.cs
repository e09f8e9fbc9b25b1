/*
 * Links three existing tables (Счета, СтрокиРазбиения, Статьи) to a new table Смыслы, and undoes
 * that link on rollback. Up adds a nullable СмыслИд column to each of the three tables, creates
 * Смыслы, indexes the new columns, and only then adds foreign keys. Down reverses this: foreign
 * keys first, then the table, then the indexes and columns. Guid and DateTime values are stored
 * with the TEXT column type.
 */
#nullable disable

namespace CybeRio.Data.Migrations;

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <inheritdoc />
[DbContext(typeof(КонтекстБазы))]
[Migration("20261114133949_Смыслы")]
public partial class Смыслы : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is nullable so rows that already exist stay valid; each of them gets null,
        // meaning no link, until a value is written.
        migrationBuilder.AddColumn<Guid>(
            name: "СмыслИд",
            table: "Счета",
            type: "TEXT",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "СмыслИд",
            table: "СтрокиРазбиения",
            type: "TEXT",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "СмыслИд",
            table: "Статьи",
            type: "TEXT",
            nullable: true);

        // The table is created before any foreign key is added below, because a constraint needs
        // its principal table to exist.
        migrationBuilder.CreateTable(
            name: "Смыслы",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Значок = table.Column<string>(type: "TEXT", nullable: true),
                Название = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Цвет = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                // Ид is the key that each of the three foreign keys below points to through
                // principalColumn.
                table.PrimaryKey("PK_Смыслы", x => x.Ид);
            });

        // Each foreign-key column gets its own index, so lookups from a Смыслы row to the rows
        // that use it can use an index.
        migrationBuilder.CreateIndex(
            name: "IX_Счета_СмыслИд",
            table: "Счета",
            column: "СмыслИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРазбиения_СмыслИд",
            table: "СтрокиРазбиения",
            column: "СмыслИд");

        migrationBuilder.CreateIndex(
            name: "IX_Статьи_СмыслИд",
            table: "Статьи",
            column: "СмыслИд");

        // Down has no DropIndex for this index, because dropping the Смыслы table removes it along
        // with the table.
        migrationBuilder.CreateIndex(
            name: "IX_Смыслы_РевизияUtc",
            table: "Смыслы",
            column: "РевизияUtc");

        // With Restrict, a Смыслы row cannot be deleted while any Статьи row still references it.
        // Rows whose СмыслИд is null are not affected.
        migrationBuilder.AddForeignKey(
            name: "FK_Статьи_Смыслы_СмыслИд",
            table: "Статьи",
            column: "СмыслИд",
            principalTable: "Смыслы",
            principalColumn: "Ид",
            onDelete: ReferentialAction.Restrict);

        migrationBuilder.AddForeignKey(
            name: "FK_СтрокиРазбиения_Смыслы_СмыслИд",
            table: "СтрокиРазбиения",
            column: "СмыслИд",
            principalTable: "Смыслы",
            principalColumn: "Ид",
            onDelete: ReferentialAction.Restrict);

        migrationBuilder.AddForeignKey(
            name: "FK_Счета_Смыслы_СмыслИд",
            table: "Счета",
            column: "СмыслИд",
            principalTable: "Смыслы",
            principalColumn: "Ид",
            onDelete: ReferentialAction.Restrict);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The foreign keys are dropped before the table they point to, because the principal table
        // cannot be removed while the constraints still reference it.
        migrationBuilder.DropForeignKey(
            name: "FK_Статьи_Смыслы_СмыслИд",
            table: "Статьи");

        migrationBuilder.DropForeignKey(
            name: "FK_СтрокиРазбиения_Смыслы_СмыслИд",
            table: "СтрокиРазбиения");

        migrationBuilder.DropForeignKey(
            name: "FK_Счета_Смыслы_СмыслИд",
            table: "Счета");

        // Removing the table also removes its own index on РевизияUtc, which is why Down has no
        // separate step for it.
        migrationBuilder.DropTable(
            name: "Смыслы");

        // The indexes are dropped before their columns, because each index depends on the column
        // it covers.
        migrationBuilder.DropIndex(
            name: "IX_Счета_СмыслИд",
            table: "Счета");

        // These indexes sit on the other three tables, so dropping Смыслы leaves them in place and
        // each must be removed explicitly.
        migrationBuilder.DropIndex(
            name: "IX_СтрокиРазбиения_СмыслИд",
            table: "СтрокиРазбиения");

        migrationBuilder.DropIndex(
            name: "IX_Статьи_СмыслИд",
            table: "Статьи");

        // Dropping these columns discards every stored link to a meaning, so this step cannot be
        // undone with the data intact.
        migrationBuilder.DropColumn(
            name: "СмыслИд",
            table: "Счета");

        migrationBuilder.DropColumn(
            name: "СмыслИд",
            table: "СтрокиРазбиения");

        // After this last step the three tables have the same schema they had before Up ran.
        migrationBuilder.DropColumn(
            name: "СмыслИд",
            table: "Статьи");
    }
}
