/*
 * Builds a summary of recurring expenses that are active and tied to neither an account rate nor a
 * scenario. For each one it finds upcoming due dates through СлужбаПовторений and reads article
 * names and account units. It uses СлужбаКурсов for the base unit and currency conversion. The
 * base amount of a single occurrence is scaled by РазВГоду to give a monthly figure. The results
 * are then sorted and totalled.
 */
using System.Numerics;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Повторения;

/// <summary>
/// Подписки и регулярные платежи: активные повторения без ставки счёта и без сценария. Для каждого
/// считается сумма в базовой единице в месяц и сумма сроков за ближайшие двенадцать месяцев. Сумма
/// берётся из ближайшего срока; если срока нет, сумма повторения пересчитывается из валюты счёта.
/// </summary>
public sealed class СлужбаПодписок
{
    private readonly КонтекстБазы _база;

    public СлужбаПодписок(КонтекстБазы база) => _база = база;

    public СводкаПодписок Посчитать(DateOnly сегодня)
    {
        var курсы = new СлужбаКурсов(_база);
        // With no base unit, the precision falls back to 2 decimals and the symbol to an empty
        // string; an empty symbol falls back to the unit code.
        var знаковБазы = курсы.Базовая?.ЗнаковПослеЗапятой ?? 2;
        var зн = курсы.Базовая;
        var символБазы = зн is null ? string.Empty : зн.Символ.Length > 0 ? зн.Символ : зн.Код;
        var все = _база.Повторения.AsNoTracking().Where(п => п.Активно
            && п.Вид == ВидОперации.Расход
            && п.СтавкаСчётаИд == null
            && п.СценарийИд == null).ToList();
        if (все.Count == 0)
            return new СводкаПодписок([], 0, 0, null, знаковБазы, символБазы);
        // The window runs to the day before the same date next year, so it covers exactly one
        // year.
        var до = сегодня.AddYears(1).AddDays(-1);
        // Skipped and posted due dates are dropped, so only outstanding ones are counted.
        var предстоящее = new СлужбаПовторений(_база).Предстоящее(сегодня, до, true)
            .Where(с => с.Состояние != СостояниеСрока.Пропущено
                && с.Состояние != СостояниеСрока.Проведено);
        var суммыПоПовторению = предстоящее.GroupBy(с => с.ПовторениеИд)
            .ToDictionary(г => г.Key, г => г.OrderBy(с => с.Дата).ToList());
        var статьи = _база.Статьи.AsNoTracking().ToDictionary(с => с.Ид, с => с.Название);
        var счета = _база.Счета.AsNoTracking().Where(с => с.Единица != null)
            .Select(с => new { с.Ид, с.ЕдиницаИд, ЗнаковПослеЗапятой = с.Единица!.ЗнаковПослеЗапятой, Символ = с.Единица!.Символ, Код = с.Единица!.Код })
            .ToDictionary(с => с.Ид);
        var подписки = new List<Подписка>();
        foreach (var п in все)
        {
            // Recurrences with no further occurrence from today are left out.
            if (Расписание.Ближайшие(п, сегодня, 1).Count == 0)
                continue;
            var сроки = суммыПоПовторению.GetValueOrDefault(п.Ид) ?? [];
            var ближайший = сроки.FirstOrDefault();
            // The twelve-month sum is 0 when there are no due dates and null when any due date
            // lacks a base amount, so a partial sum is never reported.
            long? суммаСрока = сроки.Count == 0
                ? 0L
                : сроки.All(с => с.УйдётВБазовой is not null) ? сроки.Sum(с => с.УйдётВБазовой!.Value) : null;
            var вГоду = РазВГоду(п);
            var счёт = п.СчётИд is Guid ид ? счета.GetValueOrDefault(ид) : null;
            // The nearest due date supplies the base amount if present. Otherwise the recurrence
            // amount is converted from the account's unit at today's rate and rounded; the result
            // is null without an account or rate.
            long? вБазе = ближайший is not null
                ? ближайший.УйдётВБазовой
                : (счёт is null ? null : курсы.ВБазовой(п.Сумма, счёт.ЕдиницаИд, сегодня) is { } value
                    ? (long?)Math.Round(value) : null);
            var название = п.Название.Length > 0 ? п.Название
                : п.СтатьяИд is Guid статья && статьи.TryGetValue(статья, out var имя) ? имя
                : "Без названия";
            подписки.Add(new Подписка(п.Ид,
                название,
                Расписание.Словами(п, false),
                ближайший?.Дата,
                ближайший?.Сумма ?? п.Сумма,
                ближайший?.Знаков ?? счёт?.ЗнаковПослеЗапятой ?? 2,
                ближайший?.Единица ?? (счёт is null ? string.Empty : счёт.Символ.Length > 0 ? счёт.Символ : счёт.Код),
                п.СуммаУточняется,
                вБазе is null ? null : (long)Math.Round(вБазе.Value * вГоду / 12m),
                суммаСрока,
                вГоду != 12m));
        }
        // Subscriptions without a next date sort last.
        подписки = подписки.OrderBy(п => п.Следующая ?? DateOnly.MaxValue).ThenBy(п => п.Название).ToList();
        if (подписки.Count == 0)
            return new СводкаПодписок([], 0, 0, null, знаковБазы, символБазы);
        // Null monthly and twelve-month values count as 0 in the totals; the nearest entry is the
        // one with the earliest next date.
        return new СводкаПодписок(подписки, подписки.Sum(п => п.ВМесяц ?? 0), подписки.Sum(п => п.За12 ?? 0),
            подписки.Where(п => п.Следующая != null).MinBy(п => п.Следующая), знаковБазы, символБазы);
    }

    /// <summary>Сколько раз повторение срабатывает за год по его расписанию.</summary>
    private static decimal РазВГоду(Повторение п)
    {
        // An interval below 1 is treated as 1.
        var p = Math.Max(1, п.Каждые);
        return п.Расписание switch
        {
            ВидРасписания.КаждыйДень => 365m,
            ВидРасписания.ПоБудням => 1825m / 7,
            ВидРасписания.Еженедельно => 365m / 7 * Math.Max(1, BitOperations.PopCount((uint)п.ДниНедели)),
            ВидРасписания.КаждыеNДней => 365 / (decimal)p,
            ВидРасписания.Ежемесячно => 12m / p,
            ВидРасписания.Ежегодно => 1m,
            _ => 0m,
        };
    }
}
