/*
 * Turns the text lines of a T-Bank PDF statement into statement operations. All lines of all pages
 * are read as one stream with one open operation: a row line starts a new one, and the lines after
 * it add description words until the next row. The table header's word positions set the left edge
 * of the description column and the left edge of the card-number column, and only words between
 * them are kept from continuation lines. A time is taken from the line right after a row. The sums
 * of positive and negative amounts are checked against the «Пополнения:» and «Расходы:» lines.
 */
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Т-Банк. У строки две даты подряд, сумма в валюте операции и сумма в валюте счёта со знаком.
/// Строки «Пополнения:» и «Расходы:» служат для сверки. Описание переносится на следующие
/// строки, поэтому разбираем колонками, а не словами.
/// </summary>
public sealed partial class ЧитательТБанкPdf : IЧитательВыпискиPdf
{
    public string Банк => "Т-Банк (PDF)";

    public bool Подходит(string начало)
        => начало.Contains("Справка о движении средств") && начало.Contains("ТБАНК");

    /// <summary>
    /// Two dd.MM.yyyy dates, then a signed amount and currency in the operation's currency, then a
    /// signed amount and currency in the account's currency. Amounts may contain spaces, dots and
    /// commas.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4}) (\d{2}\.\d{2}\.\d{4}) ([+-][\d\s]*[\d.,]+) " +
                    @"(\S{1,3}) ([+-][\d\s]*[\d.,]+) (\S{1,3})")]
    private static partial Regex РядРегекс();

    /// <summary>
    /// Takes the first HH:MM at the start of a line, and a second one may follow.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}:\d{2})( \d{2}:\d{2})?")]
    private static partial Regex ВремяРегекс();

    /// <summary>
    /// Matches a whole word that is only a time, so time tokens can be kept out of descriptions.
    /// </summary>
    [GeneratedRegex(@"^\d{2}:\d{2}$")]
    private static partial Regex ВремяРегекс0();

    /// <summary>
    /// Currency token: one to three characters with no digits and no spaces, such as "₽".
    /// </summary>
    [GeneratedRegex(@"^[^\d\s]{1,3}$")]
    private static partial Regex ВалютаРегекс();

    [GeneratedRegex(@"за период с (\d{2}\.\d{2}\.\d{4}) по (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();

    private sealed class Строчка
    {
        public DateOnly Дата;
        public long Сумма;
        public string Время = string.Empty;
        public string ВалютаОперации = string.Empty;
        public List<string> Описание = [];
    }

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        DateOnly? начало = null, конец = null;
        long? объявленоПриход = null, объявленоРасход = null;
        var сверки = new List<string>();
        var замечания = new List<string>();
        var операции = new List<Строчка>();

        // Until a table header is seen, 0 and double.MaxValue let every word through.
        var границаОписания = 0.0;
        var границаКарты = double.MaxValue;
        Строчка? текущая = null;
        var времяДальше = false;

        foreach (var страница in страницы)
            foreach (var строка in страница)
            {
                var текст = строка.Текст;

                // Only the first such line counts, and all of its digits are kept, with separators
                // dropped.
                if (счёт.Length == 0 && текст.StartsWith("Номер лицевого счета:"))
                    счёт = new string(текст.Where(char.IsDigit).ToArray());

                var период = ПериодРегекс().Match(текст);
                if (период.Success)
                {
                    начало = ПомощникВыписок.ДатаИзСтроки(период.Groups[1].Value);
                    конец = ПомощникВыписок.ДатаИзСтроки(период.Groups[2].Value);
                }

                // Both edges sit 5 units left of their header words, and the last «Номер» is used
                // as the card column.
                if (текст.Contains("Сумма операции") && текст.Contains("Описание"))
                {
                    var сл = строка.Слова.FirstOrDefault(с => с.Текст == "Описание");
                    if (сл is not null)
                        границаОписания = сл.Лево - 5;
                    var карта = строка.Слова.LastOrDefault(с => с.Текст == "Номер");
                    if (карта is not null)
                        границаКарты = карта.Лево - 5;
                    continue;
                }

                if (текст.Contains("Пополнения:"))
                    объявленоПриход = СуммаВСтроке(текст, знаков);
                if (текст.Contains("Расходы:"))
                    объявленоРасход = СуммаВСтроке(текст, знаков);

                // A service line ends the wait for a time line.
                if (Служебная(текст))
                {
                    времяДальше = false;
                    continue;
                }

                var ряд = РядРегекс().Match(текст);
                if (ряд.Success)
                {
                    // The previous operation is stored first. If the new row fails to parse,
                    // текущая becomes null and the lines after it are ignored until the next row.
                    Добавить(операции, текущая, счёт, замечания);
                    текущая = НачатьСтрочку(строка, ряд, границаКарты, знаков, замечания);
                    времяДальше = текущая is not null;
                    continue;
                }

                if (текущая is null)
                    continue;

                // Время идёт под датами, на строке сразу после разобранной, поэтому берём следующую.
                if (времяДальше && ВремяРегекс().Match(текст) is { Success: true } м)
                {
                    текущая.Время = м.Groups[1].Value;
                    времяДальше = false;
                    // A time line can also carry description words. Time tokens are kept out by
                    // ВремяРегекс0.
                    ДописатьОписание(текущая, строка, границаОписания, границаКарты);
                    continue;
                }

                ДописатьОписание(текущая, строка, границаОписания, границаКарты);
            }

        // Stores the operation still open at the end of the stream.
        Добавить(операции, текущая, счёт, замечания);

        var все = операции.Select(о => Собрать(о, счёт)).ToList();

        var приход = все.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        // Negative amounts are summed and the sign flipped, so the outflows compare as a positive
        // number with «Расходы:».
        var расход = -все.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        Сверка(сверки, замечания, "Пополнения", приход, объявленоПриход, знаков);
        Сверка(сверки, замечания, "Расходы", расход, объявленоРасход, знаков);

        return new РазобраннаяВыписка(Банк, счёт, начало, конец, все, сверки, замечания);
    }

    private static Строчка? НачатьСтрочку(СтрокаPdf строка, Match ряд, double границаКарты,
        int знаков, List<string> замечания)
    {
        var дата = ПомощникВыписок.ДатаИзСтроки(ряд.Groups[1].Value);
        // The amount comes from group 5, the account-currency column.
        var сумма = ПомощникВыписок.Деньги(ряд.Groups[5].Value, знаков);
        if (дата is null || сумма is null)
        {
            замечания.Add("Строка не разобралась и пропущена: «"
                          + строка.Текст[..Math.Min(60, строка.Текст.Length)] + "»");
            return null;
        }

        var текущая = new Строчка { Дата = дата.Value, Сумма = сумма.Value };

        // Валюту операции запоминаем, только если она отличается от валюты счёта.
        if (ряд.Groups[4].Value != ряд.Groups[6].Value)
            текущая.ВалютаОперации = ряд.Groups[3].Value + " " + ряд.Groups[4].Value;

        // После второй валюты идёт описание. Всё правее границы карты — номер карты, его
        // пропускаем.
        var надо = false;
        // Any word that matches the currency pattern counts. For "-1 500,00 ₽ -1 500,00 ₽ Оплата в
        // X", the words "-1" and "500,00" contain digits, so the second "₽" is the marker and the
        // description starts at «Оплата».
        var встречено = 0;
        foreach (var сл in строка.Слова)
        {
            if (!надо)
            {
                if (ВалютаРегекс().IsMatch(сл.Текст))
                    if (++встречено == 2)
                        надо = true;
                continue;
            }
            // Words at or right of the card edge are dropped, and word order is kept.
            if (сл.Лево < границаКарты)
                текущая.Описание.Add(сл.Текст);
        }
        return текущая;
    }

    private static void ДописатьОписание(Строчка строчка, СтрокаPdf строка,
        double границаОписания, double границаКарты)
    {
        // Keeps words from the description edge up to the card edge, leaving out words that are
        // only a time.
        foreach (var сл in строка.Слова)
            if (сл.Лево >= границаОписания && сл.Лево < границаКарты
                                           && !ВремяРегекс0().IsMatch(сл.Текст))
                строчка.Описание.Add(сл.Текст);
    }

    private static void Добавить(List<Строчка> операции, Строчка? строчка, string счёт,
        List<string> замечания)
    {
        // A null operation, from a failed row or from no row yet, is skipped.
        if (строчка is not null)
            операции.Add(строчка);
    }

    private static ОперацияВыписки Собрать(Строчка о, string счёт)
    {
        var описание = string.Join(" ", о.Описание).Trim();
        // The merchant is whatever follows the «Оплата в » prefix, otherwise empty.
        var точка = описание.StartsWith("Оплата в ")
            ? описание["Оплата в ".Length..].Trim()
            : string.Empty;

        return new ОперацияВыписки(о.Дата, о.Время, о.Сумма, описание, счёт)
        {
            ТорговаяТочка = точка,
            ВалютаОперации = о.ВалютаОперации,
            ПохожеНаПеревод = описание.Contains("Перевод себе") || описание.Contains("Внутренний перевод"),
            Отпечаток = ПомощникВыписок.Отпечаток("Т-Банк", счёт, о.Дата, о.Время, о.Сумма, описание),
        };
    }

    /// <summary>
    /// «<c>Пополнения: 4 операции на сумму 11&nbsp;654,57 ₽</c>» и «<c>Расходы: 23 операции на
    /// сумму 292 762,87 ₽</c>» — берётся сумма с копейками через запятую.
    /// </summary>
    private static long? СуммаВСтроке(string текст, int знаков)
    {
        // Takes the first run of digits and whitespace that ends in a comma and two digits. In
        // "сумму 11 654,57" the match may start with the space before "11".
        var m = Regex.Match(текст, @"([\d\s]+,\d{2})");
        return m.Success ? ПомощникВыписок.Деньги(m.Groups[1].Value, знаков) : null;
    }

    /// <summary>
    /// Does nothing when the file had no total for this side. A mismatch adds both a reconciliation
    /// line and a remark.
    /// </summary>
    private static void Сверка(List<string> сверки, List<string> замечания, string имя,
        long поОперациям, long? изФайла, int знаков)
    {
        if (изФайла is not { } вФайле)
            return;

        сверки.Add(вФайле == поОперациям
            ? имя + " сошлись: " + Деньги.Показать(вФайле, знаков)
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {Деньги.Показать(поОперациям, знаков)}, в файле {Деньги.Показать(вФайле, знаков)}");
        if (вФайле != поОперациям)
            замечания.Add(имя + " не совпали с итогами файла — возможно, часть строк не разобралась.");
    }

    /// <summary>
    /// The last pattern drops bare numbers of one to four digits.
    /// </summary>
    private static bool Служебная(string текст)
        => текст.Contains("АО «ТБанк»")
           || текст.Contains("БИК ")
           || текст.Contains("Движение средств")
           || текст.Contains("Дата и время")
           || текст.Contains("операции списания")
           || текст.Contains("С уважением")
           || текст.Contains("Руководитель")
           || текст.Contains("Бэк-офис")
           || текст.Contains("универсальная лицензия")
           || Regex.IsMatch(текст, @"^\d{1,4}$");
}
