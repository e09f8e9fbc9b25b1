using System;
using System.Linq;
using CybeRio.Core.Сущности;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Картинка базы (PNG) — плашка в списке баз и в шапке; лежит в настройках базы.</summary>
public static class КартинкаБазы
{
    public const string Ключ = "база.картинка";

    public static byte[]? Прочитать(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение is { Length: > 0 } з
            ? Convert.FromBase64String(з)
            : null;

    /// <summary>Записать картинку; null убирает её.</summary>
    public static void Записать(КонтекстБазы база, byte[]? png)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (png is null)
        {
            if (запись is not null) база.Настройки.Remove(запись);
        }
        else if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = Convert.ToBase64String(png) });
        else
            запись.Значение = Convert.ToBase64String(png);
        база.SaveChanges();
    }

    /// <summary>Картинка из файла базы, не открывая её для работы: только чтение. Не открылась — null.</summary>
    public static byte[]? ПрочитатьИзФайла(string путь)
    {
        try
        {
            using var сессия = new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия { ТолькоЧтение = true }).Сессия;
            if (сессия is null) return null;
            using var база = сессия.СоздатьКонтекст();
            return Прочитать(база);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
