/*
 * Up extends the product schema and Down undoes it. Up adds nullable icon and parent columns to
 * Товары and a nullable place column to СтрокиРазбиения, then creates three tables: pictures,
 * places and product movements. It then builds indexes and finally adds foreign keys from the
 * existing tables to the new ones. The order of steps matters. МестаТовара must exist before
 * ДвиженияТовара and СтрокиРазбиения can reference it. Down runs the reverse sequence, removing
 * foreign keys before the tables, and indexes before the columns they cover.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ДелоМестаИДвижения : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing product rows simply get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "Значок",
                table: "Товары",
                type: "TEXT",
                nullable: true);

            // Nullable self-reference: NULL means the product has no parent. Its index and its
            // Restrict foreign key are added further down, once the column exists.
            migrationBuilder.AddColumn<Guid>(
                name: "РодительИд",
                table: "Товары",
                type: "TEXT",
                nullable: true);

            // Nullable, so existing split lines keep working without a place. The foreign key to
            // МестаТовара is added only after that table is created.
            migrationBuilder.AddColumn<Guid>(
                name: "МестоИд",
                table: "СтрокиРазбиения",
                type: "TEXT",
                nullable: true);

            // The model marks no value generation for this key, so the caller must set Ид before
            // inserting a row. The table has no foreign keys.
            migrationBuilder.CreateTable(
                name: "КартинкиТоваров",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Данные = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_КартинкиТоваров", x => x.Ид);
                });

            // Created before ДвиженияТовара because two of that table's foreign keys point at this
            // table's Ид.
            migrationBuilder.CreateTable(
                name: "МестаТовара",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                    Архивное = table.Column<bool>(type: "INTEGER", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_МестаТовара", x => x.Ид);
                });

            // Both place columns are nullable, so the schema accepts a movement with only a
            // source, only a target, or neither. Количество is a decimal stored as TEXT.
            migrationBuilder.CreateTable(
                name: "ДвиженияТовара",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Вид = table.Column<int>(type: "INTEGER", nullable: false),
                    ТоварИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Количество = table.Column<decimal>(type: "TEXT", nullable: false),
                    МестоИзИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    МестоВИд = table.Column<Guid>(type: "TEXT", nullable: true),
                    Причина = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ДвиженияТовара", x => x.Ид);
                    // With Restrict, a place that any movement names as its target cannot be
                    // deleted while that movement row still exists.
                    table.ForeignKey(
                        name: "FK_ДвиженияТовара_МестаТовара_МестоВИд",
                        column: x => x.МестоВИд,
                        principalTable: "МестаТовара",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                    // The source place is guarded the same way, under its own constraint name.
                    table.ForeignKey(
                        name: "FK_ДвиженияТовара_МестаТовара_МестоИзИд",
                        column: x => x.МестоИзИд,
                        principalTable: "МестаТовара",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                    // The product is required and also Restrict, so a product that has movement
                    // history cannot be removed.
                    table.ForeignKey(
                        name: "FK_ДвиженияТовара_Товары_ТоварИд",
                        column: x => x.ТоварИд,
                        principalTable: "Товары",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Restrict);
                });

            // This index serves lookups of a product's children by parent.
            migrationBuilder.CreateIndex(
                name: "IX_Товары_РодительИд",
                table: "Товары",
                column: "РодительИд");

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиРазбиения_МестоИд",
                table: "СтрокиРазбиения",
                column: "МестоИд");

            // Every movement query by date, place, product or revision can use one of these
            // single-column indexes.
            migrationBuilder.CreateIndex(
                name: "IX_ДвиженияТовара_Дата",
                table: "ДвиженияТовара",
                column: "Дата");

            migrationBuilder.CreateIndex(
                name: "IX_ДвиженияТовара_МестоВИд",
                table: "ДвиженияТовара",
                column: "МестоВИд");

            migrationBuilder.CreateIndex(
                name: "IX_ДвиженияТовара_МестоИзИд",
                table: "ДвиженияТовара",
                column: "МестоИзИд");

            migrationBuilder.CreateIndex(
                name: "IX_ДвиженияТовара_РевизияUtc",
                table: "ДвиженияТовара",
                column: "РевизияUtc");

            migrationBuilder.CreateIndex(
                name: "IX_ДвиженияТовара_ТоварИд",
                table: "ДвиженияТовара",
                column: "ТоварИд");

            migrationBuilder.CreateIndex(
                name: "IX_МестаТовара_РевизияUtc",
                table: "МестаТовара",
                column: "РевизияUtc");

            // Restrict means a place stays undeletable while any split line refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_СтрокиРазбиения_МестаТовара_МестоИд",
                table: "СтрокиРазбиения",
                column: "МестоИд",
                principalTable: "МестаТовара",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Restrict);

            // This is a self-referencing foreign key. Because it is Restrict, a product that still
            // has children cannot be deleted until those children are detached or removed.
            migrationBuilder.AddForeignKey(
                name: "FK_Товары_Товары_РодительИд",
                table: "Товары",
                column: "РодительИд",
                principalTable: "Товары",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first, because the tables and columns they reference are
            // removed by the steps below.
            migrationBuilder.DropForeignKey(
                name: "FK_СтрокиРазбиения_МестаТовара_МестоИд",
                table: "СтрокиРазбиения");

            migrationBuilder.DropForeignKey(
                name: "FK_Товары_Товары_РодительИд",
                table: "Товары");

            // ДвиженияТовара goes before МестаТовара because its foreign keys reference that
            // table. Any rows in these tables are lost on Down.
            migrationBuilder.DropTable(
                name: "ДвиженияТовара");

            migrationBuilder.DropTable(
                name: "КартинкиТоваров");

            migrationBuilder.DropTable(
                name: "МестаТовара");

            // Each index is dropped before the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Товары_РодительИд",
                table: "Товары");

            migrationBuilder.DropIndex(
                name: "IX_СтрокиРазбиения_МестоИд",
                table: "СтрокиРазбиения");

            // Dropping these columns discards their stored values, so product icons and hierarchy
            // are not recoverable by a later Up.
            migrationBuilder.DropColumn(
                name: "Значок",
                table: "Товары");

            migrationBuilder.DropColumn(
                name: "РодительИд",
                table: "Товары");

            migrationBuilder.DropColumn(
                name: "МестоИд",
                table: "СтрокиРазбиения");
        }
    }
}
