/*
 * Adds the non-null boolean column ПоУмолчанию to the Участники table on Up and removes it on
 * Down.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class УчастникПоУмолчанию : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for the new non-null column, so each one gets false.
            migrationBuilder.AddColumn<bool>(
                name: "ПоУмолчанию",
                table: "Участники",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses every stored flag, so running Up again resets them all to
            // false.
            migrationBuilder.DropColumn(
                name: "ПоУмолчанию",
                table: "Участники");
        }
    }
}
