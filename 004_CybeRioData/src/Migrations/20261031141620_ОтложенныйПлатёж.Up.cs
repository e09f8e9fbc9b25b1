/*
 * Schema migration that extends the journal and adds the payments table, with all work routed
 * through the EnsureColumn and EnsureTable helpers rather than raw builder calls. Up first adds
 * the two journal columns, then the table whose foreign keys point at Accounts, Categories, Units
 * and JournalEntries.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CybeRio.Data.Migrations;

/// <summary>Отложенный платёж: таблица Платежи и двойные проводки AccountId/CounterpartyAccountId для связи «создал ↔ исполнил».</summary>
[DbContext(typeof(КонтекстБазы))]
[Migration("20261031141620_ОтложенныйПлатёж")]
public partial class ОтложенныйПлатёж : Migration
{
    /// <summary>
    /// The journal columns are added before the payments table, which also references
    /// JournalEntries through ExecutedJournalEntryId.
    /// </summary>
    protected override void Up(MigrationBuilder миграция) {
        // Non-nullable, so a default is passed; rows without an explicit side get 0.
        миграция.EnsureColumn("EntrySide", "JournalEntries", "INTEGER", nullable: false, defaultValue: 0);
        // The default is a long literal (0L), unlike the int 0 above, for an INTEGER pair link; 0
        // marks no pair.
        миграция.EnsureColumn("PairId", "JournalEntries", "INTEGER", nullable: false, defaultValue: 0L);

        // The 13 names passed match the CREATE script's columns in the same order. Every foreign
        // key is ON DELETE SET NULL, so deleting an account, category, unit or journal entry keeps
        // the payment and clears the link. Amount is a nullable TEXT, and each foreign key column
        // gets its own index.
        миграция.EnsureTable("Платежи",
            new[] { "Id", "Type", "Status", "Title", "Amount", "Favorite", "CounterpartyAccountId", "AccountId",
                "UnitId", "CategoryId", "CreatedAt", "ExecutedAt", "ExecutedJournalEntryId" },
            """
            CREATE TABLE [Платежи] (
                [Id] INTEGER NOT NULL CONSTRAINT [PK_Платежи] PRIMARY KEY AUTOINCREMENT,
                [Type] INTEGER NOT NULL,
                [Status] INTEGER NOT NULL,
                [Title] TEXT NOT NULL,
                [Amount] TEXT NULL,
                [Favorite] INTEGER NOT NULL,
                [CounterpartyAccountId] INTEGER NULL,
                [AccountId] INTEGER NULL,
                [UnitId] INTEGER NULL,
                [CategoryId] INTEGER NULL,
                [CreatedAt] TEXT NOT NULL,
                [ExecutedAt] TEXT NULL,
                [ExecutedJournalEntryId] INTEGER NULL,
                CONSTRAINT [FK_Платежи_Accounts_AccountId] FOREIGN KEY ([AccountId]) REFERENCES [Accounts] ([Id]) ON DELETE SET NULL,
                CONSTRAINT [FK_Платежи_Accounts_CounterpartyAccountId] FOREIGN KEY ([CounterpartyAccountId]) REFERENCES [Accounts] ([Id]) ON DELETE SET NULL,
                CONSTRAINT [FK_Платежи_Categories_CategoryId] FOREIGN KEY ([CategoryId]) REFERENCES [Categories] ([Id]) ON DELETE SET NULL,
                CONSTRAINT [FK_Платежи_JournalEntries_ExecutedJournalEntryId] FOREIGN KEY ([ExecutedJournalEntryId]) REFERENCES [JournalEntries] ([Id]) ON DELETE SET NULL,
                CONSTRAINT [FK_Платежи_Units_UnitId] FOREIGN KEY ([UnitId]) REFERENCES [Units] ([Id]) ON DELETE SET NULL
            );
            CREATE INDEX [IX_Платежи_AccountId] ON [Платежи] ([AccountId]);
            CREATE INDEX [IX_Платежи_CategoryId] ON [Платежи] ([CategoryId]);
            CREATE INDEX [IX_Платежи_CounterpartyAccountId] ON [Платежи] ([CounterpartyAccountId]);
            CREATE INDEX [IX_Платежи_ExecutedJournalEntryId] ON [Платежи] ([ExecutedJournalEntryId]);
            CREATE INDEX [IX_Платежи_UnitId] ON [Платежи] ([UnitId]);
            """);
    }

    /// <summary>Откат: схемные колонки/таблицы не удаляем.</summary>
    protected override void Down(MigrationBuilder миграция) {
    }
}
