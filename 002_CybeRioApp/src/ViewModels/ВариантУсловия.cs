using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Вариант условия в форме выбора и сколько полей ввода ему нужно.</summary>
/// <param name="Вид">Что разбирает <see cref="ВоронкаУсловия.Применить"/>.</param>
/// <param name="Название">В форму выбора.</param>
/// <param name="Полей">Сколько полей ввода на форме.</param>
public sealed record ВариантУсловия(ВидУсловия Вид, string Название, int Полей);

/// <summary>
/// Одно условие колонки: черновик того, что набрано в форме, и применённое
/// условие. Пустое условие (<see cref="Есть"/> ложь) пропускает всё; «Применить»
/// переводит черновик в условие, «Снять» убирает всё сразу, «Восстановить»
/// возвращает условие из сохранённой строки.
/// </summary>
public sealed class ВоронкаУсловия : ObservableObject
{
    private readonly Action _изменилось;

    private const int Знаков = 2;
    /// <summary>
    /// Предел дробных знаков, с которым сумму можно ввести, сохранить и
    /// восстановить (<see cref="Сохранить"/>, <see cref="Восстановить"/>).
    /// </summary>
    private const int МаксимумЗнаков = 8;

    private static readonly IReadOnlyList<ВариантУсловия> ДляСуммы =
    [
        new(ВидУсловия.Равно, "равно", 1),
        new(ВидУсловия.Больше, "больше", 1),
        new(ВидУсловия.Меньше, "меньше", 1),
        new(ВидУсловия.ОтДо, "от … до …", 2),
        new(ВидУсловия.НеЗаполнено, "не заполнено", 0),
    ];

    private static readonly IReadOnlyList<ВариантУсловия> ДляТекста =
    [
        new(ВидУсловия.Содержит, "содержит", 1),
        new(ВидУсловия.НачинаетсяС, "начинается с", 1),
        new(ВидУсловия.Пусто, "пусто", 0),
        new(ВидУсловия.НеПусто, "не пусто", 0),
    ];

    private readonly РодУсловия _род;

    public ВоронкаУсловия(РодУсловия род, Action изменилось)
    {
        _род = род;
        _изменилось = изменилось;
        _слово = string.Empty;
        // The initial variant comes from the same list later assigned to Варианты, so it is always
        // one of the offered options.
        _вариант = (_род == РодУсловия.Сумма ? ДляСуммы : ДляТекста)[0];
        _текст1 = string.Empty;
        _текст2 = string.Empty;
        _ошибка = string.Empty;
        Варианты = _род == РодУсловия.Сумма ? ДляСуммы : ДляТекста;
    }

    /// <summary>Сумма или текст.</summary>
    public РодУсловия Род => _род;

    public IReadOnlyList<ВариантУсловия> Варианты { get; }

    private ВидУсловия _вид;
    private decimal _от;
    private decimal _до;
    private string _слово;

    private ВариантУсловия _вариант;

    public ВариантУсловия Вариант
    {
        get => _вариант;
        set
        {
            // A null value falls back to the first variant. Only a real change clears the error
            // and re-raises field visibility.
            if (!SetProperty(ref _вариант, value ?? Варианты[0]))
                return;
            Ошибка = string.Empty;
            OnPropertyChanged(nameof(НужноПоле1));
            OnPropertyChanged(nameof(НужноПоле2));
        }
    }

    private string _текст1;
    /// <summary>Вторая сумма — только у «от … до …».</summary>
    private string _текст2;

    public string Текст1
    {
        get => _текст1;
        set
        {
            // Only a real edit clears the error, so assigning the same text keeps the message
            // shown.
            if (SetProperty(ref _текст1, value ?? string.Empty))
                Ошибка = string.Empty;
        }
    }

    public string Текст2
    {
        get => _текст2;
        set
        {
            if (SetProperty(ref _текст2, value ?? string.Empty))
                Ошибка = string.Empty;
        }
    }

    private string _ошибка;

    public string Ошибка
    {
        get => _ошибка;
        private set
        {
            if (SetProperty(ref _ошибка, value))
                OnPropertyChanged(nameof(ЕстьОшибка));
        }
    }

