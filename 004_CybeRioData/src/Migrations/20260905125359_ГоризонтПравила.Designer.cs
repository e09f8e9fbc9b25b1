using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using CybeRio.Data;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <summary>
/// Горизонт правила своей миграцией.
/// Колонка <c>ГоризонтСвой</c> INTEGER NULL в таблице <c>Повторения</c>. Аддитивно.
/// </summary>
[DbContext(typeof(КонтекстБазы))]
[Migration("20260905125359_ГоризонтПравила")]
public class ГоризонтПравила : Migration
{
    /// <summary>Прогнать миграцию.</summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rules get NULL in the new column and no default or backfill is
        // needed. Rows written before this step and rows that never set the value look the same,
        // so code reading the column must handle NULL.
        migrationBuilder.AddColumn<int>(
            "ГоризонтСвой",
            "Повторения",
            "INTEGER",
            nullable: true);
    }

    /// <summary>Откатить миграцию.</summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rollback discards every stored value of this column, and running Up again brings it back
        // as NULL for all rules. The table, its other columns and its indexes are not named here
        // and stay as they are.
        migrationBuilder.DropColumn(
            "ГоризонтСвой",
            "Повторения");
    }

    /// <summary>Целевая модель миграции (снимок состояния после неё).</summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // EF Core records the tooling version that produced this snapshot. It sits in metadata
        // only and does not change the schema.
        modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

        // This table has no generated key. Its Ид must be set by the caller, so inserting a row
        // with an unset Guid will collide on the second insert.
        modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
            {
                // Guids are stored as TEXT here. Comparisons and indexes on these columns work on
                // the text form, not on the 16 raw bytes.
                b.Property<System.Guid>("Ид")
                    .HasColumnType("TEXT");

                // Required, so a row cannot exist without content. An empty byte array still
                // satisfies NOT NULL.
                b.Property<byte[]>("Данные")
                    .IsRequired()
                    .HasColumnType("BLOB");

                b.Property<string>("ТипСодержимого")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.ToTable("АватарыУчастников", (string)null);
            });

        // All three owner keys are optional. Nothing at the schema level requires at least one of
        // them to be set, or forbids setting more than one.
        modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<string>("ИмяФайла")
                    .IsRequired()
                    .HasMaxLength(260)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<long>("Размер")
                    .HasColumnType("INTEGER");

                // Most tables carry РевизияUtc, СозданоUtc, nullable УдаленоUtc and УстройствоИд,
                // with an index on РевизияUtc. Rows with УдаленоUtc set are still physically
                // present, so queries see them unless they filter on it.
                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<string>("ТипСодержимого")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                // Declared as a plain Guid, while the other Guid columns use System.Guid. Both
                // refer to the same type, and the column is non-nullable TEXT either way.
                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ОперацияИд");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("СчётИд");

                b.ToTable("Вложения", (string)null);
            });

        // Same pattern as the avatar table: the key is supplied by the caller, not generated, and
        // the content is held in a table apart from the row that describes it.
        modelBuilder.Entity("CybeRio.Core.Сущности.ВложениеДанные", b =>
            {
                b.Property<System.Guid>("Ид")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("Данные")
                    .IsRequired()
                    .HasColumnType("BLOB");

                b.HasKey("Ид");

                b.ToTable("ВложенияДанные", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
            {
                b.Property<System.Guid>("Ид")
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

                b.Property<System.Guid>("СценарийИд")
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

        // Each movement is one amount on one account inside one operation. The amount is a 64-bit
        // integer, so any fractional unit must be scaled before storage.
        modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ЕдиницаИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<long>("Сумма")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ОперацияИд");

                b.HasIndex("РевизияUtc");

                // This composite index leads with СчётИд, so it also serves lookups by account
                // alone. The separate ОперацияИд index serves lookups by operation.
                b.HasIndex("СчётИд", "ОперацияИд");

                b.ToTable("ДвиженияПоСчетам", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
            {
                b.Property<System.Guid>("Ид")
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

        // Unique Код means two units cannot share a code, including a row marked deleted through
        // УдаленоUtc. That is because the unique index does not exclude such rows.
        modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
            {
                b.Property<System.Guid>("Ид")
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

                // Inserting a duplicate code fails with a constraint error at save time, not
                // during validation.
                b.HasIndex("Код")
                    .IsUnique();

                b.HasIndex("РевизияUtc");

                b.ToTable("ЕдиницыУчёта", (string)null);
            });

        // The only table with a long key generated by the database. Номер grows with each insert
        // and gives a total order of journal entries, unlike РевизияUtc, which can repeat.
        modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
            {
                b.Property<long>("Номер")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("Действие")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("ЗаписьИд")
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

                // Lets the journal be searched for one record of one table. Таблица is free text
                // with no length cap, so it must match the stored name exactly.
                b.HasIndex("Таблица", "ЗаписьИд");

                b.ToTable("ЖурналИзменений", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
            {
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ГруппаИд")
                    .HasColumnType("TEXT");

                // DateOnly and TimeOnly are stored as TEXT. With the provider's fixed-width ISO
                // form, sorting by text matches date order, which keeps the Дата indexes usable
                // for ranges.
                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<string>("Ответы")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("СценарийИд")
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
                b.Property<System.Guid>("Ид")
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
                b.Property<System.Guid>("Ид")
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

        // Мета and Настройка are plain key-value tables keyed by string with a nullable value.
        // There is no revision or device column, so they sit outside the change tracking that the
        // other tables carry.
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
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<TimeOnly?>("Время")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ГруппаИд")
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<DateOnly?>("ДатаПовторения")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("КонтактИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("МагазинИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ОбщаяСтатьяИд")
                    .HasColumnType("TEXT");

                // The 64-character limit is declared in the model. SQLite does not enforce TEXT
                // lengths, so a longer value is stored unless the application checks it.
                b.Property<string>("ОтпечатокИмпорта")
                    .HasMaxLength(64)
                    .HasColumnType("TEXT");

                b.Property<string>("ОтпечатокЧека")
                    .HasMaxLength(64)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ПовторениеИд")
                    .HasColumnType("TEXT");

                b.Property<bool>("Подтверждена")
                    .HasColumnType("INTEGER");

                b.Property<int>("ПорядокВДне")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("УчастникИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("ГруппаИд");

                b.HasIndex("Дата");

                b.HasIndex("КонтактИд");

                b.HasIndex("МагазинИд");

                b.HasIndex("ОбщаяСтатьяИд");

                // The fingerprint indexes are not unique. Duplicate fingerprints are accepted by
                // the database, and any deduplication has to happen in code.
                b.HasIndex("ОтпечатокИмпорта");

                b.HasIndex("ОтпечатокЧека");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                b.HasIndex("УчастникИд");

                // Pairs a rule with a date of occurrence, so finding whether a given rule already
                // has an operation on a given date needs one index seek. The index is not unique,
                // so two operations for the same rule and date are allowed.
                b.HasIndex("ПовторениеИд", "ДатаПовторения");

                b.ToTable("Операции", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
            {
                b.Property<System.Guid>("Ид")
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

                b.Property<System.Guid>("СтатьяИд")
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
                b.Property<System.Guid>("Ид")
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

        // This is the table the step changes. Its snapshot now lists ГоризонтСвой as nullable
        // INTEGER, matching Up.
        modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
            {
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Активно")
                    .HasColumnType("INTEGER");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                // NULL means no value of its own was stored for this rule. Whatever the program
                // falls back to in that case is decided outside the schema.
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

                b.Property<System.Guid?>("КонтактИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("МагазинИд")
                    .HasColumnType("TEXT");

                b.Property<int>("Месяц")
                    .HasColumnType("INTEGER");

                b.Property<string>("Название")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                // НеДеньгами and Сумма are 64-bit integers. Amounts are kept as whole numbers in
                // some minor unit, not as floating point.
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

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                // A free-text column. The database does not check its format, so parsing code must
                // tolerate NULL and malformed text.
                b.Property<string>("ПропущенныеДаты")
                    .HasColumnType("TEXT");

                b.Property<int>("Расписание")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                // Nullable count, next to nullable ДатаОкончания. Either or both may be empty, and
                // the schema does not say which wins when both are set.
                b.Property<int?>("СколькоРаз")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СтатьяИд")
                    .HasColumnType("TEXT");

                b.Property<long>("Сумма")
                    .HasColumnType("INTEGER");

                b.Property<bool>("СуммаУточняется")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("СценарийИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СчётКудаИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("УчастникИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                // Only СценарийИд is both indexed and backed by a foreign key on this table.
                // СчётИд, СтатьяИд, КонтактИд and the other id columns here have no relationship
                // configured, so deleting the row they point to leaves the rule holding a dangling
                // id.
                b.HasIndex("СценарийИд");

                b.ToTable("Повторения", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                b.Property<System.Guid>("Ид")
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

                // Путь is required and indexed on projects, articles and accounts, next to a
                // self-referencing РодительИд. The database does not keep the path in step with
                // the parent chain, so moving a node means rewriting the paths of the whole
                // subtree in code.
                b.Property<string>("Путь")
                    .IsRequired()
                    .HasMaxLength(600)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("РодительИд")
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
                b.Property<System.Guid>("Ид")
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

                b.Property<System.Guid>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                b.HasIndex("РевизияUtc");

                // Account first, then date, so a reconciliation near a date for one account is a
                // range scan. Not unique: two reconciliations on the same date for one account are
                // allowed.
                b.HasIndex("СчётИд", "Дата");

                b.ToTable("Сверки", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивная")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("ЕдиницаИзмеренияПоУмолчаниюИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ЕдиницаПоУмолчаниюИд")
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

                b.Property<System.Guid?>("РодительИд")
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
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ПериодИд")
                    .HasColumnType("TEXT");

                b.Property<long>("ПланСумма")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                // СкидкаСотых and ПроцентСотых are nullable integers in hundredths. For example,
                // 1250 stands for 12.50, and NULL means none was set, which is not the same as 0.
                b.Property<int?>("ПроцентСотых")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СтатьяИд")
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

                // Two composite indexes lead with ПериодИд, so listing the lines of one period can
                // use either. Neither is unique, so one article can appear twice in a period.
                b.HasIndex("ПериодИд", "ПроектИд");

                b.HasIndex("ПериодИд", "СтатьяИд");

                b.ToTable("СтрокиБюджета", (string)null);
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
            {
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ЕдиницаИзмеренияИд")
                    .HasColumnType("TEXT");

                b.Property<long?>("Количество")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<int?>("СкидкаСотых")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("СтатьяИд")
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
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("КонтактИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("МагазинИд")
                    .HasColumnType("TEXT");

                b.Property<int>("Порядок")
                    .HasColumnType("INTEGER");

                b.Property<string>("Примечание")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СтатьяИд")
                    .HasColumnType("TEXT");

                // Required text capped at 400 in the model. It holds an expression as text, and
                // nothing in the schema checks that it evaluates.
                b.Property<string>("СуммаФормула")
                    .IsRequired()
                    .HasMaxLength(400)
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("СценарийИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("СчётИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("СчётКудаИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime?>("УдаленоUtc")
                    .HasColumnType("TEXT");

                b.Property<Guid>("УстройствоИд")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("УчастникИд")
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
                b.Property<System.Guid>("Ид")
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
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<bool>("Архивный")
                    .HasColumnType("INTEGER");

                b.Property<int>("Вид")
                    .HasColumnType("INTEGER");

                // Nullable day number. The schema sets no range, so any check against month
                // lengths belongs in code.
                b.Property<int?>("ДеньПлатежа")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("ЕдиницаИд")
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

                b.Property<System.Guid?>("ПроектИд")
                    .HasColumnType("TEXT");

                b.Property<string>("Путь")
                    .IsRequired()
                    .HasMaxLength(600)
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("РодительИд")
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
                b.Property<System.Guid>("Ид")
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
                b.Property<System.Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ЕдиницаИд")
                    .HasColumnType("TEXT");

                b.Property<int>("Источник")
                    .HasColumnType("INTEGER");

                // Combined with ЦенаВБазовой, this gives a price per Номинал units. For example,
                // Номинал 100 and ЦенаВБазовой 5000 give 50 per unit. A zero Номинал is not
                // blocked here.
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

                // At most one price per unit per date. Saving a second price for the same pair
                // fails, so updates must edit the existing row.
                b.HasIndex("ЕдиницаИд", "Дата")
                    .IsUnique();

                b.ToTable("ЦеныЕдиниц", (string)null);
            });

        // Cascade on all three owners: deleting an operation, project or account also deletes its
        // attachment rows. ВложенияДанные has no relationship here, so those content rows are not
        // removed with them.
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
                // Deleting an operation removes its movements through this cascade and its split
                // lines through the one below, in a single delete.
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany("Движения")
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Restrict: an account that still has movements cannot be deleted. The movements
                // must go first, for example by deleting their operations, which cascades to
                // movements.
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

        // Every reference from an operation is Restrict. Deleting a contact, shop, article,
        // project or participant that any operation still uses fails, and archiving is left as the
        // option.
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

                // The optional foreign keys here are nullable, so an operation may carry none of
                // them. Restrict only applies when the column is set.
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
                // SetNull: deleting a scenario keeps the rule and clears its СценарийИд. Nothing
                // else on the rule changes, so scenario-specific data such as ОтветыСценария
                // stays.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                    .WithMany()
                    .HasForeignKey("СценарийИд")
                    .OnDelete(DeleteBehavior.SetNull);

                b.Navigation("Сценарий");
            });

        modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                // A project cannot be deleted while it has children. A subtree has to be removed
                // bottom-up, or its children re-parented first.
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
                // Deleting a budget period removes its lines.
                b.HasOne("CybeRio.Core.Сущности.ПериодБюджета", "Период")
                    .WithMany("Строки")
                    .HasForeignKey("ПериодИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting a project cascades to budget lines tied to it, while deleting an
                // article referenced by a line is blocked. The two owners of a line behave
                // differently.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.Cascade);

                // Restrict, unlike the project link above.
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

                // Required and Restrict: a split line always names an article, and an article used
                // in any split cannot be deleted.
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
                // Deleting a project only clears it on scenario lines. Deleting the account or
                // article they use is blocked.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.SetNull);

                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // Deleting a scenario removes its lines and, through the earlier mappings, its
                // questions and runs. Rules that used it are kept with the link cleared.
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

                // A second, optional link to the same account table. Both links are Restrict, so
                // an account used as either source or target cannot be deleted.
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
                // Every account must have a unit, and a unit in use by any account cannot be
                // deleted.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // SetNull: deleting a project detaches accounts from it, but operations that
                // reference the same project block the delete. So whether a project can be deleted
                // depends on operations, not accounts.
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
                // Restrict, so a unit with price history cannot be deleted until its prices are.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany("Цены")
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Единица");
            });

        // The inverse navigations are declared in separate blocks after all relationships. That is
        // the layout EF Core emits, and it does not change the schema.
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
