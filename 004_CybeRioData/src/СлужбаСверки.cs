using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Сверка счёта с банком: снимок остатка на дату, поправка расхождения, предпросмотр и откат.</summary>
public sealed class СлужбаСверки
{
    private readonly КонтекстБазы _база;

    /// <summary>Имя статьи, куда встаёт расхождение при сверке; создаётся по требованию отдельно для дохода и для расхода.</summary>
    public const string ИмяПоправки = "Поправка по сверке";

    /// <summary>Сколько дней назад движение ещё считается свежим у счёта без сверки.</summary>
    public const int ДнейДвижения = 45;

    public СлужбаСверки(КонтекстБазы база) => _база = база;

    /// <summary>
    /// Обзор сверки по всем учётным счетам — одним запросом на таблицу, а не по запросу на счёт.
    /// У счёта без сверки дата пуста, а признак говорит, были ли у него свежие движения.
    /// </summary>
    public Dictionary<Guid, ОбзорСверки> Обзор(DateOnly сегодня)
    {
        var учётные = _база.Счета.AsNoTracking()
            .Where(с => !с.ЭтоГруппа && !с.Архивный && !с.Портфель && (int)с.Вид != 2)
            .Select(с => с.Ид)
            .ToHashSet();
        // Accounts returned by ПереводыВПути.Все get no overview entry.
        учётные.ExceptWith(ПереводыВПути.Все(_база));

        // Loaded whole and grouped in memory. The latest is picked by date, then by РевизияUtc,
        // the same order as Последняя, so the overview and the reconciliation screen agree on
        // which one is last.
        var последние = _база.Сверки.AsNoTracking().ToList()
            .GroupBy(с => с.СчётИд)
            .ToDictionary(
                г => г.Key,
                г => г.OrderByDescending(с => с.Дата).ThenByDescending(с => с.РевизияUtc).First());

        var движения = _база.Движения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(h => h.о.Подтверждена)
            .GroupBy(h => new { h.д.СчётИд, h.о.Дата }, h => h.д)
            .Select(г => new
            {
                СчётИд = г.Key.СчётИд,
                Дата = г.Key.Дата,
                Сумма = г.Sum(x => x.Сумма),
                Записей = г.Count(),
            })
            .ToList()
            .GroupBy(д => д.СчётИд)
            .ToDictionary(г => г.Key, г => г.ToList());

        var порог = сегодня.AddDays(-ДнейДвижения);

        var итог = new Dictionary<Guid, ОбзорСверки>();
        foreach (var ид in учётные)
        {
            var дни = движения.GetValueOrDefault(ид) ?? [];
            if (последние.TryGetValue(ид, out var сверка))
            {
                // Movements up to and including the reconciliation date are compared with the
                // recorded balance. Example: balance 500 on the 10th, movements 300 on the 5th and
                // 200 on the 10th, so no divergence. One movement on the 11th gives после = 1.
                long все = дни.Where(д => д.Дата <= сверка.Дата).Sum(д => д.Сумма);
                int после = дни.Where(д => д.Дата > сверка.Дата).Sum(д => д.Записей);
                итог[ид] = new ОбзорСверки(сверка.Дата, все != сверка.Остаток, после, ДвижениеНедавно: false);
            }
            else
            {
                // Fresh means dated within the last ДнейДвижения days up to today, both ends
                // included. Movements dated after today do not count.
                итог[ид] = new ОбзорСверки(null, Нарушена: false, 0, дни.Any(д => д.Дата >= порог && д.Дата <= сегодня));
            }
        }
        return итог;
    }

    public Сверка? Последняя(Guid счётИд) => _база.Сверки.AsNoTracking()
        .Where(с => с.СчётИд == счётИд)
        .OrderByDescending(с => с.Дата).ThenByDescending(с => с.РевизияUtc)
        .FirstOrDefault();

    /// <summary>Расчётный остаток на дату последней сверки и сравнение с ней.</summary>
    public СостояниеСверки? Состояние(Guid счётИд)
    {
        var сверка = Последняя(счётИд);
        if (сверка is null) return null;
        long расчётный = new СлужбаОстатков(_база).НаДату(счётИд, сверка.Дата);
        return new СостояниеСверки(сверка.Дата, сверка.Остаток, расчётный);
    }

    /// <summary>Расчётный остаток счёта на дату — экран сверки и форма черновика берут одно число.</summary>
    public long Расчётный(Guid счётИд, DateOnly дата) => new СлужбаОстатков(_база).НаДату(счётИд, дата);

