using System;
using System.Collections.Generic;

namespace CybeRio.Data;

// Один тег: ключ для поиска, подпись для глаза, суммы расходов и доходов,
// число записей и даты первой и последней из них.
public sealed record ТегБазы(string Ключ, string Подпись, long Потрачено, long Принесло,
                             int Записей, DateOnly Первая, DateOnly Последняя);
/// <summary>
/// One month of a tag's breakdown. Spending and income are kept apart rather than netted, so a
/// month can show both.
/// </summary>
public sealed record МесяцТега(DateOnly Начало, long Расход, long Доход, int Записей);

// Разбор одного тега: из чего он состоит, по месяцам и крупнейший расход.
public sealed record РазборТега(string Ключ, string Подпись, int Записей, long Потрачено,
                                long Принесло, DateOnly? С, DateOnly? По,
                                IReadOnlyList<МесяцТега> ПоМесяцам,
                                IReadOnlyList<ДоляРазбора> НаЧто,
                                IReadOnlyList<ДоляРазбора> ОткудаПришло,
                                IReadOnlyList<ДоляРазбора> Места,
                                IReadOnlyList<ДоляРазбора> Участники,
                                IReadOnlyList<ДоляРазбора> Рядом,
                                IReadOnlyList<КрупнаяЗапись> Крупнейшие, int БезКурса)
{
    /// <summary>
    /// Net result of the tag, positive when income exceeds spending. For example, 5000 earned and
    /// 3200 spent gives 1800, and 1000 earned against 4000 spent gives -3000.
    /// </summary>
    public long Итог => Принесло - Потрачено;
}

/// <summary>
/// Each call builds a new slice from the database for the given period, so nothing is reused
/// between calls.
/// </summary>
public sealed class СлужбаТегов
{
    private readonly КонтекстБазы _база;

    /// <summary>
    /// The service never disposes the context; its lifetime stays with the caller.
    /// </summary>
    public СлужбаТегов(КонтекстБазы база) { _база = база; }

    /// Собрать срез тегов базы за период.
    public СрезТегов Срез(DateOnly? с = null, DateOnly? по = null) => СрезТегов.Прочитать(_база, с, по);

    /// Перечень тегов базы за период.
    public IReadOnlyList<ТегБазы> Список(DateOnly? с = null, DateOnly? по = null)
        => Срез(с, по).Список();

    /// Разбор одного тега за период: по месяцам, по статьям, источникам,
    /// местам и участникам, соседние теги и крупнейшие записи.
    public РазборТега Разобрать(string тег, DateOnly? с = null, DateOnly? по = null)
        => Срез(с, по).Разобрать(тег);
}
