/*
 * Supporting pieces for the meaning service: picking the meaning most used across accounts,
 * reading income for a date range, resolving an item's meaning through its parent chain with a
 * shared cache, rounding amounts and building goal targets. Preset name/colour/icon sets and the
 * records carrying tally inputs and results are also here.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСмыслов
{
    /// <summary>
    /// Only non-group, non-debt accounts with a meaning are counted. Rows are loaded into memory
    /// before grouping, the meaning used most often wins, and the result is null when no account
    /// qualifies.
    /// </summary>
    private Guid? СмыслЗапасов() => dbContext.Счета.AsNoTracking().Where(х => !х.ЭтоГруппа && х.СмыслИд != null && х.Вид != ВидСчёта.Долг).Select(х => х.СмыслИд).ToList().GroupBy(х => х).OrderByDescending(г => г.Count()).Select(г => г.Key).FirstOrDefault();

    private decimal ДоходЗа(DateOnly с, DateOnly по) => Посчитать(с, по).Доход;

    public static readonly DateOnly Правдоподобно = new DateOnly(1900, 1, 1);

    public static IReadOnlyList<string> ВеткиКуч { get; } = ["Из чеков", "Из выписок"];

    public static IReadOnlyList<(string Название, string Цвет, string Значок)> Стартовые { get; } =
    [
        ("Быт", "#3E6B8A", "home"),
        ("Рост и запас", "#2C7A5F", "garden"),
        ("Другие люди", "#8E6BB0", "family"),
        ("Радость", "#C9733A", "fun"),
    ];

    public static IReadOnlyList<(string Название, string Цвет, string Значок)> ПоСтупеням { get; } =
    [
        ("Быт", "#3E6B8A", "home"),
        ("Запас", "#2C7A5F", "piggy"),
        ("Близкие", "#8E6BB0", "family"),
        ("Радость", "#C9733A", "fun"),
        ("Рост", "#A08A2E", "garden"),
    ];

    public static IReadOnlyList<string> Палитра { get; } =
        ["#3E6B8A", "#2C7A5F", "#8E6BB0", "#C9733A", "#A08A2E", "#B5544A", "#4F8A9E", "#6B7F3A"];

    private static Guid? ResolveMeaning(Guid ид, int глубина, ref MeaningState state)
    {
        if (state.итог.TryGetValue(ид, out var кэш)) return кэш;
        // A missing item, or a chain deeper than 64 steps such as a parent loop would produce,
        // yields null.
        if (!state.статьи.TryGetValue(ид, out var у) || глубина > 64) return null;
        // The item's own meaning wins; otherwise it inherits the parent's resolved meaning. For
        // item A without a meaning under B with meaning M, M is cached for both.
        var итог = у.СмыслИд ?? (у.РодительИд is { } р ? ResolveMeaning(р, глубина + 1, ref state) : null);
        return state.итог[ид] = итог;
    }

    /// <summary>
    /// An absent id reads as 0, and Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5
    /// becomes 4.
    /// </summary>
    internal static long RoundedAmount(Dictionary<Guid, decimal> где, Guid ид) => (long)Math.Round(где.GetValueOrDefault(ид));

    private static ЦельВНамерении CreateGoalTarget(string почему, ref TargetHolder holder) => new(holder.цель.Название, holder.цель.Срок, 0, 0, null, почему);

    private sealed record Подсчёт(ДолиСмыслов Доли, Dictionary<Guid, decimal> Статьи, Dictionary<Guid, decimal> Поправки, Dictionary<Guid, decimal> Притоки, Dictionary<(Guid Статья, Guid? Смысл), decimal> СтатьиПоСмыслам, decimal Доход);

    private sealed record ОсноваПодсчёта(
        СлужбаКурсов Курсы,
        List<Смысл> Смыслы,
        IReadOnlyDictionary<Guid, Guid?> СмыслСтатьи,
        HashSet<Guid> СтатьиКуч,
        HashSet<Guid> Расходные,
        HashSet<Guid> Доходные,
        Dictionary<Guid, (Guid? РодительИд, ВидСчёта Вид)> Счета,
        Dictionary<Guid, (string Название, ТипСтатьи Тип)> Статьи);

    private sealed partial record СтрокаПодсчёта(Guid Ид, DateOnly Дата, ВидОперации Вид, Guid СтатьяИд, long Сумма, Guid? СмыслИд, Guid? ЕдиницаИд);
}
