/*
 * Adds three nullable date columns and one nullable integer column to the Проекты table, and Down
 * drops the same four, so a rollback discards any values stored in them. The model snapshot lists
 * these as properties of Проект.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    public partial class ПланПроекта : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in Проекты get NULL here and the column needs no default
            // value.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаЗакрытия",
                table: "Проекты",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаНачала",
                table: "Проекты",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateOnly>(
                name: "ДатаОкончания",
                table: "Проекты",
                type: "TEXT",
                nullable: true);

            // Смета is a long stored as INTEGER; NULL stays distinct from a stored zero.
            migrationBuilder.AddColumn<long>(
                name: "Смета",
                table: "Проекты",
                type: "INTEGER",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Running Up again restores these columns with every value NULL.
            migrationBuilder.DropColumn(
                name: "ДатаЗакрытия",
                table: "Проекты");

            migrationBuilder.DropColumn(
                name: "ДатаНачала",
                table: "Проекты");

            migrationBuilder.DropColumn(
                name: "ДатаОкончания",
                table: "Проекты");

            migrationBuilder.DropColumn(
                name: "Смета",
                table: "Проекты");
        }
    }
}
