/*
 * Keeps per-period budget plans for items and projects and builds the plan-versus-actual view for
 * a date range. Which rows are shown, and which row receives carried-over leftovers, are stored as
 * text values in the settings table. Показать loads items, projects, plan rows and confirmed
 * income and expense splits, converts them to the base currency and adds each split to every shown
 * row whose branch covers its item or project. Plans are written only through Поставить, which
 * creates a period on its first nonzero plan and deletes the period once its last row is cleared;
 * carry-over, fill-from-median and copy all build on it. A carry-over leaves a marker built from
 * the source period's name in the target row's note, and ЕстьПеренос, ОтменитьПеренос and the view
 * later find that marker by ordinal substring search and parse amounts back out of it.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed class СлужбаБюджета
{
    /// <summary>
    /// One context is shared with the rate service created in the constructor, so both work through
    /// the same change tracker and the same open transaction.
    /// </summary>
    private КонтекстБазы _база;
    /// <summary>
    /// The two composition keys hold comma-separated GUID lists; the two transfer keys each hold a
    /// single kind:GUID pair.
    /// </summary>
    private const string КлючСтатей = "бюджет.статьи";
    private const string КлючПолучателяДоходов = "бюджет.перенос.доходы";
    private const string КлючПолучателяРасходов = "бюджет.перенос.расходы";
    private const string КлючПроектов = "бюджет.проекты";
    private readonly СлужбаКурсов _курсы;
    /// <summary>
    /// Separators inside carry-over notes: ПеренестиОстатки writes them and ОтменитьПеренос splits
    /// on them, so changing either text stops undo from reading notes already stored.
    /// </summary>
    private const string ЗнакБыло = " · было ";
    private const string ЗнакСтало = " · стало ";
    public СлужбаБюджета(КонтекстБазы база)
    {
        _база = база;
        _курсы = new СлужбаКурсов(_база);
    }
    /// <summary>
    /// An unset key yields an empty list, not null.
    /// </summary>
    public (IReadOnlyList<Guid> Статьи, IReadOnlyList<Guid> Проекты) Состав()
    {
        return (Список(КлючСтатей), Список(КлючПроектов));
    }
    public bool СоставВыбран
    {
        get{
            // True as soon as either key row exists, even with an empty value, so saving two empty
            // lists counts as a chosen but empty composition, while СброситьСостав restores the
            // default of top-level active items.
            return _база.Настройки.AsNoTracking().Any(н => (н.Ключ == КлючСтатей || н.Ключ == КлючПроектов));
        }
    }
    public void ВыбратьСостав(IEnumerable<Guid> статьи, IEnumerable<Guid> проекты)
    {
        // Both keys are only staged by Записать and then stored by the one SaveChanges, so they
        // are saved together; Distinct drops repeated ids.
        Записать(КлючСтатей, string.Join(',', статьи.Distinct()));
        Записать(КлючПроектов, string.Join(',', проекты.Distinct()));
        _база.SaveChanges();
    }
    public void СброситьСостав()
    {
        _база.Настройки.RemoveRange(_база.Настройки.Where(н => (н.Ключ == КлючСтатей || н.Ключ == КлючПроектов)));
        _база.SaveChanges();
    }
    private IReadOnlyList<Guid> Список(string ключ)
    {
        // A missing key gives an empty list; parts that fail to parse, and Guid.Empty, are
        // dropped. The stored order is kept, and Показать uses it as the row order when a
        // composition is chosen.
        return (_база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(с => Guid.TryParse(с, out var и) ? и : Guid.Empty).Where(г => г != Guid.Empty).ToList();
    }
    /// <summary>
    /// Adds or updates one setting in the change tracker only; every caller must call SaveChanges
    /// afterwards.
    /// </summary>
    private void Записать(string ключ, string значение)
    {
        var нпз = _база.Настройки.FirstOrDefault(x => x.Ключ == ключ);
        if (нпз == null)
            _база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            нпз.Значение = значение;
    }
    public (ВидСтрокиБюджета Вид, Guid Ид)? ПолучательПереноса(bool доход)
    {
        // The stored value is split on the first colon only. An empty or malformed value yields
        // null, and any kind text other than проект is read as an item.
        var п = (_база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == (доход ? КлючПолучателяДоходов : КлючПолучателяРасходов))?.Значение ?? string.Empty).Split(':', 2);
        if (п.Length != 2 || !Guid.TryParse(п[1], out var ид))
            return null;
        return п[0] == "проект" ? (ВидСтрокиБюджета.Проект, ид) : (ВидСтрокиБюджета.Статья, ид);
    }
    public void ВыбратьПолучателя(bool доход, (ВидСтрокиБюджета Вид, Guid Ид)? кто)
    {
        var ключ = доход ? КлючПолучателяДоходов : КлючПолучателяРасходов;
        var пара = кто;
        // A null recipient is stored as an empty string, which ПолучательПереноса reads back as
        // null; the GUID is written in N format, 32 digits without hyphens, which Guid.TryParse
        // accepts.
        Записать(ключ, (пара is { } с) ? $"{(с.Вид == ВидСтрокиБюджета.Проект ? "проект" : "статья")}:{с.Ид:N}" : string.Empty);
        _база.SaveChanges();
    }
    /// <summary>
    /// Builds rows for the range с–по. Splits dated in прошлые feed each row's median, but only the
    /// first entry of прошлые is used for plan lookup and leftovers. сегодня affects only the
    /// elapsed-days count.
    /// </summary>
    public БюджетОтрезка Показать(DateOnly с, DateOnly по, IReadOnlyList<(DateOnly С, DateOnly По)> прошлые, DateOnly сегодня)
    {
        var статьи = _база.Статьи.AsNoTracking().ToList();
        var проекты = _база.Проекты.AsNoTracking().ToList();
        var статьяПоИд = статьи.ToDictionary(x => x.Ид);
        var проектПоИд = проекты.ToDictionary(x => x.Ид);
        var (выбрСтатьи, выбрПроекты) = Состав();
        var составВыбран = СоставВыбран;
        // With a composition chosen, rows follow the stored order and unknown ids are dropped;
        // otherwise the rows are top-level, non-archived items sorted by type, order and name.
        var строкиСтатей = составВыбран ? выбрСтатьи.Where(статьяПоИд.ContainsKey).Select(ид => статьяПоИд[ид]).ToList() : статьи.Where(x => x.РодительИд == null && !x.Архивная).OrderBy(x => x.Тип).ThenBy(x => x.Порядок).ThenBy(x => x.Название).ToList();
        // Projects appear only when selected; there is no default project list.
        var строкиПроекты = выбрПроекты.Where(проектПоИд.ContainsKey).Select(ид => проектПоИд[ид]).ToList();
        // Periods are matched on exact start and end dates; a period with other bounds is ignored
        // even if it overlaps.
        var период = _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == с && п.ДатаПо == по);
        var планы = период == null ? [] : _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == период.Ид).ToList();
        var периодПрошлого = прошлые.Count == 0 ? null : _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == прошлые[0].С && п.ДатаПо == прошлые[0].По);
        var планыПрошлого = периодПрошлого == null ? [] : _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == периодПрошлого.Ид).ToList();
        // Any item or project with a plan in the current or first past period is appended after
        // the selected rows, so a planned row is shown even when it is not selected.
        foreach (var строкаПлана in планы.Concat(планыПрошлого))
        {
            if (строкаПлана.СтатьяИд is { } сид && статьяПоИд.TryGetValue(сид, out var ст) && строкиСтатей.All(x => x.Ид != сид)) строкиСтатей.Add(ст);
            if (строкаПлана.ПроектИд is { } пид && проектПоИд.TryGetValue(пид, out var пр) && строкиПроекты.All(x => x.Ид != пид)) строкиПроекты.Add(пр);
        }
        var меткаПрошлого = прошлые.Count == 0 ? string.Empty : МеткаПереноса(прошлые[0].С, прошлые[0].По);
        // A row's branch is every item whose path lies within the row's path, so a split on a
        // sub-item adds to each row that contains it; a selected parent and a selected child both
        // include the child's splits.
        Dictionary<Guid, HashSet<Guid>> ветвиСтатей = строкиСтатей.ToDictionary(x => x.Ид, x => статьи.Where(y => CybeRio.Core.Путь.ВходитВ(y.Путь, x.Путь)).Select(y => y.Ид).ToHashSet());
        Dictionary<Guid, HashSet<Guid>> ветвиПроектов = строкиПроекты.ToDictionary(x => x.Ид, x => проекты.Where(y => CybeRio.Core.Путь.ВходитВ(y.Путь, x.Путь)).Select(y => y.Ид).ToHashSet());
        // Actuals are loaded from the earliest past start, or from с if that is earlier, up to по;
        // splits dated outside every period are dropped in the loop.
        var самоеРаннее = прошлые.Select(п => п.С).DefaultIfEmpty(с).Min();
        if (самоеРаннее > с) самоеРаннее = с;
        var единицы = ЕдиницаЗаписи.За(_база, самоеРаннее, по);
        // Only confirmed income and expense operations are kept, and a split's own project
        // overrides the operation's. The note filter runs in memory after AsEnumerable. Operations
        // missing from единицы are dropped, because единицы supplies the unit used for conversion.
        var операции = _база.Разбиения.AsNoTracking().Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о }).Where(h => h.о.Подтверждена && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход) && h.о.Дата >= самоеРаннее && h.о.Дата <= по).Select(h => new { h.о.Ид, h.о.Дата, h.о.Вид, h.р.СтатьяИд, h.р.Сумма, Проект = h.р.ПроектИд ?? h.о.ПроектИд, h.о.Примечание, ПримечаниеСтроки = h.р.Примечание }).AsEnumerable().Where(х => !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки) && единицы.ContainsKey(х.Ид)).ToList();
        var расходныеВиджета = Возврат.РасходныеСтатьи(_база);
        var строкиИд = строкиСтатей.Select(x => x.Ид).ToHashSet();
        // Folders that are not rows, have children, lie inside no row and contain at least one
        // row. A split booked directly on such a folder falls into no row's branch, so it gets a
        // separate row; for example, with only a child of Food selected, a split on Food itself
        // goes to "Food — без уточнения".
        var папкиСами = статьи.Where(п => !строкиИд.Contains(п.Ид) && статьи.Any(д => д.РодительИд == п.Ид) && !строкиСтатей.Any(x => CybeRio.Core.Путь.ВходитВ(п.Путь, x.Путь)) && строкиСтатей.Any(x => x.Ид != п.Ид && CybeRio.Core.Путь.ВходитВ(x.Путь, п.Путь))).ToDictionary(п => п.Ид);
        // Сам accumulators are for folders, Ст for items and the unsuffixed ones for projects.
        // Current-period fact and counts are keyed by id; past sums are keyed by id and past
        // index. Count sets hold operation ids, so several splits of one operation count once.
        var фактСам = new Dictionary<Guid, decimal>();
        var записейСам = new Dictionary<Guid, HashSet<Guid>>();
        var прошлоеСам = new Dictionary<(Guid, int), decimal>();
        var фактСт = new Dictionary<Guid, decimal>();
        var факт = new Dictionary<Guid, decimal>();
        var записейСт = new Dictionary<Guid, HashSet<Guid>>();
        var записей = new Dictionary<Guid, HashSet<Guid>>();
        var прошлоеСт = new Dictionary<(Guid, int), decimal>();
        var прошлое = new Dictionary<(Guid, int), decimal>();
        foreach (var о in операции)
        {
            // -1 means the current period, n is an index into прошлые, and int.MinValue means the
            // split is in no period.
            int индекс = ИндексПериода(о.Дата);
            if (индекс == int.MinValue) continue;
            // A split with no base-currency conversion is skipped entirely, not counted as zero.
            if (_курсы.ВБазовой(о.Сумма, единицы[о.Ид], о.Дата) is not { } сумма) continue;
            // A return has its sign flipped, so it reduces the total of its side.
            if (Возврат.Это(о.Вид, о.СтатьяИд, расходныеВиджета)) сумма = -сумма;
            if (папкиСами.ContainsKey(о.СтатьяИд))
                if (индекс < 0) { фактСам[о.СтатьяИд] = фактСам.GetValueOrDefault(о.СтатьяИд) + сумма; if (!записейСам.TryGetValue(о.СтатьяИд, out var набор)) записейСам[о.СтатьяИд] = набор = []; набор.Add(о.Ид); }
                else прошлоеСам[(о.СтатьяИд, индекс)] = прошлоеСам.GetValueOrDefault((о.СтатьяИд, индекс)) + сумма;
            foreach (var (ст, множество) in ветвиСтатей) if (множество.Contains(о.СтатьяИд))
                if (индекс < 0) { фактСт[ст] = фактСт.GetValueOrDefault(ст) + сумма; if (!записейСт.TryGetValue(ст, out var набор)) записейСт[ст] = набор = []; набор.Add(о.Ид); }
                else прошлоеСт[(ст, индекс)] = прошлоеСт.GetValueOrDefault((ст, индекс)) + сумма;
            // Projects are matched separately from items, so one split can add to an item row and
            // to a project row.
            if (о.Проект is { } ид)
                foreach (var (пр, множество) in ветвиПроектов) if (множество.Contains(ид))
                        if (индекс < 0) { факт[пр] = факт.GetValueOrDefault(пр) + сумма; if (!записей.TryGetValue(пр, out var набор)) записей[пр] = набор = []; набор.Add(о.Ид); }
                        else прошлое[(пр, индекс)] = прошлое.GetValueOrDefault((пр, индекс)) + сумма;
        }
        // Row order: expense items, expense folder remainders, projects, income items, income
        // folder remainders.
        var итог = new List<СтрокаБюджетаОтрезка>();
        foreach (var ст in строкиСтатей.Where(x => x.Тип == ТипСтатьи.Расход)) итог.Add(Строка(ст));
        Разбивки(ТипСтатьи.Расход);
        foreach (var пр in строкиПроекты)
        {
            // A project's plan and note come from the current period only.
            var пос = планы.FirstOrDefault(п => п.ПроектИд == пр.Ид);
            итог.Add(new СтрокаБюджетаОтрезка(ВидСтрокиБюджета.Проект, пр.Ид, пр.Название + (пр.Открыт ? string.Empty : " (закрыт)"), пр.Цвет, пр.Значок, пос?.ПланСумма ?? 0, Деньги.ДоМинорной(факт.GetValueOrDefault(пр.Ид)), Медиана(прошлое, пр.Ид), записей.TryGetValue(пр.Ид, out var набор) ? набор.Count : 0, выбрПроекты.Contains(пр.Ид), false, ОстатокЗаПрошлый(прошлое, пр.Ид, планыПрошлого.FirstOrDefault(п => п.ПроектИд == пр.Ид)?.ПланСумма, пос?.Примечание, false), пос?.Примечание, null, false));
        }
        foreach (var ст in строкиСтатей.Where(x => x.Тип == ТипСтатьи.Доход)) итог.Add(Строка(ст));
        Разбивки(ТипСтатьи.Доход);
        // Per side, the transfer target is looked up by kind, id and side. Projects are built with
        // the income flag false, so a project can be a target only on the expense side.
        foreach (var доход in new[] { true, false })
        {
            var цель = ПолучательПереноса(доход);
            // True when some row of this side already has a note with the previous period's label,
            // meaning the leftover was already carried; every leftover of that side is then
            // hidden.
            bool старый = меткаПрошлого.Length > 0 && итог.Any(x => x.Доход == доход && x.Примечание?.Contains(меткаПрошлого, StringComparison.Ordinal) == true);
            var кому = цель is { } ц ? итог.FirstOrDefault(x => x.Вид == ц.Вид && x.Ид == ц.Ид && x.Доход == доход) : null;
            for (int н = 0; н < итог.Count; н++)
                if (итог[н].Доход == доход) итог[н] = итог[н] with { ПеренестиВ = кому == null || ReferenceEquals(итог[н], кому) || итог[н].БезУточнения ? null : кому.Название, ОстатокПрошлого = старый || ReferenceEquals(итог[н], кому) ? null : итог[н].ОстатокПрошлого };
        }
        // Both counts are inclusive. With с on day 1, по on day 30 and сегодня on day 10: дней 30,
        // прошло 10; before с прошло is 0, after по it is 30.
        int дней = по.DayNumber - с.DayNumber + 1;
        int прошло = сегодня < с ? 0 : сегодня > по ? дней : сегодня.DayNumber - с.DayNumber + 1;
        return new БюджетОтрезка(с, по, итог, дней, прошло);
        // The current period is checked first, so a date in both the current and a past range
        // counts as current; among past ranges the first match wins.
        int ИндексПериода(DateOnly д)
        {
            if (д >= с && д <= по) return -1;
            for (int н = 0; н < прошлые.Count; н++)
                if (д >= прошлые[н].С && д <= прошлые[н].По) return н;
            return int.MinValue;
        }
        long Медиана(Dictionary<(Guid, int), decimal> суммыПрошлого, Guid ид)
        {
            // Past periods with a zero or negative sum are left out. For example, sums 120, 0, 80
            // and 100 give the median of 120, 80 and 100, which is 100; with no positive period
            // the result is 0.
            var суммы = Enumerable.Range(0, прошлые.Count).Select(н => суммыПрошлого.GetValueOrDefault((ид, н))).Where(x => x > 0).ToList();
            return суммы.Count != 0 ? Деньги.ДоМинорной(СлужбаПрогноза.Медиана(суммы)) : 0;
        }
        long? ОстатокЗаПрошлый(Dictionary<(Guid, int), decimal> суммыПрошлого, Guid ид, long? планПрошлого, string примечание, bool доход)
        {
            // There is no leftover without a positive plan in the first past period, or once the
            // current plan's note already carries that period's label.
            if (планПрошлого is not { } план || план <= 0) return null;
            if (меткаПрошлого.Length > 0 && примечание?.Contains(меткаПрошлого, StringComparison.Ordinal) == true) return null;
            // With plan 1000 and fact 1200 this gives −200, which is kept for an expense row as an
            // overspend and becomes null for an income row.
            long остаток = план - Деньги.ДоМинорной(суммыПрошлого.GetValueOrDefault((ид, 0)));
            return !доход || остаток >= 0 ? остаток : null;
        }
        СтрокаБюджетаОтрезка Строка(CybeRio.Core.Сущности.Статья статья)
        {
            var план = планы.FirstOrDefault(п => п.СтатьяИд == статья.Ид);
            // The selected flag is true for every item when no composition is chosen.
            return new СтрокаБюджетаОтрезка(ВидСтрокиБюджета.Статья, статья.Ид, статья.Название + (статья.Архивная ? " (в архиве)" : string.Empty), статья.Цвет, статья.Значок, план?.ПланСумма ?? 0, Деньги.ДоМинорной(фактСт.GetValueOrDefault(статья.Ид)), Медиана(прошлоеСт, статья.Ид), записейСт.TryGetValue(статья.Ид, out var набор) ? набор.Count : 0, !составВыбран || выбрСтатьи.Contains(статья.Ид), статья.Тип == ТипСтатьи.Доход, ОстатокЗаПрошлый(прошлоеСт, статья.Ид, планыПрошлого.FirstOrDefault(п => п.СтатьяИд == статья.Ид)?.ПланСумма, план?.Примечание, статья.Тип == ТипСтатьи.Доход), план?.Примечание, null, false);
        }
        void Разбивки(ТипСтатьи тип)
        {
            foreach (var папка in папкиСами.Values.Where(x => x.Тип == тип).OrderBy(x => x.Порядок).ThenBy(x => x.Название))
            {
                int штук = записейСам.TryGetValue(папка.Ид, out var набор) ? набор.Count : 0;
                long м = Деньги.ДоМинорной(фактСам.GetValueOrDefault(папка.Ид));
                // A folder-remainder row is added only when it has operations or a nonzero sum; it
                // has plan 0, no leftover and the trailing true flag, which the other rows leave
                // false.
                if (штук != 0 || м != 0) итог.Add(new СтрокаБюджетаОтрезка(ВидСтрокиБюджета.Статья, папка.Ид, папка.Название + " — без уточнения", папка.Цвет, папка.Значок, 0, м, Медиана(прошлоеСам, папка.Ид), штук, true, тип == ТипСтатьи.Доход, null, null, null, true));
            }
        }
    }
    public long ФактПоПлановым(БюджетОтрезка бюджет, DateOnly с, DateOnly по)
    {
        // Only expense rows with a plan count, split into items and projects.
        var плановыеСтатьи = бюджет.Расходы.Where(x => x.ЕстьПлан && x.Вид == ВидСтрокиБюджета.Статья).Select(x => x.Ид).ToHashSet();
        var плановыеПроекты = бюджет.Расходы.Where(x => x.ЕстьПлан && x.Вид == ВидСтрокиБюджета.Проект).Select(x => x.Ид).ToHashSet();
        if (плановыеСтатьи.Count == 0 && плановыеПроекты.Count == 0) return 0;
        var статьи = _база.Статьи.AsNoTracking().ToList();
        var проекты = _база.Проекты.AsNoTracking().ToList();
        var плановыеСтр = статьи.Where(x => плановыеСтатьи.Contains(x.Ид)).ToList();
        var плановыеПрж = проекты.Where(x => плановыеПроекты.Contains(x.Ид)).ToList();
        var единицы = ЕдиницаЗаписи.За(_база, с, по);
        var операции = _база.Разбиения.AsNoTracking().Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о }).Where(h => h.о.Подтверждена && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход) && h.о.Дата >= с && h.о.Дата <= по).Select(h => new { h.о.Ид, h.о.Дата, h.о.Вид, h.р.СтатьяИд, h.р.Сумма, Проект = h.р.ПроектИд ?? h.о.ПроектИд, h.о.Примечание, ПримечаниеСтроки = h.р.Примечание }).AsEnumerable().Where(х => !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки) && единицы.ContainsKey(х.Ид)).ToList();
        var расходныеВиджета = Возврат.РасходныеСтатьи(_база);
        var словарьСтатей = статьи.ToDictionary(x => x.Ид);
        var словарьПроектов = проекты.ToDictionary(x => x.Ид);
        decimal итог = 0;
        foreach (var о in операции)
        {
            if (_курсы.ВБазовой(о.Сумма, единицы[о.Ид], о.Дата) is not { } сб) continue;
            // A zero sign means the split does not count as spending, so it is skipped.
            int всторону = Возврат.ЗнакРасхода(о.Вид, о.СтатьяИд, расходныеВиджета);
            if (всторону == 0) continue;
            decimal сумма = сб * всторону;
            // The amount is added once per planned item whose branch contains the split's item, so
            // nested planned items each count it; projects are added separately on the next line.
            if (словарьСтатей.TryGetValue(о.СтатьяИд, out var ст)) итог += плановыеСтр.Count(к => CybeRio.Core.Путь.ВходитВ(ст.Путь, к.Путь)) * сумма;
            if (о.Проект is { } ид && словарьПроектов.TryGetValue(ид, out var пр)) итог += плановыеПрж.Count(к => CybeRio.Core.Путь.ВходитВ(пр.Путь, к.Путь)) * сумма;
        }
        return Деньги.ДоМинорной(итог);
    }
    public ИтогЗаписи Поставить(DateOnly с, DateOnly по, ВидСтрокиБюджета вид, Guid ид, long план, string примечание = null)
    {
        // A zero plan clears the row; a negative plan is rejected before anything is read.
        if (план < 0) return ИтогЗаписи.Плохо(new Возражение("план", "План не бывает отрицательным."));
        if (вид == ВидСтрокиБюджета.Статья ? !_база.Статьи.Any(x => x.Ид == ид) : !_база.Проекты.Any(x => x.Ид == ид)) return ИтогЗаписи.Плохо(new Возражение("ид", вид == ВидСтрокиБюджета.Статья ? "Статья не найдена." : "Проект не найден."));
        var период = _база.ПериодыБюджета.FirstOrDefault(п => п.ДатаС == с && п.ДатаПо == по);
        if (период == null)
        {
            // Clearing a plan in a period that does not exist is a success with nothing created.
            if (план == 0) return ИтогЗаписи.Хорошо(ид);
            период = new ПериодБюджета { Название = НазваниеПериода(с, по), ДатаС = с, ДатаПо = по };
            _база.ПериодыБюджета.Add(период);
        }
        var строка = вид == ВидСтрокиБюджета.Статья ? _база.СтрокиБюджета.FirstOrDefault(x => x.ПериодИд == период.Ид && x.СтатьяИд == ид) : _база.СтрокиБюджета.FirstOrDefault(x => x.ПериодИд == период.Ид && x.ПроектИд == ид);
        if (план == 0)
        {
            if (строка != null) _база.СтрокиБюджета.Remove(строка);
            _база.SaveChanges();
            // SaveChanges runs before the Any query so the removal is visible to it; the period is
            // deleted once it has no rows left.
            if (!_база.СтрокиБюджета.Any(x => x.ПериодИд == период.Ид)) { _база.ПериодыБюджета.Remove(период); _база.SaveChanges(); }
            return ИтогЗаписи.Хорошо(ид);
        }
        if (строка == null) _база.СтрокиБюджета.Add(new СтрокаБюджета { ПериодИд = период.Ид, СтатьяИд = вид == ВидСтрокиБюджета.Статья ? ид : null, ПроектИд = вид == ВидСтрокиБюджета.Проект ? ид : null, ПланСумма = план, Примечание = примечание });
        else
        {
            строка.ПланСумма = план;
            // A null note leaves the existing note as it is; otherwise the note is appended after
            // "; " unless it is already contained. ОтменитьПеренос splits on the same separator.
            if (примечание != null && строка.Примечание?.Contains(примечание, StringComparison.Ordinal) != true)
                строка.Примечание = string.IsNullOrEmpty(строка.Примечание) ? примечание : строка.Примечание + "; " + примечание;
        }
        _база.SaveChanges();
        // Setting a plan returns the period id, while the clearing paths above return the item or
        // project id.
        return ИтогЗаписи.Хорошо(период.Ид);
    }
    public (int Перенесено, int Пропущено) ПеренестиОстатки(DateOnly откудаС, DateOnly откудаПо, DateOnly кудаС, DateOnly кудаПо, DateOnly сегодня)
    {
        // The source view is built without past periods; its plan and fact per row give the
        // leftovers.
        var прошлый = Показать(откудаС, откудаПо, [], сегодня);
        var метка = МеткаПереноса(откудаС, откудаПо);
        // Decimal places for amounts written into notes; 2 if there is no base unit.
        int знак = new СлужбаЕдиниц(_база).Базовая()?.ЗнаковПослеЗапятой ?? 2;
        var период = _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == кудаС && п.ДатаПо == кудаПо);
        var планы = период == null ? [] : _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == период.Ид).ToList();
        int перенесено = 0, пропущено = 0;
        var цели = new Dictionary<bool, (ВидСтрокиБюджета, Guid)>();
        foreach (var доход in new[] { true, false })
        {
            var цель = ПолучательПереноса(доход);
            // A saved target is used only if it is a row of the same side in the source view.
            if (цель is { } t && прошлый.Строки.Any(x => x.Вид == t.Вид && x.Ид == t.Ид && x.Доход == доход)) цели[доход] = t;
        }
        var старый = new Dictionary<bool, bool>();
        // A side counts as already carried if any target-period note has the label and belongs to
        // a source row of that side; all of that side's rows are then counted as skipped.
        foreach (var доход in new[] { true, false }) старый[доход] = планы.Any(x => x.Примечание?.Contains(метка, StringComparison.Ordinal) == true && прошлый.Строки.Any(s => s.Доход == доход && (s.Вид == ВидСтрокиБюджета.Проект ? x.ПроектИд == s.Ид : x.СтатьяИд == s.Ид)));
        var копилки = new Dictionary<bool, (long Сумма, List<string> Кто, int Штук)>();
        // Each Поставить saves inside this transaction; if an exception occurs before Commit,
        // disposal discards the changes.
        var транзакция = _база.Database.BeginTransaction();
        try
        {
            foreach (var с in прошлый.Строки.Where(с => с.ЕстьПлан))
            {
                long остаток = с.План - с.Факт;
                // Zero leftovers are skipped, and so is income that exceeded its plan.
                if (остаток == 0 || с.Доход && остаток < 0) continue;
                // The target's own leftover is not moved.
                if (цели.TryGetValue(с.Доход, out var цель) && цель.Item1 == с.Вид && цель.Item2 == с.Ид) continue;
                if (старый[с.Доход]) { пропущено++; continue; }
                // With a target on this side, the leftover is pooled together with a "name
                // ±amount" entry and a count instead of being written to its own row.
                if (цели.ContainsKey(с.Доход)) { var к = копилки.GetValueOrDefault(с.Доход, (0, new List<string>(), 0)); к.Кто.Add($"{с.Название} {(остаток > 0 ? "+" : "−")}{Деньги.Показать(Math.Abs(остаток), знак, false)}"); копилки[с.Доход] = (к.Сумма + остаток, к.Кто, к.Штук + 1); continue; }
                var было = планы.FirstOrDefault(x => с.Вид == ВидСтрокиБюджета.Проект ? x.ПроектИд == с.Ид : x.СтатьяИд == с.Ид);
                if (было?.Примечание?.Contains(метка, StringComparison.Ordinal) == true) { пропущено++; continue; }
                // The base is the existing target-period plan or, if there is none, the source
                // plan. For example, with source plan 1000, fact 700 and no target row, the result
                // is 1300 and the note says было 0, стало 1300.
                long стало = (было?.ПланСумма ?? с.План) + остаток;
                if (стало <= 0) { пропущено++; continue; }
                // The note text is label: ±leftover · было old · стало new. Undo reads back the
                // difference between стало and было, here 1300, and so removes the whole row.
                string пометка = $"{метка}: {(остаток > 0 ? "+" : "−")}{Деньги.Показать(Math.Abs(остаток), знак, false)}{ЗнакБыло}{Деньги.Показать(было?.ПланСумма ?? 0, знак, false)}{ЗнакСтало}{Деньги.Показать(стало, знак, false)}";
                if (Поставить(кудаС, кудаПо, с.Вид, с.Ид, стало, пометка).Удалось) перенесено++; else пропущено++;
            }
            foreach (var (доход, (сумма, кто, штук)) in копилки)
            {
                var цель = цели[доход];
                var было = планы.FirstOrDefault(x => цель.Item1 == ВидСтрокиБюджета.Проект ? x.ПроектИд == цель.Item2 : x.СтатьяИд == цель.Item2);
                if (было?.Примечание?.Contains(метка, StringComparison.Ordinal) == true) { пропущено += штук; continue; }
                // The pool is added to the target's existing plan, or to 0 if it has none.
                long стало = (было?.ПланСумма ?? 0) + сумма;
                if (стало <= 0) { пропущено += штук; continue; }
                // The contributor list goes in parentheses, which ОтменитьПеренос cuts off at the
                // first " (".
                string пометка = $"{метка}: {(сумма > 0 ? "+" : "−")}{Деньги.Показать(Math.Abs(сумма), знак, false)}{ЗнакБыло}{Деньги.Показать(было?.ПланСумма ?? 0, знак, false)}{ЗнакСтало}{Деньги.Показать(стало, знак, false)} ({string.Join(", ", кто)})";
                if (Поставить(кудаС, кудаПо, цель.Item1, цель.Item2, стало, пометка).Удалось) перенесено += штук; else пропущено += штук;
            }
            транзакция.Commit();
            return (перенесено, пропущено);
        }
        finally { транзакция?.Dispose(); }
    }
    public bool ЕстьПеренос(DateOnly откудаС, DateOnly откудаПо, DateOnly кудаС, DateOnly кудаПо)
    {
        var метка = МеткаПереноса(откудаС, откудаПо);
        var период = _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == кудаС && п.ДатаПо == кудаПо);
        // The notes are loaded first so the ordinal Contains runs in memory.
        return период != null && _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == период.Ид).Select(x => x.Примечание).ToList().Any(п => п?.Contains(метка, StringComparison.Ordinal) == true);
    }
    /// <summary>
    /// Reverses a carry-over by reading each marked note. Rows whose amounts could not be fully
    /// read are listed by name; some of these are still adjusted.
    /// </summary>
    public (int Отменено, IReadOnlyList<string> Пропущено) ОтменитьПеренос(DateOnly откудаС, DateOnly откудаПо, DateOnly кудаС, DateOnly кудаПо)
    {
        var метка = МеткаПереноса(откудаС, откудаПо);
        var период = _база.ПериодыБюджета.FirstOrDefault(п => п.ДатаС == кудаС && п.ДатаПо == кудаПо);
        if (период == null) return (0, []);
        int знак = new СлужбаЕдиниц(_база).Базовая()?.ЗнаковПослеЗапятой ?? 2;
        var строки = _база.СтрокиБюджета.Where(x => x.ПериодИд == период.Ид).ToList().Where(x => x.Примечание?.Contains(метка, StringComparison.Ordinal) == true).ToList();
        var пропущено = new List<string>();
        int отменено = 0;
        using var транзакция = _база.Database.BeginTransaction();
        foreach (var строка in строки)
        {
            var части = строка.Примечание.Split("; ").ToList();
            // Only the note part that starts with the label and a colon is used; rows without one
            // are left untouched and are not counted.
            var пометка = части.FirstOrDefault(ч => ч.StartsWith(метка + ":", StringComparison.Ordinal));
            if (пометка == null) continue;
            var текст = пометка[(метка.Length + 1)..].Trim();
            int скобка = текст.IndexOf(" (", StringComparison.Ordinal);
            if (скобка >= 0) текст = текст[..скобка];
            string? было = null, стало = null;
            int хвост = текст.IndexOf(ЗнакСтало, StringComparison.Ordinal);
            // стало is cut off first and then было, leaving only the signed leftover text.
            if (хвост >= 0) { стало = текст[(хвост + ЗнакСтало.Length)..]; текст = текст[..хвост]; }
            int хвост2 = текст.IndexOf(ЗнакБыло, StringComparison.Ordinal);
            if (хвост2 >= 0) { было = текст[(хвост2 + ЗнакБыло.Length)..]; текст = текст[..хвост2]; }
            // If even the leftover cannot be parsed, the row is left unchanged and its name is
            // reported.
            if (!Деньги.Разобрать(текст, знак, out long остаток)) { пропущено.Add(ИмяСтроки(строка)); continue; }
            long пл = 0, пос = 0;
            bool было2 = было != null && стало != null && Деньги.Разобрать(было, знак, out пл) && Деньги.Разобрать(стало, знак, out пос);
            // If both было and стало parse, the amount removed is their difference; otherwise it
            // is the leftover alone. For example, было 500 and стало 800 take 300 off the current
            // plan.
            long должно_быть = было2 ? пос - пл : остаток;
            long сейчас = строка.ПланСумма - должно_быть;
            // A row reverted by the leftover alone is still adjusted and counted, but its name is
            // also reported.
            if (!было2) пропущено.Add(ИмяСтроки(строка));
            части.Remove(пометка);
            строка.Примечание = части.Count > 0 ? string.Join("; ", части) : null;
            // A plan that falls to zero or below removes the row instead of storing it.
            if (сейчас <= 0) _база.СтрокиБюджета.Remove(строка);
            else строка.ПланСумма = сейчас;
            отменено++;
        }
        _база.SaveChanges();
        // A period left with no rows is deleted, as in Поставить.
        if (!_база.СтрокиБюджета.Any(x => x.ПериодИд == период.Ид)) { _база.ПериодыБюджета.Remove(период); _база.SaveChanges(); }
        транзакция.Commit();
        return (отменено, пропущено);
    }
    private string ИмяСтроки(CybeRio.Core.Сущности.СтрокаБюджета строка)
    {
        if (строка.СтатьяИд is { } ст) return _база.Статьи.AsNoTracking().Where(x => x.Ид == ст).Select(x => x.Название).FirstOrDefault() ?? "статья";
        if (строка.ПроектИд is { } пр) return _база.Проекты.AsNoTracking().Where(x => x.Ид == пр).Select(x => x.Название).FirstOrDefault() ?? "проект";
        return "строка";
    }
    /// <summary>
    /// The label embeds the period name, so changing НазваниеПериода stops older notes from being
    /// found.
    /// </summary>
    private static string МеткаПереноса(DateOnly с, DateOnly по)
    {
        return "перенос из «" + НазваниеПериода(с, по) + "»";
    }
    public int ЗаполнитьИзОбычного(БюджетОтрезка б, bool переписать = false)
    {
        // A transaction is opened only if none is running; otherwise the calls join the caller's
        // transaction, which the caller commits.
        using var транзакция = _база.Database.CurrentTransaction == null ? _база.Database.BeginTransaction() : null;
        int k = 0;
        // Rows with a positive median are planned at that median, skipping folder remainders, and
        // rows that already have a plan unless переписать is set.
        foreach (var с in б.Строки.Where(с => с.Обычно > 0 && !с.БезУточнения && (переписать || !с.ЕстьПлан)))
        {
            // The result of Поставить is ignored, so k counts calls made, not successes; no note
            // is passed, so existing notes stay.
            Поставить(б.С, б.По, с.Вид, с.Ид, с.Обычно);
            k++;
        }
        транзакция?.Commit();
        return k;
    }
    public int СкопироватьИз(DateOnly откудаС, DateOnly откудаПо, DateOnly кудаС, DateOnly кудаПо, bool переписать = false)
    {
        var период = _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == откудаС && п.ДатаПо == откудаПо);
        if (период == null) return 0;
        var свой = _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == кудаС && п.ДатаПо == кудаПо);
        // Item and project pairs already planned in the target period, used to skip them unless
        // переписать is set.
        var есть = свой == null ? [] : _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == свой.Ид).AsEnumerable().Select(x => (x.СтатьяИд, x.ПроектИд)).ToHashSet();
        using var транзакция = _база.Database.CurrentTransaction == null ? _база.Database.BeginTransaction() : null;
        int k = 0;
        foreach (var c in _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == период.Ид).ToList())
        {
            if (!переписать && есть.Contains((c.СтатьяИд, c.ПроектИд))) continue;
            // Only amounts are copied, not notes; the count includes every row not skipped by the
            // check above.
            if (c.СтатьяИд is { } статья) Поставить(кудаС, кудаПо, ВидСтрокиБюджета.Статья, статья, c.ПланСумма);
            else if (c.ПроектИд is { } пр) Поставить(кудаС, кудаПо, ВидСтрокиБюджета.Проект, пр, c.ПланСумма);
            k++;
        }
        транзакция?.Commit();
        return k;
    }
    /// <summary>
    /// Finds the plan that covers an item on a date, from the item itself or its nearest planned
    /// ancestor.
    /// </summary>
    public (string Название, DateOnly С, DateOnly По, long План, long Факт)? ПоСтатье(Guid статьяИд, DateOnly дата)
    {
        var ст = _база.Статьи.AsNoTracking().FirstOrDefault(с => с.Ид == статьяИд);
        if (ст == null) return null;
        var все = _база.Статьи.AsNoTracking().ToDictionary(с => с.Ид);
        var цепь = new List<CybeRio.Core.Сущности.Статья>();
        // The chain runs from the item up through its parents and stops at a missing parent.
        for (var т = ст; т != null; т = т.РодительИд is { } р && все.TryGetValue(р, out var п) ? п : null) цепь.Add(т);
        var иды = цепь.Select(с => с.Ид).ToList();
        // The shortest period covering the date is tried first, so a month plan wins over a year
        // plan.
        foreach (var п in _база.ПериодыБюджета.AsNoTracking().Where(п => п.ДатаС <= дата && дата <= п.ДатаПо).OrderBy(п => п.ДатаПо.DayNumber - п.ДатаС.DayNumber).ToList())
        {
            var стр = _база.СтрокиБюджета.AsNoTracking().Where(с => с.ПериодИд == п.Ид && с.СтатьяИд != null && иды.Contains(с.СтатьяИд.Value)).ToList();
            // Within a period, the item itself is checked before its ancestors; the first one with
            // a plan row is returned, with the fact of its whole branch.
            foreach (var звено in цепь)
            {
                var строка = стр.FirstOrDefault(с => с.СтатьяИд == звено.Ид);
                if (строка == null) continue;
                var ветвь = все.Values.Where(с => CybeRio.Core.Путь.ВходитВ(с.Путь, звено.Путь)).Select(с => с.Ид).ToHashSet();
                var расходныеВиджета = Возврат.РасходныеСтатьи(_база);
                var единицы = ЕдиницаЗаписи.За(_база, п.ДатаС, п.ДатаПо);
                // A split with no base-currency conversion adds 0; the sign comes from
                // ЗнакРасхода.
                decimal факт = _база.Разбиения.AsNoTracking().Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о }).Where(h => h.о.Подтверждена && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход) && h.о.Дата >= п.ДатаС && h.о.Дата <= п.ДатаПо).Select(h => new { h.о.Ид, h.о.Вид, h.р.СтатьяИд, h.р.Сумма, h.о.Дата, h.о.Примечание, ПримечаниеСтроки = h.р.Примечание }).AsEnumerable().Where(x => ветвь.Contains(x.СтатьяИд) && !НеУчитывать.Строка(x.Примечание, x.ПримечаниеСтроки) && единицы.ContainsKey(x.Ид)).Sum(x => (decimal)Возврат.ЗнакРасхода(x.Вид, x.СтатьяИд, расходныеВиджета) * (_курсы.ВБазовой(x.Сумма, единицы[x.Ид], x.Дата) ?? 0));
                return (звено.Название, п.ДатаС, п.ДатаПо, строка.ПланСумма, Деньги.ДоМинорной(факт));
            }
        }
        return null;
    }
    public IReadOnlyDictionary<Guid, long> ПланыПоСтатьям(CybeRio.Core.Отрезок отрезок)
    {
        var с = отрезок.С;
        // The end is derived from the range kind: a week ends 6 days after its start, a month the
        // day before the next month's start. Other kinds use the stated end.
        var конец = отрезок.Вид switch { ВидОтрезка.Неделя => с.AddDays(6), ВидОтрезка.Месяц => с.AddMonths(1).AddDays(-1), ВидОтрезка.Квартал => с.AddMonths(3).AddDays(-1), ВидОтрезка.Год => с.AddYears(1).AddDays(-1), _ => отрезок.По };
        var период = _база.ПериодыБюджета.AsNoTracking().FirstOrDefault(п => п.ДатаС == с && п.ДатаПо == конец);
        if (период == null) return new Dictionary<Guid, long>();
        // Only item rows with a positive plan are returned.
        return _база.СтрокиБюджета.AsNoTracking().Where(x => x.ПериодИд == период.Ид && x.СтатьяИд != null && x.ПланСумма > 0).ToDictionary(x => x.СтатьяИд.Value, x => x.ПланСумма);
    }
    public bool ЕстьПланНа(DateOnly с, DateOnly по)
    {
        return _база.ПериодыБюджета.AsNoTracking().Any(п => п.ДатаС == с && п.ДатаПо == по);
    }
    private static string НазваниеПериода(DateOnly с, DateOnly по)
    {
        var culture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
        // A full month gives the ru-RU month name and year; a full calendar year gives just the
        // year; any other range gives both dates.
        if (с.Day == 1 && по == с.AddMonths(1).AddDays(-1)) return с.ToString("MMMM yyyy", culture);
        if (с.Day == 1 && с.Month == 1 && по == new DateOnly(с.Year, 12, 31)) return с.Year.ToString();
        return $"{с:dd.MM.yyyy} — {по:dd.MM.yyyy}";
    }
    /// <summary>
    /// For today, the week and the month: the amount still allowed and the spending so far.
    /// </summary>
    public sealed record ЛимитыМожно(bool ЕстьПлан, long МожноСегодня, long ФактСегодня, long МожноНеделя, long ФактНедели, long МожноМесяц, long ФактМесяца);
    public ЛимитыМожно МожноПотратить(DateOnly сегодня, БюджетОтрезка месяц = null)
    {
        var начало = new DateOnly(сегодня.Year, сегодня.Month, 1);
        var конец = начало.AddMonths(1).AddDays(-1);
        // The month view passed in is reused only if it covers exactly this month; otherwise it is
        // built without past periods.
        var б = (месяц != null && месяц.С == начало && месяц.По == конец) ? месяц : Показать(начало, конец, [], сегодня);
        if (б.ПланВсего <= 0) return new ЛимитыМожно(false, 0, 0, 0, 0, 0, 0);
        var план = б.ПланВсего;
        var факт = б.ФактПоПлановым;
        var фактДень = ФактПоПлановым(б, сегодня, сегодня);
        // The week starts on Monday: the offset is 0 for Monday and 6 for Sunday. The start is
        // moved forward to the 1st if it falls in the previous month.
        var нача = сегодня.AddDays(-((7 + (сегодня.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)сегодня.DayOfWeek - 1)) % 7));
        var фактНед = ФактПоПлановым(б, нача < начало ? начало : нача, сегодня);
        int осталось = DateTime.DaysInMonth(сегодня.Year, сегодня.Month) - сегодня.Day + 1;
        // Today's spending is left out, so the daily limit stays the same through the day.
        var осталось_сумма = план - (факт - фактДень);
        // For example, with plan 30000, fact 10000 of which 1000 is today, and 20 days left
        // including today, the remaining amount is 21000 and the daily limit is 1050; integer
        // division drops any fraction.
        var сегодня_л = осталось_сумма > 0 ? осталось_сумма / осталось : 0;
        var воскресенье = сегодня.AddDays((7 - (int)сегодня.DayOfWeek) % 7);
        var воск = воскресенье > конец ? конец : воскресенье;
        // The days from today to Sunday inclusive, cut at the month's end; on a Thursday this is
        // 4.
        int недель = воск.DayNumber - сегодня.DayNumber + 1;
        // Continuing the example on a Thursday: 50 allowed today, 4 × 1050 − 1000 = 3200 for the
        // week, and 20000 for the month.
        return new ЛимитыМожно(true, сегодня_л - фактДень, фактДень, сегодня_л * недель - фактДень, фактНед, план - факт, факт);
    }
}
