/*
 * Adds an optional "Значок" text column to the Участники, Магазины and Контакты tables, and
 * creates the АватарыУчастников table, which holds a required binary Данные blob and an optional
 * content type keyed by Ид. Down undoes each step in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ЗначкиСправочников : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist need no default and read as NULL.
            migrationBuilder.AddColumn<string>(
                name: "Значок",
                table: "Участники",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Значок",
                table: "Магазины",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Значок",
                table: "Контакты",
                type: "TEXT",
                nullable: true);

            // Ид has no value generation, so inserts must supply the key. No foreign key to
            // Участники is declared.
            migrationBuilder.CreateTable(
                name: "АватарыУчастников",
                columns: table => new
                {
                    Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                    Данные = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_АватарыУчастников", x => x.Ид);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table is dropped before the columns, mirroring Up in reverse. Any stored avatars
            // and icon values are lost on rollback.
            migrationBuilder.DropTable(
                name: "АватарыУчастников");

            migrationBuilder.DropColumn(
                name: "Значок",
                table: "Участники");

            migrationBuilder.DropColumn(
                name: "Значок",
                table: "Магазины");

            migrationBuilder.DropColumn(
                name: "Значок",
                table: "Контакты");
        }
    }
}
