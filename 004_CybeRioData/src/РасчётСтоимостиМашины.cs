/*
 * Computes a car's cost of ownership, cost per kilometre and fuel use per 100 km from confirmed
 * ledger records and mileage readings. ИтогВладения builds a window from Начало and Конец, which
 * scan mileage dates, spending of the car's project branch and, for the end, movements on the
 * car's account, then passes that window to Посчитать. Посчитать picks a spending source: the
 * project branch, or the «Автомобиль» article branch when the car has no project and at most one
 * non-archived car exists. It then builds a signed ledger converted to the base unit, nets account
 * transfers and fixes mileage at the window edges through НаГранице. The fuel figures reuse that
 * ledger, the boundary readings and the litre unit.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Что автомобиль стоит — и что он стоит на километр. Деньги — суммами из ленты (по проекту машины
/// или по ветке статьи «Автомобиль»), километры — показаниями пробега, суммы — в базовой валюте.
/// </summary>
public static class РасчётСтоимостиМашины
{
    /// <summary>Сколько дней до ближайшего показания пробега ещё считаются «рядом».</summary>
    public const int ДнейДоСоседа = 45;

    /// <summary>Проект и все его вложенные проекты (по префиксу пути); без проекта — пусто.</summary>
    private static List<Guid> ВеткаПроекта(КонтекстБазы база, Guid? проектИд)
    {
        // Returns an empty list when the id is null or no project has that id; callers treat an
        // empty list as "no project spending".
        if (проектИд is not { } ид || база.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == ид)
                is not { } проект)
            return [];
        // The prefix match on Путь includes the project itself, so a project with two nested ones
        // yields three ids.
        return база.Проекты.AsNoTracking().Where(п => п.Путь.StartsWith(проект.Путь)).Select(п => п.Ид)
            .ToList();
    }

    /// <summary>Начало окна машины: самое раннее из её показаний пробега и подтверждённых трат её проектов;
    /// пусто — двенадцать месяцев до сегодня.</summary>
    public static DateOnly Начало(КонтекстБазы база, Guid машинаИд, DateOnly сегодня)
    {
        var машина = база.Машины.AsNoTracking().FirstOrDefault(м => м.Ид == машинаИд);
        // Cast to nullable so that Min over no rows gives null instead of failing.
        DateOnly? самаяПервая = база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд)
            .Select(п => (DateOnly?)п.Дата).Min();
        List<Guid> ветка = ВеткаПроекта(база, машина?.ПроектИд);
        // A split belongs to the branch when its own project is in it; a split without a project
        // falls back to its operation's project. Unlike Конец, future-dated records are not
        // excluded here.
        DateOnly? первыйТрата = ветка.Count == 0
            ? null
            : база.Разбиения.AsNoTracking().Join(база.Операции.AsNoTracking(), р => р.ОперацияИд,
                    о => о.Ид, (р, о) => new { р, о })
                .Where(h => h.о.Подтверждена && (h.р.ПроектИд != null && ветка.Contains(h.р.ПроектИд.Value) ||
                                                 h.р.ПроектИд == null && h.о.ПроектИд != null &&
                                                 ветка.Contains(h.о.ПроектИд.Value)))
                .Select(h => (DateOnly?)h.о.Дата).Min();
        // OfType drops the nulls, leaving zero, one or two dates.
        List<DateOnly> время = [.. new DateOnly?[] { самаяПервая, первыйТрата }.OfType<DateOnly>()];
        // With no mileage and no spending the window starts at сегодня.
        return время.Count > 0 ? время.Min() : сегодня;
    }

    /// <summary>
    /// Конец окна машины: самое позднее (не позже сегодня) из её показаний пробега, подтверждённых трат
    /// её проектов и подтверждённых движений по её счёту; пусто — сегодня.
    /// </summary>
    public static DateOnly Конец(КонтекстБазы база, Guid машинаИд, DateOnly сегодня)
    {
        var машина = база.Машины.AsNoTracking().FirstOrDefault(м => м.Ид == машинаИд);
        // Only readings up to сегодня count, so a future reading cannot push the end past today.
        DateOnly? последнийПробег = база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд && п.Дата <= сегодня)
            .Select(п => (DateOnly?)п.Дата).Max();
        List<Guid> ветка = ВеткаПроекта(база, машина?.ПроектИд);
        // Same split-or-operation project rule as in Начало, limited to dates up to today.
        DateOnly? последняяТрата = ветка.Count == 0
            ? null
            : база.Разбиения.AsNoTracking().Join(база.Операции.AsNoTracking(), р => р.ОперацияИд,
                    о => о.Ид, (р, о) => new { р, о })
                .Where(h => h.о.Подтверждена && h.о.Дата <= сегодня && (h.р.ПроектИд != null && ветка.Contains(h.р.ПроектИд.Value) ||
                                                                        h.р.ПроектИд == null && h.о.ПроектИд != null &&
                                                                        ветка.Contains(h.о.ПроектИд.Value)))
                .Select(h => (DateOnly?)h.о.Дата).Max();
        // Движения по счёту машины (покупка, продажа) — тоже её след.
        DateOnly? покупка = машина?.СчётИд is { } вещь
            ? база.Движения.AsNoTracking().Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид,
                    (д, о) => new { д, о })
                .Where(h => h.д.СчётИд == вещь && h.о.Подтверждена && h.о.Дата <= сегодня)
                .Select(h => (DateOnly?)h.о.Дата).Max()
            : null;
        List<DateOnly> живые = [.. new DateOnly?[] { последнийПробег, последняяТрата, покупка }.OfType<DateOnly>()];
        // Latest of up to three dates: mileage on 10 May, last spend on 2 June and a sale transfer
        // on 15 June give 15 June.
        return живые.Count > 0 ? живые.Max() : сегодня;
    }

    /// <summary>
    /// Totals over the car's whole recorded history.
    /// </summary>
    public static СтоимостьМашины ИтогВладения(КонтекстБазы база, Guid машинаИд, DateOnly сегодня)
    {
        DateOnly конец = Конец(база, машинаИд, сегодня);
        DateOnly началоВремени = Начало(база, машинаИд, сегодня);
        // Начало does not cap future dates while Конец does, so the start can fall after the end.
        // If the only record is a reading dated next month, Конец falls back to today and the
        // start is clamped to today as well.
        return Посчитать(база, машинаИд, началоВремени <= конец ? началоВремени : конец, конец);
    }

    /// <summary>Корневая расходная статья «Автомобиль»; если её слили в другую — та, куда слили.</summary>
    public static Статья? ВеткаАвтомобиль(КонтекстБазы база)
    {
        // A root expense article named exactly «Автомобиль» is used first.
        Статья? статья = база.Статьи.AsNoTracking()
            .FirstOrDefault(с => с.Название == "Автомобиль" && с.РодительИд == null && с.Тип == ТипСтатьи.Расход);
        if (статья is not null)
            return статья;
        // Otherwise the id returned by СлужбаСтатей.КудаСлитаПоИмени for that name and type is
        // loaded; the result is null when the call returns nothing or no article has that id.
        if (new СлужбаСтатей(база).КудаСлитаПоИмени("Автомобиль", ТипСтатьи.Расход, true) is not { } цель)
            return null;
        return база.Статьи.AsNoTracking().FirstOrDefault(с => с.Ид == цель);
    }

    /// <summary>
    /// Costs for one car over [с, по], both ends inclusive. First throws when the car id is
    /// unknown.
    /// </summary>
    public static СтоимостьМашины Посчитать(КонтекстБазы база, Guid машинаИд, DateOnly с, DateOnly по)
    {
        var машина = база.Машины.AsNoTracking().Include(м => м.Проект)
            .First(м => м.Ид == машинаИд);
        var курсы = new СлужбаКурсов(база);
        string? источник = null;
        // When источник stays null, the ledger is empty and every spending total is zero; причина
        // then explains why.
        string? причина = null;
        // Проект есть — траты его и вложенных проектов; проекта нет и машина одна — ветка статьи «Автомобиль».
        List<Guid> проекты = ВеткаПроекта(база, машина.ПроектИд);
        List<Guid> статьиАвто = [];
        if (машина.ПроектИд is not null)
            источник = $"записи проекта «{машина.Проект?.Название}»{(проекты.Count > 1 ? " и вложенных" : string.Empty)}";
        else
        {
            Статья? автомобиль = ВеткаАвтомобиль(база);
            // The article branch is attributed to this car only when the count of non-archived
            // cars is at most one.
            int машин = база.Машины.AsNoTracking().Count(м => !м.Архивная);
            if (автомобиль is null)
                причина = "Укажите машине проект в её карточке — по нему из ленты соберутся её траты.";
            else if (машин > 1)
                причина = "Машин несколько, а проекта у этой нет — траты ветки «Автомобиль» не разделить. " +
                          "Укажите проект в карточке машины.";
            else
            {
                // Prefix match on Путь gives the article and all of its nested articles.
                статьиАвто = база.Статьи.AsNoTracking().Where(х => х.Путь.StartsWith(автомобиль.Путь))
                    .Select(х => х.Ид).ToList();
                источник = "статьи ветки «Автомобиль» (проекта у машины нет)";
            }
        }

        // Only confirmed expense and income operations inside the window enter. Income is kept so
        // that refunds can be netted below.
        var фильтр = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Подтверждена && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход) &&
                        h.о.Дата >= с && h.о.Дата <= по);
        var записи = from x in фильтр
            select new
            {
                // ПроектЗаписи carries the operation's project for splits that have no project of
                // their own.
                x.о.Ид, x.о.Дата, x.о.Вид, x.р.СтатьяИд, x.р.ПроектИд, ПроектЗаписи = x.о.ПроектИд, x.р.Сумма,
                x.р.Количество, x.р.ЕдиницаИзмеренияИд
            };
        // Project ids take precedence; the article filter applies only when the car has no
        // project.
        if (проекты.Count > 0)
            записи = записи.Where(х => х.ПроектИд != null && проекты.Contains(х.ПроектИд.Value) ||
                                       х.ПроектИд == null && х.ПроектЗаписи != null && проекты.Contains(х.ПроектЗаписи.Value));
        else if (статьиАвто.Count > 0)
            записи = записи.Where(х => статьиАвто.Contains(х.СтатьяИд));
        // Возврат входит, только если его статья расходная; он уменьшает сумму.
        var расходные = Возврат.РасходныеСтатьи(база);
        // Expenses keep their amount and refunds flip sign, so a 3 000 fuel expense and a 500
        // refund contribute 3 000 and −500. Other income is dropped. The query is materialised
        // first because Возврат.Это runs in memory.
        var ledger = источник is null
            ? []
            : записи.ToList()
                .Where(х => х.Вид == ВидОперации.Расход || Возврат.Это(х.Вид, х.СтатьяИд, расходные))
                .Select(х => new
                {
                    х.Ид, х.Дата, х.СтатьяИд, Сумма = х.Вид == ВидОперации.Расход ? х.Сумма : -х.Сумма, х.Количество,
                    х.ЕдиницаИзмеренияИд
                })
                .ToList();

        // Приведение в базовую — операция за операцией, курсом её даты; без курса сумма остаётся как есть.
        List<Guid> иды = ledger.Select(х => х.Ид).Distinct().ToList();
        // Maps each operation to the unit of its first movement. Operations without movements are
        // absent from the map and keep their raw amount.
        Dictionary<Guid, Guid> единицаЗаписи = база.Движения.AsNoTracking()
            .Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд }).ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        // Null when курсы has no base unit, which turns every conversion off.
        Guid? базовая = курсы.Базовая?.Ид;
        // All article names are loaded once for labels; an unknown id shows as "—".
        Dictionary<Guid, string> статьи = база.Статьи.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);

        // Converts one amount at the rate for its own date, rounding away from zero (10.5 becomes
        // 11, −10.5 becomes −11). The amount stays unchanged when there is no base unit, no
        // movement, the unit is already the base one, or курсы has no rate.
        long ВБазовой(long сумма, Guid запись, DateOnly дата)
        {
            if (базовая is null || !единицаЗаписи.TryGetValue(запись, out Guid единица) || единица == базовая)
                return сумма;
            return курсы.ВБазовой(сумма, единица, дата) is { } вБазовой
                ? (long)Math.Round(вБазовой, MidpointRounding.AwayFromZero)
                : сумма;
        }

        // One row per article with its converted, refund-netted sum and its count of distinct
        // operations; several splits of one operation in the same article count once. Rows are
        // sorted largest first.
        List<СтатьяТратМашины> статьиТрат = ledger.GroupBy(х => х.СтатьяИд)
            .Select(г => new СтатьяТратМашины(г.Key, статьи.GetValueOrDefault(г.Key) ?? "—",
                г.Sum(х => ВБазовой(х.Сумма, х.Ид, х.Дата)), г.Select(х => х.Ид).Distinct().Count()))
            .OrderByDescending(х => х.Сумма)
            .ToList();
        // Gross cost is the sum of the article rows, so refunds are already netted out.
        long валовое = статьиТрат.Sum(х => х.Сумма);

        // Переводы по счёту машины (покупка и продажа) в окне.
        List<(DateOnly Дата, long Сумма)> продажи = [];
        // Only transfers on the car's own account inside the window, converted like ledger amounts
        // but by each movement's unit.
        if (машина.СчётИд is { } вещь)
            продажи = база.Движения.AsNoTracking()
                .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
                .Where(h => h.д.СчётИд == вещь && h.о.Вид == ВидОперации.Перевод && h.о.Подтверждена &&
                            h.о.Дата >= с && h.о.Дата <= по)
                .Select(h => new { h.о.Дата, h.д.Сумма, h.д.ЕдиницаИд }).ToList()
                .Select(п => (п.Дата, базовая is null || п.ЕдиницаИд == базовая
                    ? п.Сумма
                    : курсы.ВБазовой(п.Сумма, п.ЕдиницаИд, п.Дата) is { } вБазовой
                        ? (long)Math.Round(вБазовой, MidpointRounding.AwayFromZero)
                        : п.Сумма))
                .ToList();
        // The sign is flipped relative to the account: movements totalling −400 000 give 400 000,
        // and +500 000 gives −500 000.
        long продажа = -продажи.Sum(п => п.Сумма);

        // Sorted by date; НаГранице and the fuel span rely on this order.
        List<ТочкаПробега> пробег = база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд)
            .OrderBy(п => п.Дата)
            .Select(п => new ТочкаПробега(п.Дата, п.Км)).ToList();
        // The start boundary may look forward to a later reading, and the end boundary backward to
        // an earlier one.
        Граница? н = НаГранице(пробег, с, true);
        Граница? к = НаГранице(пробег, по, false);
        long? км = null;
        string? безКм = null;
        List<string> оговорки = [];
        long? суммаОкна = null;
        // Cost per km needs both boundaries and an end strictly after the start.
        if (н is null || к is null || к.Value.Дата <= н.Value.Дата)
            безКм = "Для расчёта на километр нужны два показания пробега за этот отрезок — внесите их кнопкой «Пробег…».";
        else if (к.Value.Км <= н.Value.Км)
            безКм = "Пробег за отрезок не вырос — на километр не посчитать.";
        else
        {
            // For example, 12 300 at the start and 13 800 at the end give 1 500 km.
            км = к.Value.Км - н.Value.Км;
            // Only boundaries interpolated across a neighbour more than ДнейДоСоседа days away get
            // a caveat.
            foreach (Граница граница in new[] { н.Value, к.Value })
                if (граница.Как == КакУзнан.ПоСреднему)
                    оговорки.Add($"пробег на {граница.Дата:dd.MM.yyyy} — по среднему между показаниями {граница.Соседи}");
            // A boundary date differs from the window edge only when НаГранице fell back to a
            // distant reading's own date. In that case the per-km cost uses spending between those
            // reading dates, not the whole window.
            if (н.Value.Дата > с || к.Value.Дата < по)
            {
                DateOnly отД = н.Value.Дата;
                DateOnly доД = к.Value.Дата;
                // Same netting as валовое plus продажа, limited to [отД, доД].
                суммаОкна = ledger.Where(х => х.Дата >= отД && х.Дата <= доД).Sum(х => ВБазовой(х.Сумма, х.Ид, х.Дата)) -
                            продажи.Where(п => п.Дата >= отД && п.Дата <= доД).Sum(п => п.Сумма);
                оговорки.Add(отД > с && доД < по
                    ? $"на километр — с {отД:dd.MM.yyyy} по {доД:dd.MM.yyyy}: за этим окном пробег не записан"
                    : отД > с
                        ? $"на километр — с {отД:dd.MM.yyyy}: раньше пробег не записан"
                        : $"на километр — по {доД:dd.MM.yyyy}: позже пробег не записан");
            }
        }

        // Расход на 100 км — по литрам заправок между показаниями пробега.
        decimal? литры = null;
        long? кмРасхода = null;
        string? безРасхода = null;
        decimal возвратЛитров = 0;
        int безЛитров = 0;
        string? статьиБезЛитров = null;
        // Interpolated boundaries are added so the span reaches the window edges; Рядом boundaries
        // are not added.
        List<ТочкаПробега> точки = пробег.Where(п => п.Дата >= с && п.Дата <= по).ToList();
        // Inserting at index 0 keeps date order: this boundary's date equals с, and every
        // remaining point in the window is later.
        if (н is { Как: КакУзнан.Между or КакУзнан.ПоСреднему } начало && точки.All(т => т.Дата != начало.Дата))
            точки.Insert(0, new ТочкаПробега(начало.Дата, начало.Км));
        if (к is { Как: КакУзнан.Между or КакУзнан.ПоСреднему } конец && точки.All(т => т.Дата != конец.Дата))
            точки.Add(new ТочкаПробега(конец.Дата, конец.Км));
        // The litre unit is found by its symbol; the first match is used.
        var литр = база.ЕдиницыИзмерения.AsNoTracking().Where(е => е.Обозначение == "л")
            .Select(е => new { е.Ид, е.ЗнаковПослеЗапятой }).FirstOrDefault();
        if (точки.Count < 2 || точки[^1].Км <= точки[0].Км)
            безРасхода = "Расход на 100 км посчитается, когда будут два показания пробега.";
        else if (литр is null)
            безРасхода = "Расход на 100 км считается по литрам: в заправках укажите количество в литрах.";
        else
        {
            // The quantity is divided by Деньги.Множитель of the unit's decimal places, and Abs
            // makes refund quantities positive.
            decimal Литры(long количество) =>
                Math.Abs(количество) / (decimal)Деньги.Множитель(литр.ЗнаковПослеЗапятой);

            ТочкаПробега последняя = точки[^1];
            HashSet<Guid> статьиЛитров = ledger.Where(х => х.ЕдиницаИзмеренияИд == литр.Ид && х.Количество > 0)
                .Select(х => х.СтатьяИд).ToHashSet();
            // Fuel articles are those that have litre records here and whose default unit is the
            // litre.
            HashSet<Guid> статьиТоплива = база.Статьи.AsNoTracking()
                .Where(х => статьиЛитров.Contains(х.Ид) && х.ЕдиницаИзмеренияПоУмолчаниюИд == литр.Ид)
                .Select(х => х.Ид).ToHashSet();

            // When no article qualifies, every article is treated as fuel.
            bool Топливо(Guid статья) => статьиТоплива.Count == 0 || статьиТоплива.Contains(статья);

            // Fill-ups are positive amounts with a positive litre quantity, dated no later than
            // the last reading.
            var заправки = ledger.Where(х => х.Сумма > 0 && х.ЕдиницаИзмеренияИд == литр.Ид && х.Количество > 0 &&
                                             х.Дата <= последняя.Дата && Топливо(х.СтатьяИд)).ToList();
            // Fuel bought before the first fill-up after the opening reading covered earlier
            // kilometres, so counting starts at the last reading before that fill-up. Readings on
            // 1, 10 and 20 Jan with a first fill-up on 15 Jan make 10 Jan the reference.
            DateOnly? первая = заправки.Where(х => х.Дата > точки[0].Дата).Select(х => (DateOnly?)х.Дата).Min();
            ТочкаПробега отсчёт = первая is { } перваяДата
                ? точки.LastOrDefault(т => т.Дата < перваяДата) ?? точки[0]
                : точки[0];
            // Strictly after the reference date, so a fill-up on that same day is left out.
            var вОкнеЗаправки = заправки.Where(х => х.Дата > отсчёт.Дата).ToList();
            if (вОкнеЗаправки.Count == 0 || последняя.Км <= отсчёт.Км)
                безРасхода = "Между показаниями пробега нет заправок с литрами — укажите в записи топлива количество в литрах.";
            else
            {
                decimal залито = вОкнеЗаправки.Sum(х => Литры(х.Количество!.Value));
                var заправкиПоДате = заправки.OrderBy(х => х.Дата).ToList();
                HashSet<Guid> вОкне = вОкнеЗаправки.Select(х => х.Ид).ToHashSet();
                // Average price per litre of the window's fill-ups, from raw amounts; zero when no
                // litres were poured.
                decimal цена = залито > 0 ? вОкнеЗаправки.Sum(х => (decimal)х.Сумма) / залито : 0;
                // Возврат топлива учитывается, если в десять дней до него была заправка из окна;
                // литры сверх полуторной цены возврата считаются по цене.
                возвратЛитров = ledger
                    .Where(х => х.Сумма < 0 && х.ЕдиницаИзмеренияИд == литр.Ид && х.Количество is { } количество &&
                                количество != 0 && Топливо(х.СтатьяИд))
                    .Where(х =>
                    {
                        // Each refund is tied to the latest fill-up on or up to ten days before
                        // its date, and it counts only if that fill-up is in the window.
                        var заправка = заправкиПоДате.LastOrDefault(з =>
                            з.Дата <= х.Дата && х.Дата.DayNumber - з.Дата.DayNumber <= 10);
                        return заправка != null && вОкне.Contains(заправка.Ид);
                    })
                    .Sum(х =>
                    {
                        decimal литров = Литры(х.Количество!.Value);
                        // With a price of 50 and a refund of −1 000, the refund is worth 20
                        // litres. A recorded 40 exceeds 30 (1.5 × 20), so 20.00 is used instead,
                        // while a recorded 25 is kept.
                        if (!(цена > 0) || !(литров > -х.Сумма / цена * 1.5m))
                            return литров;
                        return Math.Round(-х.Сумма / цена, 2);
                    });
                // Net litres over the kilometres from the reference reading to the last one.
                литры = залито - возвратЛитров;
                кмРасхода = последняя.Км - отсчёт.Км;
                // Refunds that cancel out all fill-ups void both figures.
                if (литры <= 0)
                {
                    безРасхода = "Возвраты с литрами в окне расхода не меньше заправок — проверьте литры в записях топлива.";
                    литры = null;
                    кмРасхода = null;
                }

                HashSet<Guid> статьиЗаправок = вОкнеЗаправки.Select(х => х.СтатьяИд).ToHashSet();
                HashSet<Guid> сЛитрамиЗаписи = ledger.Where(х => х.ЕдиницаИзмеренияИд == литр.Ид && х.Количество > 0)
                    .Select(х => х.Ид).ToHashSet();
                // Records in the fill-up articles, dated after the reference and up to the last
                // reading, that carry no positive litre quantity.
                var безЛитровЗаписи = ledger.Where(х => х.Сумма > 0 && статьиЗаправок.Contains(х.СтатьяИд) &&
                                                        х.Дата > отсчёт.Дата && х.Дата <= последняя.Дата &&
                                                        !сЛитрамиЗаписи.Contains(х.Ид)).ToList();
                // Counted by distinct operation, so several splits of one operation count once.
                безЛитров = безЛитровЗаписи.Select(х => х.Ид).Distinct().Count();
                // Each article name appears once, quoted in «» and joined with commas.
                if (безЛитров > 0)
                    статьиБезЛитров = string.Join(", ", безЛитровЗаписи
                        .Select(х => статьи.GetValueOrDefault(х.СтатьяИд) ?? "—").Distinct()
                        .Select(имя => "«" + имя + "»"));
            }
        }

        // Boundary dates are returned only when the per-km distance was computed; caveats are
        // joined with "; ".
        return new СтоимостьМашины(с, по, источник, причина, валовое, статьиТрат, продажа, км, безКм, литры,
            безРасхода, кмРасхода, км is null ? null : н?.Дата, км is null ? null : к?.Дата, суммаОкна,
            оговорки.Count == 0 ? null : string.Join("; ", оговорки), возвратЛитров, безЛитров, статьиБезЛитров);
    }

    /// <summary>
    /// Пробег на границе отрезка: точное показание; между двумя показаниями — пропорционально дням;
    /// с одной стороны — ближайшее показание внутри отрезка.
    /// </summary>
    private static Граница? НаГранице(List<ТочкаПробега> пробег, DateOnly день, bool началоОтрезка)
    {
        // With several readings on that day, the last one is taken.
        ТочкаПробега? точно = пробег.LastOrDefault(п => п.Дата == день);
        if (точно is not null)
            return new Граница(день, точно.Км, КакУзнан.Точно);
        ТочкаПробега? до = пробег.LastOrDefault(п => п.Дата < день);
        ТочкаПробега? после = пробег.FirstOrDefault(п => п.Дата > день);
        if (до is not null && после is not null)
        {
            // Linear interpolation by days: 10 000 on 1 Mar and 10 500 on 11 Mar give 10 200 on 5
            // Mar (500 × 4 / 10). дней is positive because до falls before день and после after
            // it.
            int дней = после.Дата.DayNumber - до.Дата.DayNumber;
            long км = до.Км + (long)Math.Round((decimal)(после.Км - до.Км) * (день.DayNumber - до.Дата.DayNumber) / дней,
                MidpointRounding.AwayFromZero);
            // Either neighbour lying more than ДнейДоСоседа days away marks the estimate as
            // ПоСреднему.
            bool далеко = день.DayNumber - до.Дата.DayNumber > ДнейДоСоседа ||
                          после.Дата.DayNumber - день.DayNumber > ДнейДоСоседа;
            return new Граница(день, км, далеко ? КакУзнан.ПоСреднему : КакУзнан.Между,
                $"{до.Дата:dd.MM.yyyy} и {после.Дата:dd.MM.yyyy}");
        }

        // With readings on one side only, the start uses the next reading and the end uses the
        // previous one; when there is none, the result is null.
        ТочкаПробега? сосед = началоОтрезка ? после : до;
        if (сосед is null)
            return null;
        // Within ДнейДоСоседа days, the reading's km is used for the requested day.
        if (Math.Abs(сосед.Дата.DayNumber - день.DayNumber) <= ДнейДоСоседа)
            return new Граница(день, сосед.Км, КакУзнан.Рядом);
        // Farther away, the boundary moves to that reading's own date, which narrows the per-km
        // span.
        return new Граница(сосед.Дата, сосед.Км, КакУзнан.Точно);
    }

    /// <summary>
    /// A reference type, so LastOrDefault and FirstOrDefault give null when nothing matches.
    /// </summary>
    private sealed record ТочкаПробега(DateOnly Дата, long Км);

    /// <summary>
    /// Дата can differ from the requested day; Соседи is filled only for interpolated boundaries.
    /// </summary>
    private readonly record struct Граница(DateOnly Дата, long Км, КакУзнан Как, string Соседи = "");

    /// <summary>
    /// Only ПоСреднему produces a caveat; both Между and ПоСреднему are inserted as fuel-span
    /// points.
    /// </summary>
    private enum КакУзнан
    {
        /// <summary>
        /// Exact reading on the day, or a distant reading at its own date.
        /// </summary>
        Точно = 0,
        /// <summary>
        /// Interpolated, with both neighbours within ДнейДоСоседа days.
        /// </summary>
        Между = 1,
        /// <summary>
        /// Interpolated, with at least one neighbour farther away.
        /// </summary>
        ПоСреднему = 2,
        /// <summary>
        /// Nearby one-sided reading, applied to the requested day.
        /// </summary>
        Рядом = 3,
    }
}
