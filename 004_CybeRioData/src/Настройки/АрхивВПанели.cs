/*
 * Stores one on/off flag, showing archived items on the panel, as a settings row. Only the value
 * "1" reads as on, so a missing row means off. Writing always leaves a row holding "1" or "0".
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Показывать ли архивные на панели: «1» — показывать, иначе нет.
/// </summary>
public static class АрхивВПанели
{
    public const string Ключ = "интерфейс.панель.архивные";

    public static bool Включено(КонтекстБазы база)
    {
        var s = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ);
        return s?.Значение == "1";
    }

    public static void Записать(КонтекстБазы база, bool показывать)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        var значение = показывать ? "1" : "0";
        // Unlike the other view settings, "off" is stored as "0" rather than the row being
        // removed.
        if (запись is null) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else запись.Значение = значение;
        база.SaveChanges();
    }
}
