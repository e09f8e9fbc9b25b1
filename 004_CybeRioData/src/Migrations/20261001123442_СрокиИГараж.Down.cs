/*
 * Undoes this migration's schema changes by dropping four tables, one call each, so a rollback
 * leaves none of them behind.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class СрокиИГараж : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each drop deletes the table together with every row it holds, so the data is lost on
            // rollback.
            migrationBuilder.DropTable(
                name: "ОтметкиСроков");

            migrationBuilder.DropTable(
                name: "ПробегМашин");

            migrationBuilder.DropTable(
                name: "Сроки");

            migrationBuilder.DropTable(
                name: "Машины");
        }
    }
}
