using System;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CybeRio.Data.Migrations
{
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260819161418_БюджетПроекты")]
    public class БюджетПроекты : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<Guid>(
                name: "СтатьяИд",
                table: "СтрокиБюджета",
                type: "TEXT",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "TEXT");

            migrationBuilder.AddColumn<Guid>(
                name: "ПроектИд",
                table: "СтрокиБюджета",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиБюджета_ПериодИд_ПроектИд",
                table: "СтрокиБюджета",
                columns: new[] { "ПериодИд", "ПроектИд" });

            migrationBuilder.CreateIndex(
                name: "IX_СтрокиБюджета_ПроектИд",
                table: "СтрокиБюджета",
                column: "ПроектИд");

            migrationBuilder.AddForeignKey(
                name: "FK_СтрокиБюджета_Проекты_ПроектИд",
                table: "СтрокиБюджета",
                column: "ПроектИд",
                principalTable: "Проекты",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_СтрокиБюджета_Проекты_ПроектИд",
                table: "СтрокиБюджета");

            migrationBuilder.DropIndex(
                name: "IX_СтрокиБюджета_ПериодИд_ПроектИд",
                table: "СтрокиБюджета");

            migrationBuilder.DropIndex(
                name: "IX_СтрокиБюджета_ПроектИд",
                table: "СтрокиБюджета");

            migrationBuilder.DropColumn(
                name: "ПроектИд",
                table: "СтрокиБюджета");

            migrationBuilder.AlterColumn<Guid>(
                name: "СтатьяИд",
                table: "СтрокиБюджета",
                type: "TEXT",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "TEXT",
                oldNullable: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.11");

            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
            {
                b.Property<Guid>("Ид")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("Данные")
                    .IsRequired()
                    .HasColumnType("BLOB");

                b.Property<string>("ТипСодержимого")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.ToTable("АватарыУчастников", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<string>("ИмяФайла")
                    .IsRequired()
                    .HasMaxLength(260)
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<long>("Размер")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<string>("ТипСодержимого")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ОперацияИд");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("СчётИд");

                b.ToTable("Вложения", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ВложениеДанные", b =>
            {
                b.Property<Guid>("Ид")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("Данные")
                    .IsRequired()
                    .HasColumnType("BLOB");

                b.HasKey("Ид");

                b.ToTable("ВложенияДанные", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<Guid>("ЕдиницаИд")
                    .HasColumnType("TEXT");

                b.Property<Guid>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<long>("Сумма")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ОперацияИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("СчётИд", "ОперацияИд");

                b.ToTable("ДвиженияПоСчетам", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивная")
                    .HasColumnType("INTEGER");

                b.Property<int>("ЗнаковПослеЗапятой")
                    .HasColumnType("INTEGER");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(120)
                    .HasColumnType("TEXT");

                b.Property<string>("Обозначение")
                    .IsRequired()
                    .HasMaxLength(16)
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                b.ToTable("ЕдиницыИзмерения", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивная")
                    .HasColumnType("INTEGER");

                b.Property<bool>("Базовая")
                    .HasColumnType("INTEGER");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<int>("ЗнаковПослеЗапятой")
                    .HasColumnType("INTEGER");

                b.Property<string>("Код")
                    .IsRequired()
                    .HasMaxLength(16)
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(120)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("Символ")
                    .IsRequired()
                    .HasMaxLength(8)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("Код")
                    .IsUnique();

                b.HasIndex("РевизияUtc");

                b.ToTable("ЕдиницыУчёта", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
            {
                b.Property<long>("Номер")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("Действие")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("ЗаписьИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("Таблица")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Номер");

                b.HasIndex("РевизияUtc");

                b.HasIndex("Таблица", "ЗаписьИд");

                b.ToTable("ЖурналИзменений", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Контакт", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивный")
                    .HasColumnType("INTEGER");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<string>("Значок")
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("Название");

                b.HasIndex("РевизияUtc");

                b.ToTable("Контакты", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Магазин", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивный")
                    .HasColumnType("INTEGER");

                b.Property<string>("Значок")
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("Название");

                b.HasIndex("РевизияUtc");

                b.ToTable("Магазины", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Мета", b =>
            {
                b.Property<string>("Ключ")
                    .HasColumnType("TEXT");

                b.Property<string>("Значение")
                    .HasColumnType("TEXT");

                b.HasKey("Ключ");

                b.ToTable("Мета", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
            {
                b.Property<string>("Ключ")
                    .HasColumnType("TEXT");

                b.Property<string>("Значение")
                    .HasColumnType("TEXT");

                b.HasKey("Ключ");

                b.ToTable("Настройки", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<Guid?>("ГруппаИд")
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("КонтактИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("МагазинИд")
                    .HasColumnType("TEXT");

                b.Property<bool>("Подтверждена")
                    .HasColumnType("INTEGER");

                b.Property<int>("ПорядокВДне")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СозданаПравиломИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("УчастникИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ГруппаИд");

                b.HasIndex("Дата");

                b.HasIndex("КонтактИд");

                b.HasIndex("МагазинИд");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("УчастникИд");

                b.ToTable("Операции", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПериодБюджета", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("ДатаПо")
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("ДатаС")
                    .HasColumnType("TEXT");

                b.Property<bool>("Закрыт")
                    .HasColumnType("INTEGER");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                b.ToTable("ПериодыБюджета", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Правило", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Активно")
                    .HasColumnType("INTEGER");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<DateOnly>("ДатаНачала")
                    .HasColumnType("TEXT");

                b.Property<DateOnly?>("ДатаОкончания")
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("ОбработаноПо")
                    .HasColumnType("TEXT");

                b.Property<int>("Параметр")
                    .HasColumnType("INTEGER");

                b.Property<int>("Расписание")
                    .HasColumnType("INTEGER");

                b.Property<Guid?>("РаспределениеИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РаспределениеИд");

                b.HasIndex("РевизияUtc");

                b.ToTable("Правила", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<bool>("Открыт")
                    .HasColumnType("INTEGER");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<string>("Путь")
                    .IsRequired()
                    .HasMaxLength(600)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("РодительИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Цвет")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("Путь");

                b.HasIndex("РевизияUtc");

                b.HasIndex("РодительИд");

                b.ToTable("Проекты", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Распределение", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                b.ToTable("Распределения", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивная")
                    .HasColumnType("INTEGER");

                b.Property<Guid?>("ЕдиницаИзмеренияПоУмолчаниюИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ЕдиницаПоУмолчаниюИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Значок")
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<string>("Путь")
                    .IsRequired()
                    .HasMaxLength(600)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("РодительИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<long?>("СуммаПоУмолчанию")
                    .HasColumnType("INTEGER");

                b.Property<int>("Тип")
                    .HasColumnType("INTEGER");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Цвет")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ЕдиницаИзмеренияПоУмолчаниюИд");

                b.HasIndex("ЕдиницаПоУмолчаниюИд");

                b.HasIndex("Путь");

                b.HasIndex("РевизияUtc");

                b.HasIndex("РодительИд");

                b.ToTable("Статьи", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаБюджета", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<Guid>("ПериодИд")
                    .HasColumnType("TEXT");

                b.Property<long>("ПланСумма")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<int?>("ПроцентСотых")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СтатьяИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<bool>("ЭтоОстаток")
                    .HasColumnType("INTEGER");

                b.HasKey("Ид");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("СтатьяИд");

                b.HasIndex("ПериодИд", "ПроектИд");

                b.HasIndex("ПериодИд", "СтатьяИд");

                b.ToTable("СтрокиБюджета", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ЕдиницаИзмеренияИд")
                    .HasColumnType("TEXT");

                b.Property<long?>("Количество")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<int?>("СкидкаСотых")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("СтатьяИд")
                    .HasColumnType("TEXT");

                b.Property<long>("Сумма")
                    .HasColumnType("INTEGER");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ЕдиницаИзмеренияИд");

                b.HasIndex("ОперацияИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("СтатьяИд");

                b.ToTable("СтрокиРазбиения", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРаспределения", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<Guid?>("КонтактИд")
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<int?>("ПроцентСотых")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("РаспределениеИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СтатьяИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<long?>("ФиксСумма")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ЭтоОстаток")
                    .HasColumnType("INTEGER");

                b.HasKey("Ид");

                b.HasIndex("РаспределениеИд");

                b.HasIndex("РевизияUtc");

                b.ToTable("СтрокиРаспределения", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивный")
                    .HasColumnType("INTEGER");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("ЕдиницаИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Значок")
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Путь")
                    .IsRequired()
                    .HasMaxLength(600)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("РодительИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Цвет")
                    .HasColumnType("TEXT");

                b.Property<bool>("ЭтоГруппа")
                    .HasColumnType("INTEGER");

                b.HasKey("Ид");

                b.HasIndex("ЕдиницаИд");

                b.HasIndex("ПроектИд");

                b.HasIndex("Путь");

                b.HasIndex("РевизияUtc");

                b.HasIndex("РодительИд");

                b.ToTable("Счета", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Участник", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивный")
                    .HasColumnType("INTEGER");

                b.Property<string>("Значок")
                    .HasColumnType("TEXT");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(120)
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Цвет")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                b.ToTable("Участники", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<Guid>("ЕдиницаИд")
                    .HasColumnType("TEXT");

                b.Property<int>("Источник")
                    .HasColumnType("INTEGER");

                b.Property<int>("Номинал")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<long>("ЦенаВБазовой")
                    .HasColumnType("INTEGER");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                b.HasIndex("ЕдиницаИд", "Дата")
                    .IsUnique();

                b.ToTable("ЦеныЕдиниц", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ШаблонОперации", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<Guid?>("КонтактИд")
                    .HasColumnType("TEXT");

                b.Property<Guid>("ПравилоИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СтатьяИд")
                    .HasColumnType("TEXT");

                b.Property<long>("Сумма")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("СчётПолучателяИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("УчастникИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ПравилоИд");

                b.HasIndex("РевизияUtc");

                b.ToTable("ШаблоныОпераций", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany()
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade);

                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.Cascade);

                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                    .WithMany()
                    .HasForeignKey("СчётИд")
                    .OnDelete(DeleteBehavior.Cascade);

                b.Navigation("Операция");

                b.Navigation("Проект");

                b.Navigation("Счёт");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany("Движения")
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                    .WithMany()
                    .HasForeignKey("СчётИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Операция");

                b.Navigation("Счёт");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Контакт", "Контакт")
                    .WithMany()
                    .HasForeignKey("КонтактИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.Магазин", "Магазин")
                    .WithMany()
                    .HasForeignKey("МагазинИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.Участник", "Участник")
                    .WithMany()
                    .HasForeignKey("УчастникИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("Контакт");

                b.Navigation("Магазин");

                b.Navigation("Проект");

                b.Navigation("Участник");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Правило", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Распределение", "Распределение")
                    .WithMany()
                    .HasForeignKey("РаспределениеИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("Распределение");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Проект", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмеренияПоУмолчанию")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИзмеренияПоУмолчаниюИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "ЕдиницаПоУмолчанию")
                    .WithMany()
                    .HasForeignKey("ЕдиницаПоУмолчаниюИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.Статья", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("ЕдиницаИзмеренияПоУмолчанию");

                b.Navigation("ЕдиницаПоУмолчанию");

                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаБюджета", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ПериодБюджета", "Период")
                    .WithMany("Строки")
                    .HasForeignKey("ПериодИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.Cascade);

                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("Период");

                b.Navigation("Проект");

                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИзмеренияИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany("Разбиение")
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("ЕдиницаИзмерения");

                b.Navigation("Операция");

                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРаспределения", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Распределение", "Распределение")
                    .WithMany("Строки")
                    .HasForeignKey("РаспределениеИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Распределение");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.SetNull);

                b.HasOne("CybeRio.Core.Сущности.Счёт", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("Единица");

                b.Navigation("Проект");

                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany("Цены")
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Единица");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ШаблонОперации", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Правило", "Правило")
                    .WithMany("Шаблоны")
                    .HasForeignKey("ПравилоИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Правило");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
            {
                b.Navigation("Цены");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
            {
                b.Navigation("Движения");

                b.Navigation("Разбиение");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПериодБюджета", b =>
            {
                b.Navigation("Строки");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Правило", b =>
            {
                b.Navigation("Шаблоны");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                b.Navigation("Потомки");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Распределение", b =>
            {
                b.Navigation("Строки");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                b.Navigation("Потомки");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
            {
                b.Navigation("Потомки");
            });
#pragma warning restore 612, 618
        }
    }
}
