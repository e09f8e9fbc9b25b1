namespace CybeRio.Data;

/// <summary>
/// Что бюджетирование заявило о текущем отрезке — сырьё для карты «заявлено / получилось».
/// </summary>
public sealed record НамерениеСмыслов(
    ОткудаНамерение Откуда,
    IReadOnlyList<ДоляСмысла> Смыслы,
    long Неразнесено,
    long ПланТрат,
    long Доход,
    bool ДоходПоПлану,
    long Запас,
    Guid? СмыслЗапаса,
    IReadOnlyList<string> Периоды,
    int СтрокПоПроектам)
{
    /// <summary>Намерения нет.</summary>
    public static НамерениеСмыслов Нет { get; } =
        new(ОткудаНамерение.Нет, [], 0, 0, 0, false, 0, null, [], 0);

    /// <summary>Намерение есть, и хотя бы у одного смысла сумма больше нуля.</summary>
    public bool Есть =>
        Откуда != ОткудаНамерение.Нет && Смыслы.Any(с => с.Сумма > 0);

    /// <summary>Цели, входящие в намерение.</summary>
    public IReadOnlyList<ЦельВНамерении> Цели { get; init; } = [];

    /// <summary>Сумма за отрезок по целям, которые входят в счёт.</summary>
    public long ЦелиЗаОтрезок => Цели.Where(ц => ц.ВСчёте).Sum(ц => ц.ЗаОтрезок);

    /// <summary>
    /// Сколько не хватает дохода на план трат вместе с целями за отрезок; считается только
    /// для намерения из бюджета, иначе ноль.
    /// </summary>
    public long НеХватает =>
        Откуда == ОткудаНамерение.Бюджет && (ПланТрат + ЦелиЗаОтрезок) > Доход ? ПланТрат + ЦелиЗаОтрезок - Доход : 0;

    /// <summary>
    /// Расхождение долей смыслов: заявленные доли против фактических, по убыванию модуля разницы.
    /// </summary>
    /// <remarks>
    /// <paramref name="наДеле"/> — фактические суммы, разложенные по смыслам.
    /// </remarks>
    public IReadOnlyList<РасхождениеСмысла> Расхождения(ДолиСмыслов наДеле)
    {
        // Negative amounts count as zero so they cannot shrink the total, and the sum is a double
        // so the shares below are fractions, not integer division.
        var заявлено = Смыслы.Sum(с => (double)Math.Max(0, с.Сумма));
        var факт = наДеле.Смыслы.Sum(с => (double)Math.Max(0, с.Сумма));
        // Without a plan or with a zero total there is nothing to divide by, so no gaps are
        // reported.
        if (!Есть || заявлено <= 0 || факт <= 0) return [];

        // Actual purpose ids must be unique, or ToDictionary throws. For example, 300 out of 1200
        // gives 0.25.
        var поИд = наДеле.Смыслы.ToDictionary(с => с.Ид, с => Math.Max(0, с.Сумма) / факт);
        // Only planned purposes are listed, and a planned purpose with no actual spending gets
        // share 0.
        return Смыслы
            .Select(с => new РасхождениеСмысла(
                с.Ид, с.Название,
                Math.Max(0, с.Сумма) / заявлено,
                поИд.GetValueOrDefault(с.Ид)))
            .OrderByDescending(р => Math.Abs(р.Разница))
            .ToList();
    }
}
