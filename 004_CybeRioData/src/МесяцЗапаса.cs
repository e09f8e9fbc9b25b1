using CybeRio.Core;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Состояние запаса в конце месяца.</summary>
public sealed record МесяцЗапаса(
    int Год,
    int Месяц,
    long Остаток,
    long ВЦенах,
    long ЗаМесяц)
{
    /// <summary>Порядковый ключ месяца внутри ряда — чтобы считать промежутки по нему одной арифметикой.</summary>
    public int Ключ => Год * 12 + Месяц - 1;

    /// <summary>Остаток, делённый на средний обычный месяц, — на сколько месяцев его хватило бы.</summary>
    public decimal? ОбычныхМесяцев =>
        ОбычныйМесяц is { } обычный && обычный > 0 && Остаток > 0
            ? (decimal)Остаток / обычный
            : null;

    /// <summary>Средний обычный месяц, если он известен.</summary>
    public long? ОбычныйМесяц { get; init; }
}

/// <summary>Спад запаса от вершины до дна.</summary>
public sealed record СпадЗапаса(
    int ГодВершины,
    int МесяцВершины,
    int ГодДна,
    int МесяцДна,
    long Вершина,
    long Дно)
{
    /// <summary>Доля, на которую дно ниже вершины.</summary>
    public double Доля => Вершина > 0 ? (double)(Вершина - Math.Max(0, Дно)) / Вершина : 0;

    /// <summary>Дно ушло ниже нуля.</summary>
    public bool ДолгБольше => Дно < 0;
}
