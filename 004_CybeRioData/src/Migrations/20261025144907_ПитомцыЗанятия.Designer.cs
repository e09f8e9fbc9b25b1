using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations
{
    public partial class ПитомцыЗанятия : Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.11");

            // Picture store holding one required BLOB per row. No relationship is declared for
            // this table, so deleting any other row never removes or blocks a row here, and
            // nothing checks what its Ид matches.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
                {
                    // Ид has no ValueGeneratedOnAdd, so EF Core never fills it. The caller must
                    // assign it before insert, and two new rows with the same value fail on the
                    // primary key at SaveChanges.
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    // The null argument is the schema, which SQLite does not use. The cast picks
                    // the overload taking a schema string instead of a table-builder action.
                    b.ToTable("АватарыУчастников", (string)null);
                });

            // ВесПитомца is the first entity carrying the shared set of СозданоUtc, РевизияUtc,
            // nullable УдаленоUtc and УстройствоИд, plus an index on РевизияUtc. An entity added
            // beside these needs the same columns and index to match them.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВесПитомца", b =>
                {
                    // With ValueGeneratedOnAdd on a Guid key, EF Core assigns a new value on the
                    // client when the caller has not set one.
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<long>("Граммы")
                        .HasColumnType("INTEGER");

                    // DateOnly is written as TEXT in yyyy-MM-dd form, which sorts in date order.
                    // The index below therefore returns a pet's rows chronologically.
                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ПитомецИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    // DateTime is stored as TEXT in one fixed, left-to-right format, so text order
                    // equals time order only while every value goes through EF Core with the same
                    // DateTimeKind.
                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    // Filling this column leaves the row in place. The cascades, Restrict checks
                    // and unique indexes in this model keep counting it until the row is actually
                    // deleted.
                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    // A range query on РевизияUtc, such as everything after a given instant, can
                    // use this index; without it, SQLite scans the whole table.
                    b.HasIndex("РевизияUtc");

                    // Non-unique, so any number of rows per pet per day is accepted. Because
                    // ПитомецИд leads this index, EF Core treats it as the index for the foreign
                    // key and creates no separate one. Putting Дата first would make the next
                    // migration add a standalone ПитомецИд index.
                    b.HasIndex("ПитомецИд", "Дата");

                    b.ToTable("ВесПитомцев", (string)null);
                });

            // This table has no BLOB column, so listing attachments never reads file bytes.
            // ВложенияДанные holds a Данные BLOB, but no relationship is declared between the two
            // tables.
            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // SQLite does not enforce lengths on TEXT, so 260 lives only in the EF model.
                    // A longer name is stored unless code rejects it first.
                    b.Property<string>("ИмяФайла")
                        .IsRequired()
                        .HasMaxLength(260)
                        .HasColumnType("TEXT");

                    // Three optional links, each cascading (declared further down). The row goes
                    // when any one of the referenced Операция, Проект or Счёт is deleted, even if
                    // the other links point elsewhere. The schema also accepts a row with all
                    // three null.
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

            // Caller-assigned Ид and no declared relationship, as for АватарыУчастников. Deleting
            // a Вложение never touches this table, and a row here never blocks any delete.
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

            // Question rows owned by a Сценарий; they cascade away with it.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Ключ is neither indexed nor unique, so as far as the database is concerned
                    // two questions of one Сценарий may share a Ключ.
                    b.Property<string>("Ключ")
                        .IsRequired()
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.Property<string>("Подпись")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // Порядок has no uniqueness, so rows with equal values come back in no fixed
                    // order unless a query adds a tie-breaker.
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

            // Movement of one Операция on one Счёт. It cascades with its Операция, but it blocks
            // deletion of its Счёт.
            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // No relationship is declared for ЕдиницаИд, so the database accepts any Guid
                    // here without checking it against ЕдиницыУчёта.
                    b.Property<Guid>("ЕдиницаИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ОперацияИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    // Сумма is a signed 64-bit INTEGER; negative amounts are representable, and no
                    // sign rule exists at the column level.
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

                    // СчётИд leads this index, so it also serves the Счёт foreign key and no
                    // single-column СчётИд index exists. ОперацияИд is second here, which is why
                    // it has its own index above.
                    b.HasIndex("СчётИд", "ОперацияИд");

                    b.ToTable("ДвиженияПоСчетам", (string)null);
                });

            // ДвижениеТовара needs a Товар and can name two places, both nullable; every link here
            // is Restrict.
            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Stored as a plain number. If the property is an enum, renumbering or
                    // reordering its members changes the meaning of rows already stored.
                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    // decimal is stored as TEXT here. Raw SQL that sorts or compares Количество
                    // therefore compares strings: '10.5' sorts before '9.25'. Numeric ordering
                    // holds only for work done after the values are read back as decimal.
                    b.Property<decimal>("Количество")
                        .HasColumnType("TEXT");

                    // МестоВИд and МестоИзИд are both optional, so the schema accepts a movement
                    // with either, both or neither place.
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

                    // Дата is indexed on its own here, not paired with an owner, so a date range
                    // across all goods can use it.
                    b.HasIndex("Дата");

                    b.HasIndex("МестоВИд");

                    b.HasIndex("МестоИзИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("ТоварИд");

                    b.ToTable("ДвиженияТовара", (string)null);
                });

            // A unit of measure. Статьи, СтрокиРазбиения and Товары block its deletion, while
            // Счётчики only lose the link.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // A plain int with no range check, so the database accepts negative or very
                    // large values alike.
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

            // An accounting unit with a unique Код. Счета, ЦеныЕдиниц and default units on Статьи
            // all block its deletion.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // Nothing in the schema limits Базовая to a single row; any such rule has to
                    // be kept by code.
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

                    // As with every max length here, 8 is not enforced by SQLite.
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

                    // Unique with no filter: a row with УдаленоUtc set still holds its Код.
                    // SQLite's default BINARY collation compares case-sensitively, so codes
                    // differing only in letter case count as distinct.
                    b.HasIndex("Код")
                        .IsUnique();

                    b.HasIndex("РевизияUtc");

                    b.ToTable("ЕдиницыУчёта", (string)null);
                });

            // ЗанятиеПитомца is the table this migration adds. It follows the other per-pet
            // tables: a required Питомец that cascades, and a non-unique (ПитомецИд, Дата) index.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗанятиеПитомца", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ПитомецИд")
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

                    // Цена is NOT NULL, so every row has a price, and a row saved without one
                    // holds 0. The schema cannot tell an unset price from a zero one, unlike the
                    // nullable ЦенаЗанятия on Питомец.
                    b.Property<long>("Цена")
                        .HasColumnType("INTEGER");

                    // Required makes Что NOT NULL, but an empty string still passes, and the 200
                    // limit is not enforced by SQLite.
                    b.Property<string>("Что")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    // Same layout as ВесПитомцев: any number of rows per pet per day, and the
                    // leading ПитомецИд doubles as the foreign-key index.
                    b.HasIndex("ПитомецИд", "Дата");

                    b.ToTable("ЗанятияПитомцев", (string)null);
                });

            // The journal is the only entity here keyed by an integer. It has no СозданоUtc or
            // УдаленоUtc, and no relationship is declared to the rows it names.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
                {
                    // SQLite assigns Номер on insert. A new entry left at 0 is treated by EF Core
                    // as unset, so the database picks the number and EF reads it back after
                    // SaveChanges.
                    b.Property<long>("Номер")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Действие")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("ЗаписьИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    // Таблица is required and unbounded text. Lookups through the (Таблица,
                    // ЗаписьИд) index match only the exact stored string, letter case included.
                    b.Property<string>("Таблица")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Номер");

                    b.HasIndex("РевизияUtc");

                    // Serves the lookup of every entry for one row of one table, in a single index
                    // range.
                    b.HasIndex("Таблица", "ЗаписьИд");

                    b.ToTable("ЖурналИзменений", (string)null);
                });

            // A run of a Сценарий; it cascades away with its Сценарий.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // ГруппаИд is indexed but has no declared relationship, so the database
                    // accepts any value.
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

            // Same shape as АватарыУчастников: a caller-assigned Ид, a required BLOB and no
            // relationship.
            modelBuilder.Entity("CybeRio.Core.Сущности.КартинкаМашины", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("КартинкиМашин", (string)null);
                });

            // Same shape as АватарыУчастников: a caller-assigned Ид, a required BLOB and no
            // relationship.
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

            // Same shape as АватарыУчастников: a caller-assigned Ид, a required BLOB and no
            // relationship.
            modelBuilder.Entity("CybeRio.Core.Сущности.КартинкаПитомца", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("КартинкиПитомцев", (string)null);
                });

            // Same shape as АватарыУчастников: a caller-assigned Ид, a required BLOB and no
            // relationship.
            modelBuilder.Entity("CybeRio.Core.Сущности.КартинкаПроекта", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("КартинкиПроектов", (string)null);
                });

            // Same shape as АватарыУчастников: a caller-assigned Ид, a required BLOB and no
            // relationship.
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

            // Any Операция pointing at a Контакт blocks its deletion.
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

                    b.Property<int>("Порядок")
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

                    // Non-unique index, so two rows may share a Название.
                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.ToTable("Контакты", (string)null);
                });

            // Магазин is also the target of Питомец.Клиника. Deleting one fails while any Операция
            // refers to it; once it succeeds, Питомцы that pointed at it get a null КлиникаИд.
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

                    b.Property<int>("Порядок")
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

                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.ToTable("Магазины", (string)null);
                });

            // Машина owns ПробегМашин, which cascades. Сроки only lose their link when a Машина
            // goes.
            modelBuilder.Entity("CybeRio.Core.Сущности.Машина", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // Госномер is nullable, unindexed and not unique, so several cars may carry
                    // the same value.
                    b.Property<string>("Госномер")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Кузов")
                        .HasMaxLength(40)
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

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Цвет")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётИд");

                    b.ToTable("Машины", (string)null);
                });

            // A storage place. Any ДвижениеТовара (either side) or СтрокаРазбиения naming it
            // blocks its deletion.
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

            // Мета has a string key and none of the shared revision columns, so changes here leave
            // no РевизияUtc trace. Keys compare case-sensitively under SQLite's default collation.
            modelBuilder.Entity("CybeRio.Core.Сущности.Мета", b =>
                {
                    b.Property<string>("Ключ")
                        .HasColumnType("TEXT");

                    // A key stored with a null Значение is a different state from a key with no
                    // row at all.
                    b.Property<string>("Значение")
                        .HasColumnType("TEXT");

                    b.HasKey("Ключ");

                    b.ToTable("Мета", (string)null);
                });

            // Настройки has the same layout as Мета: a string key, a nullable value and no
            // revision columns.
            modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
                {
                    b.Property<string>("Ключ")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значение")
                        .HasColumnType("TEXT");

                    b.HasKey("Ключ");

                    b.ToTable("Настройки", (string)null);
                });

            // Операция owns ДвиженияПоСчетам, СтрокиРазбиения and Вложения, which all cascade with
            // it. Every link from it to other tables is Restrict.
            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    // TimeOnly is stored as TEXT in HH:mm:ss form, which sorts in time order; null
                    // means no time of day was recorded.
                    b.Property<TimeOnly?>("Время")
                        .HasColumnType("TEXT");

                    // ГруппаИд, ПовторениеИд and the other Ид columns without a relationship below
                    // are plain values that the database never checks.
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

                    // Both fingerprint columns have non-unique indexes, so the database does not
                    // reject a repeated value. Any check for an existing fingerprint has to run in
                    // code before the insert.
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

                    // No uniqueness within a day; equal values leave the order between such rows
                    // open.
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

                    b.Property<long?>("СтоимостьПосле")
                        .HasColumnType("INTEGER");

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

                    // This is a partial index: only rows with a value are in it. SQLite uses it
                    // only when the query's WHERE implies the filter; any comparison such as
                    // СтоимостьПосле > 0 does. The filter is raw SQL with the column name quoted
                    // inside the string, so renaming the property or column means editing this
                    // string by hand.
                    b.HasIndex("СтоимостьПосле")
                        .HasFilter("\"СтоимостьПосле\" IS NOT NULL");

                    b.HasIndex("УчастникИд");

                    // Non-unique, so one Повторение may have several operations on the same
                    // ДатаПовторения. Queries by ПовторениеИд alone can use the leading column.
                    b.HasIndex("ПовторениеИд", "ДатаПовторения");

                    b.ToTable("Операции", (string)null);
                });

            // Each Было/Стало pair is nullable, so a row may record a date change, a kilometre
            // change, both or neither.
            modelBuilder.Entity("CybeRio.Core.Сущности.ОтметкаСрока", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("БылоДо")
                        .HasColumnType("TEXT");

                    b.Property<long?>("БылоКм")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<long?>("Км")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СрокИд")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("СталоДо")
                        .HasColumnType("TEXT");

                    b.Property<long?>("СталоКм")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СрокИд", "Дата");

                    b.ToTable("ОтметкиСроков", (string)null);
                });

            // Ключ has a non-unique index, so one Ключ may map to several Статьи. Rows cascade
            // away with their Статья.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // 300 is kept in the model only; SQLite stores longer keys unchanged.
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

            // ДатаС and ДатаПо are never checked against each other, and periods may overlap.
            // Deleting a period removes its СтрокиБюджета.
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

            // Питомец owns ВесПитомцев, ЗанятияПитомцев, ПоголовьеПитомцев and ПродукцияПитомцев,
            // which cascade with it. Its links to Магазин and Проект are cleared, not blocked,
            // when those go.
            modelBuilder.Entity("CybeRio.Core.Сущности.Питомец", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Вид")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<int>("Выбытие")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("ДатаВыбытия")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаПоступления")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаРождения")
                        .HasColumnType("TEXT");

                    b.Property<long?>("Задаток")
                        .HasColumnType("INTEGER");

                    // КлиникаИд refers to Магазины (see the relationships below); there is no
                    // separate table for it.
                    b.Property<Guid?>("КлиникаИд")
                        .HasColumnType("TEXT");

                    // Количество is a non-null int; the schema sets no lower bound, so 0 and
                    // negative values are accepted.
                    b.Property<int>("Количество")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Кому")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Куратор")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // МатьИд and ОтецИд have no declared relationship and no index. Deleting a pet
                    // leaves these values on other pets unchanged.
                    b.Property<Guid?>("МатьИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Окрас")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ОтецИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("ОтецЧужой")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Откуда")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Пол")
                        .HasColumnType("INTEGER");

                    // ПомётИд is indexed but has no declared relationship, so the database accepts
                    // any value.
                    b.Property<Guid?>("ПомётИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Порода")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<bool>("РождениеПримерно")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Роль")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<int>("Статус")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Телефон")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.Property<string>("УКого")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Хозяин")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<long?>("Цена")
                        .HasColumnType("INTEGER");

                    // Nullable, unlike the NOT NULL Цена on ЗанятияПитомцев; here null and 0
                    // remain distinct states.
                    b.Property<long?>("ЦенаЗанятия")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Чип")
                        .HasMaxLength(60)
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("КлиникаИд");

                    b.HasIndex("ПомётИд");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    // Роль is an int with its own index, so filtering pets by it can use the
                    // index.
                    b.HasIndex("Роль");

                    b.ToTable("Питомцы", (string)null);
                });

            // Повторение declares relationships only for ОбщаяСтатьяИд, СтавкаСчётаИд and
            // СценарийИд. Its other Ид columns are plain values the database never checks.
            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Активно")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<TimeOnly?>("Время")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ГоризонтСвой")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("ДатаНачала")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаОкончания")
                        .HasColumnType("TEXT");

                    // ДеньМесяца, ДниНедели, Месяц and Каждые are plain ints with no range checks
                    // at the database level.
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

                    b.Property<Guid?>("ОбщаяСтатьяИд")
                        .HasColumnType("TEXT");

                    // ОтветыСценария, ПропущенныеДаты and Состав are unbounded text. The database
                    // neither indexes nor constrains anything inside them.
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

                    b.Property<string>("Состав")
                        .HasColumnType("TEXT");

                    // This is the one link from Повторение that cascades, so deleting the
                    // referenced Счёт deletes the Повторение instead of clearing the link.
                    b.Property<Guid?>("СтавкаСчётаИд")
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

                    b.HasIndex("ОбщаяСтатьяИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтавкаСчётаИд");

                    b.HasIndex("СценарийИд");

                    b.ToTable("Повторения", (string)null);
                });

            // Изменение is a signed int, so one row can record either a rise or a fall.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПоголовьеПитомца", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<int>("Изменение")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("ПитомецИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Причина")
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

                    b.HasIndex("ПитомецИд", "Дата");

                    b.ToTable("ПоголовьеПитомцев", (string)null);
                });

            // Readings cascade with their Счётчик. The (СчётчикИд, Дата) index is non-unique, so
            // two readings on one day are both kept.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПоказаниеСчётчика", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Замена")
                        .HasColumnType("INTEGER");

                    // Same TEXT storage for decimal as in ДвижениеТовара: in raw SQL, '100.2'
                    // sorts before '99.8', so the newest reading may not come out as the largest
                    // value.
                    b.Property<decimal>("Значение")
                        .HasColumnType("TEXT");

                    // Nullable, so a reading can carry one value, or two or three.
                    b.Property<decimal?>("ЗначениеТ2")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("ЗначениеТ3")
                        .HasColumnType("TEXT");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СчётчикИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётчикИд", "Дата");

                    b.ToTable("ПоказанияСчётчиков", (string)null);
                });

            // Mileage rows cascade with their Машина; several rows on one date are allowed.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПробегМашины", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<long>("Км")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("МашинаИд")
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

                    b.HasIndex("МашинаИд", "Дата");

                    b.ToTable("ПробегМашин", (string)null);
                });

            // Количество is decimal stored as TEXT, while ЦенаЗаЕдиницу is an INTEGER. Multiplying
            // the two yields a decimal, which must be rounded before it lands in any INTEGER
            // column.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПродукцияПитомца", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Количество")
                        .HasColumnType("TEXT");

                    // Мера is required, so NOT NULL, but an empty string passes; 20 is not
                    // enforced by SQLite.
                    b.Property<string>("Мера")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ПитомецИд")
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

                    b.Property<long>("ЦенаЗаЕдиницу")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Что")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("ПитомецИд", "Дата");

                    b.ToTable("ПродукцияПитомцев", (string)null);
                });

            // Deleting a Проект fails while any Операция or child Проект refers to it. When the
            // delete succeeds, its Вложения and СтрокиБюджета are deleted with it. Машины,
            // Питомцы, СтрокиСценариев and Счета that pointed at it keep their rows with a null
            // ПроектИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаЗакрытия")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаНачала")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаОкончания")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значок")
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

                    // Путь has a non-unique index, so two projects may share a path as far as the
                    // database is concerned; 600 is not enforced.
                    b.Property<string>("Путь")
                        .IsRequired()
                        .HasMaxLength(600)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("РодительИд")
                        .HasColumnType("TEXT");

                    b.Property<long?>("Смета")
                        .HasColumnType("INTEGER");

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

            // The (СчётИд, Дата) index is non-unique, so several Сверки for one account on one day
            // are all kept. They cascade with their Счёт.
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

            // МашинаИд and ПитомецИд are both optional and both SetNull, so a Срок may name
            // either, both or neither, and it survives deletion of either owner.
            modelBuilder.Entity("CybeRio.Core.Сущности.Срок", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("ДействуетДо")
                        .HasColumnType("TEXT");

                    b.Property<int>("ЗаДней")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("КаждыеДней")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("КаждыеКм")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("КаждыеМесяцев")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("МашинаИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПитомецИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    // СледующийКм is nullable, so a Срок with no kilometre target stores null
                    // here.
                    b.Property<long?>("СледующийКм")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СтатьяИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("МашинаИд");

                    b.HasIndex("ПитомецИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.ToTable("Сроки", (string)null);
                });

            // Deleting a Статья fails while an Операция (as ОбщаяСтатья), a СтрокаБюджета, a
            // СтрокаРазбиения, a СтрокаСценария or a child Статья refers to it. When the delete
            // succeeds, its ПамятьИмпорта rows go with it. Повторения, Сроки, Счета and Счётчики
            // that pointed at it keep their rows with a null link.
            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // The two default-unit links point at different tables (ЕдиницаИзмерения and
                    // ЕдиницаУчёта). Both are Restrict, so either unit blocks its own deletion
                    // while set here.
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

            // Budget lines cascade with their ПериодБюджета and with a linked Проект, but a linked
            // Статья blocks deletion.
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

                    // Nullable, while ПланСумма is NOT NULL, so every line has a plan amount
                    // whether or not ПроцентСотых is set.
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

                    // Both composite indexes lead with ПериодИд, which covers the Период foreign
                    // key. ПроектИд and СтатьяИд still have their own indexes because neither
                    // leads an index.
                    b.HasIndex("ПериодИд", "ПроектИд");

                    b.HasIndex("ПериодИд", "СтатьяИд");

                    b.ToTable("СтрокиБюджета", (string)null);
                });

            // Split rows cascade with their Операция. Every other link here (unit, place, Статья,
            // Товар) is Restrict.
            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ЕдиницаИзмеренияИд")
                        .HasColumnType("TEXT");

                    // Unlike the decimal quantities elsewhere, this Количество is a nullable
                    // INTEGER, so it holds whole values only.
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

            // Script rows cascade with their Сценарий. A linked Проект is cleared on delete, while
            // a Статья or either Счёт blocks the delete.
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

                    // СуммаФормула is required, so NOT NULL, but an empty string passes; the 400
                    // limit is not enforced by SQLite.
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

            // Deleting a Сценарий removes its Вопросы, Строки and ЗапускиСценариев, and clears
            // СценарийИд on Повторения.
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

            // Счёт refers to itself twice: through Родитель, which is Restrict, and through
            // СчётНачисления, which is SetNull.
            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ДеньНачисления")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ДеньПлатежа")
                        .HasColumnType("INTEGER");

                    // ЕдиницаИд is required and Restrict, so an ЕдиницаУчёта cannot be deleted
                    // while any Счёт uses it.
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

                    b.Property<int?>("НачислятьРазВМесяцев")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ОстатокКакВБанке")
                        .HasColumnType("INTEGER");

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

                    // Путь has a non-unique index with the same unenforced 600 limit as on Проекты
                    // and Статьи.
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

                    b.Property<int?>("СтавкаСотых")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("СтатьяНачисленияИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СчётНачисленияИд")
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

                    b.HasIndex("СтатьяНачисленияИд");

                    b.HasIndex("СчётНачисленияИд");

                    b.ToTable("Счета", (string)null);
                });

            // A meter owns ПоказанияСчётчиков, which cascade. Its unit and Статья links are
            // cleared, not blocked, when those rows go.
            modelBuilder.Entity("CybeRio.Core.Сущности.Счётчик", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("ДатаПоверки")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ЕдиницаИзмеренияИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Знаков")
                        .HasColumnType("INTEGER");

                    // The database default of 1 works with ValueGeneratedOnAdd. When a new Счётчик
                    // still has Зон at the CLR default of 0, EF Core leaves the column out of the
                    // INSERT and SQLite stores 1. So inserting with Зон = 0 yields a row with 1,
                    // and Зон = 3 stores 3. Through an EF insert, 0 can never be stored here.
                    b.Property<int>("Зон")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(1);

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Номер")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int?>("ПередаватьПо")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ПередаватьС")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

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

                    b.HasKey("Ид");

                    b.HasIndex("ЕдиницаИзмеренияИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.ToTable("Счётчики", (string)null);
                });

            // Товар refers to itself through Родитель, which is Restrict, so a Товар with children
            // cannot be deleted until they are moved or removed.
            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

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

                    b.Property<long?>("ЦенаПродажи")
                        .HasColumnType("INTEGER");

                    b.HasKey("Ид");

                    b.HasIndex("ЕдиницаИзмеренияИд");

                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("РодительИд");

                    b.ToTable("Товары", (string)null);
                });

            // Any Операция naming an Участник blocks its deletion. Nothing in the schema limits
            // ПоУмолчанию to one row.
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

            // ЦенаЕдиницы holds one value per unit per date, as the unique index below enforces;
            // its ЕдиницаУчёта cannot be deleted while such rows exist.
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

                    // This index is unique, so there is one price per ЕдиницаИд per Дата; a second
                    // insert for the same pair fails at SaveChanges. The index has no filter, so a
                    // row with УдаленоUtc set still occupies its pair.
                    b.HasIndex("ЕдиницаИд", "Дата")
                        .IsUnique();

                    b.ToTable("ЦеныЕдиниц", (string)null);
                });

            // Relationships start here, apart from the columns above. Each DeleteBehavior becomes
            // an ON DELETE rule in the migration SQL and also governs what EF Core does to tracked
            // dependents when the principal is removed.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВесПитомца", b =>
                {
                    // Cascade acts only on a real DELETE of the Питомец; setting УдаленоUtc on it
                    // leaves these rows untouched.
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    // All three links cascade, so whichever referenced row is deleted first takes
                    // the attachment with it.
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
                    // The movements go with their Операция.
                    b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                        .WithMany("Движения")
                        .HasForeignKey("ОперацияИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Restrict: a Счёт with any movement row cannot be deleted, even when those
                    // rows have УдаленоUtc set.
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
                    // Both place links are Restrict, so a place used on either side of a movement
                    // cannot be deleted.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗанятиеПитомца", b =>
                {
                    // Same cascade as the other per-pet tables: ЗанятияПитомцев rows go when the
                    // Питомец row is deleted.
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Машина", b =>
                {
                    // Deleting the Проект or Счёт keeps the Машина and only clears the link.
                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Проект");

                    b.Navigation("Счёт");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
                {
                    // Every link from Операция is Restrict. A Контакт, Магазин, Статья, Проект or
                    // Участник used by any operation cannot be deleted.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.ОтметкаСрока", b =>
                {
                    // Marks go with their Срок.
                    b.HasOne("CybeRio.Core.Сущности.Срок", "Срок")
                        .WithMany()
                        .HasForeignKey("СрокИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Срок");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
                {
                    // Import memory goes with its Статья instead of blocking the delete.
                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Статья");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Питомец", b =>
                {
                    // The navigation is named Клиника but targets Магазин. Deleting that Магазин
                    // only clears КлиникаИд on the pet, while an Операция on the same Магазин
                    // still blocks the delete.
                    b.HasOne("CybeRio.Core.Сущности.Магазин", "Клиника")
                        .WithMany()
                        .HasForeignKey("КлиникаИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Клиника");

                    b.Navigation("Проект");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
                    // ОбщаяСтатья and Сценарий are cleared on delete, while СтавкаСчёта below
                    // takes the whole Повторение with it.
                    b.HasOne("CybeRio.Core.Сущности.Статья", "ОбщаяСтатья")
                        .WithMany()
                        .HasForeignKey("ОбщаяСтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "СтавкаСчёта")
                        .WithMany()
                        .HasForeignKey("СтавкаСчётаИд")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ОбщаяСтатья");

                    b.Navigation("СтавкаСчёта");

                    b.Navigation("Сценарий");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПоголовьеПитомца", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПоказаниеСчётчика", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Счётчик", "Счётчик")
                        .WithMany()
                        .HasForeignKey("СчётчикИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Счётчик");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПробегМашины", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                        .WithMany()
                        .HasForeignKey("МашинаИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Машина");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПродукцияПитомца", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    // Restrict on Родитель: a Проект with children cannot be deleted until they
                    // are re-parented or removed.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Срок", b =>
                {
                    // All three links are SetNull, so a Срок survives the loss of its Машина,
                    // Питомец or Статья.
                    b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                        .WithMany()
                        .HasForeignKey("МашинаИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Машина");

                    b.Navigation("Питомец");

                    b.Navigation("Статья");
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
                    // Lines go with their period, and also with a linked Проект. A linked Статья
                    // instead blocks its own deletion.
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

                    b.HasOne("CybeRio.Core.Сущности.МестоТовара", "Место")
                        .WithMany()
                        .HasForeignKey("МестоИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Splitting rows go with their Операция. Every other link from here blocks the
                    // referenced row's deletion.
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
                    // Only Проект is cleared on delete. The Статья and both Счёт links block
                    // deletion, and the Сценарий cascades.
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

            // Deleting a Счёт fails while any ДвижениеПоСчёту, СтрокаСценария (either link) or
            // child Счёт refers to it. When the delete succeeds, it removes the Вложения, Сверки
            // and Повторения tied to it through СтавкаСчётаИд, and it clears the links in Машины
            // and in other Счета.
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

                    // Restrict on Родитель: a Счёт with child accounts cannot be deleted.
                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Родитель")
                        .WithMany("Потомки")
                        .HasForeignKey("РодительИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "СтатьяНачисления")
                        .WithMany()
                        .HasForeignKey("СтатьяНачисленияИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Self-link cleared on delete, so deleting a Счёт nulls СчётНачисленияИд on
                    // every account that named it.
                    b.HasOne("CybeRio.Core.Сущности.Счёт", "СчётНачисления")
                        .WithMany()
                        .HasForeignKey("СчётНачисленияИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Единица");

                    b.Navigation("Проект");

                    b.Navigation("Родитель");

                    b.Navigation("СтатьяНачисления");

                    b.Navigation("СчётНачисления");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счётчик", b =>
                {
                    // Unlike Статьи, Товары and СтрокиРазбиения, which block the delete, a Счётчик
                    // only loses its ЕдиницаИзмерения link.
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                        .WithMany()
                        .HasForeignKey("ЕдиницаИзмеренияИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ЕдиницаИзмерения");

                    b.Navigation("Статья");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                        .WithMany()
                        .HasForeignKey("ЕдиницаИзмеренияИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("CybeRio.Core.Сущности.Товар", "Родитель")
                        .WithMany("Потомки")
                        .HasForeignKey("РодительИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ЕдиницаИзмерения");

                    b.Navigation("Родитель");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
                {
                    // WithMany("Цены") exposes the prices as a collection on ЕдиницаУчёта. The
                    // Restrict rule means those prices block deleting the unit.
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                        .WithMany("Цены")
                        .HasForeignKey("ЕдиницаИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Единица");
                });

            // These blocks register the collection navigations named in the WithMany calls above;
            // each name has to match a property on the entity class.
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
