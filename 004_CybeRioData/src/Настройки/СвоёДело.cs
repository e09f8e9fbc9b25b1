/*
 * Stores an on/off flag in one settings row as "1" or "0". Включено reads the row without tracking
 * and treats a missing row or any other value as off. Записать updates the tracked row or adds
 * one, then always saves.
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>Настройка «своё дело»: включена или нет.</summary>
public static class СвоёДело
{
    /// <summary>Ключ в таблице настроек.</summary>
    public const string Ключ = "база.своё-дело";

    public static bool Включено(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool включено)
    {
        var найденная = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        var значение = включено ? "1" : "0";
        if (найденная is null) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else найденная.Значение = значение;
        база.SaveChanges();
    }
}
