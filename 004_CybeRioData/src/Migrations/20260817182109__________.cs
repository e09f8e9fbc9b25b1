using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
public partial class Начальная : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Drops run in two groups: tables holding foreign keys go first, then the tables they
        // reference, so no drop hits a table another one still points at. The first eleven tables
        // are referenced by nothing that survives them.
        migrationBuilder.DropTable("Вложения");

        migrationBuilder.DropTable("ВложенияДанные");

        migrationBuilder.DropTable("ДвиженияПоСчетам");

        migrationBuilder.DropTable("ЖурналИзменений");

        migrationBuilder.DropTable("Мета");

        migrationBuilder.DropTable("Настройки");

        migrationBuilder.DropTable("СтрокиБюджета");

        migrationBuilder.DropTable("СтрокиРазбиения");

        migrationBuilder.DropTable("СтрокиРаспределения");

        migrationBuilder.DropTable("ЦеныЕдиниц");

        migrationBuilder.DropTable("ШаблоныОпераций");

        // From here the referenced tables go; reordering any of them ahead of a table that refers
        // to it would fail the drop on a constraint.
        migrationBuilder.DropTable("Счета");

        migrationBuilder.DropTable("ПериодыБюджета");

        migrationBuilder.DropTable("Операции");

        migrationBuilder.DropTable("Статьи");

        migrationBuilder.DropTable("Правила");

        migrationBuilder.DropTable("Контакты");

        migrationBuilder.DropTable("Магазины");

        migrationBuilder.DropTable("Проекты");

        migrationBuilder.DropTable("Участники");

        migrationBuilder.DropTable("ЕдиницыИзмерения");

        migrationBuilder.DropTable("ЕдиницыУчёта");

        migrationBuilder.DropTable("Распределения");
    }
}
