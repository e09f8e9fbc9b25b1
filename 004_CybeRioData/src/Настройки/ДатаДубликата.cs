using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Какую дату ставить дубликату платежа: сегодняшнюю или дату исходного.
/// По умолчанию сегодняшнюю.
/// </summary>
public static class ДатаДубликата
{
    public const string Ключ = "ввод.дата-дубликата";
    private const string ТойЖе = "та-же";

    /// <summary>Сегодняшняя дата у дубликатов.</summary>
    public static bool Сегодняшняя(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение != ТойЖе;

    /// <summary>Записать выбор даты в базу настроек.</summary>
    public static void Записать(КонтекстБазы база, bool сегодняшняя)
    {
        // Choosing today blanks an existing row rather than removing it, and a missing row stays
        // missing.
        var значение = сегодняшняя ? string.Empty : ТойЖе;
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
