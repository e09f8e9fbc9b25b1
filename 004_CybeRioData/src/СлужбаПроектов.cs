using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Проекты: куда относится платёж — к машине, ремонту, школе. Проект —
/// запись-путь <c>А/Б/В</c>, и у проекта есть вложенные проекты. Переносят
/// ветвь целиком — <see cref="Перенести"/>. Порядок среди соседей — свой,
/// его меняют стрелками.
/// </summary>
public sealed class СлужбаПроектов
{
    private readonly КонтекстБазы контекст;

    /// <summary>Картинка проекта: до двух мегабайт. Больше — плакат, а не значок.</summary>
    public const int НаибольшаяКартинка = 2 * 1024 * 1024;

    /// <param name="база">Контекст базы.</param>
    public СлужбаПроектов(КонтекстБазы база)
    {
        контекст = база;
    }

    /// <summary>Новый проект: в корне или внутри другого, с именем, цветом и примечанием.</summary>
    public ИтогЗаписи Создать(string название, Guid? родительИд = null,
        string? цвет = null, string? примечание = null, string? значок = null)
    {
        List<Возражение> ошибки = [];
        // A null name becomes empty and is reported as a missing name.
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0) ошибки.Add(new Возражение(nameof(название), "У проекта должно быть название."));
        Проект? родитель = null;
        if (родительИд is { } ид)
        {
            родитель = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
            if (родитель is null) ошибки.Add(new Возражение(nameof(родительИд), "Проект не найден."));
        }

        // The name check is skipped for an empty name, so only one message is added for it.
        if (название.Length > 0 && ИмяЗанято(название, родительИд))
            ошибки.Add(new Возражение(nameof(название), $"Рядом уже есть проект «{название}»."));
        // All errors are collected first and returned together.
        if (ошибки.Count > 0) return new ИтогЗаписи(null, ошибки);

