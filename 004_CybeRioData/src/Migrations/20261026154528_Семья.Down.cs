/*
 * Undoes the family schema by detaching Сроки from ЛюдиСемьи, dropping the four family tables,
 * then removing ЧеловекИд from Сроки.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    public partial class Семья : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This key points at ЛюдиСемьи, so it must go before that table is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Сроки_ЛюдиСемьи_ЧеловекИд",
                table: "Сроки");

            migrationBuilder.DropTable(
                name: "КартинкиЛюдей");

            migrationBuilder.DropTable(
                name: "ПосещенияСемьи");

            migrationBuilder.DropTable(
                name: "ЗанятияСемьи");

            migrationBuilder.DropTable(
                name: "ЛюдиСемьи");

            // The index covers ЧеловекИд, so it is removed before that column.
            migrationBuilder.DropIndex(
                name: "IX_Сроки_ЧеловекИд",
                table: "Сроки");

            migrationBuilder.DropColumn(
                name: "ЧеловекИд",
                table: "Сроки");
        }
    }
}
