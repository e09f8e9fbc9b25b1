/*
 * Adds a nullable TimeOnly column "Время", stored as TEXT, to the "Повторения" table on upgrade
 * and drops it on rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ВремяПравила : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, so existing rows simply get no time.
            migrationBuilder.AddColumn<TimeOnly>(
                name: "Время",
                table: "Повторения",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards every stored time value.
            migrationBuilder.DropColumn(
                name: "Время",
                table: "Повторения");
        }
    }
}