        var проект = new Проект
        {
            Название = название,
            Цвет = Почистить(цвет),
            Значок = Почистить(значок),
            Примечание = Почистить(примечание),
            РодительИд = родительИд,
            Порядок = СледующийПорядок(родительИд)
        };
        // The path ends with the project's own key, so Ид must already be set on the new object
        // before it is added. With no parent, the path starts at the root.
        проект.Путь = Путь.Составить(родитель?.Путь, проект.Ид);
        контекст.Проекты.Add(проект);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(проект.Ид);
    }

    /// <summary>
    /// Новое название, цвет, значок и примечание; место проекта в дереве то же.
    /// </summary>
    /// <param name="значок">Значок или эмодзи — пометка проекта.</param>
    public ИтогЗаписи Изменить(Guid ид, string название, string? цвет, string? примечание,
        string? значок)
        => Изменить(ид, название, цвет, примечание, значок, заменить: true);

    /// <summary>То же, кроме значка: значок остаётся прежним.</summary>
    public ИтогЗаписи Изменить(Guid ид, string название, string? цвет, string? примечание)
        => Изменить(ид, название, цвет, примечание, null, заменить: false);

    private ИтогЗаписи Изменить(Guid ид, string название, string? цвет, string? примечание,
        string? значок, bool заменить)
    {
        Проект? проект = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0)
            return ИтогЗаписи.Плохо(new Возражение(nameof(название), "У проекта должно быть название."));
        // Uniqueness is checked among the current siblings, excluding this project, so saving an
        // unchanged name passes.
        if (ИмяЗанято(название, проект.РодительИд, ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(название), $"Рядом уже есть проект «{название}»."));

        проект.Название = название;
        проект.Цвет = Почистить(цвет);
        // With заменить true, a blank icon clears it. With false, the stored icon is kept.
        if (заменить) проект.Значок = Почистить(значок);
        проект.Примечание = Почистить(примечание);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Перенести вместе со всеми вложенными проектами; проект встаёт в конец новых соседей.</summary>
    public ИтогЗаписи Перенести(Guid ид, Guid? новыйРодительИд)
    {
        Проект? проект = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));
        // Moving into itself is rejected before any lookup. Moving into a descendant is caught by
        // ПереносДопустим.
        if (новыйРодительИд == ид)
            return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд),
                "Проект не может лежать сам в себе."));
        Проект? родитель = null;
        if (новыйРодительИд is { } рид)
        {
            родитель = контекст.Проекты.FirstOrDefault(п => п.Ид == рид);
            if (родитель is null)
                return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд), "Проект не найден."));
            if (!Путь.ПереносДопустим(проект.Путь, родитель.Путь))
                return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд),
                    "Нельзя перенести ветвь внутрь себя."));
        }

        // The project itself is excluded, so a move under the same parent is not blocked by its
        // own name.
        if (ИмяЗанято(проект.Название, новыйРодительИд, ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд),
                $"Там уже есть проект «{проект.Название}»."));

        string старыйПуть = проект.Путь;
        string новыйПуть = Путь.Составить(родитель?.Путь, проект.Ид);
        // The prefix match also catches the project itself, so its own path is rewritten here too.
        // The whole branch goes out in the one SaveChanges below.
        foreach (Проект потомок in контекст.Проекты.Where(п => п.Путь.StartsWith(старыйПуть)).ToList())
            потомок.Путь = Путь.Перенести(потомок.Путь, старыйПуть, новыйПуть);
        проект.РодительИд = новыйРодительИд;
        // The database still has the project under its old parent. So its own number counts only
        // when the parent is unchanged, and the project lands at the end either way.
        проект.Порядок = СледующийПорядок(новыйРодительИд);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Перенести и поставить среди новых соседей — перетаскиванием: проект
    /// встаёт сразу за <paramref name="послеИд"/>, соседи нумеруются заново.
    /// <paramref name="послеИд"/> <c>null</c> — в начало.
    /// </summary>
    public ИтогЗаписи Переместить(Guid ид, Guid? новыйРодительИд, Guid? послеИд)
    {
        // Checked before the move, so nothing is saved in this case.
        if (послеИд == ид)
            return ИтогЗаписи.Плохо(new Возражение(nameof(послеИд), "Проект не может стоять сам за собой."));
        // Перенести saves on its own, so the renumbering below is a second, separate save.
        ИтогЗаписи перенос = Перенести(ид, новыйРодительИд);
        if (!перенос.Удалось) return перенос;
        List<Проект> порядок = контекст.Проекты.Where(п => п.РодительИд == новыйРодительИд)
            .OrderBy(п => п.Порядок).ThenBy(п => п.СозданоUtc).ToList();
        // The move was just saved under this parent, so the query always contains the project.
        Проект сам = порядок.First(п => п.Ид == ид);
        порядок.Remove(сам);
        // FindIndex gives -1 when послеИд is not among the new siblings, and that places the
        // project first. For example, siblings A, B, C with послеИд = B gives index 2, so the
        // order is A, B, X, C.
        int место = послеИд is { } за ? порядок.FindIndex(п => п.Ид == за) + 1 : 0;
        порядок.Insert(Math.Clamp(место, 0, порядок.Count), сам);
        // Numbering from zero closes any gaps left in the branch.
        for (int и = 0; и < порядок.Count; и++)
            порядок[и].Порядок = и;
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Выстроить порядок в каждой ветви по алфавиту. Возвращает, в скольких
    /// ветвях порядок от этого изменился.
    /// </summary>
    public int ПоАлфавиту()
    {
        int изменено = 0;
        // All projects are loaded into memory. The root branch is the group with a null parent
        // key.
        foreach (var ветвь in контекст.Проекты.ToList().GroupBy(п => п.РодительИд))
        {
            List<Guid> прежний = ветвь.OrderBy(п => п.Порядок).ThenBy(п => п.СозданоUtc)
                .Select(п => п.Ид).ToList();
            // The order depends on the current culture and ignores case. Projects with equal names
            // keep no guaranteed relative order.
            List<Проект> строки = ветвь.OrderBy(п => п.Название, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            for (int и = 0; и < строки.Count; и++)
                строки[и].Порядок = и;
            // A branch counts as changed only if its sequence of projects differs. Closing gaps in
            // numbering does not count.
            if (!прежний.SequenceEqual(строки.Select(п => п.Ид)))
                изменено++;
        }
        контекст.SaveChanges();
        return изменено;
    }

    /// <summary>
    /// Сдвинуть на одну строку вверх (-1) или вниз (+1) среди родных: на
    /// записи в базе не всегда расставлен порядок — чтобы переставлялись
    /// стрелками, сначала довести его до текущего вида.
    /// </summary>
    public ИтогЗаписи Сдвинуть(Guid ид, int направление)
    {
        if (направление != -1 && направление != 1)
            return ИтогЗаписи.Плохо(new Возражение(nameof(направление),
                "Сдвиг бывает только на одну строку вверх или вниз."));
        Проект? проект = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));

        List<Проект> порядок = контекст.Проекты.Where(п => п.РодительИд == проект.РодительИд)
            .OrderBy(п => п.Порядок).ThenBy(п => п.СозданоUtc).ToList();
        int позиция = порядок.FindIndex(п => п.Ид == ид);
        int соседняя = позиция + направление;
        if (соседняя < 0 || соседняя >= порядок.Count)
            return ИтогЗаписи.Плохо(new Возражение(nameof(направление), "Дальше двигать некуда."));
        // Stored Порядок may have gaps or duplicates, for example all zeros. Renumbering to 0..n-1
        // first makes the swap below move the project by exactly one row: with A0, B0, C0 moved
        // up, C becomes 1 and B becomes 2.
        for (int и = 0; и < порядок.Count; и++)
            порядок[и].Порядок = и;
        Проект сам = порядок[позиция], сосед = порядок[соседняя];
        (сам.Порядок, сосед.Порядок) = (порядок[соседняя].Порядок, порядок[позиция].Порядок);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Закрыть или снова открыть проект вместе со всеми вложенными: закрытый
    /// уходит из открытых списков, ссылки на него целы. При закрытии
    /// запоминает день. При открытии вложенный проект, закрытый в другой день,
    /// чем сам проект, остаётся закрытым — его закрывали отдельно.
    /// </summary>
    public ИтогЗаписи Закрыть(Guid ид, bool закрыт = true, bool запомнитьДень = true)
    {
        Проект? проект = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));
        // The closing day is the local date, not UTC.
        DateOnly день = DateOnly.FromDateTime(DateTime.Today);
        DateOnly? датаФиксированная = проект.ДатаЗакрытия;
        bool датаСвежая = !проект.Открыт;
        foreach (Проект п in контекст.Проекты.Where(п => п.Путь.StartsWith(проект.Путь)).ToList())
        {
            // Descendants already in the target state are left alone, so closing a branch keeps
            // the earlier closing days of children that were already closed.
            if (п.Открыт == !закрыт) continue;
            // Reopening is the only case this skips: a descendant whose closing day differs from
            // the project's own was closed separately and stays closed. For example, with the
            // project closed on day 10, a child closed on day 3 stays closed, while a child closed
            // on day 10 reopens. If the project itself is already open, датаСвежая is false and
            // every closed descendant reopens.
            if (!закрыт && п.Ид != проект.Ид && датаСвежая && п.ДатаЗакрытия != датаФиксированная)
                continue;
            п.Открыт = !закрыт;
            // Reopening always clears the day. With запомнитьДень false, a project is closed with
            // no day.
            п.ДатаЗакрытия = закрыт && запомнитьДень ? день : null;
        }
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Запланировать проект: даты начала и окончания и смета — на какую
    /// сумму рассчитывают потратить. Любая часть может быть не задана;
    /// нулевая смета не хранится.
    /// </summary>
    public ИтогЗаписи ЗадатьПлан(Guid ид, DateOnly? начало, DateOnly? окончание, long? смета)
    {
        Проект? проект = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));

        if (начало is { } с)
        {
            // Order is checked only when both dates are given. Either date alone is accepted.
            if (окончание is { } до && до < с)
                return ИтогЗаписи.Плохо(new Возражение(nameof(окончание),
                    "Окончание раньше начала — поменяйте даты местами."));
        }
        if (смета is < 0)
            return ИтогЗаписи.Плохо(new Возражение(nameof(смета), "Смета не бывает отрицательной."));

        проект.ДатаНачала = начало;
        проект.ДатаОкончания = окончание;
        // A zero budget is stored as null, meaning not set.
        проект.Смета = смета is > 0 ? смета : null;
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Удалить проект — только если он нигде не проставлен и в нём нет
    /// вложенных (<see cref="ПочемуНельзяУдалить"/>). Вместе с проектом
    /// уходят его вложения, картинка и правила статей на него.
    /// </summary>
    public ИтогЗаписи Удалить(Guid ид)
    {
        Проект? проект = контекст.Проекты.FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));
        // Nothing is removed unless every reason check passes.
        if (ПочемуНельзяУдалить(ид) is { } причина)
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), причина));
        foreach (Вложение вложение in контекст.Вложения.Where(в => в.ПроектИд == ид).ToList())
        {
            // Attachment data rows share the attachment's key and are removed together with it.
            // Everything is written by the single SaveChanges below.
            контекст.ДанныеВложений.RemoveRange(контекст.ДанныеВложений.Where(д => д.Ид == вложение.Ид));
            контекст.Вложения.Remove(вложение);
        }
        контекст.Проекты.Remove(проект);
        контекст.КартинкиПроектов.RemoveRange(контекст.КартинкиПроектов.Where(к => к.Ид == ид));
        Настройки.ПравилаСтатей.СнятьПроект(контекст, ид);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Почему проект не удалить — причина для человека — или <c>null</c>, когда
    /// проект нигде не проставлен и вложенных в нём нет.
    /// </summary>
    public string? ПочемуНельзяУдалить(Guid ид)
    {
        // Checks run from most specific to most general and the first match wins. Cash-box links
        // are also counted by Используется, so they must come first to get their own message.
        string? сбор = контекст.СборыКассы.Where(с => с.ПроектИд == ид)
            .Select(с => с.Название).FirstOrDefault();
        if (сбор is not null)
            return $"Это проект сбора «{сбор}» общей кассы: по нему собираются взносы и траты сбора." +
                $" Ненужный сбор удаляется в «Семье» → «Касса».";
        string? касса = контекст.КассыКлассов.Where(к => к.ПроектИд == ид)
            .Select(к => к.Название).FirstOrDefault();
        if (касса is not null)
            return $"Это папка общей кассы «{касса}»: в ней проекты её сборов." +
                $" Ненужную кассу уберите в архив в «Семье» → «Касса».";
        if (Используется(ид))
            return "По проекту есть операции, или он назначен вещи или машине в «Гараже»." +
                " Законченный проект закрывают, а не удаляют: иначе пропадёт и то, во что он обошёлся.";
        // Children are checked only after usage, so a used parent reports usage rather than its
        // children.
        if (контекст.Проекты.Any(п => п.РодительИд == ид))
            return "Сначала уберите вложенные проекты.";
        if (Где(ид) is { } ссылки)
            return $"Проект стоит в {ссылки}." +
                " Уберите его оттуда — или закройте проект: закрытый уходит из списков," +
                " а ссылки на него остаются целы.";
        return null;
    }

    /// <summary>
    /// Где проект стоит в правилах календаря, бюджетах и сценариях — по именам;
    /// <c>null</c>, если нигде.
    /// </summary>
    private string? Где(Guid ид)
    {
        // The database only narrows rows to a direct link or a non-empty Состав. The composition
        // itself is read in memory, and a null result counts as no parts.
        var правила = контекст.Повторения.AsNoTracking().Where(п => п.ПроектИд == ид || п.Состав != null).ToList()
            .Where(п => п.ПроектИд == ид || (Повторения.СлужбаПовторений.Состав(п) ?? [])
                .Any(с => с.ПроектИд == ид)).Select(п => п.Название).Distinct().ToList();
        var бюджеты = контекст.СтрокиБюджета.AsNoTracking()
            .Join(контекст.ПериодыБюджета.AsNoTracking(), с => с.ПериодИд, п => п.Ид,
                (с, п) => new { Строка = с, Бюджет = п })
            .Where(h => h.Строка.ПроектИд == ид).Select(h => h.Бюджет.Название).Distinct().ToList();
        var сценарии = контекст.СтрокиСценариев.AsNoTracking()
            .Join(контекст.Сценарии.AsNoTracking(), с => с.СценарийИд, сц => сц.Ид,
                (с, сц) => new { Строка = с, Сценарий = сц })
            .Where(h => h.Строка.ПроектИд == ид).Select(h => h.Сценарий.Название).Distinct().ToList();

        // Shows at most three names. For example, five names give «A», «B», «C» и ещё 2.
        static string Имена(List<string> имена)
            => string.Join(", ", имена.Take(3).Select(и => $"«{и}»"))
                + (имена.Count > 3 ? $" и ещё {имена.Count - 3}" : string.Empty);

        List<string> места = [];
        if (правила.Count > 0) места.Add((правила.Count == 1 ? "правиле календаря " : "правилах календаря ") + Имена(правила));
        if (бюджеты.Count > 0) места.Add("бюджете " + Имена(бюджеты));
        if (сценарии.Count > 0) места.Add((сценарии.Count == 1 ? "сценарии " : "сценариях ") + Имена(сценарии));
        return места.Count > 0 ? string.Join(", ", места) : null;
    }

    /// <summary>
    /// Картинка проекта: байты хранятся напрямую, а не во вложениях.
    /// <paramref name="данные"/> <c>null</c> или пустые снимают картинку.
    /// </summary>
    public ИтогЗаписи ПоставитьКартинку(Guid ид, byte[]? данные, string? типСодержимого)
    {
        if (контекст.Проекты.All(п => п.Ид != ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Проект не найден."));
        // Size is checked first, so an oversized picture never removes or replaces the existing
        // one.
        if (данные is not null && данные.Length > НаибольшаяКартинка)
            return ИтогЗаписи.Плохо(new Возражение(nameof(данные),
                "Картинка больше двух мегабайт — уменьшите её."));
        КартинкаПроекта? строка = контекст.КартинкиПроектов.FirstOrDefault(к => к.Ид == ид);
        // Both null and an empty array remove the picture. Removing when there is none is a no-op.
        if (данные is null or { Length: 0 })
        {
            if (строка is not null) контекст.КартинкиПроектов.Remove(строка);
        }
        else if (строка is null)
            контекст.КартинкиПроектов.Add(new КартинкаПроекта { Ид = ид, Данные = данные, ТипСодержимого = типСодержимого });
        else
        {
            строка.Данные = данные;
            строка.ТипСодержимого = типСодержимого;
        }
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Картинка проекта, без слежения — только отдать.</summary>
    public byte[]? Картинка(Guid ид)
        => контекст.КартинкиПроектов.AsNoTracking().Where(к => к.Ид == ид).Select(к => к.Данные)
            .FirstOrDefault();

    /// <summary>Ключи проектов, у которых есть картинка.</summary>
    public HashSet<Guid> СКартинкой()
        => [.. контекст.КартинкиПроектов.AsNoTracking().Select(к => к.Ид)];

    /// <summary>Сколько строк разбиения отнесено к проекту — своим проектом или проектом операции.</summary>
    public int Записей(Guid ид)
        => контекст.Разбиения.Join(контекст.Операции, р => р.ОперацияИд, о => о.Ид,
            (р, о) => new { Часть = р, Операция = о })
            .Count(h => (h.Часть.ПроектИд ?? h.Операция.ПроектИд) == ид);

    /// <summary>К проекту уже привязаны записи, счета, машины, питомцы, люди, занятия или касса.</summary>
    public bool Используется(Guid ид)
        => контекст.Операции.Any(о => о.ПроектИд == ид)
            || контекст.Разбиения.Any(р => р.ПроектИд == ид)
            || контекст.Счета.Any(с => с.ПроектИд == ид)
            || контекст.Машины.Any(м => м.ПроектИд == ид)
            || контекст.Питомцы.Any(п => п.ПроектИд == ид)
            || контекст.ЛюдиСемьи.Any(ч => ч.ПроектИд == ид)
            || контекст.ЗанятияСемьи.Any(з => з.ПроектИд == ид)
            || контекст.СборыКассы.Any(с => с.ПроектИд == ид)
            || контекст.КассыКлассов.Any(к => к.ПроектИд == ид);

    /// <summary>Занято ли имя у соседей; <paramref name="кроме"/> — сам проект при переименовании.</summary>
    private bool ИмяЗанято(string название, Guid? родительИд, Guid? кроме = null)
        => контекст.Проекты.Any(п => п.РодительИд == родительИд && п.Название == название
            && (кроме == null || п.Ид != кроме));

    /// <summary>«А, Б и ещё двое» — имена через запятую, длинный перечень усечён.</summary>
    internal static string FormatNameList(List<string> имена)
        => string.Join(", ", имена.Take(3).Select(и => $"«{и}»"))
            + (имена.Count > 3 ? $" и ещё {имена.Count - 3}" : string.Empty);

    /// <summary>Первый порядковый номер после последнего среди родных.</summary>
    private int СледующийПорядок(Guid? родительИд)
        => (контекст.Проекты.Where(п => п.РодительИд == родительИд).Max(п => (int?)п.Порядок) ?? -1) + 1;

    /// <summary>Обрезать поле, где пустое значит «не задано», а не «очистили до пустоты».</summary>
    private static string? Почистить(string? значение)
        => string.IsNullOrWhiteSpace(значение) ? null : значение.Trim();
}
