/*
 * Turns a utility-bill PDF, given as pages of positioned words, into a parsed receipt. Таблица
 * finds the header row holding «Д=В*Г» and records the left x of each column letter. It then
 * assigns every number in the rows below to a column by position, collecting service rows and the
 * «Всего» row. Разобрать adds Д+Е+Ж per service into receipt lines and compares that with the
 * amount due, explaining any gap as debt (an extra line) or overpayment (paid «не деньгами»).
 * Recipient, account, period and due date come from regexes over the joined text, and problems go
 * into the errors list rather than being thrown.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Разбор платёжного документа за ЖКУ с таблицей начислений по колонкам «А − Б + Д + Е + Ж».
/// Из счёта берутся услуги, месяц начислений, долг или переплата на начало месяца, сумма
/// к оплате, получатель и лицевой счёт. Опознаётся счёт по формуле «к оплате», а не по
/// названию расчётного центра.
/// </summary>
public static partial class РазборСчётаТатарстана
{
    /// <summary>
    /// Nominative month names; a month's number is its index + 1, and Период only recognises these
    /// forms, so any other word form yields month 0.
    /// </summary>
    static readonly string[] Месяцы =
    [
        "январь", "февраль", "март", "апрель", "май", "июнь",
        "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь",
    ];

    /// <summary>
    /// Prepositional forms used only in note texts, indexed by месяц − 1, so they are read only
    /// when a month was found.
    /// </summary>
    static readonly string[] МесяцыПредл =
    [
        "январе", "феврале", "марте", "апреле", "мае", "июне",
        "июле", "августе", "сентябре", "октябре", "ноябре", "декабре",
    ];

    /// <summary>
    /// И is not a header letter: Таблица gives it the position of the word matching the «к оплате»
    /// formula, so it holds the amount due.
    /// </summary>
    enum Колонка { А, Б, В, Г, Д, Е, Ж, И }

    /// <summary>
    /// One table row: the joined name text plus the raw number strings, keyed by the column each
    /// number fell into.
    /// </summary>
    sealed class Строка
    {
        public string Название = "";
        /// <summary>
        /// Values keep the PDF text with '−' turned into '-', and TryAdd keeps only the first
        /// number that lands in a column.
        /// </summary>
        public readonly Dictionary<Колонка, string> Числа = [];
        /// Единица измерения из колонок «В» или «Г» (м², Гкал, куб.м, кВт*ч). В позицию она идёт,
        /// только когда позиция выведена как «кол−во × тариф».
        public string Мера = "";

        /// <summary>
        /// Kopecks for a column, with a missing or unparsable value read as 0; callers use Есть to
        /// tell "absent" from "zero".
        /// </summary>
        public long Сумма(Колонка к) =>
            Числа.TryGetValue(к, out var t) && Копейки(t) is { } с ? с : 0;

        public bool Есть(Колонка к) => Числа.ContainsKey(к);
    }

    /// Строки названия, отстоящие от следующей строки по вертикали не меньше чем на столько,
    /// к ней не приклеиваются.
    const double ПорогПереноса = 8.6;

    /// <summary>
    /// Both conditions must hold: the formula with an ASCII hyphen between А and Б (spaces
    /// optional), and "оплат" anywhere in any case.
    /// </summary>
    public static bool ЭтоСчётТатарстана(string текст) =>
        ФормулаКОплате().IsMatch(текст) && текст.Contains("оплат", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The path is used for reading, and only the bare file name is passed on, ending up in Файл.
    /// </summary>
    public static РазобранныйЧек Разобрать(string путь) =>
        Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string файл)
    {
        List<string> заметки = [], ошибки = [];
        var услуги = new List<Строка>();
        Строка? итог = null;
        foreach (var с in страницы)
            итог ??= Таблица(с, услуги);

        // All non-empty trimmed lines of every page are joined by newlines, so the text regexes
        // can search across line and page breaks.
        var весь = string.Join("\n",
            страницы.SelectMany(с => с).Select(с => с.Текст.Trim()).Where(с => с.Length > 0));

        // Месяц начислений — из «за <месяц> <год> г.».
        var (месяц, год) = Период(весь);

        var позиции = new List<ПозицияЧека>();
        foreach (var у in услуги)
        {
            var начислено = у.Сумма(Колонка.Д);
            var коэффициент = у.Сумма(Колонка.Е);
            var перерасчёт = у.Сумма(Колонка.Ж);
            // A service's due is Д + Е + Ж in kopecks, e.g. 1500,00 + 150,00 − 200,00 gives
            // 145000.
            var сумма = начислено + коэффициент + перерасчёт;
            // Rows whose sum is zero or negative are dropped; an error is raised only when
            // something was charged and the adjustments cancelled it.
            if (сумма <= 0)
            {
                if (начислено > 0)
                    ошибки.Add($"«{у.Название}»: начислено {Д(начислено)}, к оплате по услуге ничего — в запись не вошла.");
                continue;
            }
            // The volume is a decimal and the tariff is in kopecks; either one being unparsable or
            // missing gives 0.
            var объём = Объём(у.Числа.GetValueOrDefault(Колонка.В));
            var тариф = Тариф(у.Числа.GetValueOrDefault(Колонка.Г));
            // Nonzero coefficient and recalculation amounts are appended to the name, because the
            // line's total includes them while volume × tariff does not.
            var название = у.Название + (коэффициент != 0 ? $" · повышающий коэффициент {Деньги.Показать(коэффициент, 2, true)}" : "")
                       + (перерасчёт != 0 ? $" · перерасчёт {Деньги.Показать(перерасчёт, 2, true)}" : "");
            // Цена и количество — только когда в счёте есть и объём, и тариф; иначе позиция идёт одной суммой.
            позиции.Add(объём > 0 && тариф > 0
                ? new ПозицияЧека(название, тариф, объём, сумма) { Мера = Мера(у.Мера) }
                : new ПозицияЧека(название, сумма, 1, сумма));
        }
        // Only kept lines count, so this is the positive charged total before any debt line is
        // added.
        var начисленоВсего = позиции.Sum(п => п.Сумма);

        if (услуги.Count == 0)
            ошибки.Add("В счёте не нашлась таблица услуг (колонки А–Ж и «к оплате»).");
        else if (начисленоВсего == 0)
            ошибки.Add("Не нашлось, сколько начислено за месяц.");
        else
        {
            заметки.Add($"Начислено за месяц: {Д(начисленоВсего)}.");
            // The cross-check runs only if the «Всего» row has at least one of Д/Е/Ж. A service
            // dropped for a non-positive sum but counted in «Всего» also shows up as a mismatch
            // here.
            if (итог is { } t)
            {
                if (t.Есть(Колонка.Д) || t.Есть(Колонка.Е) || t.Есть(Колонка.Ж))
                {
                    var поИтогу = t.Сумма(Колонка.Д) + t.Сумма(Колонка.Е) + t.Сумма(Колонка.Ж);
                    if (поИтогу != начисленоВсего)
                        ошибки.Add($"В строке «Всего» начислено {Д(поИтогу)}, а по строкам услуг — {Д(начисленоВсего)}: проверьте счёт.");
                }
            }
        }

        // К оплате: из строки «Всего», иначе из «Итого к оплате:», иначе сумма колонки по услугам.
        var безДолга = итог?.Есть(Колонка.А) == true ? итог.Сумма(Колонка.А) : услуги.Sum(у => у.Сумма(Колонка.А));
        // Paid this month comes from the «Всего» row when it has a Б value; otherwise it is the
        // sum of Б over all services.
        var оплачено = итог?.Есть(Колонка.Б) == true ? итог.Сумма(Колонка.Б) : услуги.Sum(у => у.Сумма(Колонка.Б));
        // Amount-due priority: И in «Всего», then «Итого к оплате: … руб» with spaces removed («6
        // 194,17» gives 619417), then the sum of И over services. It is null only when there are
        // no services and neither source gave a value.
        var кОплатеКопейки = итог?.Есть(Колонка.И) == true
            ? итог.Сумма(Колонка.И)
            : ИтогоКОплате().Match(весь) is { Success: true } m && Копейки(m.Groups[1].Value.Replace(" ", "")) is { } j
                ? j
                : услуги.Count > 0 ? услуги.Sum(у => у.Сумма(Колонка.И)) : (long?)null;
        // Колонка «А» — долг (или переплата) на начало месяца, «Б» — оплачено в этом месяце.
        var период = месяц > 0 ? $"на 1.{месяц:00}.{год}" : "на начало месяца";
        // With a payment present, the balance left to reconcile is opening balance minus paid:
        // debt 1000,00 with 1000,00 paid leaves 0, and the period label gains the month of
        // payment.
        if (оплачено != 0)
        {
            заметки.Add($"{(безДолга < 0 ? "Переплата" : "Долг")} {период} {Д(Math.Abs(безДолга))}, оплачено"
                        + (месяц > 0 ? $" в {МесяцыПредл[месяц - 1]} {год}" : "") + $" {Д(оплачено)}.");
            безДолга -= оплачено;
            период = месяц > 0 ? $"{период} с оплаченным в {МесяцыПредл[месяц - 1]}" : период;
        }

        // Расхождение начисленного и суммы к оплате объясняется долгом или переплатой, иначе это ошибка.
        var хвост = "";
        // Overpayment credited against this month's charges; it becomes Бонусами and is subtracted
        // from Безналичными.
        var безДеньги = 0L;
        // Set only in the debt case, keeping the charged total from before the debt line raises
        // the receipt total.
        long? ИтогБезДолга = null;
        // Reconciliation runs only when the amount due differs from the charges. The else-if below
        // flags a nonzero balance that the amount due ignores.
        if (кОплатеКопейки is { } кОплате && кОплате != начисленоВсего && начисленоВсего > 0)
        {
            // Debt case, e.g. charged 3000,00 and balance 500,00 give a due of 3500,00. A 500,00
            // debt line is added, the receipt total becomes 3500,00, and ИтогБезДолга keeps
            // 3000,00.
            if (безДолга > 0 && безДолга + начисленоВсего == кОплате)
            {
                // Долг прошлых месяцев идёт отдельной позицией.
                позиции.Add(new ПозицияЧека(
                    $"Долг прошлых месяцев · {период}", безДолга, 1, безДолга) { ДолгПрошлых = true });
                ИтогБезДолга = начисленоВсего;
                заметки.Add($"Начислено {Д(начисленоВсего)} + долг {период} {Д(безДолга)} = к оплате {Д(кОплате)}: "
                    + "долг — строкой «Долг прошлых месяцев».");
                начисленоВсего = кОплате;
                хвост = $" · с долгом {Д(безДолга)}";
            }
            else if (безДолга < 0
                && (кОплате == Math.Max(0, начисленоВсего + безДолга) || кОплате == начисленоВсего + безДолга))
            {
                // Переплата на начало месяца зачитывается «не деньгами».
                безДеньги = Math.Min(-безДолга, начисленоВсего);
                // The overpayment path accepts a due equal to charged + balance, either clamped at
                // 0 or raw. For example, charged 3000,00 with overpayment 500,00 and due 2500,00
                // gives безДеньги 500,00; an overpayment of 4000,00 gives безДеньги 3000,00 and
                // nothing to pay.
                if (-безДолга >= начисленоВсего)
                    заметки.Add($"Переплата {период} {Д(-безДолга)} не меньше начисленного {Д(начисленоВсего)}: платить нечего, "
                        + "всё начисленное — «не деньгами» (заплачено раньше).");
                else
                    заметки.Add($"Начислено {Д(начисленоВсего)} − переплата {период} {Д(-безДолга)} = к оплате {Д(кОплате)}: "
                        + $"со счёта — {Д(кОплате)}, переплата — «не деньгами».");
                // The tail names the leftover overpayment when it exceeds the charges, says "paid
                // in advance" on an exact match, and otherwise says it was offset.
                хвост = (-безДолга > начисленоВсего ? $" · оплачено заранее, переплата на конец {Д(-безДолга - начисленоВсего)}"
                    : -безДолга == начисленоВсего ? $" · оплачено заранее"
                    : $" · переплата {Д(-безДолга)} зачтена");
            }
            else
            {
                // Any other gap keeps the charged total as the receipt total and only shows the
                // stated due in the note.
                хвост = $" · к оплате {Д(кОплате)}";
                ошибки.Add($"К оплате {Д(кОплате)}, а начислено за месяц {Д(начисленоВсего)} — разница "
                    + "не объясняется ни долгом, ни переплатой, проверьте счёт.");
            }
        }
        else if (кОплатеКопейки is { } совпало && совпало == начисленоВсего
            && безДолга != 0 && начисленоВсего > 0)
            ошибки.Add($"{(безДолга < 0 ? "Переплата" : "Долг")} {период} {Д(Math.Abs(безДолга))}, а к оплате ровно начисленное — проверьте счёт.");

        // The recipient is searched over all lines of all pages, independently of the table.
        var (имя, инн) = Получатель(страницы);
        // Account number: the first «л/с» followed by at least five digits; it is empty when
        // absent.
        var поле = Поле(ЛицевойСчёт(), весь);
        var срок = месяц > 0 ? $"{Месяцы[месяц - 1]} {год}" : "";
        // The «Оплатить до» date wins; without it the fallback is the 10th day of the month after
        // the billing month, and there is none when no month was found.
        var оплатитьДо = Дата(Поле(ОплатитьДо(), весь))
            ?? (месяц > 0 ? new DateOnly(год, месяц, 1).AddMonths(1).AddDays(9) : (DateOnly?)null);
        if (месяц == 0)
            ошибки.Add("Месяц счёта в документе не нашёлся.");
        // The fingerprint is built only when both the account and the month were found, and
        // combines account, recipient INN, year and month.
        return new РазобранныйЧек(ВидЧека.Приход, имя, инн, оплатитьДо, "", начисленоВсего, позиции, заметки, ошибки)
        {
            Безналичными = начисленоВсего - безДеньги,
            Бонусами = безДеньги,
            ИтогБезДолга = ИтогБезДолга,
            МестоРасчётов = имя,
            Файл = файл,
            Услуги = true,
            Документ = ВидДокумента.СчётКОплате,
            Примечание = (срок.Length > 0 ? $"ЖКУ за {срок}" : "Счёт ЖКУ") + хвост,
            СвойОтпечаток = поле.Length > 0 && месяц > 0 ? $"исәп:{поле}|{инн}|{год:0000}-{месяц:00}" : null,
        };
    }

    /// Таблица услуг: колонки берутся из строки шапки «А | Б | В | Г | Д=В*Г | Е | Ж» и формулы
    /// «к оплате», числа строк раскладываются по ним. Возвращает строку «Всего», если она есть.
    static Строка? Таблица(List<СтрокаPdf> страница, List<Строка> услуги)
    {
        // The header row is the first line on the page with a word equal to «Д=В*Г» once spaces
        // are removed; a page without it contributes nothing.
        var шапка = страница.FindIndex(с => с.Слова.Any(сл => сл.Текст.Replace(" ", "") == "Д=В*Г"));
        if (шапка < 0)
            return null;

        // Column letters must be whole words in the header row; each is stored with its left x.
        var колонки = new List<(Колонка К, double Лево)>();
        foreach (var с in страница[шапка].Слова)
        {
            var к = с.Текст.Replace(" ", "") switch
            {
                "А" => Колонка.А,
                "Б" => Колонка.Б,
                "В" => Колонка.В,
                "Г" => Колонка.Г,
                "Д=В*Г" => Колонка.Д,
                "Е" => Колонка.Е,
                "Ж" => Колонка.Ж,
                _ => (Колонка?)null,
            };
            if (к is { } kk)
                колонки.Add((kk, с.Лево));
        }
        // The due column is the first word, from the header row on, whose space-free text matches
        // the formula, so the formula must sit in a single word.
        var итог = страница.Skip(шапка).SelectMany(с => с.Слова)
            .FirstOrDefault(сл => ФормулаКОплате().IsMatch(сл.Текст.Replace(" ", "")));
        if (итог != null)
            колонки.Add((Колонка.И, итог.Лево));
        // Without columns А and Д the page is not treated as a table.
        if (!колонки.Any(к => к.К == Колонка.А) || !колонки.Any(к => к.К == Колонка.Д))
            return null;
        // Sorting by left edge lets КолонкаЧисла take the last column whose left edge fits.
        колонки.Sort((а, б) => а.Лево.CompareTo(б.Лево));
        /// Число относится к последней колонке, левый край которой не правее правого края числа;
        /// 0,5 — запас на округление координат.
        Колонка? КолонкаЧисла(СловоPdf с)
        {
            // E.g. with А at 300, Б at 350 and В at 400, a number whose right edge is 372 goes to
            // Б; a number right of no column's left gives null.
            Колонка? r = null;
            foreach (var (к, лево) in колонки)
                if (лево <= с.Право + 0.5) r = к;
            return r;
        }

        // Слова левее первой колонки — название услуги.
        var границаЦены = колонки[0].Лево - 2;
        // Name lines without numbers are buffered here with the Y of the last one. Words whose
        // right edge is more than 2 left of the first column's left count as name text.
        var названиеЧасти = new List<string>();
        var строкаНазв = 0d;
        foreach (var с in страница.Skip(шапка + 1))
        {
            // Digit groups split by a space are merged first, so «6 194,17» is read as one number.
            var строка = Склеить(с.Слова);
            if (строка.Count == 0)
                continue;
            var текст = new List<string>();
            var новаяСтрока = new Строка();
            // Set by any non-numeric word in the number area outside В/Г; a number-less row with
            // it set does not feed the next name.
            var нецифр = false;
            foreach (var сл in строка)
            {
                if (сл.Право < границаЦены)
                {
                    текст.Add(сл.Текст);
                    continue;
                }
                // The sign is stripped only for the check; the stored text keeps it, with '−'
                // turned into '-'.
                var верх = сл.Текст.TrimStart('-', '−');
                if (верх.Length > 0 && char.IsDigit(верх[0]) && Число().IsMatch(верх))
                {
                    // The first number per column wins, so a repeated value in the same column is
                    // ignored.
                    if (КолонкаЧисла(сл) is { } к)
                        новаяСтрока.Числа.TryAdd(к, сл.Текст.Replace('−', '-'));
                }
                else if (КолонкаЧисла(сл) is Колонка.В or Колонка.Г)
                    // Не число в колонках «В» и «Г» — единица измерения.
                    новаяСтрока.Мера = сл.Текст;
                else
                    нецифр = true;
            }
            // Короткое число в конце названия — код исполнителя, в название не идёт.
            текст = текст.Count is > 1 and var ч && КодИсполнителя().IsMatch(текст[ч - 1])
                ? [.. текст.Take(ч - 1)] : текст;
            // Before the test below, a trailing 1–4 digit word is dropped only when the name has
            // more than one word, so a lone code stays.
            if (новаяСтрока.Числа.Count == 0)
            {
                // Строка без чисел — часть названия следующей услуги.
                if (текст.Count > 0 && !нецифр)
                {
                    // A vertical gap of at least ПорогПереноса from the buffered line starts a new
                    // name instead of extending it.
                    if (названиеЧасти.Count > 0 && строкаНазв - с.Y >= ПорогПереноса)
                        названиеЧасти.Clear();
                    названиеЧасти.AddRange(текст);
                    строкаНазв = с.Y;
                }
                else
                    названиеЧасти.Clear();
            }
            else
            {
                // Buffered name lines are prepended only if the numbered row is close enough
                // vertically; either way the buffer is emptied.
                if (названиеЧасти.Count > 0 && строкаНазв - с.Y < ПорогПереноса)
                    текст.InsertRange(0, названиеЧасти);
                названиеЧасти.Clear();
                // Trimming removes stray '*', ':', ',' and spaces around the joined name.
                новаяСтрока.Название = string.Join(" ", текст).Trim('*', ':', ',', ' ');
                // «Всего» ends the table: the row is returned, lines after it on this page are
                // ignored, and the caller skips later pages.
                if (новаяСтрока.Название.StartsWith("Всего", StringComparison.OrdinalIgnoreCase))
                    return новаяСтрока;
                // Итоговые строки не считаются услугами, иначе начисленное удвоится.
                if (!Итоговая(новаяСтрока.Название) && новаяСтрока.Название.Length > 0)
                    услуги.Add(новаяСтрока);
            }
        }
        // Without a «Всего» row the caller goes on to the next page, adding further services to
        // the same list.
        return null;
    }

    /// <summary>
    /// Case-insensitive prefix tests; rows whose names start like this are not added to услуги.
    /// </summary>
    static bool Итоговая(string название) =>
        название.StartsWith("Итого", StringComparison.OrdinalIgnoreCase)
        || название.StartsWith("Начислено за", StringComparison.OrdinalIgnoreCase)
        || название.StartsWith("В том числе", StringComparison.OrdinalIgnoreCase)
        || название.StartsWith("В т.ч", StringComparison.OrdinalIgnoreCase);

    /// Склеивает числа, разорванные пробелом между разрядами: «6» и «194,17» — в «6194,17».
    static List<СловоPdf> Склеить(IReadOnlyList<СловоPdf> слова)
    {
        // The head must be 1–3 digits with an optional minus, and the next word exactly three
        // digits with an optional fraction, under 6 units away. The loop repeats, so «1 234
        // 567,89» merges fully, and the merged word takes the last part's coordinates.
        var r = new List<СловоPdf>();
        for (var и = 0; и < слова.Count; и++)
        {
            var с = слова[и];
            while (и + 1 < слова.Count
                && Тысячи().IsMatch(с.Текст)
                && ХвостТысяч().IsMatch(слова[и + 1].Текст)
                && слова[и + 1].Лево - с.Право < 6)
            {
                var хвост = слова[++и];
                с = new СловоPdf(с.Текст + хвост.Текст, хвост.Лево, хвост.Право);
            }
            r.Add(с);
        }
        return r;
    }

    /// Объём из колонки «В».
    static decimal Объём(string? текст) =>
        текст != null && decimal.TryParse(текст.Replace(',', '.'), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : 0;

    /// Тариф из колонки «Г» в копейках.
    static long Тариф(string? текст) =>
        текст != null && decimal.TryParse(текст.Replace(',', '.'), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var r)
            ? (long)Math.Round(r * 100, MidpointRounding.AwayFromZero) : 0;

    /// Единица измерения в принятом написании: «кв.м» — «м²», «куб.м» — «м³», «кВт*ч» — «кВт·ч».
    static string Мера(string мера) => мера.Trim('.', ' ').ToLowerInvariant() switch
    {
        "м2" or "кв.м" => "м²",
        "м3" or "куб.м" => "м³",
        "квтч" or "квт.ч" or "квт*ч" => "кВт·ч",
        "гкал" => "Гкал",
        "" => "",
        _ => мера.Trim('.', ' '),
    };

    /// Кем начислено: исполнитель из таблицы «Наименование исполнителя», если ИНН у всех один,
    /// иначе платёжный агент, иначе первый исполнитель.
    static (string Имя, string Инн) Получатель(List<List<СтрокаPdf>> страницы)
    {
        var весь = страницы.SelectMany(с => с).ToList();

        // Executors are read from every line after the first «Наименование исполнителя» line to
        // the end of the document, wherever it matches Исполнитель.
        var r = весь.FindIndex(с => с.Текст.Contains("Наименование исполнителя", StringComparison.OrdinalIgnoreCase));
        var названия = new List<(string Имя, string Инн)>();
        if (r >= 0)
        {
            foreach (var с in весь.Skip(r + 1))
            {
                var м = Исполнитель().Match(с.Текст);
                if (м.Success)
                    названия.Add((Имя(м.Groups[1].Value), м.Groups[2].Value));
            }
        }

        // Exactly one distinct INN returns the first executor; with none found the count is 0 and
        // the agent is tried.
        if (названия.Select(и => и.Инн).Distinct().Count() == 1)
            return названия[0];
        var агент = весь.FindIndex(с => с.Текст.StartsWith("Платежный агент", StringComparison.OrdinalIgnoreCase)
            || с.Текст.StartsWith("Платёжный агент", StringComparison.OrdinalIgnoreCase));
        if (агент >= 0)
        {
            // The agent's name and INN are sought only in the six lines after the
            // «Платежный/Платёжный агент» line.
            var хвост = весь.Skip(агент + 1).Take(6).Select(с => с.Текст).ToList();
            var имя = хвост.Select(т => Агент().Match(т)).FirstOrDefault(м => м.Success)?.Groups[1].Value.Trim()
                       ?? "";
            var инн = хвост.Select(т => ИннАгента().Match(т)).FirstOrDefault(м => м.Success)?.Groups[1].Value
                       ?? "";
            // The agent is used only if a name was found; its INN may stay empty.
            if (имя.Length > 0)
                return (Имя(имя), инн);
        }
        if (названия.Count > 0)
            return названия[0];
        // With no executor and no agent, a generic name with an empty INN is returned.
        return ("Оплата ЖКУ", string.Empty);
    }

    /// Название без юридической формы и кавычек.
    static string Имя(string имя)
    {
        // Quotes of both kinds are removed first so that the legal-form patterns can match at the
        // edges.
        имя = System.Text.RegularExpressions.Regex.Replace(имя.Trim().TrimEnd(','), "[«»\"]", "").Trim();
        // ООО, АО, ПАО, ОАО, ЗАО, МУП and ГУП are removed at either end, while ИП, ТСЖ and ЖСК are
        // removed only at the start; e.g. «ООО "Пример"» becomes Пример.
        имя = System.Text.RegularExpressions.Regex.Replace(имя, @"^(ООО|АО|ПАО|ОАО|ЗАО|ИП|МУП|ГУП|ТСЖ|ЖСК)\s+|\s+(ООО|АО|ПАО|ОАО|ЗАО|МУП|ГУП)$", "").Trim();
        return имя.Length > 0 ? имя : "Оплата ЖКУ";
    }

    /// Месяц и год начислений — из «за <месяц> <год> г.».
    static (int Месяц, int Год) Период(string весь)
    {
        // Only the first «за … г» match is checked; if its word is not a nominative month the
        // result is (0, 0) and later matches are not tried.
        var м = ЗаМесяц().Match(весь);
        if (!м.Success) return (0, 0);
        var месяц = Array.IndexOf(Месяцы, м.Groups[1].Value.ToLowerInvariant()) + 1;
        return месяц > 0 ? (месяц, int.Parse(м.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)) : (0, 0);
    }

    /// <summary>
    /// Only the exact dd.MM.yyyy form parses; anything else, including an empty string, gives null.
    /// </summary>
    static DateOnly? Дата(string текст) =>
        DateOnly.TryParseExact(текст, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var д) ? д : null;

    /// <summary>
    /// Returns group 1 of the first match, trimmed, or an empty string when nothing matches.
    /// </summary>
    static string Поле(System.Text.RegularExpressions.Regex образец, string весь)
    {
        var м = образец.Match(весь);
        return м.Success ? м.Groups[1].Value.Trim() : "";
    }

    /// Сумма в копейках; не число — null.
    static long? Копейки(string текст) =>
        Число().IsMatch(текст.Trim().TrimStart('-')) &&
        decimal.TryParse(текст.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var д)
            ? (long)Math.Round(д * 100, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// Formats kopecks with two decimals for the note and error texts.
    /// </summary>
    static string Д(long копейки) => Деньги.Показать(копейки, 2, false);

    /// Формула «А − Б + Д + Е + Ж» из шапки колонки «к оплате».
    [System.Text.RegularExpressions.GeneratedRegex(@"А\s*-\s*Б\s*\+\s*Д\s*\+\s*Е\s*\+\s*Ж")]
    private static partial System.Text.RegularExpressions.Regex ФормулаКОплате();

    /// <summary>
    /// Unsigned digits with an optional ',' or '.' fraction, with no internal spaces; callers strip
    /// the sign before testing.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d+(?:[.,]\d+)?$")]
    private static partial System.Text.RegularExpressions.Regex Число();

    /// <summary>
    /// Head of a split number: one to three digits, optionally negative, with nothing after.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^-?\d{1,3}$")]
    private static partial System.Text.RegularExpressions.Regex Тысячи();

    /// <summary>
    /// Tail group: exactly three digits, optionally followed by a fraction.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d{3}(?:[.,]\d+)?$")]
    private static partial System.Text.RegularExpressions.Regex ХвостТысяч();

    /// <summary>
    /// A 1–4 digit word at the end of a name is dropped as an executor code.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d{1,4}$")]
    private static partial System.Text.RegularExpressions.Regex КодИсполнителя();

    /// <summary>
    /// Case-insensitive; group 1 is the month word and group 2 the four-digit year.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\bза\s+([А-Яа-яЁё]+)\s+(\d{4})\s*г", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ЗаМесяц();

    [System.Text.RegularExpressions.GeneratedRegex(@"Оплатить\s+до:?\s+(\d{2}\.\d{2}\.\d{4})", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ОплатитьДо();

    /// <summary>
    /// Group 1 allows spaces inside the digits; the caller removes them before converting to
    /// kopecks.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"Итого\s+к\s+оплате:\s*(-?[\d ]+(?:[.,]\d{1,2})?)\s*руб", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ИтогоКОплате();

    [System.Text.RegularExpressions.GeneratedRegex(@"л/с\s*№?\s*(\d{5,})", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ЛицевойСчёт();

    /// <summary>
    /// A line starting with a 1–4 digit number, then a name, then ИНН with 10–12 digits; the name
    /// match is lazy, so it stops before the first ИНН.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d{1,4}\s+(.+?)\s+ИНН\s*(\d{10,12})")]
    private static partial System.Text.RegularExpressions.Regex Исполнитель();

    /// <summary>
    /// Takes everything before the first standalone ОГРН on the line as the agent name.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^(.+?)\s+ОГРН\b")]
    private static partial System.Text.RegularExpressions.Regex Агент();

    /// <summary>
    /// Only lines starting with ИНН count; group 1 is its 10–12 digits.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^ИНН\s*(\d{10,12})")]
    private static partial System.Text.RegularExpressions.Regex ИннАгента();
}
