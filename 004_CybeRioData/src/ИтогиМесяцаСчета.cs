using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Движение записи за месяц: запись, её вид и дата, счёт, сумма и единица.</summary>
public sealed record MovementRow<TИд, TВид, TДата, TСчёт, TСумма, TЕдиница>(
    TИд Ид, TВид Вид, TДата Дата, TСчёт СчётИд, TСумма Сумма, TЕдиница ЕдиницаИд);

public sealed partial class СлужбаИтоговМесяца
{
    private sealed partial class PeriodAccountFilter
    {
        /// <summary>Движение по открытому счёту: деньги, в итогах.</summary>
        internal bool IsOpenAccountOperation(MovementRow<Guid, ВидОперации, DateOnly, Guid, long, Guid> д) =>
            счета.TryGetValue(д.СчётИд, out var с) && с.Вид == ВидСчёта.Деньги && !с.ВнеИтогов;

        /// <summary>Движение по закрытому счёту: вложение, имущество или долг.</summary>
        internal bool IsClosedAccountOperation(MovementRow<Guid, ВидОперации, DateOnly, Guid, long, Guid> д) =>
            счета.TryGetValue(д.СчётИд, out var с) && с.Вид != ВидСчёта.Деньги;

        internal (Guid СчётИд, ВидСчёта Вид) GetAccountKey(MovementRow<Guid, ВидОперации, DateOnly, Guid, long, Guid> д) =>
            (д.СчётИд, счета[д.СчётИд].Вид);

        /// <summary>Суммы по счетам — доли потока с названиями счетов, крупные первыми, без нулевых.</summary>
        internal IReadOnlyList<ДоляПотока> BuildShares(Dictionary<Guid, decimal> суммы) =>
            суммы.Select(п => new ДоляПотока(счета.TryGetValue(п.Key, out var с) ? с.Название : "?", Деньги.ДоМинорной(п.Value)))
                .Where(д => д.Сумма != 0).OrderByDescending(д => д.Сумма).ToList();
    }
}
