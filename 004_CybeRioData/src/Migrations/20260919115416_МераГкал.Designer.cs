using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CybeRio.Data;

#nullable disable

namespace CybeRio.Data.Migrations
{
    /// <summary>
    /// This step only inserts one row and changes no schema, so the snapshot below matches the
    /// previous step's model. Up adds the gigacalorie unit only when no row with the symbol 'Гкал'
    /// exists. Running it on a database that already has that unit, whether added by hand or by the
    /// app, leaves the table unchanged. Обозначение has no unique index in the model below, so that
    /// NOT EXISTS guard is the only thing stopping a duplicate. The generated Ид has the 8-4-4-4-12
    /// hex layout. The third group is '7' followed by 3 hex chars: 4 random hex chars with the
    /// first dropped. The fourth group starts with one of 8, 9, A or B. For example, 'C3F1' becomes
    /// '3F1', which gives the group '73F1'. Both timestamps use 'YYYY-MM-DD HH:MM:SS' with no
    /// fractional part. They must stay parseable as DateTime, because РевизияUtc and СозданоUtc map
    /// to DateTime TEXT columns.
    /// </summary>
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260919115416_МераГкал")]
    public class МераГкал : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // id — ВЕРХНИМ регистром: так его пишет сам EF, а сравнение TEXT в SQLite регистр
            // различает. Со строчным идентификатором строка записи не находила меру по внешнему
            // ключу и запись не сохранялась вовсе (поймано тестом).
            migrationBuilder.Sql("INSERT INTO ЕдиницыИзмерения (Ид, Название, Обозначение, ЗнаковПослеЗапятой, Порядок, Архивная, СозданоUtc, РевизияUtc, УстройствоИд)\n-- Ид — ВЕРХНИМ регистром: так его пишет сам EF, а сравнение TEXT в SQLite регистр\n-- различает. Со строчным идентификатором строка записи не находила меру по внешнему\n-- ключу и запись не сохранялась вовсе (поймано тестом).\nSELECT upper(hex(randomblob(4))) || '-' || upper(hex(randomblob(2))) || '-7' || substr(upper(hex(randomblob(2))), 2)\n       || '-' || substr('89AB', abs(random()) % 4 + 1, 1) || substr(upper(hex(randomblob(2))), 2) || '-' || upper(hex(randomblob(6))),\n       'Гигакалория', 'Гкал', 3, 14, 0,\n       strftime('%Y-%m-%d %H:%M:%S', 'now'), strftime('%Y-%m-%d %H:%M:%S', 'now'),\n       '00000000-0000-0000-0000-000000000000'\nWHERE NOT EXISTS (SELECT 1 FROM ЕдиницыИзмерения WHERE Обозначение = 'Гкал')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The snapshot describes the model as it stands after this step. The next migration is
            // diffed against it, so it must not be hand-edited out of step with the entity
            // classes.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

            // The avatar row has no ValueGeneratedOnAdd on Ид, so the key is never generated. It
            // must be set before insert. The image bytes live in a separate table, apart from the
            // rows that list participants.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
                {
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    // The bytes are required, so an avatar row with no image data cannot be saved.
                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.ToTable("АватарыУчастников", (string)null);
                });

            // Attachment metadata. The bytes are stored separately in ВложенияДанные, so listing
            // attachments does not load file contents.
            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // 260 characters caps the stored file name. A longer name fails validation on
                    // save rather than being cut.
                    b.Property<string>("ИмяФайла")
                        .IsRequired()
                        .HasMaxLength(260)
                        .HasColumnType("TEXT");

                    // Operation, project and account links are all nullable. An attachment may
                    // hang off any one of them, and the relations below cascade-delete it with
                    // whichever owner is removed.
                    b.Property<Guid?>("ОперацияИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    // The size is a long INTEGER, so files over 2 GB still fit in the column.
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

                    // A non-null УдаленоUtc marks a soft-deleted row. The row stays in the table,
                    // and every query that lists live data has to filter on it.
                    b.Property<DateTime?>("УдаленоUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    b.HasIndex("ОперацияИд");

                    b.HasIndex("ПроектИд");

                    // Every synced table indexes РевизияUtc. This keeps lookups of rows changed
                    // after a given revision time cheap.
                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётИд");

                    b.ToTable("Вложения", (string)null);
                });

            // Holds attachment bytes under the attachment's own Ид. Ид is not generated, so the
            // caller supplies it. No relation ties it to Вложения in this model, so deleting an
            // attachment row does not remove these bytes.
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

            // Scenario questions. They cascade-delete with their scenario; see the relation below.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // A key of up to 60 chars is required. Nothing in the model makes it unique
                    // within a scenario.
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

            // One account-side posting of an operation. Сумма is a long integer amount in the unit
            // given by ЕдиницаИд.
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

