/*
 * Builds the one-page month summary of the home-finances app and a printable HTML copy of it.
 * Посчитать opens its own database context, reads the month's totals and the full totals of the
 * neighbouring months, and returns a ПосчитанныйМесяц. Показать applies such a result without
 * touching the database. Заполнить then turns the totals into ready display strings and row lists.
 * Назад, Вперёд and Перечитать chain Посчитать and Показать. ЛистHtml only re-renders the
 * properties Заполнить last filled, so it must run after a month has been shown.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Итоги месяца «Домашних финансов» — одной страницей, без вкладок: экран нескольких минут
/// работы в конце месяца.
/// </summary>
public sealed class ИтогиМесяцаМодель : ObservableObject
{
    private readonly СессияБазы _сессия;
    private readonly DateOnly _сегодня;
    private readonly string _имяБазы;
    /// <summary>
    /// Optional callback giving the inbox item count and a caption. It is asked again on every
    /// Заполнить, so its numbers are current at that moment.
    /// </summary>
    private readonly Func<(int Всего, string Название)>? _входящие;
    /// <summary>
    /// Always the first day of a month: the constructor and Посчитать both normalise to day 1
    /// before it is set.
    /// </summary>
    private DateOnly _месяц;
    private bool _шаг1 = true;
    /// <summary>
    /// Default formatting used by Р and the sums until Показать copies the base currency's digits
    /// and symbol from a computed month.
    /// </summary>
    private int _знаков = 2;
    private string _символ = "₽";

    /// <summary>
    /// With посчитать false, nothing is read from the database. The caller must then pass an
    /// already computed month to Показать, or every text stays empty.
    /// </summary>
    public ИтогиМесяцаМодель(СессияБазы сессия, DateOnly месяц, DateOnly сегодня,
                             string имяБазы = "", Func<(int Всего, string Название)>? входящие = null,
                             bool посчитать = true)
    {
        _сессия = сессия;
        _сегодня = сегодня;
        _имяБазы = имяБазы;
        _входящие = входящие;
        _месяц = new DateOnly(месяц.Year, месяц.Month, 1);
        if (посчитать) Перечитать();
    }

    public СессияБазы Сессия => _сессия;
    public DateOnly Месяц => _месяц;
    public string Заголовок => СлужбаИтоговМесяца.Название(_месяц);

    /// <summary>
    /// Set only by Показать from the computed month. Назад and Вперёд silently do nothing while the
    /// matching flag is false.
    /// </summary>
    public bool МожноНазад { get; private set; }
    public bool МожноВперёд { get; private set; }

    public bool Шаг1
    {
        get => _шаг1;
        set
        {
            // SetProperty returns false when the value did not change. Шаг2 is derived from the
            // same field and has no notification of its own, so it is raised here only on a real
            // change.
            if (!SetProperty(ref _шаг1, value)) return;
            OnPropertyChanged(nameof(Шаг2));
        }
    }

    /// <summary>
    /// Mirror of Шаг1, letting a view bind two radio-style controls to one field. Setting Шаг2 =
    /// true sets Шаг1 = false.
    /// </summary>
    public bool Шаг2 { get => !_шаг1; set => Шаг1 = !value; }

    public ObservableCollection<ДелоОкна> Дела { get; } = [];

    /// <summary>
    /// The neighbouring month is read and shown synchronously on the calling thread. The new month
    /// replaces _месяц inside Показать.
    /// </summary>
    public void Назад() { if (МожноНазад) Показать(Посчитать(_месяц.AddMonths(-1))); }
    public void Вперёд() { if (МожноВперёд) Показать(Посчитать(_месяц.AddMonths(1))); }

    public bool ЕстьДела => Дела.Count > 0;
    public string ПодписьШага1 => Дела.Count > 0 ? $"Порядок в учёте · {Дела.Count}" : "Порядок в учёте";

    public string Сверены { get; private set; } = string.Empty;
    public bool ЕстьСверены => Сверены.Length > 0;

    public string ВсёСделано { get; private set; } = string.Empty;

    public string ПодзаголовокЛиста { get; private set; } = string.Empty;

    /// <summary>Что не доделано в учёте. Пусто — всё в порядке.</summary>
    public string Оговорка { get; private set; } = string.Empty;
    public bool ЕстьОговорка => Оговорка.Length > 0;

    public string Пришло { get; private set; } = string.Empty;
    public string Ушло { get; private set; } = string.Empty;
    public string Осталось { get; private set; } = string.Empty;
    public string ОсталосьПодпись { get; private set; } = string.Empty;
    public bool ОсталосьМинус { get; private set; }

    public string ПришлоТогда { get; private set; } = string.Empty;
    public string УшлоТогда { get; private set; } = string.Empty;
    public string ОсталосьТогда { get; private set; } = string.Empty;

    public IReadOnlyList<СтрокаЛиста> ДеньгиСтроки { get; private set; } = [];
    public string ДеньгиПояснение { get; private set; } = string.Empty;
    public bool ЕстьДеньгиПояснение => ДеньгиПояснение.Length > 0;

    public IReadOnlyList<СтрокаЛиста> КапиталСтроки { get; private set; } = [];

    public IReadOnlyList<СтрокаЛиста> КрупныеСтроки { get; private set; } = [];
    public bool ЕстьКрупные => КрупныеСтроки.Count > 0;

    public string ПланЗаголовок { get; private set; } = string.Empty;
    public string ПланЗаголовокКрупно => ПланЗаголовок.ToUpper(Ру);
    public IReadOnlyList<СтрокаЛиста> ПланСтроки { get; private set; } = [];

    public IReadOnlyList<СтрокаЛиста> ПрочностьСтроки { get; private set; } = [];

    public string ВпередиЗаголовок { get; private set; } = string.Empty;
    public string ВпередиЗаголовокКрупно => ВпередиЗаголовок.ToUpper(Ру);
    public IReadOnlyList<СтрокаЛиста> ВпередиСтроки { get; private set; } = [];
    public bool ЕстьВпереди => ВпередиСтроки.Count > 0;

    public string ПодвалЛиста { get; private set; } = string.Empty;

    /// <summary>
    /// Re-reads the currently shown month, for example after records changed.
    /// </summary>
    public void Перечитать() => Показать(Посчитать(_месяц));

    /// <summary>
    /// Тяжёлое — чтение и вычисление — в своём контексте базы.
    /// </summary>
    public ПосчитанныйМесяц Посчитать(DateOnly месяц)
    {
        // Normalised again because the method is public and may get any day of the month.
        месяц = new DateOnly(месяц.Year, месяц.Month, 1);
        // The context is disposed when the method returns. Everything needed later is already in
        // the returned object, so Показать and ЛистHtml never touch the database.
        using var контекст = _сессия.СоздатьКонтекст();
        var службаИтогов = new СлужбаИтоговМесяца(контекст);
        // Without a base currency, amounts get 2 decimal places and an empty symbol, so the sums
        // end in a bare space.
        var валюта = new СлужбаКурсов(контекст).Базовая;
        var итоги = службаИтогов.Посчитать(месяц, _сегодня);
        return new ПосчитанныйМесяц(
            месяц, итоги,
            службаИтогов.Полный(месяц.AddMonths(-1), _сегодня),
            службаИтогов.Полный(месяц.AddMonths(1), _сегодня),
            валюта?.ЗнаковПослеЗапятой ?? 2,
            валюта is null ? string.Empty : валюта.Символ.Length > 0 ? валюта.Символ : валюта.Код);
    }

    /// <summary>
    /// Без обращения к базе: выводит на экран то, что уже посчитано.
    /// </summary>
    public void Показать(ПосчитанныйМесяц п)
    {
        _месяц = п.Месяц;
        МожноНазад = п.МожноНазад;
        МожноВперёд = п.МожноВперёд;
        // Digits and symbol must be set before Заполнить, because Р, Знак and the three headline
        // sums read them.
        _знаков = п.Знаков;
        _символ = п.Символ;
        Заполнить(п.Итоги);
        // An empty name tells bindings that every property changed. The private setters raise no
        // notifications themselves, so without this line the view would keep the old month.
        OnPropertyChanged(string.Empty);
    }

    public void Заполнить(ИтогиМесяца и)
    {
        // Zero-based month index into the 12-entry name arrays, e.g. March gives 2.
        var индекс = и.Месяц.Month - 1;
        var название = СлужбаИтоговМесяца.МесяцыПредл[индекс];
        var следующий = и.Месяц.AddMonths(1);

        // The collection is rebuilt from scratch on every fill, so repeated calls do not duplicate
        // tasks.
        Дела.Clear();
        foreach (var дело in и.Дела)
            Дела.Add(new ДелоОкна(дело.Что, дело.Подробно,
                дело.Вид == ВидДелаИтогов.Сверка ? "Сверить с банком…" : "Показать в ленте",
                дело.Вид, дело.СчётИд, дело.ЗаписьИд));

        // The pattern fails when the callback is null or returns zero, and then no inbox task is
        // added. The insert index equals the number of reconciliation tasks, e.g. with two of them
        // the inbox task becomes the third entry.
        if (_входящие?.Invoke() is var (вВходящих, названиеРемня) && вВходящих > 0)
            Дела.Insert(Math.Min(Дела.Count(д => д.Вид == ВидДелаИтогов.Сверка), Дела.Count),
                new ДелоОкна($"Разобрать «Входящие»: {вВходящих}", названиеРемня, "Открыть «Входящие»", null));

        Сверены = и.Сверены.Count > 0 ? "Сверены с банком: " + string.Join(", ", и.Сверены) + "." : string.Empty;

        // Always built; the view decides whether to show it, presumably when Дела is empty.
        ВсёСделано = $"В учёте за {СлужбаИтоговМесяца.Месяцы[индекс]} всё на месте: счета, которые вы сверяете, "
                   + "сверены, «Входящие» разобраны, запланированное проведено. Итоги точные.";

        ПодзаголовокЛиста = (_имяБазы.Length > 0 ? $"база «{_имяБазы}» · " : string.Empty)
                          + $"посчитано {_сегодня.ToString("d MMMM yyyy", Ру)}";

        var недоделано = new List<string>();
        // Rewrites every task into a short clause. Reconciliation tasks lose the "Сверить с
        // банком: " prefix; the others keep only the text after the last colon. For example,
        // "Разобрать «Входящие»: 3" becomes "во «Входящих» 3 — в итогах их нет". With no colon,
        // LastIndexOf gives −1 and the whole text is kept.
        foreach (var дело in Дела)
            недоделано.Add(дело.Вид switch
            {
                ВидДелаИтогов.Сверка => $"{дело.Что.Replace("Сверить с банком: ", string.Empty)} не сверен",
                ВидДелаИтогов.ПриСледующем => $"не проведено запланированное ({дело.Что[(дело.Что.LastIndexOf(':') + 1)..].Trim()}) — в итогах его нет",
                _ => $"во «Входящих» {дело.Что[(дело.Что.LastIndexOf(':') + 1)..].Trim()} — в итогах их нет",
            });
        // A net-worth mismatch is a caveat even when there are no open tasks.
        if (!и.Капитал.Сходится)
            недоделано.Add("капитал за месяц не сошёлся до копейки — подробности в «Куда всё делось»");
        Оговорка = недоделано.Count > 0 ? "Не доделано в учёте: " + string.Join("; ", недоделано) + "." : string.Empty;

        Пришло = Р(и.Пришло) + " " + _символ;
        Ушло = Р(и.Ушло) + " " + _символ;
        Осталось = Р(и.Осталось) + " " + _символ;
        // Only a negative remainder counts as a minus. Zero is styled as a plus in the printed
        // sheet.
        ОсталосьМинус = и.Осталось < 0;
        // With a month savings rate the caption shows it as a share of income, e.g. 0.18 gives
        // "Осталось — 18 % дохода".
        ОсталосьПодпись = и.Осталось >= 0
            ? (и.НормаМесяца is { } норма1 ? $"Осталось — {Процент(норма1)} дохода" : "Осталось")
            : "Ушло больше, чем пришло";

        var месяцы = СлужбаИтоговМесяца.Месяцы;
        var предыдущий = и.Прошлый;
        // Comparison lines for the previous month exist only when totals for it were returned.
        // Otherwise all three are cleared, so a month switch leaves no stale lines behind.
        if (предыдущий is not null)
        {
            var тот = месяцы[и.Месяц.AddMonths(-1).Month - 1];
            ПришлоТогда = $"{тот} — {Р(предыдущий.Заработано)}";
            УшлоТогда = $"{тот} — {Р(предыдущий.Потрачено)}";
            // The previous remainder is recomputed as earned minus spent, rather than read from a
            // stored field.
            ОсталосьТогда = $"{тот} — {Р(предыдущий.Заработано - предыдущий.Потрачено)}";
        }
        else
        {
            УшлоТогда = ОсталосьТогда = ПришлоТогда = string.Empty;
        }

        var д = и.Деньги;
        var строкиДеньги = new List<СтрокаЛиста>
        {
            new($"Было на 1 {СлужбаИтоговМесяца.МесяцыРод[индекс]}", "", Р(д.Было), false, false, false),
            new("+ доходы", "", Знак(д.Доходы), false, false, д.Доходы > 0),
            new("− на жизнь — расходы", "", Знак(-д.Расходы), false, д.Расходы > 0, false),
        };
        // The row appears only when the flow is non-zero. A positive value means money went out,
        // so the label reads "−" and the sum is shown negated. A negative value means money came
        // back from investments, and the label flips to "+".
        if (д.ВоВложения != 0) строкиДеньги.Add(new(д.ВоВложения > 0 ? "− во вложения и вещи" : "+ из вложений и вещей",
            Доли(д.Вложено), Знак(-д.ВоВложения), false, д.ВоВложения > 0, false));
        if (д.НаДолги != 0) строкиДеньги.Add(new(д.НаДолги > 0 ? "− на долги" : "+ из долгов",
            Доли(д.Долгам) + (д.НаДолги > 0 ? " · проценты — в расходах" : string.Empty),
            Знак(-д.НаДолги), false, д.НаДолги > 0, false));
        // Small residue is hidden. With 2 digits Множитель is 100, so anything under one whole
        // unit (|Прочее| < 100 minor units) gets no row.
        if (Math.Abs(д.Прочее) >= Множитель) строкиДеньги.Add(new("± прочее",
            "курс валютных счетов, обмен, помеченное #неучитывать, счета вне итогов", Знак(д.Прочее), false, false, false));
        строкиДеньги.Add(new($"Стало на {и.По.Day} {СлужбаИтоговМесяца.МесяцыРод[индекс]}",
            "", Р(д.Стало) + " (" + Знак(д.Стало - д.Было) + ")", true, false, false));
        ДеньгиСтроки = строкиДеньги;
        // Only outflows are counted, since negative flows are clamped to zero.
        var вложеноСВложенным = Math.Max(0, д.ВоВложения) + Math.Max(0, д.НаДолги);
        // The explanation appears only when income was left over, cash still fell, and some money
        // moved into investments or debts. It says the drop is not spending.
        ДеньгиПояснение = и.Осталось > 0 && д.Стало < д.Было && вложеноСВложенным > 0
            ? $"От дохода осталось {Р(и.Осталось)}, но {Р(вложеноСВложенным)} переложено во вложения и на долги — поэтому денег на картах "
              + $"стало меньше на {Р(д.Было - д.Стало)}. Это не потрачено: капитал вырос."
            : string.Empty;

        var к = и.Капитал;
        // The part of the net-worth change not explained by the other rows. For example, a change
        // of 10 000, 50 000 earned, 42 000 spent, no revaluation and 1 000 from prices gives 10
        // 000 − 9 000 = 1 000.
        var прочееКап = к.Изменение - (к.Заработано - к.Потрачено + к.ПереоценкаВещей + к.ЦенаЕдиницИзменилась);
        var строкиКапитал = new List<СтрокаЛиста>
        {
            new($"Было на 1 {СлужбаИтоговМесяца.МесяцыРод[индекс]}", "", Р(к.Было), false, false, false),
            new("+ заработано", "", Знак(к.Заработано), false, false, к.Заработано > 0),
            new("− потрачено", "", Знак(-к.Потрачено), false, к.Потрачено > 0, false),
        };
        if (к.ПереоценкаВещей != 0) строкиКапитал.Add(new(к.ПереоценкаВещей < 0 ? "Вещи подешевели — переоценка" : "Вещи подорожали — переоценка",
            "", Знак(к.ПереоценкаВещей), false, к.ПереоценкаВещей < 0, к.ПереоценкаВещей > 0));
        if (к.ЦенаЕдиницИзменилась != 0) строкиКапитал.Add(new("Курс валют и цены единиц", "",
            Знак(к.ЦенаЕдиницИзменилась), false, к.ЦенаЕдиницИзменилась < 0, к.ЦенаЕдиницИзменилась > 0));
        if (Math.Abs(прочееКап) >= Множитель) строкиКапитал.Add(new("Прочее",
            "записанное как было, обмен, помеченное #неучитывать", Знак(прочееКап), false, false, false));
        строкиКапитал.Add(new($"Стало на {и.По.Day} {СлужбаИтоговМесяца.МесяцыРод[индекс]}",
            "", Р(к.Стало) + " (" + Знак(к.Изменение) + ")", true, false, false));
        КапиталСтроки = строкиКапитал;

        // Every large record from the totals becomes a row; the sheet's note describes them as the
        // five largest.
        КрупныеСтроки = и.Крупные.Select(т => new СтрокаЛиста(
            $"{т.Дата:dd.MM} · {т.Что}", т.Пояснение, Р(т.Сумма), false, false, false)).ToList();

        var строкиПлана = new List<СтрокаЛиста>();
        // Without a plan only the heading is set and the row list stays empty. ЛистHtml then
        // prints the heading alone.
        if (!и.ЕстьПлан)
            ПланЗаголовок = $"План и факт · плана на {СлужбаИтоговМесяца.Месяцы[индекс]} не было";
        else
        {
            ПланЗаголовок = и.ЗаПлан.Count == 0
                ? $"План и факт · за план не вышли ({и.СтатейСПланом} {СлужбаИтоговМесяца.Склонить(и.СтатейСПланом, "статья", "статьи", "статей")} с планом)"
                : $"План и факт · за план вышли {и.ЗаПлан.Count} из {и.СтатейСПланом}";
            // At most five overspent items are listed, each with its excess over plan, e.g. fact
            // 12 000 against plan 10 000 gives "+2 000 к плану" before rounding.
            foreach (var стр in и.ЗаПлан.Take(5))
                строкиПлана.Add(new(стр.Название, "+" + Р(стр.Факт - стр.План) + " к плану", Р(стр.Факт) + " из " + Р(стр.План), false, true, false));
            строкиПлана.Add(new("Расходы по статьям с планом", "", Р(и.ФактПоПлановым) + " из " + Р(и.ПланРасходов), true, false, false));
            if (и.ФактБезПлана > 0) строкиПлана.Add(new("Без плана", "", Р(и.ФактБезПлана), false, false, false));
        }
        ПланСтроки = строкиПлана;

        var строкиПроч = new List<СтрокаЛиста>();
        // The earlier figure is added to the explanation only when the previous month's cushion is
        // known.
        if (и.Подушка is { } подушка) строкиПроч.Add(new("Быстрых денег хватит на",
            и.ПодушкаРаньше is { } p ? $"в {СлужбаИтоговМесяца.МесяцыПредл[и.Месяц.AddMonths(-1).Month - 1]} — {Месяцев(p)}" : "",
            Месяцев(подушка), false, false, false));
        if (и.Прочность.ЕстьДолги && и.Прочность.ДолговаяНагрузка is { } долг)
            строкиПроч.Add(new("Платежи по долгам берут", "обычно, за полгода", Процент(долг) + " дохода", false, false, false));
        if (и.НормаМесяца is { } норма) строкиПроч.Add(new(
            $"От дохода в {название} осталось",
            и.Прочность.НормаСбережений is { } завполгода ? $"за полгода — {Процент(завполгода)}" : "",
            Процент(норма), false, норма < 0, false));
        // A placeholder keeps the section visible when none of the three measures is available
        // yet.
        if (строкиПроч.Count == 0) строкиПроч.Add(
            new("Мало месяцев с записями", "числа появятся, когда наберётся хотя бы два полных месяца", "", false, false, false));
        ПрочностьСтроки = строкиПроч;

        var следующая = месяцы[следующий.Month - 1];
        // Capitalises the next month's name with Russian casing rules, e.g. the first letter of
        // the name in Месяцы.
        ВпередиЗаголовок = char.ToUpper(следующая[0], Ру) + следующая[1..] + ": что уже известно";
        // Up to 8 upcoming payments are shown as they are. Beyond that, the 7 largest are taken,
        // with unknown amounts sorted as −1 and so last, then put back in date order. For example,
        // 10 payments give 7 rows and one "ещё 3" row.
        var впереди = и.Впереди.Count <= 8 ? и.Впереди.ToList()
            : и.Впереди.OrderByDescending(в => в.Сумма ?? -1).Take(7).OrderBy(в => в.Дата).ToList();
        var списокВперёд = впереди.Select(в => new СтрокаЛиста(
            $"{в.Дата:dd.MM} · {в.Что}", "", в.Сумма is { } ссумма ? (в.Примерно ? "≈ " : "") + Р(ссумма) : "—", false, false, false)).ToList();
        if (и.Впереди.Count > впереди.Count)
        {
            var остальные = и.Впереди.Except(впереди).ToList();
            // Unknown amounts count as zero. A zero sum shows as a dash instead of "0".
            var всего = остальные.Sum(в => в.Сумма ?? 0);
            списокВперёд.Add(new($"ещё {остальные.Count}",
                string.Join(", ", остальные.Take(3).Select(в => в.Что)) + (остальные.Count > 3 ? "…" : ""),
                всего > 0 ? Р(всего) : "—", false, false, false));
        }
        // The closing total row is added only when anything is known about the next month; "≈"
        // marks it as approximate.
        if (и.Впереди.Count > 0)
            списокВперёд.Add(new($"Известно о платежах в {СлужбаИтоговМесяца.МесяцыПредл[следующий.Month - 1]}",
                "по «Запланированному», «Календарю» и «Срокам»",
                (и.ВпередиПримерно ? "≈ " : "") + Р(и.ВпередиВсего), true, false, false));
        ВпередиСтроки = списокВперёд;

        ПодвалЛиста = "Числа — те же, что в «Отчётах»: «Куда всё делось», «Бюджет», «Запас прочности», «Календарь».";
    }

    // ═══════════════════════════════════════════════════ ЛИСТ ═══════════════════════════════════════════════════

    /// <summary>
    /// Страница итогов для печати.
    /// </summary>
    public string ЛистHtml()
    {
        // Every user-visible string is HTML-encoded through Экран before it is appended. Only
        // fixed markup and CSS go in raw.
        var название = СлужбаИтоговМесяца.Название(_месяц);
        var б = new StringBuilder();
        б.Append("<!doctype html><html lang=\"ru\"><head><meta charset=\"utf-8\"><title>Итоги — ").Append(Экран(название)).Append("</title><style>")
         .Append("@page{size:A4;margin:14mm}body{font:12.5px/1.45 'Segoe UI',Inter,Arial,sans-serif;color:#1C1A15;margin:0 auto;max-width:780px}")
         .Append(".шапка{display:flex;align-items:baseline;gap:12px;border-bottom:2px solid #1C1A15;padding-bottom:5px;margin:8px 0 12px}")
         .Append(".шапка h1{margin:0;font-size:21px}.шапка span{margin-left:auto;color:#645E52;font-size:11.5px}")
         .Append(".оговорка{background:#FBF1DC;border-radius:5px;padding:5px 9px;margin-bottom:12px}")
         .Append(".главное{display:grid;grid-template-columns:repeat(3,1fr);gap:8px;margin-bottom:10px}")
         .Append(".главное div{background:#F4F0E8;border-radius:6px;padding:6px 10px}.подп{color:#645E52;font-size:11.5px}")
         .Append(".сумма{font-size:19px;font-weight:650}.тогда{color:#8D8677;font-size:11px}")
         .Append(".колонки{display:grid;grid-template-columns:1fr 1fr;gap:4px 26px}")
         .Append("h4{font-size:10.5px;letter-spacing:.06em;text-transform:uppercase;color:#645E52;margin:10px 0 3px}")
         .Append("table{width:100%;border-collapse:collapse}td{padding:2px 0;border-bottom:1px dotted #E2DBCE;vertical-align:top}")
         .Append("td.с{text-align:right;padding-left:8px;white-space:nowrap}tr.итог td{border-bottom:none;font-weight:650;padding-top:4px}")
         .Append(".пояс{font-size:10.5px;color:#8D8677}.минус{color:#9E3B2A}.плюс{color:#2C6F52}.мал{font-size:11px;color:#645E52;margin:4px 0 0}")
         .Append(".подвал{margin-top:12px;padding-top:6px;border-top:1px solid #E2DBCE;font-size:10.5px;color:#8D8677}")
         .Append("@media print{.кнопка{display:none}}.кнопка{margin:10px 0;padding:6px 14px;font:inherit;cursor:pointer}")
         .Append("</style></head><body>")
         .Append("<button class=\"кнопка\" onclick=\"window.print()\">Печать или PDF…</button>")
         .Append("<div class=\"шапка\"><h1>").Append(Экран(название)).Append("</h1><span>").Append(Экран(ПодзаголовокЛиста)).Append("</span></div>");

        if (ЕстьОговорка)
            б.Append("<div class=\"оговорка\">").Append(Экран(Оговорка)).Append("</div>");

        б.Append("<div class=\"главное\">");
        ДобавитьГлавное(б, "Пришло", Пришло, ПришлоТогда, "");
        ДобавитьГлавное(б, "Ушло", Ушло, УшлоТогда, "");
        // The third card carries a "минус" or "плюс" class, coloured by the stylesheet above.
        ДобавитьГлавное(б, ОсталосьПодпись, Осталось, ОсталосьТогда, ОсталосьМинус ? "минус" : "плюс");
        б.Append("</div><div class=\"колонки\"><div>");
        // ДобавитьТаблицу skips empty lists entirely, so sections with no rows leave no empty
        // heading.
        ДобавитьТаблицу(б, "Деньги на картах и в кошельке", ДеньгиСтроки, ДеньгиПояснение);
        ДобавитьТаблицу(б, "Капитал", КапиталСтроки);
        ДобавитьТаблицу(б, "Крупные траты месяца", КрупныеСтроки,
            ЕстьКрупные ? "Пять самых крупных записей; регулярные платежи по «Календарю» и по кредиту сюда не идут." : null);
        б.Append("</div><div>");
        // The plan heading is printed even without rows, because it also carries the "no plan"
        // message.
        if (ПланСтроки.Count > 0) ДобавитьТаблицу(б, ПланЗаголовок, ПланСтроки);
        else б.Append("<h4>").Append(Экран(ПланЗаголовок)).Append("</h4>");
        ДобавитьТаблицу(б, "Запас прочности", ПрочностьСтроки);
        ДобавитьТаблицу(б, ВпередиЗаголовок, ВпередиСтроки);
        б.Append("</div></div><div class=\"подвал\">«Домашние финансы» · Итоги месяца · ").Append(Экран(ПодвалЛиста)).Append("</div>")
         .Append("<script>window.addEventListener('load',function(){setTimeout(function(){window.print()},300)})</script>")
         .Append("</body></html>");
        return б.ToString();
    }

    private static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Ten to the power of the currency's decimal digits, e.g. 100 for 2 digits. Sums are kept as
    /// whole minor units.
    /// </summary>
    private long Множитель => (long)Math.Pow(10, _знаков);
    private string Р(long сумма)
    {
        var множ = Множитель;
        // Rounds to whole currency units, with halves going away from zero, before formatting. For
        // example, 12 350 minor units become 123.5, then 124, then 12 400. Decimal division avoids
        // floating-point error on large sums.
        var округлено = (long)Math.Round((decimal)сумма / множ, MidpointRounding.AwayFromZero) * множ;
        return Деньги.ПоказатьЦелую(округлено, _знаков);
    }
    /// <summary>
    /// Positive sums get an explicit "+", and zero is plain "0". A negative sign comes from Р's own
    /// output.
    /// </summary>
    private string Знак(long сумма) => сумма > 0 ? "+" + Р(сумма) : сумма < 0 ? Р(сумма) : "0";

    internal static string? Экран(string? текст) => WebUtility.HtmlEncode(текст);
    /// <summary>
    /// Names at most three accounts with their absolute amounts, then counts the rest, e.g. five
    /// shares give three entries and "ещё 2".
    /// </summary>
    private string Доли(IReadOnlyList<ДоляПотока> доли)
        => string.Join(" · ", доли.Take(3).Select(д => д.Счёт + " " + Р(Math.Abs(д.Сумма)))) + (доли.Count > 3 ? $" · ещё {доли.Count - 3}" : string.Empty);
    /// <summary>
    /// Takes a fraction and prints a rounded whole percent, with a typographic minus. Math.Round on
    /// decimal rounds halves to even, so 0.125 becomes "12 %".
    /// </summary>
    private static string Процент(decimal доля) => (доля < 0 ? "−" : string.Empty)
        + Math.Round(Math.Abs(доля) * 100).ToString("0", Ру) + " %";
    /// <summary>
    /// Months of cover in words. Twenty-four or more becomes "больше 2 лет". Under one month
    /// becomes days at 30 per month, e.g. 0.5 gives "15 дн.". Otherwise one optional decimal with
    /// the Russian comma is used, e.g. 3.2 gives "3,2 мес.".
    /// </summary>
    private static string Месяцев(decimal м) => м >= 24 ? "больше 2 лет"
        : м < 1 ? Math.Round(м * 30).ToString("0", Ру) + " дн."
        : м.ToString("0.#", Ру) + " мес.";

    private static void ДобавитьТаблицу(StringBuilder б, string заголовок, IReadOnlyList<СтрокаЛиста> строки, string? пояснение = null)
    {
        // An empty list prints nothing, not even the heading.
        if (строки.Count == 0) return;
        б.Append("<h4>").Append(Экран(заголовок)).Append("</h4><table>");
        foreach (var с in строки)
        {
            б.Append(с.Итог ? "<tr class=\"итог\">" : "<tr>")
             .Append("<td>").Append(Экран(с.Подпись));
            if (с.ЕстьПояснение) б.Append("<div class=\"пояс\">").Append(Экран(с.Пояснение)).Append("</div>");
            б.Append("</td><td class=\"с").Append(с.Минус ? " минус" : с.Плюс ? " плюс" : string.Empty)
             .Append("\">").Append(Экран(с.Сумма)).Append("</td></tr>");
        }
        б.Append("</table>");
        if (!string.IsNullOrEmpty(пояснение)) б.Append("<p class=\"мал\">").Append(Экран(пояснение)).Append("</p>");
    }

    /// <summary>
    /// One headline card: caption, sum and comparison line are encoded, while класс is appended to
    /// the class attribute as given.
    /// </summary>
    private static void ДобавитьГлавное(StringBuilder б, string подпись, string сумма, string тогда, string класс = "")
        => б.Append("<div><div class=\"подп\">").Append(Экран(подпись)).Append("</div><div class=\"сумма ")
           .Append(класс).Append("\">").Append(Экран(сумма)).Append("</div><div class=\"тогда\">")
           .Append(Экран(тогда)).Append("</div></div>");
}
