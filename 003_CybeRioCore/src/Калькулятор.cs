/*
 * Evaluates arithmetic from an amount field by recursive descent. Сумма handles + and −,
 * Произведение handles * and /, and Множитель handles signs, brackets and numbers, so * and / bind
 * tighter. They share one position passed by ref and return null on a parse error, which spreads
 * upward.
 */
using System.Globalization;

namespace CybeRio.Core;

/// <summary>
/// Калькулятор поля суммы: «340+128*2», «(1234,5)-3», «10/100». Числа с запятой или точкой,
/// пробелы не важны, скобки, знаки + - − * /. Итог — минорные единицы с округлением до знаков.
/// </summary>
public static class Калькулятор
{
    private const string Знаки = "+-−*/";

    /// <summary>В тексте выражение, а не просто число: есть скобка или знак действия не в начале.</summary>
    public static bool ЭтоВыражение(string? текст)
    {
        var т = текст?.Trim() ?? string.Empty;
        // Example: "-5" is a plain number, because a sign is looked for only from index 1, while
        // "5-3" and "(5)" count as expressions.
        return т.IndexOfAny(['(', ')']) >= 0 || т.Length > 1 && т.IndexOfAny(Знаки.ToCharArray(), 1) >= 0;
    }

    /// <summary>Выражение — калькулятором, простое число — как деньги.</summary>
    public static bool РазобратьИлиПосчитать(string? текст, int знаков, out long сумма)
        => ЭтоВыражение(текст) ? Вычислить(текст, знаков, out сумма) : Деньги.Разобрать(текст, знаков, out сумма);

    /// <summary>Считает выражение; false — не разобрано, деление на ноль или переполнение.</summary>
    public static bool Вычислить(string? текст, int знаков, out long сумма)
    {
        сумма = 0;
        // Whitespace is stripped first, so "1 + 2" parses as "1+2".
        var т = new string((текст ?? string.Empty).Where(з => !char.IsWhiteSpace(з)).ToArray());
        var п = 0;
        try
        {
            var итог = Сумма(т, ref п);
            // A parse that stops early fails, for example "1+2)" stops at ")".
            if (итог is null || п != т.Length) return false;
            сумма = Деньги.Округлить(итог.Value, знаков);
            return true;
        }
        catch (Exception ошибка) when (ошибка is DivideByZeroException or OverflowException)
        {
            return false;
        }
    }

    private static decimal? Сумма(string т, ref int п)
    {
        var итог = Произведение(т, ref п);
        // Operators of equal rank fold left to right: "10-3-2" is 5.
        while (итог is not null && п < т.Length && т[п] is '+' or '-' or '−')
        {
            var знак = т[п++];
            var ещё = Произведение(т, ref п);
            итог = ещё is null ? null : знак == '+' ? итог + ещё : итог - ещё;
        }
        return итог;
    }

    private static decimal? Произведение(string т, ref int п)
    {
        var итог = Множитель(т, ref п);
        while (итог is not null && п < т.Length && т[п] is '*' or '/')
        {
            var знак = т[п++];
            var ещё = Множитель(т, ref п);
            итог = ещё is null ? null : знак == '*' ? итог * ещё : итог / ещё;
        }
        return итог;
    }

    private static decimal? Множитель(string т, ref int п)
    {
        if (п >= т.Length) return null;
        // Unary signs recurse, so "--3" gives 3 and "-(2+1)" gives -3.
        if (т[п] is '+' or '-' or '−')
        {
            var минус = т[п++] != '+';
            var значение = Множитель(т, ref п);
            return минус ? -значение : значение;
        }
        if (т[п] == '(')
        {
            п++;
            var внутри = Сумма(т, ref п);
            if (внутри is null || п >= т.Length || т[п] != ')') return null;
            п++;
            return внутри;
        }
        var начало = п;
        while (п < т.Length && (char.IsAsciiDigit(т[п]) || т[п] is ',' or '.')) п++;
        // Both separators become a point; a run like "1.2.3" fails TryParse, and so does an empty
        // run, as in "5+*2".
        var число = т[начало..п].Replace(',', '.');
        return decimal.TryParse(число, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var д) ? д : null;
    }
}
