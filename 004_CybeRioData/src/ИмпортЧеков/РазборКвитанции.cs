/*
 * Turns the text of a printed payment receipt PDF into a parsed receipt with date, time, payment
 * amount, recipient, recipient tax number and a list of service lines, all amounts in kopecks.
 * ЭтоКвитанция decides from the raw text whether this parser applies. Разобрать walks the trimmed
 * PDF lines once in order, keeping a flag for whether it is inside the payment-details block. It
 * then pulls recipient and tax number from the joined text, checks the service total against the
 * payment amount, and records problems as messages.
 */
using System.Globalization;
using System.Text.RegularExpressions;

using CybeRio.Core;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Разбор квитанции об оплате — печатной формы, не чека.</summary>
/// <remarks>
/// Готовый документ: сумма платежа, получатель, ИНН получателя, разбивка по услугам.
/// Никаких позиций с количеством и ценой.
/// </remarks>
public static partial class РазборКвитанции
{
    // Квитанция содержит слово КВИТАНЦИЯ и сумму или детали платежа, но не является чеком по операции.
    public static bool ЭтоКвитанция(string текст)
    {
        // All three checks ignore case: the receipt word, then either payment phrase, and no
        // operation-receipt phrase.
        if (текст.Contains("КВИТАНЦИЯ", StringComparison.OrdinalIgnoreCase))
        {
            return (текст.Contains("Сумма платежа", StringComparison.OrdinalIgnoreCase)
                || текст.Contains("Детали платежа", StringComparison.OrdinalIgnoreCase))
                && !текст.Contains("Чек по операции", StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    public static РазобранныйЧек Разобрать(string путь)
        => Разобрать(ИмпортВыписок.ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static РазобранныйЧек Разобрать(List<List<ИмпортВыписок.СтрокаPdf>> страницы, string файл)
    {
        // Pages are flattened in order, so the details block and its closing total line keep their
        // sequence.
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст.Trim())
            .Where(с => с.Length > 0).ToList();

        var ошибки = new List<string>();
        var замечания = new List<string>();
        var услуги = new List<ПозицияЧека>();
        DateOnly? дата = null;
        var время = string.Empty;
        long суммаПлатежа = 0;
        long итого = 0;
        var вРазбивке = false;

        foreach (var строка in строки)
        {
            // Only the first date-time line is used, and it is consumed even if the date fails to
            // parse; the time is kept anyway.
            if (дата == null && ДатаВремя().Match(строка) is { Success: true } дт)
            {
                if (DateOnly.TryParseExact(дт.Groups[1].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var д))
                {
                    дата = д;
                }

                время = дт.Groups[2].Value;
                continue;
            }

            // The details heading starts the block where service lines are collected.
            if (строка.StartsWith("Детали платежа", StringComparison.OrdinalIgnoreCase))
            {
                вРазбивке = true;
                continue;
            }

            // Any total line closes the block, but a VAT total line does not overwrite the stored
            // total.
            if (строка.StartsWith("Итого", StringComparison.OrdinalIgnoreCase))
            {
                вРазбивке = false;
                if (!строка.Contains("НДС", StringComparison.OrdinalIgnoreCase))
                {
                    итого = Сумма(строка) ?? 0;
                }

                continue;
            }

            if (строка.StartsWith("Сумма платежа", StringComparison.OrdinalIgnoreCase))
            {
                суммаПлатежа = Сумма(строка) ?? 0;
                continue;
            }

            // Lines outside the details block are never read as services.
            if (!вРазбивке)
            {
                continue;
            }

            // For example, "Электроэнергия 1 234,56" gives the name "Электроэнергия" and 123456
            // kopecks; the item gets quantity 1 and price equal to its amount.
            if (Услуга().Match(строка) is { Success: true } у)
            {
                var имя = у.Groups["имя"].Value.Trim(' ', '.', ':');
                if (имя.Length > 0 && Число(у.Groups["сумма"].Value) is { } с)
                {
                    услуги.Add(new ПозицияЧека(имя, с, 1m, с));
                }
            }
        }

        // Если суммы платежа нет, за неё берётся «Итого» (не строка НДС).
        if (суммаПлатежа == 0)
        {
            суммаПлатежа = итого;
        }

        // Recipient and tax number are searched in the whole joined text, not line by line.
        var весь = string.Join("\n", строки);
        var получатель = Поле(Получатель(), весь);
        if (получатель.Length == 0)
        {
            получатель = Поле(Поставщик(), весь);   // иная форма той же квитанции
        }

        получатель = получатель.Trim();

        var инн = Поле(ИннПолучателя(), весь);

        // Квитанция, из которой не выбралась постатейная разбивка, всё равно отражается — одной
        // позицией на всю сумму. Молча выбрасывать её нельзя: деньги фактически потрачены, а импорт
        // завершается с нулём позиций.
        if (услуги.Count == 0 && суммаПлатежа > 0)
        {
            // The name comes from a line starting with "Услуга", or a default name when there is
            // none.
            var назначение = Поле(Услуги(), весь).Trim(' ', '-', ',');

            услуги.Add(new ПозицияЧека(
                назначение.Length > 0 ? назначение : "Платёж по квитанции",
                суммаПлатежа, 1m, суммаПлатежа));
        }

        if (услуги.Count == 0)
        {
            ошибки.Add("В квитанции не нашлось ни суммы платежа, ни разбивки по услугам.");
        }

        if (суммаПлатежа == 0)
        {
            ошибки.Add("Не нашлась сумма платежа.");
        }
        else
        {
            // When the fallback item was added, it equals the payment amount, so the check passes
            // by construction.
            var разбивка = услуги.Sum(п => п.Сумма);

            if (разбивка == суммаПлатежа)
            {
                замечания.Add($"Услуги сходятся с итогом: {Деньги.Показать(суммаПлатежа)}");
            }
            else
            {
                // Any kopeck difference is an error, reported as payment minus services.
                ошибки.Add($"Услуги дают {Деньги.Показать(разбивка)}, а сумма платежа — " +
                    $"{Деньги.Показать(суммаПлатежа)}: расхождение " +
                    $"{Деньги.Показать(суммаПлатежа - разбивка)}.");
            }
        }

        if (дата == null)
        {
            ошибки.Add("Дата квитанции не нашлась.");
        }

        // A receipt is recorded as incoming, paid entirely non-cash, with the recipient as the
        // place of payment.
        return new РазобранныйЧек(ВидЧека.Приход, получатель, инн, дата, время,
            суммаПлатежа, услуги, замечания, ошибки)
        {
            Безналичными = суммаПлатежа,
            МестоРасчётов = получатель,
            Файл = файл,
            Услуги = true,
            Документ = ВидДокумента.Квитанция,
        };
    }

    // Первая группа совпадения с образцом; пусто, если совпадения нет.
    private static string Поле(Regex образец, string весь)
    {
        var совпадение = образец.Match(весь);
        // Returns group 1 of the first match, trimmed, or an empty string.
        return совпадение.Success ? совпадение.Groups[1].Value.Trim() : string.Empty;
    }

    // Сумма — число с копейками в конце строки.
    private static long? Сумма(string строка)
        => ЧислоВКонце().Match(строка) is { Success: true } с ? Число(с.Groups[1].Value) : null;

    private static long? Число(string текст)
    {
        // Ordinary, non-breaking and narrow non-breaking spaces are removed and a comma becomes a
        // dot, so "1 234,56" parses as 1234.56 and returns 123456.
        if (decimal.TryParse(текст.Replace('\u00A0', ' ').Replace('\u202F', ' ')
            .Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var число))
        {
            return (long)Math.Round(число * 100, MidpointRounding.AwayFromZero);
        }

        return null;
    }

    /// <summary>
    /// A dd.MM.yyyy date, whitespace, then a one- or two-digit hour and minutes.
    /// </summary>
    [GeneratedRegex(@"(\d{2}\.\d{2}\.\d{4})\s+(\d{1,2}:\d{2})")]
    private static partial Regex ДатаВремя();

    /// <summary>
    /// The name is the shortest prefix before whitespace; the amount needs exactly two decimals and
    /// may use grouped thousands.
    /// </summary>
    [GeneratedRegex(@"^(?<имя>.+?)\s+(?<![\d.,])(?<сумма>-?(?:\d{1,3}(?:[ \u00A0\u202F]\d{3})+|\d+)[.,]\d{2})$")]
    private static partial Regex Услуга();

    /// <summary>
    /// The lookbehind stops a match from starting inside a longer number.
    /// </summary>
    [GeneratedRegex(@"(?<![\d.,])(-?(?:\d{1,3}(?:[ \u00A0\u202F]\d{3})+|\d+)[.,]\d{2})\s*$")]
    private static partial Regex ЧислоВКонце();

    // Получатель — или, в иной форме квитанции, поставщик.
    [GeneratedRegex(@"Получатель\s+(.+)", RegexOptions.IgnoreCase)]
    private static partial Regex Получатель();

    [GeneratedRegex(@"Поставщик\s+(.+)", RegexOptions.IgnoreCase)]
    private static partial Regex Поставщик();

    /// <summary>
    /// Only a 10 to 12 digit number after the phrase is taken.
    /// </summary>
    [GeneratedRegex(@"ИНН\s+получателя\s+(\d{10,12})", RegexOptions.IgnoreCase)]
    private static partial Regex ИннПолучателя();

    // «Услуга ...» — краткое назначение платежа.
    [GeneratedRegex(@"^Услуга\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Multiline)]
    private static partial Regex Услуги();
}
