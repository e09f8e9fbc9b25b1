/*
 * Holds a fixed catalogue of pet species and answers lookups on it by species code. Все is the
 * single source. ПоКоду indexes it by code, and Найти turns any code, including null or an unknown
 * one, into a species by falling back to the «другое» entry. Both Сколько and Сроки start from
 * Найти. Сроки picks reminder templates by the exact species code first and only then by the
 * species' group, so a few species override their group's list. Group names are string constants
 * that serve both as display text and as switch keys.
 */
using CybeRio.Core.Сущности;
using CybeRio.Data.Повторения;

namespace CybeRio.Data;

/// <summary>Вид питомца: код, название, группа, окрас и признак того, что корм меряется в граммах.
/// Группой — питомцев этого вида обычно держат несколько.</summary>
public sealed record ВидПитомца(string Код, string Название, string Группа, string Окрас,
    bool ВГраммах, bool Группой = false);

/// <summary>
/// Справочник видов питомцев: по коду вида отдаёт имя, цвет, группу и сроки,
/// которые разумно предложить владельцу этого вида. Код «другое» — когда вида нет в
/// списке: тогда и группа, и сроки общие.
/// </summary>
public static class ВидыПитомцев
{
    /// <summary>
    /// Each constant is both the label stored in ВидПитомца.Группа and the key the group switch in
    /// Сроки matches on, so renaming one changes both at once. Группы fixes their display order,
    /// and ВГруппе compares against them by exact, case-sensitive string equality.
    /// </summary>
    public const string КошкиИСобаки = "Кошки и собаки";
    public const string Грызуны = "Грызуны и мелкие";
    public const string Птицы = "Птицы";
    public const string Водные = "Рыбы и водные";
    public const string Рептилии = "Рептилии";
    public const string Экзотика = "Экзотика";
    public const string Подворье = "Подворье";
    public const string Другое = "Другое";

    /// <summary>Порядок групп в списке видов.</summary>
    public static readonly IReadOnlyList<string> Группы =
    [
        КошкиИСобаки, Грызуны, Птицы, Водные, Рептилии, Экзотика, Подворье, Другое,
    ];

    /// <summary>Все виды — два вида не могут делить код, поэтому индекс по нему строится сразу.</summary>
    public static readonly IReadOnlyList<ВидПитомца> Все =
    [
        new("кошка", "Кошка", КошкиИСобаки, "#9AA0A6", false),
        new("собака", "Собака", КошкиИСобаки, "#C98B4E", false),
        new("хомяк", "Хомяк", Грызуны, "#D9A066", true),
        new("крыса", "Крыса", Грызуны, "#B8B0A8", true),
        new("мышь", "Мышь", Грызуны, "#C9C2BA", true),
        new("свинка", "Морская свинка", Грызуны, "#D2A679", true),
        new("шиншилла", "Шиншилла", Грызуны, "#A7A9AC", true),
        new("дегу", "Дегу", Грызуны, "#8B6B4A", true),
        new("кролик", "Кролик", Грызуны, "#D8D2C8", false),
        new("хорёк", "Хорёк", Грызуны, "#B89C7A", true),
        new("ёж", "Ёж", Грызуны, "#8C7B6B", true),
        new("попугай", "Волнистый попугай", Птицы, "#7CC36B", true),
        new("корелла", "Корелла", Птицы, "#C9C3B5", true),
        new("неразлучники", "Неразлучники", Птицы, "#7BC07A", true, true),
        new("попугай-крупный", "Крупный попугай (жако, ара)", Птицы, "#9AA5B1", true),
        new("канарейка", "Канарейка", Птицы, "#F2D24B", true),
        new("амадины", "Амадины", Птицы, "#B79C82", true, true),
        new("голуби", "Голуби", Птицы, "#9CA3AF", true, true),
        new("рыбки", "Аквариумные рыбки", Водные, "#5BA4C9", true, true),
        new("золотая-рыбка", "Золотая рыбка", Водные, "#F0A030", true),
        new("креветки", "Креветки", Водные, "#E07B5A", true, true),
        new("аксолотль", "Аксолотль", Водные, "#F2B6C1", true),
        new("черепаха", "Черепаха сухопутная", Рептилии, "#9A8A5A", true),
        new("черепаха-водная", "Черепаха водная", Рептилии, "#5E7D4A", true),
        new("змея", "Змея", Рептилии, "#C2783E", true),
        new("геккон", "Геккон", Рептилии, "#E8C35A", true),
        new("агама", "Агама", Рептилии, "#B89A6A", true),
        new("игуана", "Игуана", Рептилии, "#6E9E5A", true),
        new("хамелеон", "Хамелеон", Рептилии, "#7DB26A", true),
        new("паук", "Паук-птицеед", Экзотика, "#5A4636", true),
        new("улитка", "Улитка ахатина", Экзотика, "#B88A5A", true),
        new("богомол", "Богомол", Экзотика, "#8DBF5A", true),
        new("палочник", "Палочник", Экзотика, "#9A8A5A", true),
        new("тараканы", "Мадагаскарские тараканы", Экзотика, "#7A4E2E", true, true),
        new("муравьи", "Муравьиная ферма", Экзотика, "#8A5A3A", true, true),
        new("лягушка", "Лягушка", Экзотика, "#6FAF5A", true),
        new("лошадь", "Лошадь", Подворье, "#8B5A3C", false),
        new("пони", "Пони", Подворье, "#A57A52", false),
        new("осёл", "Осёл", Подворье, "#8E8A84", false),
        new("корова", "Корова", Подворье, "#F0EBE3", false),
        new("коза", "Коза", Подворье, "#E8E2D6", false),
        new("овцы", "Овцы", Подворье, "#EDE6DA", false, true),
        new("свинья", "Свинья", Подворье, "#E8B4A8", false),
        new("куры", "Куры", Подворье, "#F6F1E7", false, true),
        new("утки", "Утки", Подворье, "#F2EFE8", false, true),
        new("гуси", "Гуси", Подворье, "#F4F2EC", false, true),
        new("индейки", "Индейки", Подворье, "#5A4A3A", false, true),
        new("перепела", "Перепела", Подворье, "#8A6E4E", true, true),
        new("пчёлы", "Пчёлы (ульи)", Подворье, "#E8B83A", false, true),
        new("бык", "Бык", Подворье, "#6B4A36", false),
        new("кролики", "Кролики (на мясо)", Подворье, "#D8D2C8", false, true),
        new("нутрии", "Нутрии", Подворье, "#7A5A3E", false, true),
        new("олени", "Олени", Подворье, "#A0703E", false, true),
        new("рыба-пруд", "Рыба в пруду или садке (карп, форель, осётр)", Подворье, "#7A8F9E", false, true),
        new("раки", "Раки", Подворье, "#B5553A", true, true),
        new("креветки-ферма", "Креветки на ферме", Подворье, "#E07B5A", true, true),
        new("другое", "Другое", Другое, "#B0A898", false),
    ];

