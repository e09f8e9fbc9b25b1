/*
 * Adds a nullable text column "Значок" to the "Проекты" table on upgrade and removes it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ЗначокПроекта : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing project rows receive NULL and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "Значок",
                table: "Проекты",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every value stored in this column.
            migrationBuilder.DropColumn(
                name: "Значок",
                table: "Проекты");
        }
    }
}
