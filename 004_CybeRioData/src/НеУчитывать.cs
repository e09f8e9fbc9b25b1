using System.Text;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>
/// Соглашение «неучитывать»: помеченные меткой операции и их строки исключаются из отчётов.
/// </summary>
public static class НеУчитывать
{
    /// <summary>Метка, исключающая запись из отчётов; регистр, ё/е, дефисы и подчёркивания не важны.</summary>
    public const string Тег = "#неучитывать";

    /// <summary>Помечено ли примечание меткой «неучитывать».</summary>
    public static bool ЕстьМетка(string? примечание)
    {
        // Text without '#' can hold no tag, so parsing is skipped; null and empty give false.
        if (string.IsNullOrEmpty(примечание) || !примечание.Contains('#')) return false;
        foreach (var тег in Хештеги.Разобрать(примечание))
            if (ЭтоМетка(тег)) return true;
        return false;
    }

    /// <summary>Исключается ли строка — меткой её примечания или примечания её записи.</summary>
    public static bool Строка(string? примечаниеЗаписи, string? примечаниеСтроки)
        => ЕстьМетка(примечаниеЗаписи) || ЕстьМетка(примечаниеСтроки);

    /// <summary>Доля суммы записи, помеченной «неучитывать»: 1 — вся запись, 0..1 — доля помеченных строк; непомеченных записей в словаре нет.</summary>
    /// <remarks>Учитываются только расходы и доходы с датой от <paramref name="с"/> до <paramref name="по"/> включительно.</remarks>
    public static Dictionary<Guid, decimal> Доли(КонтекстБазы база, DateOnly с, DateOnly по)
    {
        var итог = new Dictionary<Guid, decimal>();

        // Операции, примечание которых помечено «неучитывать», исключаются целиком.
        var операции = база.Операции.AsNoTracking()
            .Where(о => о.Дата >= с && о.Дата <= по && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                        && о.Примечание != null && о.Примечание.Contains("#"));
        // The "#" filter in the query only narrows rows; the exact tag match runs in memory
        // through ЕстьМетка.
        foreach (var о in операции.Select(о => new { о.Ид, о.Примечание }).ToList())
            if (ЕстьМетка(о.Примечание)) итог[о.Ид] = 1m;

        // Помеченные строки разбиения: доля операции — сумма помеченных строк к сумме всех её строк.
        // Нулевые доли не сохраняются.
        var строки = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Дата >= с && h.о.Дата <= по && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход)
                        && h.р.Примечание != null && h.р.Примечание.Contains("#"))
            .Select(h => new { ОперацияИд = h.р.ОперацияИд, h.р.Примечание, Сумма = h.р.Сумма }).ToList()
            .Where(р => !итог.ContainsKey(р.ОперацияИд) && ЕстьМетка(р.Примечание)).ToList();
        // Lines of entries already excluded whole were dropped above, so their share stays 1. With
        // no lines left, the totals query is skipped.
        if (строки.Count == 0) return итог;
        var ид = строки.Select(р => р.ОперацияИд).Distinct().ToList();
        var записи = база.Разбиения.AsNoTracking().Where(р => ид.Contains(р.ОперацияИд))
            .GroupBy(р => р.ОперацияИд).Select(г => new { Ид = г.Key, Сумма = г.Sum(р => р.Сумма), Строк = г.Count() })
            .ToDictionary(г => г.Ид);
        foreach (var помеченные in строки.GroupBy(р => р.ОперацияИд))
        {
            // The key is always present, because both id sets come from the same split lines.
            var запись = записи[помеченные.Key];
            long помечено = помеченные.Sum(р => р.Сумма);
            // With a positive total the share is marked over total, capped at 1: lines of 300
            // marked out of 1200 give 0.25. A zero or negative total counts as whole only when
            // every line is marked, and otherwise as nothing.
            decimal доля = запись.Сумма > 0
                ? Math.Min(1m, помечено / (decimal)запись.Сумма)
                : помеченные.Count() == запись.Строк ? 1m : 0m;
            if (доля > 0m) итог[помеченные.Key] = доля;
        }
        return итог;
    }

    /// <summary>
    /// Lowercases, drops '-' and '_' and reads 'ё' as 'е', so "#Не-Учитывать" matches the tag.
    /// </summary>
    private static bool ЭтоМетка(string тег)
    {
        var сопоставляемое = new StringBuilder(тег.Length);
        foreach (var ч in тег.ToLowerInvariant())
            if (ч is not ('-' or '_')) сопоставляемое.Append(ч == 'ё' ? 'е' : ч);
        return сопоставляемое.ToString() == Тег;
    }
}
