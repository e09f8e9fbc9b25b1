using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Стоимость содержания человека — «Люди» на дашборде по <c>ConsumerLinks</c>.</summary>
/// <param name="С">Начало окна.</param>
/// <param name="По">Конец окна.</param>
/// <param name="Траты">Сумма расходных потребителей (<c>Присутствие.Расход</c>: Общий, Разово…).</param>
/// <param name="ПоСтатьям">Разбивка по статьям расхода, по убыванию.</param>
/// <param name="ОбщееНаВсех">Расход с <c>У = null</c> — общий, без «на кого-то».</param>
/// <param name="СРождения">С <c>РождениеУчастника</c>: РебёнокС1..С3, Новый питомец.</param>
/// <param name="ГодНазад">Год до <paramref name="По"/> — чтобы видеть тренд.</param>
/// <param name="ПерваяЗапись">Первая запись, если она позже начала окна.</param>
public sealed record СтоимостьЧеловека(
    DateOnly С, DateOnly По, long Траты,
    IReadOnlyList<СтатьяТратМашины> ПоСтатьям,
    long ОбщееНаВсех, long СРождения, long ГодНазад,
    DateOnly? ПерваяЗапись = null)
{
    /// <summary>Дней в окне, считая от первой записи, если она позже начала, — но не меньше месяца.</summary>
    public int Дней => Math.Max(30, По.DayNumber
        - (ПерваяЗапись is { } п && п > С ? п : С).DayNumber + 1);

    /// <summary>В месяц, пересчитанное из окна; окно не длиннее месяца даёт траты как есть.</summary>
    public long ВМесяц => Траты == 0 ? 0
        : Дней > 30 ? (long)Math.Round(Траты * 30.4m / Дней, MidpointRounding.AwayFromZero)
        : Траты;
}
