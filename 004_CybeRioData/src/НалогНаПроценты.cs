namespace CybeRio.Data;

/// <summary>
/// НДФЛ с процентов по вкладам и накопительным счетам. Не облагается за год 1 млн ₽, умноженный на
/// наибольшую ключевую ставку Банка России в году; с превышения — 13%, а сверх порога — 15%.
/// </summary>
public static class НалогНаПроценты
{
    /// <summary>Миллион рублей в копейках.</summary>
    public const long Миллион = 1_00_000_000L;

    /// <summary>Год, с которого считается налог с процентов.</summary>
    public const int СГода = 2023;

    /// <summary>Делитель процентов ставки и перевода копеек в рубли.</summary>
    public const int НеОблагаемаяСтавкаСотых = 100;

    /// <summary>
    /// Не облагается за год: миллион рублей × наибольшая ключевая ставка года, в копейках; сама ставка;
    /// и известна ли ставка на каждый месяц года. До <see cref="СГода"/> или без ставки — пусто.
    /// </summary>
    public static (long, double, bool)? НеОблагается(int год)
    {
        if (год < 2023)
            return null;

        double? ставка = null;
        var все = true;
        for (var месяц = 1; месяц <= 12; месяц++)
        {
            // The allowance uses the highest rate seen in any month. A month without a known rate
            // marks the result as not final.
            if (БольшойМир.КлючеваяСтавка(new DateOnly(год, месяц, 1)) is { } а)
                ставка = ставка is { } р ? Math.Max(р, а) : а;
            else
                все = false;
        }

        // For a year that starts after the last known rate date and has no monthly rate, the rate
        // on that date is used.
        if (ставка is null && new DateOnly(год, 1, 1) > БольшойМир.СтавкаПо)
            ставка = БольшойМир.КлючеваяСтавка(БольшойМир.СтавкаПо);
        // With a rate of 21, 100,000,000 × 21 / 100 = 21,000,000 kopecks, which is 210,000 rubles.
        return ставка is { } с
            ? ((long, double, bool)?)((long)Math.Round(Миллион * (decimal)с / НеОблагаемаяСтавкаСотых, MidpointRounding.AwayFromZero), с, все)
            : null;
    }

    /// <summary>Порог ставки 15% за год: с 2025-го 2,4 млн ₽ вместо 5 млн. Хранится в копейках, как и сумма.</summary>
    public static long Порог(int год) => год >= 2025 ? 2_400_000_00L : 5_000_000_00L;

    /// <summary>Налог: 13% до порога и 15% с превышения, округлённый до целых рублей и выраженный в копейках.</summary>
    public static long Налог(int год, long проценты, long неОблагается)
    {
        // Interest at or below the allowance is tax-free. The clamp keeps the excess from going
        // negative.
        var превышение = Math.Max(0, проценты - неОблагается);
        if (превышение == 0 || год < СГода)
            return 0;
        var порог = Порог(год);
        // Kopecks are divided by 100 to round to whole rubles, then multiplied back. An excess of
        // 1,234,567 kopecks gives 160,493.71 kopecks, then 1,604.9371 rubles, rounded to 1,605, so
        // the result is 160,500 kopecks.
        return (long)Math.Round(
            (Math.Min(превышение, порог) * 0.13m + Math.Max(0, превышение - порог) * 0.15m) / НеОблагаемаяСтавкаСотых,
            MidpointRounding.AwayFromZero) * 100;
    }

    /// <summary>Превышает ли облагаемая сумма порог ставки 15%.</summary>
    public static bool СверхПорога(int год, long проценты, long неОблагается) =>
        проценты - неОблагается > Порог(год);

    /// <summary>
    /// Статья налога с процентов: в названии есть «налог» или «НДФЛ» и «процент» или «вклад»,
    /// но нет кредитного, ипотечного, заёмного или продажи.
    /// </summary>
    public static bool СтатьяНалога(string название)
    {
        var н = Простое(название);
        return ПроНалог(н) && ПроПроценты(н) && !Чужое(н);
    }

    /// <summary>Статья налогов: всё с корнем «налог» или «НДФЛ».</summary>
    public static bool СтатьяНалогов(string название) => ПроНалог(Простое(название));

    /// <summary>
    /// Запись — уплата налога с процентов: по статье налога с процентов либо с примечанием про вклад или
    /// депозит (без кредитного и т. п.), где налог упомянут в примечании или статья — налоговая.
    /// </summary>
    public static bool УплатаНалога(string статья, string примечание)
    {
        var п = Простое(примечание ?? string.Empty);
        return СтатьяНалога(статья)
            || ПроВклады(п) && !Чужое(п) && (ПроНалог(п) || СтатьяНалогов(статья));
    }

    /// <summary>
    /// This excludes words that contain "вклад" but do not mean a deposit.
    /// </summary>
    private static bool ПроВклады(string н) =>
        н.Contains("вклад") && !н.Contains("вкладыш") && !н.Contains("вкладк")
        || н.Contains("депозит");

    private static bool Чужое(string н) =>
        н.Contains("кредит") || н.Contains("ипотек") || н.Contains("займ")
        || н.Contains("заем") || н.Contains("продаж");

    /// <summary>
    /// Lowercasing and replacing ё with е lets "заём" match "заем".
    /// </summary>
    private static string Простое(string текст) => текст.ToLowerInvariant().Replace('ё', 'е');

    private static bool ПроНалог(string н) => н.Contains("налог") || н.Contains("ндфл");

    private static bool ПроПроценты(string н) => н.Contains("процент") || н.Contains("вклад");
}

/// <summary>
/// Налог с процентов за один год: суммы в копейках, ставка Банка России, срок уплаты и уплаченное по записям.
/// </summary>
public sealed record НалогЗаГод(
    int Год, long Проценты, long НеОблагается, double СтавкаЦБ, bool СтавкаОкончательная,
    long Налог, DateOnly Срок, bool ГодИдёт, long? УплаченоПоЗаписям);
