using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Месяц отдельного проекта — строка таблицы разбивки по месяцам.</summary>
public sealed record МесяцПроекта(
    DateOnly Начало, long Расход, long Доход, int Записей,
    long ДалиВДолг = 0, long Вернули = 0)
{
    /// <summary>
    /// Lending lowers the net and repayment raises it; e.g. 5000 income, 3000 spent, 1000 lent and
    /// 500 repaid give 1500.
    /// </summary>
    public long Итог => Доход - Расход - ДалиВДолг + Вернули;
}

/// <summary>Веха проекта — отдельная операция внутри проекта.</summary>
public sealed record ВехаПроекта(
    Guid ОперацияИд, DateOnly Дата, long Сумма, bool Доход,
    string? Статья, string? Примечание, bool СуммаУточняется, bool БезКурса);
