using System.Linq;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Включён ли в базе раздел «Гараж». Признак базы, а не самой программы: в одной базе
/// включён, в другой нет.
/// </summary>
public static class Гараж
{
    public const string Ключ = "база.гараж";

    public static bool Включено(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool включено)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // Off is written as "0", so once created the row stays. Only "1" reads as on; a missing
        // row and "0" both mean off.
        var значение = включено ? "1" : "0";
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
