using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <summary>
    ///v2.1: карточке товара — цена продажи.
    ///Это справочный номинал («почём в магазине»), не остаток: места и
    /// движения не затрагиваются. null = цена ещё не указана.
    ///</summary>
    public partial class ЦенаТовара : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing product rows need no default and read as "price not set";
            // stored as a whole-number INTEGER like the other money columns, not a decimal.
            migrationBuilder.AddColumn<long>(
                name: "ЦенаПродажи",
                table: "Товары",
                type: "INTEGER",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every price entered since Up ran.
            migrationBuilder.DropColumn(
                name: "ЦенаПродажи",
                table: "Товары");
        }
    }
}
