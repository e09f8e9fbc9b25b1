using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CybeRio.Data;

#nullable disable

namespace CybeRio.Data.Migrations
{
    // Атрибуты — в 20260901054613_КредитнаяКарта.Designer.cs.
#if ПОВТОР
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260901054613_КредитнаяКарта")]
#endif
    public partial class КредитнаяКарта : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing accounts need no value when the column is added; only
            // credit-card accounts are expected to fill the payment day.
            migrationBuilder.AddColumn<int>(
                name: "ДеньПлатежа",
                table: "Счета",
                type: "INTEGER",
                nullable: true);

            // Stored as INTEGER (long), like other money amounts here; null means no limit set.
            migrationBuilder.AddColumn<long>(
                name: "КредитныйЛимит",
                table: "Счета",
                type: "INTEGER",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any stored payment days and limits.
            migrationBuilder.DropColumn(
                name: "ДеньПлатежа",
                table: "Счета");

            migrationBuilder.DropColumn(
                name: "КредитныйЛимит",
                table: "Счета");
        }
    }
}
