namespace CybeRio.Data.Migrations {
    using CybeRio.Data;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class ПитомцыЗанятия : Migration {
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropTable(
                name: "ЗанятияПитомцев");

            migrationBuilder.DropTable(
                name: "ПоголовьеПитомцев");

            migrationBuilder.DropTable(
                name: "ПродукцияПитомцев");

            migrationBuilder.DropIndex(
                name: "IX_Питомцы_ПомётИд",
                table: "Питомцы");

            migrationBuilder.DropIndex(
                name: "IX_Питомцы_Роль",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "ДатаПоступления",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Задаток",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Кому",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Куратор",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "МатьИд",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "ОтецИд",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "ОтецЧужой",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Откуда",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "ПомётИд",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Роль",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Статус",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Телефон",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "УКого",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Хозяин",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "Цена",
                table: "Питомцы");

            migrationBuilder.DropColumn(
                name: "ЦенаЗанятия",
                table: "Питомцы");
        }
    }
}