                    // Amounts are stored as 64-bit integers in minor units, not as decimal. SQL
                    // sums and comparisons therefore stay exact and numeric.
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

                    // The composite (СчётИд, ОперацияИд) index serves per-account lookups. The
                    // separate ОперацияИд index serves loading an operation's postings.
                    b.HasIndex("СчётИд", "ОперацияИд");

                    b.ToTable("ДвиженияПоСчетам", (string)null);
                });

            // Goods movement between storage places. From and to places are both nullable, so a
            // movement may have only one side.
            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    // SQLite has no decimal type. EF stores decimal as TEXT, so SQL-side ordering
                    // or SUM on Количество works on text, not numbers. Do arithmetic after
                    // materialising.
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

            // Units of measure for quantities, as opposed to ЕдиницаУчёта, which is the currency
            // or asset unit. This is the table the Up step inserts into.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // The number of fractional digits to show or accept for quantities in this
                    // unit. The Up step sets 3 for gigacalories.
                    b.Property<int>("ЗнаковПослеЗапятой")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(120)
                        .HasColumnType("TEXT");

                    // The symbol is limited to 16 chars and is not unique. The Up step matches on
                    // it exactly, and TEXT comparison in SQLite is case-sensitive.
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

            // Accounting units, meaning currencies or assets. Код is unique, so two units cannot
            // share a code, including soft-deleted ones. A deleted code stays taken until the row
            // is physically removed.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // Marks the base unit. Nothing in the model enforces that only one row has it
                    // set.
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

                    // The display symbol is required and capped at 8 chars.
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

            // The change journal is keyed by an auto-incrementing long Номер rather than a Guid.
            // Insertion order is therefore recoverable from the key.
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

                    // The table name is stored as free text. Renaming a table via ToTable without
                    // also rewriting these values orphans the journal entries for it.
                    b.Property<string>("Таблица")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("УстройствоИд")
                        .HasColumnType("TEXT");

                    b.HasKey("Номер");

                    b.HasIndex("РевизияUtc");

                    // The (Таблица, ЗаписьИд) index serves the history of one record.
                    b.HasIndex("Таблица", "ЗаписьИд");

                    b.ToTable("ЖурналИзменений", (string)null);
                });

            // A scenario run. Ответы is free text with no structure enforced by the schema. Runs
            // cascade-delete with their scenario.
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

            // The place picture is keyed by a caller-supplied Ид with no generated value, in the
            // same way as avatars.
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

            // The goods picture is keyed by a caller-supplied Ид with no generated value, in the
            // same way as avatars.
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

            // Key/value rows with a string primary key. Writing an existing key again conflicts on
            // the primary key instead of adding a second row.
            modelBuilder.Entity("CybeRio.Core.Сущности.Мета", b =>
                {
                    b.Property<string>("Ключ")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значение")
                        .HasColumnType("TEXT");

                    b.HasKey("Ключ");

                    b.ToTable("Мета", (string)null);
                });

            // Settings as key/value pairs with a string primary key. Each key can appear only
            // once.
            modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
                {
                    b.Property<string>("Ключ")
                        .HasColumnType("TEXT");

                    b.Property<string>("Значение")
                        .HasColumnType("TEXT");

                    b.HasKey("Ключ");

                    b.ToTable("Настройки", (string)null);
                });

            // Financial operation. Its postings (Движения) and split lines (Разбиение)
            // cascade-delete with it. Contact, shop, category, project and participant are
            // Restrict. A referenced contact, shop, category, project or participant cannot be
            // deleted while operations point to it.
            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    // Time is optional. Ordering within a day falls back to ПорядокВДне.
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

                    // Import and receipt fingerprints are capped at 64 chars and indexed but not
                    // unique. Duplicate detection has to query them rather than rely on a
                    // constraint.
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

                    // The (ПовторениеИд, ДатаПовторения) index finds the operation created for a
                    // given recurring item on a given date. It is not unique, so two operations
                    // for the same date are not blocked by the schema.
                    b.HasIndex("ПовторениеИд", "ДатаПовторения");

                    b.ToTable("Операции", (string)null);
                });

            // Import memory maps a text key of up to 300 chars to a category. It cascade-deletes
            // with that category.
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

            // Budget period. Its lines cascade-delete with it. Nothing in the model checks that
            // ДатаС is not after ДатаПо.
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

            // A recurring item. Deleting the account referenced by СтавкаСчётаИд cascade-deletes
            // the recurring item. Deleting its scenario or its shared category only nulls the
            // link.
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

                    // ЗаведеноПо is nullable, so a new recurring item has no cutoff date until one
                    // is set.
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

                    // Skipped dates are kept as one free-text column, so the schema cannot index
                    // or validate them.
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

                    // The amount is a long integer, like the other money columns.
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

            // A project tree through РодительИд. Deleting a parent is Restrict while children
            // exist, so subtrees are removed leaf first.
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

                    // The path is required, up to 600 chars, and indexed but not unique. It must
                    // be kept in step with РодительИд on rename or move, because the schema does
                    // not derive it.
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

            // Reconciliation: a balance (Остаток) for an account on a date. It cascade-deletes
            // with the account. (СчётИд, Дата) is not unique, so several checkpoints per day are
            // allowed.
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

            // Category tree. Both default-unit links and the parent link are Restrict. A unit or a
            // parent category cannot be deleted while a category still points to it.
            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // There are two distinct defaults. This one points to a unit of measure
                    // (ЕдиницаИзмерения), and the next one to an accounting unit (ЕдиницаУчёта).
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

            // Budget line. It cascade-deletes with its period and with its project. A category in
            // use by a line cannot be deleted (Restrict).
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

                    // The (ПериодИд, ПроектИд) and (ПериодИд, СтатьяИд) indexes are not unique. A
                    // period may hold more than one line for the same category or project.
                    b.HasIndex("ПериодИд", "ПроектИд");

                    b.HasIndex("ПериодИд", "СтатьяИд");

                    b.ToTable("СтрокиБюджета", (string)null);
                });

            // Split line of an operation. It cascade-deletes with the operation. Its category is
            // required and Restrict, and unit, place and goods are also Restrict.
            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ЕдиницаИзмеренияИд")
                        .HasColumnType("TEXT");

                    // The quantity here is a nullable long. It is not the decimal that
                    // ДвижениеТовара uses, so the two quantity representations differ.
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

            // Scenario template line. The amount is a formula string of up to 400 chars and is
            // required, so it cannot be null. The source account is required, the target account
            // is optional, and both are Restrict.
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

            // Account tree. The unit is required and Restrict, so an accounting unit cannot be
            // deleted while an account uses it. Deleting a parent account is Restrict while
            // children exist.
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

                    // The credit limit is a nullable long in the same integer minor units as the
                    // amounts.
                    b.Property<long?>("КредитныйЛимит")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Название")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int?>("НачислятьРазВМесяцев")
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

                    // The path is required, up to 600 chars, and not unique. It is maintained
                    // alongside РодительИд in the same way as the category and project paths.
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

                    // The accrual category and the accrual account both use SetNull. Deleting them
                    // clears these links on the account instead of blocking the delete.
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

            // Goods tree. The unit of measure and the parent are both Restrict.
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

                    b.HasKey("Ид");

                    b.HasIndex("ЕдиницаИзмеренияИд");

                    b.HasIndex("Название");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("РодительИд");

                    b.ToTable("Товары", (string)null);
                });

            // Household participants. Nothing in the model enforces that only one row has
            // ПоУмолчанию set.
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

            // Unit price history: at most one price per unit per date, enforced by the unique
            // (ЕдиницаИд, Дата) index. A second quote for the same day must update the existing
            // row, or the insert fails. The unique index also counts soft-deleted rows.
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

                    // The price in the base unit is a long integer, scaled by Номинал.
                    b.Property<long>("ЦенаВБазовой")
                        .HasColumnType("INTEGER");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("ЕдиницаИд", "Дата")
                        .IsUnique();

                    b.ToTable("ЦеныЕдиниц", (string)null);
                });

            // Attachment owners are all Cascade. Removing an operation, project or account also
            // removes its attachment metadata rows.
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

                    // Postings block deletion of their account (Restrict). An account with history
                    // cannot be hard-deleted until its operations are gone.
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

                    // The goods link is required and Restrict. Goods with movements cannot be
                    // deleted, and neither can either place.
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
                    b.HasOne("CybeRio.Core.Сущности.Статья", "ОбщаяСтатья")
                        .WithMany()
                        .HasForeignKey("ОбщаяСтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    // This is Cascade, not SetNull. Deleting the rate account removes the
                    // recurring items that reference it.
                    b.HasOne("CybeRio.Core.Сущности.Счёт", "СтавкаСчёта")
                        .WithMany()
                        .HasForeignKey("СтавкаСчётаИд")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a scenario keeps the recurring items and only clears their
                    // СценарийИд.
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ОбщаяСтатья");

                    b.Navigation("СтавкаСчёта");

                    b.Navigation("Сценарий");
                });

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

                    // Budget lines cascade-delete with their project, while the category link is
                    // Restrict.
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
                    // Deleting a project clears it from scenario lines, whereas budget lines are
                    // deleted instead.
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

                    // Deleting a project clears it from accounts without removing the accounts.
                    b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                        .WithMany()
                        .HasForeignKey("ПроектИд")
                        .OnDelete(DeleteBehavior.SetNull);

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
                    // Prices block deletion of their unit (Restrict). The price history has to be
                    // removed first.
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

            modelBuilder.Entity("CybeRio.Core.Сущности.Товар", b =>
                {
                    b.Navigation("Потомки");
                });
#pragma warning restore 612, 618
        }
    }
}
