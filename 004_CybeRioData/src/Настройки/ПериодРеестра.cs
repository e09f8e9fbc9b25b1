using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Период реестра, который выбрал человек, и память о нём между запусками
/// (<c>интерфейс.реестр.период.помнить</c>, <c>интерфейс.реестр.период</c>).
/// </summary>
public static class ПериодРеестра
{
    public const string КлючПомнить = "интерфейс.реестр.период.помнить";
    public const string КлючВыбор = "интерфейс.реестр.период";

    /// <summary>Помнить ли выбранный период между запусками?</summary>
    public static bool Помнить(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючПомнить)?.Значение == "да";

    /// <summary>Прошлый выбор периода или <c>null</c>, если его нет.</summary>
    public static string? Выбор(КонтекстБазы база)
    {
        string? выбор = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючВыбор)?.Значение;
        // An empty stored value means that no choice was made and is returned as null.
        return выбор is { Length: > 0 } ? выбор : null;
    }

    /// <summary>
    /// "Don't remember" is stored as empty text, so it reads back the same as a missing row.
    /// </summary>
    public static void ЗаписатьПомнить(КонтекстБазы база, bool помнить) => Записать(база, КлючПомнить, помнить ? "да" : string.Empty);
    public static void ЗаписатьВыбор(КонтекстБазы база, string? выбор) => Записать(база, КлючВыбор, выбор ?? string.Empty);

    private static void Записать(КонтекстБазы база, string ключ, string значение)
    {
        Настройка? настройка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (настройка == null)
        {
            if (значение.Length == 0) return; // записывать пустоту в ещё не существующее незачем
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        }
        else
        {
            // If nothing changed, the method returns without saving.
            if (настройка.Значение == значение) return;
            настройка.Значение = значение;
        }
        база.SaveChanges();
    }
}
