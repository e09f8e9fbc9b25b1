/*
 * Adds a required boolean column ОстатокКакВБанке to table Счета, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
#pragma warning disable CA1814 // Предпочитать ступенчатые массивы многомерным

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class КредиткаКакВБанке : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the false default fills every existing row.
            migrationBuilder.AddColumn<bool>(
                name: "ОстатокКакВБанке",
                table: "Счета",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any values stored in the column are lost when it is dropped.
            migrationBuilder.DropColumn(
                name: "ОстатокКакВБанке",
                table: "Счета");
        }
    }
}
