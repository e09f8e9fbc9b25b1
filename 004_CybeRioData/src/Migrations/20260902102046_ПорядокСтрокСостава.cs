/*
 * An EF Core migration in which Up adds a required integer column "Порядок" to the
 * "СтрокиРазбиения" table and Down removes it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ПорядокСтрокСостава : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows need a value, and the default of 0
            // gives every current row the same "Порядок".
            migrationBuilder.AddColumn<int>(
                name: "Порядок",
                table: "СтрокиРазбиения",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so running Up again restores 0 in
            // every row.
            migrationBuilder.DropColumn(
                name: "Порядок",
                table: "СтрокиРазбиения");
        }
    }
}
