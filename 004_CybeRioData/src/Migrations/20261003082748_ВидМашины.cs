/*
 * Up adds two nullable text columns to the Машины table (Кузов up to 40 characters, Цвет up to 20)
 * and creates КартинкиМашин, a table of required binary data plus an optional content type keyed
 * by Ид. Down removes the table, then both columns, returning the schema to its earlier shape.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Предпочитать jagged-массивы многомерным

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
public partial class ВидМашины : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing Машины rows stay valid without a value.
        migrationBuilder.AddColumn<string>(
            name: "Кузов",
            table: "Машины",
            type: "TEXT",
            maxLength: 40,
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "Цвет",
            table: "Машины",
            type: "TEXT",
            maxLength: 20,
            nullable: true);

        // Unlike most Ид keys here, this one is not generated on add, so the caller must supply
        // it.
        migrationBuilder.CreateTable(
            name: "КартинкиМашин",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Данные = table.Column<byte[]>(type: "BLOB", nullable: false),
                ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true),
            },
            constraints: table => table.PrimaryKey("PK_КартинкиМашин", x => x.Ид));
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "КартинкиМашин");

        migrationBuilder.DropColumn(
            name: "Кузов",
            table: "Машины");

        migrationBuilder.DropColumn(
            name: "Цвет",
            table: "Машины");
    }
}
