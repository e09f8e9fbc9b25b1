/*
 * Keeps the program's view choices as settings rows in the database: removed tabs, whether only
 * the main reports show, and whether to ask about the view at login. Reads use a no-tracking
 * lookup. Writes go through Поставить, which only stages an add, update or removal. The public
 * writers then call SaveChanges once, so both keys in Записать are saved together.
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Вид программы, а не база: какие вкладки убраны и какие отчёты показывать.
/// Хранится в самой базе (строки настроек), а не на устройстве.
/// </summary>
public static class ВидПрограммы
{
    public const string КлючУбранных = "база.вид.убраны";
    public const string КлючОтчётов  = "база.вид.отчёты";
    public const string КлючСпросить = "база.вид.спросить";

    /// <summary>Вкладки простого вида.</summary>
    public static readonly IReadOnlyList<string> Просто =
        ["Статьи", "Проекты", "Справочники", "Бюджет", "Сценарии"];

    /// <summary>
    /// Removed tabs are stored as one comma-separated value; empty pieces and surrounding spaces
    /// are dropped, and a missing row gives an empty set.
    /// </summary>
    public static IReadOnlySet<string> Убраны(КонтекстБазы база)
        => (Прочитать(база, КлючУбранных) ?? string.Empty)
            .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
            .ToHashSet();

    public static bool ОсновныеОтчёты(КонтекстБазы база) => Прочитать(база, КлючОтчётов) == "основные";

    /// <summary>Спросить про вид при входе каждый раз — пока не сказали «больше не спрашивай».</summary>
    public static bool НадоСпросить(КонтекстБазы база) => Прочитать(база, КлючСпросить) == "1";

    public static void Спросить(КонтекстБазы база, bool надо) { Поставить(база, КлючСпросить, надо ? "1" : string.Empty); база.SaveChanges(); }

    public static void Записать(КонтекстБазы база, IEnumerable<string> убраны, bool основныеОтчёты)
    {
        // Distinct keeps duplicate tab names out of the stored list; an empty list becomes an
        // empty string, which deletes the row.
        Поставить(база, КлючУбранных, string.Join(",", убраны.Distinct()));
        Поставить(база, КлючОтчётов, основныеОтчёты ? "основные" : string.Empty);
        база.SaveChanges();
    }

    private static string? Прочитать(КонтекстБазы база, string ключ)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;

    private static void Поставить(КонтекстБазы база, string ключ, string значение)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // An empty value removes the row instead of storing it, so "off" and "never set" both read
        // back as a missing row. Nothing is saved here; the caller must call SaveChanges.
        if (значение.Length == 0) { if (запись is not null) база.Настройки.Remove(запись); return; }
        if (запись is null) база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else запись.Значение = значение;
    }
}
