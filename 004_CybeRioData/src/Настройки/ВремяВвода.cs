using System.Linq;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Подставлять ли в поле ввода текущее время. Хранится записью настройки со значением «да»;
/// отсутствие записи означает «нет».
/// </summary>
public static class ВремяВвода
{
    /// <summary>Ключ настройки: только признак «да»; без записи время не выводится.</summary>
    public const string Ключ = "интерфейс.время.сейчас";

    /// <summary>
    /// Only the exact value "да" counts as on.
    /// </summary>
    public static bool Включено(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "да";

    public static void Записать(КонтекстБазы база, bool включено)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // Switching off deletes the row, so a missing row is the only off state; nothing is saved
        // when there was no row.
        if (!включено)
        {
            if (запись is not null)
            {
                база.Настройки.Remove(запись);
                база.SaveChanges();
            }
            return;
        }
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = "да" });
        else
            запись.Значение = "да";
        база.SaveChanges();
    }
}
