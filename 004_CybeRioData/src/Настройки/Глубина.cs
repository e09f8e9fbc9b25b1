/*
 * Reads and writes the settings of the «Глубина» section as rows of the database's settings table.
 * The two flags (section on, explanations collapsed) share private helpers that store "1" or "0"
 * and read a missing row as false. The intent shares are kept in one row as a "code:share" list
 * joined by ";". Each write looks up the tracked row, adds, changes or removes it, and saves at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Настройки раздела «Глубина»: включён ли он в базе, свёрнуты ли пояснения и доли намерения
/// по кодам. Признаки хранятся записями со значениями «1»/«0».
/// </summary>
public static class Глубина
{
    public const string Ключ = "база.глубина";
    public const string КлючПояснений = "интерфейс.глубина.пояснения-свёрнуты";
    public const string КлючНамерения = "база.глубина.намерение";

    public static bool Включено(КонтекстБазы база) => Прочитать(база, Ключ);
    public static void Записать(КонтекстБазы база, bool включено) => Записать(база, Ключ, включено);
    public static bool ПоясненияСвёрнуты(КонтекстБазы база) => Прочитать(база, КлючПояснений);
    public static void ЗаписатьПояснения(КонтекстБазы база, bool свёрнуты) => Записать(база, КлючПояснений, свёрнуты);

    /// <summary>
    /// Доли намерения по кодам. Значение — перечень «код:доля» через «;»; куски, которые не
    /// разбираются, и доли не больше нуля пропускаются.
    /// </summary>
    public static Dictionary<Guid, int> Намерение(КонтекстБазы база)
    {
        var доли = new Dictionary<Guid, int>();
        var значение = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючНамерения)?.Значение ?? string.Empty;
        // Empty pieces are dropped and pieces are trimmed, so "a:3; ;b:2" yields two pieces. A
        // repeated code keeps its last share.
        foreach (var кусок in значение.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var сегменты = кусок.Split(':');
            if (сегменты.Length == 2 && Guid.TryParse(сегменты[0], out var код) && int.TryParse(сегменты[1], out var доля) && доля > 0)
                доли[код] = доля;
        }
        return доли;
    }

    public static void ЗаписатьНамерение(КонтекстБазы база, IReadOnlyDictionary<Guid, int> доли)
    {
        // The row is queried with tracking so that changing or removing it is saved by
        // SaveChanges.
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == КлючНамерения);
        // Only positive shares are written, so {X:3, Y:0} becomes "X:3". A null or all
        // non-positive map gives an empty string, which removes the row.
        var значение = доли is null ? string.Empty : string.Join(";", доли.Where(п => п.Value > 0).Select(п => п.Key.ToString() + ":" + п.Value));
        if (значение.Length == 0)
        {
            if (запись is not null) база.Настройки.Remove(запись);
        }
        else if (запись is null)
        {
            база.Настройки.Add(new Настройка { Ключ = КлючНамерения, Значение = значение });
        }
        else
        {
            запись.Значение = значение;
        }
        база.SaveChanges();
    }

    /// <summary>
    /// Any value other than "1", or no row at all, reads as false.
    /// </summary>
    private static bool Прочитать(КонтекстБазы база, string ключ)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение == "1";

    private static void Записать(КонтекстБазы база, string ключ, bool да)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        var значение = да ? "1" : "0";
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
