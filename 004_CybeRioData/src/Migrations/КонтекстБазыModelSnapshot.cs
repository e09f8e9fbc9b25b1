/*
 * Describes to Entity Framework Core the SQLite database model behind КонтекстБазы: each entity's
 * columns and store types, its key, its indexes and its table name, plus every foreign key with
 * its delete rule. BuildModel fills the ModelBuilder in three passes. The first gives the scalar
 * shape of each entity, the second the foreign keys and reference navigations of each dependent,
 * and the third the collection navigations on principals. The same entity name is opened again in
 * later passes, and each call adds to that one entity rather than replacing it. Entities and
 * properties are named by strings, not by CLR types. EF Core compares this model with the current
 * one when a new migration is created, so a hand edit here changes what the next migration
 * believes already exists.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618

namespace CybeRio.Data.Migrations
{
    [DbContext(typeof(КонтекстБазы))]
    partial class КонтекстБазыModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Only records metadata into modelBuilder; nothing in this method opens a connection, runs
        /// SQL or reads the database. The blocks follow entity names in a fixed order, and that
        /// order has no effect on the resulting tables.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Stores the EF Core version string as a model annotation; it creates no table, column
            // or index.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

            // First of seven picture-style tables with the same three columns: АватарыУчастников,
            // КартинкиМашин, КартинкиМест, КартинкиПитомцев, КартинкиПроектов, КартинкиТоваров and
            // КартинкиЛюдей. Ид has no ValueGeneratedOnAdd, so EF Core does not create a Guid for
            // it and the caller must set the key before inserting. A second row with the same Ид
            // fails on the primary key. No relationship is declared for this table, so the
            // database does not check Ид against any other table, and no delete elsewhere removes
            // these rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    // IsRequired makes the column NOT NULL, so a row whose Данные is null is
                    // rejected when it is saved.
                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    // A string property without IsRequired maps to a nullable column, so rows may
                    // leave ТипСодержимого as NULL.
                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("АватарыУчастников", (string)null);
                });

            // Like most tables below, this one has a Guid key with ValueGeneratedOnAdd, the four
            // columns РевизияUtc, СозданоUtc, УдаленоUtc and УстройствоИд, and an index on
            // РевизияUtc. Its only foreign key is the required ПитомецИд, which the relationship
            // pass sets to Cascade, so deleting a Питомец deletes its rows here as well.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВесПитомца", b =>
                {
                    // With ValueGeneratedOnAdd on a Guid key, EF Core creates the Guid on the
                    // client when the entity is added, unless a key value has already been set.
                    // The new value is known before SaveChanges, so related rows can use it in the
                    // same save.
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<long>("Граммы")
                        .HasColumnType("INTEGER");

                    // The SQLite provider stores DateOnly as TEXT in year-month-day form. Text
                    // order therefore matches date order, which lets the (ПитомецИд, Дата) index
                    // below serve date ranges.
                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ПитомецИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    // DateTime is stored as TEXT in a fixed year-first format, so text order
                    // follows time order for range queries on the index below. Nothing in this
                    // mapping checks or converts the DateTime kind; whatever value the code writes
                    // is stored as text.
                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    // A nullable DateTime, so the column allows NULL. No index in this file
                    // filters on it, so rows with a value here still sit in every index, and they
                    // still count toward the two unique indexes in the model.
                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    // A plain Guid column. No index and no foreign key in this model refer to
                    // УстройствоИд, so the database accepts any value and never checks it against
                    // another table.
                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    // Nearly every table has a single-column index on РевизияUtc. Queries that
                    // filter or sort by that column can read a range of the index instead of
                    // scanning the whole table.
                    b.HasIndex("РевизияUtc");

                    // This composite index starts with ПитомецИд. It serves lookups by ПитомецИд
                    // alone, or by ПитомецИд plus a Дата range. Because it already starts with the
                    // foreign key column, EF Core adds no separate ПитомецИд index. It is not
                    // unique, so several rows with the same ПитомецИд and Дата are allowed.
                    b.HasIndex("ПитомецИд", "Дата");

                    // Passing (string)null as the schema selects the overload that takes a schema
                    // and leaves the schema unset. SQLite has no schemas, so the table name alone
                    // identifies the table.
                    b.ToTable("ВесПитомцев", (string)null);
                });

            // Each row links one Операция, one СборКассы and one СемьяКласса, each through a
            // required foreign key with its own index. The relationship pass sets all three to
            // Cascade, so deleting any of those rows removes the ВзносКассы rows that point at it.
            // The indexes are single-column, so nothing stops two rows from having the same СборИд
            // and СемьяИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВзносКассы", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ОперацияИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СборИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("СемьяИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ОперацияИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СборИд");

                    b.HasIndex("СемьяИд");

                    b.ToTable("ВзносыКассы", (string)null);
                });

            // A row with three optional links, ОперацияИд, ПроектИд and СчётИд. The model does not
            // require exactly one of them to be set, so a row may have none, one or several. All
            // three are Cascade, so deleting any linked Операция, Проект or Счёт deletes the
            // Вложение rather than clearing the link.
            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // The 260-character limit is model metadata only. The column type stays TEXT,
                    // and SQLite does not enforce a length, so longer values are stopped only if
                    // application code checks them.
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

            // Holds a required BLOB under an Ид that the caller supplies, with no value
            // generation. No foreign key joins this table to any other, so none of the Cascade
            // rules in this model reach it. Rows here are removed only when code deletes them
            // directly.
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

            // Child of Сценарий through the required СценарийИд. The link is Cascade and appears
            // on Сценарий as the collection Вопросы. Ключ is required and limited to 60 characters
            // but has no index, so neither the database nor an index keeps Ключ unique within one
            // Сценарий.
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

            // Each row ties one Операция to one Счёт and also carries an ЕдиницаИд. The Операция
            // link cascades, so deleting an Операция removes its rows here. The Счёт link is
            // Restrict, so a Счёт that still has rows here cannot be deleted. ЕдиницаИд has no
            // foreign key in this model.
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

                    // Stored as a 64-bit INTEGER, so values are whole numbers. The model records
                    // no scale for this column.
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

                    // Serves lookups by СчётИд and by the pair. Together with the single
                    // ОперацияИд index above, each foreign key has an index that starts with its
                    // own column. The pair index is not unique, so one Операция may have several
                    // rows for the same Счёт.
                    b.HasIndex("СчётИд", "ОперацияИд");

                    b.ToTable("ДвиженияПоСчетам", (string)null);
                });

            // A required ТоварИд plus two optional links to МестоТовара, МестоИзИд and МестоВИд,
            // each with its own index. All three links are Restrict, so a Товар or МестоТовара
            // named here cannot be deleted while these rows exist. The model requires neither
            // place to be set, and it does not require the two to differ.
            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Stored as INTEGER. The model gives no names to the individual values of Вид.
                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    // decimal has no native SQLite type, so the provider stores it as TEXT. This
                    // keeps the exact digits instead of passing them through a floating-point
                    // REAL.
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

            // A lookup table. Статья, СтрокаРазбиения and Товар reference it with Restrict, and
            // Счётчик references it with SetNull. A row here therefore cannot be deleted while any
            // Статья, СтрокаРазбиения or Товар points at it, whereas Счётчик rows only lose the
            // link. Обозначение and Название are required but have no index and no uniqueness
            // rule.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // bool is stored as INTEGER, with false as 0 and true as 1.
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

            // Apart from primary keys, this is one of only two tables with a unique index; the
            // other is ЦенаЕдиницы. Счёт, ЦенаЕдиницы and Статья all reference ЕдиницаУчёта with
            // Restrict, so a row still used by any of them cannot be deleted.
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

                    // Код must differ across all rows, including rows whose УдаленоUtc is set,
                    // because the index has no filter. SQLite's default binary collation compares
                    // case-sensitively, so codes "ab" and "AB" count as different and both are
                    // accepted.
                    b.HasIndex("Код")
                        .IsUnique();

                    b.HasIndex("РевизияUtc");

                    b.ToTable("ЕдиницыУчёта", (string)null);
                });

            // Same shape as ВесПитомца: a required ПитомецИд with Cascade and a non-unique
            // (ПитомецИд, Дата) index. Что is required with at most 200 characters, and Цена is a
            // whole-number INTEGER.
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

                    b.Property<long>("Цена")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Что")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("ПитомецИд", "Дата");

                    b.ToTable("ЗанятияПитомцев", (string)null);
                });

            // Only ЧеловекИд is required. It cascades from ЧеловекСемьи, and deleting a row here
            // in turn cascades to its ПосещениеСемьи rows. The four optional links, Контакт,
            // Место, Проект and Статья, are SetNull, so deleting their target keeps this row and
            // clears the id. МестоИд points at the Магазин table, not at МестоТовара.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗанятиеСемьи", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вычет")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Закрыто")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ЗанятийВАбонементе")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("КонтактИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МестоИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Оплата")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Расписание")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("РасписаниеС")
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

                    b.Property<long>("Цена")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("ЧеловекИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("КонтактИд");

                    b.HasIndex("МестоИд");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.HasIndex("ЧеловекИд");

                    b.ToTable("ЗанятияСемьи", (string)null);
                });

            // Unlike the Guid-keyed tables, this one is keyed by a long Номер with
            // ValueGeneratedOnAdd. The SQLite provider maps a single integer key like this to
            // INTEGER PRIMARY KEY AUTOINCREMENT. The database then gives each new row a number
            // larger than any used before, and EF Core reads it back into the entity after
            // SaveChanges.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
                {
                    // The value comes from the database at insert. Before SaveChanges EF Core
                    // holds only a temporary value, so code must not keep Номер from an entity
                    // that has not been saved yet.
                    b.Property<long>("Номер")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Действие")
                        .HasColumnType("INTEGER");

                    // ЗаписьИд has no foreign key. Deleting the row whose Guid is stored here does
                    // not affect rows in this table.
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

                    // Lookups by Таблица, or by Таблица and ЗаписьИд together, can use this index.
                    // A search by ЗаписьИд alone cannot seek on it, because ЗаписьИд is the second
                    // column.
                    b.HasIndex("Таблица", "ЗаписьИд");

                    b.ToTable("ЖурналИзменений", (string)null);
                });

            // Cascade child of Сценарий through the required СценарийИд. ГруппаИд is required and
            // indexed but has no foreign key, so it can hold any Guid, and rows with the same
            // ГруппаИд are found through that index. Ответы is TEXT with no length limit.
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

            // Same three-column layout as АватарУчастника: a caller-supplied Ид, a required BLOB
            // and an optional ТипСодержимого, with no relationships.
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

            // The only index is the primary key, so Ид is the one column this table can be
            // searched on without a full scan.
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

            // Данные is an ordinary mapped column, so loading a whole entity reads the full BLOB.
            // A query that needs only ТипСодержимого can project that column alone and avoid
            // reading the bytes.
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

            // Ид carries no value generation. Adding an entity whose key the context already
            // tracks makes EF Core throw before saving, and a key already in the table fails at
            // insert.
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

            // ТипСодержимого has no length limit and may be NULL, so code that reads it must
            // handle a missing value.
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

            // Maps КартинкаЧеловека to the table КартинкиЛюдей. Raw SQL must use that table name,
            // not one built from the entity name.
            modelBuilder.Entity("CybeRio.Core.Сущности.КартинкаЧеловека", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("КартинкиЛюдей", (string)null);
                });

            // Requires a Счёт through a Restrict link, so that Счёт cannot be deleted while a
            // КассаКласса uses it. It may also name a Проект through a SetNull link. Deleting a
            // КассаКласса cascades to its СборКассы and СемьяКласса rows, and from each of those
            // on to ВзносКассы, so one delete can remove a whole tree of rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.КассаКласса", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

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

                    b.Property<Guid>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётИд");

                    b.ToTable("КассыКлассов", (string)null);
                });

            // РодительИд is indexed, but unlike Проект, Статья, Счёт and Товар there is no
            // self-referencing foreign key. The database therefore neither checks that the parent
            // exists nor stops a parent from being deleted. ЗанятиеСемьи, СемьяКласса and
            // ЧеловекСемьи (as Врач and Контакт) reference Контакт with SetNull, and Операция
            // references it with Restrict. A single Операция pointing here is enough to block
            // deleting the row.
            modelBuilder.Entity("CybeRio.Core.Сущности.Контакт", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("ГруппаРевизияUtc")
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

                    // A non-unique index, so two rows may share a Название. Equality lookups on
                    // the exact text can use it.
                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("РодительИд");

                    b.ToTable("Контакты", (string)null);
                });

            // The required ЧеловекИд cascades, so deleting the ЧеловекСемьи deletes these rows.
            // СрокИд and СтатьяИд are optional and SetNull. ВДень and Остаток are decimals stored
            // as TEXT, and ОстатокНа is a required date.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЛекарствоСемьи", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ВДень")
                        .HasColumnType("TEXT");

                    b.Property<int>("ВУпаковке")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ЗаДней")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Закрыто")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Остаток")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("ОстатокНа")
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СрокИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СтатьяИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ЧеловекИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СрокИд");

                    b.HasIndex("СтатьяИд");

                    b.HasIndex("ЧеловекИд");

                    b.ToTable("ЛекарстваСемьи", (string)null);
                });

            // Same column set as Контакт without Вид: РодительИд is indexed but has no foreign
            // key, and Название is indexed but not unique. Операция references this table with
            // Restrict, which blocks deletion while any Операция refers here. Three more foreign
            // keys point here under other names, all SetNull: ЗанятиеСемьи.Место, Питомец.Клиника
            // and ЧеловекСемьи.Место.
            modelBuilder.Entity("CybeRio.Core.Сущности.Магазин", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("ГруппаРевизияUtc")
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

                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("РодительИд");

                    b.ToTable("Магазины", (string)null);
                });

            // ПроектИд and СчётИд are optional and both SetNull, so removing the Проект or the
            // Счёт keeps the Машина and clears the id. Deleting a Машина cascades to its
            // ПробегМашины rows and clears МашинаИд on any Срок. Госномер, Кузов and Цвет are
            // optional, with small length limits and no index.
            modelBuilder.Entity("CybeRio.Core.Сущности.Машина", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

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

            // ДвижениеТовара references this table through both МестоИзИд and МестоВИд, and
            // СтрокаРазбиения references it through МестоИд, all with Restrict. A row still named
            // by any of them cannot be deleted.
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

            // A string-keyed table with no Guid and no revision columns. Ключ has no value
            // generation, so every insert must supply it, and inserting a second row with an
            // existing Ключ fails. Changing a value means updating Значение on the existing row.
            // Under SQLite's default binary collation, keys that differ only in letter case are
            // separate rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.Мета", b =>
                {
                    b.Property<string>("Ключ")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значение")
                        .HasColumnType("TEXT");

                    b.HasKey("Ключ");

                    b.ToTable("Мета", (string)null);
                });

            // Same layout as Мета, stored in the table Настройки. Значение is nullable, so a row
            // that exists with a NULL value is different from having no row for that Ключ at all.
            modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
                {
                    b.Property<string>("Ключ")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значение")
                        .HasColumnType("TEXT");

                    b.HasKey("Ключ");

                    b.ToTable("Настройки", (string)null);
                });

            // ДвижениеПоСчёту (collection Движения), СтрокаРазбиения (collection Разбиение),
            // ВзносКассы and Вложение all depend on this table with Cascade, so deleting an
            // Операция deletes all of those rows. Its own five optional links, to Контакт,
            // Магазин, Статья (as ОбщаяСтатья), Проект and Участник, are Restrict and point the
            // other way: none of those rows can be deleted while an Операция uses it.
            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    // TimeOnly is stored as TEXT. The column is nullable, so a row may carry a
                    // Дата with no time.
                    b.Property<TimeOnly?>("Время")
                        .HasColumnType("TEXT");

                    // Indexed, but with no foreign key, as is ПовторениеИд below. The database
                    // accepts any Guid in this column.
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

                    // Optional and up to 64 characters, with a plain non-unique index further
                    // down. Equality lookups on it are indexed, but the database itself allows
                    // several rows with the same value. ОтпечатокЧека is set up the same way.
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

                    // A partial index that holds only rows where СтоимостьПосле is not NULL.
                    // SQLite uses it only for queries whose WHERE clause implies that condition,
                    // such as СтоимостьПосле > 0. A query that also matches NULLs cannot use it.
                    // The filter is stored as literal SQL text that names the column in quotes.
                    b.HasIndex("СтоимостьПосле")
                        .HasFilter("\"СтоимостьПосле\" IS NOT NULL");

                    b.HasIndex("УчастникИд");

                    // A non-unique pair index. Neither column has a foreign key, so the index
                    // serves only lookups by ПовторениеИд, or by ПовторениеИд and ДатаПовторения
                    // together. Rows where ПовторениеИд is NULL are still kept in it, because
                    // SQLite indexes NULL values.
                    b.HasIndex("ПовторениеИд", "ДатаПовторения");

                    b.ToTable("Операции", (string)null);
                });

            // Cascade child of Срок through the required СрокИд. The (СрокИд, Дата) index also
            // acts as the index for that foreign key. The other date and number columns are
            // nullable and unconstrained, so each of them may be NULL on its own.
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

            // The required СтатьяИд is Cascade. This is the only link into Статья that deletes
            // rows when the Статья is deleted; the other links clear the id or block the delete.
            // Ключ is required, up to 300 characters, and indexed without uniqueness, so several
            // rows may share a Ключ, each with its own СтатьяИд.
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

            // Has two required dates, ДатаС and ДатаПо, with no check on their order and no index
            // on either, so finding a row by date scans the table. Deleting a row cascades to its
            // СтрокаБюджета rows, which are exposed here as the collection Строки.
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

            // The widest table in the model. Only КлиникаИд (to Магазин) and ПроектИд have foreign
            // keys, and both are SetNull. Deleting a Питомец cascades to ВесПитомца,
            // ЗанятиеПитомца, ПоголовьеПитомца and ПродукцияПитомца, and clears ПитомецИд on Срок
            // rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.Питомец", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Unlike the int Вид columns elsewhere in this model, this Вид is text of up
                    // to 40 characters.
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

                    b.Property<Guid?>("КлиникаИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Количество")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Кому")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Куратор")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // МатьИд, ОтецИд and ПомётИд are Guid columns with no foreign key, so the
                    // database does not check them and no delete changes them. Of the three, only
                    // ПомётИд is indexed.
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

                    // Index on the int Роль, for queries that select rows by Роль value.
                    b.HasIndex("Роль");

                    b.ToTable("Питомцы", (string)null);
                });

            // Has ten optional Guid ids, but only three are foreign keys: ОбщаяСтатьяИд (SetNull),
            // СценарийИд (SetNull) and СтавкаСчётаИд (Cascade). The other seven, КонтактИд,
            // МагазинИд, ПроектИд, СтатьяИд, СчётИд, СчётКудаИд and УчастникИд, are not checked by
            // the database and are not changed when any row is deleted.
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

                    // The one link from Повторение to Счёт that the database enforces. It is
                    // Cascade, so deleting the Счёт named here deletes the whole Повторение row.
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

            // Cascade child of Питомец with the same (ПитомецИд, Дата) index as ВесПитомца.
            // Изменение is a signed int, so it can hold negative as well as positive values;
            // nothing in the model limits its sign.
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

            // Cascade child of Счётчик. Значение is a required decimal, while ЗначениеТ2 and
            // ЗначениеТ3 are nullable decimals, and all three are stored as TEXT. The (СчётчикИд,
            // Дата) index is not unique, so two rows for the same Счётчик on one date are both
            // accepted.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПоказаниеСчётчика", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Замена")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Значение")
                        .HasColumnType("TEXT");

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

            // Cascade child of ЗанятиеСемьи, which itself cascades from ЧеловекСемьи. Deleting a
            // ЧеловекСемьи therefore removes these rows two levels down. (ЗанятиеИд, Дата) is not
            // unique, so a second row for the same pair is stored next to the first.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПосещениеСемьи", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Был")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ЗанятиеИд")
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

                    b.HasIndex("ЗанятиеИд", "Дата");

                    b.ToTable("ПосещенияСемьи", (string)null);
                });

            // A standalone table with no foreign keys in either direction and only the РевизияUtc
            // index. Сумма is a required long, Ставка is a nullable decimal stored as TEXT, and
            // Процент and Месяцев are nullable ints. The model places no limits on their ranges.
            modelBuilder.Entity("CybeRio.Core.Сущности.Примерка", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("ВещьОстаётся")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Включена")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Ежемесячно")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Месяцев")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("НаПокупку")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("По")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Процент")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("С")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("Ставка")
                        .HasColumnType("TEXT");

                    b.Property<long>("Сумма")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.ToTable("Примерки", (string)null);
                });

            // Cascade child of Машина with a non-unique (МашинаИд, Дата) index. Nothing in the
            // model relates the values in one row to those in another row for the same Машина.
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

            // Cascade child of Питомец. Количество is a decimal stored as TEXT and ЦенаЗаЕдиницу
            // is a long stored as INTEGER. Мера and Что are required strings of at most 20 and 100
            // characters.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПродукцияПитомца", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Количество")
                        .HasColumnType("TEXT");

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

            // A self-referencing tree. РодительИд points at another Проект with Restrict, exposed
            // as Родитель and as the collection Потомки. A Проект that has children cannot be
            // deleted until every child is moved or deleted. Путь is required, up to 600
            // characters, and has a non-unique index; the model does not tie its value to
            // РодительИд.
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

            // The required КассаИд cascades from КассаКласса, and ПроектИд is optional with
            // SetNull. Deleting a СборКассы cascades to the ВзносКассы rows that name it through
            // СборИд. СНаСемью is a required long.
            modelBuilder.Entity("CybeRio.Core.Сущности.СборКассы", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Закрыт")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("КассаИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<long>("СНаСемью")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("Срок")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("КассаИд");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.ToTable("СборыКассы", (string)null);
                });

            // Cascade child of Счёт, but the cascade only runs once no Restrict-linked rows
            // remain. A Счёт that still has ДвижениеПоСчёту rows cannot be deleted, so its Сверка
            // rows stay as well. The (СчётИд, Дата) index is not unique, so two rows for one Счёт
            // on one date are allowed.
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

            // The required КассаИд is Cascade and the optional КонтактИд is SetNull. Deleting a
            // СемьяКласса cascades to the ВзносКассы rows that reference it through СемьяИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.СемьяКласса", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("КассаИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("КонтактИд")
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

                    b.HasIndex("КассаИд");

                    b.HasIndex("КонтактИд");

                    b.HasIndex("РевизияUtc");

                    b.ToTable("СемьиКлассов", (string)null);
                });

            // Статья, СтрокаРазбиения and Счёт reference this table through СмыслИд with Restrict,
            // and none of them has a navigation to it. A Смысл used by any of them cannot be
            // deleted.
            modelBuilder.Entity("CybeRio.Core.Сущности.Смысл", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Значок")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(80)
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

                    b.ToTable("Смыслы", (string)null);
                });

            // Has five optional links, all SetNull and each indexed: Машина, Питомец, Статья, Счёт
            // and ЧеловекСемьи. Deleting a Срок cascades to its ОтметкаСрока rows and clears
            // СрокИд on ЛекарствоСемьи. Its many nullable interval columns have no constraints
            // linking them to each other.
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

                    b.Property<int?>("ДеньМесяца")
                        .HasColumnType("INTEGER");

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

                    b.Property<DateOnly?>("ОтложеноДо")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПитомецИд")
                        .HasColumnType("TEXT");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Примечание")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<long?>("СледующийКм")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СтатьяИд")
                        .HasColumnType("TEXT");

                    b.Property<long?>("Сумма")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ЧеловекИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("МашинаИд");

                    b.HasIndex("ПитомецИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    b.HasIndex("СчётИд");

                    b.HasIndex("ЧеловекИд");

                    b.ToTable("Сроки", (string)null);
                });

            // A tree like Проект, through Родитель and Потомки with Restrict. It also points with
            // Restrict at ЕдиницаИзмерения, ЕдиницаУчёта and Смысл, so none of those can be
            // deleted while a Статья uses it. Of the links that point into Статья, only
            // ПамятьИмпорта cascades. Five block the delete: Операция, СтрокаБюджета,
            // СтрокаРазбиения, СтрокаСценария and child Статья rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // Two separate optional ids: ЕдиницаИзмеренияПоУмолчаниюИд points at
                    // ЕдиницаИзмерения, and ЕдиницаПоУмолчаниюИд points at ЕдиницаУчёта. They
                    // refer to different tables and are checked independently.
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

                    b.Property<Guid?>("СмыслИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("СмыслРевизияUtc")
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

                    b.HasIndex("СмыслИд");

                    b.ToTable("Статьи", (string)null);
                });

            // ПериодИд is required and Cascade, and appears on ПериодБюджета as the collection
            // Строки. ПроектИд is optional but also Cascade, so deleting a Проект deletes the rows
            // here that name it. СтатьяИд is optional and Restrict, so a Статья named here cannot
            // be deleted.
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

                    // Both pair indexes start with ПериодИд. They serve lookups within one
                    // ПериодИд by ПроектИд or by СтатьяИд, and they also cover the ПериодИд
                    // foreign key. Neither is unique, so the same Статья may appear in several
                    // rows with one ПериодИд.
                    b.HasIndex("ПериодИд", "ПроектИд");

                    b.HasIndex("ПериодИд", "СтатьяИд");

                    b.ToTable("СтрокиБюджета", (string)null);
                });

            // Cascade child of Операция, exposed there as the collection Разбиение. Its required
            // СтатьяИд is Restrict. ЕдиницаИзмеренияИд, МестоИд (pointing at МестоТовара), СмыслИд
            // and ТоварИд are optional and also Restrict. ПроектИд has neither a foreign key nor
            // an index here.
            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ЕдиницаИзмеренияИд")
                        .HasColumnType("TEXT");

                    // Here Количество is a nullable long stored as INTEGER, unlike the decimal
                    // Количество in ДвижениеТовара, so fractional values cannot be stored in this
                    // column.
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

                    b.Property<Guid?>("СмыслИд")
                        .HasColumnType("TEXT");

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

                    b.HasIndex("СмыслИд");

                    b.HasIndex("СтатьяИд");

                    b.HasIndex("ТоварИд");

                    b.ToTable("СтрокиРазбиения", (string)null);
                });

            // Cascade child of Сценарий, exposed there as the collection Строки. The required
            // СчётИд and the optional СчётКудаИд both point at Счёт with Restrict, each with its
            // own index, so a Счёт used in either column cannot be deleted. СуммаФормула is
            // required text of up to 400 characters, and the model stores it only as text.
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

            // Parent of ВопросСценария (collection Вопросы) and СтрокаСценария (collection
            // Строки), both Cascade. It is also the parent of ЗапускСценария, which cascades too
            // but has no collection on this side. Повторение.СценарийИд is SetNull, so deleting a
            // Сценарий keeps those Повторение rows and clears the id.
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

            // The most referenced table in the model. A Счёт cannot be deleted while any
            // ДвижениеПоСчёту, КассаКласса, СтрокаСценария or child Счёт still references it. Once
            // none do, deleting it removes Сверка and Вложение rows and any Повторение that names
            // it in СтавкаСчётаИд. The same delete clears the link on Машина, Срок, ЧеловекСемьи
            // and on any Счёт that names it in СчётНачисленияИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Банк")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ВнеИтогов")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("ДатаОкончания")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ДеньНачисления")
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

                    b.Property<string>("Путь")
                        .IsRequired()
                        .HasMaxLength(600)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("РодительИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СмыслИд")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("СмыслРевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<int?>("СтавкаСотых")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("СтатьяНачисленияИд")
                        .HasColumnType("TEXT");

                    // A self-reference separate from РодительИд. It is SetNull, so deleting the
                    // target Счёт clears this column on every Счёт that names it instead of
                    // blocking the delete.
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

                    b.HasIndex("СмыслИд");

                    b.HasIndex("СтатьяНачисленияИд");

                    b.HasIndex("СчётНачисленияИд");

                    b.ToTable("Счета", (string)null);
                });

            // ЕдиницаИзмеренияИд and СтатьяИд are optional and both SetNull. Deleting a Счётчик
            // cascades to its ПоказаниеСчётчика rows.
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

                    // Зон has a database default of 1. With ValueGeneratedOnAdd and
                    // HasDefaultValue, EF Core leaves Зон out of the INSERT whenever the entity
                    // holds the CLR default 0, so the row gets 1. An entity saved with Зон = 0
                    // reads back as 1, while Зон = 3 is written as 3.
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

            // A tree through РодительИд (Restrict, with Родитель and Потомки), plus an optional
            // ЕдиницаИзмеренияИд that is also Restrict. A Товар cannot be deleted while it has
            // children or is named by ДвижениеТовара or СтрокаРазбиения.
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

            // As with Контакт and Магазин, РодительИд is indexed but has no foreign key. Only
            // Операция.УчастникИд references this table, with Restrict. Повторение and
            // СтрокаСценария also have УчастникИд columns, but those have no foreign keys.
            modelBuilder.Entity("CybeRio.Core.Сущности.Участник", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("ГруппаРевизияUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значок")
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    // A plain bool column with no unique or filtered index, so the database does
                    // not limit how many rows have it set to true.
                    b.Property<bool>("ПоУмолчанию")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Порядок")
                        .HasColumnType("INTEGER");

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

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("РодительИд");

                    b.ToTable("Участники", (string)null);
                });

            // Child of ЕдиницаУчёта through the required ЕдиницаИд with Restrict, exposed there as
            // the collection Цены. A ЕдиницаУчёта that has any row here cannot be deleted.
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

                    // A unique pair, so there is at most one row for each ЕдиницаИд and Дата. The
                    // index has no filter, so adding a second row for the same pair fails at save
                    // even when the first row has УдаленоUtc set; the existing row has to be
                    // updated instead. The index starts with ЕдиницаИд, so it also serves the
                    // foreign key.
                    b.HasIndex("ЕдиницаИд", "Дата")
                        .IsUnique();

                    b.ToTable("ЦеныЕдиниц", (string)null);
                });

            // Stored in the table ЛюдиСемьи. Its six optional links are all SetNull: Врач and
            // Контакт point at Контакт, Котёл and Счёт at Счёт, Место at Магазин, and the last at
            // Проект. Deleting a ЧеловекСемьи cascades to ЗанятиеСемьи (and on to ПосещениеСемьи)
            // and to ЛекарствоСемьи, and clears ЧеловекИд on Срок.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЧеловекСемьи", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивный")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("ВрачИд")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаРождения")
                        .HasColumnType("TEXT");

                    b.Property<int>("Жильё")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Класс")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("КлассВГоду")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("КонтактИд")
                        .HasColumnType("TEXT");

                    // КотёлИд and СчётИд are two independent foreign keys into Счёт. Each is
                    // indexed and cleared on its own when its target Счёт is deleted.
                    b.Property<Guid?>("КотёлИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МестоИд")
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

                    b.Property<int>("Роль")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("СчётИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Телефон")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.Property<string>("Цвет")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ВрачИд");

                    b.HasIndex("КонтактИд");

                    b.HasIndex("КотёлИд");

                    b.HasIndex("МестоИд");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("Роль");

                    b.HasIndex("СчётИд");

                    b.ToTable("ЛюдиСемьи", (string)null);
                });

            // A standalone table with no foreign keys. Начало is a required date with a non-unique
            // index, so two rows may share the same Начало, and ordering or range queries on
            // Начало can use the index.
            modelBuilder.Entity("CybeRio.Core.Сущности.Эпоха", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(80)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Начало")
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

                    b.HasIndex("Начало");

                    b.HasIndex("РевизияUtc");

                    b.ToTable("Эпохи", (string)null);
                });

            // The second pass starts here. Each block reopens an entity configured above and adds
            // its foreign keys. WithMany() with no argument means the principal has no collection
            // navigation for this link. IsRequired makes the foreign key NOT NULL, and Cascade
            // makes deleting a Питомец delete its ВесПитомца rows too.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВесПитомца", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Declares Питомец as a reference navigation on ВесПитомца, tied to the
                    // foreign key above. It adds no column.
                    b.Navigation("Питомец");
                });

            // Cascade paths reach this table three ways: from Операция directly, from КассаКласса
            // through СборКассы, and from КассаКласса through СемьяКласса. Whichever delete
            // reaches a row first removes it.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВзносКассы", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                        .WithMany()
                        .HasForeignKey("ОперацияИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("CybeRio.Core.Сущности.СборКассы", "Сбор")
                        .WithMany()
                        .HasForeignKey("СборИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("CybeRio.Core.Сущности.СемьяКласса", "Семья")
                        .WithMany()
                        .HasForeignKey("СемьяИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Операция");

                    b.Navigation("Сбор");

                    b.Navigation("Семья");
                });

            // None of these three links calls IsRequired, which matches the nullable columns, yet
            // each is Cascade. Deleting any linked row deletes the Вложение, while a Вложение with
            // all three ids NULL is never reached by a cascade.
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

            // WithMany("Вопросы") names the collection on Сценарий that this foreign key fills. It
            // is the same relationship as the Вопросы navigation declared on Сценарий in the last
            // pass.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany("Вопросы")
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Сценарий");
                });

            // Operacия is Cascade and Счёт is Restrict. Deleting the Операция rows that reference
            // a Счёт removes the rows here and so frees that Счёт for deletion.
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

            // МестоВ and МестоИз both target МестоТовара. Two relationships to the same principal
            // need separate navigations and foreign keys, so each has its own HasOne.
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

            // Cascade: deleting a Питомец takes these rows with it.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗанятиеПитомца", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
                });

            // SetNull works on the four optional links because their columns are nullable. Only
            // ЧеловекИд, the required one, uses Cascade, since a NOT NULL column cannot be set to
            // NULL.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗанятиеСемьи", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Контакт", "Контакт")
                        .WithMany()
                        .HasForeignKey("КонтактИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Магазин", "Место")
                        .WithMany()
                        .HasForeignKey("МестоИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.ЧеловекСемьи", "Человек")
                        .WithMany()
                        .HasForeignKey("ЧеловекИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Контакт");

                    b.Navigation("Место");

                    b.Navigation("Проект");

                    b.Navigation("Статья");

                    b.Navigation("Человек");
                });

            // Сценарий declares no collection for these rows, unlike Вопросы and Строки. They are
            // reached by querying this table by СценарийИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Сценарий");
                });

            // Restrict on the required Счёт and SetNull on the optional Проект. Deleting the
            // Проект keeps the КассаКласса and clears ПроектИд, while deleting the Счёт is
            // refused.
            modelBuilder.Entity("CybeRio.Core.Сущности.КассаКласса", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Проект");

                    b.Navigation("Счёт");
                });

            // Deleting a Срок or a Статья clears the matching id here and keeps the row. Deleting
            // the ЧеловекСемьи removes the row.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЛекарствоСемьи", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Срок", "Срок")
                        .WithMany()
                        .HasForeignKey("СрокИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.ЧеловекСемьи", "Человек")
                        .WithMany()
                        .HasForeignKey("ЧеловекИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Срок");

                    b.Navigation("Статья");

                    b.Navigation("Человек");
                });

            // Both links are optional and SetNull, so the Машина stays when its Проект or Счёт is
            // deleted.
            modelBuilder.Entity("CybeRio.Core.Сущности.Машина", b =>
                {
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

            // Every link from Операция is optional and Restrict. A NULL id is allowed, but a
            // non-NULL id must match an existing row, and it keeps that row from being deleted.
            // ГруппаИд and ПовторениеИд have no HasOne here, so the database does not check them.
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

            // Cascade: deleting a Срок removes its ОтметкаСрока rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.ОтметкаСрока", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Срок", "Срок")
                        .WithMany()
                        .HasForeignKey("СрокИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Срок");
                });

            // Cascade: deleting a Статья removes its ПамятьИмпорта rows, as long as no Restrict
            // link still blocks that Статья from being deleted.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Статья");
                });

            // Клиника is a navigation to Магазин. Deleting that Магазин leaves the Питомец in
            // place with КлиникаИд set to NULL.
            modelBuilder.Entity("CybeRio.Core.Сущности.Питомец", b =>
                {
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

            // СтавкаСчёта is Cascade even though it is optional. If the Счёт named in
            // СтавкаСчётаИд is deleted, the Повторение row is deleted rather than kept with a NULL
            // id. ОбщаяСтатья and Сценарий use SetNull instead.
            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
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

            // Cascade from Питомец, the same as ВесПитомца and ЗанятиеПитомца.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПоголовьеПитомца", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
                });

            // Cascade: deleting a Счётчик removes all of its ПоказаниеСчётчика rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПоказаниеСчётчика", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Счётчик", "Счётчик")
                        .WithMany()
                        .HasForeignKey("СчётчикИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Счётчик");
                });

            // Cascade from ЗанятиеСемьи; this is the second step of the chain that starts at
            // ЧеловекСемьи.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПосещениеСемьи", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.ЗанятиеСемьи", "Занятие")
                        .WithMany()
                        .HasForeignKey("ЗанятиеИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Занятие");
                });

            // Cascade: deleting a Машина removes its ПробегМашины rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПробегМашины", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                        .WithMany()
                        .HasForeignKey("МашинаИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Машина");
                });

            // Cascade from Питомец, the fourth such child table.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПродукцияПитомца", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                        .WithMany()
                        .HasForeignKey("ПитомецИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Питомец");
                });

            // The foreign key checks only that the parent row exists. It does not stop a Проект
            // from naming itself or from forming a loop through РодительИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Проект", "Родитель")
                        .WithMany("Потомки")
                        .HasForeignKey("РодительИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("Родитель");
                });

            // Cascade from КассаКласса and SetNull from Проект. Deleting a СборКассы then cascades
            // on to ВзносКассы.
            modelBuilder.Entity("CybeRio.Core.Сущности.СборКассы", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.КассаКласса", "Касса")
                        .WithMany()
                        .HasForeignKey("КассаИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Касса");

                    b.Navigation("Проект");
                });

            // Cascade from Счёт. It takes effect only when no Restrict-linked row still refers to
            // that Счёт.
            modelBuilder.Entity("CybeRio.Core.Сущности.Сверка", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Счёт");
                });

            // Cascade from КассаКласса and SetNull from Контакт. Removing a Контакт keeps the
            // СемьяКласса and clears КонтактИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.СемьяКласса", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.КассаКласса", "Касса")
                        .WithMany()
                        .HasForeignKey("КассаИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("CybeRio.Core.Сущности.Контакт", "Контакт")
                        .WithMany()
                        .HasForeignKey("КонтактИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Касса");

                    b.Navigation("Контакт");
                });

            // All five links are SetNull, so a Срок is never deleted by deleting something it
            // points at; the matching column only becomes NULL.
            modelBuilder.Entity("CybeRio.Core.Сущности.Срок", b =>
                {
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

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.ЧеловекСемьи", "Человек")
                        .WithMany()
                        .HasForeignKey("ЧеловекИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Машина");

                    b.Navigation("Питомец");

                    b.Navigation("Статья");

                    b.Navigation("Счёт");

                    b.Navigation("Человек");
                });

            // HasOne with a null navigation name sets up a foreign key with no property on Статья.
            // The column is checked and Restrict applies, but loading the Смысл means querying
            // Смысл by СмыслИд.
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

                    b.HasOne("CybeRio.Core.Сущности.Смысл", null)
                        .WithMany()
                        .HasForeignKey("СмыслИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.Navigation("ЕдиницаИзмеренияПоУмолчанию");

                    b.Navigation("ЕдиницаПоУмолчанию");

                    b.Navigation("Родитель");
                });

            // Two of these links cascade (Период and Проект), while Статья is Restrict even though
            // СтатьяИд is optional.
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

            // Of the six foreign keys only Операция cascades. Deleting an Операция removes its
            // rows here. Any ЕдиницаИзмерения, МестоТовара, Смысл, Статья or Товар used in a row
            // stays undeletable until that row is gone.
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

                    b.HasOne("CybeRio.Core.Сущности.Смысл", null)
                        .WithMany()
                        .HasForeignKey("СмыслИд")
                        .OnDelete(DeleteBehavior.Restrict);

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

            // Счёт and СчётКуда both target Счёт through separate keys and are both Restrict.
            // Проект is SetNull and Статья is Restrict.
            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаСценария", b =>
                {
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

            // Because ЕдиницаИд is required and Restrict, every Счёт needs an existing
            // ЕдиницаУчёта before it can be inserted, and that ЕдиницаУчёта cannot be deleted
            // later while the Счёт exists. Родитель is Restrict, while СчётНачисления and
            // СтатьяНачисления are SetNull.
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

                    b.HasOne("CybeRio.Core.Сущности.Смысл", null)
                        .WithMany()
                        .HasForeignKey("СмыслИд")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("CybeRio.Core.Сущности.Статья", "СтатьяНачисления")
                        .WithMany()
                        .HasForeignKey("СтатьяНачисленияИд")
                        .OnDelete(DeleteBehavior.SetNull);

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

            // Both links are SetNull, so a Счётчик survives the deletion of its ЕдиницаИзмерения
            // or Статья.
            modelBuilder.Entity("CybeRio.Core.Сущности.Счётчик", b =>
                {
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

            // Both links are Restrict. An ЕдиницаИзмерения used by a Товар, or a Товар that has
            // children, cannot be deleted.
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

            // WithMany("Цены") fills the collection that the last pass declares on ЕдиницаУчёта.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                        .WithMany("Цены")
                        .HasForeignKey("ЕдиницаИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Единица");
                });

            // Врач and Контакт both point at Контакт, and Котёл and Счёт both point at Счёт. Each
            // pair uses separate columns and separate HasOne calls, so each id is cleared on its
            // own.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЧеловекСемьи", b =>
                {
                    b.HasOne("CybeRio.Core.Сущности.Контакт", "Врач")
                        .WithMany()
                        .HasForeignKey("ВрачИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Контакт", "Контакт")
                        .WithMany()
                        .HasForeignKey("КонтактИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Котёл")
                        .WithMany()
                        .HasForeignKey("КотёлИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Магазин", "Место")
                        .WithMany()
                        .HasForeignKey("МестоИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                        .WithMany()
                        .HasForeignKey("СчётИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Врач");

                    b.Navigation("Контакт");

                    b.Navigation("Котёл");

                    b.Navigation("Место");

                    b.Navigation("Проект");

                    b.Navigation("Счёт");
                });

            // The third pass declares the collection navigations on principals. Each name here is
            // the same one passed to WithMany in the relationship pass, so it adds no column or
            // key.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
                {
                    b.Navigation("Цены");
                });

            // Движения and Разбиение are the Cascade collections of ДвижениеПоСчёту and
            // СтрокаРазбиения rows.
            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
                {
                    b.Navigation("Движения");

                    b.Navigation("Разбиение");
                });

            // Строки holds the СтрокаБюджета rows that cascade from this ПериодБюджета.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПериодБюджета", b =>
                {
                    b.Navigation("Строки");
                });

            // Потомки is the other side of the Restrict self-reference through РодительИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    b.Navigation("Потомки");
                });

            // Same self-referencing tree as Проект, over Статья.
            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    b.Navigation("Потомки");
                });

            // Вопросы and Строки are the two Cascade collections of Сценарий.
            modelBuilder.Entity("CybeRio.Core.Сущности.Сценарий", b =>
                {
                    b.Navigation("Вопросы");

                    b.Navigation("Строки");
                });

            // Потомки on Счёт pairs with Родитель. It does not include rows linked through
            // СчётНачисленияИд.
            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
                {
                    b.Navigation("Потомки");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    // Потомки on Товар pairs with Родитель through the Restrict link on
                    // РодительИд.
                    b.Navigation("Потомки");
                });
#pragma warning restore 612, 618
        }
    }
}
