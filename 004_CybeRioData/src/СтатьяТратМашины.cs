using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>
/// Статья трат машины за период.
/// </summary>
public sealed record СтатьяТратМашины(Guid СтатьяИд, string? Название, long Сумма, int Записей);

/// <summary>
/// Цена, которую машина требует от хозяйства за период.
///
/// <c>Всего</c> — траты + потеря стоимости.
/// </summary>
/// <param name="ПочемуНетТрат">Почему трат нет — готовая фраза для показа. Пусто,
/// когда траты есть.</param>
/// <param name="КмТоплива">По скольким километрам посчитан расход топлива.</param>
/// <param name="КмС">Начало промежутка, за который взят путь.</param>
/// <param name="КмПо">Конец промежутка, за который взят путь.</param>
/// <param name="ВсегоЗаКм">Сумма, которая делится на километры. Пусто — берём
/// <see cref="Всего"/>.</param>
/// <param name="ПримечаниеКм">Пояснение к цене за километр.</param>
public sealed record СтоимостьМашины(
    DateOnly С,
    DateOnly По,
    string? Откуда,
    string? ПочемуНетТрат,
    long Траты,
    IReadOnlyList<СтатьяТратМашины> ПоСтатьям,
    long ПотеряСтоимости,
    long? Км,
    string? ПочемуНетКм,
    decimal? Литров,
    string? ПочемуНетРасхода,
    long? КмТоплива = null,
    DateOnly? КмС = null,
    DateOnly? КмПо = null,
    long? ВсегоЗаКм = null,
    string? ПримечаниеКм = null,
    decimal ЛитровВозвратов = 0,
    int БезЛитров = 0,
    string? СтатьиБезЛитров = null)
{
    /// <summary>
    /// Every derived price below starts from this sum. Example: spending 120000 and lost value
    /// 30000 give 150000. Over 31 days the monthly price is 150000 × 30.4 / 31 = 147096.77, rounded
    /// to 147097. Over 1500 km it is 100 per kilometre, unless ВсегоЗаКм replaces the sum. Fuel
    /// uses its own kilometres: 90 litres over 1200 km give 7.5 per hundred.
    /// </summary>
    public long Всего => Траты + ПотеряСтоимости;

    /// <summary>Дней считается включительно: с 01.05 по 31.05 — месяц.</summary>
    public int Дней => По.DayNumber - С.DayNumber + 1;

    /// <summary>
    /// Цена за месяц — на средней длине месяца в 30,4 дня, в целых копейках.
    /// </summary>
    public long ВМесяц => Дней > 0
        ? (long)Math.Round(Всего * 30.4m / Дней, MidpointRounding.AwayFromZero)
        : 0;

    /// <summary>
    /// Цена за километр: <see cref="ВсегоЗаКм"/> (или <see cref="Всего"/>), делённое
    /// на километры, в целых копейках. Пусто, когда километров нет.
    /// </summary>
    public long? НаКм => Км is > 0
        ? (long)Math.Round((ВсегоЗаКм ?? Всего) / (decimal)Км.Value, MidpointRounding.AwayFromZero)
        : null;

    /// <summary>
    /// Литров топлива на сто километров, один знак после запятой. Посчитано только
    /// когда есть и литры, и километры, по которым они сожжены, — иначе пусто.
    /// </summary>
    public decimal? НаСтоКм => Литров is > 0 && КмТоплива is > 0
        ? Math.Round(Литров.Value / КмТоплива.Value * 100, 1)
        : null;
}
