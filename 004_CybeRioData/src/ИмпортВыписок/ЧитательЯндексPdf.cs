/*
 * Reads a bank account statement PDF as one flat list of text lines across all pages and walks
 * them as a small state machine. Header lines supply the account number, period, owner name,
 * balances and totals. Each table row opens a draft operation and closes the previous one.
 * Following lines add description text or the time to the draft. Closing a draft turns it into an
 * operation. The operations are then reconciled against the header totals and balances.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка по договору банковского счета из Яндекс Банка.
/// Две даты в строке — дата операции и дата проводки.
/// </summary>
public sealed partial class ЧитательЯндексPdf : IЧитательВыпискиPdf
{
    private const string Покупка = "Оплата товаров и услуг";

    public string Банк => "Яндекс Банк (PDF)";

    public bool Подходит(string начало) =>
        начало.Contains("Яндекс Банк") && начало.Contains("Выписка по договору");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        List<string> строки = страницы.SelectMany(с => с).Select(с => с.Текст).ToList();
        (DateOnly Дата, DateOnly Проведено, long Сумма, string Карта, List<string> Части, string Время)? черновик = null;
        string счёт = string.Empty, имяВладельца = string.Empty;
        DateOnly? начало = null, конец = null;
        // The header totals are kept so they can be compared with sums computed from the parsed
        // operations.
        long? входящий = null, исходящий = null, шапкаПриход = null, шапкаРасход = null;
        List<string> замечания = [];
        List<ОперацияВыписки> операции = [];

        // Builds an operation from the current draft. Because the draft is cleared first, repeated
        // calls add nothing.
        void Закрыть()
        {
            if (черновик is not { } ч) return;
            черновик = null;
            string описание = ПомощникВыписок.Сжать(string.Join(" ", ч.Части));
            // For purchases, the text after the fixed prefix becomes the merchant.
            string назначение = описание.StartsWith(Покупка, StringComparison.Ordinal)
                ? описание[Покупка.Length..].Trim()
                : string.Empty;
            if (ч.Проведено != ч.Дата)
                описание += $" (проведено {ч.Проведено:dd.MM.yyyy})";
            // A description is flagged as a transfer only when it mentions СБП together with the
            // owner's name found in the header.
            операции.Add(new ОперацияВыписки(ч.Дата, ч.Время, ч.Сумма, описание, счёт)
            {
                ПохожеНаПеревод = описание.Contains("СБП") && имяВладельца.Length > 0 && описание.Contains(имяВладельца),
                ТорговаяТочка = назначение,
                Отпечаток = ПомощникВыписок.Отпечаток("Яндекс", счёт, ч.Дата, ч.Время, ч.Сумма, описание)
            });
        }

        foreach (string строка in строки)
        {
            Match м;
            // The owner name is taken from the first matching line only.
            if (имяВладельца.Length == 0)
            {
                м = ВладелецРегекс().Match(строка);
                if (м.Success) имяВладельца = м.Groups[1].Value;
            }
            м = СчётРегекс().Match(строка);
            if (м.Success) { счёт = м.Groups[1].Value; continue; }
            м = ПериодРегекс().Match(строка);
            if (м.Success)
            {
                начало = ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value);
                конец = ПомощникВыписок.ДатаИзСтроки(м.Groups[2].Value);
                continue;
            }
            // A header line closes the open draft, so header text is never appended to an
            // operation description.
            м = ШапкаРегекс().Match(строка);
            if (м.Success)
            {
                Закрыть();
                long? сумма = ПомощникВыписок.Деньги(м.Groups[2].Value, знаков);
                switch (м.Groups[1].Value)
                {
                    case "Входящий остаток": входящий = сумма; break;
                    case "Исходящий остаток": исходящий = сумма; break;
                    case "Всего приходных операций": шапкаПриход = сумма; break;
                    // The expense total is stored as an absolute value so that it can be compared
                    // with the positive computed expense.
                    case "Всего расходных операций": шапкаРасход = сумма is long x ? Math.Abs(x) : null; break;
                }
                continue;
            }
            м = РядРегекс().Match(строка);
            // A row needs two valid dates and a parsable second amount (с2); otherwise the line
            // falls through as description text.
            if (м.Success && ПомощникВыписок.ДатаИзСтроки(м.Groups["д1"].Value) is DateOnly дата1
                         && ПомощникВыписок.ДатаИзСтроки(м.Groups["д2"].Value) is DateOnly дата2
                         && ПомощникВыписок.Деньги(м.Groups["с2"].Value, знаков) is long проведена)
            {
                Закрыть();
                черновик = (дата1, дата2, проведена, м.Groups["карта"].Value, new List<string> { м.Groups["опис"].Value }, string.Empty);
                continue;
            }
            // Lines before the first row, and service lines, are skipped.
            if (черновик is not { } ч || Служебная(строка)) continue;
            var мВремя = ВремяРегекс().Match(строка);
            // The draft is a value tuple, so the changed time must be written back. Части is a
            // list reference, so adding to it reaches the draft directly.
            if (мВремя.Success)
            {
                ч.Время = мВремя.Groups[1].Value;
                черновик = ч;
            }
            // Text before a trailing "в HH:MM" is still kept as description.
            string остаток = мВремя.Success ? строка[..мВремя.Index].TrimEnd() : строка;
            if (остаток.Length > 0) ч.Части.Add(остаток);
        }
        // Closes the last draft, which no following row would close.
        Закрыть();

        List<string> сверки = [];
        long посчитанПриход = операции.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        long посчитанРасход = -операции.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        Сверка(сверки, замечания, "Поступления", посчитанПриход, шапкаПриход, знаков);
        Сверка(сверки, замечания, "Расходы", посчитанРасход, шапкаРасход, знаков);
        // For example, an opening balance of 1000, income of 500 and expense of 200 must give a
        // closing balance of 1300.
        if (входящий is long был && исходящий is long стало)
        {
            long посчитан = был + посчитанПриход - посчитанРасход;
            сверки.Add(посчитан == стало
                ? $"Остатки сходятся: {ПомощникВыписок.Показать(был, знаков)} на начало, {ПомощникВыписок.Показать(стало, знаков)} на конец"
                : $"ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит {ПомощникВыписок.Показать(посчитан, знаков)}, в шапке {ПомощникВыписок.Показать(стало, знаков)}");
            if (посчитан != стало) замечания.Add("Итог по операциям не совпал с шапкой — возможно, часть строк не разобралась.");
        }
        if (операции.Any(о => о.Описание.Contains("(проведено ")))
            сверки.Add("Записи стоят датой операции; дата проводки, если отличается, — в описании");

        return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции, сверки, замечания)
        { ВходящийОстаток = входящий, ИсходящийОстаток = исходящий };
    }

    private static void Сверка(List<string> сверки, List<string> замечания, string имя, long поОперациям, long? изШапки, int знаков)
    {
        // When the header has no total, the check is skipped with no note.
        if (изШапки is not long в) return;
        сверки.Add(в == поОперациям
            ? $"{имя} сошлись: {ПомощникВыписок.Показать(в, знаков)}"
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {ПомощникВыписок.Показать(поОперациям, знаков)}, в шапке {ПомощникВыписок.Показать(в, знаков)}");
        if (в != поОперациям) замечания.Add($"{имя} не совпали с шапкой файла — возможно, часть строк не разобралась.");
    }

    /// <summary>
    /// Page footers, signatures and column captions are kept out of descriptions.
    /// </summary>
    private static bool Служебная(string строка) =>
        строка.StartsWith("Страница ") || строка.Contains("С уважением")
        || строка.Contains("Яндекс Банк") || строка.Contains("Начальник отдела")
        || строка.Contains("платёжным картам") || строка.StartsWith("Описание операции")
        || строка.StartsWith("операции обработки") || строка.StartsWith("МСК") || строка.StartsWith("Исх. №");

    [GeneratedRegex(@"«Банк»\), \S+ (\S+ \S+)$")] private static partial Regex ВладелецРегекс();
    /// <summary>
    /// Amount signs may be a hyphen, an en dash or a minus sign, with spaces as thousands
    /// separators.
    /// </summary>
    [GeneratedRegex(@"^(?<опис>.+?) (?<д1>\d{2}\.\d{2}\.\d{4}) (?<д2>\d{2}\.\d{2}\.\d{4}) (?:\*(?<карта>\d{4}) )?(?<с1>[+\-–−][\d ]+,\d{2}) ₽ (?<с2>[+\-–−][\d ]+,\d{2}) ₽$")] private static partial Regex РядРегекс();
    [GeneratedRegex(@"^(Входящий остаток|Исходящий остаток|Всего приходных операций|Всего расходных операций)(?: (?:на|за) \d{2}\.\d{2}\.\d{4})? ([+\-–−]?[\d ]+,\d{2}) ₽$")] private static partial Regex ШапкаРегекс();
    [GeneratedRegex(@"открыт счёт (\d{20})")] private static partial Regex СчётРегекс();
    [GeneratedRegex(@"за период с (\d{2}\.\d{2}\.\d{4}) по (\d{2}\.\d{2}\.\d{4})")] private static partial Regex ПериодРегекс();
    [GeneratedRegex(@"\bв (\d{2}:\d{2})$")] private static partial Regex ВремяРегекс();

}
