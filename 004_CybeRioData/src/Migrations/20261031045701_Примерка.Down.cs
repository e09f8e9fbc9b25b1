/*
 * Rolls back this Entity Framework Core migration by removing the "Примерки" table when the
 * database is migrated below it.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class Примерка : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every row stored in it.
            migrationBuilder.DropTable(
                name: "Примерки");
        }
    }
}
