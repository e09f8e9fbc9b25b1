using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CybeRio.Data;

#pragma warning disable 219, 612, 618
#nullable disable

namespace CybeRio.Data.Migrations
{
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20260914122943_ОбщаяСтатьяПравила")]
    partial class ОбщаяСтатьяПравила
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This records which EF Core tooling produced the snapshot. Do not edit it by hand.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

            // Every type in this snapshot is named by a string, not by a CLR type, so renaming an
            // entity class does not break it. The next migration compares its model against this
            // text.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
                {
                    // There is no ValueGeneratedOnAdd here, unlike most entities below. The caller
                    // must set Ид before inserting; EF will not generate one.
                    b.Property<Guid>("Ид")
                        .HasColumnType("TEXT");

                    // IsRequired makes the column NOT NULL. An empty byte array is still accepted;
                    // only null is rejected.
                    b.Property<byte[]>("Данные")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("ТипСодержимого")
                        .HasColumnType("TEXT");

                    b.HasKey("Ид");

                    // A null schema means the default one. SQLite has no schemas, so only the
                    // table name matters.
                    b.ToTable("АватарыУчастников", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    // ValueGeneratedOnAdd on a Guid key lets EF create the Guid on the client when
                    // the key is left at Guid.Empty. The value is stored as TEXT, not as a 16-byte
                    // blob.
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // SQLite does not enforce declared lengths. HasMaxLength(260) only shapes the
                    // model, and it is checked only where application code or validation does so.
                    b.Property<string>("ИмяФайла")
                        .IsRequired()
                        .HasMaxLength(260)
                        .HasColumnType("TEXT");

                    // Three optional owner keys (operation, project, account) let an attachment
                    // hang off any one of them. The schema itself does not limit it to exactly
                    // one.
                    b.Property<Guid?>("ОперацияИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ПроектИд")
                        .HasColumnType("TEXT");

                    // Size is a long, so files over 2 GiB still fit. SQLite INTEGER holds 64 bits.
                    b.Property<long>("Размер")
                        .HasColumnType("INTEGER");

                    // A DateTime stored as TEXT sorts correctly only while every value uses the
                    // same format and the same UTC kind. The РевизияUtc indexes below rely on that
                    // ordering.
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

                    // The РевизияUtc index is repeated on almost every synced table. It serves
                    // "changed since" queries ordered by revision time.
                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СчётИд");

                    b.ToTable("Вложения", (string)null);
                });

            // This keeps the attachment bytes in a separate table from the metadata in Вложения,
            // so listing attachments does not load the BLOBs. The key is not generated here.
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

                    // Money amounts are stored as long integers, not decimals. Sums stay exact,
                    // and SQL arithmetic in SQLite works on integers.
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

                    // This composite index (СчётИд, ОперацияИд) covers lookups by account alone as
                    // well, because account is its leading column. The separate index on
                    // ОперацияИд covers lookups by operation.
                    b.HasIndex("СчётИд", "ОперацияИд");

