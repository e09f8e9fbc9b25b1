using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Закреплены ли планы. Настройка базы, общая для всех рабочих мест; отсутствие записи
/// означает, что не закреплены.
/// </summary>
public static class ЗакреплённыеПланы
{
    public const string Ключ = "интерфейс.планы.закреплены";

    public static bool Включено(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool закрепить)
    {
        // Unpinning blanks an existing row rather than removing it. Only "1" reads as pinned, so
        // empty and missing both mean not pinned.
        var значение = закрепить ? "1" : string.Empty;
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись is null)
        {
            // Пустое значение выходило бы как отсутствующий ключ, поэтому писать его незачем.
            if (значение.Length > 0)
                база.Настройки.Add(new Core.Сущности.Настройка { Ключ = Ключ, Значение = значение });
        }
        else
        {
            запись.Значение = значение;
        }
        база.SaveChanges();
    }
}
