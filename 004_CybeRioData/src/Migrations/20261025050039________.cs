using System;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261025050039_Питомцы")]
    public partial class Питомцы : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both new columns are nullable so existing Сроки rows stay valid without a default;
            // null КаждыеДней means the deadline does not repeat.
            migrationBuilder.AddColumn<int>(name: "КаждыеДней", table: "Сроки", type: "INTEGER", nullable: true);
            migrationBuilder.AddColumn<Guid>(name: "ПитомецИд", table: "Сроки", type: "TEXT", nullable: true);
            // Pictures have no foreign key to Питомцы, so the database does not remove a picture
            // when its pet is deleted.
            migrationBuilder.CreateTable(name: "КартинкиПитомцев", columns: table => { return new { Ид = table.Column<Guid>(type: "TEXT", nullable: false), Изображение = table.Column<byte[]>(type: "BLOB", nullable: false), MimeType = table.Column<string>(type: "TEXT", nullable: true) }; }, constraints: table =>
            {
                table.PrimaryKey("PK_КартинкиПитомцев", x => x.Ид);
            });
            // УдаленПометка is a nullable timestamp marking deletion, so rows can be marked
            // deleted while staying in the table.
            migrationBuilder.CreateTable(name: "Питомцы", columns: table => { return new { Ид = table.Column<Guid>(type: "TEXT", nullable: false), Наименование = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false), Вид = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true), Порода = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true), Порядок = table.Column<int>(type: "INTEGER", nullable: false), ДатаРождения = table.Column<DateOnly>(type: "TEXT", nullable: true), Стерилизован = table.Column<bool>(type: "INTEGER", nullable: false), Пол = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true), ЧипированИдентификатор = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true), ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true), МаскимальноСрокДляОплатыКлиники = table.Column<int>(type: "INTEGER", nullable: false), КлиникаИд = table.Column<Guid>(type: "TEXT", nullable: true), Заметка = table.Column<string>(type: "TEXT", nullable: true), ИнтервалОбработкиДней = table.Column<int>(type: "INTEGER", nullable: false), ДатаОбработки = table.Column<DateOnly>(type: "TEXT", nullable: true), ИнтервалВзвешиванияДней = table.Column<int>(type: "INTEGER", nullable: false), Создан = table.Column<DateTime>(type: "TEXT", nullable: false), РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false), УдаленПометка = table.Column<DateTime>(type: "TEXT", nullable: true), ОтправительИд = table.Column<Guid>(type: "TEXT", nullable: false) }; }, constraints: table =>
            {
                table.PrimaryKey("PK_Питомцы", x => x.Ид);
                // The clinic reference points at the Магазины table; removing that row or a
                // project only clears the link, so the pet survives.
                table.ForeignKey(name: "FK_Питомцы_Магазины_КлиникаИд", column: x => x.КлиникаИд, principalTable: "Магазины", principalColumn: "Ид", onDelete: ReferentialAction.SetNull);
                table.ForeignKey(name: "FK_Питомцы_Проекты_ПроектИд", column: x => x.ПроектИд, principalTable: "Проекты", principalColumn: "Ид", onDelete: ReferentialAction.SetNull);
            });
            // Килограмм is an integer column, so fractional weights cannot be stored as-is.
            migrationBuilder.CreateTable(name: "ВесПитомцев", columns: table => { return new { Ид = table.Column<Guid>(type: "TEXT", nullable: false), ПитомецИд = table.Column<Guid>(type: "TEXT", nullable: false), Дата = table.Column<DateOnly>(type: "TEXT", nullable: false), Килограмм = table.Column<long>(type: "INTEGER", nullable: false), Заметка = table.Column<string>(type: "TEXT", nullable: true), Создан = table.Column<DateTime>(type: "TEXT", nullable: false), РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false), УдаленПометка = table.Column<DateTime>(type: "TEXT", nullable: true), ОтправительИд = table.Column<Guid>(type: "TEXT", nullable: false) }; }, constraints: table =>
            {
                table.PrimaryKey("PK_ВесПитомцев", x => x.Ид);
                // Weight records belong to one pet: deleting the pet row deletes its weights too.
                table.ForeignKey(name: "FK_ВесПитомцев_Питомцы_ПитомецИд", column: x => x.ПитомецИд, principalTable: "Питомцы", principalColumn: "Ид", onDelete: ReferentialAction.Cascade);
            });
            migrationBuilder.CreateIndex(name: "IX_Сроки_ПитомецИд", table: "Сроки", column: "ПитомецИд");
            // The composite index serves lookups of one pet's weights ordered or filtered by date.
            migrationBuilder.CreateIndex(name: "IX_ВесПитомцев_ПитомецИд_Дата", table: "ВесПитомцев", columns: ["ПитомецИд", "Дата"]);
            // РевизияUtc is indexed on both new tables for queries that select rows changed after
            // a given revision time.
            migrationBuilder.CreateIndex(name: "IX_ВесПитомцев_РевизияUtc", table: "ВесПитомцев", column: "РевизияUtc");
            migrationBuilder.CreateIndex(name: "IX_Питомцы_КлиникаИд", table: "Питомцы", column: "КлиникаИд");
            migrationBuilder.CreateIndex(name: "IX_Питомцы_ПроектИд", table: "Питомцы", column: "ПроектИд");
            migrationBuilder.CreateIndex(name: "IX_Питомцы_РевизияUtc", table: "Питомцы", column: "РевизияUtc");
            // The foreign key from Сроки is added last because Питомцы must exist first; deleting
            // a pet clears ПитомецИд on its deadlines instead of deleting them.
            migrationBuilder.AddForeignKey(name: "FK_Сроки_Питомцы_ПитомецИд", table: "Сроки", column: "ПитомецИд", principalTable: "Питомцы", principalColumn: "Ид", onDelete: ReferentialAction.SetNull);
        }
    }
}
