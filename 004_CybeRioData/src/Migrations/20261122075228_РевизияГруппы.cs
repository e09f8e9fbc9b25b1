using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
// Атрибуты — в 20261122075228_РевизияГруппы.Designer.cs.
#if ПОВТОР
[DbContext(typeof(КонтекстБазы))]
[Migration("20261122075228_РевизияГруппы")]
#endif
public partial class РевизияГруппы : Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder) {
        // Nullable so rows already in the table get no value and need no default; the code reading
        // this column must treat null as "never revised". SQLite has no date type, so the value is
        // kept as TEXT.
        migrationBuilder.AddColumn<DateTime>(
            name: "ГруппаРевизияUtc",
            table: "Участники",
            type: "TEXT",
            nullable: true);

        migrationBuilder.AddColumn<DateTime>(
            name: "ГруппаРевизияUtc",
            table: "Магазины",
            type: "TEXT",
            nullable: true);

        migrationBuilder.AddColumn<DateTime>(
            name: "ГруппаРевизияUtc",
            table: "Контакты",
            type: "TEXT",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder) {
        // Down drops the three columns Up added, so any revision times recorded since then are
        // lost.
        migrationBuilder.DropColumn(
            name: "ГруппаРевизияUtc",
            table: "Участники");

        migrationBuilder.DropColumn(
            name: "ГруппаРевизияUtc",
            table: "Магазины");

        migrationBuilder.DropColumn(
            name: "ГруппаРевизияUtc",
            table: "Контакты");
    }
}
