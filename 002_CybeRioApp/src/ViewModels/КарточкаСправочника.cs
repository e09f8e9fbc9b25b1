/*
 * Backs the editing card for one reference-book record of any kind (units of account, measures,
 * shops, contacts or participants), whether new or existing. The private constructor, reached
 * through Новая or Правка, loads an edited record's fields from the database and sets up what the
 * form needs; the Показать… properties then decide what the view shows by kind and mode. For an
 * existing non-base unit of account it also keeps an editable price list, filled by ДобавитьЦену,
 * УбратьЦену and ЗагрузитьКурсы and mirrored into Точки. Nothing is written until Сохранить, which
 * opens an undo journal entry, calls the service for the kind and reports objections through Беда.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Курсы;
using CybeRio.Data.Отмена;
using static CybeRio.Data.Отмена.СловаОтмены;

namespace CybeRio.App.ViewModels;

/// <summary>Карточка одной записи справочника — для новой и для правки одним классом.</summary>
public sealed partial class КарточкаСправочника : ObservableObject
{
    private readonly КонтекстБазы _база;
    private readonly ВидСправочника _вид;
    /// <summary>
    /// Id of the record being edited; null means the card creates a new record, and almost every
    /// branch below keys off this.
    /// </summary>
    private readonly Guid? _правим;
    /// <summary>Карточка открыта на готовой записи, а не на новой.</summary>
    private bool ЭтоПравка => _правим is not null;

    private string _название = string.Empty;
    private string _обозначение = string.Empty;
    private string _примечание = string.Empty;
    /// <summary>
    /// Decimal places for units and measures; 3 is only the starting value for a new record and is
    /// overwritten when an existing one is loaded.
    /// </summary>
    private int _знаков = 3;
    private ВидКонтакта _видКонтакта = ВидКонтакта.Организация;
    /// <summary>
    /// Set to the first palette colour in the constructor, so it is never null after construction.
    /// </summary>
    private ЦветМетки _цвет = null!;
    /// <summary>
    /// Assigned only for units of account; for every other kind it stays null despite the null!
    /// marker.
    /// </summary>
    private ПунктКаталога _изКаталога = null!;
    private bool _своя;
    private ВидЕдиницы _видЕдиницы = ВидЕдиницы.Штука;
    private string _код = string.Empty;
    private string? _беда;
    private string? _значок;
    private byte[]? _аватар;
    /// <summary>
    /// Set by both ПоставитьАватар and УбратьАватар, so Сохранить can tell an explicit removal
    /// (null plus true) from never touching the picture (null plus false).
    /// </summary>
    private bool _аватарМенялся;

    // карточка единицы учёта сама ведёт её курсы
    private bool _единицаБазовая;
    private string _кодЕдиницы = string.Empty;
    private string _кодISO = string.Empty;
    private string _кодБазовойISO = string.Empty;
    /// <summary>
    /// Kind of the edited unit, used to choose the rate source and to decide whether rates can be
    /// downloaded at all.
    /// </summary>
    private ВидЕдиницы _видЕдиницыПравимой;
    private string _знакБазовой = string.Empty;
    /// <summary>
    /// The download range starts one year back; for an edited non-base unit the constructor may
    /// move it further back to the first operation.
    /// </summary>
    private DateTimeOffset _загрузитьС = new(DateTime.Today.AddYears(-1));
    private DateTimeOffset _загрузитьПо = new(DateTime.Today);
    private string _состояниеЗагрузки = string.Empty;
    private bool _грузим;
    private int _знаковБазовой = 2;
    private DateTimeOffset _новаяДата = new(DateTime.Today);
    private string _новаяЦена = string.Empty;
    /// <summary>
    /// Chart points rebuilt from Цены by ПересобратьТочки; starts empty so the view has a list to
    /// bind before any prices exist.
    /// </summary>
    private IReadOnlyList<ТочкаЛинии> _точки = [];

    /// <summary>Сколько знаков было у меры при открытии карточки — нужно, чтобы не
    /// предупреждать впустую, когда правка знаков не трогает.</summary>
    private int? _знаковБыло;

    private bool _поУмолчанию;

    private КарточкаСправочника(КонтекстБазы база, ВидСправочника вид, Guid? правим)
    {
        _база = база;
        _вид = вид;
        _правим = правим;

        // Fixed set of label colours offered to participants; a participant's stored colour is
        // matched against these codes.
        Палитра = new[]
        {
            new ЦветМетки("#2C5F4F"), new ЦветМетки("#3E6B8A"), new ЦветМетки("#8A6B3E"), new ЦветМетки("#7A3E6B"),
            new ЦветМетки("#9E3B2A"), new ЦветМетки("#4A6B2A"), new ЦветМетки("#6B6B6B"), new ЦветМетки("#2A5F6B")
        };
        // Default colour for a new participant, and the fallback when a stored colour is not in
        // the palette.
        _цвет = Палитра[0];
        // A new shop starts with the shop icon (a kept one replaces it below).
        if (вид == ВидСправочника.Магазины) _значок = "shop";
        // каталог и «своя бумагой» — только для новой единицы: у существующей про это говорить нечего
        if (вид == ВидСправочника.Единицы)
        {
            // заведённое в базе подсвечивается — второй раз оно не заводится, и это должно быть видно сразу
            var заведены = база.Единицы.AsNoTracking().Select(е => е.Код)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Each catalog entry carries whether its code is already in the database; the set is
            // built case-insensitively, so a stored code differing only in case still counts as
            // registered.
            Каталог = new ObservableCollection<ПунктКаталога>(КаталогВалют.Все.Select(з => new ПунктКаталога(з.Код, з.Название, з.Символ, заведены.Contains(з.Код))));
            // Preselects the first entry not yet registered; if all are registered, the first
            // entry is chosen anyway so the selection is never null.
            _изКаталога = Каталог.FirstOrDefault(п => !п.Заведена) ?? Каталог[0];
        }
        else
        {
            Каталог = [];
        }

        // The discard arm covers participants, since they are the only kind not named explicitly.
        Заголовок = правим is not null
            ? вид switch
            {
                ВидСправочника.Единицы => "Единица учёта",
                ВидСправочника.Меры => "Единица измерения",
                ВидСправочника.Магазины => "Магазин",
                ВидСправочника.Контакты => "Контакт",
                _ => "Участник"
            }
            : вид switch
            {
                ВидСправочника.Единицы => "Валюта или единица учёта",
                ВидСправочника.Меры => "Новая единица измерения",
                ВидСправочника.Магазины => "Новый магазин",
                ВидСправочника.Контакты => "Новый контакт",
                _ => "Новый участник"
            };

        // A new record has nothing to load, so construction ends here with the defaults above.
        if (правим is not { } ид) return;
        switch (вид)
        {
            case ВидСправочника.Единицы:
                // Single throws if the id is not found, so Правка must be given an id that exists
                // in the table for this kind.
                var единица = база.Единицы.Single(е => е.Ид == ид);
                _название = единица.Название;
                _обозначение = единица.Символ;
                _знаков = единица.ЗнаковПослеЗапятой;
                var службаЕдиниц = new СлужбаЕдиниц(база);
                // A unit already in use gets its precision locked; СохранитьЕдиницу then passes
                // null instead of the digit count.
                ТочностьЗаперта = службаЕдиниц.Используется(ид);
                _единицаБазовая = единица.Базовая;
                // The short code shown in price headings prefers the symbol and falls back to the
                // ISO code when the symbol is empty.
                _кодЕдиницы = единица.Символ.Length > 0 ? единица.Символ : единица.Код;
                _кодISO = единица.Код;
                _видЕдиницыПравимой = единица.Вид;
                // Only a non-base unit, and only when a base unit exists, gets price data;
                // otherwise the base-unit fields stay empty and the price block stays hidden.
                if (!единица.Базовая && службаЕдиниц.Базовая() is { } базовая)
                {
                    // цены пишутся в базовой, и знак у них у всех один — считается один раз
                    _знакБазовой = базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;
                    _кодБазовойISO = базовая.Код;
                    _знаковБазовой = базовая.ЗнаковПослеЗапятой;
                    // отрезок загрузки по умолчанию — весь, что записан (но не короче года)
                    var первая = база.Операции.AsNoTracking().OrderBy(о => о.Дата).Select(о => (DateOnly?)о.Дата).FirstOrDefault();
                    // Takes the earlier of the first operation date and one year ago; for example,
                    // a first operation two years back starts the range there, while a first
                    // operation last month still starts it a year ago, as does an empty table.
                    _загрузитьС = new DateTimeOffset((первая is { } дата && дата < DateOnly.FromDateTime(DateTime.Today.AddYears(-1)) ? дата : DateOnly.FromDateTime(DateTime.Today.AddYears(-1))).ToDateTime(TimeOnly.MinValue));
                    // Stored prices are scaled down by the base unit's multiplier and listed
                    // newest first, the order ДобавитьЦену and ЗагрузитьКурсы also keep.
                    foreach (var ц in службаЕдиниц.Цены(ид).OrderByDescending(ц => ц.Дата))
                        Цены.Add(new СтрокаЦены(ц.Дата, ц.ЗаОдну / (decimal)Деньги.Множитель(_знаковБазовой), ц.Источник, _знаковБазовой));
                    ПересобратьТочки();
                }
                break;
            case ВидСправочника.Меры:
                var мера = база.ЕдиницыИзмерения.Single(е => е.Ид == ид);
                _название = мера.Название;
                _обозначение = мера.Обозначение;
                _знаков = мера.ЗнаковПослеЗапятой;
                // Remembered only for measures, so МеняетТочностьМеры stays false for every other
                // kind.
                _знаковБыло = мера.ЗнаковПослеЗапятой;
                // True when quantities already exist in this measure, which is what makes a
                // precision change recalculate data.
                ТочностьПересчитает = new СлужбаСправочников(база).КоличествУМеры(ид) > 0;
                break;
            case ВидСправочника.Магазины:
                var магазин = база.Магазины.Single(м => м.Ид == ид);
                _название = магазин.Название;
                _примечание = магазин.Примечание ?? string.Empty;
                _значок = магазин.Значок;
                break;
            case ВидСправочника.Контакты:
                var контакт = база.Контакты.Single(к => к.Ид == ид);
                _название = контакт.Название;
                _примечание = контакт.Примечание ?? string.Empty;
                _видКонтакта = контакт.Вид;
                _значок = контакт.Значок;
                break;
            default:
                var участник = база.Участники.Single(у => у.Ид == ид);
                _название = участник.Название;
                // A stored colour code not found in the palette falls back to the first palette
                // colour.
                _цвет = Палитра.FirstOrDefault(ц => ц.Код == участник.Цвет) ?? Палитра[0];
                _значок = участник.Значок;
                _аватар = new СлужбаСправочников(база).Аватар(ид);
                _поУмолчанию = участник.ПоУмолчанию;
                break;
        }
    }

    /// <summary>
    /// Factory for an empty card of the given kind.
    /// </summary>
    public static КарточкаСправочника Новая(КонтекстБазы база, ВидСправочника вид) => new(база, вид, null);
    /// <summary>
    /// Factory for editing; loads the record immediately inside the constructor.
    /// </summary>
    public static КарточкаСправочника Правка(КонтекстБазы база, ВидСправочника вид, Guid ид) => new(база, вид, ид);

    public string Заголовок { get; }

    /// <summary>
    /// True only when an edited measure with existing quantities has a different digit count than
    /// at opening; for example, was 2 and now 3 gives true, while 2 back to 2 gives false.
    /// </summary>
    public bool МеняетТочностьМеры =>
        _вид == ВидСправочника.Меры && _правим is not null && ТочностьПересчитает && _знаковБыло is { } было && было != _знаков;

    /// <summary>У единицы учёта два режима: выбираешь готовую по ISO-коду — и название,
    /// обозначение и знаки подставятся сами; или заводишь бумагу или счётную руками.</summary>
    public bool ЗаводимЕдиницу => _вид == ВидСправочника.Единицы && !ЭтоПравка;

    /// <summary>
    /// Switches a new unit of account between picking from the catalog and entering it by hand.
    /// </summary>
    public bool СвоюРуками
    {
        get => _своя;
        set
        {
            // SetProperty returns false when the value is unchanged, so the dependent
            // notifications are raised only on a real switch; the listed properties all read
            // _своя.
            if (!SetProperty(ref _своя, value)) return;
            OnPropertyChanged(nameof(ИзСписка));
            OnPropertyChanged(nameof(ВыборИзКаталога));
            OnPropertyChanged(nameof(ПоказатьНазвание));
            OnPropertyChanged(nameof(ПоказатьОбозначение));
            OnPropertyChanged(nameof(ПоказатьЗнаков));
            OnPropertyChanged(nameof(ПоказатьКод));
            OnPropertyChanged(nameof(ПоказатьВидЕдиницы));
        }
    }

    // два взаимоисключающих переключателя в паре свойств
    public bool ИзСписка { get => !_своя; set { if (value) СвоюРуками = false; } }

    /// <summary>
    /// True only for a new unit of account that is not being entered by hand.
    /// </summary>
    public bool ВыборИзКаталога => ЗаводимЕдиницу && !СвоюРуками;
    public bool ПоказатьКод => ЗаводимЕдиницу && СвоюРуками;
    public bool ПоказатьВидЕдиницы => ЗаводимЕдиницу && СвоюРуками;

    public string Код { get => _код; set => SetProperty(ref _код, value); }

    /// <summary>
    /// The last entry must stay the counting unit, because ВыбранныйВидЕдиницы falls back to
    /// ВидыЕдиниц[^1].
    /// </summary>
    public ObservableCollection<ПунктВидаЕдиницы> ВидыЕдиниц { get; } =
    [
        new(ВидЕдиницы.Валюта, "Валюта"),
        new(ВидЕдиницы.Металл, "Металл"),
        new(ВидЕдиницы.ЦеннаяБумага, "Ценная бумага"),
        new(ВидЕдиницы.Криптовалюта, "Криптовалюта"),
        new(ВидЕдиницы.Штука, "Счётная единица")
    ];

    public ПунктВидаЕдиницы ВыбранныйВидЕдиницы
    {
        // Items are looked up by value on every get, so the selection follows _видЕдиницы rather
        // than an item reference.
        get => ВидыЕдиниц.FirstOrDefault(в => в.Значение == _видЕдиницы) ?? ВидыЕдиниц[^1];
        // A null from the view is ignored, so the kind can never be cleared.
        set { if (value is not null) { _видЕдиницы = value.Значение; OnPropertyChanged(); } }
    }

    /// <summary>
    /// Name, symbol and digit fields are hidden only while a catalog entry supplies them.
    /// </summary>
    public bool ПоказатьНазвание => !ВыборИзКаталога;
    public bool ПоказатьОбозначение => _вид is ВидСправочника.Единицы or ВидСправочника.Меры && !ВыборИзКаталога;
    public bool ПоказатьЗнаков => _вид is ВидСправочника.Единицы or ВидСправочника.Меры && !ВыборИзКаталога;
    public bool ПоказатьПримечание => _вид is ВидСправочника.Магазины or ВидСправочника.Контакты;
    public bool ПоказатьВидКонтакта => _вид == ВидСправочника.Контакты;
    public bool ПоказатьЗначок => _вид is ВидСправочника.Магазины or ВидСправочника.Контакты or ВидСправочника.Участники;

    public IReadOnlyList<Значок> Значки { get; } = ViewModels.Значки.Контакты;

    /// <summary>
    /// The icon is stored as its code; the getter looks the code up in the icon list, so an unknown
    /// code reads as no icon.
    /// </summary>
    public Значок? ВыбранныйЗначок
    {
        get => ViewModels.Значки.Найти(Значки, _значок);
        // ЕстьЗначок is re-raised because it derives from this getter.
        set { _значок = value?.Код; OnPropertyChanged(); OnPropertyChanged(nameof(ЕстьЗначок)); }
    }

    public bool ЕстьЗначок => ВыбранныйЗначок is not null;

    public void СнятьЗначок() => ВыбранныйЗначок = null;

    // участник раскрашивает значок своим цветом, у магазина и контакта цвета нет
    public IBrush КистьЗначка => Кисти.Разобрать(_вид == ВидСправочника.Участники ? Цвет?.Код : null);
    public IBrush ФонЗначка => Кисти.Приглушить(_вид == ВидСправочника.Участники ? Цвет?.Код : null);

    public bool ПоУмолчанию
    {
        get => _поУмолчанию;
        set => SetProperty(ref _поУмолчанию, value);
    }

    public bool ПоказатьАватар => _вид == ВидСправочника.Участники;
    public bool ЕстьАватар => _аватар is { Length: > 0 };

    /// <summary>
    /// Decodes a new bitmap on every get; bytes that fail to decode yield null instead of an
    /// exception.
    /// </summary>
    public Bitmap? Аватар
    {
        get
        {
            if (_аватар is not { Length: > 0 }) return null;
            try { using var поток = new MemoryStream(_аватар); return new Bitmap(поток); }
            catch { return null; }
        }
    }

    /// <summary>Ставит выбранную картинку. Всё, на что она оказалась непригодна, говорит
    /// человеку сразу — а не при записи, по которой карточка только что закрылась.</summary>
    public bool ПоставитьАватар(byte[] байты)
    {
        Беда = null;
        // Oversized pictures are rejected before any decode is attempted.
        if (байты.Length > СлужбаСправочников.НаибольшийАватар)
        {
            Беда = "Картинка больше двух мегабайт. Это аватарка, а не фотоальбом — уменьшите её.";
            return false;
        }
        // A trial decode, disposed at once, proves the bytes are an image before they replace the
        // current avatar.
        try { using var поток = new MemoryStream(байты); using var проба = new Bitmap(поток); }
        catch { Беда = "Файл не открылся как картинка. Подойдут PNG, JPEG, BMP, GIF, WebP."; return false; }
        // Only a picture that passed both checks is kept and marked as changed.
        _аватар = байты;
        _аватарМенялся = true;
        OnPropertyChanged(nameof(Аватар));
        OnPropertyChanged(nameof(ЕстьАватар));
        return true;
    }

    /// <summary>
    /// Clearing marks the avatar as changed, so Сохранить writes the removal instead of skipping
    /// it.
    /// </summary>
    public void УбратьАватар()
    {
        _аватар = null;
        _аватарМенялся = true;
        OnPropertyChanged(nameof(Аватар));
        OnPropertyChanged(nameof(ЕстьАватар));
    }

    /// <summary>Свой цвет есть только у участника.</summary>
    public bool ПоказатьЦвет => _вид == ВидСправочника.Участники;

    /// <summary>
    /// Fixed at construction from whether the unit is in use; false for new records and other
    /// kinds.
    /// </summary>
    public bool ТочностьЗаперта { get; }

    /// <summary>Есть ли количества в этой мере — смена знаков их пересчитает.</summary>
    public bool ТочностьПересчитает { get; }
    /// <summary>
    /// Inverse of ТочностьЗаперта for binding the digit field's enabled state.
    /// </summary>
    public bool ТочностьСвободна => !ТочностьЗаперта;

    public ObservableCollection<ПунктКаталога> Каталог { get; }
    public IReadOnlyList<ЦветМетки> Палитра { get; }

    public ПунктКаталога ИзКаталога { get => _изКаталога; set => SetProperty(ref _изКаталога, value); }
    public string Название { get => _название; set => SetProperty(ref _название, value); }
    public string Обозначение { get => _обозначение; set => SetProperty(ref _обозначение, value); }
    public string Примечание { get => _примечание; set => SetProperty(ref _примечание, value); }
    /// <summary>
    /// Text that fails to parse keeps the old count; for example, typing "x" over 3 leaves 3,
    /// SetProperty reports no change and nothing is raised, while "4" raises МеняетТочностьМеры as
    /// well.
    /// </summary>
    public string Знаков { get => _знаков.ToString(); set { if (SetProperty(ref _знаков, int.TryParse(value, out var знаков) ? знаков : _знаков)) OnPropertyChanged(nameof(МеняетТочностьМеры)); } }

    /// <summary>
    /// The two flags form a radio pair: setting either to false is ignored, and setting one to true
    /// notifies both.
    /// </summary>
    public bool ЭтоЧеловек { get => _видКонтакта == ВидКонтакта.Человек; set { if (value) { _видКонтакта = ВидКонтакта.Человек; OnPropertyChanged(); OnPropertyChanged(nameof(ЭтоОрганизация)); } } }
    public bool ЭтоОрганизация { get => _видКонтакта == ВидКонтакта.Организация; set { if (value) { _видКонтакта = ВидКонтакта.Организация; OnPropertyChanged(); OnPropertyChanged(nameof(ЭтоЧеловек)); } } }

    public ЦветМетки Цвет
    {
        get => _цвет;
        // The icon brushes depend on the colour, so they are re-raised after a real change.
        set { if (!SetProperty(ref _цвет, value)) return; OnPropertyChanged(nameof(КистьЗначка)); OnPropertyChanged(nameof(ФонЗначка)); }
    }

    // курсы единице заводятся у карточки: подставить, дозагрузить, поправить, добавить дату —
    // без перезаписи, и «Сохранить» сохраняет всё вместе
    public bool ПоказатьЦены => _вид == ВидСправочника.Единицы && ЭтоПравка && !_единицаБазовая;
    /// <summary>
    /// Heading for the price list, built from the two short codes resolved in the constructor.
    /// </summary>
    public string ЗаголовокЦен => $"Цена за 1 {_кодЕдиницы} в {_знакБазовой}";
    public ObservableCollection<СтрокаЦены> Цены { get; } = new();
    public bool ЕстьЦены => Цены.Count > 0;
    public bool ЦенНет => Цены.Count == 0;

    /// <summary>Знаков после запятой у базовой единицы — ими пишутся цены.</summary>
    public int ЗнаковБазовой => _знаковБазовой;

    /// <summary>
    /// Download needs the price block and a rate source that ЗагрузкаКурсов accepts for this kind
    /// and ISO code.
    /// </summary>
    public bool МожноЗагрузитьКурсы => ПоказатьЦены && ЗагрузкаКурсов.Можно(_видЕдиницыПравимой, _кодISO);

    public string ЗаголовокЗагрузки => _видЕдиницыПравимой == ВидЕдиницы.Криптовалюта
        ? "Курсы с сервиса coingecko.com — за последний год"
        : "Курсы с сайта Центрального банка";

    public string ПояснениеЗагрузки =>
        $"Даты меняются щелчком; сначала стоит отрезок от первой записи базы (но не короче года) по сегодня. По кнопке программа один раз обратится к {ЗагрузкаКурсов.Куда(_видЕдиницыПравимой)} и подставит курсы за отрезок. Сама в сеть она не ходит.";

    /// <summary>Два торца отрезка, курсы за который загружаются — по умолчанию от первой записи базы
    /// (но не короче года) по сегодня.</summary>
    public DateTimeOffset ЗагрузитьС
    {
        get => _загрузитьС;
        set => SetProperty(ref _загрузитьС, value);
    }

    public DateTimeOffset ЗагрузитьПо
    {
        get => _загрузитьПо;
        set => SetProperty(ref _загрузитьПо, value);
    }

    /// <summary>Сообщение о последней загрузке курсов; до первой загрузки пусто.</summary>
    public string СостояниеЗагрузки
    {
        get => _состояниеЗагрузки;
        private set { SetProperty(ref _состояниеЗагрузки, value); OnPropertyChanged(nameof(ЕстьСостояниеЗагрузки)); }
    }

    public bool ЕстьСостояниеЗагрузки => _состояниеЗагрузки.Length > 0;

    public bool Грузим
    {
        get => _грузим;
        private set { SetProperty(ref _грузим, value); OnPropertyChanged(nameof(НеГрузим)); }
    }

    public bool НеГрузим => !_грузим;

    /// <summary>Загружает курсы за выбранный отрезок и ставит их поверх цен на экране.</summary>
    public async Task ЗагрузитьКурсы()
    {
        // Blocks a second start while a download is still running and any start when downloads do
        // not apply.
        if (Грузим || !МожноЗагрузитьКурсы) return;
        // Грузим is reset in the finally block, so every exit below, including an exception,
        // re-enables the button.
        Грузим = true;
        Беда = null;
        СостояниеЗагрузки = $"Обращаюсь к {ЗагрузкаКурсов.Куда(_видЕдиницыПравимой)}…";
        try
        {
            // загруженные дни заменяют цены на экране, остальные даты остаются как были —
            // «дозагрузка», не перезапись
            var с = DateOnly.FromDateTime(ЗагрузитьС.DateTime);
            var по = DateOnly.FromDateTime(ЗагрузитьПо.DateTime);
            if (по > DateOnly.FromDateTime(DateTime.Today)) по = DateOnly.FromDateTime(DateTime.Today);
            var итог = await ЗагрузкаКурсов.Загрузить(_видЕдиницыПравимой, _кодISO, _кодБазовойISO, с, по);
            // A failed download leaves the price list untouched and shows only the service
            // message.
            if (!итог.Удалось) { СостояниеЗагрузки = итог.Сообщение; return; }
            // Keyed by date; entries with a non-positive price are dropped, and ДобавитьЦену keeps
            // at most one row per date.
            var ценыНаЭкране = Цены.Where(ц => ц.ЗаОдну > 0).ToDictionary(ц => ц.Дата);
            // A downloaded date replaces an existing row for that date; dates not in the result
            // keep their current prices.
            foreach (var (дата, за1) in итог.Курсы)
                // курс округляется до восьми знаков после запятой
                ценыНаЭкране[дата] = new СтрокаЦены(дата, Math.Round(за1, 8), ЗагрузкаКурсов.Источник(_видЕдиницыПравимой), _знаковБазовой);
            // The collection is rebuilt from the merged map in newest-first order.
            Цены.Clear();
            foreach (var ц in ценыНаЭкране.Values.OrderByDescending(ц => ц.Дата)) Цены.Add(ц);
            ПересобратьТочки();
            // Shown only after success, and it reminds that nothing is written until Сохранить.
            СостояниеЗагрузки = $"{итог.Сообщение} Запишутся по кнопке «Сохранить».";
        }
        finally { Грузим = false; }
    }

    private void ПересобратьТочки()
    {
        // A new list is assigned each time, so SetProperty sees a different reference and the
        // chart is notified.
        Точки = Цены.Select(ц => new ТочкаЛинии(ц.Дата, ц.ЗаОдну)).ToList();
        // The presence flags derive from Цены.Count, so they are re-raised along with the points.
        OnPropertyChanged(nameof(ЕстьЦены));
        OnPropertyChanged(nameof(ЦенНет));
    }

    public DateTimeOffset НоваяДата { get => _новаяДата; set => SetProperty(ref _новаяДата, value); }
    public string НоваяЦена { get => _новаяЦена; set => SetProperty(ref _новаяЦена, value); }

    /// <summary>Добавляет цену из поля ввода — число или выражение вроде «9,5*3», «1/3», «10+0,5».
    /// Цена на ту же дату заменяется.</summary>
    public bool ДобавитьЦену()
    {
        Беда = null;
        // An expression is tried first; plain number parsing is the fallback, and if both fail the
        // text is reported in Беда.
        var строка = НоваяЦена.Trim();
        decimal цена;
        // Both parsers return a value scaled by the base unit's multiplier, which is divided back
        // to get the price.
        if (Калькулятор.ЭтоВыражение(строка) && Калькулятор.Вычислить(строка, _знаковБазовой, out var счёт)) цена = (decimal)счёт / Деньги.Множитель(_знаковБазовой);
        else if (Деньги.Разобрать(строка, _знаковБазовой, out var разобрано)) цена = (decimal)разобрано / Деньги.Множитель(_знаковБазовой);
        else { Беда = $"Цена не разобралась: «{строка}». Нужно число — сколько {_знакБазовой} стоит одна {_кодЕдиницы}."; return false; }
        // Zero and negative prices are rejected after parsing, so the list holds only positive
        // prices.
        if (цена <= 0) { Беда = "Цена бывает только больше нуля."; return false; }
        var дата = DateOnly.FromDateTime(НоваяДата.DateTime);
        // Removing the old row first keeps one row per date.
        var старая = Цены.FirstOrDefault(ц => ц.Дата == дата);
        if (старая is not null) Цены.Remove(старая);
        // порядок — убывание даты, как на форме: новая цена встаёт на своё место
        var место = Цены.TakeWhile(ц => ц.Дата > дата).Count();
        Цены.Insert(место, new СтрокаЦены(дата, цена, ИсточникЦены.Вручную, _знаковБазовой));
        // The input is cleared only on success, so a rejected entry stays for correction.
        НоваяЦена = string.Empty;
        ПересобратьТочки();
        return true;
    }

    public void УбратьЦену(СтрокаЦены строка)
    {
        // Removes by reference, the row object from the list; the change is written only by
        // Сохранить.
        Цены.Remove(строка);
        ПересобратьТочки();
    }

    public IReadOnlyList<ТочкаЛинии> Точки
    {
        get => _точки;
        private set => SetProperty(ref _точки, value);
    }

    /// <summary>
    /// Every setter call also re-raises ЕстьБеда, since the flag reads the same field.
    /// </summary>
    public string? Беда { get => _беда; private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); } }
    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    /// <summary>Ид записанной строки справочника.</summary>
    public Guid? Записана { get; private set; }

    /// <summary>Записывает и говорит, удалось ли. При провале ничего не пишется — Беда уже подсказывает.</summary>
    public bool Сохранить()
    {
        // Clears the previous error so a successful save leaves no message behind.
        Беда = null;
        var службаУчастников = new СлужбаСправочников(_база);
        var сущность = СправочникиМодель.ТипСтрок(_вид);
        // The undo journal entry is named for creation or change by entity type and disposed when
        // the method returns, on either outcome.
        using var запись = ЖурналОтмены.Начать(_правим is null ? Новый(сущность) : $"изменение {Чего(сущность)}");
        // Each kind calls the matching create or change method; units of account go through
        // СохранитьЕдиницу, which also handles prices.
        var итог = _вид switch
        {
            ВидСправочника.Единицы => СохранитьЕдиницу(),
            ВидСправочника.Меры => _правим is { } ид
                ? службаУчастников.ИзменитьМеру(ид, Обозначение, Название, _знаков)
                : службаУчастников.СоздатьМеру(Обозначение, Название, _знаков),
            ВидСправочника.Магазины => _правим is { } ид
                ? службаУчастников.ИзменитьМагазин(ид, Название, Примечание, _значок)
                : службаУчастников.СоздатьМагазин(Название, Примечание, _значок),
            ВидСправочника.Контакты => _правим is { } ид
                ? службаУчастников.ИзменитьКонтакт(ид, Название, _видКонтакта, Примечание, _значок)
                : службаУчастников.СоздатьКонтакт(Название, _видКонтакта, Примечание, _значок),
            _ => _правим is { } ид
                ? службаУчастников.ИзменитьУчастника(ид, Название, Цвет?.Код, _значок, ПоУмолчанию)
                : СоздатьУчастникаСОтметкой(службаУчастников)
        };
        // аватар — отдельная запись таблицы, и только у участника; у «Убрать» картинка == null,
        // без неё квадрат вернулся бы с первым же открытием формы
        if (итог.Удалось && _вид == ВидСправочника.Участники && (_аватарМенялся || _правим is null && _аватар is not null))
            итог = службаУчастников.ПоставитьАватар(итог.Запись!.Value, _аватар, _аватар is null ? null : "image/jpeg");
        // Objections from the service, or from the avatar write, are joined into one message.
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }
        Записана = итог.Запись;
        if (итог.Запись is { } ид2)
        {
            // Ties the journal entry to the saved record; units are then renamed by their stored
            // kind, read back from the database.
            запись.Предмет(сущность, ид2);
            if (_вид == ВидСправочника.Единицы
                && _база.Единицы.AsNoTracking().Where(е => е.Ид == ид2).Select(е => (ВидЕдиницы?)е.Вид).FirstOrDefault() is { } вид)
                запись.Назвать(_правим is null ? НоваяЕдиница(вид) : $"изменение {ЧегоЕдиницы(вид)}");
        }
        return true;
    }

    /// <summary>
    /// Creation does not take the default flag, so a new participant marked default gets it through
    /// a follow-up change.
    /// </summary>
    private ИтогЗаписи СоздатьУчастникаСОтметкой(СлужбаСправочников справочники)
    {
        var итог = справочники.СоздатьУчастника(Название, Цвет?.Код, _значок);
        if (итог.Удалось && _поУмолчанию) справочники.ИзменитьУчастника(итог.Запись!.Value, Название, Цвет?.Код, _значок, true);
        return итог;
    }

    /// <summary>
    /// An edited unit saves its fields and then its prices; a new one is created by hand or from
    /// the catalog.
    /// </summary>
    private ИтогЗаписи СохранитьЕдиницу()
    {
        var справочники = new СлужбаЕдиниц(_база);
        if (_правим is { } ид)
        {
            // цена, набранная в поле, но не добавленная кнопкой, тоже уходит в список
            if (НоваяЦена.Trim().Length > 0 && !ДобавитьЦену()) return ИтогЗаписи.Плохо([new Возражение(nameof(НоваяЦена), Беда!)]);
            // Null instead of the digit count when the unit is in use.
            var итог = справочники.Изменить(ид, Название, Обозначение, ТочностьЗаперта ? null : _знаков);
            // Prices are written only after the unit itself was saved, and never for the base
            // unit.
            if (!итог.Удалось || _единицаБазовая) return итог;
            // цены записываются вместе с единицей, по той же кнопке «Сохранить»
            return справочники.ЗаписатьЦены(ид, Цены.Select(ц => (ц.Дата, ц.ЗаОдну, ц.Источник)).ToList());
        }
        // Entering by hand uses the typed code and the chosen unit kind; the catalog path needs
        // only the selected code.
        if (СвоюРуками) return справочники.Создать(Код, Название, Обозначение, _знаков, _видЕдиницы);
        return ИзКаталога is { } пункт
            ? справочники.ДобавитьИзКаталога(пункт.Код)
            : ИтогЗаписи.Плохо([new Возражение(nameof(ИзКаталога), "Не выбрана валюта.")]);
    }
}
