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
            // SQLite has no native Guid, date or decimal types, so those columns are stored as
            // TEXT and booleans as INTEGER 0/1; comparisons and sorting on СуммаОтбора therefore
            // happen on text, not numeric value, inside SQLite.
            migrationBuilder.CreateTable(
                name: "Примерки",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Наименование = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    ИсточникиДанныхРуководства = table.Column<int>(type: "INTEGER", nullable: false),
                    ЭтоПрезентация = table.Column<bool>(type: "INTEGER", nullable: false),
                    ПеременныеКонтекста = table.Column<long>(type: "INTEGER", nullable: false),
                    ОграничениеПоИсточнику = table.Column<bool>(type: "INTEGER", nullable: false),
                    ДатаНачала = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ДатаОкончания = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ВидПериодаСеткиОтчётов = table.Column<int>(type: "INTEGER", nullable: true),
                    СуммаОтбора = table.Column<decimal>(type: "TEXT", nullable: true),
                    ЧислоПериодовСеткиОтчётов = table.Column<int>(type: "INTEGER", nullable: true),
                    ПовторятьПоНаименованию = table.Column<bool>(type: "INTEGER", nullable: false),
                    НачалоДействияНастроек = table.Column<DateTime>(type: "TEXT", nullable: false),
                    РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ОкончаниеДействияНастроек = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ИсторияСнимков = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Ид is a client-supplied Guid, so inserts must set it; duplicates fail on
                    // this key.
                    table.PrimaryKey("PK_Примерки", x => x.Ид);
                });

            // Non-unique index on РевизияUtc: several rows may share a revision time. Because the
            // value is stored as TEXT, ordering by it follows string order, which matches time
            // order only while every value is written in the same format.
            migrationBuilder.CreateIndex(
                name: "IX_Примерки_РевизияUtc",
                table: "Примерки",
                column: "РевизияUtc");
        }
    }
}
