using CybeRio.App.Views;

namespace CybeRio.App.ViewModels;

/// Готовая справка движения счёта: заголовок, сведения,
/// пояснение под сведениями, сравнение и рисунок остатка.
public sealed record СправкаДвижения(string Заголовок,
    string Подзаголовок, IReadOnlyList<СведениеДвижения> Сведения,
    string Пояснение, bool МожноПерейти)
{
    public bool ЕстьПояснение => Пояснение.Length > 0;

    public IReadOnlyList<СведениеДвижения> Сравнение { get; init; }
        = Array.Empty<СведениеДвижения>();

    public bool ЕстьСравнение => Сравнение.Count > 0;

    public string ПояснениеСравнения { get; init; } = string.Empty;

    /// Точки рисунка остатка; «ИтогОстатка» — подпись под ним.
    public IReadOnlyList<ТочкаЛинии> Остаток { get; init; }
        = Array.Empty<ТочкаЛинии>();

    /// <summary>
    /// A line needs two points, so a single point hides the chart too.
    /// </summary>
    public bool ЕстьОстаток => Остаток.Count > 1;

    /// <summary>
    /// Two rounding digits unless the builder sets another count.
    /// </summary>
    public int ЗнаковОстатка { get; init; } = 2;

    public string ИтогОстатка { get; init; } = string.Empty;

    /// Прогноз долга. Пусто, когда прогноза нет.
    public string ПрогнозДолга { get; init; } = string.Empty;

    /// <summary>
    /// An empty string means no forecast and hides the line.
    /// </summary>
    public bool ЕстьПрогнозДолга => ПрогнозДолга.Length > 0;
}
