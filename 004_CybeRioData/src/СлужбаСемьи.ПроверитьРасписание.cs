/*
 * Validates and copies activity data, stores or clears a person's photo, and holds fixed reference
 * lists (colours, expense folders for parents and children, deadline templates) plus the token
 * pattern and tables used for schedule text. The photo methods first check that the person exists,
 * then add, replace or remove the single picture row keyed by that person's id and save.
 * TryAddTimes works on a shared parse state: days collected in its pending list wait for a time,
 * so a day must appear before its time.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;
namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    private static ИтогЗаписи? ПроверитьРасписание(ДанныеЗанятия д)
    {
        // A blank schedule is accepted; only non-blank text that the parser rejects gives an
        // objection on "Расписание" with the parser's own error text, and null means no objection.
        if (!string.IsNullOrWhiteSpace(д.Расписание) && РазобратьРасписание(д.Расписание, out _) == null)
            return ИтогЗаписи.Плохо(new Возражение("Расписание", РазобратьРасписаниеБеда(д.Расписание)));
        return null;
    }

    private static void ПеренестиЗанятие(ДанныеЗанятия д, ЗанятиеСемьи з)
    {
        з.Название = д.Название.Trim();
        з.Оплата = д.Оплата;
        з.Цена = д.Цена;
        // The session count is kept only for subscription payment; any other payment type sets it
        // to null, so switching away from a subscription leaves no stale count.
        з.ЗанятийВАбонементе = д.Оплата == ОплатаЗанятия.Абонемент ? д.ЗанятийВАбонементе : null;
        з.КонтактИд = д.КонтактИд;
        з.МестоИд = д.МестоИд;
        з.СтатьяИд = д.СтатьяИд;
        з.Вычет = д.Вычет;
        з.Примечание = Чисто(д.Примечание);
    }

    private static ИтогЗаписи НетТакого(Guid ид) => ИтогЗаписи.Плохо(new Возражение("ид", "Человек не найден."));
    private static ИтогЗаписи НетЗанятия(Guid ид) => ИтогЗаписи.Плохо(new Возражение("ид", "Занятие не найдено."));
    private static ИтогЗаписи НетЛекарства(Guid ид) => ИтогЗаписи.Плохо(new Возражение("ид", "Лекарство не найдено."));
    /// <summary>
    /// Null or whitespace-only text becomes null, and anything else is trimmed, e.g. "  note "
    /// gives "note".
    /// </summary>
    private static string? Чисто(string? т) => string.IsNullOrWhiteSpace(т) ? null : т.Trim();

    /// <summary>Ставит фото или убирает его (пустые байты).</summary>
    public ИтогЗаписи ПоставитьФото(Guid ид, byte[] данные, string? типСодержимого)
    {
        if (!dbContext.ЛюдиСемьи.Any(ч => ч.Ид == ид)) return НетТакого(ид);
        // The limit is 3 × 1024 × 1024 = 3,145,728 bytes; null passes this check and is handled
        // below as removal.
        if (данные != null && данные.Length > 3 * 1024 * 1024) return ИтогЗаписи.Плохо(new Возражение("данные", "Фото больше трёх мегабайт — уменьшите его."));
        var прежняя = dbContext.КартинкиЛюдей.FirstOrDefault(к => к.Ид == ид);
        // Null or empty bytes remove an existing picture; with no picture stored nothing changes,
        // yet the save still runs and success is returned.
        if (данные == null || данные.Length == 0) { if (прежняя != null) dbContext.КартинкиЛюдей.Remove(прежняя); }
        else if (прежняя == null) dbContext.КартинкиЛюдей.Add(new КартинкаЧеловека { Ид = ид, Данные = данные, ТипСодержимого = типСодержимого });
        else { прежняя.Данные = данные; прежняя.ТипСодержимого = типСодержимого; }
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Gives null when the person has no picture row.
    /// </summary>
    public byte[]? Фото(Guid ид) => dbContext.КартинкиЛюдей.AsNoTracking().Where(к => к.Ид == ид).Select(к => к.Данные).FirstOrDefault();

    /// <summary>У кого фото есть — чтобы списки не тащили байты зря.</summary>
    public HashSet<Guid> СФото() => dbContext.КартинкиЛюдей.AsNoTracking().Select(к => к.Ид).ToHashSet();

    public static IReadOnlyList<string> Цвета { get; } = ["#C27C9A", "#5F8FB4", "#7A9A55", "#C99A4A", "#8E7CC3", "#4E9A8E", "#B86B5A", "#6A7FA8"];

    /// <summary>Привычные папки для родителей.</summary>
    public static IReadOnlyList<(string Название, string Значок)> СтатьиРодителей { get; } =
    [
        ("Лекарства", "pill"), ("Врачи и анализы", "medicine"), ("Сиделка", "charity"),
        ("Средства ухода", "health"), ("Продукты и коммуналка", "cart"), ("Поездки к родителям", "taxi"),
    ];

    public static IReadOnlyList<(string Название, string Значок)> СтатьиДетей { get; } =
    [
        ("Сад и школа", "study"), ("Кружки и секции", "sport"), ("Детские вещи", "clothes"),
        ("Игрушки", "gift"), ("Репетиторы", "study"), ("Карманные деньги", "kids"),
    ];

    /// <summary>Срочные даты ребёнка.</summary>
    public static IReadOnlyList<ШаблонСрока> СрокиРебёнка { get; } =
    [
        new("Медосмотр", ВидСрока.ПроверкаЗдоровья, 12, null, true),
        new("Стоматолог", ВидСрока.ПроверкаЗдоровья, 6, null, true),
        new("Справка в бассейн", ВидСрока.СерийныйПлатёж, 6, null, false),
        new("Страховка от несчастного случая", ВидСрока.Продление, 12, null, false),
    ];

    public static IReadOnlyList<ШаблонСрока> СрокиРодителя { get; } =
    [
        new("Диспансеризация", ВидСрока.ПроверкаЗдоровья, 12, null, true),
        new("Анализы", ВидСрока.ПроверкаЗдоровья, 6, null, false),
        new("Рецепт на льготное лекарство", ВидСрока.СерийныйПлатёж, 1, null, false),
        new("Поверка тонометра", ВидСрока.ТехОбслуживание, 12, null, false),
    ];

    /// <summary>
    /// Time forms such as "16:00", "9.30" or "7-15" come first among the alternatives, so a time is
    /// matched whole rather than as two separate numbers.
    /// </summary>
    private static readonly Regex СловаРасписания = new(@"\d{1,2}[:.\-]\d{2}|\d+|[а-яё]+|[-–—]", RegexOptions.Compiled);
    /// <summary>
    /// Index 0 is Sunday, the same numbering as DayOfWeek.
    /// </summary>
    private static readonly string[] Коротко = { "вс", "пн", "вт", "ср", "чт", "пт", "сб" };
    private static readonly HashSet<string> Связки = new()
        { "в", "во", "и", "с", "со", "к", "часов", "часа", "час", "ч", "утра", "вечера", "дня",
          "неделю", "каждый", "каждую", "каждое", "каждые", "по" };

    /// <summary>
    /// Example: with Tuesday and Thursday pending, 16:00 adds (Tuesday, 16:00) and (Thursday,
    /// 16:00), then empties the pending list.
    /// </summary>
    private static bool TryAddTimes(int ч, int мин, string с, out string? беда, ref ParseState а)
    {
        беда = null;
        // Hours above 23 or minutes above 59 fail here before the state is touched, so a rejected
        // time leaves the pending days in place.
        if (ч > 23 || мин > 59) { беда = $"Время «{с}» — часы и минуты: «16:00»."; return false; }
        if (а.ждут.Count == 0) { беда = $"Время «{с}» — к какому дню? Сначала день: «вт 16:00»."; return false; }
        а.итог.AddRange(а.ждут.Select(д => (д, (TimeOnly?)new TimeOnly(ч, мин))));
        // Clearing the list means a later time applies only to days named after this one.
        а.ждут.Clear();
        return true;
    }
}
