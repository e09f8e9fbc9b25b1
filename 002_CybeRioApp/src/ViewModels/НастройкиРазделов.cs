/*
 * Stores the hide-totals flag as a settings row under a fixed key, with the value "1" or "0".
 * Reads are untracked. A write inserts the row on first use, otherwise updates it, and saves
 * immediately.
 */
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Глазок «скрыть итоги»: остатки и капитал показываются точками.</summary>
public static class СкрытиеИтогов
{
    public const string Ключ = "интерфейс.итогиСкрыты";

    /// <summary>Нет строки или не «1» — итоги видны.</summary>
    public static bool Включено(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool включено)
    {
        // This read is tracked, so changing Значение is persisted by SaveChanges.
        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (настройка == null) база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = включено ? "1" : "0" });
        else настройка.Значение = включено ? "1" : "0";
        база.SaveChanges();
    }
}
