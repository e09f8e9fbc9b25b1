using System.Text.RegularExpressions;
using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Обзор вкладов: банки с суммами в базовой единице, сроки, счета без банка и портфели.
///
/// Автоопределение по названию существует отдельно: оно только предлагает банк и срок,
/// и при согласии переход дальше идёт тем же путём, что и у явных вкладов, — с проверкой возможности.
/// </summary>
public sealed class ОбзорВкладов
{
    private readonly КонтекстБазы База;

    public ОбзорВкладов(КонтекстБазы база)
    {
        База = база;
    }

    /// <summary>Банки, сроки, счета без банка и портфели на дату.</summary>
    public СводкаВкладов Собрать(DateOnly сегодня)
    {
        var капитал = new СлужбаКапитала(База, null);
        var курсы = капитал.Курсы;
        var остатки = капитал.ОстаткиНаДату(сегодня);

        var счета = База.Счета.AsNoTracking().ToList();
        var вклады = счета
            .Where(с => !с.ЭтоГруппа && !с.ВнеИтогов && с.Вид is ВидСчёта.Деньги or ВидСчёта.Вложение)
            .ToList();

        var базовая = курсы.Базовая?.Ид;

        СчётВклада Собери(Счёт с)
        {
            var баланс = остатки.GetValueOrDefault(с.Ид);
            var ед = курсы.Единица(с.ЕдиницаИд);

            // A rate is parsed from the name only when none is stored. The flag passed below marks
            // it as guessed.
            int? ставка = с.СтавкаСотых is null ? СтавкаИзТекста(с.Название) : null;
            // The balance passes through unchanged when it is zero, when there is no base unit, or
            // when the account is already in the base unit. A null result means no rate was found;
            // such accounts sum as 0 and are listed by name in the bank.
            long? вБазовой =
                баланс == 0 || базовая is not { } b || с.ЕдиницаИд == b
                    ? баланс
                    : курсы.ВБазовой(баланс, с.ЕдиницаИд, сегодня) is { } v
                        ? Деньги.ДоМинорной(v)
                        : null;

            return new СчётВклада(
                с.Ид,
                с.Название,
                с.Банк,
                с.ДатаОкончания,
                с.СтавкаСотых ?? ставка,
                ставка.HasValue,
                баланс,
                ед?.Символ is { Length: > 0 } s ? s : ед?.Код ?? string.Empty,
                ед?.ЗнаковПослеЗапятой ?? 2,
                вБазовой,
                с.Архивный,
                с.Портфель);
        }

        bool Пересчитан(СчётВклада с) =>
            с.ВБазовой is not null
            && базовая is { } b
            && вклады.First(х => х.Ид == с.Ид).ЕдиницаИд != b;

        БанкВкладов СобериБанк(IGrouping<string, Счёт> г)
        {
            var счетаБанка = г
                .Select(Собери)
                .OrderByDescending(с => с.ВБазовой ?? 0)
                .ToList();

            // The shown name is the most common trimmed spelling. Ties prefer a capital first
            // letter, then ordinal order. Key[0] is always present, because blank banks are
            // filtered out before grouping.
            var имя = г
                .GroupBy(с => с.Банк.Trim())
                .OrderByDescending(х => х.Count())
                .ThenByDescending(х => char.IsUpper(х.Key[0]))
                .ThenBy(х => х.Key, StringComparer.Ordinal)
                .First().Key;

            return new БанкВкладов(
                имя,
                счетаБанка.Sum(с => с.ВБазовой ?? 0),
                счетаБанка,
                счетаБанка.Any(Пересчитан),
                счетаБанка.Where(с => с.ВБазовой is null).Select(с => с.Название).ToList());
        }

        // Только действующие с балансом: долги лежат на тех же строках с минусом, и без
        // этого фильтра экран показывал бы, сколько наросло на ипотеке.
        var банки = вклады
            .Where(с => !с.Портфель && !string.IsNullOrWhiteSpace(с.Банк) && остатки.GetValueOrDefault(с.Ид) > 0)
            .GroupBy(с => Ключ(с.Банк))
            .Select(СобериБанк)
            .OrderByDescending(б => б.Сумма)
            .ThenBy(б => б.Банк)
            .ToList();

        // An ended deposit stays in the list only while it still has a balance.
        var судьбы = вклады
            .Where(с => с.ДатаОкончания is { } к && (остатки.GetValueOrDefault(с.Ид) != 0 || к >= сегодня))
            .Select(Собери)
            .OrderBy(с => с.Окончание)
            .ThenBy(с => с.Название)
            .ToList();

        var предложения = ИзНазваний(счета);
        // Accounts whose bank was guessed from the name count as deposit signs for liabilities
        // below.
        var угадан = предложения.Where(п => п.Банк is not null).Select(п => п.Ид).ToHashSet();

        // То же, что у банков: пустой вклад — не вклад с плохим исходом.
        var погашенные = вклады
            .Where(с => !с.Портфель
                        && string.IsNullOrWhiteSpace(с.Банк)
                        && остатки.GetValueOrDefault(с.Ид) > 0
                        && (с.Вид != ВидСчёта.Вложение
                            || с.СтавкаСотых is not null
                            || с.ДатаОкончания is not null
                            || угадан.Contains(с.Ид)))
            .Select(Собери)
            .OrderBy(с => с.Название)
            .ToList();

        // Портфель бывает пустым — открыли и пока не внесли ни копейки,
        // и держать его наверху нечего.
        var портфелей = вклады
            .Where(с => с.Портфель && остатки.GetValueOrDefault(с.Ид) != 0)
            .Select(Собери)
            .OrderBy(с => с.Название)
            .ToList();

        return new СводкаВкладов(ПорогСтрахования.Прочитать(База), банки,
            судьбы, погашенные, портфелей, предложения.Count);
    }

