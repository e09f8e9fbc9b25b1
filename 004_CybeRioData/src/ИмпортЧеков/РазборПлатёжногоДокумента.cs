/*
 * Turns a utility-bill PDF laid out as a numbered service table into a `РазобранныйЧек`.
 * `Разобрать` first runs `Таблица` on each page, which builds the shared `услуги` list of services
 * with column values in kopecks. It then turns each service into a receipt position, applying the
 * benefit discount and the recalculation, and sums these into the monthly charge. That charge is
 * checked against the amount due using the opening debt or overpayment. Payee, INN, period, due
 * date and account number come from regexes run over the joined page text. Every amount is handled
 * as a `long` count of kopecks.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Платёжный документ ЖКУ (квитанция по форме ГИС ЖКХ) — таблица услуг с колонками 9–20:
/// поле 11 — объём; поле 12 — мера («кв. м», «куб. м», Гкал); поле 13 — тариф;
/// поле 14 — долг (аванс) на начало периода; поле 15 — начислено; поле 16 — льгота;
/// поле 17 — перерасчёт; поле 18 — оплачено; поле 19 — долг на конец периода; поле 20 — к оплате.
/// «К оплате» под таблицей сверяется с начисленным за месяц, разница объясняется долгом или переплатой.
/// </summary>
public static partial class РазборПлатёжногоДокумента
{
    /// <summary>
    /// Nominative month names in calendar order: index + 1 is the month number, used to read the
    /// billing period and to print it in the note.
    /// </summary>
    private static readonly string[] Месяцы =
    {
        "январь", "февраль", "март", "апрель", "май", "июнь",
        "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь",
    };

    /// <summary>
    /// Prepositional month forms, indexed like `Месяцы`, for the «в марте 2024» style wording in
    /// notes.
    /// </summary>
    private static readonly string[] МесяцыПредл =
    {
        "январе", "феврале", "марте", "апреле", "мае", "июне",
        "июле", "августе", "сентябре", "октябре", "ноябре", "декабре",
    };

    /// <summary>
    /// One numbered row of the service table together with any unnumbered breakdown rows under it.
    /// </summary>
    private sealed class Услуга
    {
        public string Название = "";
        /// <summary>
        /// Column number → value in kopecks, filled only for columns 14 and above of the numbered
        /// row.
        /// </summary>
        public readonly Dictionary<int, long> Поля = new();
        // Расшифровки строки услуги: подпись, объём (поле 11), мера (поле 12),
        // тариф в копейках (поле 13) и начислено в копейках (поле 15).
        public readonly List<(string Расшифровка, decimal Объём, string Мера, long Тариф, long? Перерасчёт)> Расшифровки = new();
        /// <summary>
        /// A column missing from the row reads as 0, so the arithmetic in `Разобрать` needs no null
        /// checks.
        /// </summary>
        public long Поле(int номер) => Поля.TryGetValue(номер, out var v) ? v : 0;
    }

    /// <summary>
    /// Both the «поле 20 … = поле 14» formula and the «Итого к оплате» phrase must appear; either
    /// alone is not enough.
    /// </summary>
    public static bool ЭтоПлатёжныйДокумент(string текст)
        => ФормулаИтога().IsMatch(текст) && текст.Contains("Итого к оплате", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Reads the PDF into pages of lines and parses them, recording only the file name, not the
    /// full path.
    /// </summary>
    public static РазобранныйЧек Разобрать(string путь)
        => Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string файл)
    {
        // Warnings flag things the user should check; notes explain how the totals were reached.
        var предупреждения = new List<string>();
        var заметки = new List<string>();
        var услуги = new List<Услуга>();
        // Every page is scanned, so a table that continues onto the next page after a new header
        // row keeps adding to the same list.
        foreach (var страница in страницы) Таблица(страница, услуги);

        // Trimmed, non-empty line texts joined by "\n", so the line-anchored `КОплатеСверху`
        // pattern sees one PDF line per text line.
        var весь = string.Join("\n", страницы.SelectMany(с => с).Select(с => с.Текст.Trim()).Where(с => с.Length > 0));
        var (месяц, год) = Период(весь);

        var позиции = new List<ПозицияЧека>();
        long льготы = 0;
        foreach (var у in услуги)
        {
            // Benefit is taken as an absolute value, so it is subtracted whether the PDF prints it
            // with or without a minus sign.
            long начислено = у.Поле(15), льгота = Math.Abs(у.Поле(16)), перерасчёт = у.Поле(17);
            // `долг` here is what the service costs this month after the benefit, before
            // recalculation.
            var долг = начислено - льгота;
            // Единственная расшифровка с тарифом и объёмом даёт цену и количество позиции.
            var (расшифровка, расчОбъём, расчМера, расчТариф, _) = у.Расшифровки.Count == 1 ? у.Расшифровки[0] : default;
            // Price × quantity is only used when there is exactly one breakdown and both its
            // tariff and volume are positive.
            var расценка = у.Расшифровки.Count == 1 && расчТариф > 0 && расчОбъём > 0;
            var имя = у.Расшифровки.Count == 1 && расшифровка.Length > 0 ? $"{у.Название} · {расшифровка}" : у.Название;
            if (долг + перерасчёт <= 0)
            {
                if (начислено > 0) предупреждения.Add($"«{у.Название}»: начислено {Д(начислено)}, к оплате по услуге ничего — в запись не вошла.");
                continue;
            }
            // Stored in hundredths of a percent: 1000.00 charged with a 200.00 benefit gives
            // 100000 and 80000 kopecks, and (1 − 0.8) × 10000 = 2000, i.e. 20.00%.
            int? скидка = null; // льгота — скидкой в строке услуги
            if (льгота > 0 && долг > 0)
            {
                // Tariff × volume replaces the charged sum as the discount base only when it is
                // within 1% of the charge and above the amount left after the benefit.
                decimal сНачисления = начислено;
                if (расценка && Math.Abs((decimal)расчТариф * расчОбъём - начислено) <= начислено / 100m && (decimal)расчТариф * расчОбъём > долг)
                    сНачисления = (decimal)расчТариф * расчОбъём;
                // Rounded away from zero to a whole hundredth of a percent; `сНачисления` is never
                // zero here because `долг` > 0 implies `начислено` > 0.
                скидка = (int)Math.Round((1m - (decimal)долг / сНачисления) * 10000m, MidpointRounding.AwayFromZero);
                льготы += льгота;
            }
            else if (льгота > 0) имя += $" · льгота {Д(льгота)}";
            // A recalculation of either sign is folded into the sum and shown in the name, so the
            // discount is cleared; its benefit is kept in the name text.
            if (перерасчёт != 0 && долг > 0)
            {
                имя += $"{(скидка != null ? $" · льгота {Д(льгота)}" : "")} · перерасчёт {Деньги.Показать(перерасчёт, 2, true)}";
                долг += перерасчёт;
                скидка = null; // перерасчёт (±) — в названии позиции
            }
            else if (перерасчёт > 0)
            {
                // Reached only when the benefit wipes out the charge but the recalculation is
                // positive: the recalculation alone becomes the position.
                позиции.Add(new ПозицияЧека($"{у.Название} · перерасчёт", перерасчёт, 1, перерасчёт));
                continue;
            }
            // Расценка с тарифом и объёмом — цена и количество; иначе одна позиция: без льготы — к оплате,
            // со льготой — начислено как цена и к оплате как сумма.
            позиции.Add(расценка
                ? new ПозицияЧека(имя, расчТариф, расчОбъём, долг) { Мера = расчМера, СкидкаСотых = скидка }
                : new ПозицияЧека(имя, скидка == null ? долг : начислено, 1, долг) { СкидкаСотых = скидка });
        }
        // The monthly charge is the sum of the positions just built, so benefits and
        // recalculations are already included.
        var начисленоМесяц = позиции.Sum(п => п.Сумма);
        if (услуги.Count == 0)
            предупреждения.Add("В платёжном документе не нашлась таблица услуг (колонки 9–20).");
        else if (начисленоМесяц == 0)
            предупреждения.Add("Не нашлось, сколько начислено за месяц.");
        else заметки.Add($"Начислено за месяц с льготами и перерасчётами: {Д(начисленоМесяц)}.");
        if (льготы > 0) заметки.Add($"Льготы {Д(льготы)} — скидкой в строках услуг: цена — тариф, сумма — к оплате после льготы.");

        // Column 14 sums to the opening balance; a negative value is an advance (overpayment).
        var долгНаНачало = услуги.Sum(у => у.Поле(14));
        var оплачено = услуги.Sum(у => у.Поле(18));                   // «поле 18» — оплачено за месяц
        // Null when no table was found, so only then, or when column 20 sums to zero, does the
        // amount printed under the table take over.
        long? доКонцаПериода = услуги.Count > 0 ? услуги.Sum(у => у.Поле(20)) : null;

        // «К оплате: N руб» под таблицей — если колонка 20 пуста или нулевая.
        var сверху = КОплатеСверху().Match(весь);
        // `Копейки` returns null for text it cannot read, and the pattern test then skips the
        // fallback.
        if (сверху.Success && Копейки(сверху.Groups[1].Value) is { } вСвер &&
            (доКонцаПериода == null || доКонцаПериода == 0)) доКонцаПериода = вСвер;
        // For month 3 of 2024 this reads «на 1.03.2024».
        var месПростого = месяц > 0 ? $"на 1.{месяц:00}.{год}" : "на начало периода";
        if (оплачено != 0)
        {
            заметки.Add($"{(долгНаНачало < 0 ? "Аванс" : "Долг")} {месПростого} {Д(Math.Abs(долгНаНачало))}, оплачено" +
                        (месяц > 0 ? $" в {МесяцыПредл[месяц - 1]} {год}" : "") + $" {Д(оплачено)}.");
            // From here on `долгНаНачало` is the opening balance minus what was paid in the month;
            // the checks below all use this net figure.
            долгНаНачало -= оплачено;
            месПростого = месяц > 0 ? $"{месПростого} с оплаченным в {МесяцыПредл[месяц - 1]}" : месПростого;
        }
        // Column 19 total is compared with net opening balance plus monthly charge; a mismatch
        // only adds a warning, and parsing carries on.
        var оплаченоРанее = услуги.Sum(у => у.Поле(19));
        if (услуги.Count > 0 && оплаченоРанее != долгНаНачало + начисленоМесяц)
            предупреждения.Add($"Долг на конец периода в документе {Деньги.Показать(оплаченоРанее, 2, true)}, " +
                               $"а по колонкам выходит {Деньги.Показать(долгНаНачало + начисленоМесяц, 2, true)} — проверьте квитанцию.");

        // «К оплате» отличается от начисленного за месяц только долгом или переплатой за прошлые месяцы.
        var byIp = "";
        // Amount settled from the overpayment rather than paid from the account; it becomes
        // `Бонусами` and is subtracted from `Безналичными`.
        var безДолга = 0L;
        // Set only in the debt case, to keep the monthly charge before the debt line was added.
        long? безДолга0 = null;
        // Nothing is reconciled when the amount due already equals the monthly charge or when
        // nothing was charged.
        if (доКонцаПериода is { } к && к != начисленоМесяц && начисленоМесяц > 0)
        {
            // An overpayment may either bring the due amount down to zero or leave it negative; a
            // debt must add up exactly. A zero net balance with a different due amount goes to the
            // warning branch.
            if (долгНаНачало < 0 && (к == Math.Max(0, начисленоМесяц + долгНаНачало) || к == начисленоМесяц + долгНаНачало) ||
                долгНаНачало > 0 && долгНаНачало + начисленоМесяц == к)
            {
                // Начислено за месяц + долг = «к оплате»: долг — отдельной строкой прошлых месяцев.
                if (долгНаНачало > 0)
                {
                    // The debt becomes its own position flagged `ДолгПрошлых`, so the receipt
                    // total rises from the monthly charge to the amount due.
                    позиции.Add(new ПозицияЧека($"Долг прошлых месяцев · {месПростого}", долгНаНачало, 1, долгНаНачало) { ДолгПрошлых = true });
                    безДолга0 = начисленоМесяц;
                    заметки.Add($"Начислено {Д(начисленоМесяц)} + долг {месПростого} {Д(долгНаНачало)} = к оплате {Д(к)}: долг — строкой «Долг прошлых месяцев».");
                    начисленоМесяц = к;
                    byIp = $" · с долгом {Д(долгНаНачало)}";
                }
                else
                {
                    // Переплата на начало периода засчитывается «не деньгами», со счёта — только к оплате.
                    var зачтено = Math.Min(-долгНаНачало, начисленоМесяц);
                    // Example: charged 1500.00 with an opening overpayment of 500.00 gives 1000.00
                    // due and 500.00 credited; `Безналичными` is 1000.00 and `Бонусами` 500.00.
                    if (-долгНаНачало >= начисленоМесяц)
                        заметки.Add($"Переплата {месПростого} {Д(-долгНаНачало)} не меньше начисленного {Д(начисленоМесяц)}: платить нечего, " +
                                    $"всё начисленное — «не деньгами» (заплачено раньше).");
                    else
                        заметки.Add($"Начислено {Д(начисленоМесяц)} − переплата {месПростого} {Д(-долгНаНачало)} = к оплате {Д(к)}: " +
                                    $"со счёта — {Д(к)}, переплата — «не деньгами».");
                    безДолга = зачтено;
                    // The note suffix distinguishes three cases: credit left over after this
                    // month, credit used up exactly, and credit partly used.
                    byIp = -долгНаНачало > начисленоМесяц ? $" · оплачено заранее, аванс на конец {Д(-долгНаНачало - начисленоМесяц)}" :
                           -долгНаНачало == начисленоМесяц ? " · оплачено заранее" : $" · переплата {Д(-долгНаНачало)} зачтена";
                }
            }
            else
            {
                // The amount due is still shown in the note suffix, but the total stays the
                // monthly charge.
                byIp = $" · к оплате {Д(к)}";
                предупреждения.Add($"К оплате {Д(к)}, а начислено за месяц {Д(начисленоМесяц)} — разница не объясняется ни долгом, ни переплатой, проверьте квитанцию.");
            }
        }

        // Payee name and INN are taken from the first «…, ИНН nnn» line after the «Получатель
        // платежа» label.
        var (место, инн) = Получатель(страницы);
        // Empty string when no account number of six or more digits is found.
        var счёт = Поле(Елс(), весь);
        var период = месяц > 0 ? $"{Месяцы[месяц - 1]} {год}" : "";
        // Falls back first to the 10th of the month after the billing period (March 2024 →
        // 10.04.2024), then to the statement date, else null.
        var дата = Дата(Поле(СрокОплаты(), весь)) ?? (месяц > 0 ? new DateOnly(год, месяц, 1).AddMonths(1).AddDays(9) : Дата(Поле(ДатаВыписки(), весь)));
        if (месяц == 0) предупреждения.Add("Расчётный период в документе не нашёлся.");

        // The receipt total is `начисленоМесяц`, which the debt case above raised to the amount
        // due.
        return new РазобранныйЧек(ВидЧека.Приход, место, инн, дата, "", начисленоМесяц, позиции, заметки, предупреждения)
        {
            Безналичными = начисленоМесяц - безДолга,
            Бонусами = безДолга,
            ИтогБезДолга = безДолга0,
            МестоРасчётов = место,
            Файл = файл,
            Услуги = true,
            Документ = ВидДокумента.СчётКОплате,
            Примечание = (период.Length > 0 ? $"ЖКУ за {период}" : "Платёжный документ ЖКУ") + byIp,
            СвойОтпечаток = счёт.Length > 0 && месяц > 0 ? $"пд:{счёт}|{инн}|{год:0000}-{месяц:00}" : null,
        };
    }

    /// <summary>Таблица услуг начиная с заголовочной строки «9 10 11 12 13 14 15 16 17 18 19 20».</summary>
    private static void Таблица(List<СтрокаPdf> страница, List<Услуга> услуги)
    {
        // Pages without the 9–20 header row add nothing.
        var i = страница.FindIndex(НомераКолонок);
        if (i < 0) return;
        // Header words give each column number and its left edge; `НомераКолонок` guarantees
        // exactly 9–20, so `Где` always finds its column.
        var колонки = страница[i].Слова.Select(с => (Номер: int.Parse(с.Текст, CultureInfo.InvariantCulture), Лево: с.Лево)).ToArray();
        double Где(int номер) => колонки.First(к => к.Номер == номер).Лево;
        // Words starting more than 8 points left of column 11 are treated as service-name text
        // until the first number is taken.
        var правеЦифр = Где(11) - 8;   // левее — текст названия услуги
        // A short number left of this point starts a new numbered service row.
        var кодИсполнителя = Где(10) - 8; // левее — номер строки услуги
        Услуга? последняя = null;
        // Rows are read until a line starting with «ИТОГО» or «ИТОГО:»; either ends the method,
        // since nothing follows the loop.
        foreach (var строка in страница.Skip(i + 1))
        {
            var слова = Склеить(строка.Слова);
            if (слова.Count == 0) continue;
            if (Равно(слова[0].Текст, "ИТОГО:")) break;
            if (Равно(слова[0].Текст, "ИТОГО")) return;
            // Only 1–4 digit tokens count as the row number, so a wide number that happens to sit
            // at the left is not taken as one.
            bool продолжение = слова[0].Лево < кодИсполнителя && КодИсполнителя().IsMatch(слова[0].Текст);
            var название = new List<string>();
            var поля = new Dictionary<int, string>();
            var объём = ""; // поле 12 — «кв. м», «куб. м», Гкал — отдельно от названия
            foreach (var с in слова.Skip(продолжение ? 1 : 0))
            {
                // Once any number has been placed in a column, later left-side words are no longer
                // treated as name text.
                if (с.Лево < правеЦифр && поля.Count == 0) { название.Add(с.Текст); continue; }
                // Each word goes to the column whose header left edge is nearest to the word's
                // left edge.
                var ближайший = колонки.MinBy(к => Math.Abs(к.Лево - с.Лево));
                // Column 12 holds the unit (m², Gcal…), kept apart from the numeric fields.
                if (ближайший.Номер == 12) { объём = с.Текст; continue; }
                // Only tokens that start with a digit after an optional minus are kept; the first
                // value per column wins, and the Unicode minus becomes ASCII.
                if (с.Текст.TrimStart('-', '−') is { Length: > 0 } звено && char.IsDigit(звено[0]))
                    поля.TryAdd(ближайший.Номер, с.Текст.Replace('−', '-'));
            }
            var имя = string.Join(" ", название).Trim(' ', '*', ':', ',');
            if (продолжение && имя.Length > 0)
            {
                // The leading «N.» of the name is removed.
                последняя = new Услуга { Название = БезНомера().Replace(имя, "").Trim() };
                // Only money columns 14–20 are stored, and only if they parse as plain numbers.
                foreach (var (номер, текст) in поля) if (номер >= 14 && Копейки(текст) is { } знач) последняя.Поля[номер] = знач;
                // The numbered row's own volume and tariff give an unnamed breakdown.
                if (поля.ContainsKey(11) || поля.ContainsKey(13))
                    последняя.Расшифровки.Add((string.Empty, Объём(поля.GetValueOrDefault(11)), Мера(объём), Тариф(поля.GetValueOrDefault(13)),
                        поля.TryGetValue(15, out var т) ? Копейки(т) : null));
                // A numbered row without name text is dropped.
                услуги.Add(последняя);
            }
            else if (последняя is not null && имя.Length > 0 && (поля.ContainsKey(11) || поля.ContainsKey(13)))
            {
                // строка без номера со своим объёмом или тарифом — отдельная расшифровка предыдущей услуги
                if (последняя.Расшифровки.Count == 1 && последняя.Расшифровки[0].Расшифровка.Length == 0)
                    последняя.Расшифровки.Clear();
                // Unnumbered rows with a name and a volume or tariff become named breakdowns; the
                // unnamed one from the service row is removed first so it is not counted next to
                // them.
                последняя.Расшифровки.Add((имя, Объём(поля.GetValueOrDefault(11)), Мера(объём), Тариф(поля.GetValueOrDefault(13)),
                    поля.TryGetValue(15, out var т) ? Копейки(т) : null));
            }
        }
    }

    /// <summary>
    /// Склейка чисел, разбитых в пдф на группы разрядов («9 800,65»): группа из трёх цифр,
    /// стоящая ближе 6 пунктов к предыдущему числу, присоединяется к нему.
    /// </summary>
    private static List<СловоPdf> Склеить(IReadOnlyList<СловоPdf> слова)
    {
        // Words are walked left to right and copied, with split thousand groups merged.
        var выход = new List<СловоPdf>();
        for (var i = 0; i < слова.Count; i++)
        {
            var с = слова[i];
            // Joins a 1–3 digit word, optionally negative, with a following 3-digit group (with
            // optional fraction) that starts less than 6 points after it. «9», «800,65» becomes
            // «9800,65» with the second word's edges. The joined text has four or more digits, so
            // the loop stops after one join.
            while (i + 1 < слова.Count && Тысячи().IsMatch(с.Текст) && ХвостТысяч().IsMatch(слова[i + 1].Текст) && слова[i + 1].Лево - с.Право < 6)
            {
                var р = слова[++i];
                с = new СловоPdf(с.Текст + р.Текст, р.Лево, р.Право);
            }
            выход.Add(с);
        }
        return выход;
    }

    // Объём и тариф — как в документе, с дробной частью; тариф — в копейках.
    private static decimal Объём(string? текст) => текст != null && decimal.TryParse(текст.Replace(',', '.'),
        NumberStyles.Float, CultureInfo.InvariantCulture, out var ч) ? ч : 0m;
    /// <summary>
    /// Tariff in rubles → kopecks, rounded away from zero: «35,67» → 3567; unreadable or missing
    /// text gives 0.
    /// </summary>
    private static long Тариф(string? текст) => текст != null && decimal.TryParse(текст.Replace(',', '.'),
        NumberStyles.Float, CultureInfo.InvariantCulture, out var о) ? (long)Math.Round(о * 100, MidpointRounding.AwayFromZero) : 0;

    /// <summary>
    /// Listed spellings map to standard unit symbols after trimming dots and spaces and
    /// lowercasing; any other unit is returned trimmed, with its original case.
    /// </summary>
    private static string Мера(string мера) => мера.Trim('.', ' ').ToLowerInvariant() switch
    {
        "м2" or "кв.м" => "м²",
        "м3" or "куб.м" => "м³",
        "гкал" => "Гкал",
        "квтч" or "квт.ч" or "квт*ч" => "кВт·ч",
        "" => "",
        _ => мера.Trim('.', ' '),
    };

    private static (string Имя, string ИНН) Получатель(List<List<СтрокаPdf>> страницы)
    {
        var все = страницы.SelectMany(с => с).ToList();
        // When the label is missing, `FindIndex` gives −1 and `Skip(0)` searches every line.
        var метка = все.FindIndex(с => с.Текст.Contains("Получатель платежа", StringComparison.OrdinalIgnoreCase));
        foreach (var с in все.Skip(метка + 1))
        {
            var м = ПолучательИнн().Match(с.Текст);
            if (!м.Success) continue;
            var имя = м.Groups[1].Value.Trim().TrimEnd(',').Trim();
            // The name is cleaned in steps: drop a leading row number, turn «» and " into plain
            // quotes and collapse doubled ones, then unwrap «ООО "X"» to X.
            имя = Regex.Replace(имя, @"^(\d+\s+)", ""); // номер в начале строки
            имя = Regex.Replace(имя, @"[«»""]", "\"").Replace("\"\"", "\"");
            имя = Regex.Replace(имя, @"^ООО ""(.+)""$", "$1");
            // An empty cleaned name falls back to «Оплата ЖКУ» while keeping the matched INN.
            return (имя.Length > 0 ? имя : "Оплата ЖКУ", м.Groups[2].Value);
        }
        return ("Оплата ЖКУ", "");
    }

    /// <summary>
    /// Returns (0, 0) when there is no period line or the month word is not a nominative month
    /// name; callers test `месяц &gt; 0`.
    /// </summary>
    private static (int месяц, int год) Период(string весь)
    {
        var м = РасчётныйПериод().Match(весь);
        if (!м.Success) return (0, 0);
        var номер = Array.IndexOf(Месяцы, м.Groups[1].Value.ToLowerInvariant()) + 1;
        return номер > 0 ? (номер, int.Parse(м.Groups[2].Value, CultureInfo.InvariantCulture)) : (0, 0);
    }

    /// <summary>
    /// Only the exact dd.MM.yyyy form is accepted, so an empty string from `Поле` yields null.
    /// </summary>
    private static DateOnly? Дата(string текст)
        => DateOnly.TryParseExact(текст, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var д) ? д : null;

    /// <summary>
    /// True only for a line of exactly twelve words reading 9, 10, … 20 in order.
    /// </summary>
    private static bool НомераКолонок(СтрокаPdf строка)
    {
        var слова = строка.Слова;
        if (слова.Count < 12) return false;
        for (var i = 0; i < слова.Count; i++)
            if (слова[i].Текст.Trim() != (9 + i).ToString(CultureInfo.InvariantCulture)) return false;
        return слова.Count == 12;
    }

    /// <summary>
    /// Unsigned display form used throughout notes and warnings; signed amounts call
    /// `Деньги.Показать` with `true` instead.
    /// </summary>
    private static string Д(long сумма) => Деньги.Показать(сумма, 2, false);

    /// <summary>
    /// Surrounding spaces are ignored and case does not matter.
    /// </summary>
    private static bool Равно(string слово, string какое) => string.Equals(слово.Trim(), какое, StringComparison.OrdinalIgnoreCase);

    /// <summary>Сумма в рублях с копейками → копейки; целое — просто рубли.</summary>
    private static long? Копейки(string текст)
        => Число().IsMatch(текст.Trim()) && decimal.TryParse(текст.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var ч)
            ? (long)Math.Round(ч * 100, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// Returns the trimmed first capture, or an empty string when the pattern does not match.
    /// </summary>
    private static string Поле(Regex образец, string весь)
    {
        var м = образец.Match(весь);
        return м.Success ? м.Groups[1].Value.Trim() : "";
    }

    /// <summary>
    /// A whole plain number with an optional minus and an optional «.» or «,» fraction, with no
    /// spaces, so `Копейки` rejects «1 234».
    /// </summary>
    [GeneratedRegex(@"^-?\d+(?:[.,]\d+)?$")]
    private static partial Regex Число();
    /// <summary>
    /// Leading group of a split number: one to three digits, optionally negative.
    /// </summary>
    [GeneratedRegex(@"^-?\d{1,3}$")]
    private static partial Regex Тысячи();
    /// <summary>
    /// A following thousands group: exactly three digits, optionally with a decimal part.
    /// </summary>
    [GeneratedRegex(@"^\d{3}(?:[.,]\d+)?$")]
    private static partial Regex ХвостТысяч();
    /// <summary>
    /// Number at the left edge that opens a service row.
    /// </summary>
    [GeneratedRegex(@"^\d{1,4}$")]
    private static partial Regex КодИсполнителя();
    [GeneratedRegex(@"^\d+\.\s*")]
    private static partial Regex БезНомера();

    /// <summary>Страховка от случайного попадания: формула про поля 14–20.</summary>
    [GeneratedRegex(@"поле\s+20\b.*=\s*поле\s+14\b", RegexOptions.IgnoreCase)]
    private static partial Regex ФормулаИтога();

    /// <summary>
    /// Month word and four-digit year after «Расчётный период», with or without a colon.
    /// </summary>
    [GeneratedRegex(@"Расч[её]тный\s+период:?\s+([А-Яа-яЁё]+)\s+(\d{4})", RegexOptions.IgnoreCase)]
    private static partial Regex РасчётныйПериод();
    [GeneratedRegex(@"Срок\s+оплаты\s+до:?\s+(\d{2}\.\d{2}\.\d{4})", RegexOptions.IgnoreCase)]
    private static partial Regex СрокОплаты();
    [GeneratedRegex(@"Дата\s+выписки\s+квитанции:?\s+(\d{2}\.\d{2}\.\d{4})", RegexOptions.IgnoreCase)]
    private static partial Regex ДатаВыписки();
    /// <summary>
    /// Anchored at a line start by `Multiline`; the amount has at most two decimals and must be
    /// followed by «руб».
    /// </summary>
    [GeneratedRegex(@"^К\s+оплате:\s*(-?\d+(?:[.,]\d{1,2})?)\s*руб", RegexOptions.IgnoreCase | RegexOptions.Multiline)]
    private static partial Regex КОплатеСверху();
    /// <summary>
    /// «Единый» is optional; the account number must be at least six digits.
    /// </summary>
    [GeneratedRegex(@"(?:Единый\s+)?лицевой\s+сч[её]т:?\s*(\d{6,})", RegexOptions.IgnoreCase)]
    private static partial Regex Елс();
    /// <summary>
    /// The name is taken lazily up to an optional comma before «ИНН»; the INN is 10 to 12 digits.
    /// </summary>
    [GeneratedRegex(@"^(.+?),?\s+ИНН\s*(\d{10,12})")]
    private static partial Regex ПолучательИнн();
}
