using System.Globalization;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Счётчики;

/// <summary>
/// Сколько цифр до запятой на табло счётчика: число хранится в настройках базы по счётчику.
/// По нему показание, ставшее меньше прежнего, читается как переход табло через ноль.
/// </summary>
public static class РазрядыТабло
{
    public const string Ключ = "счётчик.разрядов.";

    public static int? Прочитать(КонтекстБазы база, Guid счётчикИд)
    {
        var ключ = Ключ + счётчикИд;
        var значение = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;
        return int.TryParse(значение, NumberStyles.None, CultureInfo.InvariantCulture, out var р) && р > 0 ? р : null;
    }

    public static Dictionary<Guid, int> Все(КонтекстБазы база)
    {
        var итог = new Dictionary<Guid, int>();
        foreach (var н in база.Настройки.AsNoTracking().Where(н => н.Ключ.StartsWith(Ключ)).ToList())
            if (Guid.TryParse(н.Ключ[Ключ.Length..], out var ид) && int.TryParse(н.Значение, out var р) && р > 0)
                итог[ид] = р;
        return итог;
    }

    /// <summary>Записывает число разрядов; null — убирает запись. Сохраняет вызывающий.</summary>
    public static void Поставить(КонтекстБазы база, Guid счётчикИд, int? разрядов)
    {
        var ключ = Ключ + счётчикИд;
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (разрядов is not > 0)
        {
            if (запись is not null) база.Настройки.Remove(запись);
            return;
        }
        var значение = разрядов.Value.ToString(CultureInfo.InvariantCulture);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
    }

    /// <summary>Цифр в целой части числа (у нуля — одна).</summary>
    public static int Цифр(decimal число)
    {
        var целое = decimal.Truncate(Math.Abs(число));
        return целое < 1 ? 1 : целое.ToString(CultureInfo.InvariantCulture).Length;
    }

    /// <summary>
    /// Расход при переходе табло через ноль: от прежнего до 10^разрядов и от нуля до нового.
    /// Без числа разрядов или когда прежнее на табло не помещается — null.
    /// </summary>
    public static decimal? ЧерезНоль(decimal было, decimal стало, int? разрядов)
    {
        if (разрядов is not > 0 || стало >= было || стало < 0 || Цифр(было) > разрядов)
            return null;
        var предел = (decimal)Math.Pow(10, разрядов.Value);
        return предел - было + стало;
    }
}
