using System.Collections.Generic;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>Один столбец диаграммы: подпись, год, полная подпись, признак текущего периода и вид периода.</summary>
public sealed record ПериодСтатей(string Подпись, string Год, string Полностью, bool Идёт, string Период = "месяц", bool НачалоГода = false)
{
    /// <summary>
    /// Declared by hand, so the compiler uses this property instead of generating one. It takes the
    /// value "месяц" when the argument is omitted.
    /// </summary>
    public string Период { get; init; } = Период;
    /// <summary>
    /// Defaults to false when omitted, and still takes part in record equality and deconstruction.
    /// </summary>
    public bool НачалоГода { get; init; } = НачалоГода;
}

/// <summary>Один ряд диаграммы: статья, кисть и сумма за каждый период.</summary>
public sealed record РядСтатьи(string Название, IBrush Кисть, IReadOnlyList<long> Суммы);
