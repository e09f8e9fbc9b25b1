namespace CybeRio.Data;

/* Месяц примерки платежа: доход, расход, деньги, долг и капитал;
 * «Осталось» — доход за вычетом расхода. */
public sealed record МесяцПримерки(long Доход, long Расход, long Деньги, long Долг,
    long Капитал)
{
    /// <summary>
    /// This is negative when spending exceeds income, for example 5000 - 7000 = -2000.
    /// </summary>
    public long Осталось => Доход - Расход;
}

/* Итог примерки платежа; платёж и переплата есть не всегда. */
public sealed record ИтогПримерки(Guid Ид, bool Учтена, bool Прошла, int ПослеОкна,
    bool ДоОкна, long? Платёж = null, long? Переплата = null);