    /// <summary>
    /// Фиксация сверки. Без <paramref name="сПоправкой"/> расхождение — отказ с возражением; с ним — сначала поправка, затем сверка.
    /// </summary>
    public ИтогЗаписи Свериться(Guid счётИд, DateOnly дата, long остатокБанка, bool сПоправкой = false)
    {
        var счёт = _база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == счётИд);
        if (счёт is null || счёт.ЭтоГруппа)
            return ИтогЗаписи.Плохо(new Возражение("счётИд", "Сверяют один счёт, а не группу."));
        // Uses the local clock, unlike Обзор, which takes the date as a parameter.
        if (дата > DateOnly.FromDateTime(DateTime.Today))
            return ИтогЗаписи.Плохо(new Возражение(
                "дата",
                "Сверить можно только то, что уже случилось: дата не может быть в будущем."));

        // Example: bank 1000, computed 1200, so разница is -200 and the adjustment is an expense
        // of 200.
        long разница = остатокБанка - Расчётный(счётИд, дата);
        if (разница != 0 && !сПоправкой)
            return ИтогЗаписи.Плохо(new Возражение(
                "остатокБанка",
                "Остаток не сходится с записями — сверка не зафиксирована."));

        // The adjustment is written before the reconciliation. If it fails, the method returns
        // before any reconciliation is added.
        if (разница != 0)
        {
            var поправка = ЗаписатьПоправку(счётИд, дата, разница);
            if (!поправка.Удалось) return поправка;
        }

