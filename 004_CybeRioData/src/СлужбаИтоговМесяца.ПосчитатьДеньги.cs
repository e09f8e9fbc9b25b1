/*
 * Computes a month's money summary for an inclusive date range in the base currency. Movements of
 * confirmed operations in the range are loaded together with all non-group accounts and grouped by
 * operation. For each operation, the base-currency total is taken over the movements that pass the
 * period filter's open-account check. That total is then booked as income, expense, a change in
 * investments, or a change in debts. Starting and ending capital come from the capital service,
 * and the totals are passed through Деньги.ДоМинорной.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаИтоговМесяца
{
    /// <summary>
    /// Сводка месяца: капитал на начало и конец, доходы, расходы и изменения
    /// вложений и долгов в базовой валюте.
    /// </summary>
    private ДеньгиМесяца ПосчитатьДеньги(
        DateOnly с,
        DateOnly по,
        СлужбаКурсов курсы,
        СлужбаКапитала капиталы
    )
    {
        var период = new PeriodAccountFilter { с = с, по = по };
        // The dictionary is keyed by account Id and leaves out group accounts, so the filter's
        // checks only see leaf accounts.
        период.счета = dbContext.Счета
            .AsNoTracking()
            .Where(сч => !сч.ЭтоГруппа)
            .Select(сч => new AccountRow<Guid, ВидСчёта, bool, string>(
                сч.Ид,
                сч.Вид,
                сч.ВнеИтогов,
                сч.Название
            ))
            .ToDictionary(сч => сч.Ид);

        // Only confirmed operations dated from с to по, both ends included, are loaded. The result
        // is materialised so that the grouping below runs in memory.
        List<MovementRow<Guid, ВидОперации, DateOnly, Guid, long, Guid>> движения =
        [
            .. dbContext.Движения
                .AsNoTracking()
                .Join(
                    dbContext.Операции.AsNoTracking(),
                    д => д.ОперацияИд,
                    о => о.Ид,
                    (д, о) => new { д, о }
                )
                .Where(h => h.о.Подтверждена && h.о.Дата >= с && h.о.Дата <= по)
                .Select(h => new MovementRow<Guid, ВидОперации, DateOnly, Guid, long, Guid>(
                    h.о.Ид,
                    h.о.Вид,
                    h.о.Дата,
                    h.д.СчётИд,
                    h.д.Сумма,
                    h.д.ЕдиницаИд
                )),
        ];

        decimal доходы = 0;
        decimal расходы = 0;
        decimal будущиеЗатраты = 0;
        decimal долги = 0;

        // полные возвраты среди всех расходных статей и их долей
        var возвраты = Возврат.ЦеликомВозвраты(dbContext, с, по, Возврат.РасходныеСтатьи(dbContext));
        var доли = НеУчитывать.Доли(dbContext, с, по);
        var внеИтогов = ВнеИтогов.Записи(dbContext, с, по);

        // переводы на счета вложений по счетам
        Dictionary<Guid, decimal> вложено = [];
        // переводы на счета долгов по счетам
        Dictionary<Guid, decimal> долгам = [];

        // A missing key counts as zero, so the first amount for an account becomes its entry.
        void Добавить(Dictionary<Guid, decimal> куда, Guid счёт, decimal сумма) =>
            куда[счёт] = куда.GetValueOrDefault(счёт) + сумма;

        foreach (var операция in движения.GroupBy(д => д.Ид))
        {
            decimal сумма = 0;
            // Movements whose conversion yields null are left out of the total rather than counted
            // as zero.
            foreach (var д in операция.Where(период.IsOpenAccountOperation))
            {
                if (курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата) is decimal вБазовой)
                    сумма += вБазовой;
            }

            // An operation whose filtered movements cancel out, for example +100 and -100, has no
            // effect and is skipped.
            if (сумма == 0)
                continue;
            ВидОперации вид = операция.First().Вид;
            // доходы и расходы вне итогов пропускаются, неучитываемая доля вычитается
            if (вид is ВидОперации.Расход or ВидОперации.Доход)
            {
                if (внеИтогов.Contains(операция.Key))
                    continue;
                // The share is subtracted from one. With a share of 0.25, a total of -400 becomes
                // -300.
                сумма *= 1 - доли.GetValueOrDefault(операция.Key);
            }

            List<(Guid СчётИд, ВидСчёта Вид)> статью = операция
                .Where(период.IsClosedAccountOperation)
                .Select(период.GetAccountKey)
                .ToList();

            switch (вид)
            {
                // A total of -500 makes расходы grow by 500. A full refund booked as income, for
                // example +200, lowers расходы by 200.
                case ВидОперации.Доход:
                    // полный возврат среди доходов — возврат расхода, а не доход
                    if (возвраты.Contains(операция.Key))
                        расходы -= сумма;
                    else
                        доходы += сумма;
                    break;
                case ВидОперации.Расход:
                    расходы -= сумма;
                    break;
                case ВидОперации.Перевод:
                case ВидОперации.Обмен:
                    // If no matching account is found, the default tuple gives Guid.Empty. An
                    // investment or property account therefore takes precedence, and only when
                    // none is present is a debt account used.
                    var доЗатраты = статью
                        .FirstOrDefault(х => х.Вид is ВидСчёта.Вложение or ВидСчёта.Имущество)
                        .СчётИд;
                    var доДолги = статью.FirstOrDefault(х => х.Вид == ВидСчёта.Долг).СчётИд;
                    if (доЗатраты != Guid.Empty)
                    {
                        будущиеЗатраты -= сумма;
                        Добавить(вложено, доЗатраты, -сумма);
                    }
                    else if (доДолги != Guid.Empty)
                    {
                        долги -= сумма;
                        Добавить(долгам, доДолги, -сумма);
                    }
                    break;
            }
        }

        // Opening capital is read for the day before с and closing capital for по, both restricted
        // to the Деньги account kind.
        long капиталНаНачало = капиталы.НаКанун(с).ПоВиду(ВидСчёта.Деньги);
        long капиталНаКонец = капиталы.НаДату(по).ПоВиду(ВидСчёта.Деньги);
        return new ДеньгиМесяца(
            капиталНаНачало,
            капиталНаКонец,
            Деньги.ДоМинорной(доходы),
            Деньги.ДоМинорной(расходы),
            Деньги.ДоМинорной(будущиеЗатраты),
            Деньги.ДоМинорной(долги)
        )
        {
            Вложено = период.BuildShares(вложено),
            Долгам = период.BuildShares(долгам),
        };
    }

    /// <summary>Период расчёта и счета, по которым отбираются движения.</summary>
    private sealed partial class PeriodAccountFilter
    {
        public DateOnly с;
        public DateOnly по;
        public Dictionary<Guid, AccountRow<Guid, ВидСчёта, bool, string>> счета;
    }
}
