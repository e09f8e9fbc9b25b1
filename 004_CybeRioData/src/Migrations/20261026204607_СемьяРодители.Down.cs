/*
 * Reverses the СемьяРодители migration by dropping two foreign keys from ЛюдиСемьи, then the
 * ЛекарстваСемьи table, then two indexes, and finally three columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class СемьяРодители : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign keys go first because they constrain the ВрачИд and КотёлИд columns
            // dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_ЛюдиСемьи_Контакты_ВрачИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropForeignKey(
                name: "FK_ЛюдиСемьи_Счета_КотёлИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropTable(
                name: "ЛекарстваСемьи");

            // These indexes cover the same two columns, so they are removed before those columns.
            migrationBuilder.DropIndex(
                name: "IX_ЛюдиСемьи_ВрачИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropIndex(
                name: "IX_ЛюдиСемьи_КотёлИд",
                table: "ЛюдиСемьи");

            // Dropping a column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "ВрачИд",
                table: "ЛюдиСемьи");

            migrationBuilder.DropColumn(
                name: "Жильё",
                table: "ЛюдиСемьи");

            migrationBuilder.DropColumn(
                name: "КотёлИд",
                table: "ЛюдиСемьи");
        }
    }
}
