/*
 * Entity Framework Core migration that adds a required boolean column "ВещьОстаётся" to table
 * "Примерки" in Up and removes it in Down, so the two steps undo each other.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using CybeRio.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261031083035_ПримеркаВещь")]
    public partial class ПримеркаВещь : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows need a value; defaultValue fills
            // them with false.
            migrationBuilder.AddColumn<bool>(
                name: "ВещьОстаётся",
                table: "Примерки",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every value stored in this column, and reapplying Up resets
            // them all to false.
            migrationBuilder.DropColumn(
                name: "ВещьОстаётся",
                table: "Примерки");
        }
    }
}
