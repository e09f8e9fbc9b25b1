/*
 * Up adds a nullable Значок column to МестаТовара and creates the КартинкиМест table, and Down
 * removes both in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class МестаСоЗначком : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "Значок",
                table: "МестаТовара",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "КартинкиМест",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Данные = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The model gives Ид no generated value, so each row must be inserted with its
                    // Ид already set; no foreign key is declared on this table.
                    table.PrimaryKey("PK_КартинкиМест", x => x.Ид);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every BLOB stored in Данные.
            migrationBuilder.DropTable(
                name: "КартинкиМест");

            migrationBuilder.DropColumn(
                name: "Значок",
                table: "МестаТовара");
        }
    }
}
