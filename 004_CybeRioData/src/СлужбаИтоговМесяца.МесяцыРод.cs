using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;
namespace CybeRio.Data;
public sealed partial class СлужбаИтоговМесяца
{
#if ПОВТОР // built copy: Ру, Месяцы in ItogiMesyaca.cs
    private static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");
    public static readonly string[] Месяцы = ["январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"];
#endif
    public static readonly string[] МесяцыРод = ["января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря"];
    public static readonly string[] МесяцыПредл = ["январе", "феврале", "марте", "апреле", "мае", "июне", "июле", "августе", "сентябре", "октябре", "ноябре", "декабре"];
#if ПОВТОР // built copy: Правдоподобно in ItogiMesyaca.cs
    private static readonly DateOnly Правдоподобно = new(1900, 1, 1);
#endif
    private static string ПерваяСтрока(string? текст)
    {
        if (string.IsNullOrWhiteSpace(текст))
            return string.Empty;
        // Splitting on '\n' alone still works for CRLF text, since Trim drops the trailing '\r'.
        var первая = текст.Split('\n')[0].Trim();
        первая = Regex.Replace(первая, @"\s*#\S+", string.Empty).Trim();
        // Notes over 60 characters are cut to 57 plus an ellipsis, so a 75-character line becomes
        // at most 58 characters; TrimEnd keeps a space from landing before the ellipsis.
        return первая.Length > 60 ? первая[..57].TrimEnd() + "…" : первая;
    }

    public static string Склонить(int н, string один, string два, string пять)
    {
        var м = н % 100;
        // 11–14 always take the "пять" form, even though they end in 1–4; for example, 112 gives
        // "пять".
        if (м is >= 11 and <= 14) return пять;
        м = н % ПлиткаДоЧисла;
        return м == 1 ? один : м is 2 or 3 or 4 ? два : пять;
    }

    internal static void AddAmountTo(Dictionary<Guid, decimal> куда, Guid счёт, decimal сумма)
        => куда[счёт] = куда.GetValueOrDefault(счёт) + сумма;

    /// <summary>
    /// The lookbehind skips "безналич", so non-cash wording is not read as cash.
    /// </summary>
    [GeneratedRegex(@"(?<!без)налич|кошел|кошёл", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex Наличные();
}
