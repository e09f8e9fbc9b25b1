namespace CybeRio.Core;

#if ПОВТОР // повтор: строится РодМеры из Enums.cs
/// <summary>Какая размерность меры — сравнимы только меры одного рода.</summary>
public enum РодМеры { Своё, Масса, Объём, Длина, Площадь }
#endif

/// <summary>Родство мер: пересчёт количества между мерами одного рода.
/// Своя мера: Род даёт Своё, Множитель — пусто.</summary>
public static class РодствоМер
{
    /// <summary>Род меры по обозначению. Сравнение без регистра и крайних пробелов; неизвестная мера — Своё.</summary>
    public static РодМеры Род(string? обозначение) =>
        обозначение is not null && Таблица.TryGetValue(обозначение.Trim(), out var мера)
            ? мера.Род
            : РодМеры.Своё;

    /// <summary>Множитель перевода количества из меры в меру; null — меры разных родов или одна из
    /// них своя.</summary>
    public static decimal? Множитель(string? из, string? в)
    {
        if (из is null || в is null) return null;
        // Surrounding spaces are trimmed before lookup, as the table keys have none.
        var a = из.Trim();
        var b = в.Trim();
        // Identical symbols give 1 before the table is consulted, even for symbols not in the
        // table; "шт" to "ШТ" gives 1.
        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return 1m;
        if (!Таблица.TryGetValue(a, out var мераИз) || !Таблица.TryGetValue(b, out var мераВ)) return null;
        // The factor is the source multiplier divided by the target multiplier. For example, "т"
        // to "кг" is 1000/1 = 1000, and "мл" to "м³" is 0.001/1000 = 0.000001.
        return мераИз.Род == мераВ.Род && мераИз.Род != РодМеры.Своё && мераВ.Множ != 0
            ? мераИз.Множ / мераВ.Множ
            : null;
    }

    /// <summary>Количество внесённой меры, пересчитанное в меру учёта; null — перевести нельзя.</summary>
    public static decimal? Перевести(decimal количество, string? из, string? в) =>
        Множитель(из, в) is { } к ? количество * к : null;

    /// <summary>Все обозначения мер с родом и множителем.</summary>
    public static IEnumerable<(string Мера, РодМеры Род, decimal Множ)> Все() =>
        Таблица.Select(пара => (пара.Key, Род: пара.Value.Род, Множ: пара.Value.Множ));

    // обозначение меры → (род, множитель к базовой единице рода: кг, л, м, м²)
    static readonly Dictionary<string, (РодМеры Род, decimal Множ)> Таблица = new(StringComparer.OrdinalIgnoreCase)
    {
        ["т"] = (РодМеры.Масса, 1000m),
        ["ц"] = (РодМеры.Масса, 100m),
        ["кг"] = (РодМеры.Масса, 1m),
        ["г"] = (РодМеры.Масса, 0.001m),
        ["мг"] = (РодМеры.Масса, 0.000001m),
        ["л"] = (РодМеры.Объём, 1m),
        ["мл"] = (РодМеры.Объём, 0.001m),
        ["м³"] = (РодМеры.Объём, 1000m),
        ["км"] = (РодМеры.Длина, 1000m),
        ["м"] = (РодМеры.Длина, 1m),
        ["см"] = (РодМеры.Длина, 0.01m),
        ["мм"] = (РодМеры.Длина, 0.001m),
        ["м²"] = (РодМеры.Площадь, 1m),
        ["га"] = (РодМеры.Площадь, 10000m),
        ["сотка"] = (РодМеры.Площадь, 100m),
    };
}