        var сверка2 = new Сверка { СчётИд = счётИд, Дата = дата, Остаток = остатокБанка };
        _база.Сверки.Add(сверка2);
        _база.SaveChanges();
        Настройки.ОтметкиСверки.Стереть(_база, счётИд);
        return ИтогЗаписи.Хорошо(сверка2.Ид);
    }

    private ИтогЗаписи ЗаписатьПоправку(Guid счётИд, DateOnly дата, long разница)
    {
        // Zero never reaches here because of the check before the call, so the `>= 0` below means
        // income.
        var тип = разница < 0 ? ТипСтатьи.Расход : ТипСтатьи.Доход;
        var статья = _база.Статьи.FirstOrDefault(с =>
            с.Тип == тип && !с.Архивная && с.РодительИд == null && с.Название == ИмяПоправки);
        Guid? цель = статья?.Ид
                     ?? new СлужбаСтатей(_база).ЦельСлитойПоИмени(ИмяПоправки, тип, true);
        if (цель is null)
        {
            var создана = new СлужбаСтатей(_база).Создать(ИмяПоправки, тип);
            if (!создана.Удалось) return создана;
            цель = создана.Запись;
        }

        var части = new List<СтрокаВвода> { new(цель!.Value, Math.Abs(разница)) };
        string примечание = ПримечаниеПоправки(дата);
        var служ = new СлужбаОпераций(_база);
        return разница >= 0
            ? служ.ЗаписатьДоход(дата, счётИд, части, примечание: примечание)
            : служ.ЗаписатьРасход(дата, счётИд, части, примечание: примечание);
    }

    /// <summary>
    /// This text is the only link from a reconciliation to its adjustment, because
    /// ПоправкаСверкиНаДень matches operations by it. Changing the format leaves earlier
    /// adjustments unfound for preview and removal.
    /// </summary>
    internal static string ПримечаниеПоправки(DateOnly дата) => $"Сверка с банком {дата:dd.MM.yyyy}";

    /// <summary>
    /// Поправка последней сверки: id операции и её сумма по счёту, чтобы удалить ровно её.
    /// Нет сверки или поправки — null.
    /// </summary>
    public ПоправкаСверки? ПоправкаПоследней(Guid счётИд)
    {
        var сверка = Последняя(счётИд);
        return сверка is null ? null : ПоправкаСверкиНаДень(сверка);
    }

    /// <summary>Поправка, записанная при данной сверке: операция счёта за её день с её примечанием и одной строкой по статье поправки.</summary>
    private ПоправкаСверки? ПоправкаСверкиНаДень(Сверка сверка)
    {
        string примечание = ПримечаниеПоправки(сверка.Дата);

        // Расходы и доходы этого счёта за день сверки с примечанием поправки.
        var своиОперации = _база.Движения.AsNoTracking()
            .Where(д => д.СчётИд == сверка.СчётИд)
            .Select(д => д.ОперацияИд);
        var кандидаты = _база.Операции.AsNoTracking()
            .Where(о => о.Дата == сверка.Дата
                        && о.Примечание == примечание
                        && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                        && своиОперации.Contains(о.Ид))
            .Select(о => new { о.Ид, о.СозданоUtc })
            .ToList();
        if (кандидаты.Count == 0) return null;

        // Статьи поправки: по имени и цели слияния статьи с этим именем.
        // Строки разбиения кандидатов — одним запросом.
        var статьи = _база.Статьи.AsNoTracking()
            .Where(с => с.Название == ИмяПоправки)
            .Select(с => с.Ид)
            .ToHashSet();
        var служ = new СлужбаСтатей(_база);
        foreach (var тип in new[] { ТипСтатьи.Доход, ТипСтатьи.Расход })
        {
            if (служ.ЦельСлитойПоИмени(ИмяПоправки, тип, true) is { } ид) статьи.Add(ид);
        }
        var иды = кандидаты.Select(к => к.Ид).ToList();
        var строки = _база.Разбиения.AsNoTracking()
            .Where(р => иды.Contains(р.ОперацияИд))
            .Select(р => new { р.ОперацияИд, р.СтатьяИд })
            .ToList();
        var частей = строки
            .GroupBy(р => р.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.Select(р => р.СтатьяИд).ToList());

        // Only operations with exactly one split line on an adjustment article count. Newest
        // first, with the id string as tie-break so the pick is deterministic.
        var отбор = кандидаты
            .Where(к => частей.TryGetValue(к.Ид, out var части)
                        && части.Count == 1 && статьи.Contains(части[0]))
            .OrderByDescending(к => к.СозданоUtc).ThenByDescending(к => к.Ид.ToString())
            .ToList();

        // Другие сверки того же дня оставляют себе свои поправки; этой достаётся только лишняя.
        int число = _база.Сверки.AsNoTracking()
            .Count(с => с.СчётИд == сверка.СчётИд && с.Дата == сверка.Дата && с.Ид != сверка.Ид);
        // Each other reconciliation of the same account and day keeps one matching operation. Only
        // a surplus belongs to this one. With two reconciliations that day, one match gives null
        // and two give the newest.
        if (отбор.Count <= число) return null;

        var ид2 = отбор[0].Ид;
        // Only this account's movements are summed, so the amount carries its sign on the account.
        long сумма = _база.Движения.AsNoTracking()
            .Where(д => д.ОперацияИд == ид2 && д.СчётИд == сверка.СчётИд)
            .Sum(д => д.Сумма);
        return new ПоправкаСверки(ид2, сумма);
    }

    /// <summary>
    /// Что уйдёт вместе с последней сверкой: сама сверка, её остаток и поправка, если она есть,
    /// а также знаков после запятой и знак единицы счёта для показа остатка.
    /// </summary>
    public ЧтоУйдётСоСверкой? ПредпросмотрУбрать(Guid счётИд)
    {
        var сверка = Последняя(счётИд);
        if (сверка is null) return null;
        var единица = _база.Счета.AsNoTracking().Where(с => с.Ид == счётИд)
            .Select(с => new { с.Единица.ЗнаковПослеЗапятой, с.Единица.Символ, с.Единица.Код })
            .FirstOrDefault();
        return new ЧтоУйдётСоСверкой(
            сверка.Ид,
            сверка.Дата,
            сверка.Остаток,
            ПоправкаСверкиНаДень(сверка),
            единица?.ЗнаковПослеЗапятой ?? 2,
            единица is null ? "" : единица.Символ.Length > 0 ? единица.Символ : единица.Код);
    }

    /// <summary>
    /// Убирает последнюю сверку; со <paramref name="сПоправкой"/> — её поправку тоже. Одной транзакцией: сбой удаления поправки отменяет всё.
    /// Если передана <paramref name="спрошенная"/> и последней стала другая сверка, ничего не убирается.
    /// </summary>
    public ИтогЗаписи УбратьПоследнюю(Guid счётИд, bool сПоправкой, Guid? спрошенная = null)
    {
        var последняя = Последняя(счётИд);
        if (последняя is null)
            return ИтогЗаписи.Плохо(new Возражение(
                "счётИд", "У счёта нет записанной сверки — убирать нечего."));
        // Guards against a reconciliation added between the preview and this call.
        if (спрошенная is { } ид && ид != последняя.Ид)
            return ИтогЗаписи.Плохо(new Возражение(
                "спрошенная",
                $"Пока шёл вопрос, последней стала сверка от {последняя.Дата:dd.MM.yyyy} — ничего не убрано. Нажмите «Убрать сверку» ещё раз."));

        var поправка = сПоправкой ? ПоправкаСверкиНаДень(последняя) : null;

        // The method opens its own transaction only when none is active. Inside a caller's
        // transaction, `транзакция` is null and commit or rollback is left to the caller.
        using var транзакция = _база.Database.CurrentTransaction is null
            ? _база.Database.BeginTransaction() : null;

        if (поправка is not null)
        {
            var операция = new СлужбаОпераций(_база).Удалить(поправка.ОперацияИд);
            if (!операция.Удалось)
            {
                транзакция?.Rollback();
                // This drops changes left pending by the failed delete, so a later SaveChanges on
                // the same context cannot write them.
                _база.ChangeTracker.Clear();
                return операция;
            }
        }

        // Loaded tracked because `последняя` came from a no-tracking query.
        var удаляемая = _база.Сверки.First(с => с.Ид == последняя.Ид);
        _база.Сверки.Remove(удаляемая);
        _база.SaveChanges();
        транзакция?.Commit();
        return ИтогЗаписи.Хорошо(последняя.Ид);
    }
}
