using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка выбора прошлой записи для закрытия единицы учёта количеством: сумма записи, количество и цена
/// для показа, причина, если строку взять нельзя, и отметка «взять».
/// </summary>
public sealed class СтрокаКоличества : ObservableObject
{
    public СтрокаКоличества(Guid операцияИд, string дата, string примечание, long сумма, int знаковДенег, string символ)
    {
        ОперацияИд = операцияИд;
        Дата = дата;
        Примечание = примечание;
        Сумма = сумма;
        _знаковДенег = знаковДенег;
        _символ = символ;
    }

    public Guid ОперацияИд { get; }
    public string Дата { get; }
    public string Примечание { get; }
    public long Сумма { get; }
    private readonly int _знаковДенег;
    private readonly string _символ;
    public long? Количество { get; init; }
    /// <summary>Почему строку нельзя взять в закрытие.</summary>
    public string Помеха { get; init; } = string.Empty;
    /// <summary>
    /// Needs a positive quantity and no obstacle; a missing or zero quantity makes the row unusable
    /// even without a reason text.
    /// </summary>
    public bool Можно => Количество is > 0 && Помеха.Length == 0;

    private bool _взять;
    /// <summary>Запись отмечена для закрытия.</summary>
    public bool Взять { get => _взять; set => SetProperty(ref _взять, value); }

    /// <summary>
    /// The currency symbol is added with a space only when there is one; an empty symbol shows just
    /// the number.
    /// </summary>
    public string СуммаПоказом => Деньги.Показать(Сумма, _знаковДенег, false) + (_символ.Length > 0 ? " " + _символ : string.Empty);
    /// <summary>Замечание к строке, показываемое, когда помехи нет.</summary>
    public string Замечание { get; init; } = string.Empty;
    /// <summary>
    /// The obstacle takes priority; the note is shown only for rows that can be taken.
    /// </summary>
    public string Пояснение => Помеха.Length > 0 ? Помеха : Замечание;
    public bool ЕстьПояснение => Пояснение.Length > 0;

    public string КоличествоПоказом { get; init; } = string.Empty;
    public string ЦенаПоказом { get; init; } = string.Empty;
    public bool ЕстьПомеха => Помеха.Length > 0;
    /// <summary>Знаков после запятой в деньгах этой базы.</summary>
    public int ЗнаковДенег => _знаковДенег;
}
