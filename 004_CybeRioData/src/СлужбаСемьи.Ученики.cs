/*
 * Builds the students' part of the family service. It produces a summary of active students, money
 * received and debts, payment lists per student and for all students, a plain-text income report,
 * and pocket-money accounts for children. The read methods query the shared dbContext without
 * tracking. They combine project payments from ТратыПроектов with lesson names and people. The
 * pocket-money methods depend on order: Выдать refuses until ЗавестиКарман has linked an account
 * to the person.
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Семья: сводка учеников и оплаты по занятиям.</summary>
public sealed partial class СлужбаСемьи
{
    /// <summary>Сводка по ученикам: сколько активных, сколько получено
    /// за месяц и за год, кто и сколько должен.</summary>
    public СводкаУчениковСемьи Ученики(DateOnly сегодня)
    {
        IQueryable<ЧеловекСемьи> ребята = dbContext.ЛюдиСемьи.AsNoTracking().
            Where(ч => ч.Роль == РольВСемье.Ученик);
        // Loaded into memory once so the loop below can call Занятия and Расчёт per student;
        // archived students stay in the list because their debts still count.
        var ид = ребята.Select(ч => new { ч.Ид, ч.Архивный }).ToList();
        var активные = ид.Where(ч => !ч.Архивный).Select(ч => ч.Ид).ToList();
        var проекты = ПроектыУчеников();
        // The month range runs from the 1st through today inclusive, so on the 15th it covers 15
        // days.
        long поТекущемуМесяцу = ТратыПроектов.Получено(dbContext, проекты, new DateOnly(
            сегодня.Year, сегодня.Month, 1), сегодня);
        // Twelve months back plus one day: on the 15th it starts on the 16th of the same month a
        // year earlier, giving a full year that ends today.
        long поГоду = ТратыПроектов.Получено(dbContext, проекты, сегодня.AddMonths(-12).
            AddDays(1), сегодня);
        int должников = 0;
        int двое = 0;
        int ушли = 0;
        long долг = 0;
        foreach (var ч in ид)
        {
            var расчёты = Занятия(ч.Ид).Select(з => (з.Закрыто, Расчёт(з.Ид, сегодня))).ToList();
            // Negative debts (overpayment) are clamped to zero per lesson, so an overpayment of
            // 300 on one lesson does not offset a debt of 500 on another, and the student owes
            // 500.
            long своиДолги = расчёты.Sum(р => Math.Max(0, р.Item2.Долг));
            if (своиДолги > 0)
            {
                должников++;
                долг += своиДолги;
                // Ушли counts only archived students who still owe money.
                if (ч.Архивный)
                    ушли++;
            }
            // Ушедшие и закрытые занятия в «не оплатили месяц» не считаются.
            if (!ч.Архивный && расчёты.Any(р => !р.Item1 && р.Item2.МесяцОплачен == false))
                двое++;
        }
        // Only the first five values go through the constructor; the two counters are set as init
        // properties.
        return new СводкаУчениковСемьи(активные.Count, поТекущемуМесяцу, поГоду, должников,
            долг)
        {
            НеОплатилиМесяц = двое,
            Ушли = ушли
        };
    }

    /// <summary>Что пришло конкретному ученику и на что: оплаты его
    /// ветки, сгруппированные по занятиям.</summary>
    public (long ВсеГоды, IReadOnlyList<(string Проект, long Сумма)> ПоПроектам) Получено(
        Guid ид, DateOnly с, DateOnly по)
    {
        // Payments are taken across the person's whole branch, not only lesson projects, so branch
        // payments with no matching lesson fall into the «прочее» group.
        var оплаты = ТратыПроектов.Оплаты(dbContext, ВеткаЧеловека(ид), с, по);
        IQueryable<ЗанятиеСемьи> занятия = dbContext.ЗанятияСемьи.AsNoTracking().
            Where(з => з.ЧеловекИд == ид && з.ПроектИд != null);
        var названия = занятия.Select(з => new { з.ПроектИд, з.Название }).ToList();
        // Each payment is named after the first of this person's lessons with the same project;
        // groups are then summed and sorted largest first, e.g. 1200 for one lesson before 800 for
        // another.
        var поЗанятиям = оплаты.GroupBy(о => названия.FirstOrDefault(з => з.ПроектИд == о.ПроектИд)?.Название ?? "прочее")
            .Select(г => (название: г.Key, сумма: г.Sum(о => о.Сумма)))
            .OrderByDescending(х => х.сумма).ToList();
        return (оплаты.Sum(о => о.Сумма), поЗанятиям);
    }

    /// <summary>Оплаты за учеников за период: кто, за какое занятие
    /// и от кого.</summary>
    public IReadOnlyList<ОплатаУченика> ОплатыУчеников(DateOnly с, DateOnly по)
    {
        var оплаты = ТратыПроектов.Оплаты(dbContext, ПроектыУчеников(), с, по);
        // With no payments, return before loading people, lessons and contacts.
        if (оплаты.Count == 0)
            return [];
        IQueryable<ЧеловекСемьи> ребята = dbContext.ЛюдиСемьи.AsNoTracking().
            Where(ч => ч.Роль == РольВСемье.Ученик);
        var люди = ребята.Select(ч => new { ч.Ид, ч.Название, ч.ПроектИд }).ToList();
        // Maps every project in a student's branch to that student; TryAdd keeps the first student
        // found, so a project shared by two branches is credited to whichever student the query
        // returned first.
        var чей = new Dictionary<Guid, Guid>();
        foreach (var л in люди)
            foreach (var род in ВеткаЧеловека(л.Ид))
                чей.TryAdd(род, л.Ид);
        var иды = люди.Select(л => л.Ид).ToList();
        IQueryable<ЗанятиеСемьи> все = dbContext.ЗанятияСемьи.AsNoTracking().
            Where(з => иды.Contains(з.ЧеловекИд));
        var занятия = все.Select(з => new { з.ЧеловекИд, з.Название, з.ПроектИд }).ToList();
        // All contacts are loaded into a dictionary once, so the per-payment lookup below runs no
        // further queries.
        var контакты = dbContext.Контакты.AsNoTracking().
            ToDictionary(к => к.Ид, к => к.Название);
        return оплаты.OrderBy(о => о.Дата).Select(о =>
        {
            var занятие = занятия.FirstOrDefault(
                з => з.ПроектИд == о.ПроектИд);
            // The owner is resolved in two steps: first the student whose lesson has the payment's
            // project, otherwise the student whose branch contains that project; with neither, кто
            // is null and the line reads «на всех учеников».
            var кто = занятие == null
                ? о.ПроектИд is Guid п && чей.TryGetValue(п, out var обладатель)
                    ? люди.FirstOrDefault(л => л.Ид == обладатель)
                    : null
                : люди.FirstOrDefault(л => л.Ид == занятие.ЧеловекИд);
            return new ОплатаУченика(о.Дата, о.Сумма, кто?.Название ?? "на всех учеников",
                занятие?.Название, о.КонтактИд is Guid к
                    ? контакты.GetValueOrDefault(к) : null);
        }).ToList();
    }

    /// <summary>Список «кто сколько дал» для чеков в «Мой налог»:
    /// дата и сумма каждой оплаты.</summary>
    public static string ДоходТекстом(string заголовок,
        IReadOnlyList<ОплатаУченика> оплаты, bool сИменами, Func<long, string> р)
    {
        // The heading is lowercased first, so «за » is removed wherever it occurs whether it was
        // capitalised or not, e.g. «За месяц» becomes «месяц».
        var строки = new List<string> { "Доход от занятий — " +
            заголовок.ToLowerInvariant().Replace("за ", string.Empty,
                StringComparison.Ordinal) };
        if (оплаты.Count == 0)
        {
            строки.Add("Оплат нет.");
            return string.Join(Environment.NewLine, строки);
        }
        // р formats amounts; the total is the plain sum of every payment in the list.
        строки.Add($"Получено {р(оплаты.Sum(о => о.Сумма))}, оплат {оплаты.Count}.");
        строки.Add(string.Empty);
        foreach (var о in оплаты)
        {
            // With names, a line shows the student, the lowercased lesson and the payer, e.g.
            // «Маша, английский»; without names it shows only the lesson, or «занятия» when there
            // is none.
            string кто = сИменами ? о.Ученик + (о.Занятие == null ? string.Empty :
                ", " + о.Занятие.ToLowerInvariant()) + (о.ОтКого == null ? string.Empty :
                    " (от: " + о.ОтКого + ")") : о.Занятие ?? "занятия";
            строки.Add($"{о.Дата:dd.MM} — {р(о.Сумма)} — {кто}");
        }
        строки.Add(string.Empty);
        строки.Add("Для «Мой налог»: каждая оплата — свой чек, с её днём и суммой. " +
            "Программа налог не считает и никуда не отправляет.");
        return string.Join(Environment.NewLine, строки);
    }

    /// <summary>Заводит ребёнку счёт карманных денег, если его ещё нет.</summary>
    public ИтогЗаписи ЗавестиКарман(Guid ид, string? название = null)
    {
        var ребёнок = dbContext.ЛюдиСемьи.FirstOrDefault(x => x.Ид == ид);
        if (ребёнок == null)
            return НетТакого(ид);
        // A stored account id that no longer matches an existing account is ignored, and a new
        // account is created.
        if (ребёнок.СчётИд is { } есть && dbContext.Счета.Any(с => с.Ид == есть))
            return ИтогЗаписи.Хорошо(есть);
        // The template is an active, non-group money account, preferring one named «Наличные» and
        // then the lowest Порядок; the new account takes its parent.
        var основа = dbContext.Счета.AsNoTracking().
            Where(с => !с.ЭтоГруппа && !с.Архивный && с.Вид == ВидСчёта.Деньги).
            OrderBy(с => с.Название == "Наличные" ? 0 : 1).ThenBy(с => с.Порядок).FirstOrDefault();
        // The currency comes from the parents' money when known, otherwise from the template
        // account; with neither, nothing is created.
        Guid? валюта = ВалютаДеньгРодителей()
            ?? (Guid?)основа?.ЕдиницаИд;
        if (валюта == null)
            return ИтогЗаписи.Плохо([new Возражение("ид",
                "В базе нет основной валюты — счёт не завести.")]);
        // When Чисто gives null, the name becomes «Карман» plus the child's name in the genitive,
        // e.g. «Карман Маши».
        var итог = new СлужбаСчетов(dbContext).Создать(Чисто(название) ??
            "Карман " + ВРодительном(ребёнок.Название), валюта.Value, ВидСчёта.Деньги,
            основа?.РодительИд, 0, null, null, false, "piggy");
        if (!итог.Удалось)
            return итог;
        // The person is read again before linking, and the link is saved only after the account
        // was created successfully.
        ребёнок = dbContext.ЛюдиСемьи.First(x => x.Ид == ид);
        ребёнок.СчётИд = итог.Запись;
        dbContext.SaveChanges();
        return итог;
    }

    /// <summary>Деньги на карман — перевод, операция владельца.</summary>
    public ИтогЗаписи Выдать(Guid ид, DateOnly дата, Guid откудаИд, long сумма)
    {
        var ребёнок = dbContext.ЛюдиСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид);
        if (ребёнок == null)
            return НетТакого(ид);
        // Only the stored id is checked here; the account has to be set up by ЗавестиКарман first.
        if (ребёнок.СчётИд is not Guid карман)
            return ИтогЗаписи.Плохо([new Возражение("ид", "Счёта карманных у ребёнка нет — заведите его в карточке.")]);
        // Zero and negative amounts are rejected before any transfer is written.
        if (сумма <= 0)
            return ИтогЗаписи.Плохо([new Возражение("сумма", "Сумма — больше нуля.")]);
        return new СлужбаОпераций(dbContext).ЗаписатьПеревод(дата, откудаИд, карман, сумма, null,
            "Карманные — " + ребёнок.Название);
    }

    /// <summary>Имя в родительном падеже — для названия кармана.
    /// Составные имена (с пробелом) и совсем короткие не меняются.</summary>
    public static string ВРодительном(string имя)
    {
        string основа = имя.Trim();
        // Names shorter than two characters or containing a space are returned trimmed but
        // otherwise unchanged.
        if (основа.Length < 2 || основа.Contains(' '))
            return основа;
        // Only the ending is compared in lower case; the lowercase suffix is appended to the
        // original stem.
        char последняя = char.ToLowerInvariant(основа[^1]);
        char предпоследняя = char.ToLowerInvariant(основа[^2]);
        // Examples: «Маша» → «Маши» (after ш), «Анна» → «Анны», «Катя» → «Кати», «Андрей» →
        // «Андрея», «Иван» → «Ивана»; names with other endings, such as a soft sign, stay as they
        // are.
        return последняя switch
        {
            'а' => основа[..^1] + ("гкхжчшщ".Contains(предпоследняя) ? "и" : "ы"),
            'я' => основа[..^1] + "и",
            'й' => основа[..^1] + "я",
            _ => "бвгджзклмнпрстфхцчшщ".Contains(последняя) ? основа + "а" : основа
        };
    }
}
