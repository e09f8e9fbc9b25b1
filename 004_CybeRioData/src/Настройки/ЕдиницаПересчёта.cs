using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Единица учёта, выбранная для пересчёта счетов: идентификатор её записи. Хранится в
/// таблице настроек записью <c>интерфейс.счёт.единицаПересчёта</c>; отсутствие записи
/// означает, что единица не выбрана.
/// </summary>
public static class ЕдиницаПересчёта
{
    /// <summary>Ключ записи настроек базы.</summary>
    public const string Ключ = "интерфейс.счёт.единицаПересчёта";

    /// <summary>Выбранная единица; null, когда запись отсутствует или не разбирается как идентификатор.</summary>
    public static Guid? Прочитать(КонтекстБазы база)
    {
        var записано = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        // A missing row and a value that is not a GUID both give null; the unreadable row is left
        // in place.
        return Guid.TryParse(записано, out var единица) ? единица : null;
    }

    /// <summary>Записать единицу в базу настроек; null убирает запись.</summary>
    public static void Записать(КонтекстБазы база, Guid? единицаИд)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // A null unit deletes the row instead of storing an empty value.
        if (единицаИд is { } единица)
        {
            if (запись is null)
                база.Настройки.Add(new Core.Сущности.Настройка { Ключ = Ключ, Значение = единица.ToString() });
            else
                запись.Значение = единица.ToString();
        }
        else if (запись is not null)
        {
            база.Настройки.Remove(запись);
        }
        база.SaveChanges();
    }
}
