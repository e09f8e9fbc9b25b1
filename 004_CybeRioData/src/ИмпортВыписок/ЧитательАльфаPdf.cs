/*
 * Turns the text lines of an Alfa-Bank account statement read from PDF pages into dated
 * operations, reconciliation messages and remarks. A first pass over the opening lines picks up
 * the account number, the period and the header totals. A second pass groups PDF lines into
 * operations: each one starts at a line with a date and a code, and gathers the following
 * non-service lines until the next such line or a HOLD line. The local function Закрыть shares the
 * current group, the operation list and the credit-line counters with that loop, so it runs before
 * every new group and once more at the end. The collected sums are then checked against the header
 * through Сверка.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Читает PDF-выписку по счёту Альфа-Банка.
/// </summary>
public sealed partial class ЧитательАльфаPdf : IЧитательВыпискиPdf
{
    public string Банк => "Альфа-Банк (PDF)";

    /// <summary>
    /// Both markers must appear in the opening text. A page that has only the bank name does not
    /// qualify.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("АЛЬФА-БАНК") && начало.Contains("Выписка по счету");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        // Flattened plain text is used only for the header scan below. Operation parsing needs
        // word positions, so it works from все instead.
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст).ToList();

        string счёт = string.Empty;
        DateOnly? начало = null, конец = null;
        long? входящий = null, поступления = null, расходы = null, исходящий = null;
        var замечания = new List<string>();

        // Only the first 50 lines are searched for header data. A later line that matches the same
        // patterns is ignored.
        foreach (var строка in строки.Take(50))
        {
            if (СчётРегекс().Match(строка) is { Success: true } г)
            {
                счёт = г.Groups[1].Value; continue;
            }
            if (ПериодРегекс().Match(строка) is { Success: true } пер)
            {
                начало = ПомощникВыписок.ДатаИзСтроки(пер.Groups[1].Value);
                конец = ПомощникВыписок.ДатаИзСтроки(пер.Groups[2].Value);
                continue;
            }
            // The first two checks ran earlier, so a line holding the account number is never also
            // taken as a total line.
            if (ШапкаРегекс().Match(строка) is not { Success: true } ш)
            {
                continue;
            }
            // A header label not listed in the switch leaves every total unchanged. A total that
            // never appears stays null, and its reconciliation is then skipped.
            var сумма = ПомощникВыписок.Деньги(ш.Groups[2].Value, знаков);
            switch (ш.Groups[1].Value)
            {
                case "Входящий остаток": входящий = сумма; break;
                case "Исходящий остаток": исходящий = сумма; break;
                case "Поступления": поступления = сумма; break;
                case "Расходы": расходы = сумма; break;
            }
        }

        var операции = new List<ОперацияВыписки>();
        // These hold credit-line movements as positive magnitudes: tranches go into техПриход and
        // repayments into техРасход.
        long техПриход = 0, техРасход = 0;
        int технических = 0;

        var все = страницы.SelectMany(с => с).ToList();
        (DateOnly Дата, string Вид, List<СтрокаPdf> Строки)? текущая = null;

        // Закрываем операцию: берём самую правую сумму в рублях среди её строк.
        void Закрыть()
        {
            if (текущая is null)
            {
                return;
            }
            // текущая is cleared before any early return, so a second call with no new group does
            // nothing.
            var (дата, вид, склейка) = текущая.Value;
            текущая = null;

            (СтрокаPdf Строка, int ПервоеСлово, long Сумма, double Право)? сумма = null;
            foreach (var строкаПдф in склейка)
            {
                // The loop starts at 1 because an amount needs at least one word before "RUR".
                for (int j = 1; j < строкаПдф.Слова.Count; j++)
                {
                    if (строкаПдф.Слова[j].Текст == "RUR" && СклеитьЧисло(строкаПдф.Слова, j, знаков) is { } с)
                    {
                        // If one group holds several amounts, the "RUR" word with the largest
                        // right edge wins. Example: 100,00 RUR at Право 300 and 50,00 RUR at Право
                        // 450 yields 50,00.
                        if (сумма is null || строкаПдф.Слова[j].Право > сумма.Value.Право)
                        {
                            сумма = (строкаПдф, с.ПервоеСлово, с.Сумма, строкаПдф.Слова[j].Право);
                        }
                    }
                }
            }
            if (сумма is null)
            {
                замечания.Add($"У операции {вид} от {дата:dd.MM.yyyy} не нашлась сумма — пропущена.");
                return;
            }

            // На строке с суммой в описание идут только слова левее этой суммы.
            var пдф = сумма.Value.Строка;
            var первоеСлово = сумма.Value.ПервоеСлово;
            var слова = new List<string>();
            foreach (var строкаЭ in склейка)
            {
                foreach (var словоЭ in строкаЭ.Слова)
                {
                    // Words are compared by left edge with the first word of the number, so the
                    // sign and the thousands groups are dropped too, not only the final piece.
                    if (строкаЭ == пдф && словоЭ.Лево >= пдф.Слова[первоеСлово].Лево)
                    {
                        continue;
                    }
                    слова.Add(словоЭ.Текст);
                }
            }
            string весь = Regex.Replace(string.Join(" ", слова).Trim(), @"\s+", " ");

            // «Предоставление транша» и «Погашение ОД» — движения по кредитной линии:
            // в операции не идут, но учитываются в сверках.
            if (весь.Contains("Предоставление транша") || весь.Contains("Погашение ОД"))
            {
                технических++;
                // A zero sum falls through to the repayment branch and adds nothing. A sum of -500
                // adds 500 to техРасход.
                if (сумма.Value.Сумма > 0)
                {
                    техПриход += сумма.Value.Сумма;
                    return;
                }
                техРасход -= сумма.Value.Сумма;
                return;
            }

            string описание = весь;
            DateOnly датаОперации = дата;
            string точка = string.Empty;
            string мсс = string.Empty;
            // For card purchases the date in the text replaces the posting date, and the
            // description is rebuilt from the card digits, the point of sale and the address.
            if (КартаРегекс().Match(весь) is { Success: true } картаM)
            {
                if (ПомощникВыписок.ДатаИзСтроки(картаM.Groups["дата"].Value) is { } д)
                {
                    датаОперации = д;
                }
                // The place is split on backslashes. With "A\B\C\D MCC5411", the point is "D", the
                // MCC is "5411" and the address is "C", because there are at least four pieces.
                var места = картаM.Groups["место"].Value.Trim().Split('\\');
                string торгТочка = места[^1].Trim();
                if (МссРегекс().Match(торгТочка) is { Success: true } мссM)
                {
                    мсс = мссM.Groups[1].Value;
                    торгТочка = торгТочка[..мссM.Index].TrimEnd();
                }
                точка = торгТочка;
                string адрес = места.Length >= 4 ? места[2].Trim() : string.Empty;
                string проведено = датаОперации != дата ? $" (проведено {дата:dd.MM.yyyy})" : string.Empty;
                описание = "Операция по карте *" + картаM.Groups["карта"].Value + ": " + точка +
                    (адрес.Length > 0 ? ", " + адрес : string.Empty) + проведено;
            }

            bool похожНаПеревод = описание.Contains("Внутрибанковский перевод между счетами");
            операции.Add(new ОперацияВыписки(датаОперации, string.Empty, сумма.Value.Сумма, описание, счёт)
            {
                ПохожеНаПеревод = похожНаПеревод,
                ТорговаяТочка = точка,
                Мсс = мсс,
                // По дате проводки и исходному описанию.
                Отпечаток = ПомощникВыписок.Отпечаток("Альфа", счёт, дата, вид, сумма.Value.Сумма, весь)
            });
        }

        foreach (var строка in все)
        {
            // Строка с HOLD закрывает текущую операцию: всё ниже к ней не относится.
            if (строка.Текст.StartsWith("HOLD", StringComparison.Ordinal))
            {
                Закрыть();
                continue;
            }

            // A line opens an operation only if it matches the row pattern and its first group
            // also parses as a date. Otherwise it is treated as a continuation line.
            if (РядРегекс().Match(строка.Текст) is { Success: true } м
                && ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value) is { } датаСтроки)
            {
                Закрыть();
                // Первые два слова — дата и код операции, в описание их не берём.
                var первая = new СтрокаPdf(строка.Y, строка.Слова.Skip(2).ToList());
                текущая = (датаСтроки, м.Groups[2].Value, new List<СтрокаPdf> { первая });
                continue;
            }

            // Lines before the first operation, and service text inside the table, are dropped.
            if (текущая is null || Служебная(строка.Текст))
            {
                continue;
            }
            текущая.Value.Строки.Add(строка);
        }
        // Flushes the last group. Without this call the final operation would be lost.
        Закрыть();

        // --- сверки ---
        var сверки = new List<string>();
        long приход = операции.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        long расход = -операции.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        // The header totals include credit-line movements, so those are added back before
        // comparing.
        Сверка(сверки, замечания, "Поступления", приход + техПриход, поступления, знаков);
        Сверка(сверки, замечания, "Расходы", расход + техРасход, расходы, знаков);

        if (технических > 0)
        {
            сверки.Add($"Кредитная линия: {ПомощникВыписок.Сколько(технических, "строка", "строки", "строк")} " +
                $"«транш / погашение ОД» (транши {ПомощникВыписок.Показать(техПриход, знаков)}, " +
                $"погашения {ПомощникВыписок.Показать(техРасход, знаков)}) в записи не идут — это движения банка, а не ваши");
        }
        if (операции.Any(о => о.Описание.Contains("(проведено ")))
        {
            сверки.Add("Покупки по карте стоят датой совершения; дата проводки — в описании");
        }
        if (входящий is long вх && исходящий is long исх)
        {
            // The opening balance is rolled forward by all movements, credit-line ones included.
            // Example: 1000 + 500 + 200 - 300 - 100 = 1300, which must equal the header closing
            // balance.
            long старт = вх + приход + техПриход - расход - техРасход;
            сверки.Add(старт == исх
                ? $"Остатки сходятся: {ПомощникВыписок.Показать(вх, знаков)} на начало, {ПомощникВыписок.Показать(исх, знаков)} на конец"
                : $"ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит {ПомощникВыписок.Показать(старт, знаков)}, в шапке {ПомощникВыписок.Показать(исх, знаков)}");
            if (старт != исх)
            {
                замечания.Add("Итог по операциям не совпал с шапкой — возможно, часть строк не разобралась.");
            }
        }

        // If the header closing balance is missing, the lifted arithmetic leaves ИсходящийОстаток
        // null.
        return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции, сверки, замечания)
        {
            ВходящийОстаток = входящий,
            // Исходящий остаток из шапки — без движений по кредитной линии.
            ИсходящийОстаток = исходящий - техПриход + техРасход
        };
    }

    /// <summary>
    /// Adds one message saying the totals match or differ. A mismatch also adds a remark, and a
    /// missing header value adds nothing.
    /// </summary>
    private static void Сверка(List<string> сверки, List<string> замечания, string имя, long поОперациям, long? изШапки, int знаков)
    {
        if (изШапки is null)
        {
            return;
        }
        сверки.Add(изШапки == поОперациям
            ? имя + " сошлись: " + ПомощникВыписок.Показать(изШапки.Value, знаков)
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {ПомощникВыписок.Показать(поОперациям, знаков)}, в шапке {ПомощникВыписок.Показать(изШапки.Value, знаков)}");
        if (изШапки != поОперациям)
        {
            замечания.Add(имя + " не совпали с шапкой файла — возможно, часть строк не разобралась.");
        }
    }

    /// <summary>
    /// Склеивает сумму в рублях из слов строки: «105 654,33 RUR», «-1 204 050,96 RUR».
    /// Идём влево от «RUR»: группы по три цифры, затем старшая группа.
    /// </summary>
    private static (int ПервоеСлово, long Сумма)? СклеитьЧисло(IReadOnlyList<СловоPdf> слова, int индексРур, int знаков)
    {
        // The word just before "RUR" must carry the kopecks: a signed one-to-three-digit group, or
        // exactly three digits, followed by a comma and two digits.
        int i = индексРур - 1;
        if (i < 0 || !Regex.IsMatch(слова[i].Текст, @"^-?\d{1,3},\d{2}$|^\d{3},\d{2}$"))
        {
            return null;
        }
        var куски = new List<string> { слова[i].Текст };
        bool можноВлево() => Regex.IsMatch(куски[0], @"^\d{3}(,\d{2})?$");
        // Leftward extension goes on only while the leftmost piece has exactly three digits,
        // because a shorter group must be the leading one. Example: "-1 204 050,96" takes "204"
        // here and "-1" in the step below.
        while (i - 1 >= 0 && можноВлево() && Regex.IsMatch(слова[i - 1].Текст, @"^\d{3}$"))
        {
            куски.Insert(0, слова[--i].Текст);
        }
        // Takes at most one leading group, which may carry a minus sign.
        if (i - 1 >= 0 && можноВлево() && Regex.IsMatch(слова[i - 1].Текст, @"^-?\d{1,3}$"))
        {
            куски.Insert(0, слова[--i].Текст);
        }
        if (ПомощникВыписок.Деньги(string.Join(" ", куски), знаков) is not { } с)
        {
            return null;
        }
        // i now points at the leftmost word of the number. Закрыть uses it to cut the description.
        return (i, с);
    }

    /// <summary>
    /// «Это не строка операции» — служебный текст в теле таблицы.
    /// </summary>
    private static bool Служебная(string строка) =>
        строка.Contains("Уполномоченное лицо") || строка.Contains("подпись сотрудника") ||
        строка.Contains("снятия блокировки") || строка.Contains("зарезервированная") ||
        строка.Contains("Неподтвержденн") || строка.Contains("АЛЬФА-БАНК") ||
        строка.Contains("Выписка по счету") || строка.Contains("Дата проводки") ||
        строка.Contains("в валюте счета") || строка.Contains("Дата формирования") ||
        Regex.IsMatch(строка, @"^\d{1,3}$") || // голое число («4», «44», «503»)
        Regex.IsMatch(строка, @"^[А-ЯЁ]\.[А-ЯЁ]\. [А-ЯЁ][а-яё]+$") || // подпись сотрудника
        Regex.IsMatch(строка, @"^Страница \d+ из \d+$");

    /// <summary>
    /// Date, then a code of 8–20 uppercase Latin or Cyrillic letters, digits, _ or #, then the rest
    /// of the line.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4}) ([A-ZА-Я0-9_#]{8,20}) (.*)$")]
    private static partial Regex РядРегекс();

    /// <summary>
    /// The card group is filled only for a masked number of six digits, six pluses and four digits.
    /// Any other card token leaves it empty. Both two-digit and four-digit years are accepted.
    /// </summary>
    [GeneratedRegex(@"Операция по карте: (?:\d{6}\+{6}(?<карта>\d{4})|\S+), на сумму: [\d.]+ [A-Z]{3}, дата совершения операции: (?<дата>\d{2}\.\d{2}\.\d{2,4}), место совершения операции: (?<место>.+)$")]
    private static partial Regex КартаРегекс();

    [GeneratedRegex(@"\bMCC(\d{4})\b")]
    private static partial Regex МссРегекс();

    [GeneratedRegex(@"(-?[\d\s]+,\d{2}) RUR")]
    private static partial Regex СуммаРегекс();

    /// <summary>
    /// Exactly twenty digits must follow the label.
    /// </summary>
    [GeneratedRegex(@"^Номер счета (\d{20})")]
    private static partial Regex СчётРегекс();

    [GeneratedRegex(@"За период с (\d{2}\.\d{2}\.\d{4}) по (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();

    /// <summary>
    /// The amount may include spaces between digit groups and a leading minus sign, and the line
    /// must end in "RUR".
    /// </summary>
    [GeneratedRegex(@"^(Входящий остаток|Исходящий остаток|Поступления|Расходы)\s+(-?[\d\s]+,\d{2}) RUR$")]
    private static partial Regex ШапкаРегекс();
}
