using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations;

/// <summary>Единицы «Минута», «Сообщение SMS», «Сообщение MMS» и «Мегабайт» для справочника единиц
/// измерения. Каждая добавляется, только если в справочнике ещё нет записи с одним из её обозначений
/// или названий.</summary>
public partial class МерыСвязиМинуты : Migration {

	/// <summary>
	/// Порядок takes the fixed values 17–20. Only «МБ» allows two decimal places.
	/// </summary>
	protected override void Up(MigrationBuilder migrationBuilder) {
		// (Обозначение, Название, ЗнаковПослеЗапятой, Порядок, ТекстыОбозначения, ТекстыНазвания)
		(string Обозначение, string Название, int Знаков, int Порядок, string Обозначения, string Названия)[] новые = {
			("мин", "Минута", 0, 17, "'мин','Мин','МИН','мин.','Мин.','минута','Минута','минуты','Минуты','min'",
				"'Минута','минута','Минуты','минуты'"),
			("SMS", "Сообщение SMS", 0, 18, "'SMS','sms','Sms','СМС','смс','Смс','sms.'",
				"'Сообщение SMS','SMS','СМС'"),
			("MMS", "Сообщение MMS", 0, 19, "'MMS','mms','Mms','ММС','ммс','Ммс'",
				"'Сообщение MMS','MMS','ММС'"),
			("МБ", "Мегабайт", 2, 20, "'МБ','Мб','мб','мБ','MB','Mb','mb','Мбайт','мбайт'",
				"'Мегабайт','мегабайт','Мегабайты','мегабайты'")
		};
		// Each unit is a separate INSERT, so a later unit's check already sees rows added by
		// earlier ones. The tuple strings go into the SQL verbatim: Обозначения and Названия must
		// stay comma-separated, single-quoted lists. The match uses trim but compares exactly, so
		// every case variant has to be listed. The generated Ид has '7' as the version digit and
		// 8, 9, A or B as the variant digit.
		foreach (var (обозначение, название, знаков, порядок, обозначения, названия) in новые) {
			// Если единица уже заведена (под любым из известных обозначений или названий) — её не дублируем.
			// Иначе заводим со случайным Ид в формате GUID.
			migrationBuilder.Sql($@"INSERT INTO ЕдиницыИзмерения (Ид, Название, Обозначение, ЗнаковПослеЗапятой, Порядок, Архивная, СозданоUtc, РевизияUtc, УстройствоИд)
SELECT upper(hex(randomblob(4))) || '-' || upper(hex(randomblob(2))) || '-7' || substr(upper(hex(randomblob(2))), 2)
       || '-' || substr('89AB', abs(random()) % 4 + 1, 1) || substr(upper(hex(randomblob(2))), 2) || '-' || upper(hex(randomblob(6))),
       '{название}', '{обозначение}', {знаков}, {порядок}, 0,
       strftime('%Y-%m-%d %H:%M:%S', 'now'), strftime('%Y-%m-%d %H:%M:%S', 'now'),
       '00000000-0000-0000-0000-000000000000'
WHERE NOT EXISTS (SELECT 1 FROM ЕдиницыИзмерения WHERE trim(Обозначение) IN ({обозначения}) OR trim(Название) IN ({названия}))", suppressTransaction: false);
		}
	}

	/// <summary>
	/// Reverting this migration leaves the added units in the table.
	/// </summary>
	protected override void Down(MigrationBuilder migrationBuilder) { }
}
