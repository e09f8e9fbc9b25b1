using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка закупки или продажи: товар, сколько (до тысячных) и цена за единицу либо сумма строки.
/// Набранная сумма главнее цены; любая правка сообщает карточке — та пересчитывает итог.
/// </summary>
public sealed class СтрокаСделки : ObservableObject
{
    private readonly Func<int> _знаков;
    private readonly Func<Guid, (Guid Ид, string Имя, int Знаков)?> _единицаТовара;
    private string _штуки = "1";
    private string _цена = string.Empty;
    private string _сумма = string.Empty;

    public СтрокаСделки(КонтекстБазы база, Func<int> знаков, Func<Guid, (Guid Ид, string Имя, int Знаков)?> единицаТовара)
    {
        _знаков = знаков;
        _единицаТовара = единицаТовара;
        Товар = new ВыборТовара(база);
        Товар.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName != nameof(ВыборВДереве.Выбранная)) return;
            OnPropertyChanged(nameof(Единица));
            Изменилась?.Invoke();
        };
    }

    /// <summary>Правка строки — карточке пересчитать итог.</summary>
    public event Action? Изменилась;

    public ВыборТовара Товар { get; }

    /// <summary>Обозначение единицы выбранного товара («шт», если своей нет).</summary>
    public string Единица => Товар.Товар is { } т ? _единицаТовара(т.Ид)?.Имя ?? string.Empty : string.Empty;

    public string Штуки { get => _штуки; set => Задать(ref _штуки, value); }
    public string Цена { get => _цена; set => Задать(ref _цена, value); }
    public string Сумма { get => _сумма; set => Задать(ref _сумма, value); }

    /// <summary>Ничего не набрано: ни товара, ни цены, ни суммы.</summary>
    public bool Пустая => Товар.Товар is null && Цена.Trim().Length == 0 && Сумма.Trim().Length == 0;

    /// <summary>Сколько — в тысячных долях единицы: «2,5» — 2500.</summary>
    public bool РазобратьШтуки(out long штуки) => Деньги.Разобрать(Штуки.Trim(), 3, out штуки);

    /// <summary>Сумма строки: набранная, иначе цена × сколько (округление до копейки).</summary>
    public bool РазобратьСумму(out long сумма)
    {
        if (Сумма.Trim().Length > 0) return Деньги.Разобрать(Сумма.Trim(), _знаков(), out сумма);
        сумма = 0;
        if (!Деньги.Разобрать(Цена.Trim(), _знаков(), out var цена) || !РазобратьШтуки(out var штуки)) return false;
        сумма = (long)Math.Round(цена * (decimal)штуки / 1000m, MidpointRounding.AwayFromZero);
        return true;
    }

    private void Задать(ref string поле, string? значение)
    {
        if (SetProperty(ref поле, значение ?? string.Empty)) Изменилась?.Invoke();
    }
}

/// <summary>Удержание с продажи: своя статья расхода (комиссия площадки, доставка) и сумма.</summary>
public sealed class СтрокаУдержания : ObservableObject
{
    private string _сумма = string.Empty;

    public СтрокаУдержания(КонтекстБазы база, Guid? статья)
    {
        Статья = new ВыборСтатьи(база, ТипСтатьи.Расход);
        if (статья is { } с) Статья.ВстатьНа(с);
        Статья.PropertyChanged += (_, е) => { if (е.PropertyName == nameof(ВыборВДереве.Выбранная)) Изменилась?.Invoke(); };
    }

    /// <summary>Правка удержания — карточке пересчитать итог.</summary>
    public event Action? Изменилась;

    public ВыборСтатьи Статья { get; }

    public string Сумма
    {
        get => _сумма;
        set { if (SetProperty(ref _сумма, value ?? string.Empty)) Изменилась?.Invoke(); }
    }
}
