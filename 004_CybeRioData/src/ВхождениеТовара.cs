using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Одно вхождение товара в список покупок: где, когда и за сколько.</summary>
public sealed record ВхождениеТовара(
    Guid ОперацияИд,
    Guid СчётИд,
    DateOnly Дата,
    string Где,
    Копейки Сумма,
    decimal? Количество,
    string? Мера,
    Копейки? ЦенаЗаЕдиницу);
