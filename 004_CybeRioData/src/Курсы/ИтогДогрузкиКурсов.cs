using CybeRio.Data.Повторения;

namespace CybeRio.Data.Курсы;

/// <summary>
/// Итог догрузки пропущенных курсов — чем кончилась операция: что записали, что прошло без курса и в
/// чём беда; <see cref="Сообщение"/> отдают в панель как готовую сводку.
/// </summary>
/// <param name="Загружено">
/// Обозначения тех пропущенных валют, по которым курсы получены и записаны, — в порядке списка
/// пропусков; пуст, когда записывать нечего или база закрылась до конца загрузки.
/// </param>
/// <param name="Курсов">
/// Сколько курсов (одна валюта за одну дату) записано за эту догрузку прямо сейчас — без учёта
/// записи в другом процессе.
/// </param>
/// <param name="Беды">
/// В чём загрузка осталась неполна — в порядке пропусков; пусто, когда устранено всё, что было,
/// либо записывать было нечего.
/// </param>
public sealed record ИтогДогрузкиКурсов(
    IReadOnlyList<string> Загружено,
    int Курсов,
    IReadOnlyList<string> Беды)
{
    /// <summary>Записан ли в этот прогон хоть один курс, то есть стоит ли перерисовывать ряды.</summary>
    public bool ЕстьЗаписанное => !БазаЗакрыта && Загружено.Count > 0;

    /// <summary>
    /// База успела закрыться во время загрузки: писать стало некуда, тогда даже о пропусках говорить
    /// не о чем.
    /// </summary>
    public bool БазаЗакрыта { get; init; }

    /// <summary>Готовые строки со сводкой для панели: что записали, чего не хватает и что с этим сделать.</summary>
    public string Сообщение
    {
        get
        {
            // Checked first, so rates or problems collected before the database closed are never
            // reported.
            if (БазаЗакрыта)
                return "Загрузка курсов прервана: база закрыта.";

            // Nothing loaded and no problems means no rates were missing.
            if (Загружено.Count == 0 && Беды.Count == 0)
                return "Загружать нечего: курсы на эти даты уже есть.";

            // Stays "" when nothing was loaded, because the switch below relies on that exact
            // empty value.
            var строки = Загружено.Count == 0
                ? ""
                : $"Загружены курсы {string.Join(", ", Загружено)}: {Курсов} "
                    + $"{Расписание.Склонить(Курсов, "курс", "курса", "курсов")}, итоги пересчитаны.";

            // An empty summary line matches the "" pattern, so the problems are joined alone and
            // the message never starts with a stray space.
            return (Беды.Count, строки) switch
            {
                (0, var _) => строки,
                (_, "") => string.Join(" ", ИтогОбновленияКурсов.СвестиБеды(Беды)),
                _ => строки + " " + string.Join(" ", ИтогОбновленияКурсов.СвестиБеды(Беды)),
            };
        }
    }
}
