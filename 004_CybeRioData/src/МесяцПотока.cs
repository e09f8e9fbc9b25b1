namespace CybeRio.Data;

/// <summary>Доходы и расходы за календарный месяц.</summary>
public sealed record МесяцПотока(
    DateOnly Начало,
    DateOnly Конец,
    long Доход,
    long Расход,
    int ЗаписейДохода,
    int ЗаписейРасхода)
{
    /// <summary>Осталось в месяце (может быть отрицательным).</summary>
    public long Осталось => Доход - Расход;

    /// <summary>Нет записей в месяце.</summary>
    public bool Пусто => ЗаписейДохода == 0 && ЗаписейРасхода == 0;
}

/// <summary>Сводка доходов и расходов по месяцам.</summary>
public sealed record ПотокДенег(
    IReadOnlyList<МесяцПотока> Месяцы,
    int ЗаписейБезКурса,
    int НеУчитываетсяЗаписей = 0,
    long НеУчитываетсяДохода = 0,
    long НеУчитываетсяРасхода = 0);
