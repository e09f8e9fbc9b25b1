using CybeRio.Core;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Итог объединения нескольких единиц измерения в одну.</summary>
public sealed record ИтогОбъединенияЕдиниц(
    ИтогЗаписи Итог,
    int Счетов,
    int Движений,
    IReadOnlyList<string> Замечания)
{
    /// <summary>
    /// Success comes only from the write result, so zero moved accounts or any remarks never make
    /// it false.
    /// </summary>
    public bool Удалось => Итог.Удалось;

    /// <summary>Сколько счетов перешло и сколько записей на них перенеслось.</summary>
    public string Рассказ =>
        $"Счетов перешло: {Счетов}, записей: {Движений}."
        + (Замечания.Count == 0 ? "" : " Обратите внимание: " + string.Join("; ", Замечания) + ".");
}
