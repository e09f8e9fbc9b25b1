/*
 * Adds a non-null boolean column "Портфель" to the "Счета" table on upgrade and drops it on
 * downgrade.
 */
namespace CybeRio.Data.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;


    #nullable disable

    /// <inheritdoc />
    public partial class ПортфельСчёта : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-null column added to a table that already has rows needs a default, so
            // existing rows get false.
            migrationBuilder.AddColumn<bool>(
                name: "Портфель",
                table: "Счета",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any values stored in the column are lost here, and a later Up sets every row back to
            // false.
            migrationBuilder.DropColumn(
                name: "Портфель",
                table: "Счета");
        }
    }
}
