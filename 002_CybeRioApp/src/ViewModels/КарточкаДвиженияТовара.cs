/*
 * This view model backs a form that records or edits one stock movement of a goods item: a move
 * between places, a write-off or an arrival. A private constructor, reached through Новое or
 * Правка, loads places, goods and unit symbols once. It builds hierarchical names and sets the
 * bound fields, either to defaults or to the edited movement's values. The UI then changes the
 * observable properties. Сохранить checks the item and quantity, converts the quantity to a
 * decimal and passes it to СлужбаТоваров to create or update the record, reporting failure in Беда
 * or the saved id in Записано.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Карточка передвижения / списания / прихода товара поверх Товар + ДвижениеТовара.</summary>
public sealed class КарточкаДвиженияТовара : ObservableObject
{
    private readonly КонтекстБазы _база;
    private readonly ВидДвиженияТовара _вид;
    /// <summary>
    /// Holds the edited movement's id; null means Сохранить creates a new movement instead of
    /// updating one.
    /// </summary>
    private readonly Guid? _правим;
    private DateTimeOffset _когда = DateTimeOffset.Now;
    private ПунктСправочника _товар;
    private string _количество = string.Empty;
    private ПунктМеста _откуда;
    private ПунктМеста _куда;
    private string _причина = string.Empty;
    private string? _беда;
    private readonly Dictionary<Guid, string> _единицы;  // обозначение ед. измерения товара — подпись количества

    private КарточкаДвиженияТовара(КонтекстБазы база, ВидДвиженияТовара вид, Guid? товарИд, ДвижениеТовара? правим)
    {
        _база = база;
        _вид = вид;
        _правим = правим?.Ид;

        var службаТоваров = new СлужбаТоваров(база);
        var места = службаТоваров.Места(сАрхивными: false).ToList();
        // Движение могло ссылаться на архивное место: показать, чтобы сохранилось по-прежнему.
        if (правим is not null)
            места.AddRange(службаТоваров.Места(сАрхивными: true).Where(м =>
                м.Архивное && (м.Ид == правим.МестоИзИд || м.Ид == правим.МестоВИд)));
        Места = места;

        var товарПравки = правим?.ТоварИд;
        // Archived goods are skipped, except the item used by the edited movement, so that
        // selection can still be shown; for a new movement товарПравки is null and only active
        // goods load.
        var товары = база.Товары.AsNoTracking().Where(т => !т.Архивный || т.Ид == товарПравки).ToList();
        var поИд = товары.ToDictionary(т => т.Ид);
        // Обозначения всех ед. измерений (не только указанных у товаров).
        var обозначения = база.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
        // Every loaded item gets a symbol, falling back to "шт" when it has no unit or its unit id
        // is not in the loaded table.
        _единицы = товары.ToDictionary(т => т.Ид, т => т.ЕдиницаИзмеренияИд is { } e && обозначения.TryGetValue(e, out var обозначение) ? обозначение : "шт");
        // Sorting by full name keeps children right after their parent, since a parent's name is a
        // prefix of theirs.
        foreach (var товар in товары.OrderBy(т => ПолноеИмя(т, поИд), StringComparer.CurrentCulture))
            Товары.Add(new ПунктСправочника(товар.Ид, ПолноеИмя(товар, поИд)));
        // The edited movement's item takes precedence over товарИд; if neither is among the listed
        // goods, no item is preselected.
        _товар = Товары.FirstOrDefault(т => т.Ид == (правим?.ТоварИд ?? товарИд));
        // Assumes at least one place exists, since Места[0] is read directly.
        _откуда = Места[0];
        // For a move with two or more places, source and destination start on different places,
        // the first and second.
        _куда = вид == ВидДвиженияТовара.Перемещение && Места.Count > 1 ? Места[1] : Места[0];

        if (правим is not null)
        {
            // The stored DateOnly becomes local midnight, because a DateTime of unspecified kind
            // takes the local offset.
            _когда = new DateTimeOffset(правим.Дата.ToDateTime(TimeOnly.MinValue));
            // Formats with a comma separator and up to three decimals, so 2.5 shows as "2,5" and 3
            // as "3".
            _количество = правим.Количество.ToString("0.###", CultureInfo.GetCultureInfo("ru-RU"));
            // A missing or unlisted place id, such as the empty source of an arrival, falls back
            // to the first place.
            _откуда = Места.FirstOrDefault(м => м.Ид == правим.МестоИзИд) ?? Места[0];
            _куда = Места.FirstOrDefault(м => м.Ид == правим.МестоВИд) ?? Места[0];
            _причина = правим.Причина ?? string.Empty;
        }

        // Any kind other than the two named ones gets the arrival title.
        Заголовок = вид switch
        {
            ВидДвиженияТовара.Перемещение => "Перемещение",
            ВидДвиженияТовара.Списание => "Списание",
            _ => "Приход",
        };
    }

    /// <summary>Новое движение. <paramref name="товарИд"/> — заранее выбранный товар.</summary>
    public static КарточкаДвиженияТовара Новое(КонтекстБазы база, ВидДвиженияТовара вид, Guid? товарИд) => new(база, вид, товарИд, null);

    /// <summary>Правка движения.</summary>
    public static КарточкаДвиженияТовара Правка(КонтекстБазы база, Guid ид)
    {
        var движение = база.ДвиженияТовара.AsNoTracking().FirstOrDefault(д => д.Ид == ид) ?? throw new InvalidOperationException("Движение не найдено.");
        // The stored kind is reused, so editing cannot change a movement's kind.
        return new КарточкаДвиженияТовара(база, движение.Вид, null, движение);
    }

    public string Заголовок { get; }

    public bool ЭтоПеремещение => _вид == ВидДвиженияТовара.Перемещение;
    public bool ЭтоСписание => _вид == ВидДвиженияТовара.Списание;
    public bool ЭтоПриход => _вид == ВидДвиженияТовара.Приход;
    /// <summary>
    /// An arrival has no source and a write-off has no destination, while a move shows both fields.
    /// </summary>
    public bool ЕстьОткуда => _вид != ВидДвиженияТовара.Приход;
    public bool ЕстьКуда => _вид != ВидДвиженияТовара.Списание;

    /// <summary>Товары — с полными именами.</summary>
    public ObservableCollection<ПунктСправочника> Товары { get; } = [];

    /// <summary>Места для полей откуда/куда.</summary>
    public IReadOnlyList<ПунктМеста> Места { get; }

    /// <summary>Причины списания.</summary>
    public IReadOnlyList<string> Причины { get; } = new[] { "Подарок", "Брак", "Потеря", "Себе" };

    /// <summary>Причины прихода.</summary>
    public IReadOnlyList<string> ПричиныПрихода { get; } = new[] { "Вырастил", "Сделал сам", "Подарили", "Остаток на начало" };

    /// <summary>Подпись поля «Сколько»: в единицах товара (шт / кг / г / л…).</summary>
    public string ПодписьКоличества => Товар?.Ид is { } ид && _единицы.TryGetValue(ид, out var обозначение) ? $"Сколько ({обозначение})" : "Сколько";

    /// <summary>Когда.</summary>
    public DateTimeOffset Когда { get => _когда; set => SetProperty(ref _когда, value); }

    /// <summary>Товар; смена меняет подпись единиц.</summary>
    public ПунктСправочника? Товар
    {
        get => _товар;
        // The unit label depends on the chosen item, so its change is raised too.
        set { if (SetProperty(ref _товар, value!)) OnPropertyChanged(nameof(ПодписьКоличества)); }
    }

    /// <summary>Количество строкой.</summary>
    public string Количество { get => _количество; set => SetProperty(ref _количество, value ?? string.Empty); }

    /// <summary>Откуда.</summary>
    public ПунктМеста Откуда { get => _откуда; set => SetProperty(ref _откуда, value); }

    /// <summary>Куда.</summary>
    public ПунктМеста Куда { get => _куда; set => SetProperty(ref _куда, value); }

    /// <summary>Причина.</summary>
    public string Причина { get => _причина; set => SetProperty(ref _причина, value ?? string.Empty); }

    /// <summary>Беда.</summary>
    public string? Беда
    {
        get => _беда;
        // ЕстьБеда is derived from _беда, so it must be notified whenever the message changes.
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    /// <summary>Есть беда — для стилей.</summary>
    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    /// <summary>Id записанного (если сохранилось).</summary>
    public Guid? Записано { get; private set; }

    /// <summary>Сохранить: нужны товар и количество &gt; 0; при отказе заполняет Беда.</summary>
    public bool Сохранить()
    {
        // Clears the previous message so that a successful save leaves none.
        Беда = null;
        if (Товар?.Ид is not { } товарИд) { Беда = "Не выбран товар."; return false; }
        var количество = Количество.Trim();
        // The text is either evaluated by Калькулятор as an expression or parsed by Деньги, both
        // into thousandths; empty text, a failed parse, zero or a negative result are rejected.
        if (количество.Length == 0 || !(Калькулятор.ЭтоВыражение(количество) ? Калькулятор.Вычислить(количество, 3, out var милли) : Деньги.Разобрать(количество, 3, out милли)) || милли <= 0)
        { Беда = "Сколько — число больше нуля."; return false; }
        var количествоФакт = милли / 1000m;  // 2.5 кг = 2500 (точность 3 — тысячные)
        // Only the local calendar date is stored, and the time of day is dropped.
        var дата = DateOnly.FromDateTime(Когда.LocalDateTime);
        var служба = new СлужбаТоваров(_база);
        // Both paths receive source, destination and reason whatever the kind, and the edit path
        // also passes the item so it can change.
        var итог = _правим is { } ид
            ? служба.ИзменитьДвижение(ид, дата, количествоФакт, Откуда?.Ид, Куда?.Ид, Причина, товарИд)
            : служба.ЗаписатьДвижение(_вид, дата, товарИд, количествоФакт, Откуда?.Ид, Куда?.Ид, Причина);
        if (!итог.Удалось)
        {
            // All objection texts are joined with spaces into one message.
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }
        Записано = итог.Запись;
        return true;
    }

    /// <summary>Полное имя товара: «Огород · помидоры · яблоня 1».</summary>
    private static string ПолноеИмя(Товар товар, Dictionary<Guid, Товар> поИд)
    {
        var части = new List<string> { товар.Название };
        var т = товар;
        // Walks up the parent chain, prepending each name, and stops at a parent missing from
        // поИд; for "B" whose parent "A" has an unloaded parent, the result is "A · B".
        while (т.РодительИд is { } родительИд && поИд.TryGetValue(родительИд, out var родитель))
        {
            части.Insert(0, родитель.Название);
            т = родитель;
        }
        return string.Join(" · ", части);
    }
}

/// <summary>Пункт списка: Ид и название.</summary>
public sealed record ПунктСвязи(Guid? Ид, string Название);
