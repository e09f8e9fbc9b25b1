#nullable disable
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CybeRio.Data;

namespace CybeRio.Data.Migrations
{
    // Чеки: у «Операции» появляется отпечаток чека («ОтпечатокЧека») с индексом.
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260824111236_Чеки")]
    public class Чеки : Migration
    {
        /// <summary>
        /// Applies the receipt-fingerprint step. The new column is nullable, so existing
        /// transactions need no backfill and keep NULL until something writes a fingerprint.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is added as nullable with no default value. SQLite can then append it to
            // the existing table in place, and every existing row reads as NULL. The 64-character
            // limit is part of the EF model only, because SQLite does not enforce a declared
            // length on a TEXT column. Anything longer is rejected only if validation happens
            // above the database.
            migrationBuilder.AddColumn<string>(
                name: "ОтпечатокЧека",
                table: "Операции",
                type: "TEXT",
                maxLength: 64,
                nullable: true);

            // The index is not unique. Several transactions may carry the same fingerprint, and
            // any number may hold NULL. Looking up transactions by fingerprint uses this index
            // instead of scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_Операции_ОтпечатокЧека",
                table: "Операции",
                column: "ОтпечатокЧека");
        }

        /// <summary>
        /// Reverses Up in the opposite order. Every fingerprint stored since Up ran is lost when
        /// the column is dropped.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped before the column. SQLite refuses to drop a column that an
            // index still refers to, so reversing these two steps makes the rollback fail.
            migrationBuilder.DropIndex(
                name: "IX_Операции_ОтпечатокЧека",
                table: "Операции");

            // SQLite may rebuild the transactions table to remove the column. This rewrites every
            // row, so it takes time in proportion to the size of the table.
            migrationBuilder.DropColumn(
                name: "ОтпечатокЧека",
                table: "Операции");
        }

        /// <summary>
        /// Describes the full model as it stands after this step. EF Core compares against it when
        /// the next step is generated, so it must match the entity configuration exactly. Nothing
        /// in this method runs against the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the EF Core version that produced this model description.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

            // Avatar bytes for a participant. The key is not generated on add, so the caller must
            // assign Ид before insert. A second row with the same Ид breaks the primary key.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
            {
                b.Property<Guid>("Ид").HasColumnType("TEXT");
                // Required BLOB. A row cannot be saved with null data, although a zero-length
                // array is still allowed.
                b.Property<byte[]>("Данные").IsRequired().HasColumnType("BLOB");
                b.Property<string>("ТипСодержимого").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.ToTable("АватарыУчастников");
            });

            // An attachment's metadata. It has three nullable owner keys (transaction, project,
            // account), and each one is indexed for lookup by owner. The file bytes are not stored
            // in this table.
            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                // The 260-character limit on the file name lives in the model only, since SQLite
                // does not enforce it.
                b.Property<string>("ИмяФайла").IsRequired().HasMaxLength(260).HasColumnType("TEXT");
                b.Property<Guid?>("ОперацияИд").HasColumnType("TEXT");
                b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
                // Size is a 64-bit integer, so files over 2 GB fit without overflow.
                b.Property<long>("Размер").HasColumnType("INTEGER");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid?>("СчётИд").HasColumnType("TEXT");
                b.Property<string>("ТипСодержимого").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("ОперацияИд");
                b.HasIndex("ПроектИд");
                // Every synced entity carries РевизияUtc, СозданоUtc, the nullable УдаленоUtc and
                // УстройствоИд, and every one indexes РевизияUtc. That index serves queries that
                // select rows by revision time. A row with УдаленоUtc set still exists in the
                // table and still takes part in every index and constraint.
                b.HasIndex("РевизияUtc");
                b.HasIndex("СчётИд");
                b.ToTable("Вложения");
            });

            // Attachment contents live in their own table, with a key that is not generated. The
            // caller supplies Ид, and no foreign key to Вложение is declared here.
            modelBuilder.Entity("CybeRio.Core.Сущности.ВложениеДанные", b =>
            {
                b.Property<Guid>("Ид").HasColumnType("TEXT");
                b.Property<byte[]>("Данные").IsRequired().HasColumnType("BLOB");
                b.HasKey("Ид");
                b.ToTable("ВложенияДанные");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                // The question key is required and limited to 60 characters in the model.
                b.Property<string>("Ключ").IsRequired().HasMaxLength(60).HasColumnType("TEXT");
                b.Property<string>("Подпись").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                // Порядок is a plain integer. Nothing here makes it unique, so two rows can share
                // a position.
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid>("СценарийИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<string>("Умолчание").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СценарийИд");
                b.ToTable("ВопросыСценариев");
            });

            // One account movement belonging to a transaction. Сумма is a 64-bit integer, so no
            // floating-point rounding enters stored amounts.
            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<Guid>("ЕдиницаИд").HasColumnType("TEXT");
                b.Property<Guid>("ОперацияИд").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<long>("Сумма").HasColumnType("INTEGER");
                b.Property<Guid>("СчётИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                // The composite (СчётИд, ОперацияИд) index serves lookups by account. It cannot
                // serve a lookup by ОперацияИд alone, which is why ОперацияИд also has its own
                // index.
                b.HasIndex("ОперацияИд");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СчётИд", "ОперацияИд");
                b.ToTable("ДвиженияПоСчетам");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаИзмерения", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                // Booleans are stored as SQLite INTEGER values 0 or 1.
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
                b.ToTable("ЕдиницыИзмерения");
            });

            // A unit of account. Its Код is the only business column here with a unique index.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивная").HasColumnType("INTEGER");
                b.Property<bool>("Базовая").HasColumnType("INTEGER");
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
                // The unique index on Код means inserting a second unit with an existing code
                // fails on save. Soft-deleted units still hold their code, because the index does
                // not filter on УдаленоUtc.
                b.HasIndex("Код").IsUnique();
                b.HasIndex("РевизияUtc");
                b.ToTable("ЕдиницыУчёта");
            });

            // Change-journal entries. They use an integer key that SQLite assigns on insert, so
            // Номер grows with insertion order, unlike the Guid keys elsewhere.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
            {
                b.Property<long>("Номер").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<int>("Действие").HasColumnType("INTEGER");
                b.Property<Guid>("ЗаписьИд").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                // Таблица is required text with no length limit in the model.
                b.Property<string>("Таблица").IsRequired().HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Номер");
                b.HasIndex("РевизияUtc");
                // The (Таблица, ЗаписьИд) index finds every journal entry for one row of one
                // table.
                b.HasIndex("Таблица", "ЗаписьИд");
                b.ToTable("ЖурналИзменений");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<Guid>("ГруппаИд").HasColumnType("TEXT");
                // DateOnly values are stored as TEXT. Ordering and range queries rely on the text
                // form sorting the same way as the dates it holds.
                b.Property<DateOnly>("Дата").HasColumnType("TEXT");
                // Answers are free TEXT with no length limit. Their format is not fixed at this
                // level.
                b.Property<string>("Ответы").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid>("СценарийИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                // ГруппаИд is indexed, so all runs of one group can be fetched together.
                b.HasIndex("ГруппаИд");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СценарийИд");
                b.ToTable("ЗапускиСценариев");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Контакт", b =>
            {
                // Guid keys are stored as TEXT. ValueGeneratedOnAdd lets EF create the Guid on the
                // client when none is set.
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивный").HasColumnType("INTEGER");
                b.Property<int>("Вид").HasColumnType("INTEGER");
                b.Property<string>("Значок").HasColumnType("TEXT");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                // Indexing Название supports name search and sorting. The index is not unique, so
                // duplicate names are allowed.
                b.HasIndex("Название");
                b.HasIndex("РевизияUtc");
                b.ToTable("Контакты");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Магазин", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивный").HasColumnType("INTEGER");
                b.Property<string>("Значок").HasColumnType("TEXT");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("Название");
                b.HasIndex("РевизияUtc");
                b.ToTable("Магазины");
            });

            // Key-value table with a string primary key, which is not generated, so the caller
            // must supply Ключ. A null Значение is allowed.
            modelBuilder.Entity("CybeRio.Core.Сущности.Мета", b =>
            {
                b.Property<string>("Ключ").HasColumnType("TEXT");
                b.Property<string>("Значение").HasColumnType("TEXT");
                b.HasKey("Ключ");
                b.ToTable("Мета");
            });

            // Settings share the key-value shape of Мета but sit in a separate table.
            modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
            {
                b.Property<string>("Ключ").HasColumnType("TEXT");
                b.Property<string>("Значение").HasColumnType("TEXT");
                b.HasKey("Ключ");
                b.ToTable("Настройки");
            });

            // Transaction. It holds two independent, nullable 64-character fingerprints, one for
            // import and one for receipts, and each has its own non-unique index.
            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<int>("Вид").HasColumnType("INTEGER");
                b.Property<Guid?>("ГруппаИд").HasColumnType("TEXT");
                b.Property<DateOnly>("Дата").HasColumnType("TEXT");
                b.Property<DateOnly?>("ДатаПовторения").HasColumnType("TEXT");
                b.Property<Guid?>("КонтактИд").HasColumnType("TEXT");
                b.Property<Guid?>("МагазинИд").HasColumnType("TEXT");
                b.Property<string>("ОтпечатокИмпорта").HasMaxLength(64).HasColumnType("TEXT");
                // The receipt fingerprint added by Up in this step.
                b.Property<string>("ОтпечатокЧека").HasMaxLength(64).HasColumnType("TEXT");
                b.Property<Guid?>("ПовторениеИд").HasColumnType("TEXT");
                b.Property<bool>("Подтверждена").HasColumnType("INTEGER");
                // ПорядокВДне orders transactions within the same Дата. Nothing here forces it to
                // be unique.
                b.Property<int>("ПорядокВДне").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.Property<Guid?>("УчастникИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("ГруппаИд");
                b.HasIndex("Дата");
                b.HasIndex("КонтактИд");
                b.HasIndex("МагазинИд");
                b.HasIndex("ОтпечатокИмпорта");
                b.HasIndex("ОтпечатокЧека");
                b.HasIndex("ПроектИд");
                b.HasIndex("РевизияUtc");
                b.HasIndex("УчастникИд");
                // The composite (ПовторениеИд, ДатаПовторения) index finds the transaction created
                // for a given recurrence on a given date. It is not unique, so the database does
                // not stop two transactions from sharing that pair.
                b.HasIndex("ПовторениеИд", "ДатаПовторения");
                b.ToTable("Операции");
            });

            // Import memory linked to an item (Статья). Ключ is required and limited to 300
            // characters in the model, with a non-unique index, so the same key can appear more
            // than once.
            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<string>("Ключ").IsRequired().HasMaxLength(300).HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid>("СтатьяИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("Ключ");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СтатьяИд");
                b.ToTable("ПамятьИмпорта");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПериодБюджета", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                // ДатаС and ДатаПо are two separate dates. Nothing at this level checks that ДатаС
                // is not after ДатаПо.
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
                b.ToTable("ПериодыБюджета");
            });

            // A recurrence rule. All its schedule fields are plain integers or dates with no
            // constraints in the model. Only СценарийИд, among its many references, has a foreign
            // key declared here.
            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Активно").HasColumnType("INTEGER");
                b.Property<int>("Вид").HasColumnType("INTEGER");
                b.Property<DateOnly>("ДатаНачала").HasColumnType("TEXT");
                b.Property<DateOnly?>("ДатаОкончания").HasColumnType("TEXT");
                b.Property<int>("ДеньМесяца").HasColumnType("INTEGER");
                b.Property<int>("ДниНедели").HasColumnType("INTEGER");
                b.Property<DateOnly?>("ЗаведеноПо").HasColumnType("TEXT");
                b.Property<int>("Каждые").HasColumnType("INTEGER");
                b.Property<Guid?>("КонтактИд").HasColumnType("TEXT");
                b.Property<Guid?>("МагазинИд").HasColumnType("TEXT");
                b.Property<int>("Месяц").HasColumnType("INTEGER");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<string>("ОтветыСценария").HasColumnType("TEXT");
                b.Property<DateOnly?>("ПаузаДо").HasColumnType("TEXT");
                b.Property<int>("Перенос").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
                // ПропущенныеДаты is unbounded TEXT. Its format is defined outside this model.
                b.Property<string>("ПропущенныеДаты").HasColumnType("TEXT");
                b.Property<int>("Расписание").HasColumnType("INTEGER");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                // A null СколькоРаз is a different state from zero, because the column is
                // nullable.
                b.Property<int?>("СколькоРаз").HasColumnType("INTEGER");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid?>("СтатьяИд").HasColumnType("TEXT");
                // Stored as a 64-bit integer, like the other amounts in this model.
                b.Property<long>("Сумма").HasColumnType("INTEGER");
                b.Property<bool>("СуммаУточняется").HasColumnType("INTEGER");
                b.Property<Guid?>("СценарийИд").HasColumnType("TEXT");
                b.Property<Guid?>("СчётИд").HasColumnType("TEXT");
                b.Property<Guid?>("СчётКудаИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СценарийИд");
                b.ToTable("Повторения");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<bool>("Открыт").HasColumnType("INTEGER");
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                // Путь is required and indexed, with a 600-character limit in the model. Because
                // it is not unique, two projects can share a path.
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
                b.ToTable("Проекты");
            });

            // Balance checkpoint for an account. Остаток is a 64-bit integer.
            modelBuilder.Entity("CybeRio.Core.Сущности.Сверка", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<DateOnly>("Дата").HasColumnType("TEXT");
                b.Property<long>("Остаток").HasColumnType("INTEGER");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid>("СчётИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("РевизияUtc");
                // The (СчётИд, Дата) index is not unique, so an account may hold several
                // checkpoints on the same date.
                b.HasIndex("СчётИд", "Дата");
                b.ToTable("Сверки");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивная").HasColumnType("INTEGER");
                // An item has two default-unit references, one for measurement and one for account
                // units. Both are optional and point at different tables.
                b.Property<Guid?>("ЕдиницаИзмеренияПоУмолчаниюИд").HasColumnType("TEXT");
                b.Property<Guid?>("ЕдиницаПоУмолчаниюИд").HasColumnType("TEXT");
                b.Property<string>("Значок").HasColumnType("TEXT");
                b.Property<bool>("Избранное").HasColumnType("INTEGER");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<int>("ПорядокИзбранного").HasColumnType("INTEGER");
                b.Property<string>("Путь").IsRequired().HasMaxLength(600).HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<Guid?>("РодительИд").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                // A nullable default amount, so null means there is no default, which is different
                // from zero.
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
                b.ToTable("Статьи");
            });

            // A budget line. It is keyed by period, with either an item or a project, both
            // optional.
            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаБюджета", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<Guid>("ПериодИд").HasColumnType("TEXT");
                b.Property<long>("ПланСумма").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
                // A nullable integer. When it is null, the line has no value stored in this
                // column.
                b.Property<int?>("ПроцентСотых").HasColumnType("INTEGER");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid?>("СтатьяИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.Property<bool>("ЭтоОстаток").HasColumnType("INTEGER");
                b.HasKey("Ид");
                b.HasIndex("ПроектИд");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СтатьяИд");
                // Two composite indexes starting with ПериодИд serve lookups of one period's lines
                // by project or by item. Neither is unique, so duplicate lines are possible.
                b.HasIndex("ПериодИд", "ПроектИд");
                b.HasIndex("ПериодИд", "СтатьяИд");
                b.ToTable("СтрокиБюджета");
            });

            // A split line of a transaction. Сумма and Количество are integers, and Количество and
            // СкидкаСотых can be null.
            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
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
                b.ToTable("СтрокиРазбиения");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаСценария", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<int>("Вид").HasColumnType("INTEGER");
                b.Property<Guid?>("КонтактИд").HasColumnType("TEXT");
                b.Property<Guid?>("МагазинИд").HasColumnType("TEXT");
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<Guid?>("СтатьяИд").HasColumnType("TEXT");
                // The amount formula is required text with a 400-character limit in the model. It
                // is stored as written and not evaluated here.
                b.Property<string>("СуммаФормула").IsRequired().HasMaxLength(400).HasColumnType("TEXT");
                b.Property<Guid>("СценарийИд").HasColumnType("TEXT");
                b.Property<Guid>("СчётИд").HasColumnType("TEXT");
                b.Property<Guid?>("СчётКудаИд").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.Property<Guid?>("УчастникИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("ПроектИд");
                b.HasIndex("РевизияUtc");
                b.HasIndex("СтатьяИд");
                b.HasIndex("СценарийИд");
                b.HasIndex("СчётИд");
                b.HasIndex("СчётКудаИд");
                b.ToTable("СтрокиСценариев");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Сценарий", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивный").HasColumnType("INTEGER");
                b.Property<bool>("Избранное").HasColumnType("INTEGER");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<int>("ПорядокИзбранного").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("РевизияUtc");
                b.ToTable("Сценарии");
            });

            // An account. Путь and РодительИд describe a tree of accounts, and ЭтоГруппа marks a
            // group node.
            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивный").HasColumnType("INTEGER");
                b.Property<int>("Вид").HasColumnType("INTEGER");
                b.Property<Guid>("ЕдиницаИд").HasColumnType("TEXT");
                b.Property<string>("Значок").HasColumnType("TEXT");
                b.Property<bool>("Избранное").HasColumnType("INTEGER");
                b.Property<string>("Название").IsRequired().HasMaxLength(200).HasColumnType("TEXT");
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<int>("ПорядокИзбранного").HasColumnType("INTEGER");
                b.Property<string>("Примечание").HasColumnType("TEXT");
                b.Property<Guid?>("ПроектИд").HasColumnType("TEXT");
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
                b.HasIndex("ПроектИд");
                b.HasIndex("Путь");
                b.HasIndex("РевизияUtc");
                b.HasIndex("РодительИд");
                b.ToTable("Счета");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Участник", b =>
            {
                b.Property<Guid>("Ид").ValueGeneratedOnAdd().HasColumnType("TEXT");
                b.Property<bool>("Архивный").HasColumnType("INTEGER");
                b.Property<string>("Значок").HasColumnType("TEXT");
                b.Property<string>("Название").IsRequired().HasMaxLength(120).HasColumnType("TEXT");
                b.Property<int>("Порядок").HasColumnType("INTEGER");
                b.Property<DateTime>("РевизияUtc").HasColumnType("TEXT");
                b.Property<DateTime>("СозданоUtc").HasColumnType("TEXT");
                b.Property<DateTime?>("УдаленоUtc").HasColumnType("TEXT");
                b.Property<Guid>("УстройствоИд").HasColumnType("TEXT");
                b.Property<string>("Цвет").HasColumnType("TEXT");
                b.HasKey("Ид");
                b.HasIndex("РевизияUtc");
                b.ToTable("Участники");
            });

            // Unit price per date. ЦенаВБазовой is a 64-bit integer, and Номинал is a separate
            // integer.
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
                // At most one price per unit per date. A second insert for the same (ЕдиницаИд,
                // Дата) fails on save, even when the first row is soft-deleted.
                b.HasIndex("ЕдиницаИд", "Дата").IsUnique();
                b.ToTable("ЦеныЕдиниц");
            });

            // Relationships start here. Deleting a transaction, project or account also deletes
            // its attachments. An attachment with all three keys null is deleted by none of them.
            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция").WithMany().HasForeignKey("ОперацияИд").OnDelete(DeleteBehavior.Cascade);
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект").WithMany().HasForeignKey("ПроектИд").OnDelete(DeleteBehavior.Cascade);
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт").WithMany().HasForeignKey("СчётИд").OnDelete(DeleteBehavior.Cascade);
                b.Navigation("Операция");
                b.Navigation("Проект");
                b.Navigation("Счёт");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ВопросСценария", b =>
            {
                // Deleting a scenario deletes its questions.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий").WithMany("Вопросы").HasForeignKey("СценарийИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                b.Navigation("Сценарий");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                // Deleting a transaction deletes its movements.
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция").WithMany("Движения").HasForeignKey("ОперацияИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                // Restrict means an account that has any movement cannot be hard-deleted until
                // those movements are gone.
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт").WithMany().HasForeignKey("СчётИд").OnDelete(DeleteBehavior.Restrict).IsRequired();
                b.Navigation("Операция");
                b.Navigation("Счёт");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
            {
                // Runs are deleted along with their scenario.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий").WithMany().HasForeignKey("СценарийИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                b.Navigation("Сценарий");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Операция", b =>
            {
                // All four optional references on a transaction use Restrict, so a contact, shop,
                // project or participant that is still referenced cannot be deleted. Only the link
                // with a null key allows deletion.
                b.HasOne("CybeRio.Core.Сущности.Контакт", "Контакт").WithMany().HasForeignKey("КонтактИд").OnDelete(DeleteBehavior.Restrict);
                b.HasOne("CybeRio.Core.Сущности.Магазин", "Магазин").WithMany().HasForeignKey("МагазинИд").OnDelete(DeleteBehavior.Restrict);
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект").WithMany().HasForeignKey("ПроектИд").OnDelete(DeleteBehavior.Restrict);
                b.HasOne("CybeRio.Core.Сущности.Участник", "Участник").WithMany().HasForeignKey("УчастникИд").OnDelete(DeleteBehavior.Restrict);
                b.Navigation("Контакт");
                b.Navigation("Магазин");
                b.Navigation("Проект");
                b.Navigation("Участник");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
            {
                // Deleting an item also deletes its import-memory rows.
                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья").WithMany().HasForeignKey("СтатьяИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
            {
                // SetNull works only because СценарийИд is nullable here. When the scenario is
                // deleted, the recurrence stays and loses its link.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий").WithMany().HasForeignKey("СценарийИд").OnDelete(DeleteBehavior.SetNull);
                b.Navigation("Сценарий");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                // Restrict on the parent link means a project with children cannot be deleted.
                // Children must be moved or removed first. The same rule applies to the item and
                // account trees.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Родитель").WithMany("Потомки").HasForeignKey("РодительИд").OnDelete(DeleteBehavior.Restrict);
                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Сверка", b =>
            {
                // Deleting an account deletes its balance checkpoints. Its movements still block
                // the deletion, through the Restrict rule on movements.
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт").WithMany().HasForeignKey("СчётИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                b.Navigation("Счёт");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмеренияПоУмолчанию").WithMany().HasForeignKey("ЕдиницаИзмеренияПоУмолчаниюИд").OnDelete(DeleteBehavior.Restrict);
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "ЕдиницаПоУмолчанию").WithMany().HasForeignKey("ЕдиницаПоУмолчаниюИд").OnDelete(DeleteBehavior.Restrict);
                b.HasOne("CybeRio.Core.Сущности.Статья", "Родитель").WithMany("Потомки").HasForeignKey("РодительИд").OnDelete(DeleteBehavior.Restrict);
                b.Navigation("ЕдиницаИзмеренияПоУмолчанию");
                b.Navigation("ЕдиницаПоУмолчанию");
                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаБюджета", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ПериодБюджета", "Период").WithMany("Строки").HasForeignKey("ПериодИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                // Deleting a project deletes the budget lines tied to it. An item that is still
                // used by a budget line cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект").WithMany().HasForeignKey("ПроектИд").OnDelete(DeleteBehavior.Cascade);
                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья").WithMany().HasForeignKey("СтатьяИд").OnDelete(DeleteBehavior.Restrict);
                b.Navigation("Период");
                b.Navigation("Проект");
                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаРазбиения", b =>
            {
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения").WithMany().HasForeignKey("ЕдиницаИзмеренияИд").OnDelete(DeleteBehavior.Restrict);
                // Split lines go with their transaction. The required item on each line uses
                // Restrict, so an item that is still in use cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция").WithMany("Разбиение").HasForeignKey("ОперацияИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья").WithMany().HasForeignKey("СтатьяИд").OnDelete(DeleteBehavior.Restrict).IsRequired();
                b.Navigation("ЕдиницаИзмерения");
                b.Navigation("Операция");
                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.СтрокаСценария", b =>
            {
                // Deleting a project clears it from scenario lines instead of removing them.
                // Accounts and items that scenario lines refer to cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект").WithMany().HasForeignKey("ПроектИд").OnDelete(DeleteBehavior.SetNull);
                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья").WithMany().HasForeignKey("СтатьяИд").OnDelete(DeleteBehavior.Restrict);
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий").WithMany("Строки").HasForeignKey("СценарийИд").OnDelete(DeleteBehavior.Cascade).IsRequired();
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт").WithMany().HasForeignKey("СчётИд").OnDelete(DeleteBehavior.Restrict).IsRequired();
                b.HasOne("CybeRio.Core.Сущности.Счёт", "СчётКуда").WithMany().HasForeignKey("СчётКудаИд").OnDelete(DeleteBehavior.Restrict);
                b.Navigation("Проект");
                b.Navigation("Статья");
                b.Navigation("Сценарий");
                b.Navigation("Счёт");
                b.Navigation("СчётКуда");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Счёт", b =>
            {
                // An account's unit is required and restricted. Deleting a project clears the
                // account's project link through SetNull.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица").WithMany().HasForeignKey("ЕдиницаИд").OnDelete(DeleteBehavior.Restrict).IsRequired();
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект").WithMany().HasForeignKey("ПроектИд").OnDelete(DeleteBehavior.SetNull);
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Родитель").WithMany("Потомки").HasForeignKey("РодительИд").OnDelete(DeleteBehavior.Restrict);
                b.Navigation("Единица");
                b.Navigation("Проект");
                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
            {
                // A unit with recorded prices cannot be deleted while those prices exist.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица").WithMany("Цены").HasForeignKey("ЕдиницаИд").OnDelete(DeleteBehavior.Restrict).IsRequired();
                b.Navigation("Единица");
            });

            // These final blocks declare the collection side of relationships already configured
            // above. They add no keys or constraints.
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
        }
    }
}
