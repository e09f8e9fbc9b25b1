/*
 * Holds seeding stage data: the record pairs a stage name with a numeric share and optional
 * detail, and the static class supplies stage-name constants plus three ordered stage lists built
 * from them.
 */
namespace CybeRio.Data.Засев;

public sealed record ХодЭтапа(string Этап, double Доля, string? Подробно = null);

public static class ЭтапыЗасева
{
    public const string Набор = "Базовый набор и разделы";

    public const string ТриМесяца = "Три месяца примеров";

    public const string Годы = "Двенадцать лет записей";
    public const string Ипотека = "Ипотека по графику";
    public const string Бюджеты = "Бюджеты прошлых лет";
    public const string Смыслы = "Смыслы — разнесено не до конца";

    /// <summary>
    /// Every list begins with Набор, and the order of entries is the order written here.
    /// </summary>
    public static IReadOnlyList<string> НовойБазы { get; } = [Набор];
    public static IReadOnlyList<string> Демо { get; } = [Набор, ТриМесяца];
    public static IReadOnlyList<string> Глубины { get; } = [Набор, Годы, Ипотека, Бюджеты, Смыслы];
}
