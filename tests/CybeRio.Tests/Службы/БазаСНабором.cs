/*
 * Gives each derived test class its own database in a fresh temp folder, seeded with the base set
 * on a fixed day; Dispose closes the session, then deletes the folder.
 */
using CybeRio.Data.Засев;
using CybeRio.Data.Открытие;

namespace CybeRio.Tests.Службы;

/// <summary>Новая база во временной папке с базовым набором, как её засевает мастер.</summary>
public abstract class БазаСНабором : IDisposable
{
    /// <summary>
    /// Fixed date for the seeding context, so seeded data does not depend on today.
    /// </summary>
    protected static readonly DateOnly День = new(2026, 12, 1);
    private readonly string _папка = Directory.CreateTempSubdirectory("службы-").FullName;
    protected readonly СессияБазы _сессия;

    protected БазаСНабором()
    {
        _сессия = new ОткрывательБазы().Открыть(Path.Combine(_папка, "Дом.дф"),
            new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = _сессия.СоздатьКонтекст();
        new БазовыйНабор().Засеять(new КонтекстЗасева(база, День));
        // The seed is saved here so later contexts from the same session see it.
        база.SaveChanges();
    }

    public void Dispose()
    {
        _сессия.Dispose();
        // Runs after the session is disposed, because the database file lives in this folder.
        Directory.Delete(_папка, true);
    }
}
