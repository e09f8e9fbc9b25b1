/*
 * Reads, parses, builds and saves the feed's column layout as a single settings row. The row holds
 * a comma-separated list of column keys, each with an optional "=width", followed by a marker.
 * Прочитать fetches the row and passes its value to Разобрать, which drops bad keys and widths,
 * fills in missing columns, and moves an old default order to the current one. Собрать always
 * appends the marker, so a layout it saved is never reordered on a later read. Записать stores an
 * empty string when the layout is the default one, and skips saving when the value has not
 * changed.
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>Куда встала колонка ленты и какая она сейчас.</summary>
/// <param name="Колонка">Кто стоит в раскладке.</param>
/// <param name="Ширина">Ширина колонки; пусто — из коробки.</param>
public sealed record МестоКолонки(КолонкаЛенты Колонка, double? Ширина);

/// <summary>Раскладка ленты: в какой порядок и с какой шириной встали колонки.</summary>
public static class РаскладкаЛенты
{
    /// <summary>Знак раскладки в таблице настроек.</summary>
    public const string Ключ = "интерфейс.лента.раскладка";

    /// <summary>Пометка, что раскладка записана уже при новом коробочном порядке.</summary>
    public const string ПометкаНовогоПорядка = "порядок1211";

    /// <summary>Коробочная ширина колонки, пока её не тронули.</summary>
    /// <returns>0, если коробка не подшивает ширину.</returns>
    public static double ШиринаИзКоробки(КолонкаЛенты колонка) => колонка switch
    {
        КолонкаЛенты.Проект => 140,
        КолонкаЛенты.Где => 150,
        КолонкаЛенты.Счёт => 120,
        КолонкаЛенты.Кто => 110,
        КолонкаЛенты.Кому => 140,
        КолонкаЛенты.Расход => 108,
        КолонкаЛенты.Доход => 108,
        КолонкаЛенты.Остаток => 112,
        _ => 0,
    };

    /// <summary>Как колонка подписана в шапке ленты.</summary>
    public static string Имя(КолонкаЛенты колонка) => колонка switch
    {
        КолонкаЛенты.Статья => "Статья",
        КолонкаЛенты.Проект => "Проект",
        КолонкаЛенты.Где => "Где",
        КолонкаЛенты.Счёт => "Счёт",
        КолонкаЛенты.Кто => "Кто",
        КолонкаЛенты.Кому => "Кому / от кого",
        КолонкаЛенты.Расход => "Расход",
        КолонкаЛенты.Доход => "Доход",
        КолонкаЛенты.Остаток => "Остаток",
        _ => "Примечание",
    };

    /// <summary>Раскладка, записанная в базе.</summary>
    public static IReadOnlyList<МестоКолонки> Прочитать(КонтекстБазы база)
        => Разобрать(база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение);

    /// <summary>Раскладка из строки настройки.</summary>
    public static IReadOnlyList<МестоКолонки> Разобрать(string? значение)
    {
        var места = new List<МестоКолонки>();
        var новыйПорядок = false;
        // A null or empty value yields no parts; the filling loop below then rebuilds exactly the
        // Коробка order with default widths.
        foreach (var часть in (значение ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // The split stops at the first '=', so "кому=140" gives a key and a width, while a
            // bare "кому" gives a one-element array.
            var разобр = часть.Split('=', 2);
            // The marker is matched case-insensitively wherever it appears, not only at the end.
            if (разобр[0].Equals(ПометкаНовогоПорядка, StringComparison.OrdinalIgnoreCase)) { новыйПорядок = true; continue; }
            if (!ПоКлючу(разобр[0], out var колонка)) continue;
            // The first occurrence of a column wins; a later duplicate and its width are ignored.
            if (места.Any(м => м.Колонка == колонка)) continue;
            // A width is kept only if it is present, parses as an invariant float and is above
            // zero; "0", "-5" or "abc" give null, which means the default width.
            double? ширина = разобр.Length == 2
                && double.TryParse(разобр[1], System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var громада) && громада > 0
                    ? громада : (double?)null;
            места.Add(new МестоКолонки(колонка, ширина));
        }
        // Each missing column is inserted right after its predecessor in Коробка. Because the loop
        // runs in that order, the predecessor is always already present. Example: "расход,статья"
        // gives [Расход, Статья]; Доход is then inserted after Расход, giving [Расход, Доход,
        // Статья], and so on.
        for (var к = 0; к < Коробка.Count; к++)
        {
            var колонка = Коробка[к];
            if (!места.Any(м => м.Колонка == колонка))
            {
                var после = к == 0 ? -1 : места.FindIndex(м => м.Колонка == Коробка[к - 1]);
                места.Insert(после + 1, new МестоКолонки(колонка, null));
            }
        }
        // This check runs only after gaps are filled, so the list holds every Коробка column and
        // First always finds a match; each column keeps its width.
        if (!новыйПорядок && места.Select(м => м.Колонка).SequenceEqual(КоробкаДо1211))
            места = Коробка.Select(к => места.First(м => м.Колонка == к)).ToList();
        return места;
    }

    /// <summary>Строка, в которой раскладка записывается: порядок и ширины.</summary>
    public static string Собрать(IEnumerable<МестоКолонки> места)
        => string.Join(',', места
            .Select(м => м.Ширина is { } громада ? $"{Ключом(м.Колонка)}={громада.ToString("0", System.Globalization.CultureInfo.InvariantCulture)}" : Ключом(м.Колонка))
            .Append(ПометкаНовогоПорядка));

    /// <summary>Записывает раскладку в таблице настроек.</summary>
    public static void Записать(КонтекстБазы база, IReadOnlyList<МестоКолонки> места)
    {
        // The default order with no widths counts as empty, and Разобрать turns "" back into that
        // same order, so nothing is lost.
        var пусто = места.Count == Коробка.Count && места.All(м => м.Ширина is null)
                    && места.Select(м => м.Колонка).SequenceEqual(Коробка);
        var значение = пусто ? string.Empty : Собрать(места);
        // This query is tracked, unlike the read, so the assignment below is saved by SaveChanges.
        var найденная = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // When no row exists, the check fails and a row is added, even if its value is empty.
        if (найденная?.Значение == значение) return;
        if (найденная is null) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else найденная.Значение = значение;
        база.SaveChanges();
    }

    /// <summary>
    /// Собрать writes these lowercase keys, and ПоКлючу reads them back.
    /// </summary>
    private static string Ключом(КолонкаЛенты колонка) => колонка switch
    {
        КолонкаЛенты.Статья => "статья",
        КолонкаЛенты.Проект => "проект",
        КолонкаЛенты.Где => "где",
        КолонкаЛенты.Счёт => "счёт",
        КолонкаЛенты.Кто => "кто",
        КолонкаЛенты.Кому => "кому",
        КолонкаЛенты.Расход => "расход",
        КолонкаЛенты.Доход => "доход",
        КолонкаЛенты.Остаток => "остаток",
        _ => "примечание",
    };

    private static bool ПоКлючу(string ключ, out КолонкаЛенты колонка)
    {
        // The key is lowercased, and "счет" without ё is also accepted. On false the out value is
        // just a filler, and the caller skips the part.
        switch (ключ.ToLowerInvariant())
        {
            case "статья": колонка = КолонкаЛенты.Статья; return true;
            case "проект": колонка = КолонкаЛенты.Проект; return true;
            case "где": колонка = КолонкаЛенты.Где; return true;
            case "счёт" or "счет": колонка = КолонкаЛенты.Счёт; return true;
            case "кто": колонка = КолонкаЛенты.Кто; return true;
            case "кому": колонка = КолонкаЛенты.Кому; return true;
            case "примечание": колонка = КолонкаЛенты.Примечание; return true;
            case "расход": колонка = КолонкаЛенты.Расход; return true;
            case "доход": колонка = КолонкаЛенты.Доход; return true;
            case "остаток": колонка = КолонкаЛенты.Остаток; return true;
            default: колонка = КолонкаЛенты.Статья; return false;
        }
    }

    /// <summary>Коробочный порядок колонок.</summary>
    public static readonly IReadOnlyList<КолонкаЛенты> Коробка =
    [
        КолонкаЛенты.Статья, КолонкаЛенты.Расход, КолонкаЛенты.Доход,
        КолонкаЛенты.Счёт, КолонкаЛенты.Проект, КолонкаЛенты.Где, КолонкаЛенты.Кто, КолонкаЛенты.Кому,
        КолонкаЛенты.Примечание, КолонкаЛенты.Остаток,
    ];

    /// <summary>Коробочный порядок колонок до новой коробки.</summary>
    public static readonly IReadOnlyList<КолонкаЛенты> КоробкаДо1211 =
    [
        КолонкаЛенты.Статья, КолонкаЛенты.Проект, КолонкаЛенты.Где, КолонкаЛенты.Счёт,
        КолонкаЛенты.Кто, КолонкаЛенты.Кому, КолонкаЛенты.Примечание,
        КолонкаЛенты.Расход, КолонкаЛенты.Доход, КолонкаЛенты.Остаток,
    ];
}
