/*
 * Stores whether time shows seconds, as "1" or "0" in one settings row. A missing row or any other
 * value reads as off. Записать updates the tracked row or adds one, then always saves. Формат
 * turns the flag into a pattern, for example true gives "HH:mm:ss".
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>Показывать ли секунды во времени.</summary>
public static class СекундыВремени
{
    /// <summary>Ключ в таблице настроек.</summary>
    public const string Ключ = "интерфейс.время.секунды";

    public static bool Включены(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool включены)
    {
        var найденная = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        var значение = включены ? "1" : "0";
        if (найденная is null) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else найденная.Значение = значение;
        база.SaveChanges();
    }

    /// <summary>Строка формата времени: с секундами или без.</summary>
    public static string Формат(bool секунды) => секунды ? "HH:mm:ss" : "HH:mm";
}
