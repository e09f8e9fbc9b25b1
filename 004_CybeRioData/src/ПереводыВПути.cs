/*
 * Finds, creates and reports accounts that hold transfers in transit, whose other side is not yet
 * known. Все merges active, non-group accounts named in settings under the prefix with accounts
 * matched by name, and Это, Ждут and Закрыть all build on that set. Завести returns the per-unit
 * account stored in settings, or else finds or creates one and stores it. Ждут lists confirmed
 * transfers touching a transit account, and Закрыть moves a transfer's transit entry onto a real
 * account.
 */
using Microsoft.EntityFrameworkCore;

using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Служебный счёт «переводы в пути». Счёт находится сам по названию «Переводы в пути» (или «Переводы в пути, …»), если он не в архиве и не группа; можно назначить другой: настройка «переводы.в-пути.{единица}».</summary>
public static class ПереводыВПути
{
    public const string Название = "Переводы в пути";

    /// <summary>
    /// Settings keys are this prefix followed by a unit id in "D" format; Все checks only the
    /// prefix, so any unit's entry counts.
    /// </summary>
    const string Приставка = "переводы.в-пути.";

    public const int ДнейДопуск = 3;

    public static HashSet<Guid> Все(КонтекстБазы база)
    {
        // Values are parsed in memory after ToList, and values that are not Guids become
        // Guid.Empty and are dropped.
        var отмеченные = база.Настройки.AsNoTracking()
            .Where(н => н.Ключ.StartsWith(Приставка))
            .Select(н => н.Значение).ToList()
            .Select(з => Guid.TryParse(з, out var ид) ? ид : Guid.Empty)
            .Where(ид => ид != Guid.Empty).ToList();
        // An account marked in settings counts whatever its name, and so does any account named
        // exactly Название or Название followed by ", " and a suffix, in any unit.
        return база.Счета.AsNoTracking().Where(с => !с.Архивный && !с.ЭтоГруппа
                && (отмеченные.Contains(с.Ид) || с.Название == Название || с.Название.StartsWith(Название + ", ")))
            .Select(с => с.Ид).ToHashSet();
    }

    /// <summary>
    /// Runs both queries of Все on every call.
    /// </summary>
    public static bool Это(КонтекстБазы база, Guid счётИд) => Все(база).Contains(счётИд);

    /// <summary>Счёт этой единицы, куда уходят «невзаимные» переводы — найдёт или заведёт.</summary>
    public static ИтогЗаписи Завести(КонтекстБазы база, Guid единицаИд)
    {
        var ключ = Приставка + единицаИд.ToString("D");
        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // The stored account is reused only if it is still active, not a group and in this unit;
        // otherwise the search goes on and the setting is overwritten below.
        if (настройка != null && Guid.TryParse(настройка.Значение, out var был)
            && база.Счета.Any(с => с.Ид == был && !с.Архивный && !с.ЭтоГруппа && с.ЕдиницаИд == единицаИд))
            return ИтогЗаписи.Хорошо(был);
        var счётИд = база.Счета.AsNoTracking()
            .Where(с => !с.Архивный && !с.ЭтоГруппа && с.ЕдиницаИд == единицаИд
                && (с.Название == Название || с.Название.StartsWith(Название + ", ")))
            .Select(с => (Guid?)с.Ид).FirstOrDefault();
        if (счётИд == null)
        {
            var единица = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == единицаИд);
            if (единица == null)
                return ИтогЗаписи.Плохо(new Возражение("единицаИд", "Единица учёта не найдена."));
            // The base unit gets the plain name, and other units get a suffix from the unit code,
            // or from its name when the code is empty, e.g. code "USD" gives "Переводы в пути,
            // USD".
            var название = единица.Базовая ? Название : Название + ", " + (единица.Код.Length > 0 ? единица.Код : единица.Название);
            var создан = new СлужбаСчетов(база).Создать(название, единицаИд, ВидСчёта.Деньги);
            // A failed creation is returned as is, and the setting is left unchanged.
            if (!создан.Удалось) return создан;
            счётИд = создан.Запись;
        }
        if (настройка == null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = счётИд.Value.ToString("D") });
        else
            настройка.Значение = счётИд.Value.ToString("D");
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(счётИд.Value);
    }

    /// <summary>Переводы в пути: подтверждённые переводы, у которых одна проводка — на счёте «в пути», а другая — на стороннем счёте; новые сверху.</summary>
    public static List<ПереводВПути> Ждут(КонтекстБазы база, DateOnly? с = null, DateOnly? по = null)
    {
        var пути = Все(база).ToList();
        if (пути.Count == 0) return new List<ПереводВПути>();
        // Keeps every entry of a confirmed transfer that has some entry on a transit account; both
        // date bounds are inclusive and a null bound means no limit.
        var выбранные = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(x => x.о.Вид == ВидОперации.Перевод && x.о.Подтверждена
                && (с == null || x.о.Дата >= с) && (по == null || x.о.Дата <= по)
                && база.Движения.Any(в => в.ОперацияИд == x.о.Ид && пути.Contains(в.СчётИд)))
            .Select(x => new { x.д.ОперацияИд, x.о.Дата, x.д.СчётИд, x.д.Сумма, x.д.ЕдиницаИд });
        var названия = база.Счета.AsNoTracking().ToDictionary(сч => сч.Ид, сч => сч.Название);
        var вПути = new List<ПереводВПути>();
        // Pairs the first transit entry with the first non-transit entry, so a transfer with
        // entries only on transit accounts is skipped; an unknown account name shows as "?".
        foreach (var группа in выбранные.ToList().GroupBy(д => д.ОперацияИд))
        {
            var выбранная = группа.FirstOrDefault(д => пути.Contains(д.СчётИд));
            var другая = группа.FirstOrDefault(д => !пути.Contains(д.СчётИд));
            if (выбранная != null && другая != null)
                вПути.Add(new ПереводВПути(группа.Key, выбранная.Дата, выбранная.Сумма, выбранная.СчётИд, другая.СчётИд,
                    названия.GetValueOrDefault(другая.СчётИд, "?"), выбранная.ЕдиницаИд));
        }
        // Sorted by date, newest first.
        return вПути.OrderByDescending(п => п.Дата).ToList();
    }

    /// <summary>Закрыть перевод в пути: его проводку со счёта «в пути» перенести на указанный счёт.</summary>
    public static ИтогЗаписи Закрыть(КонтекстБазы база, Guid операцияИд, Guid счётИд)
    {
        var пути = Все(база);
        var выбранная = база.Движения.AsNoTracking()
            .FirstOrDefault(д => д.ОперацияИд == операцияИд && пути.Contains(д.СчётИд));
        // No transit entry means the operation has no open transit side, for example after it was
        // already closed.
        if (выбранная == null)
            return ИтогЗаписи.Плохо(new Возражение("операцияИд", "Этот перевод уже не «в пути» — его второй счёт известен."));
        // The found transit account is passed as the account to replace, and the result of
        // СменитьСчёт is returned unchanged.
        return new СлужбаОпераций(база).СменитьСчёт(операцияИд, счётИд, выбранная.СчётИд);
    }
}
