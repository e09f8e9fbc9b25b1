/*
 * Builds, in one constructor pass, every display string, flag, list and chart value that a project
 * summary window binds to, from a ready project breakdown, a count of decimal digits and a
 * currency unit label. Amounts arrive as long values and go through local helpers that share the
 * digit count and today's date. A fixed Russian culture and two pluralization helpers produce the
 * wording. The constructor fills totals and debts, the plan with milestones and estimate, monthly
 * bars, a running balance line and share lists. After that only the attachments, navigation and
 * posting callbacks are set, by the creator.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Готовая справка по проекту для показа в окне.</summary>
public sealed class СправкаПроекта
{
    /// <summary>Сколько вех плана показывать — об остальных сообщает строка «и ещё …».</summary>
    public const int ВехВидно = 8;

    /// <summary>
    /// Fixed culture so month names come out in Russian whatever the machine locale is.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Avatars are optional and keyed by participant id; a participant without an entry, or a call
    /// without the dictionary, gets a null avatar.
    /// </summary>
    public СправкаПроекта(РазборПроекта р, int знаков, string единица,
        IReadOnlyDictionary<Guid, Bitmap>? аватарки = null)
    {
        ПроектИд  = р.ПроектИд;
        Открыт    = р.Открыт;
        Заголовок = р.Название;
        // Debt records count as records here, so a project with only debt entries still gets a
        // date range and ЕстьЗаписи.
        var записей = р.Записей + р.Долговых;
        // Whenever the count is above zero, р.С and р.По are read with !, so the breakdown must
        // supply both dates then. Example: open project, 3 records, first and last on the same day
        // gives "3 записи · 9 сен 2025".
        Подзаголовок = записей == 0
            ? р.Открыт ? "записей пока нет" : "закрыт · записей нет"
            : $"{(р.Открыт ? string.Empty : "закрыт · ")}{Записей(записей)} · {Срок(р.С!.Value, р.По!.Value)}"
              + (р.Вложенных > 0 ? $" · с вложенными ({р.Вложенных})" : string.Empty);

        ЕстьДолги = р.Долговых > 0;
        ДалиВДолг = Показать(р.ДалиВДолг) + " " + единица;
        Вернули   = Показать(р.Вернули)   + " " + единица;
        // When more came back than was lent, the "not returned" slot shows the excess and takes
        // the other caption; ЕстьНеВернули stays true so the slot remains visible.
        var сверх = р.ВернулиСверх > 0;
        ПодписьНеВернули = сверх ? "Вернули сверх долга" : "Не вернули";
        НеВернули        = Показать(сверх ? р.ВернулиСверх : р.НеВернули) + " " + единица;
        ЕстьНеВернули    = р.НеВернули != 0 || сверх;
        ВернулиСверх     = сверх;
        Потрачено = Показать(р.Потрачено) + " " + единица;
        Принесло  = Показать(р.Принесло)  + " " + единица;
        // The sign is written separately, with a typographic minus, and the absolute value is
        // formatted, so a total of −1500 renders as "−" followed by the formatted 1500.
        Итог      = (р.Итог > 0 ? "+" : р.Итог < 0 ? "−" : string.Empty) + Показать(Math.Abs(р.Итог)) + " " + единица;
        ИтогМинус = р.Итог < 0;
        ЕстьПринесло = р.Принесло > 0;
        ЕстьЗаписи   = записей > 0;
        ЕстьПлан     = р.ЕстьПлан;

        // План: вехи, «до окончания», прогноз суммы.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        СрокПлан = р.ДатаНачала is { } с0 && р.ДатаОкончания is { } п0 ? Нод(с0) + " — " + Нод(п0)
                 : р.ДатаНачала is { } с1 ? "с " + Нод(с1)
                 : р.ДатаОкончания is { } п1 ? "до " + Нод(п1)
                 : "не задан";
        // A closed project ends at its closing date, falling back to the last record date р.По
        // when no closing date is set.
        СрокФакт = р.С is { } фс ? !р.Открыт ? Нод(фс) + " — " + Нод(р.ДатаЗакрытия ?? р.По!.Value) + ", закрыт"
                                   : "с " + Нод(фс)
                 : р.Открыт ? "записей пока нет" : "закрыт, записей нет";
        if (р.Открыт && р.ДатаОкончания is { } окончание)
        {
            var дней = окончание.DayNumber - сегодня.DayNumber;
            ДоОкончания = дней > 0 ? "до окончания по плану — " + Дней(дней)
                        : дней == 0 ? "сегодня — последний день по плану"
                        : "срок по плану прошёл " + Дней(-дней) + " назад";
            СрокПрошёл = дней < 0;
        }
        ЕстьДоОкончания = ДоОкончания.Length > 0;

        // The pattern is false for both a null and a zero estimate.
        ЕстьСмета    = р.Смета is > 0;
        Смета        = р.Смета is { } см ? Показать(см) + " " + единица : string.Empty;
        ЕстьВпереди  = р.ВпередиРасход > 0;
        ВпередиПоПлану = Показать(р.ВпередиРасход) + " " + единица;
        ВпередиПринесёт = р.ВпередиДоход > 0 ? Показать(р.ВпередиДоход) + " " + единица : string.Empty;
        ЕстьВпередиПринесёт = р.ВпередиДоход > 0;
        ПодсказкаВпереди = Записей(р.Плановых) + " «Запланировано» с этим проектом — ещё не случились, в «потрачено» не входят.";

        var прогноз = р.ПрогнозРасход;
        if (р.Смета is { } смета && смета > 0)
        {
            // Example: estimate 1000, forecast 1200 gives запас −200, the text "выше сметы на 200"
            // and ВышеСметы true.
            var запас = смета - прогноз;
            Прогноз = запас >= 0
                ? $"Прогноз {Показать(прогноз)} {единица} — в смете" + (запас > 0 ? ", в запасе " + Показать(запас) + " " + единица : string.Empty)
                : $"Прогноз {Показать(прогноз)} {единица} — выше сметы на {Показать(-запас)} {единица}";
            ВышеСметы = запас < 0;
            // The bar is scaled to the larger of estimate and forecast, so the star widths are
            // fractions of one scale and the reserve width drops to zero once over the estimate.
            // With estimate 1000, spent 400 and 300 ahead, the first two widths are 0.4 and 0.3.
            // The denominator is at least the positive estimate.
            var полоса = Math.Max(смета, прогноз);
            ШиринаПотрачено = new GridLength(Math.Max(0, р.Потрачено) / (double)полоса, GridUnitType.Star);
            ШиринаВпереди   = new GridLength(Math.Max(0, р.ВпередиРасход) / (double)полоса, GridUnitType.Star);
            ШиринаЗапаса    = new GridLength(Math.Max(0, запас) / (double)полоса, GridUnitType.Star);
            // The percentage is of the estimate, not the bar scale, so it can exceed 100.
            ДоляСметы = $"потрачено {Math.Round(100.0 * р.Потрачено / смета)}% сметы";
        }
        else if (р.ВпередиРасход > 0)
        {
            // Without an estimate, a forecast line appears only when planned expenses still lie
            // ahead.
            Прогноз = "Прогноз трат " + Показать(прогноз) + " " + единица;
        }
        ЕстьПрогноз = Прогноз.Length > 0;
        // Only the first ВехВидно milestones become rows. The day offset picks the wording:
        // negative is overdue, 0 today, 1 tomorrow, anything else "через n". The note, when
        // present, is the title and the category moves to the second line. The comparisons with
        // the nullable planned end are false when no end is set, so no "later than end" marker
        // appears then. An asterisk marks amounts without an exchange rate.
        Вехи     = р.Вехи.Take(ВехВидно)
                         .Select(в => new СтрокаВехи(
                             в.ОперацияИд,
                             Нод(в.Дата),
                             (в.Дата.DayNumber - сегодня.DayNumber) switch
                             {
                                 < 0  => "просрочено на " + Дней(-(в.Дата.DayNumber - сегодня.DayNumber)),
                                 0    => "сегодня",
                                 1    => "завтра",
                                 var n => "через " + Дней(n),
                             },
                             в.Примечание.Length > 0 ? в.Примечание : в.Статья,
                             (в.Примечание.Length > 0 ? в.Статья : string.Empty)
                                 + (в.Дата > р.ДатаОкончания ? (в.Примечание.Length > 0 ? " · " : string.Empty) + "позже окончания срока" : string.Empty),
                             (в.Доход ? "+" : "−") + Показать(в.Сумма) + (в.БезКурса ? " *" : string.Empty),
                             в.Доход,
                             в.Дата.DayNumber < сегодня.DayNumber,
                             в.Дата <= сегодня,
                             в.Дата > р.ДатаОкончания,
                             в.СуммаУточняется))
                         .ToList();
        // Hidden milestones are announced by count; with at most ВехВидно milestones the string
        // stays empty and ЕстьЕщёВех is false.
        var ещё = р.Вехи.Count - Вехи.Count;
        ЕщёВех  = ещё > 0 ? "и ещё " + Записей(ещё) + " позже — все в ленте, группа «Запланировано»" : string.Empty;
        // Counts due milestones over the whole plan, not just the visible rows, so the header can
        // report more than the rows shown.
        var просрочено = р.Вехи.Count(в => в.Дата <= сегодня);
        ЗаголовокВех = просрочено > 0 ? $"ПЛАН · ПОРА ПРОВЕСТИ: {просрочено}" : "ПЛАН";

        var сноски = new List<string>();
        if (р.БезКурса > 0)
            сноски.Add($"Ещё {Записей(р.БезКурса)} без курса на день записи — в суммах их нет.");
        if (р.ПлановыхБезКурса > 0)
            сноски.Add($"* {Записей(р.ПлановыхБезКурса)} в плане без курса — во «впереди по плану» и на графике их нет: задайте курс валюты на их день.");
        // Footnotes are joined by a space; an empty list leaves БезКурса empty, which hides it
        // through ЕстьБезКурса.
        БезКурса  = string.Join(" ", сноски);

        // График: столбик на месяц, от первого до последнего месяца с записями или планом. В проекте без доходов
        // столбик — только расходы, без пары: пустой зелёный рядом с красным это «ничего не заработал».
        var факт = р.ПоМесяцам.ToDictionary(м => м.Начало);
        var план = р.ПланПоМесяцам.ToDictionary(м => м.Начало);
        var месяцы = new List<DateOnly>();
        if (факт.Count + план.Count > 0)
        {
            // The axis steps one month at a time from the earliest to the latest key of fact and
            // plan, so months with neither still get a zero bar.
            var первый = факт.Keys.Concat(план.Keys).Min();
            for (var м = первый; м <= факт.Keys.Concat(план.Keys).Max(); м = м.AddMonths(1))
                месяцы.Add(м);
        }

        var сДоходом = р.Принесло > 0 || р.ВпередиДоход > 0;

        Столбики = месяцы.Select(м =>
        {
            факт.TryGetValue(м, out var ф);
            план.TryGetValue(м, out var п);
            // The trailing dot of the short month name is trimmed; a two-digit year is added to
            // January only when the chart spans more than 12 months.
            var подпись = м.ToString("MMM", Русская).TrimEnd('.')
                + (месяцы.Count > 12 && м.Month == 1 ? " " + м.ToString("yy") : string.Empty);
            // Income is null rather than 0 when the project has no actual or planned income, so
            // the bar shows expenses alone.
            return new Столбик(подпись, ф?.Расход ?? 0, сДоходом ? ф?.Доход ?? 0 : null, п?.Расход ?? 0, п?.Доход ?? 0);
        }).ToList();
        // A single bar does not count as a chart.
        ЕстьСтолбики         = Столбики.Count > 1;
        ЕстьПланНаГрафике    = р.ПланПоМесяцам.Count > 0;
        ЕстьДоходНаГрафике   = сДоходом;

        // «Итог, накопленный» — линия баланса проекта: сумма всех записей до конца месяца.
        var накоплено = 0L;
        var линия = new List<ТочкаЛинии>();
        foreach (var м in р.ПоМесяцам)
        {
            // The running total adds each month's result and is dated the month's last day: a
            // month starting 1 Mar gives 31 Mar. Division by Деньги.Множитель(знаков) turns the
            // long sum into a decimal. Only factual months feed the line, so it can be shorter
            // than the bar axis.
            накоплено += м.Итог;
            линия.Add(new ТочкаЛинии(м.Начало.AddMonths(1).AddDays(-1), (decimal)накоплено / Деньги.Множитель(знаков)));
        }
        ЛинияИтога       = линия;
        // The line is shown only with income or debts, and needs at least two points.
        ЕстьЛинияИтога   = (ЕстьПринесло || ЕстьДолги) && линия.Count > 1;

        // Max with 1 keeps denominators above zero, so an empty total yields shares of 0.
        // Categories, places, participants and tags are shares of spending; only sources use the
        // income total.
        var всего      = Math.Max(1L, р.Потрачено);
        var всегоДоход = Math.Max(1L, р.Принесло);
        НаЧто          = р.НаЧто.Select(д => new ДоляПоказ(д.Ид, д.Название, Показать(д.Сумма), Записей(д.Записей), д.Сумма / (double)всего, false)).ToList();
        ОткудаПришло   = р.ОткудаПришло.Select(д => new ДоляПоказ(д.Ид, д.Название, Показать(д.Сумма), Записей(д.Записей), д.Сумма / (double)всегоДоход, false)).ToList();
        Места          = р.Места.Select(д => new ДоляПоказ(null, д.Название, Показать(д.Сумма), Записей(д.Записей), д.Сумма / (double)всего, false)).ToList();
        Участники      = р.Участники.Select(д => new ДоляПоказ(null, д.Название, Показать(д.Сумма), Записей(д.Записей), д.Сумма / (double)всего, false,
                             Аватар: д.Ид is { } ид && аватарки is not null ? аватарки.GetValueOrDefault(ид) : null)).ToList();
        Теги           = р.Теги.Select(д => new ДоляПоказ(null, д.Название, Показать(д.Сумма), Записей(д.Записей), д.Сумма / (double)всего, false)).ToList();
        Крупнейшие     = р.Крупнейшие.Select(з => new КрупнаяЗаписьПоказ(
                             з.Дата.ToString("d MMM yyyy", Русская).Replace(".", ""), Показать(з.Сумма),
                             з.Статья + (з.Примечание.Length > 0 ? " · " + з.Примечание : string.Empty), з.Где)).ToList();
        Знаков = знаков;

        // Captures знаков from the constructor, so every amount in the summary uses the same digit
        // count.
        string Показать(long с) => Деньги.Показать(с, знаков, false);

        // Короткая дата для строки ленты: «д ммм», а для прошлого или будущего года — с годом.
        string Нод(DateOnly д)
            => д.ToString(д.Year == сегодня.Year ? "d MMM" : "d MMM yyyy", Русская).Replace(".", "");
    }

    public Guid   ПроектИд { get; }
    public bool   Открыт       { get; }
    public bool   ЕстьПлан     { get; }
    public bool   ЕстьДоОкончания { get; }
    public bool   СрокПрошёл      { get; }
    public bool   ЕстьСмета       { get; }
    public bool   ЕстьВпереди     { get; }
    public bool   ЕстьВпередиПринесёт { get; }
    public bool   ЕстьПрогноз     { get; }
    public bool   ЕстьВехи        => Вехи.Count > 0;
    public bool   ЕстьЕщёВех      => ЕщёВех.Length > 0;
    public bool   ВышеСметы       { get; }
    public string СрокПлан        { get; } = string.Empty;
    public string СрокФакт        { get; } = string.Empty;
    public string ДоОкончания     { get; } = string.Empty;
    public string Смета           { get; } = string.Empty;
    public string ВпередиПоПлану  { get; } = string.Empty;
    public string ВпередиПринесёт { get; } = string.Empty;
    public string ПодсказкаВпереди { get; } = string.Empty;
    public IReadOnlyList<СтрокаВехи> Вехи { get; } = Array.Empty<СтрокаВехи>();
    public string ЕщёВех          { get; } = string.Empty;
    public string ЗаголовокВех    { get; } = "ПЛАН";
    public string ДоляСметы       { get; } = string.Empty;
    public GridLength ШиринаПотрачено { get; } = new GridLength(0, GridUnitType.Star);
    public GridLength ШиринаВпереди   { get; } = new GridLength(0, GridUnitType.Star);
    public GridLength ШиринаЗапаса    { get; } = new GridLength(1, GridUnitType.Star);

    public string Заголовок    { get; }
    public string Подзаголовок { get; }
    public string Потрачено    { get; }
    public string Принесло     { get; }
    public string Итог         { get; }
    public bool   ИтогМинус    { get; }
    public bool   ЕстьПринесло { get; }
    /// <summary>В проекте есть долговые записи — «в долг/вернули/не вернули» показываем только тогда.</summary>
    public bool   ЕстьДолги    { get; }
    public string ДалиВДолг    { get; }
    public string Вернули      { get; }
    public string НеВернули    { get; }
    public bool   ЕстьНеВернули { get; }
    /// <summary>Подпись столбика: «Не вернули» или, когда вернули больше — «Вернули сверх долга».</summary>
    public string ПодписьНеВернули { get; }
    public bool   ВернулиСверх { get; }
    public bool   ЕстьЗаписи   { get; }
    /// <summary>Записи без курса на день записи — в суммах справки их нет, об этом написано отдельной строкой.</summary>
    public string БезКурса     { get; }
    public bool   ЕстьБезКурса => БезКурса.Length > 0;
    /// <summary>Столбики графика на общей полосе месяцев: подписи и значения, без фигур.</summary>
    public IReadOnlyList<Столбик>     Столбики         { get; }
    public bool   ЕстьСтолбики       { get; }
    public bool   ЕстьПланНаГрафике  { get; }
    public bool   ЕстьДоходНаГрафике { get; }
    /// <summary>«Итог, накопленный» чертой по месяцам — баланс проекта от начала.</summary>
    public IReadOnlyList<ТочкаЛинии> ЛинияИтога { get; }
    public bool   ЕстьЛинияИтога { get; }
    public IReadOnlyList<ДоляПоказ>   НаЧто      { get; }
    public IReadOnlyList<ДоляПоказ>   ОткудаПришло { get; }
    public IReadOnlyList<ДоляПоказ>   Места      { get; }
    public IReadOnlyList<ДоляПоказ>   Участники  { get; }
    public IReadOnlyList<ДоляПоказ>   Теги       { get; }
    public IReadOnlyList<КрупнаяЗаписьПоказ> Крупнейшие { get; }
    public int    Знаков       { get; }
    public bool   ЕстьНаЧто    => НаЧто.Count > 0;
    public bool   ЕстьОткуда   => ОткудаПришло.Count > 0;
    public bool   ЕстьМеста    => Места.Count > 0;
    public bool   ЕстьУчастники => Участники.Count > 0;
    public bool   ЕстьТеги     => Теги.Count > 0;
    public bool   ЕстьКрупнейшие => Крупнейшие.Count > 0;
    /// <summary>Вложения строк проекта. Задаётся создателем.</summary>
    public ВложенияВПанели Вложения { get; init; }
    /// <summary>
    /// No attachments object counts as no attachments.
    /// </summary>
    public bool ЕстьВложения => Вложения?.Есть ?? false;

    /// <summary>Прогноз суммы текущих трат — потрачено плюс ожидается по плану. Пустой без сметы и без плановых расходов.</summary>
    public string Прогноз { get; } = string.Empty;
    /// <summary>Переход из справки к записям проекта в реестре.</summary>
    public Action<Guid>? ВРеестр { get; set; }
    /// <summary>
    /// Navigation is offered only when a callback is attached and the project has records to show.
    /// </summary>
    public bool МожноВРеестр                => ВРеестр is not null && ЕстьЗаписи;
    public void ПоказатьВРеестре()           => ВРеестр?.Invoke(ПроектИд);
    /// <summary>Проведение плановой записи по её ид. Задаётся создателем.</summary>
    public Action<Guid>? Провести { get; init; }
    /// <summary>«Провести» у вехи плана: запись случилась и входит в остатки и «потрачено».</summary>
    public Task ВнестиПлатежAsync(СтрокаВехи веха) { Провести?.Invoke(веха.ОперацияИд); return Task.CompletedTask; }

    /// <summary>«9 сен 2025 — 1 янв 2026» или «9 сен 2025», если день совпал.</summary>
    private static string Срок(DateOnly с, DateOnly по)
    {
        var н = с.ToString("d MMM yyyy", Русская).Replace(".", "");
        var к = по.ToString("d MMM yyyy", Русская).Replace(".", "");
        // Equal days collapse to a single date.
        return с == по ? н : н + " — " + к;
    }

    private static string Записей(int n)
    {
        // Russian agreement: 11–14 in the last two digits always take "записей"; otherwise the
        // last digit decides, 1 gives "запись", 2–4 "записи", the rest "записей". So 21 gives "21
        // запись" and 112 gives "112 записей".
        if (n % 100 is >= 11 and <= 14) return $"{n} записей";
        return (n % 10) switch { 1 => $"{n} запись", >= 2 and <= 4 => $"{n} записи", _ => $"{n} записей" };
    }

    /// <summary>Дни с согласованием по правилам ру-текста: «1 день», «2 дня», «5 дней».</summary>
    private static string Дней(int n)
    {
        // Same agreement rule as Записей, so 22 gives "22 дня" and 111 gives "111 дней".
        if (n % 100 is >= 11 and <= 14) return $"{n} дней";
        return (n % 10) switch { 1 => $"{n} день", >= 2 and <= 4 => $"{n} дня", _ => $"{n} дней" };
    }
}