                    b.ToTable("ДвиженияПоСчетам", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеТовара", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Enums are stored as their int value. Renumbering an enum member changes the
                    // meaning of stored rows.
                    b.Property<int>("Вид")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    // SQLite has no decimal type, so EF stores a decimal as TEXT. Comparisons and
                    // SUM inside SQL then act on text or floating point, not on exact decimals.
                    b.Property<decimal>("Количество")
                        .HasColumnType("TEXT");

                    // МестоВИд and МестоИзИд are both optional. A movement can have only a
                    // destination, only a source, or both.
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

                    // A bool is stored as INTEGER 0 or 1.
                    b.Property<bool>("Архивная")
                        .HasColumnType("INTEGER");

                    // The count of digits after the decimal point is kept per unit. For example, a
                    // value of 2 would mean a stored integer 1234 is shown as 12.34.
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

                    // This is the only unique constraint on ЕдиницыУчёта. A second row with the
                    // same Код fails on insert. Soft-deleted rows still hold their code, because
                    // УдаленоUtc is not part of the index.
                    b.HasIndex("Код")
                        .IsUnique();

                    b.HasIndex("РевизияUtc");

                    b.ToTable("ЕдиницыУчёта", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
                {
                    // The log uses an auto-increment long key instead of a Guid. Номер therefore
                    // grows in insert order on this database, which is a local order only.
                    b.Property<long>("Номер")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Действие")
                        .HasColumnType("INTEGER");

                    // ЗаписьИд has no foreign key. A log entry survives deletion of the row it
                    // describes, and Таблица says which table to look in.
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

                    // This index (Таблица, ЗаписьИд) finds the history of a single row.
                    b.HasIndex("Таблица", "ЗаписьИд");

                    b.ToTable("ЖурналИзменений", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗапускСценария", b =>
                {
                    b.Property<Guid>("Ид")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // ГруппаИд is indexed but has no relationship. It is matched only by value,
                    // against Операция.ГруппаИд.
                    b.Property<Guid>("ГруппаИд")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Дата")
                        .HasColumnType("TEXT");

                    // Ответы is free-form text with no length limit. Its format is up to the code
                    // that reads it.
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
                    // This is a string natural key, with no generated Ид and none of the sync
                    // columns. Rows here are plain key/value pairs, and Настройки below has the
                    // same shape.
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

                    // ДатаПовторения stays null for operations not produced by a recurring rule.
                    b.Property<DateOnly?>("ДатаПовторения")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("КонтактИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("МагазинИд")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ОбщаяСтатьяИд")
                        .HasColumnType("TEXT");

                    // Both fingerprints are limited to 64 characters and indexed but not unique. A
                    // repeated fingerprint is stored without error, so any duplicate check has to
                    // query for it first.
                    b.Property<string>("ОтпечатокИмпорта")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("ОтпечатокЧека")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // ПовторениеИд has no relationship in this model. Deleting a rule leaves its
                    // operations and their ПовторениеИд values in place.
                    b.Property<Guid?>("ПовторениеИд")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Подтверждена")
                        .HasColumnType("INTEGER");

                    // ПорядокВДне orders operations within the same Дата. Время is optional, so it
                    // cannot be relied on for this.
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

                    // The index (ПовторениеИд, ДатаПовторения) finds the operation a rule created
                    // for a given date. It is not unique, so the database itself allows two
                    // operations for the same rule and date.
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

                    // A null ГоризонтСвой means the rule has no horizon of its own.
                    b.Property<int?>("ГоризонтСвой")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("ДатаНачала")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("ДатаОкончания")
                        .HasColumnType("TEXT");

                    b.Property<int>("ДеньМесяца")
                        .HasColumnType("INTEGER");

                    // ДниНедели is a single int rather than a list. It is stored as whatever value
                    // the entity sets.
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

                    // НеДеньгами is a long like the other amounts.
                    b.Property<long>("НеДеньгами")
                        .HasColumnType("INTEGER");

                    // This column is the one added by the ОбщаяСтатьяПравила migration. The
                    // snapshot must agree with that migration's Up, or the next migration will
                    // show a spurious difference.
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

                    // ПропущенныеДаты is an unstructured string. Nothing in the schema checks its
                    // format.
                    b.Property<string>("ПропущенныеДаты")
                        .HasColumnType("TEXT");

                    b.Property<int>("Расписание")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("РевизияUtc")
                        .HasColumnType("TEXT");

                    // A null СколькоРаз means no limit on the count.
                    b.Property<int?>("СколькоРаз")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("СозданоUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("Состав")
                        .HasColumnType("TEXT");

                    // СтатьяИд, СчётИд, СчётКудаИд, КонтактИд, МагазинИд, ПроектИд and УчастникИд
                    // on this entity have no relationships here. Deleting those rows leaves
                    // dangling ids on rules.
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

                    // Only ОбщаяСтатьяИд and СценарийИд among the rule's references are indexed,
                    // because only they have foreign keys.
                    b.HasIndex("ОбщаяСтатьяИд");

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

                    // Путь is required and indexed but not unique. Two projects can share a path.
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

                    // Prefix searches such as LIKE 'x%' can use this index only under SQLite's
                    // LIKE optimisation rules. An equality lookup always can.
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

                    // The index (СчётИд, Дата) serves "reconciliations of an account up to a date"
                    // queries. It also covers the foreign key on СчётИд.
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

                    // There are two different optional default units: one from ЕдиницыИзмерения
                    // and one from ЕдиницыУчёта. Each has its own foreign key further below.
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

                    // A null СуммаПоУмолчанию means the category has no default amount. Zero is a
                    // real default of zero.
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

                    // ПроцентСотых is an int in hundredths of a percent. For example, 1250 stands
                    // for 12.50%.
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

                    // ЭтоОстаток marks a budget line, separately from whether it has a category or
                    // a project.
                    b.Property<bool>("ЭтоОстаток")
                        .HasColumnType("INTEGER");

                    b.HasKey("Ид");

                    b.HasIndex("ПроектИд");

                    b.HasIndex("РевизияUtc");

                    b.HasIndex("СтатьяИд");

                    // Each composite index begins with ПериодИд, so it serves lookups within one
                    // period. Neither is unique, so duplicate lines for the same category or
                    // project are allowed.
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

                    // Количество here is a nullable long, while ДвижениеТовара.Количество is a
                    // decimal. The two quantities are stored in different forms.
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

                    // СкидкаСотых is in hundredths, in the same form as ПроцентСотых above.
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

                    // СуммаФормула is required, with a 400-character limit that SQLite does not
                    // enforce. A scenario line always has some formula text, even if it is empty.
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

                    // ЦенаВБазовой is an integer price in the base unit for Номинал units. For
                    // example, Номинал 100 with ЦенаВБазовой 9050 is the price of 100 units.
                    b.Property<long>("ЦенаВБазовой")
                        .HasColumnType("INTEGER");

                    b.HasKey("Ид");

                    b.HasIndex("РевизияUtc");

                    // There is at most one price per unit per date. A second insert for the same
                    // pair fails, and soft-deleted rows still count against this limit.
                    b.HasIndex("ЕдиницаИд", "Дата")
                        .IsUnique();

                    b.ToTable("ЦеныЕдиниц", (string)null);
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
                {
                    // Deleting an operation, project or account deletes its attachment rows
                    // through the database cascade. The bytes in ВложенияДанные have no foreign
                    // key and are not removed with them.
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
                    // Questions belong to their scenario. Deleting the scenario removes them.
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany("Вопросы")
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Сценарий");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
                {
                    // Movements are owned by their operation and are removed with it.
                    b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                        .WithMany("Движения")
                        .HasForeignKey("ОперацияИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Restrict blocks deleting an account that still has movements. In SQLite this
                    // is enforced only while foreign_keys is on for the connection.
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
                    // Both place references point at МестоТовара with different navigations.
                    // Restrict on each means a place used as either source or destination cannot
                    // be deleted.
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
                    // Deleting a scenario also deletes its run history.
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

                    // On operations the shared category is Restrict, but on rules it is SetNull. A
                    // category still used by an operation cannot be deleted even after its rules
                    // have let go of it.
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
                    // Import memory entries cascade with their category. Deleting a category
                    // forgets its learned keys.
                    b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                        .WithMany()
                        .HasForeignKey("СтатьяИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Статья");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
                {
                    // This matches the migration's ReferentialAction.SetNull. If either side
                    // changes, the next migration will detect a difference.
                    b.HasOne("CybeRio.Core.Сущности.Статья", "ОбщаяСтатья")
                        .WithMany()
                        .HasForeignKey("ОбщаяСтатьяИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Deleting a scenario unlinks its rules rather than deleting them.
                    b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                        .WithMany()
                        .HasForeignKey("СценарийИд")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("ОбщаяСтатья");

                    b.Navigation("Сценарий");
                });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
                {
                    // A self-reference with Restrict means a parent project cannot be deleted
                    // while it has children. Children must be moved or deleted first; there is no
                    // cascade down the tree.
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

                    // Categories follow the same parent rule as projects: delete the leaves first.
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

                    // Here a project delete cascades to budget lines. On operations it is
                    // Restrict, and on scenario lines and accounts it is SetNull. The same project
                    // delete behaves differently per table.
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

                    // Split lines are owned by the operation through Разбиение and go with it.
                    b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                        .WithMany("Разбиение")
                        .HasForeignKey("ОперацияИд")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // A split line's category is required and Restrict. A category used in any
                    // split cannot be deleted.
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
                    // Deleting a project clears ПроектИд on scenario lines, and the lines stay.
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

                    // A scenario line may use the same account for source and target. Two foreign
                    // keys point at Счета, with no check that they differ.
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
                    // Every account needs a unit, and a unit in use by an account cannot be
                    // deleted.
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                        .WithMany()
                        .HasForeignKey("ЕдиницаИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Deleting a project clears ПроектИд on its accounts.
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
                    // This is the same foreign key as the ЕдиницаИд index above. Restrict stops a
                    // unit with price history from being deleted.
                    b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                        .WithMany("Цены")
                        .HasForeignKey("ЕдиницаИд")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("Единица");
                });

            // These trailing blocks only declare collection navigations that were configured from
            // the other side. They add no columns or keys.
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
