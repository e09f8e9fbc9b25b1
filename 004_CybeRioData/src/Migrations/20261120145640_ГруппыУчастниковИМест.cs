/*
 * An Entity Framework Core migration that adds a nullable Guid column named РодительИд to the
 * Участники and Магазины tables and indexes it in each. Down undoes this in reverse order,
 * removing the indexes before the columns.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
[DbContext(typeof(КонтекстБазы))]
[Migration("20261120145640_ГруппыУчастниковИМест")]
public partial class ГруппыУчастниковИМест : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows stay valid and get no value; the Guid is stored as TEXT.
        migrationBuilder.AddColumn<Guid>(
            name: "РодительИд",
            table: "Участники",
            type: "TEXT",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "РодительИд",
            table: "Магазины",
            type: "TEXT",
            nullable: true);

        // Only a plain index is created; no foreign key constraint is declared on the new column.
        migrationBuilder.CreateIndex(
            name: "IX_Участники_РодительИд",
            table: "Участники",
            column: "РодительИд");

        migrationBuilder.CreateIndex(
            name: "IX_Магазины_РодительИд",
            table: "Магазины",
            column: "РодительИд");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The indexes are dropped first because each depends on the column removed below.
        migrationBuilder.DropIndex(
            name: "IX_Участники_РодительИд",
            table: "Участники");

        migrationBuilder.DropIndex(
            name: "IX_Магазины_РодительИд",
            table: "Магазины");

        // Dropping the column discards any values stored in it.
        migrationBuilder.DropColumn(name: "РодительИд", table: "Участники");

        migrationBuilder.DropColumn(name: "РодительИд", table: "Магазины");
    }
}
