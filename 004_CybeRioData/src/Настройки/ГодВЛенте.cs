using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Год в колонке «Дата» ленты платежей и планов: включён ли вывод года отдельным шрифтом
/// или выключен. Хранится в таблице настроек записью <c>интерфейс.лента.год</c> со
/// значением «1»; отсутствие записи совпадает с выключенным состоянием.
/// </summary>
public static class ГодВЛенте
{
    public const string Ключ = "интерфейс.лента.год";

    /// <summary>Включён ли вывод года в колонке даты.</summary>
    public static bool Включён(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    /// <summary>Записать состояние вывода года в базу настроек.</summary>
    public static void Записать(КонтекстБазы база, bool включён)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // Off is stored as "0" rather than removing the row. A missing row and "0" both read as
        // off.
        var значение = включён ? "1" : "0";
        if (запись is null)
            база.Настройки.Add(new Core.Сущности.Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
