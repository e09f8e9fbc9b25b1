/*
 * Adds a nullable Guid column to the Контакты table and indexes it, and Down removes both in
 * reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261120141223_ГруппыКонтактов")]
    public partial class ГруппыКонтактов : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so rows already in the table stay valid without a value, and
            // the Guid is stored as TEXT.
            migrationBuilder.AddColumn<Guid>(
                name: "РодительИд",
                table: "Контакты",
                type: "TEXT",
                nullable: true);

            // Indexes the new column so queries that filter on it need not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_Контакты_РодительИд",
                table: "Контакты",
                column: "РодительИд");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because it depends on the column removed below.
            migrationBuilder.DropIndex(
                name: "IX_Контакты_РодительИд",
                table: "Контакты");

            migrationBuilder.DropColumn(
                name: "РодительИд",
                table: "Контакты");
        }
    }
}
