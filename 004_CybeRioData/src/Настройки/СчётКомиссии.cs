/*
 * Stores where a transfer's commission is taken from as one settings row. "куда" means the
 * credited account, an account id means one's own account, and anything else is stored as
 * "откуда". Прочитать falls back to СоСчётаСписания for a missing value, an unparsable value, or
 * an archived or group account. Записать skips saving when the value is unchanged.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Откуда удерживается комиссия по умолчанию при вводе перевода, и с какого
/// своего счёта, если выбрано «С моего счёта». Значение — либо условное имя,
/// либо идентификатор счёта.
public static class СчётКомиссии
{
    public const string Ключ = "перевод.счётКомиссии";
    private const string Откуда = "откуда";
    private const string Куда = "куда";

    public static (ОткудаКомиссия, Guid?) Прочитать(КонтекстБазы база)
    {
        var значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        if (значение == Куда) return (ОткудаКомиссия.СоСчётаЗачисления, null);
        // A stored id that points to an archived or group account reads as СоСчётаСписания,
        // although the row itself stays.
        if (Guid.TryParse(значение, out var ид) &&
            база.Счета.Any(с => с.Ид == ид && !с.Архивный && !с.ЭтоГруппа))
            return (ОткудаКомиссия.СоСвоегоСчёта, ид);
        return (ОткудаКомиссия.СоСчётаСписания, null);
    }

    public static void Записать(КонтекстБазы база, ОткудаКомиссия как, Guid? счёт = null)
    {
        // СоСвоегоСчёта with a null счёт falls through to "откуда", so it reads back as
        // СоСчётаСписания.
        var значение = как switch
        {
            ОткудаКомиссия.СоСчётаЗачисления => Куда,
            ОткудаКомиссия.СоСвоегоСчёта when счёт != null => счёт.ToString()!,
            _ => Откуда,
        };
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись?.Значение == значение) return;
        if (запись == null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
