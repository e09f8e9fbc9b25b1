/*
 * Backs the dialog that creates or edits an account or a group. The constructor loads lookup lists
 * for units, groups, projects and owners, and when editing it copies the stored account's fields
 * into string and selection properties the form binds to. Setters raise change notifications for
 * the visibility and hint properties that depend on them, so the form recomputes those as the user
 * types. Сохранить opens an undo-journal scope and calls СохранитьСделкой. That method validates
 * input, opens one database transaction on the shared context and applies each aspect through
 * СлужбаСчетов in a fixed order, committing only when every step succeeds. Any failure puts its
 * text in Беда and returns false.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using Счёт = CybeRio.Core.Сущности.Счёт;
using Отмена = CybeRio.Data.Отмена;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Карточка счёта или группы — и для создания, и для правки.
/// Всё, что правится в карточке, уходит одной транзакцией. Единицу можно менять только у счёта без движений.
/// </summary>
public sealed class КарточкаСчёта : ObservableObject, IПолеСуммы
{
    /// <summary>
    /// Shared with СлужбаСчетов, the attachment list and the pickers. СохранитьСделкой opens its
    /// transaction on this context, so writes made through it while saving belong to that one
    /// transaction.
    /// </summary>
    private readonly КонтекстБазы _база;
    private readonly СлужбаСчетов _служба;
    /// <summary>
    /// Loaded once and untracked, keyed by unit Ид. It supplies decimal places and symbols for the
    /// selected unit without querying the database again.
    /// </summary>
    private readonly Dictionary<Guid, ЕдиницаУчёта> _единицыПоИд;

    /// <summary>
    /// Null means a new record. It is not readonly because a failed save re-reads the edited
    /// account from the database into this field.
    /// </summary>
    private Счёт? _правим;
    /// <summary>
    /// This field and the next three hold stored values captured at construction. Применить and the
    /// project step compare against them, so a service is called only for aspects the user actually
    /// changed.
    /// </summary>
    private readonly Guid _былаЕдиница;
    private readonly bool _былаГруппа;
    private readonly Guid? _былРодитель;
    private Guid? _былПроект;
    /// <summary>
    /// The edited account's balance as of today; zero for a new card. ОстатокДляПодсказки uses it
    /// to warn when a rate is set on an empty account.
    /// </summary>
    private readonly long _остатокСчёта;
    /// <summary>
    /// Maps every group's Ид to its kind. It prefills the kind of a new account from its parent and
    /// drives the kind-mismatch hint.
    /// </summary>
    private readonly Dictionary<Guid, ВидСчёта> _видГруппы = new();
    /// <summary>
    /// Becomes true once the Вид setter runs. After that, choosing another parent no longer
    /// overwrites the kind the user picked.
    /// </summary>
    private bool _видВыбранРуками;
    /// <summary>
    /// Owner stored before editing. Saving writes the owner setting only when the current choice
    /// differs from this value.
    /// </summary>
    private readonly Guid? _былЧей;
    /// <summary>
    /// Amount of the edited account's starting balance, or 0 when none is set. The credit-limit
    /// warnings use it for existing accounts instead of the Сколько field.
    /// </summary>
    private readonly long _началоЗаведённого;

    /// <summary>
    /// Private; callers use Новый or Правка. With правим null the new-record branch fills defaults
    /// and returns early, and родительДляНового and этоГруппа are read only in that branch.
    /// </summary>
    private КарточкаСчёта(КонтекстБазы база, Счёт? правим, Guid? родительДляНового, bool этоГруппа)
    {
        _база = база;
        _служба = new СлужбаСчетов(база);
        _правим = правим;
        Вложения = new СписокВложений(база, КЧемуВложение.Счёт, правим?.Ид);
        СчётПроцентов = new ВыборСчёта(база);
        // Only an edited account has an Ид, so only then does the interest-target picker get the
        // account's own Ид through ВстатьНаДругой.
        if (правим is not null) СчётПроцентов.ВстатьНаДругой(правим.Ид);

        _единицыПоИд = база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);
        // Base units come first, then the rest by code. Each item is labelled as "name · code".
        Единицы = new ObservableCollection<ПунктСправочника>(
            _единицыПоИд.Values.OrderBy(е => е.Базовая ? 0 : 1).ThenBy(е => е.Код)
                .Select(е => new ПунктСправочника(е.Ид, е.Название + " · " + е.Код)));
        Виды = new ObservableCollection<ПунктВида>
        {
            new(ВидСчёта.Деньги, "Деньги"),
            new(ВидСчёта.Вложение, "Вложение"),
            new(ВидСчёта.Имущество, "Имущество"),
            new(ВидСчёта.Долг, "Долг"),
        };
        // When editing, the record's own Путь is passed so СобратьГруппы can skip the groups that
        // Путь.ВходитВ matches against it. Those groups then cannot be chosen as the parent.
        СобратьГруппы(база, свойПуть: правим?.Путь);
        СобратьПроекты(база);

        // Чей. Первый — «не задан».
        Хозяева.Add(new ПунктСправочника(null, "— не задан —"));
        // Only non-archived participants are listed, in the order СлужбаСправочников.Упорядочить
        // returns, after the "not set" item whose Ид is null.
        foreach (var у in СлужбаСправочников.Упорядочить(база.Участники.AsNoTracking()
                                                               .Where(у => !у.Архивный).ToList()))
            Хозяева.Add(new ПунктСправочника(у.Ид, у.Название));
        // The owner comes from the ЧейСчёт settings map keyed by account Ид. A new card, or an
        // account missing from the map, gets null.
        var был = правим is null ? null : CybeRio.Data.Настройки.ЧейСчёт.Прочитать(база).TryGetValue(правим.Ид, out var ч) ? ч : (Guid?)null;
        _былЧей = был;
        // An archived owner is absent from the list, so it is appended with an "(в архиве)" suffix
        // and the stored choice can still show. If the participant row no longer exists, nothing
        // is added and the selection falls back to "not set".
        if (был is { } былой && Хозяева.All(х => х.Ид != былой)
            && база.Участники.AsNoTracking().FirstOrDefault(у => у.Ид == былой) is { } было)
            Хозяева.Add(new ПунктСправочника(былой, было.Название + " (в архиве)"));
        // A null _былЧей matches the first item, whose Ид is null, so "not set" is chosen both
        // when no owner is stored and when the stored one was not found.
        _чей = Хозяева.FirstOrDefault(х => х.Ид == _былЧей) ?? Хозяева[0];
        _видГруппы = база.Счета.AsNoTracking().Where(с => с.ЭтоГруппа)
                         .ToDictionary(с => с.Ид, с => с.Вид);
        if (правим is null)
        {
            _этоГруппа = этоГруппа;
            // The top-level item is used when no parent was given or the given Ид is not among the
            // listed groups.
            _родитель = Группы.FirstOrDefault(г => г.Ид == родительДляНового) ?? Группы[0];
            var группаНового = родительДляНового;
            // A new record takes its parent group's unit when a parent is given and found;
            // otherwise it takes the base unit. For example, creating inside a group kept in a
            // foreign currency preselects that currency.
            var единицаНового = (группаНового is { } g
                    ? база.Счета.AsNoTracking().Where(с => с.Ид == g).Select(с => (Guid?)с.ЕдиницаИд).FirstOrDefault()
                    : (Guid?)null)
                ?? _единицыПоИд.Values.FirstOrDefault(е => е.Базовая)?.Ид;
            // If neither a parent unit nor a base unit matches an item, the first unit in the list
            // is used.
            _единица = Единицы.FirstOrDefault(е => е.Ид == единицаНового) ?? Единицы.FirstOrDefault()!;
            // The kind is copied from the parent group's kind when that is known; otherwise it is
            // the first item, Деньги.
            _вид = Виды.FirstOrDefault(в => родительДляНового is { } p && _видГруппы.TryGetValue(p, out var вг)
                && в.Значение == вг) ?? Виды[0];
            _цвет = null;
            // A group starts with no icon. An account starts with the first icon of Значки.Счета.
            _значок = этоГруппа ? null : CybeRio.App.ViewModels.Значки.Счета[0].Код;
            Заголовок = этоГруппа ? "Новая группа" : "Новый счёт";
            _проект = Проекты[0];
            _завестиПроект = false;
            return;
        }

        _название = правим.Название;
        _этоГруппа = правим.ЭтоГруппа;
        // The limit is shown with the unit's decimal places, defaulting to 2 when the unit is
        // unknown.
        if (правим.КредитныйЛимит is { } лимит)
            _кредитныйЛимит = Деньги.Показать(лимит, _единицыПоИд.GetValueOrDefault(правим.ЕдиницаИд)?.ЗнаковПослеЗапятой ?? 2);
        _деньПлатежа = правим.ДеньПлатежа is { } день ? день.ToString() : string.Empty;
        _какВБанке = правим.ОстатокКакВБанке;
        // A stored НачислятьРазВМесяцев of -1 means daily accrual paid out daily. It sets the
        // checkbox and the frequency 0 ("каждый день"). A null value means monthly (1), and a
        // value not in the list falls back to item 1, "каждый месяц". For example, a stored 3
        // selects "раз в квартал".
        _выплатаКаждыйДень = правим.НачислятьРазВМесяцев == -1;
        var частота = _выплатаКаждыйДень ? 0 : правим.НачислятьРазВМесяцев ?? 1;
        _какЧастоНачисляют = КакЧастоНачисляют.FirstOrDefault(ч => ч.Месяцев == частота) ?? КакЧастоНачисляют[1];
        if (правим.СтавкаСотых is { } сотых)
        {
            // The rate is stored in hundredths of a percent and shown with up to two decimals in
            // Russian format. For example, 525 becomes "5,25" and 500 becomes "5".
            _ставка = (сотых / 100.0m).ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
            // The accrual day is shown only when stored and positive; otherwise the field stays
            // empty.
            _деньНачисления = правим.ДеньНачисления is { } д and > 0 ? д.ToString() : string.Empty;
        }

        // Never edited in this card; it is passed back unchanged to ОформитьСтавку so saving keeps
        // the stored accrual category.
        _статьяНачисленияИд = правим.СтатьяНачисленияИд;
        if (правим.СчётНачисленияИд is { } назад)
        {
            _процентыНаДругой = true;
            // The picker may not contain the stored target. When it does not, the picker is
            // cleared without notification and a note is shown. ПроцентыНаДругой stays true, so
            // saving demands a new choice or unticking the box.
            СчётПроцентов.ВстатьНа(назад);
            // Счёт, на который приходили проценты, в выборе не нашёлся — он в архиве.
            if (СчётПроцентов.Счёт?.Ид != назад)
            {
                СчётПроцентов.ОчиститьМолча();
                ЗаметкаПроцентов = "Счёт, на который приходили проценты, в архиве. Выберите другой или снимите галку — "
                    + "тогда проценты останутся на этом счёте.";
            }
        }
        _портфель = правим.Портфель;
        _внеИтогов = правим.ВнеИтогов;
        _банк = правим.Банк ?? string.Empty;
        // The stored DateOnly becomes midnight of that day for the date picker. Saving converts it
        // back to DateOnly.
        _датаОкончания = правим.ДатаОкончания?.ToDateTime(TimeOnly.MinValue);
        // The first non-archived cash box bound to this account. When one exists,
        // ВнеИтоговМеняется is false and the explanation says the account is always excluded from
        // totals.
        КассаСчёта = база.КассыКлассов.Where(к => к.СчётИд == правим.Ид && !к.Архивная)
                         .Select(к => к.Название).FirstOrDefault();
        _родитель = Группы.FirstOrDefault(г => г.Ид == правим.РодительИд) ?? Группы[0];
        // Can be null when the stored unit is not among the loaded units.
        _единица = Единицы.FirstOrDefault(е => е.Ид == правим.ЕдиницаИд);
        // First throws when the stored kind is not one of the four listed items.
        _вид = Виды.First(в => в.Значение == правим.Вид);
        _цвет = правим.Цвет;
        _значок = правим.Значок;
        Заголовок = правим.ЭтоГруппа ? "Группа" : "Счёт";
        _былаЕдиница = правим.ЕдиницаИд;
        _былаГруппа = правим.ЭтоГруппа;
        _былРодитель = правим.РодительИд;
        _былПроект = правим.ПроектИд;
        // A closed project is missing from the open ones, so it is appended with "(закрыт)" and
        // the stored choice still shows.
        if (правим.ПроектИд is { } пид && Проекты.All(п => п.Ид != пид)
            && база.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == пид) is { } было0)
            Проекты.Add(new ПунктСправочника(пид, было0.Название + " (закрыт)"));
        _проект = Проекты.FirstOrDefault(п => п.Ид == правим.ПроектИд) ?? Проекты[0];
        // Movements lock the unit (МожноМенятьЕдиницу) and, together with child records, the
        // account/group switch (МожноПереключать).
        ЕстьДвижения = база.Движения.AsNoTracking().Any(д => д.СчётИд == правим.Ид);
        _остатокСчёта = new СлужбаОстатков(база).НаДату(правим.Ид, DateOnly.FromDateTime(DateTime.Today));
        ЕстьПотомки = база.Счета.AsNoTracking().Any(с => с.РодительИд == правим.Ид);
        // Groups have no starting balance, so for them the summary text stays empty.
        if (!правим.ЭтоГруппа)
        {
            var знаков = _единицыПоИд.GetValueOrDefault(правим.ЕдиницаИд)?.ЗнаковПослеЗапятой ?? 2;
            // Item1 is the starting amount and Item2 its date. The amount feeds the credit-limit
            // warnings for existing accounts.
            _началоЗаведённого = new СлужбаСчетов(база).НачальныйОстаток(правим.Ид)?.Item1 ?? 0;
            var начальный = new СлужбаСчетов(база).НачальныйОстаток(правим.Ид);
            НачальныйОстатокСправка = начальный is { } н
                ? $"Начальный остаток: {Деньги.Показать(н.Item1, знаков, true)} на {н.Item2:dd.MM.yyyy}. "
                  + "Изменить — кнопка «Начало…» на панели счёта."
                : "Начальный остаток не задан: учёт идёт с первой записи. Задать — кнопка «Начало…» на панели счёта.";
        }
    }

    /// <summary>Ставка задана, а денег на счёте нет.</summary>
    public bool ПустоПриСтавке => ЕстьСтавка && ОстатокДляПодсказки() <= 0;

    /// <summary>
    /// For an existing account it uses the stored balance. For a new one it uses the parsed
    /// Сколько, and 0 when the field is empty or unparsable. For example, "5000+2000" gives 7000,
    /// so ПустоПриСтавке is false.
    /// </summary>
    private long ОстатокДляПодсказки()
    {
        if (!ЭтоНовый) return _остатокСчёта;
        return Сколько.Trim().Length > 0 && РазобратьСумму(out var сумма) ? сумма : 0;
    }

    /// <summary>Справка о начальном остатке счёта; у группы и у нового счёта пусто.</summary>
    public string НачальныйОстатокСправка { get; } = string.Empty;
    /// <summary>
    /// Also hidden when the record has been switched to a group.
    /// </summary>
    public bool ЕстьНачальныйОстатокСправка => НачальныйОстатокСправка.Length > 0 && ЭтоСчёт;

    public static КарточкаСчёта Новый(КонтекстБазы база, Guid? родитель, bool группа)
        => new(база, null, родитель, группа);

    /// <summary>
    /// Loads the account through the tracked query and throws InvalidOperationException when no
    /// account has this Ид.
    /// </summary>
    public static КарточкаСчёта Правка(КонтекстБазы база, Guid ид)
        => new(база, база.Счета.FirstOrDefault(с => с.Ид == ид) ?? throw new InvalidOperationException("Счёт не найден."),
            null, false);

    /// <summary>«Счёт» или «Группа» — для заголовка окна.</summary>
    public string Заголовок { get; }
    /// <summary>Файлы и ссылки счёта; записываются вместе со счётом, в той же транзакции.</summary>
    public СписокВложений Вложения { get; }
    /// <summary>Счёт уже записан — правка, а не новый.</summary>
    public bool ЭтоПравка => _правим is not null;
    public bool ЭтоНовый => _правим is null;
    public bool ЕстьДвижения { get; }
    public bool ЕстьПотомки { get; }

    /// <summary>Только группы, «Верхний уровень» — первым.</summary>
    public ObservableCollection<ПунктСправочника> Группы { get; } = new();
    public ObservableCollection<ПунктСправочника> Единицы { get; }

    public ObservableCollection<ПунктВида> Виды { get; }
    public IReadOnlyList<ЦветМетки> Палитра => ЦветМетки.Палитра;

    private string _название = string.Empty;
    public string Название
    {
        get => _название;
        set
        {
            // An offered rename of an archived record was computed for the old name, so any name
            // change withdraws it.
            if (SetProperty(ref _название, value))
                ИмяДляАрхивного = null;
        }
    }

    private bool _этоГруппа;
    public bool ЭтоГруппа
    {
        get => _этоГруппа;
        set
        {
            // A changed value raises notifications for every property that reads ЭтоГруппа, so the
            // form shows or hides the account-only sections.
            if (!SetProperty(ref _этоГруппа, value))
                return;
            OnPropertyChanged(nameof(ЭтоСчёт));
            OnPropertyChanged(nameof(ПоказатьОстаток));
            OnPropertyChanged(nameof(ПоказатьВид));
            OnPropertyChanged(nameof(ПоказатьСтавку));
            OnPropertyChanged(nameof(ЕстьНачальныйОстатокСправка));
            OnPropertyChanged(nameof(ПодсказкаВида));
            OnPropertyChanged(nameof(ЕстьПодсказкаВида));
            OnPropertyChanged(nameof(Пояснение));
            OnPropertyChanged(nameof(ПояснениеЧей));
            OnPropertyChanged(nameof(ПодписьЧей));
            OnPropertyChanged(nameof(ЕстьЗонаЧей));
            OnPropertyChanged(nameof(ЧтоЭтоСловом));
            OnPropertyChanged(nameof(ПоказатьПроект));
        }
    }

    /// <summary>Обратная сторона переключателя «Группа».</summary>
    public bool ЭтоСчёт
    {
        get => !ЭтоГруппа;
        set
        {
            // Only true is acted on. Setting false does nothing, because leaving account mode
            // happens through ЭтоГруппа.
            if (value && ЭтоГруппа)
                ЭтоГруппа = false;
        }
    }

    /// <summary>Остаток спрашивается только при создании и только у счёта.</summary>
    public bool ПоказатьОстаток => ЭтоНовый && ЭтоСчёт;

    /// <summary>Вид показывается только у счёта.</summary>
    public bool ПоказатьВид => ЭтоСчёт;

    /// <summary>Переключать счёт и группу можно у новой записи или у записи без движений и вложенных.</summary>
    public bool МожноПереключать => ЭтоНовый || (!ЕстьДвижения && !ЕстьПотомки);

    public string ЧтоЭтоСловом => ЭтоГруппа ? "Группа" : "Счёт";
    public string Пояснение => ЭтоГруппа
        ? "Группа — это папка. Своих операций у неё нет, остаток складывается из вложенных счетов."
        : "На счёт записываются операции. Вкладывать в него другие счета нельзя.";

    /// <summary>
    /// A hint appears only for an account whose parent group's kind is known. The text comes from
    /// ПодсказкаРасхождения.
    /// </summary>
    public string ПодсказкаВида => ЭтоСчёт && Родитель?.Ид is { } p && _видГруппы.TryGetValue(p, out var вг)
        ? ПодсказкаРасхождения(ВыбранныйВид, вг, Родитель.Название, вПанели: false)
        : string.Empty;
    public bool ЕстьПодсказкаВида => ПодсказкаВида.Length > 0;

    /// <summary>Подсказка, когда вид счёта расходится с видом его группы; пусто, если виды совпадают
    /// или группа — «Деньги».</summary>
    public static string ПодсказкаРасхождения(ВидСчёта видСчёта, ВидСчёта видГруппы, string группа, bool вПанели)
    {
        // There is no hint when the kinds match or the group is Деньги. Example: a Деньги account
        // in an Имущество group gets the special text about reconciling with the bank. A Долг
        // account in a Вложение group gets the generic capital wording.
        if (видСчёта == видГруппы || видГруппы == ВидСчёта.Деньги)
            return string.Empty;
        var вид = видСчёта == ВидСчёта.Деньги && видГруппы == ВидСчёта.Имущество
            ? "поэтому в панели «Сверить с банком…», а не «Переоценить…», и в капитале он — деньги, а не имущество"
            : $"и в капитале он — «{ИмяВида(видСчёта)}», а не «{ИмяВида(видГруппы)}»";
        // Inside the account panel the advice points to the "Изменить…" → "Вид" path; in this card
        // it tells the user to pick the kind directly.
        var как = вПанели
            ? "«Изменить…» → «Вид» — «" + ИмяВида(видГруппы) + "»"
            : "выберите вид «" + ИмяВида(видГруппы) + "»";
        return $"Счёт лежит в группе «{группа}», а его вид — «{ИмяВида(видСчёта)}». Кнопки и капитал считаются "
             + $"по виду самого счёта, а не группы: {вид}. Если счёт — как остальные в группе, {как}.";
    }

    public static string ИмяВида(ВидСчёта вид) => вид switch
    {
        ВидСчёта.Вложение => "Вложение",
        ВидСчёта.Имущество => "Имущество",
        ВидСчёта.Долг => "Долг",
        _ => "Деньги",
    };

    private ПунктСправочника _родитель;
    public ПунктСправочника Родитель
    {
        get => _родитель;
        set
        {
            if (!SetProperty(ref _родитель, value))
                return;
            // A changed parent invalidates any offered rename, because name clashes are checked
            // within the parent.
            ИмяДляАрхивного = null;
            OnPropertyChanged(nameof(ПодсказкаВида));
            OnPropertyChanged(nameof(ЕстьПодсказкаВида));
            // For a new record whose kind the user has not chosen, the kind follows the new parent
            // group. It is assigned through the field, not the Вид setter, so _видВыбранРуками
            // stays false and the next parent change can still update it.
            if (ЭтоНовый && !_видВыбранРуками && value?.Ид is { } gPid && _видГруппы.TryGetValue(gPid, out var groupVid)
                && Виды.FirstOrDefault(v => v.Значение == groupVid) is { } newVid)
            {
                SetProperty(ref _вид, newVid, nameof(Вид));
                OnPropertyChanged(nameof(ПодсказкаВида));
                OnPropertyChanged(nameof(ЕстьПодсказкаВида));
                OnPropertyChanged(nameof(ПоказатьПроект));
                OnPropertyChanged(nameof(ПоказатьКредитку));
                OnPropertyChanged(nameof(ПоказатьПортфель));
                OnPropertyChanged(nameof(ПоказатьСтавку));
            }
        }
    }

    private ПунктСправочника _единица;
    public ПунктСправочника Единица
    {
        get => _единица;
        set { if (SetProperty(ref _единица, value)) OnPropertyChanged(nameof(Символ)); }
    }

    private ПунктВида _вид;
    public ПунктВида Вид
    {
        get => _вид;
        set
        {
            if (!SetProperty(ref _вид, value))
                return;
            // Any explicit choice locks the kind against later parent changes.
            _видВыбранРуками = true;
            OnPropertyChanged(nameof(ПодсказкаВида));
            OnPropertyChanged(nameof(ЕстьПодсказкаВида));
            OnPropertyChanged(nameof(ПоказатьПроект));
            OnPropertyChanged(nameof(ПоказатьКредитку));
            OnPropertyChanged(nameof(ПоказатьПортфель));
            OnPropertyChanged(nameof(ПоказатьСтавку));
        }
    }

    /// <summary>Проект — только у счёта вида «Вложение» или «Имущество».</summary>
    public bool ПоказатьПроект => ЭтоСчёт && ВыбранныйВид is ВидСчёта.Вложение or ВидСчёта.Имущество;

    public string? Цвет
    {
        get => _цвет;
        set
        {
            if (!SetProperty(ref _цвет, value))
                return;
            OnPropertyChanged(nameof(ВыбранныйЦвет));
            OnPropertyChanged(nameof(ЕстьЦвет));
            OnPropertyChanged(nameof(КистьЗначка));
            OnPropertyChanged(nameof(ФонЗначка));
        }
    }

    public ObservableCollection<ПунктСправочника> Проекты { get; } = new();

    public ObservableCollection<ПунктСправочника> Хозяева { get; } = new();

    private ПунктСправочника _чей;
    public ПунктСправочника Чей
    {
        get => _чей;
        set => SetProperty(ref _чей, value);
    }

    /// <summary>
    /// The owner picker appears only when at least one participant exists besides the "not set"
    /// item.
    /// </summary>
    public bool ПоказатьЧей => Хозяева.Count > 1;

    public bool ЕстьЗонаЧей => ЭтоСчёт || ПоказатьЧей;

    private bool _показатьОформление;
    public bool ПоказатьОформление
    {
        get => _показатьОформление;
        set { if (SetProperty(ref _показатьОформление, value)) OnPropertyChanged(nameof(ПодписьОформления)); }
    }

    public string ПодписьОформления => ПоказатьОформление ? "Свернуть" : "Изменить";
    public string ПодписьЧей => ЭтоГруппа ? "Чьи счета группы" : "Чей счёт";
    public string ПояснениеЧей => ЭтоГруппа
        ? "Хозяин всех счетов группы, у которых нет своего: записи на них получат такого «Кто» сами."
        : "Запись на этот счёт получит такого «Кто» сама — в карточке, из чека, выписки и бота; "
          + "выбранный руками главнее. Не задан — хозяин группы, а без него «Кто» по умолчанию или тот, "
          + "кто прислал чек боту.";

    private ПунктСправочника _проект;
    public ПунктСправочника Проект
    {
        get => _проект;
        set { if (SetProperty(ref _проект, value)) OnPropertyChanged(nameof(МожноЗавестиПроект)); }
    }

    private bool _завестиПроект;
    public bool ЗавестиПроект
    {
        get => _завестиПроект;
        set => SetProperty(ref _завестиПроект, value);
    }

    /// <summary>Завести проект можно, только когда выбрано «— без проекта —».</summary>
    public bool МожноЗавестиПроект => Проект?.Ид is null;

    /// <summary>
    /// Lists open projects after a "no project" item, ordered ordinally by Путь. Each label joins
    /// ancestor names with " · " by walking РодительИд through open projects only, so a closed
    /// ancestor ends the walk. For example, a project "Ремонт" under "Дом" shows as "Дом · Ремонт".
    /// </summary>
    private void СобратьПроекты(КонтекстБазы база)
    {
        Проекты.Add(new ПунктСправочника(null, "— без проекта —"));
        var все = база.Проекты.AsNoTracking().Where(п => п.Открыт).ToList();
        var поИд = все.ToDictionary(п => п.Ид);
        // Порядок — по «Путь», имя собирается по «РодительИд».
        foreach (var пр in все.OrderBy(п => п.Путь, StringComparer.Ordinal))
        {
            var имя = new List<string> { пр.Название };
            var пред = пр;
            while (пред.РодительИд is { } родит && поИд.TryGetValue(родит, out var было))
            {
                имя.Insert(0, было.Название);
                пред = было;
            }
            Проекты.Add(new ПунктСправочника(пр.Ид, string.Join(" · ", имя)));
        }
    }

    private string? _цвет;
    /// <summary>Выбранный цвет из палитры; код сравнивается без учёта регистра.</summary>
    public ЦветМетки? ВыбранныйЦвет
    {
        // The palette lookup ignores case. It returns null when no colour is set or the stored
        // code is not in the palette.
        get => Палитра.FirstOrDefault(ц => string.Equals(ц.Код, _цвет, StringComparison.OrdinalIgnoreCase));
        set
        {
            // Null does not clear the colour; it only re-raises the notification so the form
            // re-reads the selection. Clearing goes through СнятьЦвет.
            if (value is not null)
                Цвет = value.Код;
            else
                OnPropertyChanged(nameof(ВыбранныйЦвет));
        }
    }

    public bool ЕстьЦвет => !string.IsNullOrWhiteSpace(_цвет);

    public void СнятьЦвет() => Цвет = null;

    public IReadOnlyList<Значок> Значки { get; } = CybeRio.App.ViewModels.Значки.ВсеДляСчёта;

    private string? _значок;
    public Значок? ВыбранныйЗначок
    {
        get => CybeRio.App.ViewModels.Значки.Найти(Значки, _значок);
        set
        {
            // A null value stores a null code and so removes the icon.
            if (!SetProperty(ref _значок, value?.Код))
                return;
            OnPropertyChanged(nameof(ЕстьЗначок));
        }
    }

    public bool ЕстьЗначок => ВыбранныйЗначок is not null;

    /// <summary>
    /// Both brushes derive from the stored colour code and are re-announced by the Цвет setter.
    /// </summary>
    public IBrush? КистьЗначка => Кисти.Разобрать(Цвет);
    public IBrush? ФонЗначка => Кисти.Приглушить(Цвет);

    public void СнятьЗначок() => ВыбранныйЗначок = null;

    /// <summary>Единица меняется только у счёта без движений.</summary>
    public bool МожноМенятьЕдиницу => !ЕстьДвижения;

    private string _сколько = string.Empty;
    /// <summary>Сколько сейчас на счёте — число или выражение.</summary>
    public string Сколько
    {
        get => _сколько;
        set
        {
            // A changed amount re-announces every warning that reads it: the empty-rate hint, the
            // limit warning and the subtraction label.
            if (SetProperty(ref _сколько, value))
            {
                OnPropertyChanged(nameof(ЕстьЧтоСчитать));
                OnPropertyChanged(nameof(ПустоПриСтавке));
                OnPropertyChanged(nameof(ЛимитПоверхОстатка));
                OnPropertyChanged(nameof(ЕстьЛимитПоверхОстатка));
                OnPropertyChanged(nameof(ПодписьВычесть));
            }
        }
    }

    public bool ЕстьЧтоСчитать => Калькулятор.ЭтоВыражение(Сколько);

    public string Символ => ВыбраннаяЕдиница is { } е
        ? (е.Символ.Length > 0 ? е.Символ : е.Код)
        : string.Empty;

    public int Знаков => ВыбраннаяЕдиница?.ЗнаковПослеЗапятой ?? 2;

    /// <summary>
    /// Null when nothing is selected or the selected Ид is missing from the loaded units. Знаков
    /// then falls back to 2 and Символ to empty.
    /// </summary>
    private ЕдиницаУчёта? ВыбраннаяЕдиница => Единица?.Ид is { } ид ? _единицыПоИд.GetValueOrDefault(ид) : null;

    public string ПодписьПоля => "Сколько сейчас на счёте";
    /// <summary>
    /// Constant values for the IПолеСуммы contract: a fixed label and no automatic focus.
    /// </summary>
    public bool ФокусСюда => false;

    private string _кредитныйЛимит = string.Empty;
    public string КредитныйЛимит
    {
        get => _кредитныйЛимит;
        set
        {
            if (SetProperty(ref _кредитныйЛимит, value))
            {
                OnPropertyChanged(nameof(ЕстьЛимит));
                OnPropertyChanged(nameof(ЛимитПоверхОстатка));
                OnPropertyChanged(nameof(ЕстьЛимитПоверхОстатка));
                OnPropertyChanged(nameof(ПодписьВычесть));
            }
        }
    }

    /// <summary>
    /// Предупреждение, когда у счёта задан кредитный лимит, а начальный остаток положителен: лимит
    /// сложится с остатком.
    /// </summary>
    public string ЛимитПоверхОстатка
    {
        get
        {
            // Empty unless the credit fields are visible and the limit parses to a positive
            // amount. The balance is the typed Сколько for a new account and the stored starting
            // amount otherwise. The warning appears only when that balance is positive, for
            // example a limit of 50 000 with a starting balance of 50 000.
            if (!ПоказатьКредитку || !Деньги.Разобрать(КредитныйЛимит, Знаков, out var лимит) || лимит <= 0)
                return string.Empty;
            long остаток;
            if (ЭтоНовый)
                остаток = Деньги.Разобрать(Сколько, Знаков, out var начало) ? начало : 0;
            else
                остаток = _началоЗаведённого;
            return остаток <= 0 ? string.Empty
                : "Начальный остаток счёта — " + Деньги.Показать(остаток, Знаков)
                  + ". Если это ваши собственные деньги на карте, всё верно. Если же так был вписан лимит банка "
                  + "(«доступно», как в приложении банка) — не заполняйте это поле: лимит сложится с остатком, "
                  + "и «можно потратить» выйдет вдвое. Счёт без лимита и так показывает остаток как в банке. "
                  + "А чтобы программа видела долг и срок платежа — лимит сюда, а начальный остаток "
                  + "кнопкой «Начало…» на панели счёта ставится в ноль (или в минус — на сумму долга).";
        }
    }

    public bool ЕстьЛимитПоверхОстатка => ЛимитПоверхОстатка.Length > 0;

    private bool _какВБанке;
    public bool КакВБанке
    {
        get => _какВБанке;
        set => SetProperty(ref _какВБанке, value);
    }

    private bool _вычестьЛимит;
    public bool ВычестьЛимит
    {
        get => _вычестьЛимит;
        set
        {
            if (!SetProperty(ref _вычестьЛимит, value))
                return;
            // Subtracting the limit implies showing the balance as the bank does, so ticking it
            // also ticks КакВБанке. Unticking leaves КакВБанке as it is.
            if (value)
                КакВБанке = true;
        }
    }

    public string ПодписьВычесть
    {
        get
        {
            // Computes the starting balance after the subtraction. For example, a start of 50 000
            // and a limit of 50 000 give 0, and a start of 30 000 with the same limit gives −20
            // 000. Unlike the warning, it does not check that the credit fields are visible.
            if (!Деньги.Разобрать(КредитныйЛимит, Знаков, out var лимит) || лимит <= 0)
                return string.Empty;
            long остаток;
            if (ЭтоНовый)
                остаток = Деньги.Разобрать(Сколько, Знаков, out var начало) ? начало : 0;
            else
                остаток = _началоЗаведённого;
            return "Лимит банка сидит в начальном остатке — вычесть его при сохранении: начальный остаток станет "
                   + $"{Деньги.Показать(остаток - лимит, Знаков, true)}, «доступно» не изменится, появятся долг и "
                   + "срок платежа.";
        }
    }

    private string _деньПлатежа = string.Empty;
    /// <summary>День месяца, на который приходится платёж по долгу.</summary>
    public string ДеньПлатежа
    {
        get => _деньПлатежа;
        set => SetProperty(ref _деньПлатежа, value);
    }

    public bool ЕстьЛимит => КредитныйЛимит.Trim().Length > 0;

    /// <summary>Лимит и день платежа — только у денежного счёта.</summary>
    public bool ПоказатьКредитку => ЭтоСчёт && ВыбранныйВид == ВидСчёта.Деньги;

    private string _ставка = string.Empty;
    public string Ставка
    {
        get => _ставка;
        set
        {
            if (SetProperty(ref _ставка, value))
            {
                OnPropertyChanged(nameof(ЕстьСтавка));
                OnPropertyChanged(nameof(ПустоПриСтавке));
                OnPropertyChanged(nameof(ПоказатьВыплатуКаждыйДень));
            }
        }
    }

    private string _деньНачисления = string.Empty;
    public string ДеньНачисления
    {
        get => _деньНачисления;
        set => SetProperty(ref _деньНачисления, value);
    }

    /// <summary>
    /// The month counts are what get stored. Zero means daily accrual, and saving turns it into -1
    /// when daily payout is also ticked.
    /// </summary>
    public IReadOnlyList<ПунктЧастоты> КакЧастоНачисляют { get; } =
    [
        new(0, "каждый день"),
        new(1, "каждый месяц"),
        new(3, "раз в квартал"),
        new(6, "раз в полгода"),
        new(12, "раз в год"),
    ];

    private ПунктЧастоты _какЧастоНачисляют;
    public ПунктЧастоты КакЧастоНачисляютВыбор
    {
        get => _какЧастоНачисляют;
        set
        {
            if (!SetProperty(ref _какЧастоНачисляют, value))
                return;
            OnPropertyChanged(nameof(ПоказатьВыплатуКаждыйДень));
            OnPropertyChanged(nameof(МожноДеньНачисления));
        }
    }

    private bool _выплатаКаждыйДень;
    public bool ВыплатаКаждыйДень
    {
        get => _выплатаКаждыйДень;
        set
        {
            if (SetProperty(ref _выплатаКаждыйДень, value))
                OnPropertyChanged(nameof(МожноДеньНачисления));
        }
    }

    private bool НачисляютКаждыйДень => КакЧастоНачисляютВыбор?.Месяцев == 0;

    public bool ПоказатьВыплатуКаждыйДень => ЕстьСтавка && НачисляютКаждыйДень;
    /// <summary>
    /// The day field is disabled only for daily accrual with daily payout, the case saved as -1.
    /// </summary>
    public bool МожноДеньНачисления => !НачисляютКаждыйДень || !ВыплатаКаждыйДень;

    private bool _процентыНаДругой;
    public bool ПроцентыНаДругой
    {
        get => _процентыНаДругой;
        set => SetProperty(ref _процентыНаДругой, value);
    }
    public ВыборСчёта СчётПроцентов { get; }
    public string ЗаметкаПроцентов { get; } = string.Empty;

    private readonly Guid? _статьяНачисленияИд;
    public bool ЕстьЗаметкаПроцентов => ЗаметкаПроцентов.Length > 0;
    public bool ЕстьСтавка => Ставка.Trim().Length > 0;
    public bool ПоказатьСтавку => ЭтоСчёт && ВыбранныйВид is ВидСчёта.Деньги or ВидСчёта.Вложение;

    private bool _портфель;
    public bool Портфель
    {
        get => _портфель;
        set => SetProperty(ref _портфель, value);
    }

    private string _банк = string.Empty;
    public string Банк
    {
        get => _банк;
        set => SetProperty(ref _банк, value ?? string.Empty);
    }

    private DateTime? _датаОкончания;
    public DateTime? ДатаОкончания
    {
        get => _датаОкончания;
        set => SetProperty(ref _датаОкончания, value);
    }

    private List<string>? _известныеБанки;
    /// <summary>Загружаются один раз, при первом обращении.</summary>
    public IReadOnlyList<string> ИзвестныеБанки => _известныеБанки ??= _база.Счета.AsNoTracking()
        .Where(с => с.Банк != null).Select(с => с.Банк!).Distinct().ToList()
        .OrderBy(б => б).ToList();

    private bool _внеИтогов;
    public bool ВнеИтогов
    {
        get => _внеИтогов;
        set => SetProperty(ref _внеИтогов, value);
    }

    /// <summary>Имя общей кассы, к которой привязан счёт, или null.</summary>
    public string? КассаСчёта { get; }
    public bool ВнеИтоговМеняется => КассаСчёта is null;
    public string ПояснениеВнеИтогов => КассаСчёта is { } касса
        ? "Счёт общей кассы «" + касса + "» («Семья» → «Касса»): деньги в ней не ваши, поэтому он всегда "
          + "вне итогов."
        : "Остаток не входит в капитал и в сумму папки, доходы и расходы по счёту — в ваши доходы и расходы, "
          + "бюджет и отчёты. В ленте и в «Счетах» счёт виден как обычно.";

    public bool ПоказатьПортфель => ЭтоСчёт && ВыбранныйВид == ВидСчёта.Вложение;

    /// <summary>
    /// Expressions go through the calculator and plain numbers through Деньги.Разобрать, both using
    /// the selected unit's decimal places. The result is in minor units.
    /// </summary>
    public bool РазобратьСумму(out long сумма)
        => Калькулятор.ЭтоВыражение(Сколько)
            ? Калькулятор.Вычислить(Сколько, Знаков, out сумма)
            : Деньги.Разобрать(Сколько, Знаков, out сумма);

    /// <summary>Подставить в поле посчитанное число вместо выражения.</summary>
    public bool ПосчитатьВПоле()
    {
        // Does nothing and returns false when the field is not an expression or the expression
        // fails to evaluate. Otherwise the field is replaced by the formatted result.
        if (!Калькулятор.ЭтоВыражение(Сколько) || !Калькулятор.Вычислить(Сколько, Знаков, out var сумма))
            return false;
        Сколько = Деньги.Показать(сумма, Знаков, нулиСкрыты: true);
        return true;
    }

    private string? _беда;

    /// <summary>Что мешает сохранению.</summary>
    public string? Беда { get => _беда; private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); } }
    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    /// <summary>Ид записанного счёта.</summary>
    public Guid? Записан { get; private set; }

    /// <summary>
    /// Имя, которое можно дать архивной записи, занявшей название этой.
    /// </summary>
    public string? ИмяДляАрхивного
    {
        get => _имяДляАрхивного;
        private set
        {
            if (!SetProperty(ref _имяДляАрхивного, value))
                return;
            OnPropertyChanged(nameof(МожноОсвободитьИмя));
            OnPropertyChanged(nameof(ПодписьОсвобождения));
        }
    }

    public bool МожноОсвободитьИмя => _имяДляАрхивного is not null;
    public string ПодписьОсвобождения => $"Переименовать архивный в «{_имяДляАрхивного}» и сохранить";

    /// <summary>Переименовать архивную запись с тем же именем и сохранить эту.</summary>
    public bool ОсвободитьИмяИСохранить()
    {
        // The flag is read only inside СохранитьСделкой, and finally resets it even if saving
        // throws, so a later plain save never renames.
        _освободитьИмя = true;
        try { return Сохранить(); }
        finally { _освободитьИмя = false; }
    }

    private string? _имяДляАрхивного;
    private bool _освободитьИмя;

    /// <summary>Записать счёт; при неудаче причина — в <see cref="Беда"/>.</summary>
    public bool Сохранить()
    {
        // Starts false so that an exception inside the try also counts as a failed save in
        // finally. The undo scope is labelled as creating or changing an account or a group.
        var ушло = false;
        _сделкаНачата = false;
        using var сделка = Отмена.ЖурналОтмены.Начать(_правим is null
            ? Отмена.СловаОтмены.Новый(typeof(Счёт), ЭтоГруппа)
            : "изменение " + Отмена.СловаОтмены.Чего(typeof(Счёт), ЭтоГруппа));
        // On success the undo scope's subject is set to the saved Ид and the trimmed name.
        // Disposing the scope at method end closes it either way.
        try { ушло = СохранитьСделкой(); if (ушло && Записан is { } расклад) сделка.Предмет<Счёт>(расклад, Название.Trim()); return ушло; }
        finally
        {
            // Не записалось — контекст сбрасывается, а правимый счёт перечитывается из базы.
            if (!ушло && _сделкаНачата)
            {
                // Clearing drops pending changes from the failed steps. The edited account is
                // fetched again because Clear detaches the old instance, and Применить compares
                // names against it.
                _база.ChangeTracker.Clear();
                if (_правим is { } было)
                    _правим = _база.Счета.First(с => с.Ид == было.Ид);
            }
        }
    }

    private bool _сделкаНачата;
    private bool СохранитьСделкой()
    {
        // Both outputs are reset on each attempt, so messages from a previous attempt do not
        // linger.
        Беда = null;
        ИмяДляАрхивного = null;
        long суммаСтарта = 0;
        // The amount is read only for a new account; an empty field means a zero starting balance.
        // For groups and edits суммаСтарта stays 0.
        if (ПоказатьОстаток && Сколько.Trim().Length > 0 && !РазобратьСумму(out суммаСтарта))
        {
            Беда = Калькулятор.ЭтоВыражение(Сколько)
                ? "Выражение не считается. Проверьте скобки и знаки."
                : "Остаток непонятен. Можно набрать выражение, например 5000+2000+500.";
            return false;
        }
        // Checked before the transaction opens, so this failure needs no rollback or context
        // reset.
        if (Единица?.Ид is not { } единицаИд) { Беда = "Не выбрана единица учёта."; return false; }
        using var транзакция = _база.Database.BeginTransaction();
        // Tells Сохранить that a failure from here on may have left pending changes to discard.
        _сделкаНачата = true;
        // Архивную запись переименовывают в той же транзакции.
        Guid? переименован = null;
        // The archived record is renamed first so its name is free when the create or rename step
        // runs. Both happen in one transaction, so a later failure rolls back the rename too.
        if (_освободитьИмя)
        {
            var освоб = _служба.ОсвободитьИмяОтАрхивного(Название, Родитель?.Ид, _правим?.Ид);
            if (!освоб.Удалось) { Беда = string.Join(" ", освоб.Возражения.Select(в => в.Текст)); return false; }
            переименован = освоб.Запись;
        }
        // An edit applies only the changed aspects through Применить; a new record is created in
        // one call. A group gets no starting balance and no icon.
        var итог = _правим is not null
            ? Применить(единицаИд)
            : _служба.Создать(Название, единицаИд, ВыбранныйВид, Родитель?.Ид,
                ЭтоГруппа ? 0 : суммаСтарта, Цвет, этоГруппа: ЭтоГруппа, значок: ЭтоГруппа ? null : _значок);
        // A project is applied while the project picker is visible. Otherwise, an account that had
        // one has it cleared, for example after switching its kind to Деньги.
        if (итог.Удалось && ПоказатьПроект) итог = ПрименитьПроект(итог.Запись!.Value);
        else if (итог.Удалось && _былПроект is not null) итог = _служба.НазначитьПроект(итог.Запись!.Value, null);
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            // When an archived record holds the name under the same parent, the card offers a free
            // name so the user can rename that record and retry.
            if (_служба.ЗанятоАрхивным(Название, Родитель?.Ид, _правим?.Ид)
                && _служба.ИмяДляАрхивного(Название, Родитель?.Ид) is { } имя)
                ИмяДляАрхивного = имя;
            return false;
        }
        // Favourites move from the renamed archived record to the saved one.
        if (итог.Удалось && переименован is { } старый) _служба.ПередатьИзбранное(старый, итог.Запись!.Value);
        if (итог.Удалось && !ЭтоГруппа)
        {
            // The limit is read only while the credit fields are visible. Zero clears the field
            // and means no limit; otherwise the parsed amount is stored. Null passed to
            // ОформитьКредитку removes the card status.
            long? лимит = null;
            if (ПоказатьКредитку && КредитныйЛимит.Trim().Length > 0)
            {
                if (!Деньги.Разобрать(КредитныйЛимит, Знаков, out var из))
                {
                    Беда = "Кредитный лимит непонятен — наберите сумму числом. Чтобы счёт перестал быть "
                        + "кредитным, очистите поле или поставьте 0.";
                    return false;
                }
                if (из == 0) КредитныйЛимит = string.Empty;
                else лимит = из;
            }
            int? день = null;
            // The payment day is read only alongside a limit. Here only non-numeric text is
            // rejected; the number itself goes to ОформитьКредитку.
            if (лимит is not null && ДеньПлатежа.Trim().Length > 0)
            {
                if (!int.TryParse(ДеньПлатежа.Trim(), out var d))
                {
                    Беда = "День платежа — число месяца от 1 до 28.";
                    return false;
                }
                день = d;
            }
            // Decided from the form state before the limit is stored. The subtraction runs only
            // after ОформитьКредитку succeeds, and only when the over-balance warning applies.
            var вычесть = лимит is not null && ВычестьЛимит && ЕстьЛимитПоверхОстатка;
            var кредитка = _служба.ОформитьКредитку(итог.Запись!.Value, лимит, день, КакВБанке);
            if (!кредитка.Удалось) { Беда = string.Join(" ", кредитка.Возражения.Select(в => в.Текст)); return false; }
            if (вычесть)
            {
                var уносим = _служба.ВычестьЛимитИзНачального(итог.Запись!.Value);
                if (!уносим.Удалось) { Беда = string.Join(" ", уносим.Возражения.Select(в => в.Текст)); return false; }
            }
        }
        if (итог.Удалось && !ЭтоГруппа)
        {
            // Called for every account, so the flag is written whether it was changed or not.
            var внеИтогов = _служба.ОтметитьВнеИтогов(итог.Запись!.Value, ВнеИтогов);
            if (!внеИтогов.Удалось) { Беда = string.Join(" ", внеИтогов.Возражения.Select(в => в.Текст)); return false; }
            if (ПоказатьСтавку)
            {
                // Bank and end date are stored only when the rate section is visible, that is for
                // Деньги and Вложение accounts.
                var вклад = _служба.ОформитьВклад(итог.Запись!.Value, Банк, ДатаОкончания is { } д ? DateOnly.FromDateTime(д) : null);
                if (!вклад.Удалось) { Беда = string.Join(" ", вклад.Возражения.Select(в => в.Текст)); return false; }
            }
        }
        if (итог.Удалось && !ЭтоГруппа)
        {
            // Passing false when the checkbox is hidden clears the portfolio flag after the kind
            // moves away from Вложение.
            var портфель = _служба.ОформитьПортфель(итог.Запись!.Value, ПоказатьПортфель && Портфель);
            if (!портфель.Удалось) { Беда = string.Join(" ", портфель.Возражения.Select(в => в.Текст)); return false; }
        }
        if (итог.Удалось && !ЭтоГруппа)
        {
            int? ставка = null;
            // A zero rate such as "0" or "0%" clears the field and leaves ставка null, which
            // removes accrual. Rates for hidden sections are also passed as null.
            if (ПоказатьСтавку && Ставка.Trim().Length > 0)
            {
                if (ЭтоНоль(Ставка)) Ставка = string.Empty;
                else
                {
                    if (!РазобратьСтавку(Ставка, out var сотых))
                    {
                        Беда = "Ставка непонятна — наберите её числом, например 5,25. Чтобы убрать начисления, очистите поле или поставьте 0.";
                        return false;
                    }
                    ставка = сотых;
                }
            }
            int? деньСтавки = null;
            // The day is read only with a rate and while the day field is enabled.
            if (ставка is not null && МожноДеньНачисления && ДеньНачисления.Trim().Length > 0)
            {
                if (!int.TryParse(ДеньНачисления.Trim(), out var ден))
                {
                    Беда = "День начисления — число месяца от 1 до 31 или пусто для последнего дня.";
                    return false;
                }
                деньСтавки = ден;
            }
            Guid? счётНачисленияПроцентов = null;
            // Choosing the account itself is the same as keeping interest here, so the target
            // stays null.
            if (ставка is not null && ПроцентыНаДругой)
            {
                if (СчётПроцентов.Счёт is not { } назадНа)
                {
                    Беда = "Не выбран счёт, на который приходят проценты. Если они остаются на этом счёте — снимите галку.";
                    return false;
                }
                if (назадНа.Ид != итог.Запись!.Value)
                    счётНачисленияПроцентов = назадНа.Ид;
            }
            int частота = КакЧастоНачисляютВыбор?.Месяцев ?? 1;
            // Mirrors the constructor's decoding. For -1 the day field is disabled and деньСтавки
            // is null, so the day is parsed separately: a value from 1 to 31 is kept, anything
            // else becomes null.
            if (частота == 0 && ВыплатаКаждыйДень) частота = -1; // «каждый день»
            var итогСтавки = _служба.ОформитьСтавку(итог.Запись!.Value, ставка, частота,
                частота == -1 ? (int.TryParse(ДеньНачисления.Trim(), out var д) && д is >= 1 and <= 31 ? д : (int?)null) : деньСтавки,
                счётНачисленияПроцентов, _статьяНачисленияИд);
            if (!итогСтавки.Удалось)
            {
                Беда = string.Join(" ", итогСтавки.Возражения.Select(в => в.Текст));
                return false;
            }
        }
        // Вложения записываются вместе со счётом.
        if (!ЭтоГруппа) Вложения.Записать(итог.Запись!.Value);
        // The owner setting is written only when the choice changed since the card opened.
        if (Чей?.Ид != _былЧей)
            CybeRio.Data.Настройки.ЧейСчёт.Поставить(_база, итог.Запись!.Value, Чей?.Ид, true);
        // The only commit. Every earlier return leaves the transaction uncommitted when it is
        // disposed.
        транзакция.Commit();
        Записан = итог.Запись;
        return true;
    }

    private static bool ЭтоНоль(string текст)
    {
        // Accepts a dot or a comma and an optional percent sign. For example, "0", "0,00" and "0%"
        // count as zero, while empty text does not.
        var к = текст.Trim().Replace('.', ',').Replace("%", string.Empty).Trim();
        return к.Length > 0 && decimal.TryParse(к, System.Globalization.NumberStyles.Number,
                   System.Globalization.CultureInfo.GetCultureInfo("ru-RU"), out var д) && д == 0;
    }

    /// <summary>
    /// Ставка в процентах годовых — с запятой или с точкой, можно со знаком «%». Хранится в сотых долях
    /// процента (5,25% → 525).
    /// </summary>
    public static bool РазобратьСтавку(string текст, out int сотых)
    {
        сотых = 0;
        // Normalises like ЭтоНоль, then rejects empty, non-numeric and non-positive input. For
        // example, "5.25%" becomes 525. "0,004" rounds to 0 and returns false.
        var к = текст.Trim().Replace('.', ',').Replace("%", string.Empty).Trim();
        if (к.Length == 0)
            return false;
        if (!decimal.TryParse(к, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.GetCultureInfo("ru-RU"), out var суммы) || суммы <= 0)
            return false;
        сотых = (int)Math.Round(суммы * 100, MidpointRounding.AwayFromZero);
        return сотых > 0;
    }

    private CybeRio.Data.ИтогЗаписи Применить(Guid единицаИд)
    {
        // Steps run in order: switch account/group, rename, move, change unit, then Оформить for
        // kind, colour and icon. The first failing step's result is returned and the rest are
        // skipped.
        var ид = _правим!.Ид;
        if (ЭтоГруппа != _былаГруппа)
        {
            var пер = _служба.Переключить(ид, ЭтоГруппа);
            if (!пер.Удалось) return пер;
        }
        // The trimmed input is compared with the stored name, so surrounding spaces alone do not
        // trigger a rename.
        if (Название.Trim() != _правим.Название)
        {
            var пер = _служба.Переименовать(ид, Название);
            if (!пер.Удалось) return пер;
        }
        if (Родитель?.Ид != _былРодитель)
        {
            var пер = _служба.Перенести(ид, Родитель?.Ид);
            if (!пер.Удалось) return пер;
        }
        // Reached only when the unit differs from the stored one; the picker is enabled only for
        // accounts without movements.
        if (единицаИд != _былаЕдиница)
        {
            var пер = _служба.СменитьЕдиницу(ид, единицаИд);
            if (!пер.Удалось) return пер;
        }
        // A group passes a null icon, matching how new groups are created.
        return _служба.Оформить(ид, ВыбранныйВид, Цвет, ЭтоГруппа ? null : _значок);
    }

    private CybeRio.Data.ИтогЗаписи ПрименитьПроект(Guid счётИд)
    {
        var цель = Проект?.Ид;
        // Creating a project applies only when "no project" is selected. A top-level project named
        // like the account is reused; otherwise a new one is created with the account's colour.
        // For example, an account "Дача" with an existing top-level project "Дача" is linked to
        // it.
        if (цель is null && ЗавестиПроект)
        {
            // Проект с тем же именем на верхнем уровне берётся готовым.
            var имя = Название.Trim();
            var сущ = _база.Проекты.AsNoTracking().FirstOrDefault(п => п.РодительИд == null && п.Название == имя);
            if (сущ is not null) цель = сущ.Ид;
            else
            {
                var п = new CybeRio.Data.СлужбаПроектов(_база).Создать(имя, цвет: Цвет);
                if (!п.Удалось) return п;
                цель = п.Запись!.Value;
            }
        }
        // An unchanged project skips the service call and reports success with the account's Ид.
        return цель == _былПроект ? ИтогЗаписи.Хорошо(счётИд)
            : _служба.НазначитьПроект(счётИд, цель);
    }

    /// <summary>
    /// Falls back to Деньги when no kind item is selected.
    /// </summary>
    private ВидСчёта ВыбранныйВид => Вид?.Значение ?? ВидСчёта.Деньги;

    /// <summary>
    /// Lists groups after a top-level item, sorted by full path in the current culture. The
    /// dictionary holds every account so names resolve through all ancestors. Groups matched
    /// against свойПуть are left out.
    /// </summary>
    private void СобратьГруппы(CybeRio.Data.КонтекстБазы база, string? свойПуть)
    {
        // Верхний уровень — первым.
        Группы.Add(new ПунктСправочника(null, "Верхний уровень"));
        var все = база.Счета.AsNoTracking().Where(с => с.ЭтоГруппа).ToList();
        var поИд = база.Счета.AsNoTracking().ToDictionary(с => с.Ид, с => с);
        foreach (var группа in все.OrderBy(с => ПолноеИмя(с, поИд), StringComparer.CurrentCulture))
        {
            if (свойПуть is not null && Путь.ВходитВ(группа.Путь, свойПуть))
                continue;
            Группы.Add(new ПунктСправочника(группа.Ид, ПолноеИмя(группа, поИд)));
        }
    }

    /// <summary>Путь по именам родительских групп через « · ».</summary>
    private static string ПолноеИмя(Счёт счёт, Dictionary<Guid, Счёт> поИд)
    {
        // Walks up РодительИд, prepending each ancestor's name until a parent is not found. For
        // example, "Карты" inside "Банки" gives "Банки · Карты".
        var имя = new List<string> { счёт.Название };
        var теку = счёт;
        while (теку.РодительИд is { } р && поИд.TryGetValue(р, out var папка))
        {
            имя.Insert(0, папка.Название);
            теку = папка;
        }
        return string.Join(" · ", имя);
    }
}
