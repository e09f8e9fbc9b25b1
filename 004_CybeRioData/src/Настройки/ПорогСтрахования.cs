using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Порог страхования вкладов — в копейках.
/// </summary>
public static class ПорогСтрахования
{
    /// <summary>
    /// The value is stored as a plain decimal number of kopecks.
    /// </summary>
    public const string Ключ = "вклады.порог";

    /// <summary>1,4 млн ₽.</summary>
    public const long ПоУмолчанию = 140_000_000L;

    public static long Прочитать(КонтекстБазы база)
    {
        // Reads only saved data; a value written but not yet saved in this context is not seen.
        string? значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        return Разобрать(значение);
    }

    /// <summary>Всё, что не режется на положительное число копеек, считается отсутствующим.</summary>
    public static long Разобрать(string? значение) =>
        long.TryParse(значение, out long порог) && порог > 0 ? порог : ПоУмолчанию;

    public static void Записать(КонтекстБазы база, long порог)
    {
        Настройка? н = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // Неположительный порог заменяется порогом по умолчанию.
        string значение = (порог > 0 ? порог : ПоУмолчанию).ToString();
        if (н is null)
        {
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        }
        else
        {
            н.Значение = значение;
        }
        // This saves immediately, together with any other pending changes in the context.
        база.SaveChanges();
    }
}
