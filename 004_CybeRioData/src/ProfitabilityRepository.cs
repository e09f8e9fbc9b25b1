namespace CybeRio.Data;

using CybeRio.Core;

/// <summary>Сводка по ученикам: сколько их, сколько должников и долг,
///     заработок за месяц и за год, число занятий за месяц</summary>
public sealed record СводкаУчеников(int Учеников, int Должников, long Долг,
    long ЗаработаноЗаМесяц, long ЗаработаноЗаГод, int ЗанятийЗаМесяц);

/// <summary>Расчёт по ученику: число занятий, начислено, оплачено и цена занятия</summary>
public sealed record РасчётУченика(int Занятий, long НаСумму, long Оплачено, long ЦенаЗанятия)
{
    // Долг больше нуля — ученик должен, меньше нуля — оплачено вперёд
    public long Долг => НаСумму - Оплачено;
    /// <summary>
    /// Counts only whole lessons paid ahead; integer division drops the remainder. Example: paid
    /// 5000, charged 3000, price 800 gives debt -2000 and 2 lessons ahead. Zero price or no
    /// overpayment gives 0.
    /// </summary>
    public int ВпередЗанятий => Долг < 0 && ЦенаЗанятия > 0 ? (int)(-Долг / ЦенаЗанятия) : 0;
}

/// <summary>Что произведено</summary>
public sealed record ВидПродукции(string Что, string Мера, decimal Количество,
    long Стоимость, long СебестоимостьЕдиницы, long ЦенаРынка);

/// <summary>Окупается ли подворье</summary>
public sealed record ОкупаемостьПодворья(DateOnly С, DateOnly По, long Расходы,
    long Продукция, IReadOnlyList<ВидПродукции> Виды)
{
    public long Итог => Продукция - Расходы;
    /// <summary>
    /// Breaking even counts as paying off: a zero result is true.
    /// </summary>
    public bool Окупается => Итог >= 0;
}