    /// <summary>
    /// Static initializers run in declaration order, so this line must stay below Все, or Все would
    /// still be null here. ToDictionary throws on a repeated Код, which would make the whole class
    /// fail on first use. Keys use the default ordinal comparer, so «Кошка» with a capital letter
    /// is not found and Найти falls back to «другое». Найти also indexes «другое» directly, so that
    /// entry must stay in Все.
    /// </summary>
    private static readonly Dictionary<string, ВидПитомца> ПоКоду = Все.ToDictionary(в => в.Код);

    /// <summary>Вид по коду; не нашёл — «другое» с общими сроками.</summary>
    public static ВидПитомца Найти(string? код)
        => код != null && ПоКоду.TryGetValue(код, out var в) ? в : ПоКоду["другое"];

    /// <summary>Виды одной группы — в порядке справочника.</summary>
    public static IEnumerable<ВидПитомца> ВГруппе(string группа)
        => Все.Where(в => в.Группа == группа);

    /// <summary>«3 рыбки», «5 креветок», «2 улья», «4 головы» — число питомцев вместе со словом.</summary>
    public static string Сколько(string код, int n)
    {
        // Resolving through Найти first means a null or unknown code becomes «другое» and lands on
        // the default arm. The tuple holds three word forms in the order of Склонить's parameters,
        // named after the counts one, two and five. For example, Сколько("раки", 3) picks ("рак",
        // "рака", "раков"). «попугай-крупный» is not among the bird codes, so it counts in
        // «голова» forms, like «лошадь».
        var (од, два, пять) = Найти(код).Код switch
        {
            "рыбки" or "золотая-рыбка" => ("рыбка", "рыбки", "рыбок"),
            "креветки" or "креветки-ферма" => ("креветка", "креветки", "креветок"),
            "рыба-пруд" => ("рыба", "рыбы", "рыб"),
            "раки" => ("рак", "рака", "раков"),
            "пчёлы" => ("улей", "улья", "ульев"),
            "тараканы" or "муравьи" => ("штука", "штуки", "штук"),
            "голуби" or "канарейка" or "амадины" or "попугай" or "корелла" or "неразлучники" => ("птица", "птицы", "птиц"),
            _ => ("голова", "головы", "голов"),
        };
        // n goes into the text unchanged, so zero or a negative count is printed as is, and only
        // the choice among the three word forms is left to Склонить.
        return $"{n} {Расписание.Склонить(n, од, два, пять)}";
    }

