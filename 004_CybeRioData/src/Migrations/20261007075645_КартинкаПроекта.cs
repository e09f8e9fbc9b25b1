/*
 * Adds the КартинкиПроектов table, keyed by a Guid Ид with required BLOB Данные and optional text
 * ТипСодержимого, and drops it on rollback.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class КартинкаПроекта : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The target model gives Ид no value generation, unlike most entities, so the code
            // inserting a row must supply its key.
            migrationBuilder.CreateTable(
                name: "КартинкиПроектов",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Данные = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_КартинкиПроектов", x => x.Ид);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes every stored row of this table along with it.
            migrationBuilder.DropTable(
                name: "КартинкиПроектов");
        }
    }
}
#pragma warning restore CA1814
