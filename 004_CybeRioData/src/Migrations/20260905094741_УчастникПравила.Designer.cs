using System;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CybeRio.Data;
using CybeRio.Core.Сущности;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260905094741_УчастникПравила")]
    public class УчастникПравила : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so SQLite can add it with a plain ALTER TABLE ADD COLUMN and
            // every existing recurring rule keeps running with no participant; a non-nullable Guid
            // would need a default value for all current rows.
            migrationBuilder.AddColumn<Guid>(
                name: "УчастникИд",
                table: "Повторения",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column in SQLite forces EF Core to rebuild the whole Повторения table
            // (create a copy, move the rows, swap the names), so participant links stored after Up
            // are lost on the way down.
            migrationBuilder.DropColumn(
                name: "УчастникИд",
                table: "Повторения");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This snapshot has to match the model in КонтекстБазы exactly; the next migration is
            // diffed against it, so a hand edit here shows up later as a phantom or missing
            // change.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.11");

            // The key has no ValueGeneratedOnAdd, so the caller must set Ид itself; with no
            // relationship declared, nothing in the schema ties this row to a participant.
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

                    // Set on every synced row along with СозданоUtc and the nullable УдаленоUtc; a
                    // soft-deleted row stays in the table and still counts for unique indexes and
                    // Restrict keys.
                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ОперацияИд");

                    b.HasIndex("ПроектИд");

                    // Every synced entity indexes РевизияUtc, so rows changed since a given
                    // revision time can be found without a full table scan.
                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётИд");

                    b.ToTable("Вложения", (string)null);
                });

            // Like the avatar table, the id is assigned by the caller and no foreign key is
            // declared, so keeping this row in step with the matching Вложение is up to the
            // application.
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

                    // Amounts are stored as whole integers, never floating point; the unit's
                    // ЗнаковПослеЗапятой says how many of the trailing digits are the fraction, so
                    // 12345 with 2 places reads as 123.45.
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

                    // Код is unique across all units, soft-deleted ones included, because the
                    // index has no filter; a code cannot be reused while an old row still holds
                    // it.
                    b.HasIndex("Код")
                        .IsUnique();

                    b.HasIndex("РевизияUtc");

                    b.ToTable("ЕдиницыУчёта", (string)null);
                });

            // The only entity keyed by a long that the database generates, so entries get an
            // increasing Номер in insert order, which can be read back in sequence.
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

                    // This composite index serves lookups of all journal entries for one row of
                    // one table; queries that filter on ЗаписьИд alone cannot use it as a prefix.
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

                    // Free text with no length limit or structure enforced by the schema; whatever
                    // reads it has to cope with null and with text it cannot parse.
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

            // Мета and Настройки are plain key/value tables keyed by a string, with no revision,
            // device or soft-delete columns, so any change tracking that relies on РевизияUtc
            // skips them.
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

                    // Capped at 64 characters and indexed but not unique, so the schema itself
                    // does not stop a second operation with the same fingerprint.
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

                    // Operations already carry a participant reference with an index and a
                    // Restrict key; this step gives recurring rules the same field, but without
                    // those constraints.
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

                    // The composite index matches a search for operations already generated from
                    // one rule on one date; ПовторениеИд comes first so a search by rule alone can
                    // use the index too.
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

                    // Stored as one text value and not as rows, so the database cannot index or
                    // query single skipped dates.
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

                    // New in this step. Null means the rule names no participant, which is the
                    // state every rule created before this migration is left in.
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

                    // Indexed but not unique, so two items can share the same path; lookups by
                    // Путь may return more than one row.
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

                    // The name and the integer type suggest hundredths of a percent, so 1250 would
                    // stand for 12.5%; nullable, so a line may give a plan amount instead of a
                    // percentage.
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

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    // Nullable hundredths, stored as an integer in the same way as ПроцентСотых.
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

                    // Required, up to 400 characters; it is stored as text and worked out outside
                    // the database, so the schema does not check its syntax.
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

                    // At most one price per unit per date, deleted rows included; writing a second
                    // rate for the same day has to update the existing row instead of inserting a
                    // new one.
                    b.HasIndex("ЕдиницаИд", "Дата")
                        .IsUnique();

                    b.ToTable("ЦеныЕдиниц", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    // All three links cascade, so deleting an operation, project or account
                    // removes its attachment rows; the bytes in ВложенияДанные have no declared
                    // key and are not removed by these cascades.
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
                    // Account movements belong to their operation and are deleted with it, while
                    // the Restrict key on СчётИд blocks deleting an account that still has
                    // movements.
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

                    // Restrict means a participant that operations still point to cannot be
                    // deleted until those operations are repointed or cleared.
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

            // Unlike Операция, Повторение gets no relationship or index for УчастникИд here, so
            // the database applies no foreign key check to the new column; a participant id that
            // no longer exists stays in the rule as it is.
            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
                    // SetNull means deleting a scenario leaves its recurring rules in place with
                    // СценарийИд cleared rather than deleting them.
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Сценарий");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    // Restrict on the parent link means a project can only be deleted once it has
                    // no child projects; the same rule holds for Статья and Счёт.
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

                    // A budget line is deleted along with its project, but the Restrict key on
                    // Статья blocks deleting an article that budget lines still use.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаСценария", b =>
                {
                    // Deleting a project clears it from scenario lines instead of deleting them,
                    // while both account links use Restrict and block deleting an account a
                    // scenario line still names.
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

                    // Deleting a project only clears it from accounts; the Restrict link to the
                    // parent account means a group cannot be deleted while it still has child
                    // accounts.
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
#pragma warning restore 612, 618
        }
    }
}
