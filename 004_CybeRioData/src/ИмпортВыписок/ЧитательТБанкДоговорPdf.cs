/*
 * Reads a debit-card contract statement from PDF lines of positioned words in one pass,
 * classifying each line by its prefix. Header and balance lines give the account, the period and
 * the balances. Bullet lines give document totals, "Операции по карте" opens a card section, and
 * table headers move the x-coordinate column boundaries. A row that matches the date pattern
 * starts an operation, and later lines whose words all sit in the description column extend it.
 * The open operation is held in one variable and flushed by Завершить into the list and the last
 * card's tallies. The result is then converted and reconciled against the file totals and per-card
 * totals.
 */
namespace CybeRio.Data.ИмпортВыписок;

using CybeRio.Core;
using System.Text.RegularExpressions;

/// <summary>
/// Выписка по договору дебетовой карты Т‑Банка в формате PDF.
///
/// Карта к счёту в файле может быть не одна. Сверка — по всему счёту и по каждой
/// карте отдельно тоже.
///
/// Отмена оплаты или возврат — отдельная операция с обратным знаком.
/// </summary>
public sealed partial class ЧитательТБанкДоговорPdf : IЧитательВыпискиPdf
{
    public string Банк => "Т-Банк (PDF)";

    /// <summary>
    /// Both phrases must appear in the opening text of the document.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("Выписка по договору") && начало.Contains("Операции по карте");

    /// <summary>
    /// знаков is passed through to every money parse and display.
    /// </summary>
    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        DateOnly? dtС = null;
        DateOnly? dtПо = null;
        long? входящий = null;
        long? исходящий = null;
        long? поступления = null;
        long? расходы = null;
        long? кэшбэк = null;
        var замечания = new List<string>();
        var операции = new List<Строчка>();
        var карты = new List<(string Карта, long? Итог, long Покупки, long Отмены)>();
        // Default x boundaries are used until header lines supply measured positions.
        var границаОписания = 200d;
        var границаСуммы = 400d;
        var границаВВалютеСчёта = 480d;
        Строчка? текущая = null;
        var номерИтога = 0;

