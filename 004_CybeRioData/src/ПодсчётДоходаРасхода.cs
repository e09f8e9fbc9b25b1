using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Доходы и расходы за период, собранные по дням: данные для двух отчётов — круговой диаграммы
/// и сводки по дням. Суммы переводятся в базовую валюту по курсу даты операции.
/// </summary>
public sealed class ПодсчётДоходаРасхода(КонтекстБазы база, СлужбаКурсов курсы = null)
{
    private readonly КонтекстБазы _база = база;
    /// <summary>
    /// Without a given service, rates are read through the same context.
    /// </summary>
    private readonly СлужбаКурсов _курсы = курсы ?? new СлужбаКурсов(база);

    /// <summary>Все доходы и расходы в деньгах — соотношение, круговая диаграмма и отчёт «По дням».</summary>
    public ДоходРасходПоДням Деньгами(DateOnly с, DateOnly по, ОтборОтчёта отбор = null)
    {
        var дни = new Dictionary<DateOnly, ДоходРасходПоДням.День>();
        if (по < с)
        {
            // Обратный период отдаётся пустым — без запуска запросов.
            return new ДоходРасходПоДням(с, по, дни, 0, 0, 0m, 0m);
        }

        // Operations returned here are dropped from this report in memory, after the period's rows
        // are loaded.
        var вне = ВнеИтогов.Записи(_база, с, по);

        // Берутся только подтверждённые расходы и доходы; переносы между счетами не учитываются.
        var записи =
            (from д in _база.Движения.AsNoTracking()
             join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
             where о.Дата >= с && о.Дата <= по && о.Подтверждена
                   && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
             select new { о.Ид, о.Вид, о.Дата, д.ЕдиницаИд, д.Сумма, д.СчётИд, о.УчастникИд })
            .ToList()
            .Where(д => !вне.Contains(д.Ид)
                        && (отбор == null || отбор.ПоСчёту(д.СчётИд) && отбор.ПоКто(д.УчастникИд)))
            .ToList();

        // Операции, целиком являющиеся возвратами расхода: они уменьшают расход.
        var взрачи = Возврат.ЦеликомВозвраты(_база, с, по, Возврат.РасходныеСтатьи(_база));

        // Доли сумм, не учитываемые в отчётах.
        var доли = НеУчитывать.Доли(_база, с, по);

        int несчитано = 0;
        decimal учтённыйДоход = 0m, учтённыйРасход = 0m;
        // Sets count distinct operations, since one operation can have several movements or split
        // rows.
        var исключённые = new HashSet<Guid>();

        foreach (var д in записи)
        {
            decimal? сумма = _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата);
            if (сумма == null)
            {
                // Counts movements, not operations: one operation with two unconvertible movements
                // adds 2.
                несчитано++;
                continue;
            }

            // Возврат уменьшает расход и в доходы не попадает.
            bool возврат = д.Вид == ВидОперации.Доход && взрачи.Contains(д.Ид);

            // Доля «не для отчётов» считается отдельно, в итоги дня идёт только остаток.
            if (доли.TryGetValue(д.Ид, out var доля))
            {
                // Only the excluded share leaves the day totals. Example: an amount of 1000 in
                // base currency with a share of 0.25 puts 250 into the separately counted totals
                // and 750 into the day.
                decimal доведенная = сумма.Value * доля;
                if (д.Вид == ВидОперации.Доход && !возврат)
                    учтённыйДоход += доведенная;
                else
                    учтённыйРасход += -доведенная;
                исключённые.Add(д.Ид);

                // A share of 1 or more keeps the whole amount out of the day, but the operation
                // still counts as excluded.
                if (доля >= 1m)
                    continue;
                сумма -= доведенная;
            }
            var ячейка = День(дни, д.Дата);
            if (д.Вид == ВидОперации.Расход)
            {
                // Expense adds the negated amount, while a refund subtracts its own, so an expense
                // and a refund of opposite signs offset each other.
                ячейка.Расход += -сумма.Value;
                ячейка.Расходы.Add(д.Ид);
            }
            else if (возврат)
            {
                ячейка.Расход -= сумма.Value;
                ячейка.Расходы.Add(д.Ид);
            }
            else
            {
                ячейка.Доход += сумма.Value;
                ячейка.Доходы.Add(д.Ид);
            }
        }