    /// <summary>Сроки вида: для некоторых видов — свои, а иначе — по группе.</summary>
    public static IReadOnlyList<ШаблонСрока> Сроки(string? код)
    {
        // Найти turns null or an unknown code into «другое», whose group is Другое. Such input
        // therefore skips every code arm and reaches the last group arm, getting a single
        // unchecked vet visit every 12 months.
        var в = Найти(код);
        // Code arms are tested before the group fallback, so they override the group. «кролик» and
        // «хорёк» sit in Грызуны but get vaccination, vet visit, bedding and claws instead of the
        // two rodent templates, while «кролики» and «нутрии» from Подворье share that same list.
        // Each template here sets exactly one of months or days, and ЗаДней derives the lead time
        // from the days alone. For example, bird «Купить корм» every 42 days gives Заранее(42) =
        // 7, and any month-based template gives 14. Each call builds new lists from the collection
        // expressions.
        return в.Код switch
        {
            "кролик" or "нутрии" or "хорёк" or "кролики" =>
            [
                new("Прививка", ВидСрока.Прививка, 12, null),
                new("Осмотр у ветеринара", ВидСрока.ВетВизит, 12, null),
                new("Подстилка", ВидСрока.Уход, null, 7, false),
                new("Когти", ВидСрока.Уход, null, 30, false),
            ],
            "лошадь" or "пони" or "осёл" =>
            [
                new("Прививка", ВидСрока.Прививка, 12, null),
                new("Расчистка копыт", ВидСрока.Уход, 2, null),
                new("От глистов", ВидСрока.Обработка, 3, null),
                new("Осмотр у ветеринара", ВидСрока.ВетВизит, 12, null),
                new("Зубы — осмотр", ВидСрока.ВетВизит, 12, null, false),
            ],
            "пчёлы" =>
            [
                new("Осмотр ульев", ВидСрока.ВетВизит, 1, null),
                new("Обработка от клеща", ВидСрока.Обработка, 6, null),
            ],
            "раки" or "рыба-пруд" or "креветки-ферма" =>
            [
                new("Анализ воды", ВидСрока.Уход, null, 30),
                new("Купить корм", ВидСрока.Уход, null, 30, false),
                new("Чистка пруда или садка", ВидСрока.Уход, 12, null, false),
            ],
            _ => в.Группа switch
            {
                КошкиИСобаки =>
                [
                    new("Прививка комплексная", ВидСрока.Прививка, 12, null),
                    new("Прививка от бешенства", ВидСрока.Прививка, 12, null),
                    new("От клещей и блох", ВидСрока.Обработка, null, 30),
                    new("От глистов", ВидСрока.Обработка, 3, null),
                    new("Осмотр у ветеринара", ВидСрока.ВетВизит, 12, null),
                    new("Когти", ВидСрока.Уход, null, 30, false),
                ],
                Грызуны =>
                [
                    new("Подстилка", ВидСрока.Уход, null, 7, false),
                    new("Осмотр зубов и когтей", ВидСрока.ВетВизит, 6, null),
                ],
                Птицы =>
                [
                    new("Осмотр у орнитолога", ВидСрока.ВетВизит, 12, null),
                    new("Уборка клетки", ВидСрока.Уход, null, 7, false),
                    new("Купить корм", ВидСрока.Уход, null, 42, false),
                ],
                Водные =>
                [
                    new("Подмена воды", ВидСрока.Уход, null, 7),
                    new("Чистка фильтра", ВидСрока.Уход, null, 30),
                    new("Анализ воды", ВидСрока.Уход, null, 30, false),
                ],
                Рептилии =>
                [
                    new("Замена УФ-лампы", ВидСрока.Уход, 6, null),
                    new("Уборка террариума", ВидСрока.Уход, null, 30),
                    new("Кормление", ВидСрока.Уход, null, 7, false),
                    new("Осмотр у герпетолога", ВидСрока.ВетВизит, 12, null, false),
                ],
                Экзотика =>
                [
                    new("Уборка террариума", ВидСрока.Уход, null, 30),
                    new("Кормление", ВидСрока.Уход, null, 7, false),
                ],
                Подворье =>
                [
                    new("Вакцинация", ВидСрока.Прививка, 12, null),
                    new("Обработка помещения", ВидСрока.Обработка, 3, null),
                    new("От глистов", ВидСрока.Обработка, 6, null, false),
                ],
                _ => [new("Осмотр у ветеринара", ВидСрока.ВетВизит, 12, null, false)],
            },
        };
    }
}
