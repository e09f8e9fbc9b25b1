using System;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
#pragma warning disable CS8981

namespace CybeRio.Data.Migrations
{
    /// <summary>
    /// DbContext binds this migration to КонтекстБазы. The Migration attribute's ID is recorded in
    /// the history table once applied, and pending migrations run in ID order. Changing the ID
    /// makes a database that already has this step treat it as not yet applied.
    /// </summary>
    [DbContext(typeof(КонтекстБазы))]
    [Migration("20261019120000_ЧислоСверки")]
    public class ЧислоСверки : Migration
    {
        /// <summary>
        /// Up changes only Операции. Existing rows keep all their data and read NULL in the new
        /// column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable with no default, so existing rows simply read NULL and SQLite
            // adds the column without rewriting the table. A NOT NULL column here would also need
            // a non-null default, because SQLite's ADD COLUMN rejects NOT NULL without one.
            migrationBuilder.AddColumn<long>(
                name: "СтоимостьПосле",
                table: "Операции",
                type: "INTEGER",
                nullable: true);

            // This is a partial index: only rows whose СтоимостьПосле is not NULL go into it, so
            // rows without a value add nothing to its size. SQLite picks a partial index only when
            // the query's WHERE clause implies the index condition. A term such as СтоимостьПосле
            // IS NOT NULL or СтоимостьПосле > 0 qualifies; a query with no condition on this
            // column does not use it. It has to follow AddColumn, since it names the new column.
            migrationBuilder.CreateIndex(
                name: "IX_Операции_СтоимостьПосле",
                table: "Операции",
                column: "СтоимостьПосле",
                filter: "\"СтоимостьПосле\" IS NOT NULL");
        }

        /// <summary>
        /// Down reverses Up step for step, leaving Операции without the column or its index.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Steps run in the reverse order of Up. The index depends on the column dropped next,
            // so it must go first.
            migrationBuilder.DropIndex(
                name: "IX_Операции_СтоимостьПосле",
                table: "Операции");

