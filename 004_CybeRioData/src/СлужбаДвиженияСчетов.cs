using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Считает движения по счетам за произвольный период — в порядке обхода дерева счетов.</summary>
/// <remarks>
/// Дерево обходится от корней вниз через все уровни; группы в результат не попадают, только счета.
/// Учитываются подтверждённые операции за период. Приход и расход разложены по видам операций:
/// доход и расход, переводы, прочие. Остаток — на конец дня перед началом периода.
/// Архивный счёт без движений за период не показывается.
/// </remarks>
public sealed class СлужбаДвиженияСчетов(КонтекстБазы база)
{
    /// <summary>
    /// With с at DateOnly.MinValue there is no previous day (AddDays(-1) would throw), so every
    /// opening balance is 0.
    /// </summary>
    public IReadOnlyList<ДвижениеСчёта> Посчитать(DateOnly с, DateOnly по)
    {
        // Остаток на начало периода — на конец предыдущего дня.
        var остатки = с == DateOnly.MinValue
            ? new Dictionary<Guid, long>()
            : new СлужбаОстатков(база).ВсеНаДату(с.AddDays(-1));

        var движения = from д in база.Движения.AsNoTracking()
                       join о in база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                       where о.Подтверждена && о.Дата >= с && о.Дата <= по
                       select new { д.СчётИд, д.Сумма, о.Вид };

        // Движения вычитываются одной выборкой и группируются по счёту в памяти.
        var свои = движения
            .ToList()
            .GroupBy(х => х.СчётИд)
            .ToDictionary(г => г.Key, г => г.ToList());

        var единицы = база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);

        var результат = new List<ДвижениеСчёта>();
        var счета = база.Счета.AsNoTracking().ToList();
        var поРодителю = счета.ToLookup(q => q.РодительИд);
        var поПорядку = new List<Счёт>();

        // Порядок показа: сначала порядок счёта, потом название.
        void Обойти(Guid? родитель)
        {
            foreach (var счёт in поРодителю[родитель].OrderBy(с => с.Порядок).ThenBy(с => с.Название))
            {
                // Groups are left out of the result but still descended into, so their accounts
                // appear. Children follow their parent.
                if (!счёт.ЭтоГруппа)
                {
                    поПорядку.Add(счёт);
                }
                Обойти(счёт.Ид);
            }
        }
        // Only accounts reachable from a null parent are listed.
        Обойти(null);

        foreach (var счёт in поПорядку)
        {
            var свои2 = свои.GetValueOrDefault(счёт.Ид) ?? [];
            // Only amounts of the matching sign count. Минус flips the sign, so +500, -200 and
            // -100 of Доход/Расход give 500 in and 300 out.
            long Плюс(Func<ВидОперации, bool> вид) => свои2.Where(х => вид(х.Вид) && х.Сумма > 0).Sum(х => х.Сумма);
            long Минус(Func<ВидОперации, bool> вид) => -свои2.Where(х => вид(х.Вид) && х.Сумма < 0).Sum(х => х.Сумма);
            bool Перевод(ВидОперации в) => в is ВидОперации.Перевод or ВидОперации.Обмен;
            bool Прочее(ВидОперации в) => в is ВидОперации.НачальныйОстаток or ВидОперации.Переоценка;
            bool ДоходИлиРасход(ВидОперации в) => в is ВидОперации.Доход or ВидОперации.Расход;

            var единица = единицы.GetValueOrDefault(счёт.ЕдиницаИд);
            var н = new ДвижениеСчёта(
                счёт.Ид,
                счёт.Название,
                счёт.РодительИд,
                счёт.Путь,
                счёт.Вид,
                счёт.Архивный,
                счёт.ЕдиницаИд,
                // Неизвестная единица — два знака после запятой и пустой символ.
                единица?.ЗнаковПослеЗапятой ?? 2,
                единица == null ? string.Empty : единица.Символ.Length > 0 ? единица.Символ : единица.Код,
                остатки.GetValueOrDefault(счёт.Ид),
                Плюс(ДоходИлиРасход),
                Плюс(Перевод),
                Плюс(Прочее),
                Минус(ДоходИлиРасход),
                Минус(Перевод),
                Минус(Прочее));
            // Архивный счёт без движений за период пропускаем.
            if (!н.Пусто || !счёт.Архивный)
            {
                результат.Add(н);
            }
        }
        return результат;
    }

    /// <summary>Обороты по счетам за несколько отрезков — одной выборкой.</summary>
    /// <remarks>
    /// Движения вычитываются один раз за весь охват отрезков, дальше — сложение в памяти:
    /// для каждого счёта и каждого отрезка отдельно пришедшее и ушедшее.
    /// </remarks>
    public Dictionary<Guid, Оборот[]> Обороты(IReadOnlyList<(DateOnly От, DateOnly До)> отрезки)
    {
        var результат = new Dictionary<Guid, Оборот[]>();
        // Min and Max below throw on an empty sequence, so no ranges means an empty result.
        if (отрезки.Count == 0)
        {
            return результат;
        }
        // One query covers the earliest start to the latest end. Movements in gaps between ranges
        // are read too but land in no range.
        var от = отрезки.Min(о => о.От);
        var до = отрезки.Max(о => о.До);
        var движения = from д in база.Движения.AsNoTracking()
                       join о in база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                       where о.Подтверждена && о.Дата >= от && о.Дата <= до
                       select new { д.СчётИд, д.Сумма, о.Дата };
        foreach (var личное in движения.ToList())
        {
            // Zero amounts are skipped so they neither create an entry nor touch a range.
            if (личное.Сумма == 0)
            {
                continue;
            }
            if (!результат.TryGetValue(личное.СчётИд, out var строки))
            {
                // An entry is created before range matching, so a movement that falls only in a
                // gap still yields an entry of default rows.
                результат[личное.СчётИд] = строки = new Оборот[отрезки.Count];
            }
            // A movement counts in every range containing its date, so overlapping ranges each get
            // it.
            for (var и = 0; и < отрезки.Count; и++)
            {
                if (личное.Дата >= отрезки[и].От && личное.Дата <= отрезки[и].До)
                {
                    // Outgoing amounts are stored positive: -300 adds 300 to Ушло.
                    строки[и] = личное.Сумма > 0
                        ? строки[и] with { Пришло = строки[и].Пришло + личное.Сумма }
                        : строки[и] with { Ушло = строки[и].Ушло - личное.Сумма };
                }
            }
        }
        return результат;
    }
}
