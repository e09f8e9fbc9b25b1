using Avalonia.Media;

namespace CybeRio.App;

/// <summary>
/// Проверяет готовый вывод палитры и, если где-то не вытянуло, подтягивает
/// виновника к нужной стороне.
/// </summary>
public static class СтражГаммы
{
    /// <summary>Пары «текст — фон» и требуемая контрастность.</summary>
    private static readonly (string Текст, string Фон, double Нужен)[] Нормы =
    [
        ("Текст",       "ФонПанели",  7.0),
        ("Текст",       "ФонОкна",    4.5),
        ("Текст",       "ФонЛенты",   7.0),
        ("Текст",       "Найдено",    4.5),
        ("ТекстТусклый","ФонПанели",  4.5),
        ("ТекстТусклый","ФонЛенты",   4.5),
        ("ТекстСлабый", "ФонПанели",  2.8),
        ("Акцент",      "ФонПанели",  4.5),
        ("Акцент",      "АкцентФон",  4.5),
        ("Приход",      "ФонЛенты",   4.5),
        ("Минус",       "ФонЛенты",   4.5),
        ("Приход",      "ФонДохода",  3.0),
        ("Минус",       "ФонРасхода", 3.0),
    ];

    /// <summary>Выправленная палитра и что именно пришлось поправить.</summary>
    public sealed record Итог(Схемы.Палитра Палитра, IReadOnlyList<string> Правки);

    /// <summary>Проверяет обе половины и возвращает их вместе со списком правок.</summary>
    public static Итог Выправить(Схемы.Палитра палитра)
    {
        var правки = new List<string>();
        // Each half is copied into a new dictionary before adjustment, so the caller's palette is
        // never modified; only the returned Итог carries the nudged colours.
        var светлая = Половина(new Dictionary<string, Color>(палитра.Светлая), false, правки, "светлая");
        var тёмная = Половина(new Dictionary<string, Color>(палитра.Тёмная), true, правки, "тёмная");
        return new Итог(new Схемы.Палитра(светлая, тёмная, палитра.Акцент), правки);
    }

    /// <summary>
    /// Подтягивает виновника к нужной стороне, пока контраст не выйдет на норму,
    /// и заносит, что сделано, в <paramref name="правки"/>.
    /// </summary>
    private static Dictionary<string, Color> Половина(
        Dictionary<string, Color> п, bool тёмная, List<string> правки, string имя)
    {
        // Norms run in table order and a text colour can appear in several pairs, so a later pair
        // may push the same key further; earlier pairs are not rechecked afterwards.
        foreach (var (Текст, Фон, Нужен) in Нормы)
        {
            int шагов = 0;
            // Each step moves HSL lightness by 0.02, lighter on the dark half and darker on the
            // light one, capped at 40 steps; a pair that still fails after the cap stays failing
            // and is reported with its step count, e.g. 40 steps reads as 80 %.
            while (Контраст(п[Текст], п[Фон]) < Нужен && шагов < 40)
            {
                var (ц, н, с) = ВыводГаммы.Hsl(п[Текст]);
                п[Текст] = ВыводГаммы.Из(ц, н,
                    тёмная ? с + 0.02 : с - 0.02);
                шагов++;
            }
            if (шагов > 0)
                правки.Add($"{имя}: {Подпись(Текст)} — {(тёмная ? "светлее" : "темнее")} на {шагов * 2} %, чтобы читался на фоне");
        }

        // Черта не входит в нормы текста, но линия, сливающаяся с панелью,
        // не видна.
        int чут = 0;
        // Same nudge for the divider, capped at 20 steps, until it reaches a contrast of 1.12
        // against the panel.
        while (Контраст(п["Черта"], п["ФонПанели"]) < 1.12 && чут < 20)
        {
            var (ц, н, с) = ВыводГаммы.Hsl(п["Черта"]);
            п["Черта"] = ВыводГаммы.Из(ц, н, тёмная ? с + 0.02 : с - 0.02);
            чут++;
        }
        if (чут > 0)
            правки.Add($"{имя}: черта заметнее");

        return п;
    }

    /// <summary>Подпись ключа палитры для отчёта — ключ не для глаз.</summary>
    private static string Подпись(string ключ) => ключ switch
    {
        "Текст" => "текст",
        "ТекстТусклый" => "тусклый текст",
        "ТекстСлабый" => "слабый текст",
        "Акцент" => "акцент",
        "Приход" => "приход",
        "Минус" => "расход",
        _ => ключ,
    };

    /// <summary>Какие нормы нарушены в половине палитры.</summary>
    public static IReadOnlyList<string> Проверить(IReadOnlyDictionary<string, Color> половина, bool тёмная)
    {
        var нарушения = new List<string>();
        foreach (var (Текст, Фон, Нужен) in Нормы)
        {
            double к = Контраст(половина[Текст], половина[Фон]);
            if (к < Нужен) нарушения.Add($"{Текст} на {Фон}: {к:0.0} < {Нужен}");
        }

        // Hue distance below 60 degrees between income and expense counts as a violation even when
        // each passes its contrast norm.
        if (РазницаОттенков(половина["Приход"], половина["Минус"]) < 60)
            нарушения.Add("приход и расход слишком похожи по оттенку");

        if (Контраст(половина["Черта"], половина["ФонПанели"]) < 1.12)
            нарушения.Add("черта не видна на панели");

        // Пилюля выходного на ленте должна быть заметной.
        double мера(Color цвет) => Схемы.Светлота(цвет);
        // The weekend pill must differ from the strip by at least 10 in lightness: brighter than
        // the strip on the dark half, darker on the light half.
        if (тёмная
            ? мера(Схемы.ПилюляВыходного(половина)) - мера(половина["ФонЛенты"]) < 10
            : мера(половина["ФонЛенты"]) - мера(Схемы.ПилюляВыходного(половина)) < 10)
            нарушения.Add("пилюля выходного сливается с лентой");

        return нарушения;
    }

    /// <summary>WCAG-контраст между цветами, в диапазоне от 1 до 21.</summary>
    public static double Контраст(Color а, Color б)
    {
        double я1 = Яркость(а), я2 = Яркость(б);
        // The 0.05 offset keeps the ratio finite for pure black; black on white gives
        // (1.05)/(0.05) = 21.
        return (Math.Max(я1, я2) + 0.05) / (Math.Min(я1, я2) + 0.05);
    }

    /// <summary>
    /// Насколько первый цвет отстоит от второго по оттенку, в градусах окружности.
    /// </summary>
    public static double РазницаОттенков(Color а, Color б)
    {
        // Hue wraps around the circle, so 350 and 10 degrees give 340, folded to 20.
        double д = Math.Abs(ВыводГаммы.Hsl(а).Тон - ВыводГаммы.Hsl(б).Тон) % 360;
        return д > 180 ? 360 - д : д;
    }

    private static double Яркость(Color c)
    {
        static double К(byte v)
        {
            double х = v / 255.0;
            // sRGB linearisation from the WCAG relative-luminance formula; the weights below sum
            // to 1, so white has luminance 1.
            return х <= 0.03928 ? х / 12.92 : Math.Pow((х + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * К(c.R) + 0.7152 * К(c.G) + 0.0722 * К(c.B);
    }
}
