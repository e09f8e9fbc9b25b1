using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    /// <summary>Завести для человека недостающие сроки по шаблонам — сразу списком, а не по одному.</summary>
    public ИтогЗаписи ЗавестиСроки(Guid ид, IEnumerable<ШаблонСрока> шаблоны, DateOnly сегодня)
    {
        if (!dbContext.ЛюдиСемьи.Any(ч => ч.Ид == ид))
            return НетТакого(ид);

        var срокиИмена = new СлужбаСроков(dbContext);
        // Only non-archived deadlines block a template, so an archived one with the same name does
        // not stop a new one.
        var есть = dbContext.Сроки.AsNoTracking().Where(с => с.ЧеловекИд == ид && !с.Архивный).Select(с => с.Название)
            .ToHashSet();
        foreach (var ш in шаблоны.Where(ш => !есть.Contains(ш.Название)))
        {
            // A day interval wins over a month interval. With neither, the deadline has no due
            // date.
            var далее = ш.КаждыеДней is { } днями ? сегодня.AddDays(днями)
                      : ш.КаждыеМесяцев is { } месяцами ? СлужбаСроков.ПлюсМесяцев(сегодня, месяцами)
                      : (DateOnly?)null;
            // Months are passed only when there is no day interval, so the deadline gets a single
            // kind of recurrence.
            var срок = срокиИмена.Создать(new ДанныеСрока(ш.Название, ш.Вид, ДействуетДо: далее,
                КаждыеМесяцев: ш.КаждыеДней is null ? ш.КаждыеМесяцев : null, ЗаДней: ш.ЗаДней,
                КаждыеДней: ш.КаждыеДней, ЧеловекИд: ид));
            // The run stops at the first failure, and the remaining templates are not tried.
            if (!срок.Удалось) return срок;
        }
        return ИтогЗаписи.Хорошо(ид);
    }

    // --- лекарства ---------------------------------------------------------

    /// <summary>
    /// Новое лекарство, которое принимают. Сразу заводится срок «Купить …», когда его и не хватит, — а по нему уже разослётся напоминание.
    /// </summary>
    public ИтогЗаписи СоздатьЛекарство(Guid человекИд, ДанныеЛекарства д, DateOnly сегодня)
    {
        if (!dbContext.ЛюдиСемьи.Any(ч => ч.Ид == человекИд))
            return НетТакого(человекИд);

        if (ПроверитьЛекарство(д, человекИд, null) is { } ошибка)
            return ошибка;

        var л = new ЛекарствоСемьи { ЧеловекИд = человекИд, ВДень = 0, ВУпаковке = 0, Остаток = 0, ОстатокНа = сегодня };
        ПеренестиЛекарство(д, л, сегодня);
        // The first medicine of a person gets 1. Closed medicines count too, so a new one goes
        // after them.
        л.Порядок = (dbContext.ЛекарстваСемьи.Where(x => x.ЧеловекИд == человекИд).Max(x => (int?)x.Порядок) ?? 0) + 1;
        dbContext.ЛекарстваСемьи.Add(л);
        dbContext.SaveChanges();

        ДвинутьСрок(л.Ид);

        return ИтогЗаписи.Хорошо(л.Ид);
    }

    /// <summary>
    /// То же лекарство, но с новым списком. Когда переставили «осталось», это пишется как сегодняшнее.
    /// </summary>
    public ИтогЗаписи ИзменитьЛекарство(Guid ид, ДанныеЛекарства д, DateOnly сегодня)
    {
        var л = dbContext.ЛекарстваСемьи.FirstOrDefault(x => x.Ид == ид);
        if (л is null) return НетЛекарства(ид);

        if (ПроверитьЛекарство(д, л.ЧеловекИд, ид) is { } ошибка)
            return ошибка;

        ПеренестиЛекарство(д, л, сегодня);
        dbContext.SaveChanges();

        ДвинутьСрок(ид);

        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>«Осталось» — сколько лекарства было на указанный день.</summary>
    public ИтогЗаписи Осталось(Guid ид, decimal сколько, DateOnly дата)
    {
        var л = dbContext.ЛекарстваСемьи.FirstOrDefault(x => x.Ид == ид);
        if (л is null) return НетЛекарства(ид);

        // This is the same range the medicine card accepts for «Осталось».
        if (сколько < 0 || сколько > 100_000)
            return ИтогЗаписи.Плохо(new Возражение("сколько", "Сколько осталось — числом: «17»."));

        л.Остаток = сколько;
        л.ОстатокНа = дата;
        dbContext.SaveChanges();

        ДвинутьСрок(ид);

        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Купили упаковки: прибавилось столько, сколько в них, — и, если заплатили, расход в тот день по статье лекарства.
    /// <para>Когда купили задним числом, упаковки просто прибавляются к остатку, а день остатка не сдвигается.</para>
    /// </summary>
    public ИтогЗаписи Купил(Guid ид, DateOnly дата, int упаковок, Guid? счётИд, long сумма)
    {
        var л = dbContext.ЛекарстваСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид);
        if (л is null) return НетЛекарства(ид);

        if (упаковок is < 1 or > 1000)
            return ИтогЗаписи.Плохо(new Возражение("упаковок", "Сколько упаковок — числом: «2»."));

        if (дата > DateOnly.FromDateTime(DateTime.Today))
            return ИтогЗаписи.Плохо(new Возражение("дата", "Когда купили — не позже сегодняшнего дня."));

        if (сумма < 0)
            return ИтогЗаписи.Плохо(new Возражение("сумма", "Сумма — не меньше нуля."));

        if (сумма > 0)
        {
            if (счётИд is not Guid счёт)
                return ИтогЗаписи.Плохо(new Возражение("счётИд", "С какого счёта платили?"));

            // The medicine's own article is used only if it still exists; otherwise the parents'
            // medicines article. If neither exists, the purchase is refused.
            if ((л.СтатьяИд is Guid с && dbContext.Статьи.Any(х => х.Ид == с) ? с : СтатьяРодителей(СтатьяЛекарств))
                    is not Guid статья)
                return ИтогЗаписи.Плохо(new Возражение("ид", "Нет статьи «Лекарства» — выберите статью в карточке лекарства."));

            // The expense is written before the stock changes, so if it fails the stock stays as
            // it was. With a zero sum no expense is written and no account is needed.
            var расход = new СлужбаОпераций(dbContext).ЗаписатьРасход(дата, счёт, new[] { new СтрокаВвода(статья, сумма) },
                null, null, СвойПроект(л.ЧеловекИд), $"{л.Название} — {упаковок} уп.");
            if (!расход.Удалось) return расход;
        }

        // The stock is changed on a tracked copy; the read above is untracked.
        var запись = dbContext.ЛекарстваСемьи.First(x => x.Ид == ид);
        var прибыло = (decimal)упаковок * запись.ВУпаковке;
        // The comparison is never false while the purchase date is on or after the stock date, so
        // Запас never sees a negative gap here.
        if (дата >= запись.ОстатокНа)
        {
            // Остаток пересчитывается на день покупки, и к нему прибавляются упаковки.
            запись.Остаток = Запас(запись, дата).Сейчас + прибыло;
            запись.ОстатокНа = дата;
        }
        else
        {
            // Задним числом: просто прибавить.
            запись.Остаток += прибыло;
        }
        dbContext.SaveChanges();

        ДвинутьСрок(ид);

        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Закрыть лекарство или вернуть его в действующие.</summary>
    public ИтогЗаписи ЗакрытьЛекарство(Guid ид, bool закрыто)
    {
        var л = dbContext.ЛекарстваСемьи.FirstOrDefault(x => x.Ид == ид);
        if (л is null) return НетЛекарства(ид);

        // Вернуть в действующие нельзя, если среди них уже есть такое же по названию.
        if (!закрыто && л.Закрыто && dbContext.ЛекарстваСемьи.Any(x => x.ЧеловекИд == л.ЧеловекИд && x.Ид != ид && !x.Закрыто
                                                           && x.Название == л.Название))
            return ИтогЗаписи.Плохо(new Возражение("ид", "«" + л.Название + "» уже есть среди действующих — второе такое же не нужно."));

        л.Закрыто = закрыто;
        dbContext.SaveChanges();

        ДвинутьСрок(ид);

        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Убрать лекарство совсем: и само, и его срок «Купить …» вместе с отметками.
    /// </summary>
    public ИтогЗаписи УдалитьЛекарство(Guid ид)
    {
        var л = dbContext.ЛекарстваСемьи.FirstOrDefault(x => x.Ид == ид);
        if (л is null) return НетЛекарства(ид);

        if (л.СрокИд is Guid срок
            && dbContext.Сроки.FirstOrDefault(с => с.Ид == срок) is { } запись)
        {
            // The marks go together with the deadline in the same SaveChanges as the medicine.
            dbContext.ОтметкиСроков.RemoveRange(dbContext.ОтметкиСроков.Where(о => о.СрокИд == срок));
            dbContext.Сроки.Remove(запись);
        }

        dbContext.ЛекарстваСемьи.Remove(л);
        dbContext.SaveChanges();

        return ИтогЗаписи.Хорошо(ид);
    }

    public IReadOnlyList<ЛекарствоСемьи> Лекарства(Guid человекИд) =>
        dbContext.ЛекарстваСемьи.AsNoTracking().Where(л => л.ЧеловекИд == человекИд)
            .OrderBy(л => л.Закрыто).ThenBy(л => л.Порядок).ThenBy(л => л.Название)
            .ToList();

    /// <summary>Лекарство, чей это срок «Купить …». Нет такого — null.</summary>
    public Guid? ЛекарствоСрока(Guid срокИд) =>
        dbContext.ЛекарстваСемьи.AsNoTracking().Where(л => л.СрокИд == срокИд).Select(л => (Guid?)л.Ид)
            .FirstOrDefault();

    /// <summary>
    /// Сколько осталось на день «на», до какого дня хватит остатка, когда напомнить о покупке и сколько дней ещё до конца.
    /// <para>Без «В день» считается только остаток.</para>
    /// </summary>
    public static ЗапасЛекарства Запас(ЛекарствоСемьи л, DateOnly на)
    {
        // Whole days since the stock date; a date before the stock date counts as zero, so the
        // result never grows backwards.
        var прошло = Math.Max(0, на.DayNumber - л.ОстатокНа.DayNumber);
        if (л.ВДень <= 0)
            return new ЗапасЛекарства(л.Остаток, null, null, null);

        var осталось = Math.Max(0m, л.Остаток - л.ВДень * прошло);
        // «В день» может быть дробью — число дней считается от всего остатка.
        var дольше = Math.Min(36500, Math.Floor(л.Остаток / л.ВДень));
        var конец = л.ОстатокНа.AddDays((int)дольше);
        // With «Напомнить за» 7, the reminder falls 7 days before the end. The last value is days
        // from «на» to the end and goes negative once the stock has run out.
        return new ЗапасЛекарства(осталось, конец, конец.AddDays(-Math.Max(0, л.ЗаДней)), конец.DayNumber - на.DayNumber);
    }

    /// <summary>
    /// Сроку «Купить …» — поставить дату, до которой хватит, и за сколько дней напомнить.
    /// Срока ещё нет — он заводится, если лекарство действующее.
    /// </summary>
    private void ДвинутьСрок(Guid ид)
    {
        var л = dbContext.ЛекарстваСемьи.First(x => x.Ид == ид);
        // Закрытое лекарство или человек в архиве — срок уходит в архив.
        var назначен = л.Закрыто || dbContext.ЛюдиСемьи.AsNoTracking().Any(ч => ч.Ид == л.ЧеловекИд && ч.Архивный);
        var запас = Запас(л, DateOnly.FromDateTime(DateTime.Today));

        var название = $"Купить «{л.Название}»";
        // A link to a deadline that no longer exists gives null, and a new deadline is made below.
        var срок = л.СрокИд is Guid с ? dbContext.Сроки.FirstOrDefault(x => x.Ид == с) : null;

        if (срок is null)
        {
            // An archived deadline is never created; an open medicine of a non-archived person
            // gets one on the next call.
            if (назначен)
                return;

            var службаСроков = new СлужбаСроков(dbContext);
            var запись = службаСроков.Создать(new ДанныеСрока(
                название, ВидСрока.Лекарство, ДействуетДо: запас.ХватитДо,
                ЗаДней: Math.Max(0, л.ЗаДней), ЧеловекИд: л.ЧеловекИд));
            if (!запись.Удалось) return;

            л = dbContext.ЛекарстваСемьи.First(x => x.Ид == ид);   // перечитать после сохранения срока
            л.СрокИд = запись.Запись;
            dbContext.SaveChanges();
            return;
        }

        срок.Название = название;
        срок.Вид = ВидСрока.Лекарство;
        срок.ЧеловекИд = л.ЧеловекИд;
        срок.ДействуетДо = запас.ХватитДо;
        срок.ЗаДней = Math.Max(0, л.ЗаДней);
        // Recurrence is cleared so the buy deadline follows only the stock, not a repeating
        // schedule.
        срок.КаждыеМесяцев = null;
        срок.КаждыеДней = null;
        // Reopening the medicine or the person takes the deadline back out of the archive.
        срок.Архивный = назначен;
        dbContext.SaveChanges();
    }

    private ИтогЗаписи? ПроверитьЛекарство(ДанныеЛекарства д, Guid человекИд, Guid? кроме)
    {
        var имя = д.Название.Trim();
        if (имя.Length is 0)
            return ИтогЗаписи.Плохо(new Возражение("Название", "Какое лекарство: «Лозап 50», «Тест-полоски»."));

        if (имя.Length > НаибольшееИмя)
            return ИтогЗаписи.Плохо(new Возражение("Название", "Название длинновато — до двухсот знаков."));

        // Names must be unique only among this person's open medicines. «кроме» leaves the edited
        // medicine out; it is null for a new one.
        if (dbContext.ЛекарстваСемьи.Any(л => л.ЧеловекИд == человекИд && л.Ид != кроме && !л.Закрыто && л.Название == имя))
            return ИтогЗаписи.Плохо(new Возражение("Название", "«" + имя + "» уже есть — поправьте его."));

        if (д.ВДень is < 0 or > 1000)
            return ИтогЗаписи.Плохо(new Возражение("ВДень", "По сколько в день — числом: «1», «0,5», «2»."));

        if (д.ВУпаковке is < 1 or > 100_000)
            return ИтогЗаписи.Плохо(new Возражение("ВУпаковке", "Сколько в упаковке — числом: «30»."));

        if (д.Осталось is < 0 or > 100_000)
            return ИтогЗаписи.Плохо(new Возражение("Осталось", "Сколько осталось — числом: «17»."));

        if (д.ЗаДней is < 0 or > 90)
            return ИтогЗаписи.Плохо(new Возражение("ЗаДней", "Напомнить — за 0–90 дней."));

        if (д.СтатьяИд is Guid с && !dbContext.Статьи.Any(x => x.Ид == с))
            return ИтогЗаписи.Плохо(new Возражение("СтатьяИд", "Статья не найдена."));

        return null;
    }

    private static void ПеренестиЛекарство(ДанныеЛекарства д, ЛекарствоСемьи л, DateOnly сегодня)
    {
        л.Название = д.Название.Trim();
        л.ВДень = д.ВДень;
        л.ВУпаковке = д.ВУпаковке;
        л.Остаток = д.Осталось;
        // Every create or edit dates the entered stock as today, so the days since an older stock
        // date are dropped.
        л.ОстатокНа = сегодня;
        л.ЗаДней = д.ЗаДней;
        л.СтатьяИд = д.СтатьяИд;
        л.Примечание = Чисто(д.Примечание);
    }

    /// <summary>Счёт на уход за человеком: готовый, уже назначенный или новый.</summary>
    public ИтогЗаписи ЗавестиКотёл(Guid ид, string? название = null, Guid? готовый = null)
    {
        var человек = dbContext.ЛюдиСемьи.FirstOrDefault(x => x.Ид == ид);
        if (человек is null) return НетТакого(ид);

        // Есть готовый — тот и будет, даже если человеку уже назначен другой.
        if (готовый is Guid свой)
        {
            // A group account cannot serve as the care account.
            if (!dbContext.Счета.Any(с => с.Ид == свой && !с.ЭтоГруппа))
                return ИтогЗаписи.Плохо(new Возражение("готовый", "Счёт не найден."));

            человек.КотёлИд = свой;
            dbContext.SaveChanges();
            return ИтогЗаписи.Хорошо(свой);
        }

        // An assigned account that no longer exists is replaced by a new one.
        if (человек.КотёлИд is Guid есть && dbContext.Счета.Any(с => с.Ид == есть))
            return ИтогЗаписи.Хорошо(есть);

        var счёт = ЗавестиСчёт(Чисто(название) ?? "На уход — " + человек.Название, "piggy");
        if (!счёт.Удалось) return счёт;

        // The person is read again after the account is created, before the new account is linked.
        человек = dbContext.ЛюдиСемьи.First(x => x.Ид == ид);
        человек.КотёлИд = счёт.Запись;
        dbContext.SaveChanges();

        return счёт;
    }
}
