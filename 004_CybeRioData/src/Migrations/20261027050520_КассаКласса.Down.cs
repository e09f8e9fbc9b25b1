/*
 * Rolls back the КассаКласса migration by dropping four tables, ВзносыКассы, СборыКассы,
 * СемьиКлассов and КассыКлассов, then removing the ВнеИтогов column from Счета.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class КассаКласса : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ВзносыКассы");

            migrationBuilder.DropTable(
                name: "СборыКассы");

            migrationBuilder.DropTable(
                name: "СемьиКлассов");

            migrationBuilder.DropTable(
                name: "КассыКлассов");

            // Only this column is removed; the Счета table and its other columns stay in place.
            migrationBuilder.DropColumn(
                name: "ВнеИтогов",
                table: "Счета");
        }
    }
}
