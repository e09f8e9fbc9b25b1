/*
 * Maps a tariff zone count to zone names, a caption and a reading array, and finds the first zone
 * whose reading went down. Counts 2 and 3 get their own lists; any other count is treated as a
 * single zone.
 */
namespace CybeRio.Core;

/// <summary>Зоны тарифа счётчика: названия, подписи и показания по числу зон.</summary>
public static class ЗоныСчётчика
{
    private static readonly string[] Две = ["день", "ночь"];
    private static readonly string[] Три = ["пик", "ночь", "полупик"];

    public static IReadOnlyList<string> Названия(int зон)
        => зон switch { 2 => Две, 3 => Три, _ => [""] };

    public static string Подпись(int зон)
        => зон switch { 2 => "две — день и ночь", 3 => "три — пик, ночь, полупик", _ => "одна (однотарифный)" };

    /// <summary>
    /// Missing second and third readings become 0. For example, зон = 3 with т1 = 10, т2 = null, т3
    /// = 4 gives [10, 0, 4].
    /// </summary>
    public static decimal[] Числа(decimal т1, decimal? т2, decimal? т3, int зон)
        => зон switch { 2 => [т1, т2 ?? 0], 3 => [т1, т2 ?? 0, т3 ?? 0], _ => [т1] };

    /// <summary>Первая зона, где новое показание меньше прежнего; -1, если такой нет.</summary>
    public static int Меньше(IReadOnlyList<decimal> новое, IReadOnlyList<decimal> прежнее)
    {
        // Only indexes present in both lists are compared. For example, новое [5, 3] against
        // прежнее [4, 7] returns 1, and a longer list's extra zones are ignored.
        for (var с = 0; с < Math.Min(новое.Count, прежнее.Count); с++)
        {
            if (новое[с] < прежнее[с])
            {
                return с;
            }
        }
        return -1;
    }
}
