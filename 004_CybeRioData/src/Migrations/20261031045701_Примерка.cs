/*
 * Creates the Примерки table and a non-unique index on its РевизияUtc column when the migration is
 * applied. Column types are TEXT and INTEGER, so GUIDs, dates and the decimal rate are stored as
 * text, and booleans as integers.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261031045701_Примерка")]
    public partial class Примерка : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Месяцев, По, Процент, Ставка and УдаленоUtc are the only nullable columns, so rows
            // may omit them. Название is capped at 200 characters, and Сумма is a 64-bit integer.
            migrationBuilder.CreateTable(
                name: "Примерки",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Вид = table.Column<int>(type: "INTEGER", nullable: false),
                    Включена = table.Column<bool>(type: "INTEGER", nullable: false),
                    Ежемесячно = table.Column<bool>(type: "INTEGER", nullable: false),
                    Месяцев = table.Column<int>(type: "INTEGER", nullable: true),
                    НаПокупку = table.Column<bool>(type: "INTEGER", nullable: false),
                    Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    По = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Процент = table.Column<int>(type: "INTEGER", nullable: true),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    С = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Ставка = table.Column<decimal>(type: "TEXT", nullable: true),
                    Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                    УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Ид alone is the key, so inserting a second row with an existing GUID fails.
                    table.PrimaryKey("PK_Примерки", x => x.Ид);
                });

            // IsUnique is not set, so rows may share a РевизияUtc value; the index serves lookups
            // and ordering by that timestamp.
            migrationBuilder.CreateIndex(
                name: "IX_Примерки_РевизияUtc",
                table: "Примерки",
                column: "РевизияUtc");
        }
    }
}
