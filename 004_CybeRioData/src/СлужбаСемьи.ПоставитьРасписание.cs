using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    // ── Отметки «бывал/пропустил» — только по учреждённым занятиям ──

    /// <summary>
    /// Ставит занятию расписание из текста («пн в 12:30 + сб»): разобранное хранится словами,
    /// неразборчивое или пустое снимает расписание. Если расписание сменилось, дни старого
    /// закрепляются до сегодня. Возвращает текст возражения или <c>null</c>, если всё записано.
    /// </summary>
    private string? ПоставитьРасписание(ЗанятиеСемьи з, string? текст, DateOnly? с, DateOnly сегодня)
    {
        // Text that does not parse yields null, just like blank text, so it clears the schedule
        // and does not return an objection.
        string? расписание = string.IsNullOrWhiteSpace(текст) ? null
            : РазобратьРасписание(текст, out _) is { } чего ? РасписаниеСловами(чего) : null;
        // A missing schedule and an empty one compare equal here, so clearing an already absent
        // schedule does not count as a change.
        bool сменилось = (з.Расписание ?? "") != (расписание ?? "");
        // «С какого дня» не может отступить за дни, уже записанные отметками «по расписанию».
        if (!сменилось && расписание is not null && с is { } дата && дата < (з.РасписаниеС ?? дата))
        {
            // The cast to DateOnly? makes Max return null when there are no such marks, so the
            // check below is skipped.
            DateOnly? последняяРучная = dbContext.ПосещенияСемьи
                .Where(п => п.ЗанятиеИд == з.Ид && п.Примечание == ПометкаСами).Max(п => (DateOnly?)п.Дата);
            if (последняяРучная is { } pp && дата <= pp)
                return "«С какого дня» — не раньше " + pp.AddDays(1).ToString("dd.MM.yyyy")
                    + ": до этого дни уже записаны отметками (смена расписания, перерыв, "
                    + "«закончилось»). Прошлый день — «⋯» → «Отметить другой день…».";
        }
        // Закрепить must run while з.Расписание still holds the old schedule, so past days are
        // fixed by the old schedule. Moving it after line 41 would fix them by the new one.
        if (сменилось && з.Расписание is not null) Закрепить(з, сегодня);
        // Once the schedule is cleared, its start date goes too.
        if (расписание is null) з.РасписаниеС = null;
        else if (сменилось && з.Расписание is not null)
            // Старое расписание закреплено по сегодня — новое начинается не раньше сегодняшнего дня.
            з.РасписаниеС = с is { } заСкольких && заСкольких > сегодня ? заСкольких : сегодня;
        else з.РасписаниеС = с ?? з.РасписаниеС ?? сегодня;
        // The schedule is assigned last because the lines above still read the old value from
        // з.Расписание.
        з.Расписание = расписание;
        return null;
    }

    /// <summary>
    /// Перерыв посреди учреждённого расписания: дни до его начала закрепляются, отметки
    /// «по расписанию» внутри перерыва снимаются, а расписание продолжается со дня после перерыва.
    /// </summary>
    public ИтогЗаписи Перерыв(Guid занятиеИд, DateOnly с, DateOnly по, DateOnly сегодня)
    {
        ЗанятиеСемьи? з = dbContext.ЗанятияСемьи.FirstOrDefault(x => x.Ид == занятиеИд);
        if (з is null) return НетЗанятия(занятиеИд);
        if (з.Расписание is null)
            return ИтогЗаписи.Плохо(new Возражение("занятиеИд",
                "У занятия нет расписания — без него дни и так не считаются сами."));
        if (по < с) return ИтогЗаписи.Плохо(new Возражение("по", "Конец перерыва — не раньше начала."));
        if (с > сегодня) return ИтогЗаписи.Плохо(new Возражение("с",
            "Перерыв ставится, когда он начался: сегодня или раньше."));
        // The days before the break are fixed under the current start date, before that date is
        // moved past the break.
        Закрепить(з, с.AddDays(-1));
        // Отметки «по расписанию» внутри перерыва снимаются; остальные отметки остаются.
        dbContext.ПосещенияСемьи.RemoveRange(dbContext.ПосещенияСемьи.Where(п =>
            п.ЗанятиеИд == з.Ид && п.Примечание == ПометкаСами && п.Дата >= с && п.Дата <= по));
        DateOnly возобновление = по.AddDays(1);
        // The start only moves forward. For a break from 3 to 10 March, the schedule resumes on 11
        // March, but a start already set to 15 March stays.
        з.РасписаниеС = з.РасписаниеС is { } был && был > возобновление ? был : возобновление;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(занятиеИд);
    }

    /// <summary>Переключает отметку прошедшего дня: есть отметка — «был» меняется на
    /// противоположное; нет — ставится противоположное тому, что вышло бы само по расписанию.</summary>
    public ИтогЗаписи Переключить(Guid занятиеИд, DateOnly дата, DateOnly сегодня)
    {
        // The lesson is only read here. The mark below is loaded with tracking so that flipping
        // Был is saved.
        ЗанятиеСемьи? з = dbContext.ЗанятияСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == занятиеИд);
        if (з is null) return НетЗанятия(занятиеИд);
        if (дата > сегодня)
            return ИтогЗаписи.Плохо(new Возражение("дата", "Этот день ещё не наступил — отметить можно прошедшее."));
        ПосещениеСемьи? п = dbContext.ПосещенияСемьи.FirstOrDefault(п => п.ЗанятиеИд == занятиеИд && п.Дата == дата);
        if (п is not null) п.Был = !п.Был;
        else
        {
            HashSet<DateOnly> отмеченные = dbContext.ПосещенияСемьи.AsNoTracking()
                .Where(п => п.ЗанятиеИд == занятиеИд).Select(п => п.Дата).ToHashSet();
            // A new mark stores the opposite of what the schedule would give. If the day would be
            // counted automatically, Был becomes false.
            bool записано = Сами(з, отмеченные, сегодня, Сейчас(сегодня)).Contains(дата);
            dbContext.ПосещенияСемьи.Add(new ПосещениеСемьи
                { ЗанятиеИд = занятиеИд, Дата = дата, Был = !записано });
        }
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(занятиеИд);
    }

    // ── Дни занятия ──

    /// <summary>
    /// Все дни занятия в срок от <c>с</c> до <c>по</c> — то, из чего строятся и неделя, и список
    /// занятия: отмеченные дни, дни, засчитанные по расписанию, и ещё не наступившие дни
    /// расписания («впереди») — последние лишь у открытого занятия неархивного человека и не
    /// раньше «с какого дня».
    /// </summary>
    public IReadOnlyList<ДеньУрока> Дни(
        ЗанятиеСемьи з, DateOnly с, DateOnly по, DateOnly сегодня)
    {
        IQueryable<ПосещениеСемьи> посещения = dbContext.ПосещенияСемьи.AsNoTracking().Where(п => п.ЗанятиеИд == з.Ид);
        List<AttendanceEntry<DateOnly, bool>> фактические = посещения
          .Select(п => new AttendanceEntry<DateOnly, bool>(п.Дата, п.Был)).ToList();
        HashSet<DateOnly> отмеченные = фактические.Select(о => о.Дата).ToHashSet();
        Dictionary<DateOnly, TimeOnly?> план = ПоРасписанию(з.Расписание, с, по).ToDictionary(д => д.Item1, д => д.Item2);
        TimeOnly сейчас = Сейчас(сегодня);
        HashSet<DateOnly> проставленные = Сами(з, отмеченные, сегодня, сейчас).ToHashSet();
        // У архивного человека дней «впереди» нет.
        bool вАрхиве = dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == з.ЧеловекИд).Select(ч => ч.Архивный).FirstOrDefault();
        List<ДеньУрока> дни = фактические
            .Where(п => п.Дата >= с && п.Дата <= по)
            .Select(п => new ДеньУрока(з.Ид, п.Дата, план.GetValueOrDefault(п.Дата), п.Был ? ДеньЗанятия.Бывал
                : проставленные.Contains(п.Дата) ? ДеньЗанятия.ПоРасписанию
                : ДеньЗанятия.Пропустил)).ToList();
        foreach ((DateOnly d, TimeOnly? в) in план)
        {
            // Marked days were already added from фактические. Skipping them here avoids
            // duplicates.
            if (отмеченные.Contains(d)) continue;
            if (проставленные.Contains(d)) { дни.Add(new ДеньУрока(з.Ид, d, в, ДеньЗанятия.ПоРасписанию) { ВПлане = true }); continue; }
            // Дни раньше «с какого дня» расписанию не принадлежат.
            if (з.Закрыто || вАрхиве || з.РасписаниеС is { } с2 && d < с2) continue;
            // A day today is "ahead" only if it has a time later than now. A day today with no
            // time is not added.
            if (d > сегодня) дни.Add(new ДеньУрока(з.Ид, d, в, ДеньЗанятия.Впереди) { ВПлане = true });
            else if (d == сегодня && в is { } и && и > сейчас) дни.Add(new ДеньУрока(з.Ид, d, в, ДеньЗанятия.Впереди) { ВПлане = true });
        }
        return дни.OrderBy(д => д.Дата).ToList();
    }

    /// <summary>«Следующее» на экране занятия — первый из дней его будущего.</summary>
    public ДеньУрока? Следующее(ЗанятиеСемьи з, DateOnly сегодня) =>
        Дни(з, сегодня, сегодня.AddDays(14), сегодня).FirstOrDefault(д => д.Что == ДеньЗанятия.Впереди);

    /// <summary>
    /// Неделя — дни занятий всех неархивных людей с данной ролью, с понедельника по воскресенье,
    /// по дате, времени и человеку.
    /// </summary>
    public IReadOnlyList<УрокНедели> Неделя(РольВСемье роль, DateOnly понедельник, DateOnly сегодня)
    {
        var люди = dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Роль == роль && !ч.Архивный)
            .Select(ч => new { ч.Ид, ч.Название }).ToList();
        List<Guid> иды = люди.Select(л => л.Ид).ToList();
        List<УрокНедели> строки = [];
        foreach (ЗанятиеСемьи з in dbContext.ЗанятияСемьи.AsNoTracking().Where(з => иды.Contains(з.ЧеловекИд)).ToList())
        {
            // A match always exists, because the lessons were filtered by the ids of these same
            // people.
            string кто = люди.First(л => л.Ид == з.ЧеловекИд).Название;
            строки.AddRange(Дни(з, понедельник, понедельник.AddDays(6), сегодня).Select(д =>
                new УрокНедели(д.Дата, д.Время, з.ЧеловекИд, кто, з.Ид, з.Название, д.Что)));
        }
        // Lessons without a time sort after the timed ones on the same day.
        return строки.OrderBy(у => у.Дата).ThenBy(у => у.Время ?? TimeOnly.MaxValue)
            .ThenBy(у => у.Человек).ToList();
    }

    // ── Что стоит человек — то, на чём он записан ──

    /// <summary>Сколько стоит в семье человек за срок <c>[с, по]</c>: траты по его ветке статей
    /// (он сам и подстатьи на любую глубину), траты корневой папки его роли, всё с рождения и
    /// тот же срок годом раньше.</summary>
    public СтоимостьЧеловека Стоимость(Guid ид, DateOnly с, DateOnly по)
    {
        // First throws if no person has this id.
        ЧеловекСемьи ч = dbContext.ЛюдиСемьи.AsNoTracking().First(x => x.Ид == ид);
        List<Guid> ветка = ВеткаЧеловека(ид);
        List<СтатьяТратМашины> статьи = ветка.Count == 0 ? []
            : ТратыПроектов.ПоСтатьям(dbContext, ветка, с, по);
        long уСебя = ПапкаРоли(Папка(ч.Роль), false) is { } корень
            ? ТратыПроектов.ПоСтатьям(dbContext, [корень], с, по).Sum(х => х.Сумма) : 0;
        long заСебя = ветка.Count == 0 ? 0
            : ТратыПроектов.ПоСтатьям(dbContext, ветка, ч.ДатаРождения ?? DateOnly.MinValue, по).Sum(х => х.Сумма);
        long заСебяПрошлый = ветка.Count == 0 ? 0
            : ТратыПроектов.ПоСтатьям(dbContext, ветка, с.AddYears(-1), по.AddYears(-1)).Sum(х => х.Сумма);
        return new СтоимостьЧеловека(с, по, статьи.Sum(х => х.Сумма), статьи, уСебя, заСебя,
            заСебяПрошлый, ТратыПроектов.ПерваяЗапись(dbContext, ветка, с, по));
    }

    /// <summary>
    /// «Сборы в школу» — траты по ветке человека (он + подстатьи) с 1 июля по 30 сентября:
    /// за текущий сезон (не дальше сегодняшнего дня) и за тот же срок годом раньше.
    /// </summary>
    public СборыВШколу Сборы(Guid ид, DateOnly сегодня)
    {
        List<Guid> проекты = ВеткаЧеловека(ид);
        long За(int г)
        {
            DateOnly по = new(г, 9, 30);
            return проекты.Count == 0 ? 0 : ТратыПроектов.ПоСтатьям(dbContext, проекты, new DateOnly(г, 7, 1),
                по < сегодня ? по : сегодня).Sum(х => х.Сумма);
        }
        // From July on, the season belongs to this year; before July, to last year. On 15 February
        // 2025 the seasons are 2024 and 2023.
        int года = сегодня.Month >= 7 ? сегодня.Year : сегодня.Year - 1;
        return new СборыВШколу(года, За(года), года - 1, За(года - 1));
    }
    /// <summary>
    /// Статья дохода верхнего уровня для занятий с учениками: находит её по имени, иначе —
    /// ту, куда она слита, иначе создаёт. Возвращает её ид или <c>null</c>, если создать не вышло.
    /// </summary>
    public Guid? СтатьяДоходаУчеников()
    {
        Статья? найдена = dbContext.Статьи.AsNoTracking().FirstOrDefault(с => с.Название == СтатьяУчеников
            && с.РодительИд == null && с.Тип == ТипСтатьи.Доход);
        if (найдена is not null) return найдена.Ид;
        СлужбаСтатей службаСтатей = new(dbContext);
        // A category merged under this name is reused before a new one is created.
        if (службаСтатей.КудаСлитаПоИмени(СтатьяУчеников, ТипСтатьи.Доход, true) is { } слита) return слита;
        ИтогЗаписи итог = службаСтатей.Создать(СтатьяУчеников, ТипСтатьи.Доход,
            null, null, "study", null, null, null);
        // Gives null when creation did not succeed.
        return итог.Удалось ? итог.Запись : null;
    }
}
