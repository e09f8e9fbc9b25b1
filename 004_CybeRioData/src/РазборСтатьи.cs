using CybeRio.Core;

namespace CybeRio.Data;

// Расширенный разбор одной статьи (или тега) за период.
public sealed record РазборСтатьи(
    ЧтоПодЛупой Что,
    Guid СтатьяИд,
    string Название,
    ТипСтатьи Тип,
    DateOnly С,
    DateOnly По,
    int Месяцев,
    long Всего,
    long ВсегоПоТипу,
    int Записей,
    IReadOnlyList<МесяцРазбора> ПоМесяцам,
    IReadOnlyList<ДоляРазбора> Дети,
    IReadOnlyList<ДоляРазбора> Места,
    IReadOnlyList<ДоляРазбора> Участники,
    IReadOnlyList<ДоляРазбора> Теги,
    IReadOnlyList<ДоляРазбора> ПоДнямНедели,
    IReadOnlyList<КрупнаяЗапись> Крупнейшие,
    long ВсегоГодНазад,
    bool ЕстьГодНазад)
{
    // Доля этой статьи в своём типе (расход/доход) — сколько вообще от категории.
    public double Доля => ВсегоПоТипу > 0 ? (double)Всего / ВсегоПоТипу : 0;

    // В скольких месяцах была хоть одна запись — чтобы средние считались по активному
    // периоду, а не по нулю.
    public int МесяцевСДанными => ПоМесяцам.Count(м => м.Записей > 0);

    /// <summary>
    /// Integer division over active months only, so the remainder is dropped: 1000 across 3 months
    /// with entries gives 333. Zero when no month has entries.
    /// </summary>
    public long ВМесяц => МесяцевСДанными > 0 ? Всего / МесяцевСДанными : 0;

    /// <summary>
    /// Also truncates, and is zero when there are no entries.
    /// </summary>
    public long СреднийЧек => Записей > 0 ? Всего / Записей : 0;

    /// <summary>
    /// Kept as double so 7 entries over 2 active months gives 3.5.
    /// </summary>
    public double ЗаписейВМесяц => МесяцевСДанными > 0 ? (double)Записей / МесяцевСДанными : 0;
}
