/*
 * Reverses a schema change for EF Core, working only on the Операции table and on tables created
 * from scratch. It removes the Повторения table and the ДатаПовторения column of Операции, and
 * renames ПовторениеИд back to СозданаПравиломИд. It then rebuilds Распределения, Правила,
 * СтрокиРаспределения and ШаблоныОпераций with their keys, foreign keys and indexes. Steps run in
 * the order written, so each table is created before any table whose foreign key points to it, and
 * indexes come last, once every table they cover exists.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations {
	public partial class Повторения:Migration {
		/// <summary>
		/// EF Core calls this when the migration is reverted. The store types TEXT and INTEGER hold
		/// Guid, DateTime and DateOnly values as text and bool and int values as integers.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder) {
			// Dropping the table also discards every row it holds.
			migrationBuilder.DropTable(name: "Повторения");

			// The index goes first because, by its name, it spans ПовторениеИд and ДатаПовторения.
			// Those columns are renamed or dropped in the next two steps, and an index still
			// referring to them would get in the way.
			migrationBuilder.DropIndex(
				name: "IX_Операции_ПовторениеИд_ДатаПовторения",
				table: "Операции");

			migrationBuilder.DropColumn(
				name: "ДатаПовторения",
				table: "Операции");

			// A rename keeps each row's stored value, so the link value an operation held stays in
			// place under the name СозданаПравиломИд.
			migrationBuilder.RenameColumn(
				name: "ПовторениеИд",
				table: "Операции",
				newName: "СозданаПравиломИд");

			// This table is created first because Правила and СтрокиРаспределения both declare
			// foreign keys to its Ид column.
			migrationBuilder.CreateTable(
				name: "Распределения",
				columns: table => new {
					Ид = table.Column<Guid>(type: "TEXT", nullable: false),
					РодительскийНомер = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
					Название = table.Column<string>(type: "TEXT", nullable: true),
					ДатаСозданияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					ДатаИзмененияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
					УдалённыйОбъект = table.Column<Guid>(type: "TEXT", nullable: false)
				},
				constraints: table => { table.PrimaryKey("PK_Распределения", x => x.Ид); });

			// ДатаНачала, ДатаКонца and ДатаСледующегоСрабатывания are DateOnly stored as TEXT.
			// ДатаКонца may be null while the other two are required.
			migrationBuilder.CreateTable(
				name: "Правила",
				columns: table => new {
					Ид = table.Column<Guid>(type: "TEXT", nullable: false),
					РаспределениеИд = table.Column<Guid>(type: "TEXT", nullable: true),
					Актуален = table.Column<bool>(type: "INTEGER", nullable: false),
					ПериодСобытия = table.Column<int>(type: "INTEGER", nullable: false),
					ДатаНачала = table.Column<DateOnly>(type: "TEXT", nullable: false),
					ДатаКонца = table.Column<DateOnly>(type: "TEXT", nullable: true),
					РодительскийНомер = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
					ДатаСледующегоСрабатывания = table.Column<DateOnly>(type: "TEXT", nullable: false),
					ДатаОпираетсяНаНомерСмещения = table.Column<int>(type: "INTEGER", nullable: false),
					КоличествоСмещений = table.Column<int>(type: "INTEGER", nullable: false),
					ДатаСозданияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					ДатаИзмененияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
					УдалённыйОбъект = table.Column<Guid>(type: "TEXT", nullable: false)
				},
				constraints: table => {
					table.PrimaryKey("PK_Правила", x => x.Ид);
					// РаспределениеИд is nullable, so a rule may point to no Распределение.
					// Restrict makes deleting a Распределение fail while any rule still refers to
					// it, rather than touching the rule.
					table.ForeignKey(
						name: "FK_Правила_Распределения_РаспределениеИд",
						column: x => x.РаспределениеИд,
						principalTable: "Распределения",
						principalColumn: "Ид",
						onDelete: ReferentialAction.Restrict);
				});

			// РаспределениеИд here is required, so every row belongs to exactly one Распределение.
			migrationBuilder.CreateTable(
				name: "СтрокиРаспределения",
				columns: table => new {
					Ид = table.Column<Guid>(type: "TEXT", nullable: false),
					РаспределениеИд = table.Column<Guid>(type: "TEXT", nullable: false),
					ЗначениеАналитики1 = table.Column<Guid>(type: "TEXT", nullable: true),
					НомерСтроки = table.Column<int>(type: "INTEGER", nullable: false),
					Комментарий = table.Column<string>(type: "TEXT", nullable: true),
					ЗначениеАналитики2 = table.Column<Guid>(type: "TEXT", nullable: true),
					ДоляПроцентов = table.Column<int>(type: "INTEGER", nullable: true),
					ДатаСозданияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					ДатаИзмененияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					АвторСозданияИд = table.Column<Guid>(type: "TEXT", nullable: true),
					АвторИзмененияИд = table.Column<Guid>(type: "TEXT", nullable: true),
					РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
					УдалённыйОбъект = table.Column<Guid>(type: "TEXT", nullable: false),
					ВерсияСтроки = table.Column<long>(type: "INTEGER", nullable: true),
					Пометка = table.Column<bool>(type: "INTEGER", nullable: false)
				},
				constraints: table => {
					table.PrimaryKey("PK_СтрокиРаспределения", x => x.Ид);
					// Cascade means deleting a Распределение also deletes all of its
					// СтрокиРаспределения rows in the same statement.
					table.ForeignKey(
						name: "FK_СтрокиРаспределения_Распределения_РаспределениеИд",
						column: x => x.РаспределениеИд,
						principalTable: "Распределения",
						principalColumn: "Ид",
						onDelete: ReferentialAction.Cascade);
				});

			// This table is created after Правила because its ПравилоИд foreign key needs that
			// table to exist.
			migrationBuilder.CreateTable(
				name: "ШаблоныОпераций",
				columns: table => new {
					Ид = table.Column<Guid>(type: "TEXT", nullable: false),
					ВидОперации = table.Column<Guid>(type: "TEXT", nullable: false),
					Порядок = table.Column<int>(type: "INTEGER", nullable: false),
					ПравилоИд = table.Column<Guid>(type: "TEXT", nullable: true),
					Название = table.Column<string>(type: "TEXT", nullable: true),
					РодительскийИд = table.Column<Guid>(type: "TEXT", nullable: true),
					ДатаСозданияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					ДатаИзмененияUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
					АвторСозданияИд = table.Column<Guid>(type: "TEXT", nullable: true),
					ВерсияСтроки = table.Column<long>(type: "INTEGER", nullable: false),
					СчётИд = table.Column<Guid>(type: "TEXT", nullable: false),
					АвторИзмененияИд = table.Column<Guid>(type: "TEXT", nullable: true),
					РевизияUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
					УдалённыйОбъект = table.Column<Guid>(type: "TEXT", nullable: false),
					ЗначениеСсылочное = table.Column<Guid>(type: "TEXT", nullable: true)
				},
				constraints: table => {
					table.PrimaryKey("PK_ШаблоныОпераций", x => x.Ид);
					// ПравилоИд is nullable, so a template may stand without a rule. When a rule
					// is deleted, every template pointing to it is deleted with it.
					table.ForeignKey(
						name: "FK_ШаблоныОпераций_Правила_ПравилоИд",
						column: x => x.ПравилоИд,
						principalTable: "Правила",
						principalColumn: "Ид",
						onDelete: ReferentialAction.Cascade);
				});

			// These indexes on foreign key columns serve joins from the child side and the lookups
			// that Restrict and Cascade run when a parent row is deleted.
			migrationBuilder.CreateIndex(
				name: "IX_Правила_РаспределениеИд",
				table: "Правила",
				column: "РаспределениеИд");

			// All four rebuilt tables get a РевизияUtc index, which serves filtering or ordering
			// rows by that nullable timestamp.
			migrationBuilder.CreateIndex(
				name: "IX_Правила_РевизияUtc",
				table: "Правила",
				column: "РевизияUtc");

			migrationBuilder.CreateIndex(
				name: "IX_Распределения_РевизияUtc",
				table: "Распределения",
				column: "РевизияUtc");

			migrationBuilder.CreateIndex(
				name: "IX_СтрокиРаспределения_РаспределениеИд",
				table: "СтрокиРаспределения",
				column: "РаспределениеИд");

			migrationBuilder.CreateIndex(
				name: "IX_СтрокиРаспределения_РевизияUtc",
				table: "СтрокиРаспределения",
				column: "РевизияUtc");

			migrationBuilder.CreateIndex(
				name: "IX_ШаблоныОпераций_ПравилоИд",
				table: "ШаблоныОпераций",
				column: "ПравилоИд");

			// This is the last step, so on success the rebuilt tables are complete with their
			// keys, foreign keys and indexes.
			migrationBuilder.CreateIndex(
				name: "IX_ШаблоныОпераций_РевизияUtc",
				table: "ШаблоныОпераций",
				column: "РевизияUtc");
		}
	}
}
