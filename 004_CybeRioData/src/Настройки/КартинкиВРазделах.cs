using System.Linq;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Показывать ли рисунки (силуэты, фото, плитки) в разделах «Гараж», «Питомцы», «Семья», «Квартира»,
/// «Сроки». Признак базы; пока записи нет, рисунки включены.
/// </summary>
public static class КартинкиВРазделах
{
    public const string Ключ = "интерфейс.картинки.в.разделах";

    public static bool Включены(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение != "0";

    public static void Записать(КонтекстБазы база, bool включены)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        var значение = включены ? "1" : "0";
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
