using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Считает ожидаемые проценты с вкладов и счетов с остатком и ставкой годовых.
/// Проценты начисляются за дни после последнего начисления по день начисления включительно.
/// </summary>
public sealed partial class СлужбаНачислений(КонтекстБазы база)
{
    /// <summary>В одном проценте сто сотых.</summary>
    public const int СотыхВПроценте = 100;

    /// <summary>Дней в году: проценты годовые, считаются посуточно без учёта високосного года.</summary>
    public const int ДнейВГоду = 365;

    /// <summary>На сколько дней в обе стороны от даты искать ожидание процентов.</summary>
    public const int ОкноДней = 7;

    /// <summary>Проценты начисляются каждый день.</summary>
    public const int КаждыйДень = 0;

    /// <summary>Проценты выплачиваются каждый день.</summary>
    public const int ВыплатаКаждыйДень = -1;

    /// <summary>Начисляют ли проценты каждый день.</summary>
    public static bool СчитаютКаждыйДень(int? разВМесяцев) =>
        разВМесяцев is КаждыйДень or ВыплатаКаждыйДень;

    /// <summary>
    /// Средний дневной остаток за период.
    /// </summary>
    public long СреднийОстаток(Guid счётИд, DateOnly с, DateOnly по)
    {
        var остатки = ОстаткиДней(счётИд, с, по);
        // Negative balances count as zero, but those days still count in the divisor and lower the
        // average.
        var сумма = остатки.Sum(о => (decimal)Math.Max(о, 0));
        // The list is empty only when по is before с.
        return остатки.Count == 0
            ? 0
            : (long)Math.Round(сумма / остатки.Count, MidpointRounding.AwayFromZero);
    }

    // Накопленные остатки по дням с `с` по `по` включительно.
    // Остаток на начало дня - это остаток перед `с` плюс движения за более ранние даты периода.
    private List<long> ОстаткиДней(Guid счётИд, DateOnly с, DateOnly по)
    {
        if (по < с) return [];

        var остаток = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(х => х.д.СчётИд == счётИд && х.о.Дата < с && х.о.Подтверждена)
            .Sum(х => х.д.Сумма);
        var подитоги = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(х => х.д.СчётИд == счётИд && х.о.Дата >= с && х.о.Дата <= по && х.о.Подтверждена)
            .GroupBy(х => х.о.Дата, х => х.д)
            .Select(г => new { г.Key, Сумма = г.Sum(д => д.Сумма) })
            .AsEnumerable()
            .ToDictionary(о => о.Key, о => о.Сумма);

        var остатки = new List<long>();
        for (var дата = с; дата <= по; дата = дата.AddDays(1))
        {
            // The day's balance is recorded before that day's movements are added. A movement
            // therefore starts earning from the next day, and one on the last day of the period
            // earns nothing.
            остатки.Add(остаток);
            if (подитоги.TryGetValue(дата, out var сдвиг))
                остаток += сдвиг;
        }
        return остатки;
    }

