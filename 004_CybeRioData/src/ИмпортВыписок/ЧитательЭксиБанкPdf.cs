/*
 * Parses a ЭКСИ-БАНК PDF statement, supplied as text lines grouped by page, into a
 * РазобраннаяВыписка. Прочитать walks every line once as a small state machine. Header lines set
 * the owner, card, account, period, available balance and printed totals. A numbered row opens a
 * pending operation, following lines extend its description, and the local Закрыть turns it into
 * an ОперацияВыписки. Once the blocked-funds heading appears, every later row is only counted.
 * After the walk, Сверка compares the sums with the printed totals, numbering gaps are reported,
 * the period end is stretched and, when nothing is blocked, opening and closing balances are
 * derived.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Выписка ЭКСИ-БАНК из PDF.</summary>
public sealed partial class ЧитательЭксиБанкPdf : IЧитательВыпискиPdf
{
    public string Банк => "ЭКСИ-БАНК (PDF)";

    // Время операций в самой выписке — по Гринвичу; записи встают по московскому, +3 часа.
    private static readonly TimeSpan Москва = TimeSpan.FromHours(3);

    public bool Подходит(string начало) => начало.Contains("exibank.ru", StringComparison.OrdinalIgnoreCase)
                                           && начало.Contains("выписка", StringComparison.OrdinalIgnoreCase);

    // Категории банка, которые стоят в конце описания операции.
    private static readonly string[] Категории =
    [
        "Кафе и рестораны", "Одежда и обувь", "Снятие наличных", "Различные товары", "Дом и ремонт",
        "Красота и здоровье", "Переводы", "Подписки", "Пополнения", "Покупки", "Супермаркеты", "Рестораны",
        "Фастфуд", "Транспорт", "Такси", "Аптеки", "Связь", "Развлечения", "Маркетплейсы", "Путешествия",
        "Образование", "Здоровье", "Красота", "Животные", "АЗС", "Госуслуги", "Прочее"
    ];

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        // Page boundaries are dropped, and each line is passed through ПомощникВыписок.Сжать
        // before any pattern is tried.
        List<string> строки = [.. страницы.SelectMany(с => с).Select(с => ПомощникВыписок.Сжать(с.Текст))];

        string счёт = string.Empty, карта = string.Empty, имяВладельца = string.Empty;
        DateOnly? начало = null, конец = null;
        DateOnly? доступноНаДату = null;
        long? исходящийДоступный = null, поПечатиПоступлений = null, поПечатиСписаний = null;
        bool заблокированныхНет = false, токВНачале = false;
        int заблокированных = 0;
        List<ОперацияВыписки> операции = [];
        List<int> номера = [];
        List<string> пропущены = [];

        (DateOnly, string, long, List<string> )? текущая = null;
        // Закрыть turns the pending row in текущая (date, HH:mm time, amount, description lines)
        // into an operation. It does nothing when no row is pending and clears текущая first. It
        // reads счёт, карта and имяВладельца as they stand at that moment, so every place that
        // starts a new row, reaches the totals or blocked section, or ends the loop calls it
        // first.
        void Закрыть()
        {
            if (текущая is not { } тек) return;
            текущая = null;
            var (дата, время, сумма, описание) = тек;

            // Категория банка в конце описания отрезается.
            string текст = ПомощникВыписок.Сжать(string.Join(" ", описание));
            string категоря = string.Empty;
            foreach (string к in Категории)
                if (текст.Length > к.Length && текст.EndsWith(" " + к, StringComparison.Ordinal))
                {
                    категоря = к;
                    текст = текст[..(текст.Length - к.Length - 1)].TrimEnd();
                    break;
                }

            // Переводы торговой точкой не считаются.
            bool переводБезточки = категоря == "Переводы" || текст.StartsWith("Перевод", StringComparison.Ordinal);
            // ПохожеНаПеревод flags text that begins with the owner name from the card line. The
            // fingerprint keys on the account, or on the card number when no account line has been
            // seen.
            операции.Add(new ОперацияВыписки(дата, время, сумма, текст, счёт)
            {
                КатегорияБанка = категоря,
                ТорговаяТочка = переводБезточки ? string.Empty : текст,
                ПохожеНаПеревод = имяВладельца.Length > 0 && текст.StartsWith(имяВладельца, StringComparison.Ordinal),
                Отпечаток = ПомощникВыписок.Отпечаток("ЭКСИ-БАНК", счёт.Length > 0 ? счёт : карта, дата, время, сумма, текст)
            });
        }

        foreach (string строка in строки)
        {
            // Group 2 holds the two words after the first token, and group 3 holds the card
            // number; an optional bracketed word before the number is skipped.
            if (ВладелецРегекс().Match(строка) is { Success: true } вл) { имяВладельца = вл.Groups[2].Value; карта = вл.Groups[3].Value; continue; }
            if (СчётРегекс().Match(строка) is { Success: true } сч) { счёт = сч.Groups[1].Value; continue; }

            if (ДоступноРегекс().Match(строка) is { Success: true } до)
            {
                // The available balance and its date serve only to derive the closing balance
                // after the loop.
                доступноНаДату = ПомощникВыписок.ДатаИзСтроки(до.Groups[1].Value);
                исходящийДоступный = ПомощникВыписок.Деньги(до.Groups[2].Value, знаков);
                continue;
            }
            if (ПериодРегекс().Match(строка) is { Success: true } пе) { начало = ПомощникВыписок.ДатаИзСтроки(пе.Groups[1].Value); конец = ПомощникВыписок.ДатаИзСтроки(пе.Groups[2].Value); continue; }

            // Итоги выписки — для сверки с операциями.
            if (ИтогиРегекс().Match(строка) is { Success: true } ит)
            {
                // The pending operation ends here, so lines after the totals are never appended to
                // its description.
                Закрыть();
                поПечатиПоступлений = ПомощникВыписок.Деньги(ит.Groups[1].Value, знаков);
                поПечатиСписаний = ПомощникВыписок.Деньги(ит.Groups[2].Value, знаков);
                continue;
            }

            // Раздел «Заблокированные средства»: операции ещё не проведены — только считаются.
            if (строка.StartsWith("Заблокированные средства", StringComparison.OrdinalIgnoreCase)) { Закрыть(); токВНачале = true; continue; }
            // This check runs before the blocked branch, so the phrase sets заблокированныхНет to
            // true only inside the blocked section and to false anywhere before it.
            if (строка.Contains("операции отсутствуют", StringComparison.OrdinalIgnoreCase)) { заблокированныхНет = токВНачале; continue; }
            if (токВНачале)
            {
                if (НачалоРяда().IsMatch(строка)) заблокированных++;
                continue;
            }

            // Новая операция: номер, дата, время (UTC), сумма, описание.
            if (РядРегекс().Match(строка) is { Success: true } ря &&
                DateTime.TryParseExact(ря.Groups["д"].Value + " " + ря.Groups["в"].Value, "dd.MM.yyyy HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime поГринвичу))
            {
                long? суммаСтроки = ПомощникВыписок.Деньги(ря.Groups["с"].Value, знаков);
                if (суммаСтроки is { } сумма)
                {
                    Закрыть();
                    DateTime мск = поГринвичу + Москва;
                    // The pattern allows at most five digits, so int.Parse cannot overflow. The
                    // numbers feed the gap check after the loop.
                    номера.Add(int.Parse(ря.Groups["н"].Value, CultureInfo.InvariantCulture));
                    текущая = (DateOnly.FromDateTime(мск), мск.ToString("HH:mm", CultureInfo.InvariantCulture),
                        сумма, [ря.Groups["опис"].Value]);
                    continue;
                }
            }

            // Item4 is a List, so appending through the tuple copy идущая grows the pending
            // description in place. A service line, or any line with nothing pending, takes the
            // last branch and closes the operation, so a table header or page number ends a
            // description.
            if (НачалоРяда().IsMatch(строка))
            {
                Закрыть();
                пропущены.Add($"Строка не разобралась: «{строка}».");
            }
            else if (текущая is { } идущая && !Служебная(строка))
                идущая.Item4.Add(строка);
            else
                Закрыть();
        }
        Закрыть();

        List<string> замечания = [];

        // Both sums are positive: for +500, −200 and −50, сумПлюс is 500 and сумМинус is 250.
        long сумПлюс = операции.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        long сумМинус = -операции.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        // Сверка takes the remarks list first and the problems list second, so agreement messages
        // land in замечания and mismatch warnings in пропущены.
        Сверка(замечания, пропущены, "Поступления", сумПлюс, поПечатиПоступлений, знаков);
        Сверка(замечания, пропущены, "Списания", сумМинус, поПечатиСписаний, знаков);

        // Нумерация в выписке сплошная: 1..N.
        List<int> пробелы = номера.Count == 0 ? [] : Enumerable.Range(1, номера.Max()).Except(номера).ToList();
        if (пробелы.Count > 0)
            пропущены.Add($"Не разобрались операции с номерами: {string.Join(", ", пробелы.Take(10))}{(пробелы.Count > 10 ? "…" : string.Empty)}.");
        else if (номера.Count > 0)
            замечания.Add($"Нумерация сплошная: {ПомощникВыписок.Сколько(номера.Count, "операция", "операции", "операций")}");

        if (операции.Count > 0)
            замечания.Add("Время в выписке — по Гринвичу (UTC); записи встали по московскому, +3 часа");

        // Заблокированные, ещё не проведённые операции не загружаем: придут, когда станут проведёнными.
        if (заблокированных > 0)
            пропущены.Add($"Заблокировано, ещё не проведено: {ПомощникВыписок.Сколько(заблокированных, "операция", "операции", "операций")}" +
                          " — не загружены: проведёнными они придут следующей выпиской.");

        // Период продлевается до последней операции.
        if (операции.Count > 0 && конец is not null && операции.Max(о => о.Дата) > конец)
            конец = операции.Max(о => о.Дата);

        // Доступный остаток годится как остаток на конец, если заблокированных средств нет.
        long? исходящий = null;
        // A comparison with a null date is false in C#, so a missing available date or period end
        // does not block the balance; only an available date earlier than the end does. With 10
        // 000 available, credits of 500 and debits of 250, the opening balance is 10 000 − 500 +
        // 250 = 9 750.
        if (заблокированныхНет && исходящийДоступный is { } доступный && !(доступноНаДату < конец))
        {
            исходящий = доступный;
            long входящий = доступный - сумПлюс + сумМинус;
            замечания.Add($"Остаток на конец — {ПомощникВыписок.Показать(доступный, знаков)} (доступный на {доступноНаДату:dd.MM.yyyy}, заблокированных средств нет); " +
                          $"на начало по операциям выходит {ПомощникВыписок.Показать(входящий, знаков)}");
        }

        // The opening balance uses the same formula and is null whenever no closing balance was
        // derived.
        return new РазобраннаяВыписка(Банк, счёт.Length > 0 ? счёт : карта, начало, конец, операции, замечания, пропущены)
        {
            ИсходящийОстаток = исходящий,
            ВходящийОстаток = исходящий is { } и ? и - сумПлюс + сумМинус : null
        };
    }

    /// <summary>
    /// Does nothing when the statement printed no total. The absolute total must equal the
    /// operations sum exactly. The first list always gets an agreement or mismatch line, and the
    /// second gets a warning only on mismatch.
    /// </summary>
    private static void Сверка(List<string> сверки, List<string> замечания, string имя, long поОперациям, long? итог, int знаков)
    {
        if (итог is not { } вИтоге) return;
        long по = Math.Abs(вИтоге);
        сверки.Add(по == поОперациям
            ? $"{имя} сошлись с итогом выписки: {ПомощникВыписок.Показать(по, знаков)}"
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {ПомощникВыписок.Показать(поОперациям, знаков)}, в итоге выписки {ПомощникВыписок.Показать(по, знаков)}");
        if (по != поОперациям) замечания.Add($"{имя} не совпали с итогом выписки — возможно, часть строк не разобралась.");
    }

    // Строки, что не должны попасть в описание операции: шапка таблицы, номера страниц, сноска.
    private static bool Служебная(string строка) =>
        строка.StartsWith("Дата совершения", StringComparison.Ordinal) || строка.StartsWith("операции по карте", StringComparison.Ordinal)
        || строка == "№" || ИзСтраниц().IsMatch(строка) || строка.StartsWith("При несогласии", StringComparison.Ordinal);

    [GeneratedRegex(@"^(\S+) (\S+ \S+) Номер карты: (?:\(\w+\) )?(\S+)$")] private static partial Regex ВладелецРегекс();
    [GeneratedRegex(@"Номер счета: (\d{20})")] private static partial Regex СчётРегекс();
    [GeneratedRegex(@"Доступный остаток\*? на (\d{2}\.\d{2}\.\d{4}): (-?[\d .,]+) RU[RB]")] private static partial Regex ДоступноРегекс();
    [GeneratedRegex(@"Операции за период с (\d{2}\.\d{2}\.\d{4}) по (\d{2}\.\d{2}\.\d{4})")] private static partial Regex ПериодРегекс();
    [GeneratedRegex(@"Всего поступлений: \+? ?([\d .,]+) RU[RB] Всего списаний: -? ?([\d .,]+) RU[RB]")] private static partial Regex ИтогиРегекс();
    /// <summary>
    /// The amount takes +, - or the Unicode minus, spaces between digits and up to two decimals.
    /// The currency is RUR or RUB, and the description after it is optional.
    /// </summary>
    [GeneratedRegex(@"^(?<н>\d{1,5}) (?<д>\d{2}\.\d{2}\.\d{4}) (?<в>\d{2}:\d{2}:\d{2}) \(UTC\) (?<с>[+\-−]\d[\d ]*(?:[.,]\d{1,2})?) RU[RB](?: (?<опис>.+))?$")] private static partial Regex РядРегекс();
    [GeneratedRegex(@"^\d+ из \d+$")] private static partial Regex ИзСтраниц();
    /// <summary>
    /// Matches only the number-and-date prefix. It is used to count blocked rows and to flag rows
    /// that РядРегекс rejected.
    /// </summary>
    [GeneratedRegex(@"^\d{1,5} \d{2}\.\d{2}\.\d{4}\b")] private static partial Regex НачалоРяда();
}
