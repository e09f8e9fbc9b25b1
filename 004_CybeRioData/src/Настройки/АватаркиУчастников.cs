using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Показывать ли кружки с аватарками участников и людей. Пустое значение —
/// включено (как и по умолчанию), «0» — выключено.
/// </summary>
public static class АватаркиУчастников
{
    public const string Ключ = "интерфейс.аватарки";

    public static bool Включены(КонтекстБазы база)
    {
        var s = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ);
        // A missing row, or any value other than "0", reads as enabled.
        return s is null || s.Значение != "0";
    }

    public static void Записать(КонтекстБазы база, bool включены)
    {
        var значение = включены ? string.Empty : "0";
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись is null)
        {
            // Enabling when no row exists writes nothing, because absence already means enabled.
            // An existing row gets an empty string instead of being deleted.
            if (значение.Length > 0) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        }
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
