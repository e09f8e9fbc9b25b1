/*
 * Parses a TKB PDF statement line by line across all pages. Header lines set the account, period,
 * opening and closing balances and the turnover totals. The table header fixes the left edge of
 * the purpose column, and each operation row starts a draft whose amount is credit minus debit.
 * Purpose lines found in that column either extend the last draft or wait in a tail for the next
 * one. At the end the drafts become operations, and their sums are checked against the file's
 * turnovers and balances, with any mismatch noted.
 */
using UglyToad.PdfPig;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// PDF-выписка ТКБ «Выписка из лицевого счета». Таблица: колонка «Дебет» — списание, «Кредит» —
/// зачисление; строки «Назначения», что идут под операцией, обычно относятся к следующей.
/// Суммы: «7 500.00», «-50.00».
/// </summary>
public sealed partial class ЧитательТкбPdf : IЧитательВыпискиPdf
{
    public string Банк => "ТКБ (PDF)";

    public bool Подходит(string начало) =>
        начало.Contains("ТКБ БАНК") && начало.Contains("Выписка из лицевого счета");

    // Строка операции: номер, дата, документ, счёт из 20 цифр, дебет, кредит, остаток и начало назначения.
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d+ (\d{2}\.\d{2}\.\d{4}) (\d+) (\S+) (\d{20}) ((?:\d{1,3} )*\d{1,3}\.\d{2}) ((?:\d{1,3} )*\d{1,3}\.\d{2}) (-?(?:\d{1,3} )*\d{1,3}\.\d{2})\s*(.*)$")]
    private static partial System.Text.RegularExpressions.Regex ОперацияРегекс();
    [System.Text.RegularExpressions.GeneratedRegex(@"^Счет: (\d{20})")]
    private static partial System.Text.RegularExpressions.Regex СчётРегекс();
    [System.Text.RegularExpressions.GeneratedRegex(@"^За период с: (\d{2}\.\d{2}\.\d{4}) по: (\d{2}\.\d{2}\.\d{4})")]
    private static partial System.Text.RegularExpressions.Regex ПериодРегекс();
    /// <summary>
    /// Balances may be negative and use spaces as thousands separators.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^Входящий остаток \S+ (-?[\d ]+\.\d{2})")]
    private static partial System.Text.RegularExpressions.Regex ВходящийРегекс();
    [System.Text.RegularExpressions.GeneratedRegex(@"^Исходящий остаток \S+ (-?[\d ]+\.\d{2})")]
    private static partial System.Text.RegularExpressions.Regex ИсходящийРегекс();
    /// <summary>
    /// First group is the debit turnover and the second the credit turnover, matching списано and
    /// зачислено.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^Итого обороты: ([\d ]+\.\d{2}) ([\d ]+\.\d{2})")]
    private static partial System.Text.RegularExpressions.Regex ОборотыРегекс();

    private static long? Сумма(string текст, int знаков) => ПомощникВыписок.Деньги(текст, знаков);

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        DateOnly? с = null, по = null;
        long? входящий = null, исходящий = null, списано = null, зачислено = null;
        // Stays null until the table header is seen, and until then no purpose lines are
        // collected.
        double? левоКолонки = null;
        var заметки = new List<string>();

        // Строки назначения, набранные после операции, копятся в хвосте и уходят к следующей операции.
        var черновики = new List<Черновик>();
        var хвост = new List<string>();

