using System.Globalization;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Счётчики;

/// <summary>
/// Сколько разрядов у табло счётчика.
///
/// Хранится в настройках, по ключу на каждый счётчик.
/// </summary>
public static class РазрядыТабло
{
    /// Начало ключа в настройках; за ним — идентификатор счётчика.
    public const string Ключ = "счётчик.разрядов.";

    /// Наименьшее допустимое число разрядов.
    public const int Наименьшее = 3;

    /// Наибольшее допустимое число разрядов.
    public const int Наибольшее = 9;

    /// Наибольшая доля табло, которую допускает переход через ноль.
    public const decimal ДоляКрая = 0.1m;

    /// Сколько разрядов у табло. Пусто — не задано.
    public static int? Прочитать(КонтекстБазы база, Guid счётчикИд)
    {
        var ключ = Ключ + счётчикИд.ToString("N");
        // Tracked entries are checked first so an unsaved change wins over the database; a Deleted
        // entry means not set even though the row is still stored.
        foreach (var вход in база.ChangeTracker.Entries<Настройка>())
            if (вход.Entity.Ключ == ключ)
                return вход.State == EntityState.Deleted ? null : Разобрать(вход.Entity.Значение);

        return Разобрать(база.Настройки.AsNoTracking()
            .Where(н => н.Ключ == ключ).Select(н => н.Значение).FirstOrDefault());
    }

    /// Всё сразу — для таблицы счётчиков, чтобы не лезть в базу за каждым.
    public static Dictionary<Guid, int> Все(КонтекстБазы база)
    {
        var всё = new Dictionary<Guid, int>();
        var строки = база.Настройки.AsNoTracking()
            .Where(н => н.Ключ.StartsWith(Ключ))
            .Select(н => new { н.Ключ, н.Значение }).ToList();
        foreach (var строка in строки)
            if (Guid.TryParseExact(строка.Ключ[Ключ.Length..], "N", out var счётчик)
                && Разобрать(строка.Значение) is { } разрядов)
                всё[счётчик] = разрядов;

        // Несохранённые изменения — поверх того, что в базе.
        foreach (var вход in база.ChangeTracker.Entries<Настройка>())
            if (вход.Entity.Ключ.StartsWith(Ключ, StringComparison.Ordinal)
                && Guid.TryParseExact(вход.Entity.Ключ[Ключ.Length..], "N", out var счётчик))
            {
                // A deleted or unparsable tracked value hides the stored one instead of leaving
                // it.
                if (вход.State != EntityState.Deleted
                    && Разобрать(вход.Entity.Значение) is { } разрядов)
                    всё[счётчик] = разрядов;
                else
                    всё.Remove(счётчик);
            }

        return всё;
    }

    public static void Поставить(КонтекстБазы база, Guid счётчикИд, int? разрядов)
    {
        var ключ = Ключ + счётчикИд.ToString("N");
        // Local is searched first so a setting added but not yet saved is updated rather than
        // added twice.
        var настройка = база.Настройки.Local.FirstOrDefault(н => н.Ключ == ключ)
                        ?? база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (разрядов is not { } значение)
        {
            if (настройка is not null)
                база.Настройки.Remove(настройка);
            return;
        }

        // Out-of-range counts are clamped, not rejected: 12 is stored as 9, 2 as 3.
        var текст = Math.Clamp(значение, Наименьшее, Наибольшее)
            .ToString(CultureInfo.InvariantCulture);
        if (настройка is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = текст });
        else
        {
            настройка.Значение = текст;
            if (база.Entry(настройка).State == EntityState.Deleted)
                база.Entry(настройка).State = EntityState.Modified;
        }
    }

    /// Знаков в целой части.
    public static int Цифр(decimal значение)
    {
        var целая = decimal.Truncate(Math.Abs(значение));
        var цифр = 1;
        // Zero and values below 10 give 1; 999.9 gives 3.
        while (целая >= 10)
        {
            целая = decimal.Truncate(целая / 10);
            цифр++;
        }

        return цифр;
    }

    /// <summary>
    /// Расход при переходе табло через ноль: стало + 10^разрядов − было.
    ///
    /// <c>null</c>, если разрядов нет или их число вне допустимого, если показание
    /// не уменьшилось или если расход больше <see cref="ДоляКрая"/> табло.
    /// </summary>
    public static decimal? ЧерезНоль(decimal было, decimal стало, int? разрядов)
    {
        if (разрядов is not (>= Наименьшее and <= Наибольшее) || стало >= было)
            return null;

        // цена is 10^разрядов, e.g. 5 digits gives 100000.
        decimal цена = 1;
        for (var знак = 0; знак < разрядов.Value; знак++)
            цена *= 10;

        // The old reading must fit on the display.
        if (было >= цена || стало < 0)
            return null;

        var дельта = стало + цена - было;
        // Example with 5 digits: было 99950, стало 30 gives 30 + 100000 − 99950 = 80, within
        // 10000, so 80. стало 20000 gives 20050, over the limit, so null rather than a rollover.
        return дельта <= цена * ДоляКрая ? дельта : null;
    }

    /// <summary>
    /// Stored values outside 3..9 read as not set.
    /// </summary>
    private static int? Разобрать(string? значение)
        => int.TryParse(значение, NumberStyles.Integer, CultureInfo.InvariantCulture, out var число)
           && число is >= Наименьшее and <= Наибольшее
            ? число
            : null;
}