    /// <summary>С разбором: отказ дан — текущее условие не сбрасывается (был рабочим — остаётся).</summary>
    public bool ЕстьОшибка => _ошибка.Length > 0;

    /// <summary>Одно поле — остальные прячутся по вариантам, а не остаются пустыми.</summary>
    public bool НужноПоле1 => _вариант.Полей >= 1;
    /// <summary>Только у «от … до …».</summary>
    public bool НужноПоле2 => _вариант.Полей >= 2;

    public string ПодсказкаПоля1 => _род == РодУсловия.Сумма ? "сумма" : "слово или часть";
    public string ПодсказкаПоля2 => "до";

    /// <summary>Задано ли условие; без него сводка в заголовке колонки пуста.</summary>
    public bool Есть => _вид != ВидУсловия.Нет;

    /// <summary>
    /// Сводка на колонке: «&gt; 1500» или «содержит …».
    /// </summary>
    public string Подпись => _вид switch
    {
        ВидУсловия.Равно => "= " + Кратко(_от),
        ВидУсловия.Больше => "> " + Кратко(_от),
        ВидУсловия.Меньше => "< " + Кратко(_от),
        ВидУсловия.ОтДо => "от " + Кратко(_от) + " до " + Кратко(_до),
        ВидУсловия.НеЗаполнено => "не заполнено",
        ВидУсловия.Содержит => "содержит «" + _слово + "»",
        ВидУсловия.НачинаетсяС => "начинается с «" + _слово + "»",
        ВидУсловия.Пусто => "пусто",
        ВидУсловия.НеПусто => "не пусто",
        _ => string.Empty,
    };

    /// <summary>
    /// Переводит черновик формы в условие. Если набранное не разобрать, прежнее
    /// условие остаётся, а причина пишется в <see cref="Ошибка"/>.
    /// </summary>
    public bool Применить()
    {
        // Despite the name, this holds the chosen variant. Its Полей decides which fields are
        // parsed, and unparsed bounds stay 0.
        var полей = _вариант;
        decimal от = 0;
        decimal до = 0;
        string слово = string.Empty;

        if (_род == РодУсловия.Сумма)
        {
            if (полей.Полей >= 1 && !РазобратьСумму(_текст1, out от))
            {
                Ошибка = "Сумма не разобрана: нужно число, например 1 500 или 99,90";
                return false;
            }

            if (полей.Полей >= 2 && !РазобратьСумму(_текст2, out до))
            {
                Ошибка = "Вторая сумма не разобрана: нужно число, например 5 000";
                return false;
            }

            // This check also passes for variants with fewer fields, because their unused bounds
            // stay 0.
            if (от < 0 || до < 0)
            {
                Ошибка = "Суммы в колонках без знака — условие тоже";
                return false;
            }

            // Границы, набранные наоборот, просто меняются местами.
            if (полей.Полей >= 2 && до < от)
                (от, до) = (до, от);
        }
        else
        {
            // The trimmed text is stored even for variants with no field. For example, "  tea "
            // becomes "tea".
            слово = _текст1.Trim();
            if (полей.Полей >= 1 && слово.Length == 0)
            {
                Ошибка = "Наберите, что искать в примечании";
                return false;
            }
        }

        // State is committed only after every check passes, so a failed Применить leaves the
        // previous condition working.
        _вид = полей.Вид;
        _от = от;
        _до = до;
        _слово = слово;
        Ошибка = string.Empty;
        Изменилось();
        return true;
    }

    /// <summary>
    /// Строка для сохранения условия: <c>вид[:знаков]|от|до|слово</c>, суммы —
    /// целыми с <see cref="Знаков"/> дробными разрядами, а если их не хватает —
    /// с <see cref="МаксимумЗнаков"/>. Без условия — <c>null</c>.
    /// </summary>
    public string? Сохранить()
    {
        if (_вид == ВидУсловия.Нет)
            return null;

        // Two digits are enough for most amounts. One value with more digits switches both values
        // to 8, for example 0.125 has 3 digits, so the kind gets ":8".
        var точность = ЗнаковЧисла(_от) <= Знаков && ЗнаковЧисла(_до) <= Знаков ? Знаков : МаксимумЗнаков;
        // A kind with no ":" suffix means two digits, which is the default Восстановить assumes.
        var вид = точность == Знаков ? ((int)_вид).ToString() : $"{(int)_вид}:{точность}";
        return $"{вид}|{Деньги.Округлить(_от, точность)}|{Деньги.Округлить(_до, точность)}|{_слово}";
    }

