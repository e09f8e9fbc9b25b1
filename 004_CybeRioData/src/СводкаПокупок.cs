using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Товары покупок: суммы, позиции, средний чек и товары по их числу.</summary>
public sealed record СводкаПокупок(
    int Чеков,
    int Позиций,
    Копейки СреднийЧек,
    Копейки Всего,
    IReadOnlyList<ТоварПокупок> Товары,
    int Знаков = 2,
    string Базовая = "₽");
