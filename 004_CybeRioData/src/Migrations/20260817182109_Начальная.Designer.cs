using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CybeRio.Data.Migrations;

/// <inheritdoc />
public partial class Начальная : Migration
{
    /// <inheritdoc />
    /// <remarks>Создаёт то, что описывает BuildTargetModel этой миграции.</remarks>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "ВложенияДанные",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Данные = table.Column<byte[]>(type: "BLOB", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ВложенияДанные", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "ЕдиницыИзмерения",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Архивная = table.Column<bool>(type: "INTEGER", nullable: false),
                ЗнаковПослеЗапятой = table.Column<int>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                Обозначение = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ЕдиницыИзмерения", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "ЕдиницыУчёта",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Архивная = table.Column<bool>(type: "INTEGER", nullable: false),
                Базовая = table.Column<bool>(type: "INTEGER", nullable: false),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                ЗнаковПослеЗапятой = table.Column<int>(type: "INTEGER", nullable: false),
                Код = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                Символ = table.Column<string>(type: "TEXT", maxLength: 8, nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ЕдиницыУчёта", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "ЖурналИзменений",
            columns: table => new
            {
                Номер = table.Column<long>(type: "INTEGER", nullable: false)
                    .Annotation("Sqlite:Autoincrement", true),
                Действие = table.Column<int>(type: "INTEGER", nullable: false),
                ЗаписьИд = table.Column<Guid>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                Таблица = table.Column<string>(type: "TEXT", nullable: false),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ЖурналИзменений", x => x.Номер);
            });

        migrationBuilder.CreateTable(
            name: "Контакты",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Контакты", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "Магазины",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Магазины", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "Мета",
            columns: table => new
            {
                Ключ = table.Column<string>(type: "TEXT", nullable: false),
                Значение = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Мета", x => x.Ключ);
            });

        migrationBuilder.CreateTable(
            name: "Настройки",
            columns: table => new
            {
                Ключ = table.Column<string>(type: "TEXT", nullable: false),
                Значение = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Настройки", x => x.Ключ);
            });

