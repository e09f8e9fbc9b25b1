/*
 * Adds a nullable TEXT column Состав to the Повторения table, and Down removes it again; the
 * paired model snapshot lists Состав among that entity's properties.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ПравилоССоставом : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid and get no value.
            migrationBuilder.AddColumn<string>(
                name: "Состав",
                table: "Повторения",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses whatever it held.
            migrationBuilder.DropColumn(
                name: "Состав",
                table: "Повторения");
        }
    }
}
