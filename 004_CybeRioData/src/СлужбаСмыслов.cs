using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Смыслы трат: сам набор, разметка статей, счетов и строк разбиения и доли смыслов за период.
/// </summary>
public sealed partial class СлужбаСмыслов
{
    /// <summary>Сколько смыслов позволяем себе завести.</summary>
    public const int Наибольшее = 6;

    private КонтекстБазы dbContext;

    private ОсноваПодсчёта? _основа;
    private readonly Dictionary<(DateOnly с, DateOnly по), Подсчёт> _подсчёты = new();

    public СлужбаСмыслов(КонтекстБазы база) => dbContext = база;

    /// <summary>
    /// Другие написания смысла, под которыми он может встретиться. Для «Рост и запас» порядок зависит
    /// от того, про счёт ли речь: для счёта первым идёт «Запас», иначе — «Рост».
    /// </summary>
    private static string[] Тёзки(string смысл, bool счёт) => смысл switch
    {
        "Рост и запас" when !счёт => [смысл, "Рост", "Запас"],
        "Рост и запас" => [смысл, "Запас", "Рост"],
        "Другие люди" => [смысл, "Близкие", "Люди"],
        _ => [смысл],
    };

    /// <summary>Все смыслы по порядку — чтобы поставить статье свой.</summary>
    public List<Смысл> Список() => dbContext.Смыслы.AsNoTracking().OrderBy(с => с.Порядок).ThenBy(с => с.Название).ToList();

    public ИтогЗаписи Создать(string название, string? цвет = null, string? значок = null)
    {
        // A null name becomes empty and is rejected by Проверить. The 80-character limit applies
        // after trimming.
        название = (название ?? string.Empty).Trim();
        var возражение = Проверить(null, название);
        if (возражение is not null) return ИтогЗаписи.Плохо(возражение);

        var все = dbContext.Смыслы.AsNoTracking().ToList();
        // The cap is checked after the name, so a bad name is reported first.
        if (все.Count >= Наибольшее)
            return ИтогЗаписи.Плохо(new Возражение("название",
                $"Смыслов уже {Наибольшее} — больше не надо: выбрать один из шести — секунда. " +
                "Переименуйте или уберите один из прежних."));

        // The new position comes after the highest one. For example, positions 0, 2, 5 give 6.
        var с = new Смысл
        {
            Название = название,
            Цвет = цвет,
            Значок = значок,
            // хвост за прежними, даже если в порядке после удалений остались пропуски.
            Порядок = все.Count == 0 ? 0 : все.Max(с => с.Порядок) + 1,
        };
        dbContext.Смыслы.Add(с);
        Сохранить();
        return ИтогЗаписи.Хорошо(с.Ид);
    }

