using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    /// <summary>Заводит проект внутри папки — под именем, что не занято рядом.</summary>
    private ИтогЗаписи ЗавестиПроект(string имя, Guid? папкаИд)
    {
        var заняты = dbContext.Проекты.AsNoTracking().Where(п => п.РодительИд == папкаИд).Select(п => п.Название).ToHashSet();
        var род = имя;
        // Names are compared as exact, case-sensitive strings among siblings only. With "Piano"
        // and "Piano 2" taken, the loop yields "Piano 3"; the first clash gives "Piano 2", never
        // "Piano 1".
        for (var n = 2; заняты.Contains(род); n++) род = $"{имя} {n}";
        return new СлужбаПроектов(dbContext).Создать(род, папкаИд, null, null, "kids");
    }

    /// <summary>Свой проект человека — заводится тут же, если его ещё нет; null — человека нет или проект не завёлся.</summary>
    public Guid? СвойПроект(Guid ид)
    {
        var ч = dbContext.ЛюдиСемьи.FirstOrDefault(x => x.Ид == ид);
        if (ч == null) return null;
        // Свой может пропасть — проект могли удалить, а ссылка на него осталась.
        if (ч.ПроектИд is { } есть && dbContext.Проекты.Any(x => x.Ид == есть)) return есть;
        var папка = ПапкаРоли(Папка(ч.Роль), true);
        // Взять свободный проект под своим именем, если он уже есть в папке; иначе завести новый.
        if (СвободныйВПапке(ч.Название, папка) is { } стоит) ч.ПроектИд = стоит;
        else
        {
            var своей = ЗавестиПроект(ч.Название, папка);
            if (!своей.Удалось) return null;
            ч.ПроектИд = своей.Запись;
        }
        // The link is saved so the next call finds this project instead of creating another one.
        dbContext.SaveChanges();
        return ч.ПроектИд;
    }

    /// <summary>Проекты, которые можно выбрать человеку: его свой и все незанятые.</summary>
    public IReadOnlyList<ПроектНаВыбор> ПроектыНаВыбор(Guid? ктоИд, РольВСемье роль = РольВСемье.Взрослый)
    {
        var вкладки = ПапкаРоли(Папка(роль), false);
        // With no person given there is no own project, and only unoccupied projects are offered.
        Guid? свой = ктоИд is { } и ? dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == и).Select(ч => ч.ПроектИд).FirstOrDefault() : (Guid?)null;
        var заняты = Занятые(ктоИд);
        var чистые = dbContext.Проекты
            .AsNoTracking()
            .Select(п => new { п.Ид, п.Название, п.РодительИд, п.Открыт })
            .ToList();
        // Labels show one parent level, e.g. "Kids / Piano". A missing parent shows the name
        // alone, and closed projects get " (закрыт)".
        var имена = чистые.ToDictionary(п => п.Ид, п => п.Название);
        // Рядом marks top-level projects and those directly in this role's folder.
        return чистые
            .Where(п => п.Ид == свой || !заняты.Contains(п.Ид))
            .Select(п => new ПроектНаВыбор(п.Ид, п.Название,
                    (п.РодительИд is { } р && имена.TryGetValue(р, out var имя) ? $"{имя} / {п.Название}" : п.Название)
                    + (п.Открыт ? string.Empty : " (закрыт)"))
                { Рядом = п.РодительИд is null || п.РодительИд == вкладки })
            .OrderBy(п => п.Подпись, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>Свободный проект внутри папки — под тем же именем; или null.</summary>
    private Guid? СвободныйВПапке(string имя, Guid? папкаИд)
    {
        // В БД — открытые проекты папки с тем же именем;
        // «свободен» считает уже память — по списку занятых.
        if (папкаИд is null) return null;
        var кандидаты = dbContext.Проекты.AsNoTracking()
            .Where(п => п.РодительИд == папкаИд && п.Открыт && п.Название == имя)
            .Select(п => п.Ид).ToList();
        // This returns early so the occupied set is not loaded when nothing matches.
        if (кандидаты.Count == 0) return null;
        var заняты = Занятые(null);
        return кандидаты.Where(п => !заняты.Contains(п)).Select(п => (Guid?)п).FirstOrDefault();
    }

    /// <summary>Сменил проект — операции и разбиения старого уходят на новый, а старый, если больше
    /// ничем не держится, удаляется. Чужого не трогает — только проект из папки своей вкладки.</summary>
    private void СменаПроекта(ЧеловекСемьи ч, Guid был, Guid стал)
    {
        var п = dbContext.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == был);
        // Only a project sitting directly in this role's folder is merged and removed. A top-level
        // project or one from another folder leaves all records where they were.
        if (п?.РодительИд == null || п.РодительИд != ПапкаРоли(Папка(ч.Роль), false)) return;
        foreach (var о in dbContext.Операции.Where(о => о.ПроектИд == был).ToList()) о.ПроектИд = стал;
        foreach (var р in dbContext.Разбиения.Where(р => р.ПроектИд == был).ToList()) р.ПроектИд = стал;
        // The moves are saved before deciding on deletion, so the database already holds them on
        // the new project when the checks below run.
        dbContext.SaveChanges();
        var служба = new СлужбаПроектов(dbContext);
        // The old project stays while an attachment or picture refers to it, or while the project
        // service gives a reason it cannot go.
        if (!dbContext.Вложения.Any(в => в.ПроектИд == был) && !dbContext.КартинкиПроектов.Any(к => к.Ид == был)
                && служба.ПочемуНельзяУдалить(был) == null)
            служба.Удалить(был);
    }

    /// <summary>Ветка своего проекта человека вместе с ветками проектов его занятий.</summary>
    public List<Guid> ВеткаЧеловека(Guid ид)
    {
        var свой = dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == ид).Select(ч => ч.ПроектИд).FirstOrDefault();
        // The set drops projects shared between the own branch and activity branches.
        var ветка = ТратыПроектов.Ветка(dbContext, свой).ToHashSet();
        foreach (var проект in dbContext.ЗанятияСемьи.AsNoTracking()
                     .Where(з => з.ЧеловекИд == ид && з.ПроектИд != null)
                     .Select(з => з.ПроектИд).ToList())
            ветка.UnionWith(ТратыПроектов.Ветка(dbContext, проект));
        return ветка.ToList();
    }

    /// <summary>Все проекты вкладки: ветка папки роли и ветки всех людей этой роли.</summary>
    public List<Guid> ПроектыВкладки(РольВСемье роль)
    {
        var проекты = ТратыПроектов.Ветка(dbContext, ПапкаРоли(Папка(роль), false)).ToHashSet();
        foreach (var ид in dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Роль == роль).Select(ч => ч.Ид).ToList())
            проекты.UnionWith(ВеткаЧеловека(ид));
        return проекты.ToList();
    }

    private List<Guid> ПроектыУчеников() => ПроектыВкладки(РольВСемье.Ученик);

    // ─── Занятия ────────────────────────────────────────────────────────────────
    // Занятие живёт внутри своего проекта человека; ошибки проверяются до записи.

    /// <summary>Завести занятие человеку — со своим проектом внутри его проекта.</summary>
    public ИтогЗаписи СоздатьЗанятие(Guid человекИд, ДанныеЗанятия данные)
    {
        if (!dbContext.ЛюдиСемьи.Any(ч => ч.Ид == человекИд)) return НетТакого(человекИд);
        // Validation runs before any project is created, so rejected data leaves no stray project
        // behind.
        var беда = ПроверитьЗанятие(данные, человекИд, null);
        if (беда != null) return беда;

        // If СвойПроект returns null, the activity's project is created with no parent folder
        // rather than failing here.
        var свой = ЗавестиПроект(данные.Название.Trim(), СвойПроект(человекИд));
        if (!свой.Удалось) return свой;
        var з = new ЗанятиеСемьи { ЧеловекИд = человекИд,  ПроектИд = свой.Запись };

        // Статья не выбрана — подбирается по названию занятия.
        ПеренестиЗанятие(данные with { СтатьяИд = данные.СтатьяИд ?? СтатьяПоСмыслу(данные.Название, РольЧеловека(человекИд)) }, з);
        ПоставитьРасписание(з, данные.Расписание, данные.РасписаниеС, DateOnly.FromDateTime(DateTime.Today));

        // В конец своего списка — как везде: новое внизу, двигает человек, не порядок создания.
        з.Порядок = (dbContext.ЗанятияСемьи.Where(з => з.ЧеловекИд == человекИд).Max(з => (int?)з.Порядок) ?? 0) + 1;

        dbContext.ЗанятияСемьи.Add(з);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(з.Ид);
    }

    /// <summary>Поправить занятие.</summary>
    public ИтогЗаписи ИзменитьЗанятие(Guid ид, ДанныеЗанятия данные)
    {
        var з = dbContext.ЗанятияСемьи.FirstOrDefault(з => з.Ид == ид);
        if (з == null) return НетЗанятия(ид);
        var беда = ПроверитьЗанятие(данные, з.ЧеловекИд, ид);
        if (беда != null) return беда;

        // A schedule objection returns before SaveChanges, so nothing from this edit is stored.
        var чемуВпорядке = ПоставитьРасписание(з, данные.Расписание, данные.РасписаниеС, DateOnly.FromDateTime(DateTime.Today));
        if (чемуВпорядке != null) return ИтогЗаписи.Плохо(new[] { new Возражение(nameof(данные.РасписаниеС), чемуВпорядке) });

        // Статья не пришла — остаётся прежняя: не стираем то, о чём не сказали.
        ПеренестиЗанятие(данные with { СтатьяИд = данные.СтатьяИд ?? з.СтатьяИд }, з);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Поставить или снять «закрыто». При снятии расписание идёт не раньше, чем с сегодня.</summary>
    public ИтогЗаписи ЗакрытьЗанятие(Guid ид, bool закрыто)
    {
        var з = dbContext.ЗанятияСемьи.FirstOrDefault(з => з.Ид == ид);
        if (з == null) return НетЗанятия(ид);

        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Закрепить runs only on the change from open to closed, not on a repeated close.
        if (закрыто && !з.Закрыто) Закрепить(з, сегодня);
        // A start date a week ago becomes today; one set for next week is kept as it is.
        if (!закрыто && з.Закрыто && з.Расписание != null)        // воскресло — с сегодня, а не «когда-то был»
            з.РасписаниеС = з.РасписаниеС is { } со && со > сегодня ? со : сегодня;

        з.Закрыто = закрыто;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    public ИтогЗаписи УдалитьЗанятие(Guid ид)
    {
        var з = dbContext.ЗанятияСемьи.FirstOrDefault(з => з.Ид == ид);
        if (з == null) return НетЗанятия(ид);
        // Visits are removed explicitly together with their activity in one save.
        dbContext.ПосещенияСемьи.RemoveRange(dbContext.ПосещенияСемьи.Where(п => п.ЗанятиеИд == ид));
        dbContext.ЗанятияСемьи.Remove(з);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Open activities come first (false sorts before true), then by the person's order, then by
    /// name.
    /// </summary>
    public IReadOnlyList<ЗанятиеСемьи> Занятия(Guid человекИд) =>
        dbContext.ЗанятияСемьи.AsNoTracking()
           .Where(з => з.ЧеловекИд == человекИд)
           .OrderBy(з => з.Закрыто).ThenBy(з => з.Порядок).ThenBy(з => з.Название)
           .ToList();

    /// <summary>Отметить день: был или нет. Общее для всех занятий — одна таблица на всех.</summary>
    public ИтогЗаписи Посещение(Guid занятиеИд, DateOnly дата, bool был, string? примечание = null)
    {
        if (!dbContext.ЗанятияСемьи.Any(з => з.Ид == занятиеИд)) return НетЗанятия(занятиеИд);
        // Today is allowed; only later days are refused.
        if (дата > DateOnly.FromDateTime(DateTime.Today)) return ИтогЗаписи.Плохо(new[] { new Возражение(nameof(дата), "Этот день ещё не наступил — отметить можно прошедшее.") });
        // There is one record per activity and day. Marking the same day again overwrites Был and
        // the note instead of adding a row.
        var п = dbContext.ПосещенияСемьи.FirstOrDefault(п => п.ЗанятиеИд == занятиеИд && п.Дата == дата);
        if (п == null) { п = new ПосещениеСемьи { ЗанятиеИд = занятиеИд,  Дата = дата }; dbContext.ПосещенияСемьи.Add(п); }
        п.Был = был;
        п.Примечание = Чисто(примечание);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(п.Ид);
    }
}
