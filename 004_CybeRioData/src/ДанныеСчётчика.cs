using CybeRio.Core.Сущности;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CybeRio.Data;

public sealed record ДанныеСчётчика(string Название, ВидСчётчика Вид, Guid? ЕдиницаИзмеренияИд = null, Guid? СтатьяИд = null,
    int Знаков = 3, string? Номер = null, DateOnly? ДатаПоверки = null,
    int? ПередаватьС = null, int? ПередаватьПо = null, string? Примечание = null, int Зон = 1, int? Разрядов = null);

/// <summary>Один месяц по сведённому ряду учёта: расход, начислено и (когда сошлось) тариф.</summary>
public sealed record МесяцСчётчика(DateOnly Месяц, decimal? Расход, decimal? ВКвитанции, long Начислено)
{
    /// <summary>Тариф месяца - начислено ÷ объём по квитанции. Только когда он есть и положителен.</summary>
    public decimal? Тариф => ВКвитанции is > 0 and var р ? (decimal)Начислено / р : null;
}

public sealed record РазборСчётчика(Guid СчётчикИд, ПоказаниеСчётчика? Последнее, IReadOnlyList<ПоказаниеСчётчика> Показания,
    IReadOnlyList<МесяцСчётчика> ПоМесяцам, СостояниеПередачи Передача, int? ДнейДоПоверки)
{
    public int? Разрядов { get; init; }

    /// <summary>Средний расход по последним шести месяцам, когда учёт был, и только они.</summary>
    public decimal? Средний
    {
        get
        {
            // Months without recorded consumption are skipped before the last six are taken, so
            // gaps neither count nor shift the window. Fewer than six are averaged as they are.
            var список = ПоМесяцам.Where(м => м.Расход is not null).Select(м => м.Расход!.Value).TakeLast(6).ToList();
            // An empty list yields null, since Average throws on no elements.
            return список.Count == 0
                ? null
                : список.Average();
        }
    }
}