    /// <summary>
    /// Возвращает условие из строки <see cref="Сохранить"/>. Строку, которую не
    /// разобрать или которая не подходит роду колонки, молча пропускает.
    /// </summary>
    /// <param name="сохранённое">Строка из <see cref="Сохранить"/>; вид может нести <c>:знаков</c> от 0 до 8.</param>
    public void Восстановить(string сохранённое)
    {
        if (string.IsNullOrEmpty(сохранённое))
            return;
        // The count of 4 keeps any '|' typed inside the word in the last part, so a note search
        // like "a|b" survives a round trip.
        var части = сохранённое.Split('|', 4);
        if (части.Length < 4)
            return; // без четырёх полей — не наша строка

        var вид = части[0].Split(':', 2);
        int точность = Знаков;
        // Precision outside 0..8 is rejected, matching МаксимумЗнаков. The kind number must also
        // exist in ВидУсловия before it is cast.
        if (!int.TryParse(вид[0], out var номер)
            || вид.Length == 2 && (!int.TryParse(вид[1], out точность) || точность is < 0 or > 8)
            || !long.TryParse(части[1], out var multiU)
            || !long.TryParse(части[2], out var maxU)
            || !Enum.IsDefined(typeof(ВидУсловия), номер))
            return;

        var видСохранённого = (ВидУсловия)номер;
        var подходящий = Варианты.FirstOrDefault(в => в.Вид == видСохранённого);
        // Looking the kind up in this column's own variants keeps an amount kind from being
        // applied to a text column, and the reverse.
        if (видСохранённого == ВидУсловия.Нет || подходящий is null)
            return; // Нет или номер из другого ряда: не наш род

        var текст = части[3];
        // This is the same rule as in Применить: a text kind that needs a word is not restored
        // with a blank one.
        if (_род == РодУсловия.Текст && подходящий.Полей >= 1 && текст.Trim().Length == 0)
            return; // пустое слово — не условие

        _вид = видСохранённого;
        _от = multiU / (decimal)Деньги.Множитель(точность);
        _до = maxU / (decimal)Деньги.Множитель(точность);
        _слово = текст;
        // Going through the properties raises their notifications and refreshes the field
        // visibility. Восстановить never calls the change callback, so the caller filters again
        // itself if it needs to.
        Вариант = подходящий;
        Текст1 = _род == РодУсловия.Сумма
            ? (подходящий.Полей >= 1 ? Полностью(_от) : string.Empty)
            : текст;
        Текст2 = подходящий.Полей >= 2 ? Полностью(_до) : string.Empty;
        Ошибка = string.Empty;
        OnPropertyChanged(nameof(Есть));
        OnPropertyChanged(nameof(Подпись));
    }

    /// <summary>Колонка — крестик сброса: и черновик стирается, и <b>фильтр</b> обновляется (см. <see cref="СброситьТихо"/>).</summary>
    public void Снять()
    {
        СброситьТихо();
        Изменилось();
    }

    /// <summary>
    /// Стирает условие и черновик, не сообщая о смене фильтра. С оповещением — <see cref="Снять"/>.
    /// </summary>
    public void СброситьТихо()
    {
        _вид = ВидУсловия.Нет;
        _от = _до = 0;
        _слово = string.Empty;
        Текст1 = string.Empty;
        Текст2 = string.Empty;
        Вариант = Варианты[0];
        Ошибка = string.Empty;
        OnPropertyChanged(nameof(Есть));
        OnPropertyChanged(nameof(Подпись));
    }

