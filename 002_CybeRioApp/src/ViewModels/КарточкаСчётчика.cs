/*
 * Backs the create-and-edit form for a meter. It loads the kind, unit, zone and expense-article
 * choices from the database context and copies a stored meter into bindable fields. On save it
 * parses the text fields and passes a ДанныеСчётчика to СлужбаСчётчиков. Instances come from Новый
 * or Правка, which share the private constructor. Меры is shared mutable state: besides stored
 * units it can hold a proposed unit that is created only when chosen, a revived archived unit, and
 * a last invitation item that opens the inline new-unit form instead of being selected. Until a
 * unit is picked by hand, changing the kind re-picks the unit and the decimal places.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Счётчики;
using Microsoft.EntityFrameworkCore;
using Avalonia.Threading;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Карточка счётчика: имя, вид, мера, знаков, номер и поверка, окно передачи
/// показаний, примечание.
/// </summary>
public sealed class КарточкаСчётчика : ObservableObject
{
    /// <summary>
    /// The one context used for every query and every save; it is reset after a failed save.
    /// </summary>
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Id of the meter being edited, or null for a new one; it decides between Изменить and
    /// Создать.
    /// </summary>
    private readonly Guid? _правим;

    /// <summary>
    /// Builds the choice lists first and sets defaults, then, when editing, overwrites the defaults
    /// with the stored values.
    /// </summary>
    private КарточкаСчётчика(КонтекстБазы база, Счётчик? правим)
    {
        _база = база;
        _правим = правим?.Ид;

        // The edited meter's own unit is kept in the list even if archived, so the stored choice
        // still shows.
        var своя = правим?.ЕдиницаИзмеренияИд;
        Виды = Enum.GetValues<ВидСчётчика>().Distinct()
            .Select(в => new ПунктВидаСчётчика(в, Первая(СправкаСчётчика.Название(в)))).ToList();

        // Order is fixed: "без меры" at index 0, then non-archived units by Порядок, then the
        // invitation added last; later inserts go just before the invitation.
        Меры = new System.Collections.ObjectModel.ObservableCollection<ПунктМерыСчётчика>(
            new[] { new ПунктМерыСчётчика(null, "без меры", string.Empty) }
                .Concat(база.ЕдиницыИзмерения.AsNoTracking()
                    .Where(е => !е.Архивная || е.Ид == своя).OrderBy(е => е.Порядок)
                    .Select(е => new ПунктМерыСчётчика(е.Ид, е.Обозначение + " — " + е.Название, е.Обозначение)))
                .ToList()) { Приглашение };
        Статья = new ВыборСтатьи(база, ТипСтатьи.Расход);

        _вид = Виды[0];
        // For a new meter the unit follows the first kind, which may already insert a proposed
        // unit; when editing, index 0 is a placeholder replaced below.
        _мера = правим is not null
            ? Меры[0]
            : МераВида(_вид.Вид) ?? Меры[0];

        Заголовок = правим is null ? "Новый счётчик" : "Счётчик";
        if (правим is not null)
        {
            _название = правим.Название;
            _вид = Виды.First(в => в.Вид == правим.Вид);
            _мера = Меры.FirstOrDefault(м => м.Ид == правим.ЕдиницаИзмеренияИд) ?? Меры[0];
            // Marking the unit as chosen stops a later kind change from replacing the stored unit.
            _мераТронута = true;
            _знаков = правим.Знаков.ToString();
            _зоны = Зоны.FirstOrDefault(з => з.Зон == правим.Зон) ?? Зоны[0];
            // Zones are locked as soon as any reading exists for this meter.
            ЗоныЗаперты = база.ПоказанияСчётчиков.AsNoTracking().Any(п => п.СчётчикИд == правим.Ид);
            _номер = правим.Номер ?? string.Empty;
            _поверка = правим.ДатаПоверки?.ToDateTime(TimeOnly.MinValue);
            _передаватьС = правим.ПередаватьС?.ToString() ?? string.Empty;
            _передаватьПо = правим.ПередаватьПо?.ToString() ?? string.Empty;
            _разрядов = РазрядыТабло.Прочитать(база, правим.Ид)?.ToString() ?? string.Empty;
            _примечание = правим.Примечание ?? string.Empty;
            // If the article cannot be selected (Статья.Статья stays null), its id is kept in
            // _статьяВАрхиве so saving does not drop it.
            if (правим.СтатьяИд is { } статья)
            {
                Статья.ВстатьНа(статья, false);
                if (Статья.Статья is null) _статьяВАрхиве = статья;
            }
        }
    }

    public static КарточкаСчётчика Новый(КонтекстБазы база) => new(база, null);

    /// <summary>
    /// Loads without tracking and throws when the id is missing, so a card always has a meter to
    /// edit.
    /// </summary>
    public static КарточкаСчётчика Правка(КонтекстБазы база, Guid ид) =>
        new(база, база.Счётчики.AsNoTracking().FirstOrDefault(с => с.Ид == ид)
                  ?? throw new InvalidOperationException("Счётчик не найден."));

    public string Заголовок { get; }
    public IReadOnlyList<ПунктВидаСчётчика> Виды { get; }
    public System.Collections.ObjectModel.ObservableCollection<ПунктМерыСчётчика> Меры { get; }
    public ВыборСтатьи Статья { get; }

    /// <summary>
    /// A single static item shared by all cards; selecting it shows the new-unit form, and IndexOf
    /// on it marks the insert point.
    /// </summary>
    private static readonly ПунктМерыСчётчика Приглашение = new(null, "+ Новая единица измерения…", string.Empty)
    { Приглашение = true };

    private string _название = string.Empty;

    public string Название
    {
        get => _название;
        set => SetProperty(ref _название, value, nameof(Название));
    }

    /// <summary>
    /// Labels for 1, 2 and 3 zones with the first letter upper-cased.
    /// </summary>
    public IReadOnlyList<ПунктЗонСчётчика> Зоны { get; } = new List<ПунктЗонСчётчика>(
        new[] { 1, 2, 3 }.Select(з => new ПунктЗонСчётчика(з, char.ToUpper(ЗоныСчётчика.Подпись(з)[0]) + ЗоныСчётчика.Подпись(з)[1..])));

    private ПунктЗонСчётчика? _зоны;

    /// <summary>Сколько суточных зон, 1 — по умолчанию.</summary>
    public ПунктЗонСчётчика ЗоныВыбор
    {
        get => _зоны ?? Зоны[0];
        // Null pushes from the view are ignored; the getter falls back to one zone.
        set { if (value is not null) SetProperty(ref _зоны, value, nameof(ЗоныВыбор)); }
    }

    /// <summary>Зоны видны у электроэнергии и у счётчика, уже ведущего показания по нескольким зонам.</summary>
    public bool ЗоныВидны => _вид.Вид == ВидСчётчика.Электроэнергия || (ЗоныЗаперты && ЗоныВыбор.Зон > 1);

    /// <summary>Счётчик с показаниями по зонам переставлять на другое число зон — значит
    /// размазать прежние дни по чужим колонкам: выбор запирается.</summary>
    public bool ЗоныЗаперты { get; }

    public bool ЗоныМожно => !ЗоныЗаперты;

    private ПунктВидаСчётчика _вид;
    /// <summary>
    /// False until the user picks a unit, creates one, or opens an existing meter.
    /// </summary>
    private bool _мераТронута;

    public ПунктВидаСчётчика ВидВыбор
    {
        get => _вид;
        set
        {
            // Null or an unchanged value does nothing; otherwise zone visibility depends on the
            // new kind.
            if (value is null || !SetProperty(ref _вид, value, nameof(ВидВыбор))) return;
            OnPropertyChanged(nameof(ЗоныВидны));
            // пока меру не выбирали руками, подбираем единицу по виду; своей нет —
            // с предложенной уходим на «без меры».
            if (!_мераТронута)
            {
                // Example: switching to Тепло with no "Гкал" unit yields a proposed "Гкал —
                // Гигакалория (заведётся)". Произвольный returns null, so a selected proposal
                // falls back to "без меры".
                if (МераВида(value.Вид) is { } своя) { _мера = своя; OnPropertyChanged(nameof(МераВыбор)); }
                else if (_мера.ЗавестиНазвание is not null) { _мера = Меры[0]; OnPropertyChanged(nameof(МераВыбор)); }
                // Decimal places are reset only while the unit is automatic: "0" for electricity,
                // "3" otherwise.
                Знаков = value.Вид == ВидСчётчика.Электроэнергия ? "0" : "3";
            }
        }
    }

    /// <summary>Мера вида: из заведённых, из архивных или предложенная к заведению
    /// («(заведётся)»); у произвольного вида — никакой.</summary>
    private ПунктМерыСчётчика? МераВида(ВидСчётчика вид)
    {
        // Any kind not listed falls to cubic metres; the third value is the decimal places for a
        // unit that gets created.
        var (обозначение, название, знаков, похожие) = вид switch
        {
            ВидСчётчика.Электроэнергия => ("кВт·ч", "Киловатт-час", 2, new[] { "кВт" }),
            ВидСчётчика.Тепло => ("Гкал", "Гигакалория", 3, new[] { "Гкал" }),
            ВидСчётчика.Произвольный => (string.Empty, string.Empty, 0, Array.Empty<string>()),   // любая единица — как выбрал
            _ => ("м³", "Кубический метр", 3, new[] { "м3", "куб" }),
        };
        // An empty designation means the kind takes any unit, so all proposals are dropped and
        // nothing is suggested.
        if (обозначение.Length == 0)
        {   // предложенные к заведению убираем
            foreach (var лишнее in Меры.Where(м => м.ЗавестиНазвание is not null).ToList())
                Меры.Remove(лишнее);
            return null;
        }
        // своя мера среди заведённых: по обозначению, а нет — по похожему началу
        var заведённые = Меры.Where(м => м.Ид is not null && м.ЗавестиНазвание is null).ToList();
        // Exact designation first (ignoring case), then a prefix match. Example: for electricity a
        // stored "кВтч" matches through the prefix "кВт".
        var своя = заведённые.FirstOrDefault(м => string.Equals(м.Обозначение, обозначение, StringComparison.CurrentCultureIgnoreCase))
                   ?? заведённые.FirstOrDefault(м => похожие.Any(п => м.Обозначение.StartsWith(п, StringComparison.CurrentCultureIgnoreCase)));
        // предложенные под другое обозначение убираем
        foreach (var чужое in Меры.Where(м => м.ЗавестиНазвание is not null && м.Обозначение != обозначение).ToList())
            Меры.Remove(чужое);
        // Proposals for other designations were removed first, so the list never shows a stale
        // suggestion.
        if (своя is not null) return своя;
        // An archived unit with this exact designation is brought back into the list instead of
        // proposing a duplicate.
        var архивная = _база.ЕдиницыИзмерения.AsNoTracking()
            .Where(е => е.Архивная && е.Обозначение == обозначение)
            .Select(е => new { Ид = е.Ид, Название = е.Название }).FirstOrDefault();
        if (архивная is not null)
        {
            var ожила = new ПунктМерыСчётчика(архивная.Ид, обозначение + " — " + архивная.Название, обозначение);
            // On the next call this item has an Ид and no ЗавестиНазвание, so the lookup above
            // finds it and it is not inserted twice.
            Меры.Insert(Меры.IndexOf(Приглашение), ожила);
            return ожила;
        }

        // Only proposals with this designation survive the removal, so any one left can be reused.
        var предложенную = Меры.FirstOrDefault(м => м.ЗавестиНазвание is not null);
        if (предложенную is not null) return предложенную;     // то же обозначение — то же предложение

        // The null Ид and the ЗавестиНазвание mark a unit that Сохранить must create first.
        var заводимая = new ПунктМерыСчётчика(null, обозначение + " — " + название + " (заведётся)",
            обозначение)
        { ЗавестиНазвание = название, ЗавестиЗнаков = знаков };
        Меры.Insert(Меры.IndexOf(Приглашение), заводимая);
        return заводимая;
    }

    private ПунктМерыСчётчика _мера;

    public ПунктМерыСчётчика МераВыбор
    {
        get => _мера;
        set
        {
            if (value is null) return;
            // The stored choice is left unchanged, and the posted notification makes the view
            // re-read it after the current selection change ends, so the invitation never stays
            // selected.
            if (value.Приглашение) { НоваяВидна = true; Dispatcher.UIThread.Post(() => OnPropertyChanged(nameof(МераВыбор))); return; }
            if (SetProperty(ref _мера, value, nameof(МераВыбор))) _мераТронута = true;
        }
    }

    private bool _новаяВидна;

    public bool НоваяВидна
    {
        get => _новаяВидна;
        set => SetProperty(ref _новаяВидна, value, nameof(НоваяВидна));
    }

    private string _новаяОбозначение = string.Empty;

    public string НоваяОбозначение
    {
        get => _новаяОбозначение;
        set => SetProperty(ref _новаяОбозначение, value, nameof(НоваяОбозначение));
    }

    private string _новаяНазвание = string.Empty;

    public string НоваяНазвание
    {
        get => _новаяНазвание;
        set => SetProperty(ref _новаяНазвание, value, nameof(НоваяНазвание));
    }

    /// <summary>Заводит новую единицу измерения из полей формы и встаёт на неё.</summary>
    public bool ЗавестиМеру()
    {
        Беда = null;
        // Uses the meter's decimal places, clamped to 0..3, and 0 when they are not a number; for
        // example "4" gives 3.
        var знаков = int.TryParse(Знаков.Trim(), out var з) ? Math.Clamp(з, 0, 3) : 0;
        // Returns null with the reason in беда, which goes straight to Беда.
        var мера = НоваяМера.Завести(_база, НоваяОбозначение.Trim(), НоваяНазвание.Trim(), знаков, out var беда);
        if (мера is null) { Беда = беда; return false; }

        var пункт = new ПунктМерыСчётчика(мера.Ид, мера.Обозначение + " — " + НоваяНазвание.Trim(), мера.Обозначение);
        Меры.Insert(Меры.IndexOf(Приглашение), пункт);
        // Set through the field because the setter's invitation check is not needed here; the flag
        // and the notification stand in for it.
        _мера = пункт;
        _мераТронута = true;
        OnPropertyChanged(nameof(МераВыбор));
        // Clears the form so that reopening it starts empty.
        НоваяОбозначение = НоваяНазвание = string.Empty;
        НоваяВидна = false;
        return true;
    }

    private string _знаков = "3";

    public string Знаков
    {
        get => _знаков;
        set => SetProperty(ref _знаков, value, nameof(Знаков));
    }

    private string _номер = string.Empty;

    public string Номер
    {
        get => _номер;
        set => SetProperty(ref _номер, value, nameof(Номер));
    }

    private DateTime? _поверка;

    public DateTime? Поверка
    {
        get => _поверка;
        set => SetProperty(ref _поверка, value, nameof(Поверка));
    }

    private string _передаватьС = string.Empty;

    public string ПередаватьС
    {
        get => _передаватьС;
        set => SetProperty(ref _передаватьС, value, nameof(ПередаватьС));
    }

    private string _передаватьПо = string.Empty;

    public string ПередаватьПо
    {
        get => _передаватьПо;
        set => SetProperty(ref _передаватьПо, value, nameof(ПередаватьПо));
    }

    private string _примечание = string.Empty;

    public string Примечание
    {
        get => _примечание;
        set => SetProperty(ref _примечание, value, nameof(Примечание));
    }

    /// <summary>Сколько цифр до запятой на табло; пусто — неизвестно.</summary>
    private string _разрядов = string.Empty;

    public string Разрядов
    {
        get => _разрядов;
        set => SetProperty(ref _разрядов, value, nameof(Разрядов));
    }

    private string? _беда;

    public string? Беда
    {
        get => _беда;
        // ЕстьБеда is raised with every change because it is derived from this field.
        private set { SetProperty(ref _беда, value, nameof(Беда)); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    public bool ЕстьБеда => _беда is not null;

    /// <summary>
    /// Id of the saved meter, set only after a successful save.
    /// </summary>
    public Guid? Записан { get; private set; }

    private readonly Guid? _статьяВАрхиве;

    public bool Сохранить()
    {
        Беда = null;
        // Only checks that the value is an integer.
        if (!int.TryParse(Знаков.Trim(), out var знаков))
        {
            Беда = "Знаков после запятой — число от 0 до 4: у воды обычно 3, у света — 0.";
            return false;
        }

        // Both window days are parsed before either is reported, so one message covers both; blank
        // means no bound.
        var разобран1 = Разобрать(ПередаватьС, out var плохо1);
        var разобран2 = Разобрать(ПередаватьПо, out var плохо2);
        if (плохо1 | плохо2)
        {
            Беда = "Окно передачи — числа месяца: «с 20 по 25» (или через границу месяца — «с 26 по 3»).";
            return false;
        }

        // Example: "" gives null, "5" gives 5, "5a" is rejected.
        var разрядов = Разобрать(Разрядов, out var плохоРазрядов);
        if (плохоРазрядов)
        {
            Беда = "Разрядов табло — сколько цифр до запятой, числом: «5». Не знаете — оставьте пустым.";
            return false;
        }

        var мерой = МераВыбор.Ид;
        // The name is checked before the proposed unit is created, so a card without a name
        // creates no unit.
        if (МераВыбор.ЗавестиНазвание is { } название)
        {
            if (string.IsNullOrWhiteSpace(Название))
            { Беда = "Дайте счётчику название."; return false; }
            var новая = НоваяМера.Завести(_база, МераВыбор.Обозначение, название, МераВыбор.ЗавестиЗнаков, out var беда);
            if (новая is null) { Беда = беда; return false; }
            мерой = новая.Ид;
            // пункт «заведётся» превращается в настоящий — дальше карточка уже про него
            var настоящий = new ПунктМерыСчётчика(мерой, МераВыбор.Обозначение + " — " + название, МераВыбор.Обозначение);
            // Replacing the proposal in place means a second save after a failed one uses this id
            // and does not create the unit again.
            Меры[Меры.IndexOf(МераВыбор)] = настоящий;
            _мера = настоящий;
            OnPropertyChanged(nameof(МераВыбор));
        }

        // Zones are sent only for electricity or a locked meter; any other kind is saved with one
        // zone.
        var данные = new ДанныеСчётчика(
            Название: Название,
            Вид: ВидВыбор.Вид,
            ЕдиницаИзмеренияИд: мерой,
            СтатьяИд: Статья.Статья?.Ид ?? _статьяВАрхиве,
            Знаков: знаков,
            Номер: Номер,
            ДатаПоверки: Поверка is { } д ? DateOnly.FromDateTime(д) : null,
            ПередаватьС: разобран1,
            ПередаватьПо: разобран2,
            Примечание: Примечание,
            Зон: ВидВыбор.Вид == ВидСчётчика.Электроэнергия || ЗоныЗаперты ? ЗоныВыбор.Зон : 1,
            Разрядов: разрядов);
        var службаСч = new СлужбаСчётчиков(_база);
        // СлужбаСчётчиков reports Удалось, Возражения and Запись instead of throwing.
        var итог = _правим is { } ид ? службаСч.Изменить(ид, данные) : службаСч.Создать(данные);
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            // Detaches everything the failed attempt left tracked, so the next save starts from a
            // clean context.
            _база.ChangeTracker.Clear();
            return false;
        }
        Записан = итог.Запись;
        return true;
    }

    /// <summary>
    /// Upper-cases only the first character; empty text comes back unchanged.
    /// </summary>
    private static string Первая(string текст) =>
        текст.Length == 0 ? текст : char.ToUpper(текст[0]) + текст[1..];

    /// <summary>
    /// Blank gives null and not bad; an integer, negative included, is returned; anything else
    /// gives null and plad = true, for example "2O".
    /// </summary>
    internal static int? Разобрать(string текст, out bool плохо)
    {
        плохо = false;
        if (текст.Trim().Length == 0) return null;
        if (int.TryParse(текст.Trim(), out var число)) return число;
        плохо = true;
        return null;
    }
}
