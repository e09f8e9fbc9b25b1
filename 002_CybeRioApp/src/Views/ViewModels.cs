/*
 * Holds one chart period's labels, income, expense and flags, deriving the remainder.
 */
using System.Runtime.CompilerServices;
using Avalonia.Media;

namespace CybeRio.App.Views;

public sealed record МесяцГрафика(string Подпись, string Год, string Полностью, long Доход, long Расход, bool Идёт, string Период = "месяц", bool НачалоГода = false)
{
    /// <summary>
    /// Recomputed on each read and may go negative: 500 minus 700 gives -200.
    /// </summary>
    public long Осталось => Доход - Расход;
}
