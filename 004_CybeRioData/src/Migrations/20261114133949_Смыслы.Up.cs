/*
 * Adds a table named Смыслы whose rows each belong to a row of the Вещества table through
 * ВеществоИд. Each row holds a coefficient, a start date, an optional end date and two timestamps.
 * Up needs the Вещества table with its Ид column to exist already, because the new foreign key
 * points at it. Down reverses Up by removing the whole table.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261114133949_Смыслы")]
    public partial class Смыслы : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Guid and date values are stored as TEXT and the double as REAL. Only ПериодФинала
            // accepts null, so a row's period can stay open-ended.
            migrationBuilder.CreateTable(
                name: "Смыслы",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    ВеществоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                    Коэффициент = table.Column<double>(type: "REAL", nullable: false),
                    ПериодСтарта = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ПериодФинала = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ВремяСоздания = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ДатаИзменения = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Смыслы", x => x.Ид);
                    // With Cascade, deleting a Вещества row also deletes every Смыслы row that
                    // references it.
                    table.ForeignKey(
                        name: "FK_Смыслы_Вещества_ВеществоИд",
                        column: x => x.ВеществоИд,
                        principalTable: "Вещества",
                        principalColumn: "Ид",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index on the foreign key column serves lookups and cascading deletes by
            // ВеществоИд.
            migrationBuilder.CreateIndex(
                name: "IX_Смыслы_ВеществоИд",
                table: "Смыслы",
                column: "ВеществоИд");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key, foreign key and index, so Down
            // needs no separate steps for them.
            migrationBuilder.DropTable(
                name: "Смыслы");
        }
    }
}