        foreach (var страница in страницы)
        {
            foreach (var строка in страница)
            {
                var текст = строка.Текст.Trim();
                if (текст.Length == 0) continue;
                // A later account line overwrites an earlier one, so the last one wins.
                if (СчётРегекс().Match(текст) is { Success: true } с2) { счёт = с2.Groups[1].Value; continue; }
                if (ПериодРегекс().Match(текст) is { Success: true } п)
                {
                    с = ПомощникВыписок.ДатаИзСтроки(п.Groups[1].Value);
                    по = ПомощникВыписок.ДатаИзСтроки(п.Groups[2].Value);
                    continue;
                }
                if (ВходящийРегекс().Match(текст) is { Success: true } вх) { входящий = Сумма(вх.Groups[1].Value, знаков); continue; }
                if (ИсходящийРегекс().Match(текст) is { Success: true } ис) { исходящий = Сумма(ис.Groups[1].Value, знаков); continue; }
                if (ОборотыРегекс().Match(текст) is { Success: true } об)
                {
                    списано = Сумма(об.Groups[1].Value, знаков);
                    зачислено = Сумма(об.Groups[2].Value, знаков);
                    continue;
                }
                // Строки итогов в операции не берутся; накопленный хвост дописывается к последней операции.
                if (текст.StartsWith("Итого ") || текст.StartsWith("Всего документов"))
                {
                    Дописать(черновики, хвост);
                    continue;
                }
                // Колонку «Назначение» считаем от её шапки.
                var шапка = строка.Слова.FirstOrDefault(сл => сл.Текст.StartsWith("Назначение"));
                if (шапка is not null && текст.Contains("Дебет"))
                {
                    var остаток = строка.Слова.FirstOrDefault(сл => сл.Текст.StartsWith("Остаток"));
                    // With «Остаток» at 400 and «Назначение» at 500 the edge is 450. Without
                    // «Остаток» it is 60 units left of the header.
                    левоКолонки = остаток is null ? шапка.Лево - 60 : (остаток.Лево + шапка.Лево) / 2;
                    continue;
                }
                var м = ОперацияРегекс().Match(текст);
                if (м.Success)
                {
                    // A debit or credit that fails to parse counts as zero. A debit of 7 500.00
                    // with a credit of 0.00 gives a negative amount of 7 500.00.
                    var дебет = Сумма(м.Groups[5].Value, знаков) ?? 0L;
                    var кредит = Сумма(м.Groups[6].Value, знаков) ?? 0L;
                    var проводка = ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value);
                    if (проводка is null)
                    {
                        заметки.Add($"Строка «{ПомощникВыписок.Кратко(текст)}»: дата не разобралась — пропущена.");
                        // Lines gathered before a skipped row are dropped, not carried over to the
                        // next operation.
                        хвост.Clear();
                        continue;
                    }
                    // The tail is copied before clearing, so the lines collected before this row
                    // open its purpose and the text on the row itself follows them.
                    var перенос = new List<string>(хвост);
                    хвост.Clear();
                    var начало = м.Groups[8].Value.Trim();
                    if (начало.Length > 0) перенос.Add(начало);
                    // Group 3 is stored as Документ and the 20-digit group 4 as Контрагент.
                    черновики.Add(new Черновик(проводка.Value, м.Groups[3].Value, м.Groups[4].Value, кредит - дебет, перенос));
                    continue;
                }
                // Прочие строки, что начинаются в колонке «Назначение»: недописанное назначение последней
                // операции продолжают, иначе копятся для следующей.
                if (левоКолонки is not { } лево || строка.Слова.Count == 0 || строка.Слова[0].Лево < лево) continue;
                // A line continues the last draft only when that draft already has purpose text,
                // nothing is waiting in the tail and НеДописано says the text is cut off.
                if (черновики.Count > 0 && черновики[^1].Назначение.Count > 0 && хвост.Count == 0 &&
                    НеДописано(черновики[^1].Назначение)) черновики[^1].Назначение.Add(текст);
                else хвост.Add(текст);
            }
        }
        // Flushes a tail left after the last page onto the final draft.
        Дописать(черновики, хвост);
        if (левоКолонки is null && черновики.Count > 0)
            заметки.Add("Шапка таблицы не нашлась — назначения платежей могли не собраться.");

        var операции = new List<ОперацияВыписки>();
        long списалось = 0, зачислилось = 0;
        foreach (var п in черновики)
        {
            // Collected lines are joined with spaces and passed through Сжать.
            var назначение = ПомощникВыписок.Сжать(string.Join(" ", п.Назначение));
            var (проводка, комментарий) = ТкбОбщее.Когда(назначение, п.Проводка);
            // Counterparty name and bank are passed empty, the draft's Контрагент is passed as the
            // side's account, and own money is passed as false.
            var описание = ТкбОбщее.Описание(назначение, string.Empty, string.Empty, п.Контрагент, false);
            // списалось sums debits as a positive number. Zero amounts fall into the credit
            // branch and add nothing.
            if (п.Сумма < 0) списалось -= п.Сумма; else зачислилось += п.Сумма;
            операции.Add(new ОперацияВыписки(проводка, комментарий, п.Сумма, описание, счёт)
            {
                ПохожеНаПеревод = ТкбОбщее.ЭтоСвоиДеньги(назначение),
                Отпечаток = ПомощникВыписок.Отпечаток("ТКБ", счёт, проводка, комментарий, п.Сумма, п.Документ),
            });
        }

        var сводка = new List<string>();
        // The check runs only when both turnovers were read from the file.
        if (списано is { } сп && зачислено is { } зачисл)
        {
            сводка.Add(сп == списалось && зачисл == зачислилось
                ? $"Обороты сошлись: списано {ПомощникВыписок.Показать(списалось, знаков)}, зачислено {ПомощникВыписок.Показать(зачислилось, знаков)}"
                : $"ОБОРОТЫ НЕ СОШЛИСЬ: по операциям списано {ПомощникВыписок.Показать(списалось, знаков)} и зачислено {ПомощникВыписок.Показать(зачислилось, знаков)}, в файле {ПомощникВыписок.Показать(сп, знаков)} и {ПомощникВыписок.Показать(зачисл, знаков)}");
            if (сп != списалось || зачисл != зачислилось)
                заметки.Add("Итоги по операциям не совпали с файлом — возможно, часть строк не разобралась.");
        }
        if (входящий is { } вх2 && исходящий is { } ис2)
        {
            // An opening balance of 1 000.00 with debits of 300.00 and credits of 50.00 should
            // close at 750.00.
            var расчётный = вх2 - списалось + зачислилось;
            сводка.Add(расчётный == ис2
                ? $"Остатки сходятся: {ПомощникВыписок.Показать(вх2, знаков)} на начало, {ПомощникВыписок.Показать(ис2, знаков)} на конец"
                : $"ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит {ПомощникВыписок.Показать(расчётный, знаков)}, в файле {ПомощникВыписок.Показать(ис2, знаков)}");
            if (расчётный != ис2)
                заметки.Add("Исходящий остаток не сошёлся с операциями — возможно, часть строк не разобралась.");
        }
        сводка.Add($"Разобрано операций: {операции.Count}. Имена получателей в PDF банк не пишет — они есть в CSV-выписке.");
        return new РазобраннаяВыписка(Банк, счёт, с, по, операции, сводка, заметки)
            { ВходящийОстаток = входящий, ИсходящийОстаток = исходящий };
    }

    /// <summary>
    /// Назначение последней операции оборвано: у покупки не нашлось времени, у СБП-перевода
    /// строка кончается на « N» или «СБП».
    /// </summary>
    private static bool НеДописано(List<string> назначение)
    {
        // For a purchase, Когда is called with a default date, and an empty time means the text is
        // incomplete. Other texts count as cut off only when they are SBP and end with « N» or
        // «СБП».
        var начало = string.Join(" ", назначение);
        return ТкбОбщее.ЭтоПокупка(начало)
            ? ТкбОбщее.Когда(начало, default).Item2.Length == 0
            : ТкбОбщее.ЭтоСбп(начало) && (начало.TrimEnd().EndsWith(" N") || начало.TrimEnd().EndsWith("СБП"));
    }

    private static void Дописать(List<Черновик> черновики, List<string> хвост)
    {
        // An empty tail changes nothing. With no drafts yet, the tail is cleared and its lines are
        // lost.
        if (хвост.Count == 0) return;
        if (черновики.Count > 0) черновики[^1].Назначение.AddRange(хвост);
        хвост.Clear();
    }

    /// <summary>
    /// Назначение is a mutable list that later lines are appended to in place while reading.
    /// </summary>
    private sealed record Черновик(DateOnly Проводка, string Документ, string Контрагент, long Сумма, List<string> Назначение);
}