    /// <summary>
    /// Пропускает ли условие сумму, записанную целым числом с <paramref name="знаков"/>
    /// дробными разрядами. Нулевая сумма считается незаполненной.
    /// </summary>
    public bool ПропускаетСумму(long сумма, int знаков = Знаков)
    {
        var значение = сумма / (decimal)Деньги.Множитель(знаков);
        return _вид switch
        {
            ВидУсловия.Нет => true,
            ВидУсловия.НеЗаполнено => сумма == 0,
            ВидУсловия.Равно => сумма != 0 && значение == _от,
            ВидУсловия.Больше => сумма != 0 && значение > _от,
            ВидУсловия.Меньше => сумма != 0 && значение < _от,
            ВидУсловия.ОтДо => сумма != 0 && значение >= _от && значение <= _до,
            _ => true,
        };
    }

    /// <summary>Пропускает ли условие текст примечания; регистр не важен.</summary>
    public bool ПропускаетТекст(string? текст) => _вид switch
    {
        ВидУсловия.Нет => true,
        ВидУсловия.Пусто => string.IsNullOrWhiteSpace(текст),
        ВидУсловия.НеПусто => !string.IsNullOrWhiteSpace(текст),
        ВидУсловия.Содержит => текст is not null && текст.Contains(_слово, StringComparison.CurrentCultureIgnoreCase),
        ВидУсловия.НачинаетсяС => текст is not null && текст.TrimStart().StartsWith(_слово, StringComparison.CurrentCultureIgnoreCase),
        _ => true,
    };

    private void Изменилось()
    {
        OnPropertyChanged(nameof(Есть));
        OnPropertyChanged(nameof(Подпись));
        // Summary properties are raised before the callback, so the caller sees the new caption
        // when it filters again.
        _изменилось();
    }

    /// <summary>
    /// Сумма для подписи: как <see cref="Полностью"/>, но без «,00» на конце.
    /// </summary>
    private static string Кратко(decimal сумма)
    {
        var с = Полностью(сумма);
        // Both separators are checked because the decimal mark comes from Деньги.Показать. For
        // example, "1 500,00" becomes "1 500", while "99,90" stays as is.
        return с.EndsWith(",00", StringComparison.Ordinal) || с.EndsWith(".00", StringComparison.Ordinal)
            ? с[..^3]
            : с;
    }
    /// <summary>
    /// Сумма со всеми её дробными знаками, но не меньше двух — чтобы поле ввода и
    /// подпись показывали ровно то значение, с которым сравнивает условие.
    /// </summary>
    private static string Полностью(decimal сумма)
    {
        // At least two digits are shown, more if the value needs them. For example, 0.125 is shown
        // with 3.
        var точность = Math.Max(Знаков, ЗнаковЧисла(сумма));
        return Деньги.Показать(Деньги.Округлить(сумма, точность), точность);
    }
    private static int ЗнаковЧисла(decimal сумма)
    {
        var знаков = 0;
        // The loop stops at МаксимумЗнаков, so finer values report 8. For example, 1.5 gives 1 and
        // 1.125 gives 3.
        while (знаков < МаксимумЗнаков && decimal.Round(сумма, знаков) != сумма)
            знаков++;
        return знаков;
    }

    /// <summary>
    /// Разбирает сумму через <see cref="Деньги.Разобрать"/>: сначала с
    /// <see cref="Знаков"/> дробными знаками, а если не вышло — с точностью до
    /// <see cref="МаксимумЗнаков"/>.
    /// </summary>
    private static bool РазобратьСумму(string текст, out decimal сумма)
    {
        сумма = 0;
        if (Деньги.Разобрать(текст, Знаков, out var точная))
        {
            сумма = точная / (decimal)Деньги.Множитель(Знаков);
            return true;
        }
        // The wider precision is tried only when the two-digit parse fails, so ordinary input
        // keeps two-digit rounding.
        if (!Деньги.Разобрать(текст, МаксимумЗнаков, out var большая))
            return false;
        сумма = большая / (decimal)Деньги.Множитель(МаксимумЗнаков);
        return true;
    }
}

/// <summary>Что проверяет условие; номер пишется в сохранённую строку (<see cref="ВоронкаУсловия.Сохранить"/>).</summary>
public enum ВидУсловия { Нет, Равно, Больше, Меньше, ОтДо, НеЗаполнено, Содержит, НачинаетсяС, Пусто, НеПусто }

/// <summary>Род колонки условия: сумма или текст примечания.</summary>
public enum РодУсловия { Сумма, Текст }
