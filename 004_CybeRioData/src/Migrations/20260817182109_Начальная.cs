/*
 * Describes the full database model that the Начальная migration of КонтекстБазы leaves behind:
 * each entity's columns, keys, indexes, table names and relationships, with entity types named as
 * strings rather than CLR types. EF Core reads this model when it needs the schema state after
 * this migration, for example when working out what the next migration must change. The method
 * runs in three passes: scalar properties, keys and indexes entity by entity; then foreign keys
 * with their delete behaviour; then the collection navigations on the principal side. Repeated
 * Entity calls for one type add to the same configuration rather than replacing it, so the passes
 * combine into one model.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CybeRio.Data.Migrations;

[DbContext(typeof(КонтекстБазы))]
[Migration("20260817182109_Начальная")]
public partial class Начальная : Migration
{
    /// <summary>
    /// EF Core calls this method, not application code, and it runs no SQL. Editing it changes what
    /// EF Core believes the schema is after this migration, which affects what later migrations are
    /// computed to contain.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // The annotation is metadata on the model only and creates no column or constraint.
        modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

        // Most entities from here on share the same four bookkeeping columns: РевизияUtc,
        // СозданоUtc, a nullable УдаленоUtc and УстройствоИд. Of the four, only РевизияUtc is ever
        // indexed.
        modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
        {
            // ValueGeneratedOnAdd on a Guid key makes EF Core create the value on Add when the key
            // still holds Guid.Empty, and keep a non-empty value the caller set. Every Guid Ид key
            // in this model follows this pattern except the one on ВложениеДанные.
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            // IsRequired makes the column NOT NULL. A string without it, such as ТипСодержимого
            // below, is a nullable column under #nullable disable. HasMaxLength records 260 as the
            // column's declared maximum length.
            b.Property<string>("ИмяФайла").IsRequired().HasMaxLength(260).HasColumnType("TEXT");
            b.Property<Guid>("ОперацияИд").HasColumnType("TEXT");
            b.Property<long>("Размер").HasColumnType("INTEGER");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<string>("ТипСодержимого").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            // ОперацияИд is also the foreign key to Операция declared in the relationship pass
            // with cascade delete. Deleting an Операция therefore also removes its Вложение rows.
            b.HasIndex("ОперацияИд");
            // Every entity that has a РевизияUtc column gets a single-column index on it,
            // ЗаписьЖурнала included. Queries that filter or sort on that column can then use the
            // index instead of scanning the table.
            b.HasIndex("РевизияUtc");
            // The null schema argument keeps the table in the default schema. Table names differ
            // from entity names (Вложение maps to Вложения), so raw SQL must use the names given
            // to ToTable.
            b.ToTable("Вложения", (string)null);
        });

        // ВложениеДанные has only a key and a BLOB. This model declares no relationship for it, so
        // no foreign key ties its rows to Вложение and no cascade removes them along with one.
        modelBuilder.Entity("CybeRio.Core.Сущности.ВложениеДанные", b =>
        {
            // Unlike every other Guid key here, this one has no ValueGeneratedOnAdd, so the
            // inserting code must set Ид itself. A row left at Guid.Empty keeps that value, and a
            // second such row collides on the primary key.
            b.Property<Guid>("Ид").HasColumnType("TEXT");
            // Данные is NOT NULL, so a row cannot hold a null byte array. An empty array is still
            // a non-null value and is accepted.
            b.Property<byte[]>("Данные").IsRequired().HasColumnType("BLOB");

            b.HasKey("Ид");
            b.ToTable("ВложенияДанные", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<Guid>("ЕдиницаИд").HasColumnType("TEXT");
            b.Property<Guid>("ОперацияИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            // Сумма is a 64-bit integer column. The schema declares no decimal scale for it, so
            // any scaling of the stored number is applied by the code that reads and writes it.
            b.Property<long>("Сумма").HasColumnType("INTEGER");
            b.Property<Guid>("СчётИд").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            // This single-column index exists next to the composite index below because a
            // composite index only helps from its leading column. A filter on СчётИд alone, or on
            // СчётИд and ОперацияИд together, can use the composite index. A filter on ОперацияИд
            // alone, such as loading an operation's movements, needs this one.
            b.HasIndex("ОперацияИд");
            b.HasIndex("РевизияUtc");
            // The composite index is not unique. The same СчётИд and ОперацияИд pair may occur in
            // several rows, for example two movements of one operation on the same account.
            b.HasIndex("СчётИд", "ОперацияИд");
            b.ToTable("ДвиженияПоСчетам", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            // Bool properties are stored in INTEGER columns, and int properties such as
            // ЗнаковПослеЗапятой also use INTEGER. The schema places no range constraint on any of
            // them.
            b.Property<bool>("Архивная").HasColumnType("INTEGER");
            b.Property<int>("ЗнаковПослеЗапятой").HasColumnType("INTEGER");
            b.Property<string>("Название").IsRequired().HasMaxLength(120).HasColumnType("TEXT");
            b.Property<string>("Обозначение").IsRequired().HasMaxLength(16).HasColumnType("TEXT");
            b.Property<int>("Порядок").HasColumnType("INTEGER");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("РевизияUtc");
            b.ToTable("ЕдиницыИзмерения", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Архивная").HasColumnType("INTEGER");
            b.Property<bool>("Базовая").HasColumnType("INTEGER");
            // Вид is a plain int column. Which values are valid is decided by the code writing it,
            // not by the schema.
            b.Property<int>("Вид").HasColumnType("INTEGER");
            b.Property<int>("ЗнаковПослеЗапятой").HasColumnType("INTEGER");
            b.Property<string>("Код").IsRequired().HasMaxLength(16).HasColumnType("TEXT");
            b.Property<string>("Название").IsRequired().HasMaxLength(120).HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<string>("Символ").IsRequired().HasMaxLength(8).HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            // The unique index on Код has no filter, so rows with УдаленоUtc set or Архивная true
            // still hold their Код. A second row with an already used Код fails with a constraint
            // violation whatever those flags say, and the old row must be changed or removed
            // before the value can be reused.
            b.HasIndex("Код").IsUnique();
            b.HasIndex("РевизияUtc");
            b.ToTable("ЕдиницыУчёта", (string)null);
        });

        // ЗаписьЖурнала differs from the other entities: its key is a long Номер rather than a
        // Guid, and it has no СозданоUtc or УдаленоUtc column.
        modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
        {
            // A long key with ValueGeneratedOnAdd is assigned by the database at insert. EF Core
            // learns the value only after SaveChanges, so Номер is not meaningful on an entity
            // that has just been added.
            b.Property<long>("Номер").ValueGeneratedOnAdd().HasColumnType("INTEGER");
            b.Property<int>("Действие").HasColumnType("INTEGER");
            b.Property<Guid>("ЗаписьИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            // Таблица is NOT NULL but, unlike most required strings here, has no declared maximum
            // length.
            b.Property<string>("Таблица").IsRequired().HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Номер");
            b.HasIndex("РевизияUtc");
            // The (Таблица, ЗаписьИд) index serves lookups by Таблица alone or by both columns. It
            // is not unique: two rows with the same Таблица and ЗаписьИд but different Действие
            // values are both accepted.
            b.HasIndex("Таблица", "ЗаписьИд");
            b.ToTable("ЖурналИзменений", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Контакт", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Архивный").HasColumnType("INTEGER");
            b.Property<int>("Вид").HasColumnType("INTEGER");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            // The index on Название is not unique, so two Контакт rows may share a name. The same
            // holds for Магазин, Проект, Статья and Счёт wherever Название or Путь is indexed.
            b.HasIndex("Название");
            b.HasIndex("РевизияUtc");
            b.ToTable("Контакты", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Магазин", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Архивный").HasColumnType("INTEGER");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("Название");
            b.HasIndex("РевизияUtc");
            b.ToTable("Магазины", (string)null);
        });

        // Мета and Настройка have the same shape: a string Ключ as primary key and a nullable
        // string Значение, with none of the bookkeeping columns. Ключ is never generated, so each
        // insert supplies it. Adding a row whose Ключ already exists fails on the primary key
        // instead of overwriting the old value.
        modelBuilder.Entity("CybeRio.Core.Сущности.Мета", b =>
        {
            b.Property<string>("Ключ").HasColumnType("TEXT");
            b.Property<string>("Значение").HasColumnType("TEXT");

            b.HasKey("Ключ");
            b.ToTable("Мета", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
        {
            b.Property<string>("Ключ").HasColumnType("TEXT");
            // Значение is nullable, so a key can exist with a null value. That is a different
            // state from the key's row being absent.
            b.Property<string>("Значение").HasColumnType("TEXT");

            b.HasKey("Ключ");
            b.ToTable("Настройки", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<int>("Вид").HasColumnType("INTEGER");
            // Guid? properties without IsRequired are optional references that may be null. Of the
            // six here, КонтактИд, МагазинИд, ПроектИд and УчастникИд become foreign keys in the
            // relationship pass. ГруппаИд and СозданаПравиломИд stay plain columns with no foreign
            // key.
            b.Property<Guid?>("ГруппаИд").HasColumnType("TEXT");
            b.Property<DateOnly>("Дата").HasColumnType("TEXT");
            b.Property<Guid?>("КонтактИд").HasColumnType("TEXT");
            b.Property<Guid?>("МагазинИд").HasColumnType("TEXT");
            b.Property<bool>("Подтверждена").HasColumnType("INTEGER");
            b.Property<int>("ПорядокВДне").HasColumnType("INTEGER");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<Guid?>("СозданаПравиломИд").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<Guid?>("УчастникИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            // Every optional reference column of Операция is indexed except СозданаПравиломИд.
            // Дата and РевизияUtc are indexed as well.
            b.HasIndex("ГруппаИд");
            b.HasIndex("Дата");
            b.HasIndex("КонтактИд");
            b.HasIndex("МагазинИд");
            b.HasIndex("ПроектИд");
            b.HasIndex("РевизияUtc");
            b.HasIndex("УчастникИд");
            b.ToTable("Операции", (string)null);
        });

        // ПериодБюджета is the principal of СтрокаБюджета through the Строки collection. Deleting
        // a period cascades to its rows.
        modelBuilder.Entity("CybeRio.Core.Сущности.ПериодБюджета", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<DateOnly>("ДатаПо").HasColumnType("TEXT");
            b.Property<DateOnly>("ДатаС").HasColumnType("TEXT");
            b.Property<bool>("Закрыт").HasColumnType("INTEGER");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("РевизияUtc");
            b.ToTable("ПериодыБюджета", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Правило", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Активно").HasColumnType("INTEGER");
            b.Property<int>("Вид").HasColumnType("INTEGER");
            b.Property<DateOnly>("ДатаНачала").HasColumnType("TEXT");
            // ДатаОкончания is the only nullable DateOnly here. ДатаНачала and ОбработаноПо are
            // NOT NULL, so every Правило row must carry values for both.
            b.Property<DateOnly?>("ДатаОкончания").HasColumnType("TEXT");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<DateOnly>("ОбработаноПо").HasColumnType("TEXT");
            b.Property<int>("Параметр").HasColumnType("INTEGER");
            b.Property<int>("Расписание").HasColumnType("INTEGER");
            // РаспределениеИд is optional and becomes a restricted foreign key to Распределение in
            // the relationship pass. It is indexed so that checks for rules pointing at a given
            // Распределение do not scan the table.
            b.Property<Guid?>("РаспределениеИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("РаспределениеИд");
            b.HasIndex("РевизияUtc");
            b.ToTable("Правила", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<bool>("Открыт").HasColumnType("INTEGER");
            b.Property<int>("Порядок").HasColumnType("INTEGER");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            // Путь is NOT NULL with a 600-character limit and a non-unique index. Parent and child
            // links are carried separately by РодительИд; a row with null РодительИд has no
            // parent.
            b.Property<string>("Путь").IsRequired().HasMaxLength(600).HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<Guid?>("РодительИд").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<string>("Цвет").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("Путь");
            b.HasIndex("РевизияUtc");
            b.HasIndex("РодительИд");
            b.ToTable("Проекты", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Распределение", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("РевизияUtc");
            b.ToTable("Распределения", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Архивная").HasColumnType("INTEGER");
            b.Property<Guid?>("ЕдиницаИзмеренияПоУмолчаниюИд").HasColumnType("TEXT");
            // Статья has two optional default-reference columns, one to ЕдиницаИзмерения and one
            // to ЕдиницаУчёта. Both are indexed and both become restricted foreign keys.
            // СуммаПоУмолчанию is a nullable long, so "no default" is stored as null rather than
            // zero.
            b.Property<Guid?>("ЕдиницаПоУмолчаниюИд").HasColumnType("TEXT");
            b.Property<string>("Значок").HasColumnType("TEXT");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<int>("Порядок").HasColumnType("INTEGER");
            b.Property<string>("Путь").IsRequired().HasMaxLength(600).HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<Guid?>("РодительИд").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<long?>("СуммаПоУмолчанию").HasColumnType("INTEGER");
            b.Property<int>("Тип").HasColumnType("INTEGER");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<string>("Цвет").HasColumnType("TEXT");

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
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<Guid>("ПериодИд").HasColumnType("TEXT");
            b.Property<long>("ПланСумма").HasColumnType("INTEGER");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<int?>("ПроцентСотых").HasColumnType("INTEGER");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<Guid>("СтатьяИд").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<bool>("ЭтоОстаток").HasColumnType("INTEGER");

            b.HasKey("Ид");
            b.HasIndex("РевизияUtc");
            b.HasIndex("СтатьяИд");
            // The (ПериодИд, СтатьяИд) index is not unique, so one Статья may appear in several
            // rows of the same period. The separate СтатьяИд index serves lookups by Статья alone,
            // which the composite index cannot serve because СтатьяИд is its second column.
            b.HasIndex("ПериодИд", "СтатьяИд");
            b.ToTable("СтрокиБюджета", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            // ЕдиницаИзмеренияИд, Количество and СкидкаСотых are all nullable, so a row may carry
            // just Сумма and СтатьяИд. ПроектИд here is a plain column with no foreign key and no
            // index.
            b.Property<Guid?>("ЕдиницаИзмеренияИд").HasColumnType("TEXT");
            b.Property<long?>("Количество").HasColumnType("INTEGER");
            b.Property<Guid>("ОперацияИд").HasColumnType("TEXT");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<int?>("СкидкаСотых").HasColumnType("INTEGER");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<Guid>("СтатьяИд").HasColumnType("TEXT");
            b.Property<long>("Сумма").HasColumnType("INTEGER");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("ЕдиницаИзмеренияИд");
            b.HasIndex("ОперацияИд");
            b.HasIndex("РевизияUtc");
            b.HasIndex("СтатьяИд");
            b.ToTable("СтрокиРазбиения", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРаспределения", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            // Only РаспределениеИд on this entity becomes a foreign key. КонтактИд, ПроектИд,
            // СтатьяИд and СчётИд are nullable plain columns with no index, so the schema does not
            // check that they refer to existing rows.
            b.Property<Guid?>("КонтактИд").HasColumnType("TEXT");
            b.Property<int>("Порядок").HasColumnType("INTEGER");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
            b.Property<int?>("ПроцентСотых").HasColumnType("INTEGER");
            b.Property<Guid>("РаспределениеИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<Guid?>("СтатьяИд").HasColumnType("TEXT");
            b.Property<Guid?>("СчётИд").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            // ПроцентСотых and ФиксСумма are both nullable. The schema does not require exactly
            // one of them, or ЭтоОстаток, to be set; that rule, if any, lives in the code that
            // writes the rows.
            b.Property<long?>("ФиксСумма").HasColumnType("INTEGER");
            b.Property<bool>("ЭтоОстаток").HasColumnType("INTEGER");

            b.HasKey("Ид");
            b.HasIndex("РаспределениеИд");
            b.HasIndex("РевизияUtc");
            b.ToTable("СтрокиРаспределения", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Архивный").HasColumnType("INTEGER");
            b.Property<int>("Вид").HasColumnType("INTEGER");
            // ЕдиницаИд is a required Guid and becomes a restricted foreign key to ЕдиницаУчёта.
            // Every Счёт row must therefore point to an existing unit when it is saved.
            b.Property<Guid>("ЕдиницаИд").HasColumnType("TEXT");
            b.Property<string>("Значок").HasColumnType("TEXT");
            b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
            b.Property<int>("Порядок").HasColumnType("INTEGER");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<string>("Путь").IsRequired().HasMaxLength(600).HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<Guid?>("РодительИд").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<string>("Цвет").HasColumnType("TEXT");
            b.Property<bool>("ЭтоГруппа").HasColumnType("INTEGER");

            b.HasKey("Ид");
            b.HasIndex("ЕдиницаИд");
            b.HasIndex("Путь");
            b.HasIndex("РевизияUtc");
            b.HasIndex("РодительИд");
            b.ToTable("Счета", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Участник", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<bool>("Архивный").HasColumnType("INTEGER");
            b.Property<string>("Название").IsRequired().HasMaxLength(120).HasColumnType("TEXT");
            b.Property<int>("Порядок").HasColumnType("INTEGER");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<string>("Цвет").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("РевизияUtc");
            b.ToTable("Участники", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<DateOnly>("Дата").HasColumnType("TEXT");
            b.Property<Guid>("ЕдиницаИд").HasColumnType("TEXT");
            b.Property<int>("Источник").HasColumnType("INTEGER");
            b.Property<int>("Номинал").HasColumnType("INTEGER");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<long>("ЦенаВБазовой").HasColumnType("INTEGER");

            b.HasKey("Ид");
            b.HasIndex("РевизияUtc");
            // The unique (ЕдиницаИд, Дата) index allows at most one row per unit and day. A second
            // row for unit A on day D fails; unit A on days D and D+1, or units A and B on day D,
            // are all accepted. The index also serves lookups by ЕдиницаИд alone.
            b.HasIndex("ЕдиницаИд", "Дата").IsUnique();
            b.ToTable("ЦеныЕдиниц", (string)null);
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ШаблонОперации", b =>
        {
            b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
            b.Property<int>("Вид").HasColumnType("INTEGER");
            b.Property<Guid?>("КонтактИд").HasColumnType("TEXT");
            // ПравилоИд is the only foreign key declared for ШаблонОперации. СчётИд is a required
            // Guid column, yet no relationship or index is declared on it.
            b.Property<Guid>("ПравилоИд").HasColumnType("TEXT");
            b.Property<string>("Примечание").HasColumnType("TEXT");
            b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
            b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
            b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
            b.Property<Guid?>("СтатьяИд").HasColumnType("TEXT");
            b.Property<long>("Сумма").HasColumnType("INTEGER");
            b.Property<Guid>("СчётИд").HasColumnType("TEXT");
            b.Property<Guid?>("СчётПолучателяИд").HasColumnType("TEXT");
            b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
            b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
            b.Property<Guid?>("УчастникИд").HasColumnType("TEXT");

            b.HasKey("Ид");
            b.HasIndex("ПравилоИд");
            b.HasIndex("РевизияUtc");
            b.ToTable("ШаблоныОпераций", (string)null);
        });

        // From here, entities are revisited to add relationships. Cascade deletes dependents along
        // with their principal. Restrict makes deleting a principal fail, both in EF Core and in
        // the database, while any dependent still references it. Here WithMany() takes no name, so
        // Операция has no collection of its Вложение rows.
        modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
        {
            b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                .WithMany()
                .HasForeignKey("ОперацияИд")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("Операция");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
        {
            // Движения is the collection on Операция for this relationship. Cascade means removing
            // an Операция also removes all of its ДвижениеПоСчёту rows.
            b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                .WithMany("Движения")
                .HasForeignKey("ОперацияИд")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            // Restrict on Счёт means an account referenced by any movement cannot be deleted.
            // Movements are removed by cascade from their Операция. For example, for operation X
            // with two movements on account S: deleting X removes both movements, and S can then
            // be deleted if nothing else references it.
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
            // These four relationships are optional, with no IsRequired. Restrict means deleting a
            // referenced Контакт, Магазин, Проект or Участник fails instead of setting the
            // Операция column to null; the reference must be cleared first.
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
            // Because this reference is restricted, a Распределение used by any Правило cannot be
            // deleted. This holds even though deleting an unreferenced Распределение cascades to
            // its СтрокаРаспределения rows.
            b.HasOne("CybeRio.Core.Сущности.Распределение", "Распределение")
                .WithMany()
                .HasForeignKey("РаспределениеИд")
                .OnDelete(DeleteBehavior.Restrict);

            b.Navigation("Распределение");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
        {
            // The self-reference is restricted, so a Проект with children cannot be deleted. Its
            // children must be moved to another parent or deleted first, deepest level first.
            // Potомки is the inverse collection.
            b.HasOne("CybeRio.Core.Сущности.Проект", "Родитель")
                .WithMany("Потомки")
                .HasForeignKey("РодительИд")
                .OnDelete(DeleteBehavior.Restrict);

            b.Navigation("Родитель");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
        {
            // Both default-unit references on Статья are restricted, so a ЕдиницаИзмерения or
            // ЕдиницаУчёта named as any Статья's default cannot be deleted.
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
            // Rows belong to their ПериодБюджета and are deleted with it. The Статья reference is
            // restricted, so a Статья used by any budget row cannot be deleted while that row
            // exists.
            b.HasOne("CybeRio.Core.Сущности.ПериодБюджета", "Период")
                .WithMany("Строки")
                .HasForeignKey("ПериодИд")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                .WithMany()
                .HasForeignKey("СтатьяИд")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            b.Navigation("Период");
            b.Navigation("Статья");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
        {
            b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                .WithMany()
                .HasForeignKey("ЕдиницаИзмеренияИд")
                .OnDelete(DeleteBehavior.Restrict);

            // Разбиение is the collection on Операция for these rows, and they are deleted along
            // with the operation. Статья and ЕдиницаИзмерения are restricted, so deleting one of
            // them fails while any split row refers to it.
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
            // СтрокаРаспределения rows cascade from their Распределение through the Строки
            // collection. No other relationship reaches these rows.
            b.HasOne("CybeRio.Core.Сущности.Распределение", "Распределение")
                .WithMany("Строки")
                .HasForeignKey("РаспределениеИд")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("Распределение");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
        {
            // A ЕдиницаУчёта referenced by any Счёт cannot be deleted. It is likewise blocked by
            // any ЦенаЕдиницы or Статья default that refers to it, so all of these must be removed
            // or repointed first.
            b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                .WithMany()
                .HasForeignKey("ЕдиницаИд")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            // Счёт forms a tree with the same restricted self-reference as Проект and Статья. A
            // group account with children cannot be deleted until they are moved or removed.
            b.HasOne("CybeRio.Core.Сущности.Счёт", "Родитель")
                .WithMany("Потомки")
                .HasForeignKey("РодительИд")
                .OnDelete(DeleteBehavior.Restrict);

            b.Navigation("Единица");
            b.Navigation("Родитель");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
        {
            // Price rows do not cascade from their unit. A ЕдиницаУчёта with any ЦенаЕдиницы rows
            // cannot be deleted until those rows are removed. Цены is the inverse collection.
            b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                .WithMany("Цены")
                .HasForeignKey("ЕдиницаИд")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            b.Navigation("Единица");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.ШаблонОперации", b =>
        {
            // Templates belong to their Правило and are deleted with it through the Шаблоны
            // collection.
            b.HasOne("CybeRio.Core.Сущности.Правило", "Правило")
                .WithMany("Шаблоны")
                .HasForeignKey("ПравилоИд")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("Правило");
        });

        // The remaining blocks only attach the collection navigations named in the WithMany calls
        // above to their principal entities. They add no columns, keys or constraints.
        modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
        {
            b.Navigation("Цены");
        });

        modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
        {
            // Операция exposes Движения and Разбиение but has no collection for Вложение, because
            // that relationship was declared with an unnamed WithMany().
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
    }
}
