/*
 * Reads and writes one per-database on/off flag as a settings row under база.питомцы, stored as
 * "1" when on and "0" when off; a missing row or any other value reads as off.
 */
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Включена ли в базе вкладка питомцев.
/// </summary>
public static class Питомцы
{
    public const string Ключ = "база.питомцы";

    public static bool Включено(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == Да;

    public static void Записать(КонтекстБазы база, bool включено)
    {
        Настройка? строка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        string значение = включено ? Да : Нет;
        if (строка == null) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else строка.Значение = значение;
        // Saves at once, so each call commits on its own.
        база.SaveChanges();
    }

    private const string Да = "1";
    private const string Нет = "0";
}