            // This runs only after the index is gone, because SQLite will not drop a column that
            // an index still names. Every value stored in СтоимостьПосле is lost here. Running Up
            // again brings the column back with NULL in every row.
            migrationBuilder.DropColumn(
                name: "СтоимостьПосле",
                table: "Операции");
        }

        /// <summary>
        /// This records the whole model as it stands after Up. EF Core's tooling reads it as data;
        /// it is never executed against the database. Every entry must agree with what Up and the
        /// earlier steps actually built, or later schema comparisons start from a wrong picture.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This records the EF Core version that produced the model; it does not change the
            // schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.11");

            // This is one of the binary payload tables (АватарыУчастников, ВложенияДанные,
            // КартинкиМашин, КартинкиМест, КартинкиПроектов, КартинкиТоваров). Ид has no value
            // generation, so the caller must set the key; EF Core will not make one. No
            // relationship to any other entity is declared, so deleting rows elsewhere never
            // removes rows here.
            modelBuilder.Entity("CybeRio.Core.Сущности.АватарУчастника", b =>
            {
                b.Property<Guid>("Ид")
                    .HasColumnType("TEXT");

                // Required: a row with null Данные is rejected on save.
                b.Property<byte[]>("Данные")
                    .IsRequired()
                    .HasColumnType("BLOB");

                b.Property<string>("ТипСодержимого")
                    .HasColumnType("TEXT");

                b.HasKey("Ид");

                // The null schema keeps the table in SQLite's single namespace, since SQLite has
                // no separate schemas of this kind.
                b.ToTable("АватарыУчастников", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                // Generated on add: when Ид is left at its default, EF Core creates a new Guid on
                // the client before the INSERT. The same holds for every entity below whose key
                // carries ValueGeneratedOnAdd.
                b.Property<Guid>("Ид")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("TEXT");

                // SQLite does not enforce HasMaxLength; the column is plain TEXT and a longer
                // value is stored as is. The 260 limit lives only in the model. The same holds for
                // every HasMaxLength below.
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

                // DateTime is stored as TEXT. Text order matches time order only while every value
                // uses one format. The РевизияUtc indexes depend on that for range scans.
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

                // Each foreign key column has its own index, which lets SQLite find the rows a
                // cascade or Restrict check touches without scanning the whole table.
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

                // ЕдиницаИд has no relationship here, so the database does not check it against
                // ЕдиницыУчёта.
                b.Property<Guid>("ЕдиницаИд")
                    .HasColumnType("TEXT");

                b.Property<Guid>("ОперацияИд")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("РевизияUtc")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("СозданоUtc")
                    .HasColumnType("TEXT");

                // Amounts are whole numbers in a 64-bit INTEGER, so sums in SQL stay exact, within
                // the range of long.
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

                // This composite index is led by СчётИд, so it also serves lookups by СчётИд
                // alone. Lookups by ОперацияИд alone use the single-column index above.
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

                // DateOnly is stored as TEXT. The index on Дата gives date order only while all
                // values share one text format.
                b.Property<DateOnly>("Дата")
                    .HasColumnType("TEXT");

                // decimal is stored as TEXT because SQLite has no decimal type. Raw SQL that
                // compares or orders this column sees text, not numbers; for example '10' sorts
                // before '9'.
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

                // Unique: SQLite rejects a second row with the same Код, even when the first row
                // has УдаленоУtc set, because the index has no filter. Under SQLite's default
                // binary collation 'AB' and 'ab' count as different codes.
                b.HasIndex("Код")
                    .IsUnique();

                b.HasIndex("РевизияUtc");

                b.ToTable("ЕдиницыУчёта", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЗаписьЖурнала", b =>
            {
                // SQLite assigns Номер on insert because it is the INTEGER primary key, so callers
                // leave it unset. It is the only numeric key in this model.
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

                // This composite index is led by Таблица, so it also serves lookups by Таблица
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
                // The string key has no generation: the caller supplies Ключ, and a second insert
                // with the same key fails. Keys compare case-sensitively under SQLite's default
                // collation.
                b.Property<string>("Ключ")
                    .HasColumnType("TEXT");

                b.Property<string>("Значение")
                    .HasColumnType("TEXT");

                b.HasKey("Ключ");

                b.ToTable("Мета", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Настройка", b =>
            {
                // The same rule as Мета applies: a caller-supplied, unique, case-sensitive Ключ.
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

                // This must match the column Up adds: long?, stored as INTEGER, nullable.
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

                // These indexes are not unique. They speed lookups by ОтпечатокИмпорта and
                // ОтпечатокЧека but never reject a repeated value.
                b.HasIndex("ОтпечатокИмпорта");

                b.HasIndex("ОтпечатокЧека");

                b.HasIndex("ПроектИд");

                b.HasIndex("РевизияUtc");

                // The filter text must be identical to the one Up passes to CreateIndex, double
                // quotes included, because filters are compared as strings. It must also stay
                // consistent with the nullable long? column above.
                b.HasIndex("СтоимостьПосле")
                    .HasFilter("\"СтоимостьПосле\" IS NOT NULL");

                b.HasIndex("УчастникИд");

                // This composite index is led by ПовторениеИд, so it also serves lookups by
                // ПовторениеИд alone. ПовторениеИд and ГруппаИд have no relationship here, so the
                // database does not check them.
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

                // This index is not unique: several rows for one СрокИд on one Дата are accepted.
                b.HasIndex("СрокИд", "Дата");

                b.ToTable("ОтметкиСроков", (string)null);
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

                // This index is not unique: several rows with the same СчётчикИд and Дата are
                // accepted.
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

                // This index is not unique: several mileage rows for one МашинаИд on one Дата are
                // accepted.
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

                // This index is not unique: several Сверки rows for one СчётИд on one Дата are
                // accepted.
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

                // Both composite indexes start with ПериодИд, so either also serves lookups by
                // ПериодИд alone.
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

                // The database supplies 1 when the INSERT leaves Зон out. Because the property is
                // also ValueGeneratedOnAdd, EF Core omits it from the INSERT whenever it holds the
                // CLR default 0. So a new row saved with Зон = 0 is stored as 1, while a row saved
                // with Зон = 3 is stored as 3.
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

                // This unique pair allows one row per ЕдиницаИд per Дата. A second price for the
                // same unit on the same date fails, while a price on the next date is a separate
                // row. The index has no filter, so a row with УдаленоUtc set still holds its date.
                b.HasIndex("ЕдиницаИд", "Дата")
                    .IsUnique();

                b.ToTable("ЦеныЕдиниц", (string)null);
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Вложение", b =>
            {
                // All three links are optional and cascade. Deleting the Операция, Проект or Счёт
                // a row points to deletes that row. ВложенияДанные has no relationship here, so
                // these cascades do not reach it.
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
                // Cascade and required: deleting a Сценарий deletes its questions.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                    .WithMany("Вопросы")
                    .HasForeignKey("СценарийИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Сценарий");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ДвижениеПоСчёту", b =>
            {
                // Cascade: deleting an Операция deletes its movements, which reach it through the
                // Движения collection.
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany("Движения")
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Restrict: a Счёт that still has any movement row cannot be deleted. This
                // includes movement rows with УдаленоUtc set.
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
                // Both place links are optional and Restrict. A МестоТовара named by any movement,
                // as source or as target, cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.МестоТовара", "МестоВ")
                    .WithMany()
                    .HasForeignKey("МестоВИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.МестоТовара", "МестоИз")
                    .WithMany()
                    .HasForeignKey("МестоИзИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // Required and Restrict: a Товар with any movement cannot be deleted.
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
                // Cascade: deleting a Сценарий also deletes its ЗапускиСценариев rows.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                    .WithMany()
                    .HasForeignKey("СценарийИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Сценарий");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Машина", b =>
            {
                // SetNull: deleting the Проект or Счёт keeps the Машина and clears that link.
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
                // Участник still named by any operation cannot be deleted. The check covers all
                // rows, so operations with УдаленоUtc set block the delete too.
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
                // Cascade: deleting a Срок deletes its ОтметкиСроков rows.
                b.HasOne("CybeRio.Core.Сущности.Срок", "Срок")
                    .WithMany()
                    .HasForeignKey("СрокИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Срок");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПамятьИмпорта", b =>
            {
                // Cascade: deleting a Статья removes its ПамятьИмпорта rows. A Restrict link
                // elsewhere, such as from Операция or СтрокаРазбиения, fails the whole delete
                // first, and then nothing is removed.
                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Повторение", b =>
            {
                // One entity, mixed rules. Deleting the Статья in ОбщаяСтатьяИд or the Сценарий
                // keeps the Повторение and clears that link. Deleting the Счёт in СтавкаСчётаИд
                // deletes the Повторение outright. СчётИд, СчётКудаИд, СтатьяИд, КонтактИд,
                // МагазинИд, ПроектИд and УчастникИд carry no relationship here, so the database
                // never checks them.
                b.HasOne("CybeRio.Core.Сущности.Статья", "ОбщаяСтатья")
                    .WithMany()
                    .HasForeignKey("ОбщаяСтатьяИд")
                    .OnDelete(DeleteBehavior.SetNull);

                // Cascade: every Повторение whose СтавкаСчётаИд names the deleted Счёт is removed
                // with it.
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
                // Cascade: deleting a Счётчик deletes all of its readings.
                b.HasOne("CybeRio.Core.Сущности.Счётчик", "Счётчик")
                    .WithMany()
                    .HasForeignKey("СчётчикИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Счётчик");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ПробегМашины", b =>
            {
                // Cascade: deleting a Машина deletes its mileage rows, while Срок rows keep living
                // with МашинаИд cleared.
                b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                    .WithMany()
                    .HasForeignKey("МашинаИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Машина");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Проект", b =>
            {
                // This self-reference is Restrict. A Проект that still has children in Потомки
                // cannot be deleted, so a tree is removed from the leaves up.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Сверка", b =>
            {
                // Cascade: deleting a Счёт deletes its Сверки rows. An account with movements is
                // held back by the Restrict on ДвиженияПоСчетам before this applies.
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Счёт")
                    .WithMany()
                    .HasForeignKey("СчётИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Счёт");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Срок", b =>
            {
                // SetNull on both links: a Срок survives deletion of its Машина or Статья.
                b.HasOne("CybeRio.Core.Сущности.Машина", "Машина")
                    .WithMany()
                    .HasForeignKey("МашинаИд")
                    .OnDelete(DeleteBehavior.SetNull);

                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.SetNull);

                b.Navigation("Машина");

                b.Navigation("Статья");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.Статья", b =>
            {
                // Both unit links are Restrict: a unit set as a Статья default cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмеренияПоУмолчанию")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИзмеренияПоУмолчаниюИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "ЕдиницаПоУмолчанию")
                    .WithMany()
                    .HasForeignKey("ЕдиницаПоУмолчаниюИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // This self-reference is Restrict. A Статья that still has children cannot be
                // deleted; the children must be moved or removed first.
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
                // Deleting a ПериодБюджета deletes its lines.
                b.HasOne("CybeRio.Core.Сущности.ПериодБюджета", "Период")
                    .WithMany("Строки")
                    .HasForeignKey("ПериодИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting a Проект deletes the budget lines tied to it, not just the link.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.Cascade);

                // Restrict: a Статья used by any budget line cannot be deleted.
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
                // Restrict on ЕдиницаИзмерения, Место and Товар: none of these can be deleted
                // while a split line still names it.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИзмеренияИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.МестоТовара", "Место")
                    .WithMany()
                    .HasForeignKey("МестоИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // Cascade: deleting an Операция deletes its split lines along with its movements.
                b.HasOne("CybeRio.Core.Сущности.Операция", "Операция")
                    .WithMany("Разбиение")
                    .HasForeignKey("ОперацияИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Required and Restrict: every split line needs a Статья, and a Статья used by one
                // cannot be deleted.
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
                // Scenario lines mix rules: deleting the Проект clears ПроектИд, but a Статья in
                // use blocks its own delete.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.SetNull);

                b.HasOne("CybeRio.Core.Сущности.Статья", "Статья")
                    .WithMany()
                    .HasForeignKey("СтатьяИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // Cascade and required: deleting a Сценарий deletes its lines.
                b.HasOne("CybeRio.Core.Сущности.Сценарий", "Сценарий")
                    .WithMany("Строки")
                    .HasForeignKey("СценарийИд")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Restrict: a Счёт named by any scenario line, as СчётИд or СчётКудаИд, cannot be
                // deleted.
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
                // Restrict and required: every Счёт needs an ЕдиницаУчёта, and a unit used by any
                // account cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // SetNull: deleting the Проект keeps the Счёт and clears ПроектИд.
                b.HasOne("CybeRio.Core.Сущности.Проект", "Проект")
                    .WithMany()
                    .HasForeignKey("ПроектИд")
                    .OnDelete(DeleteBehavior.SetNull);

                // This self-reference is Restrict: a Счёт with children under Родитель cannot be
                // deleted.
                b.HasOne("CybeRio.Core.Сущности.Счёт", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.HasOne("CybeRio.Core.Сущности.Статья", "СтатьяНачисления")
                    .WithMany()
                    .HasForeignKey("СтатьяНачисленияИд")
                    .OnDelete(DeleteBehavior.SetNull);

                // СчётНачисления also points back at Счёт but uses SetNull. Deleting that account
                // clears the field on the accounts naming it, whereas Родитель blocks the delete.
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
                // SetNull on both links: a Счётчик survives deletion of its unit or its Статья.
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
                // Restrict: an ЕдиницаИзмерения set on any Товар cannot be deleted, unlike
                // Счётчик, which clears its link.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаИзмерения", "ЕдиницаИзмерения")
                    .WithMany()
                    .HasForeignKey("ЕдиницаИзмеренияИд")
                    .OnDelete(DeleteBehavior.Restrict);

                // This self-reference is Restrict: a Товар with children cannot be deleted.
                b.HasOne("CybeRio.Core.Сущности.Товар", "Родитель")
                    .WithMany("Потомки")
                    .HasForeignKey("РодительИд")
                    .OnDelete(DeleteBehavior.Restrict);

                b.Navigation("ЕдиницаИзмерения");

                b.Navigation("Родитель");
            });

            modelBuilder.Entity("CybeRio.Core.Сущности.ЦенаЕдиницы", b =>
            {
                // Restrict: an ЕдиницаУчёта with any row in ЦеныЕдиниц cannot be deleted, even one
                // with УдаленоUtc set.
                b.HasOne("CybeRio.Core.Сущности.ЕдиницаУчёта", "Единица")
                    .WithMany("Цены")
                    .HasForeignKey("ЕдиницаИд")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                b.Navigation("Единица");
            });

            // Principal-side navigations, each paired with the WithMany name used in a
            // relationship above. Removing one leaves that relationship without its collection in
            // the model.
            modelBuilder.Entity("CybeRio.Core.Сущности.ЕдиницаУчёта", b =>
            {
                b.Navigation("Цены");
            });

            // Движения and Разбиение are the collections whose rows cascade when an Операция is
            // deleted.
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
