/*
 * Backs the edit form for a deadline reminder. The form binds to string and selection properties,
 * and Сохранить parses them into ДанныеСрока and hands that to СлужбаСроков to create or update
 * the record. Новый starts an empty card. Правка loads an existing record without tracking and
 * throws if the id is unknown. Choosing a kind fills in default repeat values until the user edits
 * the repeat by hand. When neither a date nor a next mileage is given, the first save is refused
 * and suggested values are written into the form, so a second press can save them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт списка видов срока.</summary>
public sealed record ПунктВидаСрока(ВидСрока Вид, string Название);

/// <summary>Пункт списка «По машине» — машина, питомец или человек.</summary>
public sealed record ПунктМашины(Guid? Ид, string Название, bool Питомец = false, bool Человек = false);

/// <summary>Карточка срока: напоминание, которое записывает служба сроков.</summary>
public sealed partial class КарточкаСрока : ObservableObject
{
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Null for a new card and the record id when editing; Сохранить uses it to choose between
    /// Изменить and Создать.
    /// </summary>
    private readonly Guid? _правим;

    private string _название = string.Empty;
    private ПунктВидаСрока _вид;
    private ПунктМашины _машина;
    private DateTime? _действуетДо;
    private string? _каждыеМесяцев;
    private string? _каждыеКм;
    private string? _следующийКм;
    private string? _заДней;
    private string? _примечание;

    /// <summary>Повтор правили вручную: смена вида его больше не подставляет.</summary>
    private bool _повторТронут;

    /// <summary>Статья, при которой срок когда-то записали, — если её убрали из реестра.</summary>
    private Guid? _статьяВАрхиве;

    /// <summary>Сумма и счёт платежа: карточка их не показывает и передаёт нетронутыми.</summary>
    private long? _суммаПлатежа;
    private Guid? _счётПлатежа;

    /// <summary>
    /// When true, the text in КаждыеМесяцев is read as a count of days rather than months.
    /// </summary>
    private bool _вДнях;

    public static КарточкаСрока Новый(КонтекстБазы база, Guid? машина = null, Guid? питомец = null,
        Guid? человек = null) => new(база, null, машина, питомец, человек);

    public static КарточкаСрока Правка(КонтекстБазы база, Guid ид) => new(база,
        база.Сроки.AsNoTracking().FirstOrDefault(с => с.Ид == ид) ??
            throw new InvalidOperationException("Срок не найден."), null, null, null);

    public string Заголовок { get; }

    public IReadOnlyList<ПунктВидаСрока> Виды { get; }

    public IReadOnlyList<ПунктМашины> Машины { get; }

    /// <summary>Статья срока: выбирается из реестра.</summary>
    public ВыборСтатьи Статья { get; }

    public string Название
    {
        get => _название;
        set => SetProperty(ref _название, value);
    }

    public ПунктВидаСрока ВидВыбор
    {
        get => _вид;
        set
        {
            // A null selection is ignored. Defaults are applied only when the value really changed
            // and the user has not yet edited the repeat.
            if (value is not null && SetProperty(ref _вид, value) && !_повторТронут)
            {
                var (месяцев, км, вДнях) = value.Вид switch
                {
                    ВидСрока.Гососмотр or ВидСрока.КпэмоТО or ВидСрока.Налог => (12, null, false),
                    ВидСрока.ЗаменаМасла => (12, 15000, false),
                    ВидСрока.СезоннаяРезина or ВидСрока.МалыйСервис => (6, null, false),
                    ВидСрока.Страховка or ВидСрока.Техосмотр => (12, null, false),
                    ВидСрока.Патент or ВидСрока.ЕдиныйНалог => (30, null, true),
                    _ => ((int?)null, (int?)null, false),
                };
                // The backing fields are written directly instead of through the КаждыеМесяцев and
                // КаждыеКм setters, because those setters would set _повторТронут and stop later
                // defaults. For example, ЗаменаМасла gives "12" and "15000" in months, Патент
                // gives "30" in days, and any unlisted kind clears both.
                _каждыеМесяцев = месяцев is null ? string.Empty : месяцев.Value.ToString();
                _каждыеКм = км is null ? string.Empty : км.Value.ToString();
                _вДнях = вДнях;
                OnPropertyChanged(nameof(КаждыеМесяцев));
                OnPropertyChanged(nameof(КаждыеКм));
                OnPropertyChanged(nameof(ЕдиницаПовтора));
            }
        }
    }

    public ПунктМашины МашинаВыбор
    {
        get => _машина;
        set { if (value is not null && SetProperty(ref _машина, value)) OnPropertyChanged(nameof(ЕстьМашина)); }
    }

    /// <summary>
    /// True only for a real car: an item with no Ид, or one marked as a pet or a person, has no
    /// mileage, so mileage fields are dropped on save.
    /// </summary>
    public bool ЕстьМашина => _машина.Ид is not null && !_машина.Питомец && !_машина.Человек;

    /// <summary>Индекс в <see cref="ЕдиницыПовтора"/>: месяцев или дней.</summary>
    public int ЕдиницаПовтора
    {
        // 0 means months and 1 means days. Any value other than 1 selects months.
        get => _вДнях ? 1 : 0;
        set
        {
            if ((value == 1) != _вДнях)
            {
                _вДнях = value == 1;
                // Switching the unit counts as editing the repeat, so a later kind change keeps
                // it.
                _повторТронут = true;
                OnPropertyChanged(nameof(ЕдиницаПовтора));
            }
        }
    }

    public DateTime? ДействуетДо
    {
        get => _действуетДо;
        set => SetProperty(ref _действуетДо, value);
    }

    public string? КаждыеМесяцев
    {
        get => _каждыеМесяцев;
        set { if (SetProperty(ref _каждыеМесяцев, value)) _повторТронут = true; }
    }

    public string? КаждыеКм
    {
        get => _каждыеКм;
        set { if (SetProperty(ref _каждыеКм, value)) _повторТронут = true; }
    }

    public string? СледующийКм
    {
        get => _следующийКм;
        set => SetProperty(ref _следующийКм, value);
    }

    public string? ЗаДней
    {
        get => _заДней;
        set => SetProperty(ref _заДней, value);
    }

    public string? Примечание
    {
        get => _примечание;
        set => SetProperty(ref _примечание, value);
    }

    /// <summary>Единицы повтора: месяцы или дни.</summary>
    public static IReadOnlyList<string> ЕдиницыПовтора { get; } = ["месяцев", "дней"];

    public string? Беда
    {
        get;
        private set
        {
            // ЕстьБеда is raised by hand because it is computed from Беда and has no setter of its
            // own.
            SetProperty(ref field, value);
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }

    public bool ЕстьБеда => Беда != null;

    /// <summary>
    /// Holds the id returned by the service after a successful save and stays null otherwise.
    /// </summary>
    public Guid? Записан { get; private set; }

    /// <summary>Нажата кнопка «Сохранить»: разбирает поля и записывает срок. Пусто в
    /// повторе — срок разовый; если нет ни даты, ни пробега, подставляет их из повтора
    /// и просит проверить.</summary>
    public bool Сохранить()
    {
        Беда = null;
        // Empty text is accepted as no repeat. Only non-numeric or out-of-range text is rejected.
        if (!Число(КаждыеМесяцев, out var месяцев))
        {
            Беда = _вДнях
                ? "Повтор — число дней: «30». Пусто — срок разовый."
                : "Повтор — число месяцев: «12». Пусто — срок разовый.";
            return false;
        }
        // One input serves both units, so exactly one of месяцев and дней keeps the number. With
        // days selected and "30" entered, дней is 30 and месяцев becomes null.
        int? дней = !_вДнях ? null : месяцев;
        месяцев = _вДнях ? null : месяцев;
        if (!Число(КаждыеКм, out var км))
        {
            Беда = "Повтор по пробегу — число километров: «15000». Пусто — по пробегу не следим.";
            return false;
        }
        if (!ДлинноеЧисло(СледующийКм, out var следующийКм))
        {
            Беда = "«Пора на пробеге» — число километров: «102450».";
            return false;
        }
        // Unlike the other numeric fields, the reminder lead time may not be left empty.
        if (!Число(ЗаДней, out var заДней) || заДней is null)
        {
            Беда = "Напоминать — за сколько дней: «14».";
            return false;
        }
        // Mileage values and the car id are sent only for a real car. Pet and person ids go in
        // their own slots. When no article is chosen, the archived one the record was saved with
        // is kept.
        var данные = new ДанныеСрока(Название, ВидВыбор.Вид,
            ДействуетДо is { } действуетДо ? DateOnly.FromDateTime(действуетДо) : null,
            месяцев, ЕстьМашина ? МашинаВыбор.Ид : null, ЕстьМашина ? км : null,
            ЕстьМашина ? следующийКм : null, заДней.Value, Статья.Статья?.Ид ??
                _статьяВАрхиве,
            Примечание, МашинаВыбор.Питомец ? МашинаВыбор.Ид : null, дней,
            МашинаВыбор.Человек ? МашинаВыбор.Ид : null, _суммаПлатежа, _счётПлатежа);
        // Without a date or a target mileage the service has nothing to remind about, so the save
        // stops here.
        if (данные.ДействуетДо is null && данные.СледующийКм is null)
        {
            var сегодня = DateOnly.FromDateTime(DateTime.Today);
            var подмена = new List<string>();
            // At most one of месяцев and дней is set, so this picks whichever unit is in use. A
            // repeat of 12 months proposes today plus 12 months.
            if (месяцев is > 0)
            {
                var дата = СлужбаСроков.ПлюсМесяцев(сегодня, месяцев.Value);
                ДействуетДо = дата.ToDateTime(TimeOnly.MinValue);
                подмена.Add($"«действует до» — {дата:dd.MM.yyyy} (сегодня + {месяцев} мес.)");
            }
            else if (дней is > 0)
            {
                var дата = сегодня.AddDays(дней.Value);
                ДействуетДо = дата.ToDateTime(TimeOnly.MinValue);
                подмена.Add($"«пора к» — {дата:dd.MM.yyyy} (сегодня + {дней} дн.)");
            }
            // Интервал в километрах: следующий отсчитывается от последнего внесённого
            // пробега машины.
            var пробег = ЕстьМашина && км is > 0
                ? new СлужбаГаража(_база).ПоследнийПробег(МашинаВыбор.Ид!.Value, сегодня)
                : null;
            // The next mileage is counted from the car's last recorded mileage: a reading of
            // 100000 with a 15000 km repeat proposes 115000.
            if (пробег is not null && км is { } накопить)
            {
                СледующийКм = (пробег.Км + накопить).ToString();
                подмена.Add($"«пора на пробеге» — {СлужбаСроков.Км(пробег.Км + накопить)} (последний пробег " +
                    $"{СлужбаСроков.Км(пробег.Км)} + {СлужбаСроков.Км(накопить)})");
            }
            // The suggestions are written into the bound properties but this attempt is refused.
            // The next press rebuilds ДанныеСрока from them and passes the check above.
            Беда = подмена.Count > 0
                ? "Без даты срок не напомнит. Подставлено: " + string.Join("; ", подмена) +
                    ". Проверьте и нажмите «Сохранить» ещё раз — или впишите своё."
                : ЕстьМашина && км is not null
                    ? "Укажите «пора на пробеге» или дату: пробег машины ещё не внесён, и " +
                        "считать «через N км» не от чего — без этого напоминать не о чем."
                    : "Укажите, до какого числа срок действует, — или как часто он повторяется: " +
                        "без этого напоминать не о чем.";
            return false;
        }
        // A successful result carries the record id in Запись; a failed one carries objections
        // whose texts are joined into Беда.
        var результат = _правим is { } ид
            ? new СлужбаСроков(_база).Изменить(ид, данные)
            : new СлужбаСроков(_база).Создать(данные);
        if (!результат.Удалось)
        {
            Беда = string.Join(" ", результат.Возражения.Select(в => в.Текст));
            // Clears whatever the failed attempt left tracked in the shared context, so it does
            // not leak into the next save.
            _база.ChangeTracker.Clear();
            return false;
        }
        Записан = результат.Запись;
        return true;
    }

    /// <summary>Разбирает целое без пробелов; пусто — верно и без значения.</summary>
    private static bool Число(string? текст, out int? число)
    {
        число = null;
        // All whitespace is removed first, so "15 000" parses as 15000. An empty result returns
        // true with a null value.
        var чистый = new string(текст!.Where(з => !char.IsWhiteSpace(з)).ToArray());
        if (чистый.Length == 0)
            return true;
        if (!int.TryParse(чистый, out var значение))
            return false;
        число = значение;
        return true;
    }

    /// <summary>Разбирает длинное целое без пробелов; пусто — верно и без значения.</summary>
    private static bool ДлинноеЧисло(string? текст, out long? число)
    {
        число = null;
        // Same rules as Число, but with a long result, so large mileage readings beyond the int
        // range still parse.
        var чистый = new string(текст!.Where(з => !char.IsWhiteSpace(з)).ToArray());
        if (чистый.Length == 0)
            return true;
        if (!long.TryParse(чистый, out var значение))
            return false;
        число = значение;
        return true;
    }
}
