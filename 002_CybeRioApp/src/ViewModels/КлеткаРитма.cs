using System;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Модели ритма: записи без обращений к базе.
/// </summary>
public sealed record КлеткаРитма(DateOnly Дата, СостояниеКлетки Состояние, int Ступень,
    bool Крупный, bool ВОтрезке, bool Сегодня = false);

public sealed record ПереходРитма(ТипСтатьи Тип, Отрезок Дни,
    Guid? СтатьяИд, Guid? СчётИд, Guid? УчастникИд);

public sealed record СтрокаЛегенды(СостояниеКлетки Состояние, int Ступень, bool Крупный,
    ЧтоВРитме Что, string Подпись);

public sealed record СтолбикСводки(string Подпись, string Значение, double Пиксели,
    string Подсказка, bool Главный);

/// <summary>Фраза сводки и то, куда она ведёт: null — просто текст.</summary>
public sealed record ФразаРитма(string Текст, Отрезок? Куда = null)
{
    /// <summary>
    /// Computed from Куда on every read, so a copy made with a new Куда can never keep a stale
    /// flag.
    /// </summary>
    public bool Ведёт => Куда is not null;
}
