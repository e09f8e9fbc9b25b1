using System.Globalization;
using System.Linq;

namespace CybeRio.Core;

/// <summary>Отклик замера у ввода показания: всё считается по уже введённым данным, никаких вычислений в форме.
/// Прошлое — строка о последнем отсчёте счётчика, Расход — отклик по вводимому числу.</summary>
public static class ПодсказкаПоказания
{
    /// <summary>
    /// Dates and numbers are shown in Russian format, so the decimal separator is a comma.
    /// </summary>
    static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Разбор ввода, тот же приём, что у подсказки сумм: точка и запятая, разделители внутри.</summary>
    public static bool Разобрать(string текст, out decimal значение)
    {
        // Removes every whitespace character and turns commas into dots, so "1 234,5" parses as
        // 1234.5. Input that has both a comma and a dot gets two dots and fails to parse.
        var голое = new string((текст ?? string.Empty).Where(з => !char.IsWhiteSpace(з)).ToArray()).Replace(',', '.');
        return decimal.TryParse(голое, NumberStyles.Number, CultureInfo.InvariantCulture, out значение);
    }

    /// <summary>Число без хвостовых нулей: десятичная запятая русская, разряды — пробелом.</summary>
    public static string Число(decimal значение, int знаков) =>
        значение.ToString("#,0." + new string('0', Math.Max(0, знаков)), Ру).TrimEnd('.', ',');

    static string СМерой(decimal значение, int знаков, string мера) =>
        Число(значение, знаков) + (мера.Length > 0 ? " " + мера : string.Empty);

    /// <summary>Строка о прошлом отсчёте: значение с мерой и дата (с годом или без). Отсчёта нет —
    /// «показаний ещё нет» (для пробега — «пробега ещё нет»).</summary>
    public static string Прошлое(Отсчёт? было, int знаков, string мера, bool пробег = false, bool сГодом = true) =>
        было is not { } б
            ? (пробег ? "пробега ещё нет" : "показаний ещё нет")
            : "прошлое: " + СМерой(б.Значение, знаков, мера) + " · " + б.Дата.ToString(сГодом ? "dd.MM.yyyy" : "dd.MM", Ру);

    /// <summary>Отклик по введённому значению: расход от прошлого отсчёта, проезд с прошлого
    /// одометра или предупреждение, что число выше следующего/ниже прошлого. Пустой ввод — отклика нет.
    /// Прошлого отсчёта нет — отклика тоже нет.</summary>
    public static Итог? Расход(string ввод, Отсчёт? было, Отсчёт? следующее, bool замена, int знаков, string мера,
        bool пробег = false)
    {
        if (string.IsNullOrWhiteSpace(ввод)) return null;
        // A negative reading is rejected as "not a number". It is flagged as an error and never
        // compared.
        if (!Разобрать(ввод, out var значение) || значение < 0) return new Итог("не число", true);
        // Rounds to the displayed precision before any comparison. Math.Round rounds half to even,
        // so with 2 digits 12.345 becomes 12.34.
        значение = Math.Round(значение, Math.Max(0, знаков));
        // страховка: кусок впереди (введут позже или уже ввели) — нагонять ему прошлое нельзя
        if (следующее is { } впереди && значение > впереди.Значение)
            return new Итог($"больше следующего ({СМерой(впереди.Значение, знаков, мера)} на {впереди.Дата.ToString("dd.MM.yyyy", Ру)}) — проверьте число или дату", true);
        // The check against the next reading runs before this line, so even a new meter cannot
        // exceed it. For an odometer the replacement flag is ignored.
        if (замена && !пробег) return new Итог("новый счётчик: табло с начала, расход с прошлого не считается", false);
        if (было is { } прошло && значение < прошло.Значение)
            return new Итог(пробег
                ? $"меньше прошлого ({СМерой(прошло.Значение, знаков, мера)}) — одометр назад не крутится"
                : $"меньше прошлого ({СМерой(прошло.Значение, знаков, мера)}) — проверьте число; счётчик заменили — отметьте «новый»", true);
        // A valid number with no previous reading gives no feedback at all.
        if (было is not { } от) return null;
        // For example, a previous reading of 120.5 and an input of 130 give "расход +9,5" followed
        // by the previous date as dd.MM.
        return new Итог((пробег ? "проехали" : "расход") + " +" + СМерой(значение - от.Значение, знаков, мера) + " с " + от.Дата.ToString("dd.MM", Ру), false);
    }

    /// <summary>Показание счётчика с его датой.</summary>
    public readonly record struct Отсчёт(decimal Значение, DateOnly Дата);

    /// <summary>Текст отклика и беда ли (краснит строку).</summary>
    public readonly record struct Итог(string Текст, bool Беда);
}
