/*
 * Adds a nullable СмыслРевизияUtc column to the Счета and Статьи tables and fills it from each
 * row's existing РевизияUtc; Down removes both columns again.
 */
#pragma warning disable CA1861
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations;

[DbContext(typeof(КонтекстБазы))]
[Migration("20261116052856_РевизияСмысла")]
public partial class РевизияСмысла : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<DateTime>(name: "СмыслРевизияUtc", table: "Счета", type: "TEXT", nullable: true);
        migrationBuilder.AddColumn<DateTime>(name: "СмыслРевизияUtc", table: "Статьи", type: "TEXT", nullable: true);
        // These updates must run after the AddColumn calls. Only rows with a non-null СмыслИд get
        // a copy of РевизияUtc; all other rows keep null.
        migrationBuilder.Sql("UPDATE \"Счета\" SET \"СмыслРевизияUtc\" = \"РевизияUtc\" WHERE \"СмыслИд\" IS NOT NULL;");
        migrationBuilder.Sql("UPDATE \"Статьи\" SET \"СмыслРевизияUtc\" = \"РевизияUtc\" WHERE \"СмыслИд\" IS NOT NULL;");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the columns discards the copied values, while РевизияUtc itself is left
        // untouched.
        migrationBuilder.DropColumn(name: "СмыслРевизияUtc", table: "Счета");
        migrationBuilder.DropColumn(name: "СмыслРевизияUtc", table: "Статьи");
    }
}
