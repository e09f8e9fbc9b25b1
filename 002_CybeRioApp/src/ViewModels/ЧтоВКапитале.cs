using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Часть капитала на Главной, по порядку строк на панели.</summary>
public enum ЧтоВКапитале { Деньги, Вложения, Имущество, Товар, Долги }

/// <summary>Часть капитала на Главной: строка с суммой и переключателем, входит ли она в капитал.</summary>
public sealed class ЧастьКапитала(ГлавнаяМодель модель, ЧтоВКапитале что,
    Значок значок, string название) : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    /// <summary>
    /// New rows start switched on and visible.
    /// </summary>
    private bool _включён = true, _видна = true;
    private string? _сумма = string.Empty;
    private readonly ГлавнаяМодель _модель = модель;

    public ЧтоВКапитале Что { get; } = что;

    /// <summary>Значок строки.</summary>
    public Значок Значок { get; } = значок;

    public string Название { get; } = название;

    /// <summary>Входит ли часть в капитал. Щелчок переключателя сообщается модели Главной.</summary>
    public bool Включён
    {
        get => _включён;
        set
        {
            // SetProperty returns false when the value is unchanged, so a repeated value never
            // reaches the home model.
            if (!SetProperty(ref _включён, value))
            {
                return;
            }
            // Выключен is derived from the same field, so it needs its own change notification.
            OnPropertyChanged(nameof(Выключен));
            // The home model is told only after both properties have announced the new state.
            _модель.ПереключитьЧастьКапитала(this);
        }
    }

    /// <summary>Обратное к <see cref="Включён"/> — для разметки.</summary>
    public bool Выключен => !_включён;

    /// <summary>Сумма части для показа.</summary>
    public string? Сумма
    {
        get => _сумма;
        set => SetProperty(ref _сумма, value);
    }

    /// <summary>Показывается ли строка на экране.</summary>
    public bool Видна
    {
        get => _видна;
        set => SetProperty(ref _видна, value);
    }

    /// <summary>Поставить переключатель, не сообщая модели Главной.</summary>
    public void ПоставитьМолча(bool включён)
    {
        // Lets the home model sync a row's switch without calling back into
        // ПереключитьЧастьКапитала. A repeated value raises nothing.
        if (_включён == включён)
        {
            return;
        }
        _включён = включён;
        OnPropertyChanged(nameof(Включён));
        OnPropertyChanged(nameof(Выключен));
    }
}

/// <summary>Что форма состава помнит о последней строке.</summary>
/// <param name="ЕдиницаИд">Единица последней строки.</param>
/// <param name="Цена">Последняя цена за единицу.</param>
/// <param name="СтатьяИд">Последняя статья.</param>
public sealed record ПамятьСтроки(Guid? ЕдиницаИд, decimal Цена, Guid? СтатьяИд = null);

/// <summary>Справочники формы состава, прочитанные из базы одним разом: статьи по виду и их
/// свёртка, проекты и их свёртка, товары и меры.</summary>
public sealed class СправочникиСостава(КонтекстБазы база, ТипСтатьи тип)
{
    internal ТипСтатьи Тип { get; } = тип;
    /// <summary>
    /// All lists are read once, at construction, in declaration order, and are not refreshed
    /// afterwards.
    /// </summary>
    internal List<Статья> Статьи { get; } = ВыборСтатьи.Прочитать(база, тип);
    internal HashSet<Guid> СвёрткаСтатей { get; } = ВыборСтатьи.ПрочитатьСвёртку(база);
    internal List<Проект> Проекты { get; } = ВыборПроекта.Прочитать(база);
    internal HashSet<Guid> СвёрткаПроектов { get; } = ВыборПроекта.ПрочитатьСвёртку(база);
    internal List<ВыборТовара.ТоварДляВыбора> Товары { get; } = ВыборТовара.Прочитать(база);
    internal List<ПунктМеры> Меры { get; } = ЧастьЧека.ПрочитатьМеры(база);
}