    public IReadOnlyList<ПредложениеВклада> ИзНазваний() => ИзНазваний(База.Счета.AsNoTracking().ToList());

    private static IReadOnlyList<ПредложениеВклада> ИзНазваний(List<Счёт> все)
    {
        var поИд = все.ToDictionary(с => с.Ид);

        // Подразделения основного следуют за ним ровно потому, что одно слово их не
        // отличает: «Сбер 0036/48-70-157» и «Сбербанк 4276/…» — один договор.
        // Распознанный банк меняет гранулярность: в ГС банк стоит и площадкой операций,
        // и договором, и его дочка разделена дословно («СОБСТВЕННЫЕ СРЕДСТВА ДЗО СБЕРБАНК ЛИЗИНГ»).
        var основной = все
            .Where(с => !string.IsNullOrWhiteSpace(с.Банк))
            .GroupBy(с => БанкИзТекста(с.Банк) ?? с.Банк.Trim())
            .ToDictionary(г => г.Key,
                г => г.GroupBy(с => с.Банк.Trim())
                    .OrderByDescending(х => х.Count())
                    .First().Key);

        var предложения = new List<ПредложениеВклада>();
        foreach (var с in все.Where(с => !с.ЭтоГруппа && !с.Архивный && !с.ВнеИтогов && с.Вид is ВидСчёта.Деньги or ВидСчёта.Вложение))
        {
            string? банк = null;
            if (string.IsNullOrWhiteSpace(с.Банк))
            {
                банк = БанкИзТекста(с.Название);

                var увиден = new HashSet<Guid>();
                var предок = с.РодительИд;
                // The visited set stops a parent cycle from looping forever. A missing parent ends
                // the walk.
                while (банк is null && предок is { } п && увиден.Add(п) && поИд.TryGetValue(п, out var родитель))
                {
                    банк = БанкИзТекста(родитель.Название);
                    предок = родитель.РодительИд;
                }

                // The recognised bank is replaced by the spelling most used on accounts that
                // already have that bank set.
                if (банк is not null && основной.TryGetValue(банк, out var дочка))
                    банк = дочка;
            }

            // A date is parsed from the name only when no end date is stored.
            var дата = с.ДатаОкончания is null ? ДатаИзТекста(с.Название) : null;
            if (банк is null && дата is null)
                continue;

            предложения.Add(new ПредложениеВклада(
                с.Ид,
                с.Название,
                с.Банк,
                банк ?? с.Банк,
                с.ДатаОкончания,
                дата ?? с.ДатаОкончания));
        }

        return предложения.OrderBy(п => п.Название).ToList();
    }

