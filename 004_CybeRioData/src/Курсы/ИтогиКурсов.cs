using CybeRio.Data.Повторения;

namespace CybeRio.Data.Курсы;

/// <summary>Итог загрузки курса одной единицы за период: удалось ли, курсы по датам и сводка для человека.</summary>
/// <param name="Удалось">Курсы получены; иначе <see cref="Сообщение"/> говорит, что не так.</param>
/// <param name="Курсы">Курс за одну единицу в базовой, по датам по возрастанию.</param>
/// <param name="Сообщение">Готовая сводка для панели.</param>
public sealed record ИтогЗагрузкиКурсов(bool Удалось, IReadOnlyList<(DateOnly Дата, decimal Курс)> Курсы, string Сообщение)
{
    /// <summary>Неудача с объяснением.</summary>
    public static ИтогЗагрузкиКурсов Беда(string сообщение) => new(false, Array.Empty<(DateOnly, decimal)>(), сообщение);
}

/// <summary>Итог обновления курсов всей базы одним прогоном.</summary>
/// <param name="Проверено">Сколько единиц можно загружать с сайта.</param>
/// <param name="Обновлено">У скольких единиц курсы записаны.</param>
/// <param name="Добавлено">Сколько курсов (единица за дату) записано.</param>
/// <param name="Беды">Что не получилось, строками «КОД: что случилось».</param>
public sealed record ИтогОбновленияКурсов(int Проверено, int Обновлено, int Добавлено, IReadOnlyList<string> Беды)
{
    /// <summary>База закрылась во время обновления.</summary>
    public bool БазаЗакрыта { get; init; }

    /// <summary>Записан ли хоть один курс.</summary>
    public bool ЕстьЗаписанное => !БазаЗакрыта && Обновлено > 0;

    /// <summary>Сводка для панели.</summary>
    public string Сообщение
    {
        get
        {
            if (БазаЗакрыта)
                return "Обновление курсов прервано: база закрыта.";
            if (Обновлено == 0 && Беды.Count == 0)
                return Проверено == 0 ? "Единиц, чей курс берётся с сайта, в базе нет." : "Курсы свежие: обновлять нечего.";
            string строки = Обновлено == 0 ? "" : $"Обновлены курсы {Обновлено} из {Проверено}: {Добавлено} "
                + $"{Расписание.Склонить(Добавлено, "курс", "курса", "курсов")}.";
            return string.Join(" ", new[] { строки }.Concat(СвестиБеды(Беды)).Where(с => с.Length > 0));
        }
    }

    /// <summary>Сводит одинаковые беды разных единиц в одну строку: «USD, EUR: нет связи».</summary>
    public static IEnumerable<string> СвестиБеды(IReadOnlyList<string> беды) =>
        беды.Select(б => б.IndexOf(": ", StringComparison.Ordinal) is var м and > 0 ? (Код: б[..м], Текст: б[(м + 2)..]) : (Код: "", Текст: б))
            .GroupBy(б => б.Текст)
            .Select(г => г.Key.Length > 0 && г.All(б => б.Код.Length > 0)
                ? string.Join(", ", г.Select(б => б.Код)) + ": " + г.Key
                : string.Join(" ", г.Select(б => б.Код.Length > 0 ? б.Код + ": " + б.Текст : б.Текст).Distinct()));
}
