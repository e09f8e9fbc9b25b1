using System.Text.Json;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Описание цели кабинета: название, сумма, счёт и необязательный срок.</summary>
public sealed record ОписаниеЦели(Guid Ид, string Название, long Сумма, Guid СчётИд, DateOnly? Срок);

/// <summary>
/// Цели кабинета: список в настройке `главная.цели` (JSON).
/// </summary>
public static class ЦелиБазы
{
    /// <summary>Ключ настройки с перечнем целей.</summary>
    public const string Ключ = "главная.цели";

    /// <summary>Перечень целей кабинета: список учёта (порядок записи), без записи — пусто.</summary>
    public static List<ОписаниеЦели> Прочитать(КонтекстБазы база)
    {
        // No tracking: the list is only read, so nothing is left attached to the context.
        var значение = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        if (string.IsNullOrWhiteSpace(значение)) return [];
        try
        {
            // Unreadable JSON, like a literal null, gives an empty list instead of an error.
            return JsonSerializer.Deserialize<List<ОписаниеЦели>>(значение) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>Сохраняет перечень целей кабинета: пустой список — запись настройки удаляется.</summary>
    public static void Записать(КонтекстБазы база, List<ОписаниеЦели> цели)
    {
        // An empty list removes the row instead of storing "[]", so reads treat both the same way.
        var значение = цели.Count == 0 ? null : JsonSerializer.Serialize(цели);
        var строка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (значение is null)
        {
            if (строка is null) return;
            база.Настройки.Remove(строка);
        }
        else if (строка is null)
        {
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        }
        else строка.Значение = значение;

        // Nothing is saved when the list is empty and no row exists.
        база.SaveChanges();
    }

    /// <summary>Месяцев до срока (не меньше 1) и сумма на месяц из неотрицательного остатка.</summary>
    public static (int Месяцы, long НаМесяц) КСроку(long осталось, DateOnly срок, DateOnly сегодня)
    {
        // Counts calendar months only, ignoring days; a deadline this month or past still gives 1,
        // so there is no division by zero.
        var месяцы = Math.Max(1, (срок.Year - сегодня.Year) * 12 + (срок.Month - сегодня.Month));
        // Integer division rounds down: 1000 over 3 months gives 333 per month.
        return (месяцы, Math.Max(0, осталось) / месяцы);
    }

    /// <summary>Накопленное на дату: остаток счёта цели, пересчитанный в базовую единицу (null — пересчёт не удался).</summary>
    public static long? Отложено(КонтекстБазы база, ОписаниеЦели цель, DateOnly сегодня)
    {
        var дробь = new СлужбаОстатков(база).НаДату(цель.СчётИд, сегодня);
        var ед = база.Счета.AsNoTracking().Where(с => с.Ид == цель.СчётИд).Select(с => с.ЕдиницаИд).FirstOrDefault();
        var курсы = new СлужбаКурсов(база);
        // An account with no unit, no base currency or the base unit itself returns the balance as
        // is.
        if (ед == Guid.Empty || курсы.Базовая is null || ед == курсы.Базовая.Ид) return дробь;
        var руб = курсы.ВБазовой(дробь, ед, сегодня);
        return руб is null ? null : (long)Math.Round(руб.Value, MidpointRounding.AwayFromZero);
    }
}
