/*
 * Stores one on/off flag as a settings row whose value "да" means on. Any other value, or no row
 * at all, reads as off. Записать adds or updates the row to turn the flag on and deletes it to
 * turn it off.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Запись со знаком, но без выбранного счёта, красится в ленте серым.
/// Настройка общая с настольным приложением.
public static class ЗнакЗаписиСерым
{
    public const string Ключ = "интерфейс.лента.знакСерым";

    public static bool Включён(КонтекстБазы база) =>
        база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "да";

    public static void Записать(КонтекстБазы база, bool серым)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (серым)
        {
            if (запись == null)
                база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = "да" });
            else
                запись.Значение = "да";
        }
        else if (запись != null)
            база.Настройки.Remove(запись);
        // This runs even when nothing changed, for example when turning off with no row present.
        база.SaveChanges();
    }
}