    /// <summary>
    /// Сколько процентов положено за отрезок с даты с по дату по (обе включительно).
    /// </summary>
    public long ОжидаемыеПроценты(Счёт счёт, DateOnly с, DateOnly по)
    {
        if (счёт.СтавкаСотых is not { } ставка || ставка <= 0 || по < с) return 0;

        // Ежедневный счёт начисляет проценты каждый день: считается дневной процент на накопленный остаток за каждый день
        if (СчитаютКаждыйДень(счёт.НачислятьРазВМесяцев))
        {
            // The rate is stored in hundredths of a percent, so dividing by 100·100 gives a yearly
            // fraction. For example, 1250 becomes 0.125 a year, or 0.125/365 a day. A day ending
            // at 100000 earns about 34.25, and rounding applies only to the total.
            var вДень = ставка / (СотыхВПроценте * 100m) / ДнейВГоду;
            return (long)Math.Round(
                ОстаткиДней(счёт.Ид, с, по).Sum(остатокДня => Math.Max(остатокДня, 0) * вДень),
                MidpointRounding.AwayFromZero);
        }

        var средний = СреднийОстаток(счёт.Ид, с, по);
        if (средний <= 0) return 0;
        var дней = по.DayNumber - с.DayNumber + 1;
        // Example: an average of 100000 at 1000 (10%) over 30 days gives 100000·0.1·30/365 ≈
        // 821.9, which rounds to 822.
        return (long)Math.Round(
            средний * (decimal)ставка / (СотыхВПроценте * 100m) * дней / ДнейВГоду,
            MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// За какие дни положены проценты, которые приходят в день начисление.
    /// </summary>
    public static (DateOnly С, DateOnly По) Период(DateOnly начисление, int разВМесяцев, int деньМесяца)
    {
        // The daily codes 0 and -1 are treated here as a monthly period.
        var каждые = разВМесяцев <= 0 ? 1 : разВМесяцев;
        // The period starts the day after the деньМесяца date in the month каждые months before
        // the accrual month, and it ends on the accrual date itself.
        var месяц = new DateOnly(начисление.Year, начисление.Month, 1).AddMonths(-каждые);
        return (Расписание.ВМесяце(месяц, деньМесяца).AddDays(1), начисление);
    }

    /// <summary>
    /// Расписание, по которому проценты приходят на вкладной счёт.
    /// При ежедневной выплате - обычная регулярная операция каждый день, на других счетах проценты приходят раз в несколько месяцев в день начисления.
    /// </summary>
    public static void РасписаниеОтСтавки(Повторение правило, Счёт счёт)
    {
        // Only daily payout gets a daily schedule. КаждыйДень accrues daily but still pays in a
        // month: Max(1, 0) makes that every month, and null also means 1.
        var ежедневный = счёт.НачислятьРазВМесяцев == ВыплатаКаждыйДень;
        правило.Расписание = ежедневный ? ВидРасписания.КаждыйДень : ВидРасписания.Ежемесячно;
        правило.Каждые = ежедневный ? 1 : Math.Max(1, счёт.НачислятьРазВМесяцев ?? 1);
        правило.ДеньМесяца = ежедневный ? 0 : счёт.ДеньНачисления ?? 0;
        правило.ДниНедели = 0;
        // For other schedules the existing weekend rule is left unchanged.
        if (ежедневный) правило.Перенос = ПереносСВыходного.Оставить;
    }

    private Dictionary<Guid, int> ОкнаПравил(Guid счётПриходаИд)
    {
        return база.Повторения.AsNoTracking()
            .Join(база.Счета.AsNoTracking(), п => п.СтавкаСчётаИд, с => (Guid?)с.Ид, (п, с) => new { п, с })
            .Where(х => х.п.СтавкаСчётаИд != null && х.п.СчётИд == счётПриходаИд)
            .Select(х => new { х.п.Ид, х.с.НачислятьРазВМесяцев })
            .ToList()
            .ToDictionary(х => х.Ид, х => х.НачислятьРазВМесяцев is ВыплатаКаждыйДень ? 0 : ОкноДней);
    }

    // Убирает неподтверждённые ожидания правила, не пришедшие из файла, начиная с даты сегодня,
    // и возвращает их число.
    private int УбратьОжидания(Guid правилоИд, DateOnly сегодня)
    {
        // Confirmed entries, entries from a file and past dates are kept.
        var ожидания = база.Операции
            .Where(о => о.ПовторениеИд == правилоИд && !о.Подтверждена
                     && о.ОтпечатокИмпорта == null && о.Дата >= сегодня)
            .Select(о => о.Ид)
            .ToList();
        var база_ = new СлужбаОпераций(база);
        foreach (var опИд in ожидания) база_.Удалить(опИд);
        return ожидания.Count;
    }

    /// <summary>
    /// Статья дохода для процентов: по имени, по слитой статье или по слову «процент».
    /// </summary>
    public Guid? СтатьяПроцентов()
    {
        var доходы = база.Статьи.AsNoTracking()
            .Where(с => !с.Архивная && с.Тип == ТипСтатьи.Доход)
            .Select(с => new { с.Ид, с.Название, с.Порядок })
            .ToList()
            .OrderBy(с => с.Порядок)
            .ToList();
        // The merged category is looked up only when no category has the exact name.
        Guid? слита = !доходы.Any(с => с.Название == "Проценты по вкладам")
            ? new СлужбаСтатей(база).ЦельСлитойПоИмени("Проценты по вкладам", ТипСтатьи.Доход, false)
            : null;
        // Fallback order: exact name, merged target, any name containing "процент", then the first
        // by Порядок. The result is null only when there is no active income category.
        var подходящая = доходы.FirstOrDefault(с => с.Название == "Проценты по вкладам")
                      ?? доходы.FirstOrDefault(с => с.Ид == слита)
                      ?? доходы.FirstOrDefault(с => с.Название.Contains("процент", StringComparison.CurrentCultureIgnoreCase))
                      ?? доходы.FirstOrDefault();
        return подходящая?.Ид;
    }

    /// <summary>
    /// Сумма начисления процентов на счёт на дату - за тот день, в который положены проценты за прошедший период.
    /// Выплачивают каждый день - за один день, без периода: иначе на ежедневном счёте запрошенный день попал бы в уже
    /// положенное начисление и выписка не показала бы проценты за этот день
    /// </summary>
    public long СуммаНаДату(Guid счётСтавкиИд, DateOnly дата)
    {
        if (база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == счётСтавкиИд) is not { } счёт) return 0;

        DateOnly с, по;
        if (счёт.НачислятьРазВМесяцев == ВыплатаКаждыйДень)
        {
            // With daily payout the period is just the requested day.
            по = с = дата;
        }
        else
        {
            (с, по) = Период(дата, счёт.НачислятьРазВМесяцев ?? 1, счёт.ДеньНачисления ?? 0);
        }

        // If an accrual already falls inside the period, counting restarts the day after it, so
        // those days are not paid twice.
        if (ПоследнееНачисление(счёт, с, по) is { } последнее) с = последнее.AddDays(1);
        return ОжидаемыеПроценты(счёт, с, по);
    }

    /// <summary>
    /// Неподтверждённое ожидание процентов на счёт прихода, ближайшее к дате в пределах окна правила.
    /// </summary>
    public Guid? НайтиОжидание(Guid счётПриходаИд, DateOnly дата)
    {
        var окна = ОкнаПравил(счётПриходаИд);
        var правила = окна.Keys.ToList();
        if (правила.Count == 0) return null;

        // The query is prefiltered with the widest window. The narrower per-rule window is then
        // applied in memory, and окна[] always has the key because the query only returns those
        // rules.
        var от = дата.AddDays(-ОкноДней);
        var до = дата.AddDays(ОкноДней);
        return база.Операции.AsNoTracking()
            .Where(о => о.ПовторениеИд != null && правила.Contains(о.ПовторениеИд.Value)
                     && !о.Подтверждена && о.ОтпечатокИмпорта == null
                     && о.Дата >= от && о.Дата <= до)
            .AsEnumerable()
            .Where(о => Math.Abs(о.Дата.DayNumber - дата.DayNumber) <= окна[о.ПовторениеИд!.Value])
            .OrderBy(о => Math.Abs(о.Дата.DayNumber - дата.DayNumber))
            .Select(о => (Guid?)о.Ид)
            .FirstOrDefault();
    }

    /// <summary>
    /// Уже есть подтверждённая операция по правилу процентов рядом с датой - например загрузил тот же
    /// файл дважды, и повтор иначе стал бы вторым плюсом за те же проценты
    /// </summary>
    public bool ПохожеУжеПроведено(Guid счётПриходаИд, DateOnly дата)
    {
        var окна = ОкнаПравил(счётПриходаИд);
        var правила = окна.Keys.ToList();
        if (правила.Count == 0) return false;

        var от = дата.AddDays(-ОкноДней);
        var до = дата.AddDays(ОкноДней);
        return база.Операции.AsNoTracking()
            .Where(о => о.ПовторениеИд != null && правила.Contains(о.ПовторениеИд.Value)
                     && о.Подтверждена && о.ОтпечатокИмпорта == null
                     && о.Дата >= от && о.Дата <= до)
            .Select(о => new { о.ПовторениеИд, о.Дата })
            .ToList()
            .Any(о => Math.Abs(о.Дата.DayNumber - дата.DayNumber) <= окна[о.ПовторениеИд!.Value]);
    }

    /// <summary>
    /// Подтверждает найденное ожидание фактической суммой и переносит его на дату прихода.
    /// </summary>
    public Guid? ЗакрытьОжидание(Guid счётПриходаИд, DateOnly дата, long сумма)
    {
        // Non-positive amounts never close an expectation.
        if (сумма <= 0 || НайтиОжидание(счётПриходаИд, дата) is not { } ожидание) return null;
        if (!new СлужбаПовторений(база).ПодтвердитьССуммой(ожидание, сумма).Удалось) return null;

        // This is a tracked query, so changing the date and calling SaveChanges writes it.
        var операция = база.Операции.First(о => о.Ид == ожидание);
        if (операция.Дата != дата)
        {
            операция.Дата = дата;
            база.SaveChanges();
        }
        return ожидание;
    }

    /// <summary>
    /// Ставка годовых словами.
    /// </summary>
    public static string СтавкойСловами(int ставкаСотых) =>
        $"{(ставкаСотых / (decimal)СотыхВПроценте).ToString("0.##", CultureInfo.GetCultureInfo("ru-RU"))} % годовых";
}
