/*
 * Derives a plan name from the result of ПерваяСтрока on a note, falling back to запасное, or an
 * empty string, when that line is empty.
 */
using System;

namespace CybeRio.Data;

public sealed partial class СлужбаИтоговМесяца
{
    /// <summary>
    /// A line opening with «Кредит «» is cut after its first closing guillemet, so "Кредит «Дом»
    /// 5%" gives "Кредит «Дом»". Without a closing guillemet the whole line is kept.
    /// </summary>
    private static string ИмяПлана(string примечание, string запасное) =>
        ПерваяСтрока(примечание).StartsWith("Кредит «", StringComparison.Ordinal)
            ? ПерваяСтрока(примечание).IndexOf('»', "Кредит «".Length) is var i && i > 0
                ? ПерваяСтрока(примечание)[..(i + 1)]
                : ПерваяСтрока(примечание)
            : ПерваяСтрока(примечание) is { Length: > 0 } п ? п : запасное ?? string.Empty;
}
