/*
 * Entity Framework Core migration that adds an optional Время column to the Операции table and
 * drops it on rollback.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ВремяОперации : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows simply get null; TimeOnly values are stored as TEXT.
            migrationBuilder.AddColumn<TimeOnly>(
                name: "Время",
                table: "Операции",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored times are lost.
            migrationBuilder.DropColumn(
                name: "Время",
                table: "Операции");
        }
    }
}