    /// <summary>
    /// Переводит отмеченное из назваваний в записи — через тот же путь, что ручное
    /// оформление своего: у счёта, где банк или срок уже стоят, они не переписываются, а
    /// несовпадение остаётся спорным. Переносится не только название, но и дата из него.
    /// </summary>
    public int Применить(IReadOnlyCollection<ПредложениеВклада> выбранные)
    {
        // The method opens its own transaction only when none is open. If a selection is refused,
        // the exception disposes the transaction uncommitted, so no selection is applied. Under an
        // outer transaction, the caller decides.
        using var транзакция = База.Database.CurrentTransaction is null
            ? База.Database.BeginTransaction()
            : null;
        var службаСчетов = new СлужбаСчетов(База);
        var с = 0;
        foreach (var п in выбранные)
        {
            var итог = службаСчетов.ОформитьВклад(п.Ид, п.Банк, п.Окончание);
            if (!итог.Удалось)
                throw new InvalidOperationException(string.Join(" ", итог.Возражения.Select(в => в.Текст)));
            с++;
        }

        транзакция?.Commit();
        return с;
    }

    /// <summary>
    /// This is the grouping key only; the name shown is chosen separately in СобериБанк. "Сбербанк
    /// " and "сбербанк" share one key.
    /// </summary>
    public static string Ключ(string банк) => банк.Trim().ToLowerInvariant().Replace('ё', 'е');

    // Якоря сравниваются с началом слова, а не подстрокой названия: вторая ловила
    // «мтс» из «МТСС-ПЕТРОВСКАЯ» и «втб» из «КОМФОРТБАНК». Значение — имя в учёте.
    // Голая латиница без опорных слов ТОЛЬКО точно: «мтс»/«wb» могли стоять
    // внутри чужого англоязычного имени.
    private static readonly (string Имя, string[] Якоря, string[] Точные, string[] Канон)[] Банки =
    [
        ("Сбербанк", ["сбербанк", "sber"], ["сбер"], []),
        ("Т-Банк", ["тиньк", "tinkoff", "т-банк", "тбанк"], [], []),
        ("ВТБ", ["втб", "vtb"], [], []),
        ("Альфа-Банк", ["альфа", "alfa"], [], []),
        ("Газпромбанк", ["газпромбанк"], ["гпб"], []),
        ("Райффайзенбанк", ["райффайзен", "райфайзен", "raiffeisen"], [], []),
        ("Совкомбанк", ["совком", "халва"], [], []),
        ("Россельхозбанк", ["россельхоз"], ["рсхб"], []),
        ("Промсвязьбанк", ["промсвязь"], ["псб"], []),
        ("Почта Банк", ["почтабанк"], [], ["почта банк"]),
        ("МКБ", [], ["мкб"], []),
        ("Росбанк", ["росбанк"], [], []),
        ("Уралсиб", ["уралсиб"], [], []),
        ("ОТП Банк", [], ["отп", "otp"], []),
        ("МТС Банк", [], ["мтс"], ["мтс банк", "мтс-банк"]),
        ("Ак Барс", ["акбарс"], [], ["ак барс"]),
        ("Дом.РФ", ["дом.рф", "домрф"], [], []),
        ("Ренессанс", ["ренессанс"], [], []),
        ("Русский Стандарт", [], [], ["русский стандарт"]),
        ("Хоум Банк", ["хоум"], [], ["home credit"]),
        ("БКС Банк", [], ["бкс", "bcs"], []),
        ("Озон Банк", ["озон", "ozon"], [], []),
        // «ЯНДЕКС БАНК» в почтовом заголовке без этой строки не распознавался:
        // дочерние названия «КАРМАННЫЕ ДЕНЬГИ»/«ИНВЕСТИЦИИ» тоже не несут слова банка.
        ("Яндекс Банк", ["яндекс", "yandex"], [], []),
        ("Вайлдберриз Банк", ["вайлдберриз", "wildberries"], ["wb", "вб"], []),
    ];

