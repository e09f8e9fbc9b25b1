/*
 * Adds a favourite flag and a favourite order number to the Счета, Сценарии and Статьи tables, and
 * removes them again on rollback. Both columns are non-nullable, so existing rows get false and 0.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations;

/// <summary>Избранное и порядок избранного у статей, счетов и сценариев.</summary>
public partial class Избранное : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The bool is stored as INTEGER, matching how the model snapshot maps every other bool
        // property.
        migrationBuilder.AddColumn<bool>("Избранное", "Счета", type: "INTEGER", nullable: false, defaultValue: false);
        migrationBuilder.AddColumn<int>("ПорядокИзбранного", "Счета", type: "INTEGER", nullable: false, defaultValue: 0);

        migrationBuilder.AddColumn<bool>("Избранное", "Сценарии", type: "INTEGER", nullable: false, defaultValue: false);
        migrationBuilder.AddColumn<int>("ПорядокИзбранного", "Сценарии", type: "INTEGER", nullable: false, defaultValue: 0);

        migrationBuilder.AddColumn<bool>("Избранное", "Статьи", type: "INTEGER", nullable: false, defaultValue: false);
        migrationBuilder.AddColumn<int>("ПорядокИзбранного", "Статьи", type: "INTEGER", nullable: false, defaultValue: 0);
    }

    /// <summary>
    /// Drops exactly the six columns Up added, so any favourite marks and their order are lost on
    /// rollback.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn("Избранное", "Счета");
        migrationBuilder.DropColumn("ПорядокИзбранного", "Счета");

        migrationBuilder.DropColumn("Избранное", "Сценарии");
        migrationBuilder.DropColumn("ПорядокИзбранного", "Сценарии");

        migrationBuilder.DropColumn("Избранное", "Статьи");
        migrationBuilder.DropColumn("ПорядокИзбранного", "Статьи");
    }
}