        return new ДоходРасходПоДням(с, по, дни, несчитано, исключённые.Count,
            учтённыйДоход, учтённыйРасход);
    }

    /// <summary>Отчёт «По статьям» — только строки разбиений с выбранными статьями.</summary>
    public ДоходРасходПоДням ПоСтатьям(DateOnly с, DateOnly по, IReadOnlySet<Guid> статьи)
    {
        var дни = new Dictionary<DateOnly, ДоходРасходПоДням.День>();
        // An empty category set returns an empty report without running queries.
        if (по < с || статьи.Count == 0)
        {
            return new ДоходРасходПоДням(с, по, дни, 0, 0, 0m, 0m);
        }

        // Единица каждой строки берётся с её операции.
        var единицы = ЕдиницаЗаписи.За(_база, с, по);
        var расходныеСтатьи = Возврат.РасходныеСтатьи(_база);
        // The category filter runs in memory on every split row of the period.
        var строки =
            (from р in _база.Разбиения.AsNoTracking()
             join о in _база.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
             where о.Дата >= с && о.Дата <= по && о.Подтверждена
                   && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
             select new
             {
                 о.Ид,
                 о.Вид,
                 о.Дата,
                 р.СтатьяИд,
                 р.Сумма,
                 о.Примечание,
                 ПримечаниеСтроки = р.Примечание,
             })
            .ToList()
            .Where(д => статьи.Contains(д.СтатьяИд))
            .ToList();

        // A set, so an operation with several unconvertible rows counts once.
        var несчитанные = new HashSet<Guid>();
        decimal учтённыйДоход = 0m, учтённыйРасход = 0m;
        var исключённые = new HashSet<Guid>();
        foreach (var д in строки)
        {
            // A row whose operation has no unit is skipped and not counted as unconvertible.
            if (!единицы.TryGetValue(д.Ид, out var ед))
                continue;
            int знак = Возврат.ЗнакРасхода(д.Вид, д.СтатьяИд, расходныеСтатьи);
            bool доход = Возврат.ЭтоДоход(д.Вид, д.СтатьяИд, расходныеСтатьи);
            // A row that is neither an expense nor income contributes nothing.
            if (знак == 0 && !доход) continue;

            decimal? сумма = _курсы.ВБазовой(д.Сумма, ед, д.Дата);
            if (сумма == null)
            {
                несчитанные.Add(д.Ид);
                continue;
            }

            // Строка «не для отчётов» идёт в отдельно учтённые суммы, а не в итоги дня.
            if (НеУчитывать.Строка(д.Примечание, д.ПримечаниеСтроки))
            {
                if (доход)
                    учтённыйДоход += сумма.Value;
                else
                    учтённыйРасход += знак * сумма.Value;
                исключённые.Add(д.Ид);
                continue;
            }

            var ячейка = День(дни, д.Дата);
            if (доход)
            {
                ячейка.Доход += сумма.Value;
                ячейка.Доходы.Add(д.Ид);
            }
            else
            {
                ячейка.Расход += знак * сумма.Value;
                ячейка.Расходы.Add(д.Ид);
            }
        }
        return new ДоходРасходПоДням(с, по, дни, несчитанные.Count, исключённые.Count,
            учтённыйДоход, учтённыйРасход);
    }

    /// <summary>Строка дня; создаётся, если её ещё не было.</summary>
    private static ДоходРасходПоДням.День День(
        Dictionary<DateOnly, ДоходРасходПоДням.День> дни, DateOnly дата)
    {
        if (!дни.TryGetValue(дата, out var д))
            дни[дата] = д = new ДоходРасходПоДням.День();
        return д;
    }
}
