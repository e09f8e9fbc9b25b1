/*
 * Backs a form that creates or edits one pet record, whose role decides which extra fields apply.
 * The private constructor reads clinic and project choices from the database context without
 * tracking and, when editing, copies the stored pet into its fields. Новая and Правка are the only
 * ways in. Setters raise change notifications, and changing the group or species also updates the
 * species, colour, group flag and schedule checkboxes. Сохранить checks the text inputs, then
 * creates or updates the pet and runs the detail, weight, schedule and photo steps in turn, each
 * only while the result so far succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class КарточкаПитомца : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Id of the pet being edited; null means a new card, which is what ЭтоНовая tests.
    /// </summary>
    private readonly Guid? _правим;

    private string _название = string.Empty;
    private string _порода = string.Empty;
    private ПунктПола _пол;
    private DateTime? _рождение;
    private bool _примерно;
    private string _количество = "1";
    private string _чип = string.Empty;
    private ПунктСвязи _клиника;
    private ПунктСвязи _проект;
    private bool _завестиПроект = true;
    private string _вес = string.Empty;
    private string _примечание = string.Empty;
    private string? _беда;
    private string _вид = "кошка";
    private string? _окрас;
    private byte[]? _фото;
    /// <summary>
    /// Set only by ПоставитьФото and УбратьФото, so a photo loaded for editing is not written back
    /// unless the user changed it.
    /// </summary>
    private bool _фотоМенялось;
    private string _группа = "Кошки и собаки";
    private readonly РольПитомца _роль;
    private DateTime? _поступил;
    private string _откуда = string.Empty;
    private string _куратор = string.Empty;
    private string _уКого = string.Empty;
    private string _хозяин = string.Empty;
    private string _телефон = string.Empty;
    private string _ценаЗанятия = string.Empty;
    /// <summary>
    /// Cached bitmap, and the byte array it was made from, so the Фото getter decodes again only
    /// when _фото points to a different array.
    /// </summary>
    private Bitmap? _растр;
    private byte[]? _растрИз;
    /// <summary>
    /// Content type returned by photo preparation; it stays null for a photo loaded from the
    /// database, and Сохранить then falls back to "image/jpeg".
    /// </summary>
    private string? _типФото;

    private КарточкаПитомца(КонтекстБазы база, CybeRio.Core.Сущности.Питомец? правим,
        РольПитомца роль = РольПитомца.Питомец)
    {
        _база = база;
        _правим = правим?.Ид;
        // For an edited pet its stored role wins over the argument, so the role parameter only
        // matters for new cards.
        _роль = правим?.Роль ?? роль;

        // Что подставить, когда ссылка в питомце уже ушла в архив: тогда показываем её как есть.
        var своя = правим?.КлиникаИд;
        var свой = правим?.ПроектИд;

        var пунктНеУказано = new ПунктСвязи(null, "не указана");
        // For a new card своя is null and no id equals it, so only non-archived clinics are
        // listed.
        var клиники = база.Магазины.AsNoTracking().Where(м => !м.Архивный || м.Ид == своя)
            .OrderBy(м => м.Порядок).ThenBy(м => м.Название)
            .Select(м => new ПунктСвязи(м.Ид, м.Название)).ToList();
        // The "not specified" entry has a null id and comes first, so index 0 is the default and
        // saves as no clinic.
        Клиники = new[] { пунктНеУказано }.Concat(клиники).ToArray();

        var пунктБезПроекта = new ПунктСвязи(null, "не указан");
        // Lists open projects plus the pet's current one, ordered by Путь.
        var проекты = база.Проекты.AsNoTracking().Where(п => п.Открыт || п.Ид == свой)
            .OrderBy(п => п.Путь)
            .Select(п => new ПунктСвязи(п.Ид, п.Название)).ToList();
        Проекты = new[] { пунктБезПроекта }.Concat(проекты).ToArray();

        Полы = new[]
        {
            new ПунктПола(ПолПитомца.НеУказан, "не указан"),
            new ПунктПола(ПолПитомца.Мальчик, "мальчик"),
            new ПунктПола(ПолПитомца.Девочка, "девочка"),
        };
        // Defaults for a new card; the editing branch below replaces them.
        _клиника = Клиники[0];
        _проект = Проекты[0];
        _пол = Полы[0];

        Заголовок = _роль switch
        {
            РольПитомца.Подопечный => "Новый подопечный",
            РольПитомца.Ученик => "Новый ученик",
            РольПитомца.ГруппаПодворья => "Новая группа подворья",
            _ => "Новый питомец",
        };

        // Новая группа подворья начинается с группы «Подворье».
        if (_роль == РольПитомца.ГруппаПодворья && правим == null)
        {
            // If no group is named "Подворье", the default group is kept, and the species becomes
            // the first one in that group.
            _группа = ВидыПитомцев.Группы.FirstOrDefault(г => г == "Подворье") ?? _группа;
            _вид = ВидыПитомцев.ВГруппе(_группа).First().Код;
        }
        // A new ward gets today as its admission date.
        if (_роль == РольПитомца.Подопечный && правим == null) _поступил = DateTime.Today;

        if (правим != null)
        {
            Заголовок = _роль switch
            {
                РольПитомца.Подопечный => "Подопечный",
                РольПитомца.Ученик => "Ученик",
                РольПитомца.МалышПомёта => "Малыш помёта",
                РольПитомца.Помёт => "Помёт",
                РольПитомца.ГруппаПодворья => "Группа подворья",
                _ => "Питомец",
            };
            // Stored dates become midnight DateTime values for the date pickers.
            _поступил = правим.ДатаПоступления?.ToDateTime(TimeOnly.MinValue);
            _откуда = правим.Откуда ?? string.Empty;
            _куратор = правим.Куратор ?? string.Empty;
            _уКого = правим.УКого ?? string.Empty;
            _хозяин = правим.Хозяин ?? string.Empty;
            _телефон = правим.Телефон ?? string.Empty;
            // The price is shown with the base currency's number of decimals; see Знаков.
            _ценаЗанятия = правим.ЦенаЗанятия is { } ц
                ? CybeRio.Core.Деньги.Показать(ц, Знаков(база), false) : string.Empty;
            _название = правим.Название;
            // The stored species is normalised through Найти, and the group is then taken from
            // that species rather than stored separately.
            _вид = ВидыПитомцев.Найти(правим.Вид).Код;
            _группа = ВидыПитомцев.Найти(_вид).Группа;
            _окрас = правим.Окрас;
            _порода = правим.Порода ?? string.Empty;
            _пол = Полы.First(п => п.Пол == правим.Пол);
            _рождение = правим.ДатаРождения?.ToDateTime(TimeOnly.MinValue);
            _примерно = правим.РождениеПримерно;
            _количество = правим.Количество.ToString();
            _чип = правим.Чип ?? string.Empty;
            // If the linked clinic or project is not in the loaded list, the card falls back to
            // the "not specified" entry.
            _клиника = Клиники.FirstOrDefault(к => к.Ид == правим.КлиникаИд) ?? Клиники[0];
            _проект = Проекты.FirstOrDefault(п => п.Ид == правим.ПроектИд) ?? Проекты[0];
            _примечание = правим.Примечание ?? string.Empty;
            _фото = new СлужбаПитомцев(база).Фото(правим.Ид);
            // An edited pet never gets a new project, and ВыбиратьПроект is true for edits anyway.
            _завестиПроект = false;
        }

        // Builds the schedule checkboxes for the starting species and notifies the views bound to
        // them.
        ОбновитьСроки();
    }

    public static КарточкаПитомца Новая(КонтекстБазы база, РольПитомца роль = РольПитомца.Питомец) =>
        new(база, null, роль);

    /// <summary>
    /// Decimal places of the base currency, or 2 when there is none.
    /// </summary>
    private static int Знаков(КонтекстБазы база) =>
        new СлужбаКурсов(база).Базовая?.ЗнаковПослеЗапятой ?? 2;

    /// <summary>Какие поля показывать: подопечному — про поступление и надзор, ученику — ещё и про цену занятия,
    /// остальным — только рабочие поля карточки.</summary>
    public РольПитомца Роль => _роль;
    public bool ПоляПодопечного => _роль == РольПитомца.Подопечный;
    public bool ПоляУченика => _роль == РольПитомца.Ученик;

    public DateTime? Поступил { get => _поступил; set => SetProperty(ref _поступил, value); }
    public string Откуда { get => _откуда; set => SetProperty(ref _откуда, value ?? string.Empty); }
    public string Куратор { get => _куратор; set => SetProperty(ref _куратор, value ?? string.Empty); }
    public string УКого { get => _уКого; set => SetProperty(ref _уКого, value ?? string.Empty); }
    public string Хозяин { get => _хозяин; set => SetProperty(ref _хозяин, value ?? string.Empty); }
    public string Телефон { get => _телефон; set => SetProperty(ref _телефон, value ?? string.Empty); }
    public string ЦенаЗанятия { get => _ценаЗанятия; set => SetProperty(ref _ценаЗанятия, value ?? string.Empty); }

    /// <summary>
    /// Throws when no pet has this id; the record is read without tracking, so the card holds no
    /// tracked entity.
    /// </summary>
    public static КарточкаПитомца Правка(КонтекстБазы база, Guid ид) =>
        new(база, база.Питомцы.AsNoTracking().FirstOrDefault(п => п.Ид == ид)
            ?? throw new InvalidOperationException("Питомец не найден."));

    public string Заголовок { get; }
    public bool ЭтоНовая => _правим == null;

    public IReadOnlyList<ПунктСвязи> Клиники { get; }
    public IReadOnlyList<ПунктСвязи> Проекты { get; }
    public IReadOnlyList<ПунктПола> Полы { get; }

    /// <summary>Список групп видов.</summary>
    public IReadOnlyList<string> Группы => ВидыПитомцев.Группы;

    public string ГруппаВыбор
    {
        get => _группа;
        set
        {
            // A null value or the same group is ignored. Otherwise the species list is refreshed
            // and the first species of the new group is chosen, which in turn runs the ВидВыбор
            // setter.
            if (value == null || value == _группа) return;
            _группа = value;
            OnPropertyChanged(nameof(ГруппаВыбор));
            OnPropertyChanged(nameof(ВидыГруппы));
            ВидВыбор = ВидыПитомцев.ВГруппе(value).First();
        }
    }

    /// <summary>Виды внутри выбранной группы.</summary>
    public IReadOnlyList<ВидПитомца> ВидыГруппы => ВидыПитомцев.ВГруппе(_группа).ToList();

    public ВидПитомца ВидВыбор
    {
        get => ВидыПитомцев.Найти(_вид);
        set
        {
            if (value == null || value.Код == _вид) return;
            // Read before _вид changes, so the count can be cleared only on a move from a
            // single-animal species to a group species.
            var былаГруппой = ВидыПитомцев.Найти(_вид).Группой;
            _вид = value.Код;
            // Окраска из палитры остаётся, иначе берётся окраска вида.
            if (!Палитра.Any(о => string.Equals(о.Код, _окрас, StringComparison.OrdinalIgnoreCase)))
                _окрас = null;

            OnPropertyChanged(nameof(ВидВыбор));
            OnPropertyChanged(nameof(Вид));
            OnPropertyChanged(nameof(Окрас));
            OnPropertyChanged(nameof(ВыбранныйОкрас));
            OnPropertyChanged(nameof(ЭтоГруппа));
            // Example: on a new card with the count still "1", switching to a group species
            // empties the count so a herd size must be typed. Edited cards and counts the user
            // already changed stay as they are.
            if (ЭтоНовая && value.Группой && !былаГруппой && _количество == "1") Количество = string.Empty;
            ОбновитьСроки();
        }
    }

    public string Вид => _вид;

    /// <summary>Голова или группой — тогда вопрос о количестве.</summary>
    public bool ЭтоГруппа => ВидыПитомцев.Найти(_вид).Группой || int.TryParse(_количество, out var к) && к > 1;

    /// <summary>Окраски, на которые можно сослаться.</summary>
    public IReadOnlyList<ОкрасПитомца> Палитра { get; } = new[]
    {
        new ОкрасПитомца("#9AA0A6", "серый"),
        new ОкрасПитомца("#3A3A3A", "чёрный"),
        new ОкрасПитомца("#F3F1EC", "белый"),
        new ОкрасПитомца("#E39A4B", "рыжий"),
        new ОкрасПитомца("#C98B4E", "палевый"),
        new ОкрасПитомца("#8B5A3C", "коричневый"),
        new ОкрасПитомца("#D8C4A6", "кремовый"),
        new ОкрасПитомца("#6B5B45", "тёмно-бурый"),
        new ОкрасПитомца("#7CC36B", "зелёный"),
        new ОкрасПитомца("#E9E26A", "жёлтый"),
        new ОкрасПитомца("#5BA4C9", "голубой"),
        new ОкрасПитомца("#F0A030", "золотой"),
    };

    /// <summary>
    /// With no palette colour chosen, the species' own default colour is shown.
    /// </summary>
    public string Окрас => _окрас ?? ВидыПитомцев.Найти(_вид).Окрас;

    public ОкрасПитомца? ВыбранныйОкрас
    {
        // Matched without regard to case; null when the stored colour is not in the palette.
        get => Палитра.FirstOrDefault(о => string.Equals(о.Код, _окрас, StringComparison.OrdinalIgnoreCase));
        set
        {
            // A null from the control only re-raises the notification, so the selection is shown
            // again and the colour is kept.
            if (value == null) { OnPropertyChanged(nameof(ВыбранныйОкрас)); return; }
            _окрас = value.Код;
            OnPropertyChanged(nameof(ВыбранныйОкрас));
            OnPropertyChanged(nameof(Окрас));
        }
    }

    /// <summary>Уменьшенный снимок — чтобы вёрстка не дёргалась от больших фото.</summary>
    public Bitmap? Фото
    {
        get
        {
            // Reference comparison: setting or removing a photo assigns a new array (or null),
            // which triggers one rebuild; later reads reuse _растр.
            if (!ReferenceEquals(_растрИз, _фото))
            {
                _растр = ФотоМашины.Открыть(_фото, 600);
                _растрИз = _фото;
            }
            return _растр;
        }
    }

    public bool ЕстьФото => _фото is { Length: > 0 };
    public bool БезФото => !ЕстьФото;

    /// <summary>Готовит снимок и ставит его в карточку; в базу он попадёт при сохранении.</summary>
    public void ПоставитьФото(byte[]? исходник)
    {
        // On failure the previous photo stays and only the error text is set.
        Беда = null;
        var (файл, тип, беда) = ФотоМашины.Подготовить(исходник);
        if (файл == null) { Беда = беда; return; }
        _фото = файл;
        _типФото = тип;
        _фотоМенялось = true;
        ОповеститьФото();
    }

    public void УбратьФото()
    {
        // Removal counts as a change, so saving passes null to the photo service.
        _фото = null;
        _фотоМенялось = true;
        ОповеститьФото();
    }

    private void ОповеститьФото()
    {
        OnPropertyChanged(nameof(Фото));
        OnPropertyChanged(nameof(ЕстьФото));
        OnPropertyChanged(nameof(БезФото));
    }

    public string Название { get => _название; set => SetProperty(ref _название, value); }
    public string Порода { get => _порода; set => SetProperty(ref _порода, value); }
    public ПунктПола ПолВыбор { get => _пол; set { if (value != null) SetProperty(ref _пол, value); } }
    public DateTime? Рождение { get => _рождение; set => SetProperty(ref _рождение, value); }
    public bool Примерно { get => _примерно; set => SetProperty(ref _примерно, value); }
    public string Количество
    {
        get => _количество;
        set { if (SetProperty(ref _количество, value)) OnPropertyChanged(nameof(ЭтоГруппа)); }
    }
    public string Чип { get => _чип; set => SetProperty(ref _чип, value); }
    public ПунктСвязи КлиникаВыбор { get => _клиника; set { if (value != null) SetProperty(ref _клиника, value); } }

    public bool ЗавестиПроект
    {
        get => _завестиПроект;
        // The project picker's visibility depends on this flag, so it is notified too.
        set { if (SetProperty(ref _завестиПроект, value)) OnPropertyChanged(nameof(ВыбиратьПроект)); }
    }

    /// <summary>Проект выбирают при правке или когда новый проект не заводится.</summary>
    public bool ВыбиратьПроект => !ЭтоНовая || !_завестиПроект;

    public ПунктСвязи ПроектВыбор { get => _проект; set { if (value != null) SetProperty(ref _проект, value); } }
    public string Вес { get => _вес; set => SetProperty(ref _вес, value); }
    public string ПодсказкаВеса => ВидыПитомцев.Найти(_вид).ВГраммах ? "38 г или 1,2 кг" : "4,8";
    public string Примечание { get => _примечание; set => SetProperty(ref _примечание, value); }

    /// <summary>Сроки, распознанные под новый вид, — флажки, чтобы убрать лишнее.</summary>
    public System.Collections.ObjectModel.ObservableCollection<ГалкаСрока> Сроки { get; } = new();

    /// <summary>
    /// Schedules are offered only on new cards and never for litter babies or pupils, even when the
    /// list has items.
    /// </summary>
    public bool ЕстьСроки => ЭтоНовая && Сроки.Count > 0
                             && _роль is not (РольПитомца.МалышПомёта or РольПитомца.Ученик);

    private void ОбновитьСроки()
    {
        // Rebuilt from scratch on every species change, so earlier unticked boxes come back ticked
        // as new items.
        Сроки.Clear();
        if (ЭтоНовая)
            foreach (var ш in ВидыПитомцев.Сроки(_вид)) Сроки.Add(new ГалкаСрока(ш));
        OnPropertyChanged(nameof(ЕстьСроки));
        OnPropertyChanged(nameof(ПодсказкаВеса));
    }

    /// <summary>
    /// The private setter also notifies ЕстьБеда, which is derived from the same field.
    /// </summary>
    public string? Беда { get => _беда; private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); } }
    public bool ЕстьБеда => _беда != null;

    /// <summary>Созданный или изменённый питомец (заполняется, как только он записан).</summary>
    public Guid? Записан { get; private set; }

    /// <summary>Разбор веса: «38 г», «1,2 кг» или «4,8» без значка.</summary>
    public static bool РазобратьВес(string текст, bool вГраммах, out long граммы) =>
        CybeRio.Data.СлужбаПитомцев.РазобратьВес(текст, вГраммах, out граммы);

    /// <summary>Создание или правка, в зависимости от карточки.</summary>
    public bool Сохранить()
    {
        Беда = null;

        // Single animals count as one head, and the count text is not read for them.
        var головы = 1;
        if (ЭтоГруппа)
        {
            // Only digits are kept: "12 голов" gives 12, "1 2" gives 12, and an empty string or a
            // number too big for int fails.
            if (!int.TryParse(new string(Количество.Where(char.IsDigit).ToArray()), out головы))
            { Беда = "Сколько голов — числом: «12»."; return false; }
        }

        long? мерка = null;
        // The weight is read only for new single animals; a blank field means no weight is
        // recorded.
        if (ЭтоНовая && !ЭтоГруппа && Вес.Trim().Length > 0)
        {
            if (!РазобратьВес(Вес, ВидыПитомцев.Найти(_вид).ВГраммах, out var г))
            { Беда = "Вес — числом: «4,8» (кг) или «38 г»."; return false; }
            мерка = г;
        }

        // Math.Max below turns a count of "0" into 1.
        var данные = new ДанныеПитомца(
            Название, _вид, Порода, ПолВыбор.Пол,
            Рождение != null ? DateOnly.FromDateTime(Рождение.Value) : null,
            Примерно, _окрас, Чип,
            КлиникаВыбор.Ид, Math.Max(1, головы),
            // A retry after a failed later step keeps the project that the first save created.
            ВыбиратьПроект ? ПроектВыбор.Ид : Записан is { } был
                ? _база.Питомцы.AsNoTracking().Where(п => п.Ид == был).Select(п => п.ПроектИд).FirstOrDefault() : null,
            Примечание);

        long? ценаЗанятия = null;
        // The lesson price is read only for pupils; blank means none, and a negative amount is
        // rejected.
        if (ПоляУченика && ЦенаЗанятия.Trim().Length > 0)
        {
            if (!CybeRio.Core.Деньги.Разобрать(ЦенаЗанятия, Знаков(_база), out var в) || в < 0)
            { Беда = "Цена занятия — числом: «1500»."; return false; }
            ценаЗанятия = в;
        }
        // День поступления в будущем — скорее всего описка.
        if (ПоляПодопечного && Поступил is DateTime п
            && DateOnly.FromDateTime(п) > DateOnly.FromDateTime(DateTime.Today))
        { Беда = "День поступления ещё не наступил — проверьте дату."; return false; }

        var служба = new СлужбаПитомцев(_база);
        // Updates when editing, or when an earlier attempt already created the pet; otherwise
        // creates it with the role and the new-project flag.
        var итог = (_правим ?? Записан) is { } ид
            ? служба.Изменить(ид, данные)
            : служба.Создать(данные, ЗавестиПроект, _роль);
        // Kept at once, so a retry after a later step fails edits this pet instead of creating a
        // second one.
        if (итог.Удалось) Записан = итог.Запись;

        // Admission and supervision details are written only for wards and pupils, and only after
        // the main record saved.
        if (итог.Удалось && (ПоляПодопечного || ПоляУченика))
            итог = new СлужбаЗанятийПитомцев(_база).ЗадатьПодробности(итог.Запись!.Value,
                new ПодробностиЗанятия(
                    Поступил != null ? DateOnly.FromDateTime(Поступил.Value) : null,
                    Откуда, Куратор, УКого, Хозяин, Телефон, ценаЗанятия));

        if (итог.Удалось && ЭтоНовая)
        {
            // The starting weight and the schedules are dated today; the result of writing the
            // weight is not checked.
            var день = DateOnly.FromDateTime(DateTime.Today);
            if (мерка is { } грамм) служба.ЗаписатьВес(итог.Запись!.Value, день, грамм);
            // ЕстьСроки is tested in the filter, so ticks in a list the form hides are ignored.
            var отмеченные = Сроки.Where(с => ЕстьСроки && с.Отмечен).Select(с => с.Шаблон).ToList();
            if (отмеченные.Count > 0)
            {
                var срочно = служба.ЗавестиСроки(итог.Запись!.Value, отмеченные, день);
                // A null result from ЗавестиСроки leaves the outcome as it was.
                if (срочно != null && !срочно.Удалось) итог = срочно;
            }
        }

        // Фото пишется отдельно, после самой записи.
        if (итог.Удалось && _фотоМенялось)
            итог = служба.ПоставитьФото(итог.Запись!.Value, _фото, _фото != null ? _типФото ?? "image/jpeg" : null);

        if (!итог.Удалось)
        {
            // All objections go into one message. Clearing the change tracker drops pending
            // entities from the failed step, so a retry starts from the database state.
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            _база.ChangeTracker.Clear();
            return false;
        }

        // Set again from the final result, which for an edit is that pet's id.
        Записан = итог.Запись;
        return true;
    }
}
