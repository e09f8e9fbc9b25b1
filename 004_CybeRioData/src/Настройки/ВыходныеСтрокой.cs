using System.Linq;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Как помечать выходные: строкой (значение «строкой») или прежней пометкой. Отсутствие
/// записи совпадает с прежней пометкой.
/// </summary>
public static class ВыходныеСтрокой
{
    public const string Ключ = "интерфейс.выходные";
    private const string Строкой = "строкой";

    public static bool Включено(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == Строкой;

    public static void Записать(КонтекстБазы база, bool строкой)
    {
        // Switching back writes an empty string over an existing row instead of removing it. Reads
        // treat empty and missing alike, as anything but "строкой".
        var значение = строкой ? Строкой : string.Empty;
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись is null)
        {
            // Пустое значение выходило бы как отсутствующий ключ, поэтому писать его незачем.
            if (значение.Length > 0)
                база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        }
        else
        {
            запись.Значение = значение;
        }
        база.SaveChanges();
    }
}
