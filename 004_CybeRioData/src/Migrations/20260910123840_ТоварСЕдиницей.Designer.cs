using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260910123840_ТоварСЕдиницей")]
    public class ТоварСЕдиницей : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing goods rows get NULL and the migration needs no
            // default value. A Guid is stored as TEXT because SQLite has no native GUID type.
            migrationBuilder.AddColumn<Guid>(
                name: "ЕдиницаИзмеренияИд",
                table: "Товары",
                type: "TEXT",
                nullable: true);

            // Indexes the new foreign-key column. Without it, every delete from ЕдиницыИзмерения
            // would scan the whole Товары table to check the Restrict rule added below.
            migrationBuilder.CreateIndex(
                name: "IX_Товары_ЕдиницаИзмеренияИд",
                table: "Товары",
                column: "ЕдиницаИзмеренияИд");

            // SQLite cannot add a constraint to an existing table with ALTER TABLE, so the EF Core
            // SQLite provider applies this step by rebuilding the Товары table and copying its
            // rows. Restrict makes deleting a unit fail while any good still points at it. Rows
            // holding NULL are not checked.
            migrationBuilder.AddForeignKey(
                name: "FK_Товары_ЕдиницыИзмерения_ЕдиницаИзмеренияИд",
                table: "Товары",
                column: "ЕдиницаИзмеренияИд",
                principalTable: "ЕдиницыИзмерения",
                principalColumn: "Ид",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes Up in reverse order: the foreign key goes first, then its index, then
            // the column they depend on.
            migrationBuilder.DropForeignKey(
                name: "FK_Товары_ЕдиницыИзмерения_ЕдиницаИзмеренияИд",
                table: "Товары");

            migrationBuilder.DropIndex(
                name: "IX_Товары_ЕдиницаИзмеренияИд",
                table: "Товары");

            // Dropping the column also rebuilds the table on SQLite and discards every unit
            // assigned to a good. Applying Up again brings the column back with NULL in every row.
            migrationBuilder.DropColumn(
                name: "ЕдиницаИзмеренияИд",
                table: "Товары");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core tooling version that produced this snapshot. It is metadata for
            // the tooling and does not affect the schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

            // BuildTargetModel describes the whole model as it stands after this migration. The
            // tooling compares against it when scaffolding the next migration, so it must match
            // the model snapshot and is not meant to be edited by hand.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
                {
                    // No ValueGeneratedOnAdd here, unlike most entities: the caller must set Ид
                    // before inserting.
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    // The null schema argument reflects that SQLite has no schemas; every table
                    // lives in the main database.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Ключ")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.Property<string>("Подпись")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СценарийИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("Умолчание")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СценарийИд");

                    b.ToTable("ВопросыСценариев", (string)null);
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

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    // A DateOnly is stored as TEXT. Ordering and the index on Дата only work
                    // because EF writes it in a fixed sortable text format.
                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    // A decimal is stored as TEXT because SQLite has no decimal type. SQL-side
                    // comparisons and sums on this column act on text, not on numbers.
                    b.Property<decimal>("Количество")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МестоВИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МестоИзИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Причина")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ТоварИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("Дата");

                    b.HasIndex("МестоВИд");

                    b.HasIndex("МестоИзИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("ТоварИд");

                    b.ToTable("ДвиженияТовара", (string)null);
                });

            // This is the principal table of the foreign key added in Up. Restrict on the Товар
            // side means a row here cannot be deleted while a good references it.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // A bool is stored as INTEGER 0 or 1 because SQLite has no boolean type.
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

            // ЕдиницаУчёта is a separate table from ЕдиницаИзмерения. Счёт, Статья and ЦенаЕдиницы
            // reference this one, and goods reference the other.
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

                    // Unique index: inserting a second row with the same Код fails at the
                    // database.
                    b.HasIndex("Код")
                        .IsUnique();

                    b.HasIndex("РевизияUtc");

                    b.ToTable("ЕдиницыУчёта", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
                {
                    // A long key generated on add maps to SQLite's INTEGER PRIMARY KEY. The
                    // database assigns increasing numbers, so Номер gives the insertion order of
                    // log entries.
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

                    // The composite index serves lookups by table and record together. Because of
                    // column order, it also serves lookups by Таблица alone, but not by ЗаписьИд
                    // alone.
                    b.HasIndex("Таблица", "ЗаписьИд");

                    b.ToTable("ЖурналИзменений", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ГруппаИд")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<string>("Ответы")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СценарийИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ГруппаИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СценарийИд");

                    b.ToTable("ЗапускиСценариев", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.КартинкаМеста", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("КартинкиМест", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.КартинкаТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("КартинкиТоваров", (string)null);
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

            modelBuilder.Entity("CybeRio.Core.Сущности.МестоТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивное")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Значок")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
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

                    b.ToTable("МестаТовара", (string)null);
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

                    b.Property<TimeOnly?>("Время")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ГруппаИд")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаПовторения")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("КонтактИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МагазинИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ОбщаяСтатьяИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("ОтпечатокИмпорта")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("ОтпечатокЧека")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПовторениеИд")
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

                    b.HasIndex("ОбщаяСтатьяИд");

                    b.HasIndex("ОтпечатокИмпорта");

                    b.HasIndex("ОтпечатокЧека");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("УчастникИд");

                    b.HasIndex("ПовторениеИд", "ДатаПовторения");

                    b.ToTable("Операции", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Ключ")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СтатьяИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("Ключ");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.ToTable("ПамятьИмпорта", (string)null);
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Активно")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ГоризонтСвой")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("ДатаНачала")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаОкончания")
                        .HasColumnType("TEXT");

                    b.Property<int>("ДеньМесяца")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ДниНедели")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("ЗаведеноПо")
                        .HasColumnType("TEXT");

                    b.Property<int>("Каждые")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("КонтактИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МагазинИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Месяц")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<long>("НеДеньгами")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ОтветыСценария")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ПаузаДо")
                        .HasColumnType("TEXT");

                    b.Property<int>("Перенос")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("ПропущенныеДаты")
                        .HasColumnType("TEXT");

                    b.Property<int>("Расписание")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<int?>("СколькоРаз")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СтатьяИд")
                        .HasColumnType("TEXT");

                    b.Property<long>("Сумма")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("СуммаУточняется")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("СценарийИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СчётКудаИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("УчастникИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СценарийИд");

                    b.ToTable("Повторения", (string)null);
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Сверка", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<long>("Остаток")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётИд", "Дата");

                    b.ToTable("Сверки", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // Статья carries two default-unit references: this one points to
                    // ЕдиницыИзмерения, and ЕдиницаПоУмолчаниюИд points to ЕдиницыУчёта.
                    b.Property<Guid?>("ЕдиницаИзмеренияПоУмолчаниюИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ЕдиницаПоУмолчаниюИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значок")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Избранное")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ПорядокИзбранного")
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

                    // The same measurement-unit reference as the new Товары column, with the same
                    // Restrict rule set below.
                    b.Property<Guid?>("ЕдиницаИзмеренияИд")
                        .HasColumnType("TEXT");

                    // Here Количество is a nullable INTEGER, while ДвижениеТовара.Количество is a
                    // decimal stored as TEXT.
                    b.Property<long?>("Количество")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("МестоИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ОперацияИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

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

                    b.Property<Guid?>("ТоварИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ЕдиницаИзмеренияИд");

                    b.HasIndex("МестоИд");

                    b.HasIndex("ОперацияИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.HasIndex("ТоварИд");

                    b.ToTable("СтрокиРазбиения", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("КонтактИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МагазинИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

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

                    b.Property<string>("СуммаФормула")
                        .IsRequired()
                        .HasMaxLength(400)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СценарийИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СчётКудаИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("УчастникИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.HasIndex("СценарийИд");

                    b.HasIndex("СчётИд");

                    b.HasIndex("СчётКудаИд");

                    b.ToTable("СтрокиСценариев", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Сценарий", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Избранное")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ПорядокИзбранного")
                        .HasColumnType("INTEGER");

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

                    b.ToTable("Сценарии", (string)null);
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

                    b.Property<int?>("ДеньПлатежа")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("ЕдиницаИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значок")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Избранное")
                        .HasColumnType("INTEGER");

                    b.Property<long?>("КредитныйЛимит")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("Портфель")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ПорядокИзбранного")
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    // Matches the column, index and foreign key created in Up. If they diverge,
                    // the next scaffolded migration will try to reconcile them.
                    b.Property<Guid?>("ЕдиницаИзмеренияИд")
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

                    b.HasKey("Ид");

                    b.HasIndex("ЕдиницаИзмеренияИд");

                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("РодительИд");

                    b.ToTable("Товары", (string)null);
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

                    b.Property<bool>("ПоУмолчанию")
                        .HasColumnType("INTEGER");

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

                    // Unique over (ЕдиницаИд, Дата): a unit can have at most one price per date,
                    // and a second insert for the same pair fails.
                    b.HasIndex("ЕдиницаИд", "Дата")
                        .IsUnique();

                    b.ToTable("ЦеныЕдиниц", (string)null);
                });

            // All three parents of Вложение are optional and cascade. Deleting an operation,
            // project or account also deletes the attachments linked to it.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany("Вопросы")
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Сценарий");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                        .WithMany("Движения")
                        .HasForeignKey("ОперацияИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Restrict: an account that still has movements cannot be deleted. The
                    // movements themselves do cascade away with their operation.
                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Операция");

                    b.Navigation("Счёт");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеТовара", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.МестоТовара", "МестоВ")
                        .WithMany()
                        .HasForeignKey("МестоВИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("CybeRio.Core.Сущности.МестоТовара", "МестоИз")
                        .WithMany()
                        .HasForeignKey("МестоИзИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("CybeRio.Core.Сущности.Товар", "Товар")
                        .WithMany()
                        .HasForeignKey("ТоварИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("МестоВ");

                    b.Navigation("МестоИз");

                    b.Navigation("Товар");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Сценарий");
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

                    b.HasOne("CybeRio.Core.Сущности.Статья", "ОбщаяСтатья")
                        .WithMany()
                        .HasForeignKey("ОбщаяСтатьяИд")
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

                    b.Navigation("ОбщаяСтатья");

                    b.Navigation("Проект");

                    b.Navigation("Участник");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Статья");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
                    // SetNull: deleting a scenario keeps its repetitions and clears their
                    // СценарийИд.
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Сценарий");
                });

            // Self-reference with Restrict: a project that still has children cannot be deleted,
            // so a tree must be removed from the leaves upward.
            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Проект", "Родитель")
                        .WithMany("Потомки")
                        .HasForeignKey("РодительИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Родитель");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Сверка", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Счёт");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    // Restrict: a measurement unit used as an article's default cannot be deleted
                    // either, alongside goods and split lines.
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

                    // Deleting a project cascades to its budget lines. Deleting an article is
                    // blocked while any budget line references it.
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

                    b.HasOne("CybeRio.Core.Сущности.МестоТовара", "Место")
                        .WithMany()
                        .HasForeignKey("МестоИд")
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

                    b.HasOne("CybeRio.Core.Сущности.Товар", "Товар")
                        .WithMany()
                        .HasForeignKey("ТоварИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ЕдиницаИзмерения");

                    b.Navigation("Место");

                    b.Navigation("Операция");

                    b.Navigation("Статья");

                    b.Navigation("Товар");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаСценария", b =>
                {
                    // Deleting a project clears the project on scenario lines instead of removing
                    // those lines.
                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany("Строки")
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "СчётКуда")
                        .WithMany()
                        .HasForeignKey("СчётКудаИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Проект");

                    b.Navigation("Статья");

                    b.Navigation("Сценарий");

                    b.Navigation("Счёт");

                    b.Navigation("СчётКуда");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                        .WithMany()
                        .HasForeignKey("ЕдиницаИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Deleting a project clears ПроектИд on its accounts. The accounts remain.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    // This is the model-side form of the foreign key created in Up. Both use
                    // Restrict, so the database and EF agree on deletes.
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                        .WithMany()
                        .HasForeignKey("ЕдиницаИзмеренияИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Goods form a tree. Restrict blocks deleting a good that still has children.
                    b.HasOne("CybeRio.Core.Сущности.Товар", "Родитель")
                        .WithMany("Потомки")
                        .HasForeignKey("РодительИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ЕдиницаИзмерения");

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

            // The blocks from here on only declare the collection side of relationships already
            // configured above, so each end knows its inverse navigation.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    b.Navigation("Потомки");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    b.Navigation("Потомки");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Сценарий", b =>
                {
                    b.Navigation("Вопросы");

                    b.Navigation("Строки");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
                {
                    b.Navigation("Потомки");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    b.Navigation("Потомки");
                });
#pragma warning restore 612, 618
        }
    }
}
