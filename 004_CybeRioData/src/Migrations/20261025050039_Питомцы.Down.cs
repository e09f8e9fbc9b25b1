/*
 * Reverses the pet migration by removing the foreign key from Сроки, dropping the ВесПитомцев,
 * КартинкиПитомцев and Питомцы tables, then removing an index and two columns from Сроки.
 */
#pragma warning disable CA1814 // Предпочитайте "зубчатые" массивы многомерным
#pragma warning disable CS1591

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class Питомцы : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The constraint from Сроки to Питомцы must go before the Питомцы table is dropped, or
            // the drop would be rejected.
            migrationBuilder.DropForeignKey(
                name: "FK_Сроки_Питомцы_ПитомецИд",
                table: "Сроки");

            migrationBuilder.DropTable(
                name: "ВесПитомцев");

            migrationBuilder.DropTable(
                name: "КартинкиПитомцев");

            migrationBuilder.DropTable(
                name: "Питомцы");

            // The index is dropped before the ПитомецИд column is removed.
            migrationBuilder.DropIndex(
                name: "IX_Сроки_ПитомецИд",
                table: "Сроки");

            migrationBuilder.DropColumn(
                name: "КаждыеДней",
                table: "Сроки");

            migrationBuilder.DropColumn(
                name: "ПитомецИд",
                table: "Сроки");
        }
    }
}