        migrationBuilder.CreateTable(
            name: "ПериодыБюджета",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ДатаПо = table.Column<DateOnly>(type: "TEXT", nullable: false),
                ДатаС = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Закрыт = table.Column<bool>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ПериодыБюджета", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "Проекты",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                РодительИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Открыт = table.Column<bool>(type: "INTEGER", nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                Путь = table.Column<string>(type: "TEXT", maxLength: 600, nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Цвет = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Проекты", x => x.Ид);
                table.ForeignKey(
                    name: "FK_Проекты_Проекты_РодительИд",
                    column: x => x.РодительИд,
                    principalTable: "Проекты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "Распределения",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Распределения", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "Участники",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                Название = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Цвет = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Участники", x => x.Ид);
            });

        migrationBuilder.CreateTable(
            name: "Статьи",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ЕдиницаИзмеренияПоУмолчаниюИд = table.Column<Guid>(type: "TEXT", nullable: true),
                ЕдиницаПоУмолчаниюИд = table.Column<Guid>(type: "TEXT", nullable: true),
                РодительИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Архивная = table.Column<bool>(type: "INTEGER", nullable: false),
                Значок = table.Column<string>(type: "TEXT", nullable: true),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                Путь = table.Column<string>(type: "TEXT", maxLength: 600, nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СуммаПоУмолчанию = table.Column<long>(type: "INTEGER", nullable: true),
                Тип = table.Column<int>(type: "INTEGER", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Цвет = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Статьи", x => x.Ид);
                table.ForeignKey(
                    name: "FK_Статьи_ЕдиницыИзмерения_ЕдиницаИзмеренияПоУмолчаниюИд",
                    column: x => x.ЕдиницаИзмеренияПоУмолчаниюИд,
                    principalTable: "ЕдиницыИзмерения",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_Статьи_ЕдиницыУчёта_ЕдиницаПоУмолчаниюИд",
                    column: x => x.ЕдиницаПоУмолчаниюИд,
                    principalTable: "ЕдиницыУчёта",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_Статьи_Статьи_РодительИд",
                    column: x => x.РодительИд,
                    principalTable: "Статьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "Счета",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ЕдиницаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                РодительИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Архивный = table.Column<bool>(type: "INTEGER", nullable: false),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                Значок = table.Column<string>(type: "TEXT", nullable: true),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                Путь = table.Column<string>(type: "TEXT", maxLength: 600, nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Цвет = table.Column<string>(type: "TEXT", nullable: true),
                ЭтоГруппа = table.Column<bool>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Счета", x => x.Ид);
                table.ForeignKey(
                    name: "FK_Счета_ЕдиницыУчёта_ЕдиницаИд",
                    column: x => x.ЕдиницаИд,
                    principalTable: "ЕдиницыУчёта",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_Счета_Счета_РодительИд",
                    column: x => x.РодительИд,
                    principalTable: "Счета",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "ЦеныЕдиниц",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ЕдиницаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Источник = table.Column<int>(type: "INTEGER", nullable: false),
                Номинал = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ЦенаВБазовой = table.Column<long>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ЦеныЕдиниц", x => x.Ид);
                table.ForeignKey(
                    name: "FK_ЦеныЕдиниц_ЕдиницыУчёта_ЕдиницаИд",
                    column: x => x.ЕдиницаИд,
                    principalTable: "ЕдиницыУчёта",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "Правила",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                РаспределениеИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Активно = table.Column<bool>(type: "INTEGER", nullable: false),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                ДатаНачала = table.Column<DateOnly>(type: "TEXT", nullable: false),
                ДатаОкончания = table.Column<DateOnly>(type: "TEXT", nullable: true),
                Название = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                ОбработаноПо = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Параметр = table.Column<int>(type: "INTEGER", nullable: false),
                Расписание = table.Column<int>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Правила", x => x.Ид);
                table.ForeignKey(
                    name: "FK_Правила_Распределения_РаспределениеИд",
                    column: x => x.РаспределениеИд,
                    principalTable: "Распределения",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "СтрокиРаспределения",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                РаспределениеИд = table.Column<Guid>(type: "TEXT", nullable: false),
                КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Порядок = table.Column<int>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                ПроцентСотых = table.Column<int>(type: "INTEGER", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                СчётИд = table.Column<Guid>(type: "TEXT", nullable: true),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ФиксСумма = table.Column<long>(type: "INTEGER", nullable: true),
                ЭтоОстаток = table.Column<bool>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_СтрокиРаспределения", x => x.Ид);
                table.ForeignKey(
                    name: "FK_СтрокиРаспределения_Распределения_РаспределениеИд",
                    column: x => x.РаспределениеИд,
                    principalTable: "Распределения",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
            });

        migrationBuilder.CreateTable(
            name: "Операции",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                МагазинИд = table.Column<Guid>(type: "TEXT", nullable: true),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                УчастникИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                ГруппаИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Дата = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Подтверждена = table.Column<bool>(type: "INTEGER", nullable: false),
                ПорядокВДне = table.Column<int>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданаПравиломИд = table.Column<Guid>(type: "TEXT", nullable: true),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Операции", x => x.Ид);
                table.ForeignKey(
                    name: "FK_Операции_Контакты_КонтактИд",
                    column: x => x.КонтактИд,
                    principalTable: "Контакты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_Операции_Магазины_МагазинИд",
                    column: x => x.МагазинИд,
                    principalTable: "Магазины",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_Операции_Проекты_ПроектИд",
                    column: x => x.ПроектИд,
                    principalTable: "Проекты",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_Операции_Участники_УчастникИд",
                    column: x => x.УчастникИд,
                    principalTable: "Участники",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "СтрокиБюджета",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ПериодИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ПланСумма = table.Column<long>(type: "INTEGER", nullable: false),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                ПроцентСотых = table.Column<int>(type: "INTEGER", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ЭтоОстаток = table.Column<bool>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_СтрокиБюджета", x => x.Ид);
                table.ForeignKey(
                    name: "FK_СтрокиБюджета_ПериодыБюджета_ПериодИд",
                    column: x => x.ПериодИд,
                    principalTable: "ПериодыБюджета",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_СтрокиБюджета_Статьи_СтатьяИд",
                    column: x => x.СтатьяИд,
                    principalTable: "Статьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "ШаблоныОпераций",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ПравилоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Вид = table.Column<int>(type: "INTEGER", nullable: false),
                КонтактИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СчётПолучателяИд = table.Column<Guid>(type: "TEXT", nullable: true),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false),
                УчастникИд = table.Column<Guid>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ШаблоныОпераций", x => x.Ид);
                table.ForeignKey(
                    name: "FK_ШаблоныОпераций_Правила_ПравилоИд",
                    column: x => x.ПравилоИд,
                    principalTable: "Правила",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
            });

        migrationBuilder.CreateTable(
            name: "Вложения",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ОперацияИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ИмяФайла = table.Column<string>(type: "TEXT", maxLength: 260, nullable: false),
                Размер = table.Column<long>(type: "INTEGER", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                ТипСодержимого = table.Column<string>(type: "TEXT", nullable: true),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Вложения", x => x.Ид);
                table.ForeignKey(
                    name: "FK_Вложения_Операции_ОперацияИд",
                    column: x => x.ОперацияИд,
                    principalTable: "Операции",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
            });

        migrationBuilder.CreateTable(
            name: "ДвиженияПоСчетам",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ОперацияИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
                ЕдиницаИд = table.Column<Guid>(type: "TEXT", nullable: false),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ДвиженияПоСчетам", x => x.Ид);
                table.ForeignKey(
                    name: "FK_ДвиженияПоСчетам_Операции_ОперацияИд",
                    column: x => x.ОперацияИд,
                    principalTable: "Операции",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_ДвиженияПоСчетам_Счета_СчётИд",
                    column: x => x.СчётИд,
                    principalTable: "Счета",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateTable(
            name: "СтрокиРазбиения",
            columns: table => new
            {
                Ид = table.Column<Guid>(type: "TEXT", nullable: false),
                ЕдиницаИзмеренияИд = table.Column<Guid>(type: "TEXT", nullable: true),
                ОперацияИд = table.Column<Guid>(type: "TEXT", nullable: false),
                СтатьяИд = table.Column<Guid>(type: "TEXT", nullable: false),
                Количество = table.Column<long>(type: "INTEGER", nullable: true),
                Примечание = table.Column<string>(type: "TEXT", nullable: true),
                ПроектИд = table.Column<Guid>(type: "TEXT", nullable: true),
                РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                СкидкаСотых = table.Column<int>(type: "INTEGER", nullable: true),
                СозданоUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                Сумма = table.Column<long>(type: "INTEGER", nullable: false),
                УдаленоUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                УстройствоИд = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_СтрокиРазбиения", x => x.Ид);
                table.ForeignKey(
                    name: "FK_СтрокиРазбиения_ЕдиницыИзмерения_ЕдиницаИзмеренияИд",
                    column: x => x.ЕдиницаИзмеренияИд,
                    principalTable: "ЕдиницыИзмерения",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_СтрокиРазбиения_Операции_ОперацияИд",
                    column: x => x.ОперацияИд,
                    principalTable: "Операции",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_СтрокиРазбиения_Статьи_СтатьяИд",
                    column: x => x.СтатьяИд,
                    principalTable: "Статьи",
                    principalColumn: "Ид",
                    onDelete: ReferentialAction.Restrict);
            });

        migrationBuilder.CreateIndex(
            name: "IX_Вложения_ОперацияИд",
            table: "Вложения",
            column: "ОперацияИд");

        migrationBuilder.CreateIndex(
            name: "IX_Вложения_РевизияUtc",
            table: "Вложения",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ДвиженияПоСчетам_ОперацияИд",
            table: "ДвиженияПоСчетам",
            column: "ОперацияИд");

        migrationBuilder.CreateIndex(
            name: "IX_ДвиженияПоСчетам_РевизияUtc",
            table: "ДвиженияПоСчетам",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ДвиженияПоСчетам_СчётИд_ОперацияИд",
            table: "ДвиженияПоСчетам",
            columns: new[] { "СчётИд", "ОперацияИд" });

        migrationBuilder.CreateIndex(
            name: "IX_ЕдиницыИзмерения_РевизияUtc",
            table: "ЕдиницыИзмерения",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ЕдиницыУчёта_Код",
            table: "ЕдиницыУчёта",
            column: "Код",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_ЕдиницыУчёта_РевизияUtc",
            table: "ЕдиницыУчёта",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ЖурналИзменений_РевизияUtc",
            table: "ЖурналИзменений",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ЖурналИзменений_Таблица_ЗаписьИд",
            table: "ЖурналИзменений",
            columns: new[] { "Таблица", "ЗаписьИд" });

        migrationBuilder.CreateIndex(
            name: "IX_Контакты_Название",
            table: "Контакты",
            column: "Название");

        migrationBuilder.CreateIndex(
            name: "IX_Контакты_РевизияUtc",
            table: "Контакты",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Магазины_Название",
            table: "Магазины",
            column: "Название");

        migrationBuilder.CreateIndex(
            name: "IX_Магазины_РевизияUtc",
            table: "Магазины",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_ГруппаИд",
            table: "Операции",
            column: "ГруппаИд");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_Дата",
            table: "Операции",
            column: "Дата");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_КонтактИд",
            table: "Операции",
            column: "КонтактИд");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_МагазинИд",
            table: "Операции",
            column: "МагазинИд");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_ПроектИд",
            table: "Операции",
            column: "ПроектИд");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_РевизияUtc",
            table: "Операции",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Операции_УчастникИд",
            table: "Операции",
            column: "УчастникИд");

        migrationBuilder.CreateIndex(
            name: "IX_ПериодыБюджета_РевизияUtc",
            table: "ПериодыБюджета",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Правила_РаспределениеИд",
            table: "Правила",
            column: "РаспределениеИд");

        migrationBuilder.CreateIndex(
            name: "IX_Правила_РевизияUtc",
            table: "Правила",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Проекты_Путь",
            table: "Проекты",
            column: "Путь");

        migrationBuilder.CreateIndex(
            name: "IX_Проекты_РевизияUtc",
            table: "Проекты",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Проекты_РодительИд",
            table: "Проекты",
            column: "РодительИд");

        migrationBuilder.CreateIndex(
            name: "IX_Распределения_РевизияUtc",
            table: "Распределения",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Статьи_ЕдиницаИзмеренияПоУмолчаниюИд",
            table: "Статьи",
            column: "ЕдиницаИзмеренияПоУмолчаниюИд");

        migrationBuilder.CreateIndex(
            name: "IX_Статьи_ЕдиницаПоУмолчаниюИд",
            table: "Статьи",
            column: "ЕдиницаПоУмолчаниюИд");

        migrationBuilder.CreateIndex(
            name: "IX_Статьи_Путь",
            table: "Статьи",
            column: "Путь");

        migrationBuilder.CreateIndex(
            name: "IX_Статьи_РевизияUtc",
            table: "Статьи",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Статьи_РодительИд",
            table: "Статьи",
            column: "РодительИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиБюджета_ПериодИд_СтатьяИд",
            table: "СтрокиБюджета",
            columns: new[] { "ПериодИд", "СтатьяИд" });

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиБюджета_РевизияUtc",
            table: "СтрокиБюджета",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиБюджета_СтатьяИд",
            table: "СтрокиБюджета",
            column: "СтатьяИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРазбиения_ЕдиницаИзмеренияИд",
            table: "СтрокиРазбиения",
            column: "ЕдиницаИзмеренияИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРазбиения_ОперацияИд",
            table: "СтрокиРазбиения",
            column: "ОперацияИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРазбиения_РевизияUtc",
            table: "СтрокиРазбиения",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРазбиения_СтатьяИд",
            table: "СтрокиРазбиения",
            column: "СтатьяИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРаспределения_РаспределениеИд",
            table: "СтрокиРаспределения",
            column: "РаспределениеИд");

        migrationBuilder.CreateIndex(
            name: "IX_СтрокиРаспределения_РевизияUtc",
            table: "СтрокиРаспределения",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Счета_ЕдиницаИд",
            table: "Счета",
            column: "ЕдиницаИд");

        migrationBuilder.CreateIndex(
            name: "IX_Счета_Путь",
            table: "Счета",
            column: "Путь");

        migrationBuilder.CreateIndex(
            name: "IX_Счета_РевизияUtc",
            table: "Счета",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_Счета_РодительИд",
            table: "Счета",
            column: "РодительИд");

        migrationBuilder.CreateIndex(
            name: "IX_Участники_РевизияUtc",
            table: "Участники",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ЦеныЕдиниц_ЕдиницаИд_Дата",
            table: "ЦеныЕдиниц",
            columns: new[] { "ЕдиницаИд", "Дата" },
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_ЦеныЕдиниц_РевизияUtc",
            table: "ЦеныЕдиниц",
            column: "РевизияUtc");

        migrationBuilder.CreateIndex(
            name: "IX_ШаблоныОпераций_ПравилоИд",
            table: "ШаблоныОпераций",
            column: "ПравилоИд");

        migrationBuilder.CreateIndex(
            name: "IX_ШаблоныОпераций_РевизияUtc",
            table: "ШаблоныОпераций",
            column: "РевизияUtc");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Drops run in two groups: tables holding foreign keys go first, then the tables they
        // reference, so no drop hits a table another one still points at. The first eleven tables
        // are referenced by nothing that survives them.
        migrationBuilder.DropTable("Вложения");

        migrationBuilder.DropTable("ВложенияДанные");

        migrationBuilder.DropTable("ДвиженияПоСчетам");

        migrationBuilder.DropTable("ЖурналИзменений");

        migrationBuilder.DropTable("Мета");

        migrationBuilder.DropTable("Настройки");

        migrationBuilder.DropTable("СтрокиБюджета");

        migrationBuilder.DropTable("СтрокиРазбиения");

        migrationBuilder.DropTable("СтрокиРаспределения");

        migrationBuilder.DropTable("ЦеныЕдиниц");

        migrationBuilder.DropTable("ШаблоныОпераций");

        // From here the referenced tables go; reordering any of them ahead of a table that refers
        // to it would fail the drop on a constraint.
        migrationBuilder.DropTable("Счета");

        migrationBuilder.DropTable("ПериодыБюджета");

        migrationBuilder.DropTable("Операции");

        migrationBuilder.DropTable("Статьи");

        migrationBuilder.DropTable("Правила");

        migrationBuilder.DropTable("Контакты");

        migrationBuilder.DropTable("Магазины");

        migrationBuilder.DropTable("Проекты");

        migrationBuilder.DropTable("Участники");

        migrationBuilder.DropTable("ЕдиницыИзмерения");

        migrationBuilder.DropTable("ЕдиницыУчёта");

        migrationBuilder.DropTable("Распределения");
    }
}
