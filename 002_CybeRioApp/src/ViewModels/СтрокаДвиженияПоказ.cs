using System;
using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>Строка журнала движения товара или отрезка: подписи готовы для показа в таблице.</summary>
public sealed record СтрокаДвиженияПоказ(
    string Дата, string Что, string Товар, string Количество, string Сумма, string Где, string Примечание,
    Guid? ОперацияИд, Guid? ДвижениеИд, bool План, bool Минус, bool Плюс,
    bool ШтукПлюс = false, bool ШтукМинус = false)
{
    /// <summary>Подпись суммы не пустая.</summary>
    public bool ЕстьСумма => Сумма.Length > 0;

    /// <summary>Примечание не пустое.</summary>
    public bool ЕстьПримечание => Примечание.Length > 0;

    /// <summary>
    /// Row background; it stays transparent unless an init sets another brush, because the
    /// positional parameters carry no brush.
    /// </summary>
    public IBrush ЗаливкаСтроки { get; init; } = Brushes.Transparent;
}
