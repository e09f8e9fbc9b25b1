/*
 * Adds a required 64-bit integer column НеДеньгами to the Повторения table and removes it again on
 * rollback.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class НеДеньгамиВПравиле : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A NOT NULL column can only be added to existing rows with a default, so every
            // existing row gets 0.
            migrationBuilder.AddColumn<long>(
                name: "НеДеньгами",
                table: "Повторения",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0L);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards whatever values the column holds.
            migrationBuilder.DropColumn(
                name: "НеДеньгами",
                table: "Повторения");
        }
    }
}
