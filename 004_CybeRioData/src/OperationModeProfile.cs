using System;

namespace CybeRio.Data;

/// <summary>Треугольник режимов: оси Повторяемость × Направленность, три вершины — Сосуд, Фонтан, Камнепад.</summary>
public static class ТреугольникРежимов
{
    /// <summary>Веса трёх вершин треугольника: (Камнепад, Фонтан, Сосуд). Сумма всегда = 1.</summary>
    public static (double Камнепад, double Фонтан, double Сосуд) Веса(double повторяемость, double направленность)
    {
        // Clamping keeps every weight within 0..1; inputs outside the range count as the nearest
        // bound.
        double dir = Math.Clamp(направленность, 0, 1);
        double rep = Math.Clamp(повторяемость, 0, 1);
        // Direction alone gives the Сосуд share, and repeatability splits the remaining 1 − dir,
        // so the three always sum to 1. Example: rep 0.5 and dir 0.2 give (0.4, 0.4, 0.2).
        return ((1 - dir) * (1 - rep), (1 - dir) * rep, dir);
    }
}

/// <summary>Точка режима — признаки и веса трёх вершин треугольника.</summary>
public sealed record ТочкаРежима(
    ЧтоВРежиме Что,
    Guid? Ид,
    string Название,
    int? Год,
    int? Месяц,
    double Повторяемость,
    double Направленность,
    double Разброс,
    long Оборот,
    long Сальдо,
    int Знак)
{
    /// <summary>
    /// Each weight is recomputed from the current features, so a with-copy stays consistent.
    /// </summary>
    public double Сосуд => ТреугольникРежимов.Веса(Повторяемость, Направленность).Сосуд;
    public double Фонтан => ТреугольникРежимов.Веса(Повторяемость, Направленность).Фонтан;
    public double Камнепад => ТреугольникРежимов.Веса(Повторяемость, Направленность).Камнепад;

    /// <summary>Доминирующая вершина — главный режим.</summary>
    public Режим Главный => Сосуд >= Фонтан && Сосуд >= Камнепад ? Режим.Сосуд : (Фонтан >= Камнепад ? Режим.Фонтан : Режим.Камнепад);

    public bool ГодаДоНет { get; init; }
}
