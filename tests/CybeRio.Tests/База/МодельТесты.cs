/*
 * Guards the EF Core model against drift. On a fresh base no migrations are pending, and the
 * migration snapshot matches the design-time model. Every entity type can take an inserted row and
 * return it.
 */
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace CybeRio.Tests.База;

public sealed class МодельТесты : IDisposable
{
    private readonly string _папка = Directory.CreateTempSubdirectory("модель-").FullName;

    public void Dispose() => Directory.Delete(_папка, true);

    [Fact]
    public void Миграции_дают_модель_снимка_и_каждый_набор_пишется_и_читается()
    {
        using var сессия = new ОткрывательБазы().Открыть(Path.Combine(_папка, "Пустая.дф"),
            new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = сессия.СоздатьКонтекст();
        Assert.Empty(база.Database.GetPendingMigrations());
        Assert.False(база.Database.HasPendingModelChanges());
        var снимок = база.GetService<IMigrationsAssembly>().ModelSnapshot!.Model;
        // Compares the snapshot's relational model, after runtime initialisation, with the
        // design-time model. Any difference means a model change has no migration.
        var отличия = база.GetService<IMigrationsModelDiffer>().GetDifferences(
            база.GetService<IModelRuntimeInitializer>().Initialize(снимок).GetRelationalModel(),
            база.GetService<IDesignTimeModel>().Model.GetRelationalModel());
        Assert.Empty(отличия);

        // Foreign keys are switched off so rows with default keys can be inserted without their
        // parent rows.
        база.Database.ExecuteSqlRaw("PRAGMA foreign_keys=OFF;");
        var типы = база.Model.GetEntityTypes().ToList();
        // The expected number of entity types is fixed; adding or removing a type means updating
        // it.
        Assert.Equal(58, типы.Count);
        foreach (var тип in типы)
        {
            var строка = Activator.CreateInstance(тип.ClrType)!;
            // Required properties still null are filled: strings get "", anything else gets an
            // empty byte array.
            foreach (var п in тип.GetProperties().Where(п => п.PropertyInfo is { } с && с.GetValue(строка) is null && !п.IsNullable))
                п.PropertyInfo.SetValue(строка, п.ClrType == typeof(string) ? "" : Array.Empty<byte>());
            база.Add(строка);
        }
        база.SaveChanges();
        // Clearing the tracker makes the checks below read from the database.
        база.ChangeTracker.Clear();
        foreach (var тип in типы)
        {
            // Set<T>() is called by reflection because each type is only known at run time.
            // IgnoreQueryFilters keeps query filters from hiding the inserted rows.
            var набор = (IQueryable<object>)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!
                .MakeGenericMethod(тип.ClrType).Invoke(база, null)!;
            Assert.True(набор.IgnoreQueryFilters().Any(), тип.ClrType.Name);
        }
    }
}
