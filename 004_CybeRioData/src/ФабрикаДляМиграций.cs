/*
 * Builds a КонтекстБазы for EF Core design-time tooling, using SQLite on the file Схема.дф with
 * ОткрывательБазы.НастроитьSqlite as the provider options callback.
 */
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace CybeRio.Data;

/// <summary>Фабрика для `dotnet ef` (только во время разработки).</summary>
public sealed class ФабрикаДляМиграций : IDesignTimeDbContextFactory<КонтекстБазы>
{
    /// <summary>
    /// The tooling's аргументы are ignored, so the data source is always this fixed relative file
    /// name.
    /// </summary>
    public КонтекстБазы CreateDbContext(string[] аргументы) =>
        new(new DbContextOptionsBuilder<КонтекстБазы>()
            .UseSqlite("Data Source=Схема.дф", ОткрывательБазы.НастроитьSqlite).Options);
}
