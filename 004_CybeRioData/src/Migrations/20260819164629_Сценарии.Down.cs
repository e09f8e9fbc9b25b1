/*
 * Reverts this migration by dropping four tables, which deletes their data as well as their
 * schema.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class Сценарии : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ВопросыСценариев");

            migrationBuilder.DropTable(
                name: "ЗапускиСценариев");

            migrationBuilder.DropTable(
                name: "СтрокиСценариев");

            // This table is dropped last, so any foreign keys the other tables hold to it are
            // already gone; dropping it earlier would fail while such keys exist.
            migrationBuilder.DropTable(
                name: "Сценарии");
        }
    }
}
