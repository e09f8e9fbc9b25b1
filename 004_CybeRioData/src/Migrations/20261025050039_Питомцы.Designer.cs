using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CybeRio.Data.Migrations;

public partial class Питомцы : Migration
{
    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // This is the model as it stands after this migration. EF Core reads it here instead of
        // the entity classes, so editing a line changes what EF believes the schema is, not the
        // database. ProductVersion is informational only.
        modelBuilder
            .HasAnnotation("ProductVersion", "10.0.11");

        // Ид is not value-generated, so the caller must assign it before insert. No relationship
        // ties this table to any other, so nothing here deletes a row when a participant is
        // deleted. Keeping the bytes in their own table means loading a Участник never reads them.
        modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
            {
                b.Property<Guid>("Ид")
                    .HasColumnType("TEXT");

                // IsRequired on a byte[] means NOT NULL only. A zero-length array is still
                // accepted.
                b.Property<byte[]>("Данные")
                    .IsRequired()
                    .HasColumnType("BLOB");

                b.Property<string>("ТипСодержимого")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                // A null schema means the default one. SQLite has no schemas, so only the table
                // name matters.
                b.ToTable("АватарыУчастников", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ВесПитомца", b =>
            {
                // ValueGeneratedOnAdd on a Guid key makes EF Core assign a new Guid on Add while
                // the property still holds its default. A value the caller has already set is
                // kept. SQLite generates nothing.
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                // This is a 64-bit whole number, so no fractional part is ever stored.
                b.Property<long>("Граммы")
                    .HasColumnType("INTEGER");

                // DateOnly is stored as yyyy-MM-dd text, so text order equals date order. The
                // (ПитомецИд, Дата) index relies on this for per-pet date ranges.
                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<Guid>("ПитомецИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                // TEXT storage does not keep DateTimeKind, and values read back as Unspecified.
                // The Utc in the name holds only if every writer stores UTC.
                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                // A row with УдаленоUtc set is still physically present. Foreign keys, unique
                // indexes and cascades keep treating it as a live row.
                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                // Every table that carries РевизияUtc indexes it, so rows changed after a given
                // moment can be found with a range scan instead of a full table read.
                b.HasIndex("РевизияUtc");

                // The index is not unique, so two weights on the same date are allowed. ПитомецИд
                // is the leading column, so the index also serves lookups by pet alone, and no
                // separate ПитомецИд index is needed.
                b.HasIndex("ПитомецИд", "Дата");

                b.ToTable("ВесПитомцев", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                // SQLite does not enforce declared TEXT lengths. The limit of 260 lives only in
                // the model, and a longer name is stored as given unless the application rejects
                // it.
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

        // Ид is not generated and no relationship points here, so the caller must supply the key
        // and remove the row itself.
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

                // IsRequired on a string means NOT NULL only. An empty string passes, and SQLite
                // does not enforce the length.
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

                // ЕдиницаИд is a plain column with no relationship. Deleting a ЕдиницаУчёта is not
                // checked against movements.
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

                // This separate index exists because the composite index below leads with СчётИд,
                // so it cannot serve lookups by ОперацияИд alone.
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

                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                // A decimal stored as TEXT round-trips every digit exactly, but SQLite itself does
                // not treat the column as a number.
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

        modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                // bool is stored as INTEGER 0 or 1.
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

                // The unique index has no filter, so a code stays taken while its row exists, even
                // when Архивная is true or УдаленоUtc is set. SQLite's default BINARY collation
                // compares case-sensitively, so codes that differ only in letter case count as
                // different.
                b.HasIndex("Код")
                    .IsUnique();

                b.HasIndex("РевизияUtc");

                b.ToTable("ЕдиницыУчёта", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
            {
                // This is the only table keyed by a database-assigned integer rather than a Guid.
                // It has no СозданоUtc or УдаленоUtc columns.
                b.Property<long>("Номер")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("Действие")
                    .HasColumnType("INTEGER");

                b.Property<Guid>("ЗаписьИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                // Таблица and ЗаписьИд are plain values with no foreign key. An entry can outlive
                // the row it describes, and the (Таблица, ЗаписьИд) index finds one row's history.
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

        // Same layout as АватарУчастника: the key comes from the caller, and no relationship links
        // the row to the Машина.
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

        // Same layout as АватарУчастника: the key comes from the caller, and nothing cascades into
        // this table.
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

        // Same layout as АватарУчастника. Deleting a Питомец does not remove its picture row,
        // because no relationship is declared.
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

        // Same layout as АватарУчастника: the key comes from the caller, and nothing cascades into
        // this table.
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

        // Same layout as АватарУчастника: the key comes from the caller, and nothing cascades into
        // this table.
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
                // The key is a caller-chosen string. Значение is nullable, so a key stored with
                // NULL differs from a key that is absent.
                b.Property<string>("Ключ")
                    .HasColumnType("TEXT");

                b.Property<string>("Значение")
                    .HasColumnType("TEXT");

                b.HasKey("Ключ");

                b.ToTable("Мета", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
            {
                // Same key-value shape as Мета, with a caller-chosen string key and a nullable
                // value.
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

                // The index on this column is not unique, so the database does not stop two
                // operations from sharing a fingerprint. Any duplicate check has to query first.
                // The limit of 64 is not enforced by SQLite.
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

                // This is a partial index: rows whose СтоимостьПосле is NULL are not in it. SQLite
                // uses it only when the WHERE clause implies the column is not null, such as an
                // equality or range test on СтоимостьПосле. Queries that do not constrain the
                // column cannot use it.
                b.HasIndex("СтоимостьПосле")
                    .HasFilter("\"СтоимостьПосле\" IS NOT NULL");

                b.HasIndex("УчастникИд");

                // This index is not unique, so the database allows two operations for the same
                // ПовторениеИд and ДатаПовторения. ПовторениеИд and ГруппаИд are not foreign keys,
                // so deleting a Повторение leaves operations pointing at it.
                b.HasIndex("ПовторениеИд", "ДатаПовторения");

                b.ToTable("Операции", (string)null);
            });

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

        modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                // Ключ is indexed but not unique, so the same key may map to several articles.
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

        modelBuilder.Entity("CybeRio.Core.Сущности.Питомец", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                // Unlike the integer Вид columns elsewhere, this one is free text of up to 40
                // characters.
                b.Property<string>("Вид")
                    .HasMaxLength(40)
                    .HasColumnType("TEXT");

                // Выбытие is a non-null int and ДатаВыбытия is nullable. Nothing in the schema
                // keeps the two consistent.
                b.Property<int>("Выбытие")
                    .HasColumnType("INTEGER");

                b.Property<DateOnly?>("ДатаВыбытия")
                    .HasColumnType("TEXT");

                b.Property<DateOnly?>("ДатаРождения")
                    .HasColumnType("TEXT");

                b.Property<Guid?>("КлиникаИд")
                    .HasColumnType("TEXT");

                // Non-null with no default, so an insert writes 0 unless the caller sets a value.
                b.Property<int>("Количество")
                    .HasColumnType("INTEGER");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<string>("Окрас")
                    .HasMaxLength(20)
                    .HasColumnType("TEXT");

                b.Property<int>("Пол")
                    .HasColumnType("INTEGER");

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

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Чип")
                    .HasMaxLength(60)
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("КлиникаИд");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                b.ToTable("Питомцы", (string)null);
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

                // The scenario answers, skipped dates and composition are unbounded text. The
                // schema places no structure on their content.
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

                // Only ОбщаяСтатьяИд, СтавкаСчётаИд and СценарийИд are relationships. СчётИд,
                // СчётКудаИд, СтатьяИд, ПроектИд, КонтактИд, МагазинИд and УчастникИд have no
                // foreign key, so the database neither checks them nor clears them when the row
                // they name is deleted. Readers must handle a target that no longer exists.
                b.HasKey("Ид");

                b.HasIndex("ОбщаяСтатьяИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("СтавкаСчётаИд");

                b.HasIndex("СценарийИд");

                b.ToTable("Повторения", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ПоказаниеСчётчика", b =>
            {
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<bool>("Замена")
                    .HasColumnType("INTEGER");

                // Значение is required, while the two further values are nullable. Nothing here
                // ties them to Счётчик.Зон.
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

                // Путь is indexed but not unique, so the database allows two rows with the same
                // path. The limit of 600 is not enforced by SQLite.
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

                // All three intervals are nullable, and the schema does not require any of them to
                // be set.
                b.Property<int?>("КаждыеДней")
                    .HasColumnType("INTEGER");

                b.Property<int?>("КаждыеКм")
                    .HasColumnType("INTEGER");

                b.Property<int?>("КаждыеМесяцев")
                    .HasColumnType("INTEGER");

                // МашинаИд and ПитомецИд are both optional. The schema allows both to be set or
                // neither.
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

                // Same rule as Проект.Путь: indexed, not unique, and the length is not enforced.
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

                // This is a non-null flag on each budget line. Nothing in the schema limits how
                // many lines in one period have it set.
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

                // Unlike ДвижениеТовара.Количество, which is decimal, this quantity holds whole
                // numbers only.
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

                // Required and capped at 400 in the model. SQLite stores any length, and an empty
                // formula passes NOT NULL.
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

                // Same rule as Проект.Путь: indexed, not unique, and the length is not enforced.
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

                // HasDefaultValue together with ValueGeneratedOnAdd makes EF Core treat the CLR
                // default 0 as "not set" and leave the column out of the INSERT, so the database
                // writes 1 and EF reads that back. An entity added with Зон = 0 ends up with 1;
                // zero cannot be inserted through EF, only set by a later update.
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

                // Номинал is non-null with no default, so an insert writes 0 unless the caller
                // sets it.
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

                // This unique index has no filter, so it also counts rows whose УдаленоUtc is set.
                // A unit can hold at most one price per date. Writing a second price for the same
                // date must update the existing row, even a marked one, because an insert fails.
                b.HasIndex("ЕдиницаИд", "Дата")
                    .IsUnique();

                b.ToTable("ЦеныЕдиниц", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ВесПитомца", b =>
            {
                // A required cascade: a physical delete of a Питомец removes every weight row for
                // it. Setting УдаленоUtc on the pet deletes nothing, so its weights stay as they
                // are.
                b.HasOne("CybeRio.Core.Сущности.Питомец", "Питомец")
                    .WithMany()
                    .HasForeignKey("ПитомецИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Питомец");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                // Each of the three optional parents cascades. Deleting any one of the Операция,
                // Проект or Счёт named here removes the attachment, even when its other links are
                // set. No relationship links Вложение to ВложениеДанные, so this cascade does not
                // reach the stored bytes.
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
                // WithMany with a name also declares the collection on Сценарий. Deleting a
                // Сценарий removes its questions, runs and lines, and it clears
                // Повторение.СценарийИд.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                    .WithMany("Вопросы")
                    .HasForeignKey("СценарийИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Сценарий");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                // Deleting an Операция cascades to its movements, split lines and attachments in
                // one step.
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany("Движения")
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Restrict: a Счёт cannot be deleted while any movement names it. Movements
                // disappear only with their Операция (the cascade above), so every operation that
                // touches an account has to go before the account.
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
                // Both places are optional and Restrict. A МестоТовара used as either end of any
                // movement cannot be deleted, and a movement may name neither place.
                b.HasOne("CybeRio.Core.Сущности.МестоТовара", "МестоВ")
                    .WithMany()
                    .HasForeignKey("МестоВИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.МестоТовара", "МестоИз")
                    .WithMany()
                    .HasForeignKey("МестоИзИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // Restrict: a Товар with movements, split lines or child goods cannot be deleted.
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

        // A car keeps existing when its project or account is deleted, with the link cleared.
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

        modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
            {
                // Every link from Операция is Restrict. A Контакт, Магазин, Статья, Проект or
                // Участник used by any operation cannot be deleted while that operation exists.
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
                // Marks are owned by their Срок and are deleted with it.
                b.HasOne("CybeRio.Core.Сущности.Срок", "Срок")
                    .WithMany()
                    .HasForeignKey("СрокИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Срок");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
            {
                // Remembered import keys cascade from their Статья, so deleting an article drops
                // them silently, while most other references to Статья block the delete.
                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Статья");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Питомец", b =>
            {
                // Клиника is a Магазин row, not a separate table. Deleting that Магазин clears
                // КлиникаИд here. Операция references Магазин with Restrict, though, so a shop
                // that also appears on any operation cannot be deleted until those operations are
                // gone.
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
                b.HasOne("CybeRio.Core.Сущности.Статья", "ОбщаяСтатья")
                    .WithMany()
                    .HasForeignKey("ОбщаяСтатьяИд")
                    .OnDelete(DeleteBehavior.SetNull);

                // Unlike the other two links of Повторение, which are cleared on delete, this one
                // cascades. Deleting the Счёт named in СтавкаСчётаИд deletes the whole Повторение
                // row.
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

        modelBuilder.Entity("CybeRio.Core.Сущности.ПоказаниеСчётчика", b =>
            {
                // Readings are removed together with their meter.
                b.HasOne("CybeRio.Core.Сущности.Счётчик", "Счётчик")
                    .WithMany()
                    .HasForeignKey("СчётчикИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Счётчик");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ПробегМашины", b =>
            {
                // Mileage rows are removed with their Машина, while deadlines tied to the car are
                // only unlinked.
                b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                    .WithMany()
                    .HasForeignKey("МашинаИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Машина");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                // The self-reference is Restrict, so a project with children cannot be deleted and
                // a subtree must be removed leaves first. Статья, Счёт and Товар trees below
                // follow the same rule.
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
                b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                    .WithMany()
                    .HasForeignKey("МашинаИд")
                    .OnDelete(DeleteBehavior.SetNull);

                // Deleting a Питомец unlinks its Срок rows instead of removing them, while its
                // ВесПитомца rows are deleted by cascade. The deadline survives with ПитомецИд
                // null, and if МашинаИд is null too it is linked to neither a car nor a pet.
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
                // Lines belong to their period and are deleted with it.
                b.HasOne("CybeRio.Core.Сущности.ПериодБюджета", "Период")
                    .WithMany("Строки")
                    .HasForeignKey("ПериодИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // ПроектИд is optional, but when it is set, deleting that project deletes this
                // budget line rather than clearing the link. The Статья link right below is
                // Restrict, so an article that is still budgeted cannot be deleted.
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

        // Deleting a Счёт is blocked by movements, by scenario lines naming it as СчётИд or
        // СчётКудаИд, and by child accounts. Once none remain, the delete removes its Сверки,
        // Вложения and any Повторение linked through СтавкаСчётаИд, and it clears Машина.СчётИд
        // and other accounts' СчётНачисленияИд.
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

                // The self-reference is Restrict: a Счёт with child accounts cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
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

        modelBuilder.Entity("CybeRio.Core.Сущности.Счётчик", b =>
            {
                // Deleting a ЕдиницаИзмерения only clears this meter link, but Статья,
                // СтрокаРазбиения and Товар reference it with Restrict. Any one of those still
                // pointing at it blocks the delete.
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
                // Prices are required and Restrict, not cascade. A ЕдиницаУчёта with any price row
                // cannot be deleted until those prices are deleted, and Счёт and Статья references
                // block it the same way.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany("Цены")
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Единица");
            });

        // These blocks only register the collection navigations named in WithMany above. They add
        // no columns, keys or indexes.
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