    public ИтогЗаписи Изменить(Guid ид, string название, string? цвет, string? значок)
    {
        название = (название ?? string.Empty).Trim();
        var с = dbContext.Смыслы.FirstOrDefault(с => с.Ид == ид);
        if (с is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Такого смысла нет — его, может быть, уже убрали."));
        var возражение = Проверить(ид, название);
        if (возражение is not null) return ИтогЗаписи.Плохо(возражение);

        с.Название = название;
        с.Цвет = цвет;
        с.Значок = значок;
        Сохранить();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Новый порядок смыслов: в списке должен быть каждый смысл ровно по разу.
    /// </summary>
    public ИтогЗаписи Переставить(IReadOnlyList<Guid> порядок)
    {
        var все = dbContext.Смыслы.ToList();
        // Equal counts plus every stored id being present also rule out duplicates and unknown
        // ids. For example, with 3 purposes, [A, A, B] leaves one id missing and is rejected.
        if (все.Count != порядок.Count || все.Any(с => !порядок.Contains(с.Ид)))
            return ИтогЗаписи.Плохо(new Возражение("порядок", "Порядок — это все смыслы, каждый по разу."));

        // Each position becomes the index in the given list, so the order is renumbered 0..n-1
        // with no gaps.
        foreach (var с in все) с.Порядок = порядок.ToList().IndexOf(с.Ид);
        Сохранить();
        // With no purposes at all this returns Guid.Empty.
        return ИтогЗаписи.Хорошо(порядок.Count > 0 ? порядок[0] : Guid.Empty);
    }

    /// <summary>
    /// Статьи, счета и строки на удаляемом смысле возвращаются на «не задано». Всё — в одной транзакции,
    /// если внешней ещё нет.
    /// </summary>
    public ИтогЗаписи Удалить(Guid ид)
    {
        var с = dbContext.Смыслы.FirstOrDefault(с => с.Ид == ид);
        if (с is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Такого смысла нет — его, может быть, уже убрали."));

        // Opens its own transaction only when none is active; under an outer transaction
        // `транзакция` is null, so the caller commits or rolls back.
        using var транзакция = dbContext.Database.CurrentTransaction is null ? dbContext.Database.BeginTransaction() : null;
        // Every category, account and split line pointing at this purpose is reset to null before
        // the purpose itself goes, and all of it is written in one save.
        foreach (var статья in dbContext.Статьи.Where(с => с.СмыслИд == ид)) статья.СмыслИд = null;
        foreach (var счёт in dbContext.Счета.Where(с => с.СмыслИд == ид)) счёт.СмыслИд = null;
        foreach (var строка in dbContext.Разбиения.Where(р => р.СмыслИд == ид)) строка.СмыслИд = null;

        dbContext.Смыслы.Remove(с);
        Сохранить();
        транзакция?.Commit();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Стартовый набор из четырёх смыслов — только на базе, где смыслов ещё нет.
    /// </summary>
    public IReadOnlyList<Guid> ЗавестиСтартовые() => ЗавестиНабор(НаборСмыслов.Четыре);

    /// <summary>
    /// Заводит выбранный набор смыслов, только если в базе их ещё нет: уже сделанную разметку не трогает.
    /// </summary>
    public IReadOnlyList<Guid> ЗавестиНабор(НаборСмыслов набор)
    {
        // Any existing purpose stops the whole set, and the list comes back empty.
        if (dbContext.Смыслы.Any()) return [];

        var стартовые = набор == НаборСмыслов.ПоСтупеням ? ПоСтупеням : Стартовые;
        var ids = new List<Guid>();
        foreach (var (название, цвет, значок) in стартовые)
            if (Создать(название, цвет, значок).Запись is { } ид) ids.Add(ид);
        return ids;
    }

    /// <summary>
    /// Первый цвет палитры, которого ещё нет у смыслов, а если заняты все — по кругу по числу смыслов.
    /// </summary>
    public string СвободныйЦвет()
    {
        var занято = dbContext.Смыслы.AsNoTracking().Select(с => с.Цвет).ToList();
        // Once every palette colour is taken, this cycles by count. For example, with a palette of
        // 4 and 6 purposes, it picks index 6 % 4 = 2.
        return Палитра.FirstOrDefault(ц => !занято.Contains(ц)) ?? Палитра[занято.Count % Палитра.Count];
    }

    private Возражение? Проверить(Guid? свой, string название)
    {
        if (название.Length == 0)
            return new Возражение("название", "Назовите смысл — одним-двумя словами: «Быт», «Радость», «Рост и запас».");
        if (название.Length > 80)
            return new Возражение("название", "Короче: смысл — одно-два слова, не больше восьмидесяти знаков.");
        // Compared in memory because a current-culture, case-insensitive match is done after
        // AsEnumerable. Excluding the purpose's own id lets a rename change only letter case.
        if (dbContext.Смыслы.AsNoTracking().Where(с => с.Ид != свой).AsEnumerable()
            .Any(с => string.Equals(с.Название, название, StringComparison.CurrentCultureIgnoreCase)))
            return new Возражение("название", $"Смысл «{название}» уже есть.");
        return null;
    }

    /// <summary>
    /// Ставит статье смысл, null — снимает. Потомки без своего смысла берут его по ветке.
    /// </summary>
    public ИтогЗаписи НазначитьСтатье(Guid статьяИд, Guid? смыслИд)
    {
        var статья = dbContext.Статьи.FirstOrDefault(с => с.Ид == статьяИд);
        if (статья is null) return ИтогЗаписи.Плохо(new Возражение("статьяИд", "Статья не найдена."));
        if (смыслИд is { } с && !dbContext.Смыслы.Any(х => х.Ид == с)) return ИтогЗаписи.Плохо(new Возражение("смыслИд", "Такого смысла нет."));

        статья.СмыслИд = смыслИд;
        Сохранить();
        return ИтогЗаписи.Хорошо(статьяИд);
    }

    /// <summary>
    /// Ставит счёту смысл, null — снимает.
    /// </summary>
    public ИтогЗаписи НазначитьСчёту(Guid счётИд, Guid? смыслИд)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == счётИд);
        if (счёт is null) return ИтогЗаписи.Плохо(new Возражение("счётИд", "Счёт не найден."));
        if (смыслИд is { } с && !dbContext.Смыслы.Any(х => х.Ид == с)) return ИтогЗаписи.Плохо(new Возражение("смыслИд", "Такого смысла нет."));

        счёт.СмыслИд = смыслИд;
        Сохранить();
        return ИтогЗаписи.Хорошо(счётИд);
    }

    /// <summary>
    /// Разом ставит смысл строкам разбиения. Возвращает число изменённых строк; на неизвестном смысле — ноль.
    /// </summary>
    public int НазначитьСтрокам(IReadOnlyCollection<Guid> строки, Guid? смыслИд)
    {
        if (строки.Count == 0) return 0;
        // An unknown purpose changes nothing. Ids that don't match any split line are simply not
        // counted.
        if (смыслИд is { } с && !dbContext.Смыслы.Any(х => х.Ид == с)) return 0;

        var назначения = dbContext.Разбиения.Where(р => строки.Contains(р.Ид)).ToList();
        foreach (var строка in назначения) строка.СмыслИд = смыслИд;
        Сохранить();
        return назначения.Count;
    }

    /// <summary>Смысл каждой статьи с учётом ветки: свой, а если его нет — ближайшего предка.</summary>
    public IReadOnlyDictionary<Guid, Guid?> СмыслыСтатей()
    {
        var статьи = dbContext.Статьи.AsNoTracking().Select(с => new { с.Ид, с.РодительИд, с.СмыслИд }).ToList()
            .ToDictionary(с => с.Ид);
        var итог = new Dictionary<Guid, Guid?>(статьи.Count);

        Guid? Найти(Guid ид, int глубина)
        {
            // Results are memoised, so each category is resolved once and its ancestors reuse the
            // answer.
            if (итог.TryGetValue(ид, out var смысл)) return смысл;
            // The depth cap ends a loop in parent links. Past 64 steps, or at an unknown parent,
            // the branch resolves to null.
            if (!статьи.TryGetValue(ид, out var статья) || глубина > 64) return null;

            // свой смысл побеждает родительский.
            итог[ид] = статья.СмыслИд ?? (статья.РодительИд is { } р ? Найти(р, глубина + 1) : null);
            return итог[ид];
        }

        foreach (var с in статьи.Keys) Найти(с, 0);
        return итог;
    }

    /// <summary>Смысл одной статьи с учётом ветки.</summary>
    public Guid? СмыслСтатьи(Guid статьяИд) => СмыслыСтатей().GetValueOrDefault(статьяИд);

    internal HashSet<Guid> СтатьиКуч()
    {
        var кучи = dbContext.Статьи.AsNoTracking()
            .Where(с => с.РодительИд == null && ВеткиКуч.Contains(с.Название))
            .Select(с => с.Путь).ToList();
        if (кучи.Count == 0) return new HashSet<Guid>();

        return dbContext.Статьи.AsNoTracking().Select(с => new { с.Ид, с.Путь }).ToList()
            .Where(с => кучи.Any(к => Путь.ВходитВ(с.Путь, к)))
            .Select(с => с.Ид).ToHashSet();
    }

    /// <summary>
    /// Доли смыслов за период — из общего подсчёта.
    /// </summary>
    public ДолиСмыслов Доли(DateOnly с, DateOnly по) => Посчитать(с, по).Доли;

    /// <summary>
    /// Доли смыслов по годам: с первого года, но не раньше <see cref="Правдоподобно"/>, до сегодняшнего;
    /// текущий год считается по сегодняшний день. Подсчёт каждого года кладётся в кэш периодов.
    /// </summary>
    public IReadOnlyDictionary<int, ДолиСмыслов> ДолиПоГодам(int первыйГод, DateOnly сегодня)
    {
        var годы = new Dictionary<int, ДолиСмыслов>();
        if (первыйГод > сегодня.Year) return годы;

        var основа = Основа();
        // Years before Правдоподобно are never counted.
        var первый = new DateOnly(Math.Max(первыйГод, Правдоподобно.Year), 1, 1);

        // Rows are loaded once for the whole range. A year with no rows gets an empty group from
        // the lookup and still gets an entry.
        var строкиПоГодам = Строки(первый, сегодня).ToLookup(х => х.Дата.Year);
        var переводыПоГодам = Переводы(первый, сегодня).ToLookup(п => п.Key.Item2.Year);

        for (var год = первый.Year; год <= сегодня.Year; год++)
        {
            var с = new DateOnly(год, 1, 1);
            var по = год == сегодня.Year ? сегодня : new DateOnly(год, 12, 31);
            var подсчёт = Сложить(строкиПоГодам[год], переводыПоГодам[год], основа);
            // Overwrites any cached result for the same period.
            _подсчёты[(с, по)] = подсчёт;
            годы[год] = подсчёт.Доли;
        }
        return годы;
    }
}
