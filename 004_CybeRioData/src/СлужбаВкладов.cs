using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Вклад (SRS раздел 12): совокупность уже описанного — схема перевода на счёт вклада (его
/// уже закрывает <see cref="СлужбаОпераций"/>.<see cref="СлужбаОпераций.ЗаписатьПеревод"/>), доход на
/// процентный счёт (<see cref="СлужбаОпераций"/>.<see cref="СлужбаОпераций.ЗаписатьДоход"/>) и,
/// для вклада без капитализации, возврат тела со счёта вклада на источник.</summary>
public sealed class СлужбаВкладов(КонтекстБазы база)
{
    /// <summary>Начисленные за срок <b>простые</b> (без капитализации) проценты:
    /// сумма × ставка × дни / (365 · 10000), округление до копеек.</summary>
    public static long ПростыеПроценты(long сумма, int ставкаСотых, DateOnly открыт, DateOnly окончание)
    {
        var дни = окончание.DayNumber - открыт.DayNumber;
        // Zero, negative amount, rate or term yields 0, never negative interest.
        if (сумма <= 0 || ставкаСотых <= 0 || дни <= 0)
            return 0;

        // Rate is in hundredths of a percent, hence 365 · 10 000. Decimal keeps сумма × ставка ×
        // дни from overflowing long. Example: 100 000 at 1 200 (12 %) for 365 days gives 12 000.
        return (long)Math.Round(сумма * (decimal)ставкаСотых * дни / (365 * 10_000m),
            MidpointRounding.AwayFromZero);
    }

    /// <summary>«Проценты» вклада из данных заявки: внесённое значение (пользователь мог его
    /// подправить), а при его отсутствии — простые проценты формулой.</summary>
    public static long ПроцентыВклада(ДанныеВклада д)
        => д.Проценты ?? (д.СтавкаСотых is { } r ? ПростыеПроценты(д.Сумма, r, д.Открыт, д.Окончание) : 0);

    /// <summary>Папка для вкладов по умолчанию — первая группа «Вложения» верхнего уровня.</summary>
    public Guid? ГруппаВложений() => база.Счета.AsNoTracking()
        .Where(с => с.ЭтоГруппа && !с.Архивный && с.РодительИд == null && с.Название == "Вложения")
        .Select(с => (Guid?)с.Ид).FirstOrDefault();

    /// <summary>Открытие вклада одной транзакцией — всё или ничего.</summary>
    public (ОткрытыйВклад? Вклад, IReadOnlyList<Возражение> Возражения) Открыть(ДанныеВклада д, DateOnly сегодня)
    {
        var возражения = new List<Возражение>();
        var источник = база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == д.ИсточникИд);
        if (источник is null || источник.ЭтоГруппа)
            возражения.Add(new Возражение(nameof(д.ИсточникИд),
                "Выберите счёт, с которого кладёте деньги на вклад."));
        if (д.Сумма <= 0)
            возражения.Add(new Возражение(nameof(д.Сумма), "Сумма вклада — число больше нуля."));
        if (д.Окончание <= д.Открыт)
            возражения.Add(new Возражение(nameof(д.Окончание), "Срок окончания — позже дня открытия."));
        // A missing rate is not checked here. 10 000 means 100 %.
        if (д.СтавкаСотых is { } ставка && (ставка < 0 || ставка > 10_000))
            возражения.Add(new Возражение(nameof(д.СтавкаСотых), "Ставка — от 0 до 100 % годовых."));
        if (д.Проценты is < 0)
            возражения.Add(new Возражение(nameof(д.Проценты), "Сумма процентов не может быть отрицательной."));

        var проценты = ПроцентыВклада(д);
        var статья = д.СтатьяИд ?? new СлужбаНачислений(база).СтатьяПроцентов();
        // A category is required only when there is interest to book. Zero interest skips the
        // income entry.
        if (проценты > 0 && статья == null)
            возражения.Add(new Возражение(nameof(д.СтатьяИд),
                "Нет статьи дохода для процентов — заведите её в «Статьях»."));
        if (возражения.Count > 0)
            return (null, возражения);

        // All services below share this context, so their writes fall inside this transaction.
        // Every failure path leaves through Откат before Commit.
        using var транзакция = база.Database.BeginTransaction();
        var служба = new СлужбаОпераций(база) { ДальнийПлан = true };

        // The earlier return guarantees источник is non-null here. The deposit takes the source's
        // unit and starts at zero, because the money arrives by the transfer.
        var создание = new СлужбаСчетов(база).Создать(д.Название, источник!.ЕдиницаИд, ВидСчёта.Деньги,
            д.ГруппаИд ?? ГруппаВложений(), 0, null, null, false, "deposit");
        if (!создание.Удалось) return Откат(создание.Возражения);

        var счётИд = создание.Запись!.Value;
        var название = д.Название.Trim();
        var вклад = new СлужбаСчетов(база).ОформитьВклад(счётИд, источник.Банк, д.Окончание);
        if (!вклад.Удалось) return Откат(вклад.Возражения);

        var перевод = служба.ЗаписатьПеревод(д.Открыт, источник.Ид, счётИд, д.Сумма, null,
            $"Открытие вклада «{название}»");
        if (!перевод.Удалось) return Откат(перевод.Возражения);
        // An entry dated after today is marked as planned rather than already done.
        if (д.Открыт > сегодня) служба.Запланировать(перевод.Запись!.Value, запланирована: true);

        Guid? начисление = null;
        if (проценты > 0)
        {
            var доход = служба.ЗаписатьДоход(д.Окончание, счётИд,
                [new СтрокаВвода(статья!.Value, проценты)], null, null, null,
                $"Проценты по вкладу «{название}»");
            if (!доход.Удалось) return Откат(доход.Возражения);
            начисление = доход.Запись;
            if (д.Окончание > сегодня) служба.Запланировать(начисление!.Value, запланирована: true);
        }

        // Вклад без капитализации: в конце срока тело и проценты выходят на счёт — одним переводом.
        Guid? закрытие = null;
        if (д.ВернутьВКонце)
        {
            // Interest was booked onto the deposit account, so body plus interest empties it in
            // one transfer. With no interest only the body returns.
            var возврат = служба.ЗаписатьПеревод(д.Окончание, счётИд, источник.Ид,
                д.Сумма + проценты, null, $"Закрытие вклада «{название}»");
            if (!возврат.Удалось) return Откат(возврат.Возражения);
            закрытие = возврат.Запись;
            if (д.Окончание > сегодня) служба.Запланировать(закрытие!.Value, запланирована: true);
        }

        транзакция.Commit();
        return (new ОткрытыйВклад(счётИд, перевод.Запись!.Value, начисление, закрытие, проценты),
            Array.Empty<Возражение>());
    }

    private (ОткрытыйВклад? Вклад, IReadOnlyList<Возражение> Возражения)
        Откат(IReadOnlyList<Возражение> возражения)
    {
        // Rollback alone leaves entities added by the failed steps tracked, and a later
        // SaveChanges on this context would write them. Clear detaches them.
        база.Database.CurrentTransaction?.Rollback();
        база.ChangeTracker.Clear();
        return (null, возражения);
    }
}

/// <summary>Данные для открытия вклада: <paramref name="СтавкаСотых"/> — годовая ставка в сотых долях
/// процента, <paramref name="Проценты"/> — внесённая вручную сумма процентов.</summary>
public sealed record ДанныеВклада(string Название, Guid ИсточникИд, long Сумма, DateOnly Открыт,
    DateOnly Окончание, int? СтавкаСотых, long? Проценты, Guid? СтатьяИд, bool ВернутьВКонце,
    Guid? ГруппаИд = null);

/// <summary>Ссылки на записи открытого вклада.</summary>
public sealed record ОткрытыйВклад(Guid СчётИд, Guid ПереводИд, Guid? ПроцентыИд, Guid? ВозвратИд,
    long Проценты);
