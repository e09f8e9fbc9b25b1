/*
 * Adds an optional link from rows of Повторения to a row of Статьи: Up creates a nullable column,
 * indexes it, then adds the foreign key, and Down removes the three in reverse order.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
public partial class ОбщаяСтатьяПравила : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is nullable, so existing rows get null and need no backfill.
        migrationBuilder.AddColumn<Guid>(
            name: "ОбщаяСтатьяИд",
            table: "Повторения",
            type: "TEXT",
            nullable: true);

        migrationBuilder.CreateIndex(
            name: "IX_Повторения_ОбщаяСтатьяИд",
            table: "Повторения",
            column: "ОбщаяСтатьяИд");

        // SetNull clears the link when the referenced Статьи row is deleted, instead of blocking
        // that delete or removing the Повторения row.
        migrationBuilder.AddForeignKey(
            name: "FK_Повторения_Статьи_ОбщаяСтатьяИд",
            table: "Повторения",
            column: "ОбщаяСтатьяИд",
            principalTable: "Статьи",
            principalColumn: "Ид",
            onDelete: ReferentialAction.SetNull);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropForeignKey(
            name: "FK_Повторения_Статьи_ОбщаяСтатьяИд",
            table: "Повторения");

        migrationBuilder.DropIndex(
            name: "IX_Повторения_ОбщаяСтатьяИд",
            table: "Повторения");

        migrationBuilder.DropColumn(
            name: "ОбщаяСтатьяИд",
            table: "Повторения");
    }
}
