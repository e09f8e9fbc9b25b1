/*
 * Builds the text and state that the view shows for two parts of ГлубинаМодель: an explanation of
 * the declared plan (НамерениеСмыслов) with whole-point shares the user can edit, and a
 * month-by-month spending "weather" view. The selected weather month is kept as one index, year *
 * 12 + month − 1, in _месяцПогоды. ПеречитатьПогоду reloads the base currency and the map from a
 * fresh context and then calls СобратьМесяц. СобратьМесяц rebuilds the four row collections, the
 * meaning badges, the headline and its brush, and raises notifications for the dependent flags.
 * Selecting a row, or choosing the all-spending calendar, swaps КлеткиПогоды, which also refreshes
 * ЗнакиКалендаря.
 */
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлубинаМодель : ObservableObject
{
    /// <summary>Пояснения заявленного словами устройства: из чего состоит план и куда ушёл остаток дохода.</summary>
    private string СловаБюджета(НамерениеСмыслов н)
    {
        // The opening sentence is always present: it names the source periods, the spending plan,
        // and whether income is taken from the plan or from actuals.
        var слова = new List<string>
        {
            $"Заявленное — из бюджета ({string.Join(", ", н.Периоды)}): план трат {Кратко(н.ПланТрат)}, доход " +
            $"{(н.ДоходПоПлану ? "по плану" : "по факту")} {Кратко(н.Доход)}. План ветки делится по смыслам так, как ветка тратилась."
        };
        // СмыслЗапаса becomes a name only when _смыслы knows it; otherwise the value is null,
        // which decides between the branches below.
        var этаОтрасль = (Guid?)н.СмыслЗапаса is { } з && _смыслы.TryGetValue(з, out var инфо) ? инфо.Имя : null;
        // Turns on the "и целей" wording in the leftover sentences when the segment has goal
        // contributions.
        var целей = н.ЦелиЗаОтрезок > 0;
        // Branch order matters: a positive Запас with a known meaning wins, then a shortfall, then
        // leftover income with no meaning. Example: Доход 100, ПланТрат 70, ЦелиЗаОтрезок 20 and
        // no name gives 100 > 90, so the "не в счёт" sentence is added.
        if (н.Запас > 0 && этаОтрасль is { })
            слова.Add($"Остаток дохода сверх плана{(целей ? " и целей" : string.Empty)} — {Кратко(н.Запас)} — задуманный запас, в «{этаОтрасль}».");
        else if (н.НеХватает > 0)
            слова.Add(целей
                ? $"План трат и цели вместе больше дохода на {Кратко(н.НеХватает)} — запаса сверх целей нет."
                : $"План трат больше дохода на {Кратко(н.НеХватает)} — задуманного запаса нет.");
        else if (этаОтрасль == null && н.Доход > н.ПланТрат + н.ЦелиЗаОтрезок)
            слова.Add($"Остаток дохода сверх плана{(целей ? " и целей" : string.Empty)} не в счёт: у счетов накоплений нет смысла.");
        // Unassigned plan and project rows each add a sentence only when their count or amount is
        // positive.
        if (н.Неразнесено > 0)
            слова.Add($"{Кратко(н.Неразнесено)} плана — у веток без смысла: заявленное размыто, как точка с пятном.");
        if (н.СтрокПоПроектам > 0)
            слова.Add($"Строки бюджета по проектам ({н.СтрокПоПроектам}) не в счёт: у проектов смысла нет.");
        // Goal sentences are built by СловаЦелей and appended only when there is at least one
        // goal.
        if (н.Цели.Count > 0)
            слова.Add(СловаЦелей(н));
        // The sentences are joined with single spaces into one paragraph.
        return string.Join(" ", слова);
    }

    /// <summary>Пояснения целей заявленного словами устройства: какие цели внесли ежемесячный взнос в запас
    /// отрезка, куда и сколько, и чего не внесли, а почему.</summary>
    private string СловаЦелей(НамерениеСмыслов н)
    {
        var слова = new List<string>();
        // Counted goals list their monthly amount, their deadline as a МесяцыДат name (indexed by
        // Month − 1) plus the year, and their total for the segment. Срок is dereferenced with !
        // for these goals.
        var в = н.Цели.Where(ц => ц.ВСчёте).ToList();
        if (в.Count > 0)
            слова.Add((в.Count == 1 ? "Цель накопления — как просит сегодня: " : "Цели накоплений — как просят сегодня: ")
                + string.Join("; ", в.Select(ц =>
                    $"«{ц.Название}» — по {Кратко(ц.ВМесяц)} в месяц к {МесяцыДат[ц.Срок!.Value.Month - 1]} {ц.Срок!.Value.Year}, " +
                    $"за отрезок {Кратко(ц.ЗаОтрезок)}" + ((Guid?)ц.Смысл is { } с && _смыслы.TryGetValue(с, out var и) ? $", в «{и.Имя}»" : string.Empty)))
                + ".");
        // Goals not counted are listed with their НеВСчёте reason; a null reason is rendered as
        // "просит ноль".
        var не = н.Цели.Where(ц => !ц.ВСчёте).ToList();
        if (не.Count > 0)
            слова.Add("Не в заявленном: " + string.Join("; ", не.Select(ц => $"цель «{ц.Название}» — " + (ц.НеВСчёте ?? "просит ноль"))) + ".");
        return string.Join(" ", слова);
    }

    /// <summary>Доли смыслов в целых пунктах для правки рукой: из заявленного, если оно есть, иначе из картины.
    /// Остаток округления добавляется к одной доле, чтобы в сумме получилось 100%.</summary>
    /// <returns>Смысл и его доля в пунктах.</returns>
    public IReadOnlyList<(Guid Смысл, string Имя, int Доля)> ДолиДляРуки()
    {
        // With no _картина loaded there is nothing to split, so the result is an empty list.
        if (_картина is not { } картина) return [];
        // Declared sums are used when the intent exists; otherwise the shares come from the
        // current picture.
        var из = _намерение.Есть ? _намерение.Смыслы.Select(с => (с.Ид, с.Название, с.Сумма)).ToList()
            : картина.Доли.Смыслы.Select(с => (с.Ид, с.Название, с.Сумма)).ToList();
        var всего = из.Sum(с => (double)с.Сумма);
        // Each share is rounded to whole points. Math.Round defaults to banker's rounding, so 12.5
        // becomes 12. Example: three equal sums give 33, 33 and 33.
        var доли = из.Select(с => (с.Ид, с.Название, Пункты: (int)Math.Round(с.Сумма / всего * 100))).ToList();
        // Continuing the example, 100 − 99 leaves 1, which is added to the first share, giving 34,
        // 33 and 33.
        var остаток = 100 - доли.Sum(с => с.Пункты);	// округление могло провалить сумму
        if (остаток != 0 && доли.Count > 0)
        {
            // The correction goes to the first entry that has positive points, and Math.Max keeps
            // the adjusted value from going below zero.
            var куда = доли.FindIndex(с => с.Пункты > 0);
            доли[куда] = (доли[куда].Ид, доли[куда].Название, Math.Max(0, доли[куда].Пункты + остаток));
        }
        return доли;
    }

    /// <summary>Правка долей рукой: записывает заявленное рукой и перечитывает;
    /// null — заявленное снова берётся из бюджета.</summary>
    public string? ЗадатьНамерение(IReadOnlyDictionary<Guid, int>? доли)
    {
        // A dictionary whose values sum to zero or less is rejected with a message. A null
        // dictionary passes through and means "take the intent from the budget again".
        if (доли != null && доли.Values.Sum() <= 0)
            return "Хотя бы у одного смысла доля должна быть больше нуля.";
        // The write runs inside an undo-journal scope whose label depends on null versus manual
        // shares. Both scopes are disposed before the reread.
        using (var контекст = _сессия.СоздатьКонтекст())
        using (ЖурналОтмены.Начать(доли == null ? "заявленное — снова из бюджета" : "заявленное рукой"))
            Глубина.ЗаписатьНамерение(контекст, доли);
        // The reread happens after the context is disposed, so the view reflects the stored
        // result. A null return signals success to the caller.
        Перечитать();
        return null;
    }

    /// <summary>
    /// Converts a fraction to whole points and picks the Russian plural form. Examples: 0.21 gives
    /// "21 пункт", 0.23 gives "23 пункта", and 0.12 gives "12 пунктов", because 12 falls in the
    /// 12–14 exclusion.
    /// </summary>
    private static string Пункты(double д)
    {
        var п = (int)Math.Round(д * 100);
        var о = п % 10; var оо = п % 100;
        var слово = о == 1 && оо != 11 ? "пункт" : о is >= 2 and <= 4 && оо is < 12 or > 14 ? "пункта" : "пунктов";
        return п + " " + слово;
    }

    /// <summary>
    /// These flags are raised together at the end of СобратьМесяц, after the collections are
    /// refilled.
    /// </summary>
    public bool ЕстьУдивления => Удивления.Count > 0;
    public bool ЕстьЗабыли => Забыли.Count > 0;
    public bool ЕстьРаноСудить => РаноСудить.Count > 0;
    public bool ЕстьКакОбычно => КакОбычно.Count > 0;
    public bool ЕстьСмыслыПогоды => СмыслыПогоды.Count > 0;
    /// <summary>Месяц посчитан по записям; нет — только «как есть» под пояснением.</summary>
    public bool ПогодаСИсторией => _погода is { МалоИстории: false };
    /// <summary>
    /// When _погода is null, both history flags are false.
    /// </summary>
    public bool ПогодаБезИстории => _погода is { МалоИстории: true };

    /// <summary>
    /// A negative index means no month is chosen yet. Example: 24293 % 12 = 5 selects the sixth
    /// name in МесяцыИм, and 24293 / 12 = 2024. The first letter is upper-cased with the current
    /// culture.
    /// </summary>
    public string МесяцПогодыТекст => _месяцПогоды < 0 ? string.Empty
        : char.ToUpper(МесяцыИм[_месяцПогоды % 12][0], System.Globalization.CultureInfo.CurrentCulture) +
          МесяцыИм[_месяцПогоды % 12][1..] + " " + (_месяцПогоды / 12);

    /// <summary>Есть месяц раньше — не раньше месяца первой записи.</summary>
    public bool МожноРаньше => _карта is { Месяцев: > 0 } && _месяцПогоды > _карта.ПервыйГод * 12 + _карта.ПервыйМесяц - 1;
    /// <summary>Не дальше этого месяца — текущий; будущего у погоды нет.</summary>
    public bool МожноПозже => _месяцПогоды >= 0 && _месяцПогоды < Сегодня.Year * 12 + Сегодня.Month - 1;
    /// <summary>Выбран не текущий месяц — можно вернуться в текущий.</summary>
    public bool НеСегодня => МожноПозже;

    /// <summary>
    /// Setting a new value clamps it between the month of the first record and the current month,
    /// then rebuilds the month. The value is ignored when it is unchanged or no map is loaded.
    /// </summary>
    public int ВыбранМесяцПогоды
    {
        get => _месяцПогоды;
        set
        {
            if (value == _месяцПогоды || _карта == null) return;
            var первый = _карта.ПервыйГод * 12 + _карта.ПервыйМесяц - 1;
            var последний = Сегодня.Year * 12 + Сегодня.Month - 1;
            _месяцПогоды = Math.Clamp(value, первый, последний);
            СобратьМесяц();
        }
    }

    /// <summary>
    /// Navigation goes through the setter, so stepping past either end is clamped.
    /// </summary>
    public void МесяцРаньше() => ВыбранМесяцПогоды = _месяцПогоды - 1;
    public void МесяцПозже() => ВыбранМесяцПогоды = _месяцПогоды + 1;
    public void МесяцСегодня() => ВыбранМесяцПогоды = Сегодня.Year * 12 + Сегодня.Month - 1;

    /// <summary>Главная фраза месяца — больше обычного, как обычно, меньше обычного — и её цвет;
    /// в идущем месяце — приписка, что это пока не вывод.</summary>
    public string ИтогПогоды
    {
        // These private setters use SetProperty, so bindings are notified only when the value
        // actually changes.
        get => _итогПогоды;
        private set => SetProperty(ref _итогПогоды, value);
    }

    /// <summary>Во что вошёл выбранный месяц: «Мир: …» — слова устройства; курса за месяц нет — пусто.</summary>
    public string МирМесяцаТекст
    {
        get => _мирМесяца;
        private set => SetProperty(ref _мирМесяца, value);
    }

    /// <summary>«Мир:» не выводится, когда курса за месяц нет.</summary>
    public bool ЕстьМирМесяца => МирМесяцаТекст.Length > 0;

    public IBrush ИтогКисть
    {
        get => _итогКисть;
        private set => SetProperty(ref _итогКисть, value);
    }

    /// <summary>Почему у месяца нет «обычно»: до него меньше года записей; иначе пусто.</summary>
    public string МалоИсторииТекст
    {
        get => _малоИстории;
        private set => SetProperty(ref _малоИстории, value);
    }

    public IReadOnlyList<КлеткаПогоды> КлеткиПогоды
    {
        get => _клетки;
        // ЗнакиКалендаря is derived from the cells, so it is notified with every replacement.
        private set { SetProperty(ref _клетки, value); OnPropertyChanged(nameof(ЗнакиКалендаря)); }
    }

    /// <summary>Клетки календаря для вида: по одной на месяц.</summary>
    public IReadOnlyList<ЗнакКлеткиПогоды> ЗнакиКалендаря => КлеткиПогоды.Select(к => new ЗнакКлеткиПогоды(
        МесяцыИм[к.Месяц - 1][..3] + " " + к.Год, Кратко(к.Факт), Слой(ЦветВида(к.Вид, к.Отклонение), 38),
        new ImmutableSolidColorBrush(ЦветВида(к.Вид, к.Отклонение)))).ToList();

    /// <summary>
    /// The article's name is used only while that article still exists among the map's units;
    /// otherwise the label falls back to all spending.
    /// </summary>
    public string ПодписьКалендаря => _статьяКалендаря is { } ид
        && _карта?.Единицы.FirstOrDefault(е => е.Ид == ид) is { } е
        ? "КАЛЕНДАРЬ ПОГОДЫ · " + е.Название.ToUpper(System.Globalization.CultureInfo.CurrentCulture)
        : "КАЛЕНДАРЬ ПОГОДЫ · ВСЕ ТРАТЫ";

    public СтрокаПогоды? ВыбранаСтрокаПогоды
    {
        get => _строка;
        private set
        {
            // The previous row's Выбрана flag is cleared before the swap, so at most one row is
            // marked. Dependent properties are then notified by hand.
            if (_строка != null) _строка.Выбрана = false;
            SetProperty(ref _строка, value);
            if (value != null) value.Выбрана = true;
            OnPropertyChanged(nameof(ЕстьСтрокаПогоды));
            OnPropertyChanged(nameof(ПогодаПодробно));
            OnPropertyChanged(nameof(ПодвалПогодыВиден));
        }
    }

    public bool ЕстьСтрокаПогоды => _строка != null;
    /// <summary>Строка выбрана или пояснения включены — тогда подвал с объяснением виден.</summary>
    public bool ПодвалПогодыВиден => ЕстьСтрокаПогоды || ПоясненияВидны;

    /// <summary>Подробно про выбранную в колонке строку: факт, обычное, сезон и какой месяц в какую сторону.</summary>
    public string ПогодаПодробно
    {
        get
        {
            // Returns empty when no row is selected or no month is built.
            if (_строка?.Погода is not { } с || _погода is not { } месяц) return string.Empty;
            var о = с.Оценка;
            var когда = $"{МесяцыИм[месяц.Месяц - 1]} {месяц.Год}";
            // Without history there is no expected value, so only the actual amount and the reason
            // are shown.
            if (о.Вид == ВидПогоды.Нечем)
                return когда + ": " + Полно(о.Факт) + ". До этого месяца меньше года записей — обычное ещё не известно.";
            // The season factor is mentioned only when past years exist and it differs from 1 by
            // more than 0.15. Example: 1.2 is shown as "1,2" in ru-RU format, while 1.1 is
            // omitted.
            var везде = о.ЛетСезона > 0 && Math.Abs(о.Сезон - 1) > 0.15
                ? $" × сезон {МесяцыРод[месяц.Месяц - 1]} {о.Сезон.ToString("0.0#", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"))} " +
                  $"(по прошлым годам: {о.ЛетСезона})"
                : string.Empty;
            var словом = $"{char.ToUpper(когда[0])}{когда[1..]}: {Полно(о.Факт)}. ";
            // An upper bound of zero or less means this spending is normally absent in this month,
            // so only the average level is given.
            if (о.Верх <= 0)
                словом += $"В {МесяцыПр[месяц.Месяц - 1]} этой траты обычно не бывает: средний месяц последнего года {Кратко(о.Уровень)}{везде}.";
            else
                словом += $"Обычно ≈ {Кратко(о.Ожидание)}, коридор {Кратко(о.Низ)}–{Кратко(о.Верх)}: " +
                    $"средний месяц последнего года {Кратко(о.Уровень)}{везде}.";
            // СловоВида appends which way the month deviated.
            return словом + " " + СловоВида(о, с);
        }
    }

    public void ВыбратьСтрокуПогоды(СтрокаПогоды строка)
    {
        ВыбранаСтрокаПогоды = строка;
        // Choosing a row also switches the calendar to that article.
        _статьяКалендаря = строка.Ид;
        КлеткиПогоды = _карта?.Календарь(строка.Ид) ?? Array.Empty<КлеткаПогоды>();
        OnPropertyChanged(nameof(ПодписьКалендаря));
        OnPropertyChanged(nameof(КалендарьСтатьи));
    }

    /// <summary>Календарь погоды — одной статьи, а не всех трат.</summary>
    public bool КалендарьСтатьи => _статьяКалендаря is not null;

    public void КалендарьВсехТрат()
    {
        _статьяКалендаря = null;
        // Clearing the article id makes the map build the calendar for all spending.
        КлеткиПогоды = _карта?.Календарь(null) ?? Array.Empty<КлеткаПогоды>();
        OnPropertyChanged(nameof(ПодписьКалендаря));
        OnPropertyChanged(nameof(КалендарьСтатьи));
    }

    /// <summary>Записи выбранной строки за выбранный месяц — в реестр, с первого по последнее число месяца.</summary>
    public void ЗаписиМесяцаВРеестре()
    {
        if (_строка is not { } с || _погода is not { } м) return;
        // The range runs from the 1st of the month to the day before the next 1st. Example:
        // February 2024 gives 1 to 29 February. Nothing happens when ВРеестр is null.
        ВРеестр?.Invoke(с.Ид, new DateOnly(м.Год, м.Месяц, 1), new DateOnly(м.Год, м.Месяц, 1).AddMonths(1).AddDays(-1));
    }

    private void ПеречитатьПогоду()
    {
        // The key from Начать is handed back to Посчитано once the rebuild completes.
        var ключ = _свежестьПогоды.Начать();
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            var валюта = контекст.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
            // With no base currency the code uses 2 decimals, and the symbol falls back to the
            // currency code, then to an empty string.
            _знаков = валюта?.ЗнаковПослеЗапятой ?? 2;
            _символ = string.IsNullOrEmpty(валюта?.Символ) ? валюта?.Код ?? string.Empty : валюта.Символ;
            // The map is built while the context is still open.
            _карта = new СлужбаПогоды(контекст, Сегодня).Построить();
        }
        // On the first load the current month is selected.
        if (_месяцПогоды < 0) _месяцПогоды = Сегодня.Year * 12 + Сегодня.Month - 1;
        var к = _карта!;
        // An article calendar survives a reload only if the article still exists; otherwise the
        // calendar shows all spending and the stale id is cleared.
        КлеткиПогоды = к.Календарь(_статьяКалендаря is { } ид && _карта.Единицы.Any(е => е.Ид == ид) ? ид : null);
        if (_статьяКалендаря is { } пропала && _карта.Единицы.All(е => е.Ид != пропала))
            _статьяКалендаря = null;
        OnPropertyChanged(nameof(ПодписьКалендаря));
        OnPropertyChanged(nameof(КалендарьСтатьи));
        СобратьМесяц();
        _свежестьПогоды.Посчитано(ключ);
    }

    private void СобратьМесяц()
    {
        if (_карта == null) return;
        // Decodes the index back into a year and a 1-based month number.
        var год = _месяцПогоды / 12;
        var номер = _месяцПогоды % 12 + 1;
        _погода = _карта.Месяц(год, номер);
        var месяц = _погода;
        // The selected row's id is kept before the lists are cleared, so the same article can be
        // reselected below.
        var строка = _строка?.Ид;
        Удивления.Clear(); Забыли.Clear(); РаноСудить.Clear(); КакОбычно.Clear();
        // Rows are ordered by the size of their deviation, then by amount. Each row goes into one
        // list according to its kind.
        foreach (var с in месяц.Статьи.OrderByDescending(с => Math.Abs(с.Оценка.Отклонение)).ThenByDescending(с => с.Оценка.Факт))
        {
            var отк = Строка(с, месяц);
            switch (с.Оценка.Вид)
            {
                case ВидПогоды.Больше or ВидПогоды.Меньше or ВидПогоды.Выскочило: Удивления.Add(отк); break;
                case ВидПогоды.Пропало: Забыли.Add(отк); break;
                case ВидПогоды.Рано: РаноСудить.Add(отк); break;	// чтобы «ещё нет» не выглядел как «меньше обычного»
                default: КакОбычно.Add(отк); break;
            }
        }
        // The usual rows and the too-early rows are re-sorted by amount alone, while the surprise
        // lists keep their deviation order.
        Пересортировать(КакОбычно); Пересортировать(РаноСудить);
        СмыслыПогоды.Clear();
        foreach (var см in месяц.Смыслы)
        {
            // Meanings not found in _смыслы get the Серый color.
            var цвет = см.Ид is { } ид && _смыслы.TryGetValue(ид, out var и) ? и.Цвет : Серый;
            СмыслыПогоды.Add(new ЗнакСмыслаПогоды(см.Название, new ImmutableSolidColorBrush(цвет), Коротко(см.Оценка),
                new ImmutableSolidColorBrush(ЦветВида(см.Оценка.Вид, см.Оценка.Отклонение, 0xC0))));
        }
        var всего = месяц.Всего;
        ИтогКисть = new ImmutableSolidColorBrush(ЦветВида(всего.Вид, всего.Отклонение));
        var вМесяце = "в " + МесяцыПр[номер - 1];
        // The headline wording depends on the month's overall kind. For a month still in progress,
        // the text shows today's date and explains that "меньше обычного" is not yet known.
        ИтогПогоды = всего.Вид switch
        {
            ВидПогоды.Нечем => $"Траты {Кратко(всего.Факт)}.",
            ВидПогоды.Рано => $"Траты {Кратко(всего.Факт)} по {Сегодня:dd.MM} — обычно {вМесяце} " +
                $"{Кратко(всего.Низ)}–{Кратко(всего.Верх)}. Месяц идёт: «меньше обычного» будет видно, когда он кончится.",
            ВидПогоды.Больше => $"Траты {Кратко(всего.Факт)} — обычно {вМесяце} {Кратко(всего.Низ)}–{Кратко(всего.Верх)}: больше обычного{Раз(всего)}.",
            ВидПогоды.Меньше => $"Траты {Кратко(всего.Факт)} — обычно {вМесяце} {Кратко(всего.Низ)}–{Кратко(всего.Верх)}: меньше обычного{Процентов(всего)}.",
            _ => $"Траты {Кратко(всего.Факт)} — обычно {вМесяце} {Кратко(всего.Низ)}–{Кратко(всего.Верх)}: как обычно.",
        };
        var мир = БольшойМир.Словами(БольшойМир.Месяц(год, номер));
        // An empty world text leaves МирМесяцаТекст empty, which hides the "Мир:" line.
        МирМесяцаТекст = мир is { Length: > 0 } ? "Мир: " + мир + "." : string.Empty;
        OnPropertyChanged(nameof(ЕстьМирМесяца));
        МалоИсторииТекст = месяц.МалоИстории
            ? $"Для погоды нужен хотя бы год записей до месяца, а здесь {месяц.МесяцевИстории} {Месяцев(месяц.МесяцевИстории)}. " +
              "Пока — только как есть: какие траты были, без «обычно»."
            : string.Empty;
        // The previous selection is found again by id across all four lists; if the article is
        // gone, the selection becomes null.
        ВыбранаСтрокаПогоды = строка is { } прежняя
            ? Удивления.Concat(Забыли).Concat(РаноСудить).Concat(КакОбычно).FirstOrDefault(с => с.Ид == прежняя) : null;
        // These properties are computed from the rebuilt state, so they are notified explicitly.
        foreach (var имя in new[] { nameof(ЕстьУдивления), nameof(ЕстьЗабыли), nameof(ЕстьРаноСудить), nameof(ЕстьКакОбычно),
            nameof(ЕстьСмыслыПогоды), nameof(ПогодаСИсторией), nameof(ПогодаБезИстории), nameof(МесяцПогодыТекст),
            nameof(МожноРаньше), nameof(МожноПозже), nameof(НеСегодня), nameof(ВыбранМесяцПогоды) })
            OnPropertyChanged(имя);
    }

    private static void Пересортировать(System.Collections.ObjectModel.ObservableCollection<СтрокаПогоды> строки)
    {
        // Clearing and re-adding the items keeps the same collection instance that the views are
        // bound to.
        var порядок = строки.OrderByDescending(с => с.Погода.Оценка.Факт).ToList();
        строки.Clear();
        foreach (var с in порядок)
            строки.Add(с);
    }
}
