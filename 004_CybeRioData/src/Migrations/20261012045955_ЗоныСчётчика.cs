/*
 * Schema migration that adds the integer column Зон to Счётчики and two nullable decimal columns,
 * ЗначениеТ2 and ЗначениеТ3, to ПоказанияСчётчиков; Down drops all three.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ЗоныСчётчика : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with default 1, so rows already in Счётчики receive 1.
            migrationBuilder.AddColumn<int>(
                name: "Зон",
                table: "Счётчики",
                type: "INTEGER",
                nullable: false,
                defaultValue: 1);

            // Decimals are stored as TEXT; nullable, so existing readings need no value.
            migrationBuilder.AddColumn<decimal>(
                name: "ЗначениеТ2",
                table: "ПоказанияСчётчиков",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "ЗначениеТ3",
                table: "ПоказанияСчётчиков",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values; reapplying Up restores only the default 1 and
            // nulls.
            migrationBuilder.DropColumn(
                name: "Зон",
                table: "Счётчики");

            migrationBuilder.DropColumn(
                name: "ЗначениеТ2",
                table: "ПоказанияСчётчиков");

            migrationBuilder.DropColumn(
                name: "ЗначениеТ3",
                table: "ПоказанияСчётчиков");
        }
    }
}
