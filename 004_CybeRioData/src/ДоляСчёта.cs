using System;
using System.Collections.Generic;
using System.Linq;

using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Доля одного своего счёта в капитале: в его валюте, в основной и доля в общем составе.</summary>
/// <param name="Своё">Остаток своего, в единице счёта.</param>
/// <param name="ВБазовой">В валюте учёта; без цены за единицу — нет.</param>
public sealed record ДоляСчёта(Guid Ид, string Название, string Путь, ВидСчёта Вид, long Своё, string Единица, int Знаков, long? ВБазовой)
{
    /// <summary>Без цены за единицу — в валюте учёта счёт не посчитан.</summary>
    public bool БезЦены => ВБазовой is null;

    /// <summary>Счёт не в своей валюте — пересчитан.</summary>
    public bool Пересчитан => !Своя;

    /// <summary>
    /// Not a positional parameter, so it stays false unless set in an object initializer. A share
    /// built without it then reports Пересчитан as true. It still takes part in record equality,
    /// and a with-expression keeps its value unless reassigned.
    /// </summary>
    public bool Своя { get; init; }
}

/// <summary>Доля вида счёта в капитале.</summary>
public sealed record ДоляВида(ВидСчёта Вид, long Сумма, int Счетов);

/// <summary>Состав своих денег: по видам, по счетам и их точная сумма.</summary>
public sealed record СрезКапитала(DateOnly Дата, long Всего, IReadOnlyList<ДоляВида> ПоВидам, IReadOnlyList<ДоляСчёта> Счета)
{
    /// <summary>Сумма без округления.</summary>
    public decimal Точно { get; init; }

    /// <summary>На сколько сумма может разойтись с <see cref="Точно"/>.</summary>
    public long Запас { get; init; }

    /// <summary>Счета без цены за единицу.</summary>
    public IReadOnlyList<ДоляСчёта> БезЦены => [.. Счета.Where(с => с.БезЦены)];

    /// <summary>Сумма по виду счёта; без такого вида — ноль.</summary>
    public long ПоВиду(ВидСчёта вид) => ПоВидам.FirstOrDefault(д => д.Вид == вид)?.Сумма ?? 0;
}
