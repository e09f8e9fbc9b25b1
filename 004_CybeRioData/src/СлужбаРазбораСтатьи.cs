/*
 * Builds a breakdown report for one slice of confirmed operations, which is an article with its
 * whole subtree, a place (shop or contact with nested ones), or a participant with nested ones.
 * The three public entry points find the subject, work out the period and build a predicate over a
 * split row's article, shop, contact and participant ids. They then hand it to Собрать. Собрать
 * loads the split rows of the period and of the same period a year earlier in one query, converts
 * each amount to the base currency and applies a sign. It then groups the matching rows by month,
 * child or root article, place, participant, tag, weekday and largest operation.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Полный разбор одного куста: статья со всей её ветвью, или человек (место / участник).</summary>
public sealed class СлужбаРазбораСтатьи
{
    private КонтекстБазы _база;
    private readonly СлужбаКурсов _курсы;
    public СлужбаРазбораСтатьи(КонтекстБазы база)
    {
        _база = база;
        // The rate service works over the same context instance as the rest of this class.
        _курсы = new СлужбаКурсов(_база);
    }

    /// <summary>Разбор статьи: сама статья и всё ниже неё в дереве.</summary>
    public РазборСтатьи? Разобрать(Guid статьяИд, DateOnly сегодня, int месяцев = 12)
    {
        // The period starts on the first day of a month and ends on the given day. If today is in
        // March and месяцев is 12, the start is the 1st of April a year earlier, so the current
        // month counts as one of the twelve.
        var с = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-(месяцев - 1));
        return Разобрать(статьяИд, с, сегодня);
    }

    /// <summary>Разбор статьи за произвольный период: сама статья и всё ниже неё в дереве.</summary>
    public РазборСтатьи? Разобрать(Guid статьяИд, DateOnly с, DateOnly по)
    {
        // Every article is loaded untracked once; the subtree filtering below and the grouping in
        // Собрать run in memory over this list.
        var все = _база.Статьи.AsNoTracking().ToList();
        var статья = все.FirstOrDefault(x => x.Ид == статьяИд);
        if (статья is null) return null;

        // сама статья и всё, что под ней: ищем по полным путям, потомок — тот, чей путь
        // идёт «папкой» ниже
        var ветвь = все.Where(x => Путь.ВходитВ(x.Путь, статья.Путь)).Select(x => x.Ид).ToHashSet();

        // The predicate ignores place and participant and checks only the row's article. Passing
        // the article itself makes Собрать split the shares by its direct children.
        return Собрать(ЧтоПодЛупой.Статья, статья.Ид, статья.Название, статья.Тип, все, с, по,
            (стИд, _, _, _) => ветвь.Contains(стИд), статья);
    }

    /// <summary>Разбор места: магазина или контакта вместе со всеми вложенными.</summary>
    public РазборСтатьи? РазобратьМесто(Guid местоИд, DateOnly сегодня, int месяцев = 12)
    {
        // A shop is looked up first, and contacts are searched only when no shop has this id.
        var магазин = _база.Магазины.AsNoTracking().FirstOrDefault(м => м.Ид == местоИд);
        var контакт = магазин is null ? _база.Контакты.AsNoTracking().FirstOrDefault(к => к.Ид == местоИд) : null;
        if (магазин is null && контакт is null) return null;

        var все = _база.Статьи.AsNoTracking().ToList();
        // Shops are always reported as expenses.
        var тип = ТипСтатьи.Расход;
        var свои = контакт is null
            ? ДеревоСправочника.СВложенными(_база.Магазины.AsNoTracking().ToList(), местоИд)
            : ДеревоСправочника.СВложенными(_база.Контакты.AsNoTracking().ToList(), местоИд);
        if (контакт is not null)
        {
            // For a contact, the direction is chosen by counting its operations of either kind
            // across all dates, not only the period. A tie keeps Расход.
            var расходов = _база.Операции.AsNoTracking()
                .Count(о => о.КонтактИд != null && свои.Contains(о.КонтактИд.Value) && о.Вид == ВидОперации.Расход);
            var доходов = _база.Операции.AsNoTracking()
                .Count(о => о.КонтактИд != null && свои.Contains(о.КонтактИд.Value) && о.Вид == ВидОперации.Доход);
            тип = доходов > расходов ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        }
        var своя = магазин is not null
            ? (Func<Guid, Guid?, Guid?, Guid?, bool>?)((стИд, маг, _, _) => маг.HasValue && свои.Contains(маг.Value))
            : ((стИд, _, конт, _) => конт.HasValue && свои.Contains(конт.Value));

        return Собрать(ЧтоПодЛупой.Место, местоИд, магазин?.Название ?? контакт!.Название, тип, все,
            new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-(месяцев - 1)), сегодня, своя!, null);
    }

    /// <summary>Разбор участника: операции его самого и всех вложенных участников,
    /// по расходам или по доходам.</summary>
    public РазборСтатьи? РазобратьУчастника(Guid участникИд, DateOnly сегодня, int месяцев = 12,
        ТипСтатьи тип = ТипСтатьи.Расход)
    {
        // Unlike a place, a participant's direction comes from the caller, with expenses as the
        // default.
        var участник = _база.Участники.AsNoTracking().FirstOrDefault(у => у.Ид == участникИд);
        if (участник is null) return null;

        var все = _база.Статьи.AsNoTracking().ToList();
        var свои = ДеревоСправочника.СВложенными(_база.Участники.AsNoTracking().ToList(), участникИд);

        return Собрать(ЧтоПодЛупой.Участник, участникИд, участник.Название, тип, все,
            new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-(месяцев - 1)), сегодня,
            (стИд, маг, конт, у) => у.HasValue && свои.Contains(у.Value), null);
    }

    /// <summary>Общий разбор: подходит ли строка под куст (по статье — итоги, по месту и участнику —
    /// списки), набор статей для подсчёта расходов, и собственно сборка результата.</summary>
    private РазборСтатьи Собрать(ЧтоПодЛупой что, Guid ид, string название, ТипСтатьи тип,
        List<Статья> статьи, DateOnly с, DateOnly по,
        Func<Guid, Guid?, Guid?, Guid?, bool> своя,   // СтатьяИд, магазин (слой), контакт, участник
        Статья? статья)
    {
        // Maps article ids to articles for the root walk and name lookups further down.
        var поИд = статьи.ToDictionary(x => x.Ид);
        var вид = тип == ТипСтатьи.Расход ? ВидОперации.Расход : ВидОперации.Доход;
        var началоИстории = с;

        // один запрос: операции периода и того же периода годом раньше — чтобы сравнивать
        // месяцы с прошлым годом без отдельного запроса
        var первыйМесяц = new DateOnly(с.Year, с.Month, 1);
        // Months from the first month of с to по inclusive. From April of one year to March of the
        // next gives 12 + 3 − 4 + 1 = 12.
        var месяцев = (по.Year - первыйМесяц.Year) * 12 + по.Month - первыйМесяц.Month + 1;
        var сГодНазад = с.AddYears(-1);
        var поГодНазад = по.AddYears(-1);
        var курсы = ЕдиницаЗаписи.За(_база, сГодНазад, по);

        // For expenses, income operations are also fetched so that Возврат can assign them a sign.
        // The date filter keeps both the current window and the window a year earlier.
        var строки = _база.Разбиения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Подтверждена
                && (h.о.Вид == вид || (вид == ВидОперации.Расход && h.о.Вид == ВидОперации.Доход))
                && ((h.о.Дата >= сГодНазад && h.о.Дата <= поГодНазад) || (h.о.Дата >= с && h.о.Дата <= по)))
            .Select(h => new { h.о.Ид, h.о.Дата, h.о.Вид, h.о.МагазинИд, h.о.КонтактИд, h.о.УчастникИд,
                               h.о.Примечание, ПримечаниеСтроки = h.р.Примечание, h.р.СтатьяИд, h.р.Сумма })
            .ToList();

        // Holds the rows of the period that match the predicate, each amount already signed and in
        // base currency.
        var всеВБазовой = new List<(Guid Оп, DateOnly Дата, Guid? Место, Guid? Участник,
                                    string? Примечание, Guid Статья, decimal Сумма, string? ПримечаниеСтроки)>();
        var годНазад = new List<(DateOnly Дата, decimal Сумма)>();
        var итого = 0m;
        var былоГодНазад = false;
        // Loaded once and reused for the sign of every row.
        var вычитаемыеСтатьи = Возврат.РасходныеСтатьи(_база);
        foreach (var x in строки)
        {
            // Rows whose operation note or split note is marked by НеУчитывать are dropped before
            // any sum.
            if (НеУчитывать.Строка(x.Примечание, x.ПримечаниеСтроки)) continue;
            var знак = вид == ВидОперации.Расход
                ? Возврат.ЗнакРасхода(x.Вид, x.СтатьяИд, вычитаемыеСтатьи)
                : Возврат.ЭтоДоход(x.Вид, x.СтатьяИд, вычитаемыеСтатьи) ? 1 : 0;
            // Rows with a zero sign or without a rate for their operation are skipped.
            if (знак == 0 || !курсы.TryGetValue(x.Ид, out var курс)) continue;
            var вБазовой = _курсы.ВБазовой(x.Сумма, курс, x.Дата);
            // A failed conversion drops the row rather than counting it as zero.
            if (вБазовой is null) continue;
            var суммаВБазовой = знак * Деньги.ДоМинорной(вБазовой.Value);
            // When an operation has both a shop and a contact, the shop is used as the place.
            var место = x.МагазинИд ?? x.КонтактИд;
            // за год до периода — только чтобы сравнить месяцы с прошлым годом, не считается
            if (x.Дата < с)
            {
                // The flag is set for any year-ago row, even one outside the slice.
                былоГодНазад = true;
                if (своя(x.СтатьяИд, x.МагазинИд, x.КонтактИд, x.УчастникИд))
                    годНазад.Add((x.Дата, суммаВБазовой));
                continue;
            }
            // итого sums every row of the period of this direction, not just the slice, so it
            // serves as the overall total next to the slice sum.
            итого += суммаВБазовой;
            if (своя(x.СтатьяИд, x.МагазинИд, x.КонтактИд, x.УчастникИд))
                всеВБазовой.Add((x.Ид, x.Дата, место, x.УчастникИд, x.Примечание, x.СтатьяИд, суммаВБазовой, x.ПримечаниеСтроки));
        }

        // A month can cover only part of a custom period, because its range starts on the 1st
        // while rows come only from с onward.
        var месяцы = Enumerable.Range(0, месяцев).Select(i =>
        {
            var м = первыйМесяц.AddMonths(i);
            var конец = м.AddMonths(1);
            var строкиМесяца = всеВБазовой.Where(з => з.Дата >= м && з.Дата < конец).ToList();
            var месяцГодНазад = годНазад
                .Where(з => з.Дата >= м.AddYears(-1) && з.Дата < конец.AddYears(-1))
                .Sum(з => з.Сумма);
            return new МесяцРазбора(м, Деньги.ДоМинорной(строкиМесяца.Sum(з => з.Сумма)),
                строкиМесяца.Select(з => з.Оп).Distinct().Count(), Деньги.ДоМинорной(месяцГодНазад));
        }).ToList();

        var статьи1 = new List<ДоляРазбора>();
        if (статья is not null)
        {
            // доли внутри статьи — по её прямым детям, каждый со всей своей ветвью (одна операция
            // может попасть в разные ветки)
            foreach (var ребёнок in статьи.Where(х => х.РодительИд == статья.Ид).OrderBy(х => х.Порядок))
            {
                // Each child's share includes its whole subtree, and split rows can put one
                // operation into several children.
                var подветвь = статьи.Where(х => Путь.ВходитВ(х.Путь, ребёнок.Путь)).Select(х => х.Ид).ToHashSet();
                var строкиРебёнка = всеВБазовой.Where(з => подветвь.Contains(з.Статья)).ToList();
                if (строкиРебёнка.Count == 0) continue;
                статьи1.Add(new ДоляРазбора(ребёнок.Ид, ребёнок.Название, Деньги.ДоМинорной(строкиРебёнка.Sum(з => з.Сумма)),
                    строкиРебёнка.Select(з => з.Оп).Distinct().Count()));
            }
            // строки, прямо на самой статье, без вложенных — только если есть доли детей
            if (статьи1.Count > 0)
            {
                // Rows booked directly on the article are shown only when at least one child has
                // rows.
                var строкиСамой = всеВБазовой.Where(з => з.Статья == статья.Ид).ToList();
                if (строкиСамой.Count > 0)
                    статьи1.Add(new ДоляРазбора(статья.Ид, "сама статья, без вложенных", Деньги.ДоМинорной(строкиСамой.Sum(з => з.Сумма)),
                        строкиСамой.Select(з => з.Оп).Distinct().Count()));
            }
        }
        else
        {
            // Climbs parents until one is missing from the dictionary and returns the topmost
            // article reached.
            Guid корень(Guid стИд)
            {
                var x = поИд[стИд];
                while (x.РодительИд is { } р && поИд.TryGetValue(р, out var родитель)) x = родитель;
                return x.Ид;
            }
            var поКорням = всеВБазовой.GroupBy(з => корень(з.Статья));
            foreach (var группа in поКорням)
                статьи1.Add(new ДоляРазбора(группа.Key, поИд[группа.Key].Название,
                    Деньги.ДоМинорной(группа.Sum(з => з.Сумма)),
                    группа.Select(з => з.Оп).Distinct().Count()));
        }

        // Shares of both kinds end up sorted by amount, largest first.
        статьи1 = статьи1.OrderByDescending(д => д.Сумма).ToList();

        // места, контакты и участники — три запроса на весь разбор, дальше — поиск в словаре
        var магазины = _база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
        // Names are looked up in these dictionaries rather than queried per row.
        var контакты = _база.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название);
        var участники = _база.Участники.AsNoTracking().ToDictionary(у => у.Ид, у => у.Название);

        List<ДоляРазбора> доляПо(Func<(Guid Оп, DateOnly Дата, Guid? Место, Guid? Участник,
                                       string? Примечание, Guid Статья, decimal Сумма, string? ПримечаниеСтроки), Guid?> ключ, Func<Guid?, string> имя) =>
            всеВБазовой.GroupBy(ключ)
                .Select(g => new ДоляРазбора(g.Key, имя(g.Key), Деньги.ДоМинорной(g.Sum(з => з.Сумма)),
                    g.Select(з => з.Оп).Distinct().Count()))
                .OrderByDescending(д => д.Сумма).ToList();

        // по месту — первые семь, по участнику — полный перечень; если участник один и он
        // не указан, перечень пуст
        var места = доляПо(з => з.Место, id => id is null ? "без места"
            : магазины.GetValueOrDefault(id.Value) ?? контакты.GetValueOrDefault(id.Value) ?? "—").Take(7).ToList();
        // Rows without a participant form their own group under "не указан".
        var участники1 = доляПо(з => з.Участник, id => id is null ? "не указан" : участники.GetValueOrDefault(id.Value, "—"));
        // A single unnamed group is cleared, while a single named participant stays in the list.
        if (участники1.Count == 1) участники1 = участники1[0].Ид is null ? new List<ДоляРазбора>() : участники1;

        // доли по хештегам из примечаний операции и строки
        var теги = СлужбаРазбораПроекта.ПоТегам(всеВБазовой.Select(з => (з.Оп, Хештеги.Вместе(з.Примечание, з.ПримечаниеСтроки), з.Сумма)));

        // Weekday names start on Monday.
        var дни = new[] { "понедельник", "вторник", "среда", "четверг", "пятница", "суббота", "воскресенье" };
        var дняНедели = Enumerable.Range(0, 7).Select(i =>
        {
            // DayOfWeek starts at Sunday = 0, so (i + 1) % 7 maps i = 0 to Monday and i = 6 to
            // Sunday.
            var день = (DayOfWeek)((i + 1) % 7);
            var строкиДня = всеВБазовой.Where(з => з.Дата.DayOfWeek == день).ToList();
            return new ДоляРазбора(null, дни[i], Деньги.ДоМинорной(строкиДня.Sum(з => з.Сумма)),
                строкиДня.Select(з => з.Оп).Distinct().Count());
        }).ToList();

        // The five largest operations by their summed rows in the slice. Date, article, place and
        // note come from the first row of each group.
        var крупные = всеВБазовой.GroupBy(з => з.Оп)
            .Select(г => new
            {
                Оп = г.Key,
                Дата = г.First().Дата,
                Сумма = г.Sum(з => з.Сумма),
                Статья = г.First().Статья,
                Место = г.First().Место,
                Примечание = г.First().Примечание,
            })
            .OrderByDescending(з => з.Сумма)
            .Take(5)
            .Select(з => new КрупнаяЗапись(з.Оп, з.Дата, Деньги.ДоМинорной(з.Сумма),
                поИд.GetValueOrDefault(з.Статья)?.Название ?? "—",
                з.Место is { } id ? магазины.GetValueOrDefault(id) ?? контакты.GetValueOrDefault(id) ?? string.Empty : string.Empty,
                з.Примечание ?? string.Empty))
            .ToList();

        // The report carries the slice sum and the overall total side by side, plus the year-ago
        // slice sum and the flag telling whether any year-ago data existed.
        return new РазборСтатьи(что, ид, название, тип, началоИстории, по, месяцев,
            Деньги.ДоМинорной(всеВБазовой.Sum(з => з.Сумма)), Деньги.ДоМинорной(итого), всеВБазовой.Select(з => з.Оп).Distinct().Count(),
            месяцы, статьи1, места, участники1, теги, дняНедели, крупные, Деньги.ДоМинорной(годНазад.Sum(з => з.Сумма)),
            былоГодНазад);
    }
}