    // «Т-банк», «Тбанк» и «Тинькофф» — один банк.
    /// <summary>Банк — слово из его словника либо голая аббревиатура латиницей или кириллицей.</summary>
    public static string? БанкИзТекста(string текст)
    {
        var в = текст.ToLowerInvariant().Replace('ё', 'е');
        // The word pattern keeps dots and hyphens, so "дом.рф" and "т-банк" stay one word.
        // Trailing dots and hyphens are trimmed so "втб." compares as "втб".
        foreach (var слово in Слово.Matches(в).Select(с => с.Value.TrimEnd('.', '-')).ToList())
        {
            if (слово.StartsWith("сберег"))
                continue;

            // The first matching table entry wins, so the table's order matters. An exact entry
            // also matches when a hyphen follows it: "мтс-банк" matches "мтс".
            foreach (var (имя, якоря, точные, канон) in Банки)
                if (якоря.Any(с => слово.StartsWith(с)) || точные.Any(с => слово == с || слово.StartsWith(с + "-")))
                    return имя;
        }

        // Multi-word names can span several words, so they are searched in the whole text, and
        // only after no single word matched.
        foreach (var (имя, якоря, точные, канон) in Банки)
            if (канон.Any(в.Contains))
                return имя;

        return null;
    }

    /// <summary>Первая допустимая дата в названии по европейскому порядку ДД.ММ.ГГГГ.</summary>
    public static DateOnly? ДатаИзТекста(string текст)
    {
        foreach (Match м in Дата.Matches(текст))
        {
            var день = int.Parse(м.Groups[1].Value);
            var месяц = int.Parse(м.Groups[2].Value);
            var год = int.Parse(м.Groups[3].Value);
            // A two-digit year is read as 20xx: "05.03.27" becomes 2027-03-05.
            if (год < 100)
                год += 2000;

            // The month and year checks must come before DaysInMonth, which throws for a month
            // outside 1–12 or a year like 0000. An impossible date such as 31.02 is skipped, and
            // the search moves on to the next match.
            if (месяц is < 1 or > 12 || день < 1 || год is < 1990 or > 2100 || день > DateTime.DaysInMonth(год, месяц))
                continue;
            return new DateOnly(год, месяц, день);
        }

        return null;
    }

    /// <summary>
    /// Ставка из названия: цифры, точка или запятая, знак процента. «3.5%» — 350, «9,50%» —
    /// 950, «4%» — 400.
    /// </summary>
    public static int? СтавкаИзТекста(string текст)
    {
        var м = Ставка.Match(текст);
        if (!м.Success)
            return null;

        var целые = int.Parse(м.Groups[1].Value);
        // Padding on the right reads a single fraction digit as tenths: "3.5%" gives 3 * 100 + 50
        // = 350. A missing or empty fraction ("4%" or "4.%") becomes "00", giving 400.
        var сотые = м.Groups[2].Value.PadRight(2, '0');
        var сотых = целые * 100 + int.Parse(сотые, CultureInfo.InvariantCulture);
        // A zero rate is treated as no rate.
        return сотых is > 0 and <= 10_000 ? сотых : null;
    }

    private static readonly Regex Слово = new(@"[\p{L}\p{N}][\p{L}\p{N}.\-]*", RegexOptions.Compiled);
    /// <summary>
    /// The lookarounds reject dotted runs longer than three parts, so "1.2.3.2025" does not match.
    /// </summary>
    private static readonly Regex Дата = new(@"(?<![\d.])(\d{1,2})\.(\d{1,2})\.(\d{4}|\d{2})(?![\d.])", RegexOptions.Compiled);
    /// <summary>
    /// The lookbehind keeps the pattern from starting inside a longer number, so "112%" yields
    /// nothing rather than 12. The integer part is one or two digits, and the fraction is optional
    /// with at most two digits.
    /// </summary>
    private static readonly Regex Ставка = new(@"(?<![\d.,])(\d{1,2})(?:[.,](\d{0,2}))?\s*%", RegexOptions.Compiled);
}