        foreach (var страница in страницы)
        {
            // Flushing at each page start keeps lines on a new page from extending an operation
            // begun on the previous page.
            Завершить(операции, ref текущая, карты);
            foreach (var строка in страница)
            {
                var т = строка.Текст;
                if (счёт.Length == 0 && т.StartsWith("Выписка по договору"))
                {
                    // Prefers the number after "№"; otherwise every digit in the line is
                    // concatenated.
                    var номер = Regex.Match(т, @"№\s*(\d+)");
                    счёт = номер.Success ? номер.Groups[1].Value : new string([.. т.Where(char.IsDigit)]);
                }
                else if (т.StartsWith("Баланс на "))
                {
                    var м = БалансРегекс().Match(т);
                    if (м.Success)
                    {
                        var дата = ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value);
                        // The first balance line sets the period start and opening balance; each
                        // later one overwrites the end and closing balance, so the last one wins.
                        if (++номерИтога == 1)
                        {
                            dtС = дата;
                            входящий = ПомощникВыписок.Деньги(м.Groups[2].Value, знаков);
                        }
                        else
                        {
                            dtПо = дата;
                            исходящий = ПомощникВыписок.Деньги(м.Groups[2].Value, знаков);
                        }
                    }
                }
                else if (т.StartsWith("• Поступления"))
                {
                    поступления = СуммаВСтроке(т, знаков);
                }
                else if (т.StartsWith("• Расходы"))
                {
                    расходы = СуммаВСтроке(т, знаков);
                }
                else if (т.StartsWith("• Кэшбэк"))
                {
                    кэшбэк = СуммаВСтроке(т, знаков);
                }
                else if (т.StartsWith("Операции по карте"))
                {
                    Завершить(операции, ref текущая, карты);
                    // The card label is the first word containing "****", or empty; operations
                    // flushed from here on are tallied against this new entry.
                    var карта = строка.Слова.FirstOrDefault(сл => сл.Текст.Contains("****"))?.Текст ?? string.Empty;
                    карты.Add((карта, null, 0, 0));
                }
                else if (т.StartsWith("Расходы:") && карты.Count > 0)
                {
                    var последняя = карты[^1];
                    // A card's expense total is recorded only after a card section has begun.
                    карты[^1] = последняя with { Итог = СуммаВСтроке(т, знаков) };
                }
                else if (т.StartsWith("Дата и время") || т.StartsWith("Дата "))
                {
                    Завершить(операции, ref текущая, карты);
                    var суммой = строка.Слова.Where(сл => сл.Текст == "Сумма").ToList();
                    // В валюте операции и в валюте счёта.
                    if (суммой.Count >= 2)
                    {
                        // Each boundary sits 30 units left of its "Сумма" heading, e.g. headings
                        // at 420 and 500 give 390 and 470.
                        границаСуммы = суммой[0].Лево - 30;
                        границаВВалютеСчёта = суммой[1].Лево - 30;
                    }
                }
                else if (т.StartsWith("операции ") && т.Contains("Описание"))
                {
                    var описание = строка.Слова.FirstOrDefault(сл => сл.Текст == "Описание");
                    if (описание != null)
                    {
                        // The description column starts 5 units left of the "Описание" heading.
                        границаОписания = описание.Лево - 5;
                    }
                }
                else if (РядРегекс().Match(т) is { Success: true } ряд)
                {
                    // A row needs a date, an optional time, and a second date followed by a space.
                    Завершить(операции, ref текущая, карты);
                    // Returns null for an unparsable row, so its continuation lines are then
                    // ignored.
                    текущая = НачатьСтрочку(строка, ряд, границаОписания, границаСуммы, границаВВалютеСчёта, знаков, замечания);
                }
                else if (текущая != null && строка.Слова.Count > 0
                    && строка.Слова.All(сл => сл.Лево >= границаОписания && сл.Лево < границаСуммы))
                {
                    // Continuation lines count only if every word lies between the description and
                    // amount boundaries, so lines carrying amounts never extend a description.
                    текущая.Описание.AddRange(строка.Слова.Select(сл => сл.Текст));
                }
            }
        }
        // Flushes the operation still open at the end of the last page.
        Завершить(операции, ref текущая, карты);

        var список = операции.Select(о => Собрать(о, счёт)).ToList();
        var сверки = new List<string>();
        // Итоги документа — по всему счёту, все карты сразу. Отмены оплаты вычитаются
        // и из поступлений, и из расходов; кэшбэк — только из поступлений.
        var поступального = список.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        // Expenses are summed as a positive number.
        var расходыБыло = -список.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        // Cancellations are positive operations whose description starts with one of the phrases
        // in ОтменаОплаты.
        var отмены = список.Where(о => о.Сумма > 0 && ОтменаОплаты(о.Описание)).Sum(о => о.Сумма);
        // E.g. incoming 10 000, cashback 200 and cancellations 300 are compared against a file
        // total of 9 500.
        Сверка(сверки, замечания, "Поступления", поступального - (кэшбэк ?? 0) - отмены, поступления, знаков);
        Сверка(сверки, замечания, "Расходы", расходыБыло - отмены, расходы, знаков);
        // Cards without a parsed "Расходы:" total are not reconciled.
        foreach (var (карта, итог, покупки, отменыПоКарте) in карты)
        {
            if (итог != null)
            {
                Сверка(сверки, замечания, "Расходы по карте " + карта, покупки - отменыПоКарте, итог, знаков);
            }
        }

        // The closing balance is kept only when opening plus the sum of all operations equals it;
        // if either balance is missing it stays null.
        var результат = new РазобраннаяВыписка(Банк, счёт, dtС, dtПо, список, сверки, замечания)
        {
            ВходящийОстаток = входящий,
            ИсходящийОстаток = входящий + список.Sum(о => о.Сумма) == исходящий ? исходящий : null,
        };
        return результат;
    }

    /// <summary>
    /// Repeated calls are harmless because the open operation is cleared at the end. With no card
    /// section yet, the operation is listed but not tallied.
    /// </summary>
    private static void Завершить(List<Строчка> операции, ref Строчка? текущая, List<(string Карта, long? Итог, long Покупки, long Отмены)> карты)
    {
        if (текущая == null)
        {
            return;
        }
        операции.Add(текущая);
        if (карты.Count > 0)
        {
            var карта = карты[^1];
            if (текущая.Сумма < 0)
            {
                // Negative amounts add their absolute value to the card's purchases.
                карты[^1] = карта with { Покупки = карта.Покупки - текущая.Сумма };
            }
            else if (ОтменаОплаты(string.Join(" ", текущая.Описание)))
            {
                // A positive amount counts as a cancellation only if its description matches;
                // other incoming money is not tallied per card.
                карты[^1] = карта with { Отмены = карта.Отмены + текущая.Сумма };
            }
        }
        текущая = null;
    }

    /// <summary>Отмена или возврат по операции — приходит отдельной операцией с плюсом.</summary>
    private static bool ОтменаОплаты(string описание) =>
        описание.StartsWith("Отмена операции") || описание.StartsWith("Возврат средств по операции");

    /// <summary>
    /// The account-currency amount is taken from words right of the last boundary and the
    /// operation-currency amount from the column before it.
    /// </summary>
    private static Строчка? НачатьСтрочку(СтрокаPdf строка, Match ряд, double границаОписания, double границаСуммы, double границаВВалютеСчёта, int знаков, List<string> замечания)
    {
        var дата = ПомощникВыписок.ДатаИзСтроки(ряд.Groups[1].Value);
        var сумма = Сумма(строка.Слова.Where(сл => сл.Лево >= границаВВалютеСчёта), знаков);
        var суммаВВалюте = Сумма(строка.Слова.Where(сл => сл.Лево >= границаСуммы && сл.Лево < границаВВалютеСчёта), знаков);
        if (дата == null || сумма == null)
        {
            // The note quotes at most the first 60 characters of the line.
            замечания.Add("Строка не разобралась и пропущена: «" + строка.Текст[..Math.Min(60, строка.Текст.Length)] + "»");
            return null;
        }
        var результат = new Строчка
        {
            Дата = дата.Value,
            Время = ряд.Groups[2].Value,
            Сумма = сумма.Value.Сумма,
            Описание = [.. строка.Слова.Where(сл => сл.Лево >= границаОписания && сл.Лево < границаСуммы).Select(сл => сл.Текст)],
        };
        // The operation currency is recorded only when it differs from the account currency, shown
        // as an absolute amount.
        if (суммаВВалюте is { } вВалюте && вВалюте.Валюта != сумма.Value.Валюта)
        {
            результат.ВалютаОперации = Деньги.Показать(Math.Abs(вВалюте.Сумма), знаков, нулиСкрыты: false) + " " + вВалюте.Валюта;
        }
        return результат;
    }

    /// <summary>
    /// The sign defaults to negative: a "+" word or a "+" prefix makes it positive, while minus
    /// words are skipped. Number-like pieces are concatenated, e.g. "+1", "500,00", "₽" gives
    /// "1500,00", positive, in "₽". Any other word becomes the currency, so the last one wins.
    /// Returns null with no words, no digits, or an unparsable total.
    /// </summary>
    private static (long Сумма, string Валюта)? Сумма(IEnumerable<СловоPdf> слова, int знаков)
    {
        var куски = слова.Select(сл => сл.Текст).ToList();
        if (куски.Count == 0)
        {
            return null;
        }
        var знак = false;
        var валюта = string.Empty;
        var цифры = new List<string>();
        foreach (var кусок in куски)
        {
            if (кусок == "+")
            {
                знак = true;
                continue;
            }
            if (кусок == "-" || кусок == "−")
            {
                continue;
            }
            if (ЧислоРегекс().IsMatch(кусок))
            {
                цифры.Add(кусок.TrimStart('+', '-', '−'));
                if (кусок.StartsWith('+'))
                {
                    знак = true;
                }
            }
            else
            {
                валюта = кусок;
            }
        }
        if (цифры.Count == 0 || ПомощникВыписок.Деньги(string.Concat(цифры), знаков) is not { } сумма)
        {
            return null;
        }
        return (знак ? сумма : -сумма, валюта);
    }

    /// <summary>
    /// The shop is whatever follows "Оплата в "; three phrases mark the operation as a likely
    /// transfer.
    /// </summary>
    private static ОперацияВыписки Собрать(Строчка о, string счёт)
    {
        var описание = string.Join(" ", о.Описание).Trim();
        var магазин = описание.StartsWith("Оплата в ") ? описание["Оплата в ".Length..].Trim() : string.Empty;
        var операция = new ОперацияВыписки(о.Дата, о.Время, о.Сумма, описание, счёт)
        {
            ТорговаяТочка = магазин,
            ВалютаОперации = о.ВалютаОперации,
            ПохожеНаПеревод = описание.StartsWith("Внутренний перевод") || описание.StartsWith("Перевод с договора") || описание.Contains("Перевод себе"),
        };
        // The fingerprint uses a fixed bank label plus account, date, time, amount and
        // description.
        return операция with { Отпечаток = ПомощникВыписок.Отпечаток("Т-Банк", счёт, о.Дата, о.Время, о.Сумма, описание) };
    }

    private static long? СуммаВСтроке(string текст, int знаков)
    {
        // Takes the first number with two decimals, e.g. "12 345,67" from "• Расходы 12 345,67 ₽";
        // null if none is found.
        var м = Regex.Match(текст, @"(\d[\d\s]*[.,]\d{2})");
        return м.Success ? ПомощникВыписок.Деньги(м.Groups[1].Value, знаков) : null;
    }

    /// <summary>
    /// Adds nothing when the file has no total; a mismatch adds an upper-case line and also a note.
    /// </summary>
    private static void Сверка(List<string> сверки, List<string> замечания, string имя, long поОперациям, long? изФайла, int знаков)
    {
        if (изФайла is not { } изВыписки)
        {
            return;
        }
        сверки.Add(изВыписки == поОперациям
            ? имя + " сошлись: " + Деньги.Показать(изВыписки, знаков, нулиСкрыты: false)
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {Деньги.Показать(поОперациям, знаков, нулиСкрыты: false)}, в файле {Деньги.Показать(изВыписки, знаков, нулиСкрыты: false)}");
        if (изВыписки != поОперациям)
        {
            замечания.Add($"{имя} не совпали с итогами файла — возможно, часть строк не разобралась.");
        }
    }

    /// <summary>
    /// Group 1 is the operation date, group 2 the optional time, group 3 a second date.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{2,4}) (?:(\d{2}:\d{2}) )?(\d{2}\.\d{2}\.\d{2,4}) ")]
    private static partial Regex РядРегекс();
    [GeneratedRegex(@"^Баланс на (\d{2}\.\d{2}\.\d{2,4}) (.+)$")]
    private static partial Regex БалансРегекс();
    /// <summary>
    /// A whole word that is an optionally signed number, allowing dots, commas and normal, no-break
    /// or narrow spaces.
    /// </summary>
    [GeneratedRegex(@"^[+\-−]?\d[\d.,\s\u00A0\u202F]*$")]
    private static partial Regex ЧислоРегекс();

    /// <summary>
    /// Mutable accumulator for one row; description words are collected while continuation lines
    /// arrive and joined in Собрать.
    /// </summary>
    private sealed class Строчка
    {
        public DateOnly Дата;
        public long Сумма;
        public string Время = string.Empty;
        public string ВалютаОперации = string.Empty;
        public List<string> Описание = [];
    }
}
