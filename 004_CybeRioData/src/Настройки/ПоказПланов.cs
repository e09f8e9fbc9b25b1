using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// На сколько дней вперёд показываются плановые записи (<c>планы.вперёд</c>):
/// только наступившие или ещё и несколько дней вперёд.
/// </summary>
public static class ПоказПланов
{
    public const string Ключ = "планы.вперёд";

    /// <summary>Значение по умолчанию.</summary>
    public const int ПоУмолчанию = 1;

    /// <summary>Записанное в базе число дней вперёд.</summary>
    public static int Прочитать(КонтекстБазы база) =>
        Разобрать(база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение);

    /// <summary>Пусто, чужой текст или число вне допустимого => <see cref="ПоУмолчанию"/>.</summary>
    public static int Разобрать(string? значение) =>
        int.TryParse(значение, out int дней) && дней is >= 0 and <= Максимум ? дней : ПоУмолчанию;

    /// <summary>Подпись варианта.</summary>
    public static string Название(int дней) => дней switch
    {
        0 => "только наступившие («пора провести»)",
        1 => "наступившие и завтрашние",
        7 => "наступившие и неделю вперёд",
        _ => $"наступившие и {дней} дня вперёд",
    };

    /// <summary>
    /// The value is stored without a range check. Anything out of range is corrected only when it
    /// is read through Разобрать.
    /// </summary>
    public static void Записать(КонтекстБазы база, int дней)
    {
        Настройка? строка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // The number is formatted with the current culture; for these plain non-negative integers
        // that gives digits that int.TryParse reads back.
        string значение = дней.ToString();
        if (строка == null)
        {
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        }
        else
        {
            строка.Значение = значение;
        }
        база.SaveChanges();
    }

    /// <summary>Наибольшее допустимое число дней вперёд.</summary>
    private const int Максимум = 366;

    /// <summary>
    /// These are the options offered to the user; Разобрать also accepts other values up to
    /// Максимум.
    /// </summary>
    public static IReadOnlyList<int> Варианты { get; } = [0, 1, 3, 7];
}
