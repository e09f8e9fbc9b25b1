/*
 * Finds leaf accounts with no recent activity as archive candidates, and archives accounts in
 * batches or one by one. Candidates come from one in-memory load of all accounts and one grouped
 * aggregate of movements joined to operations. Each candidate is checked against its activity and
 * against the latest import time. Both archive methods edit tracked entities and save once.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Счета и валюты. Просмотр с границей диапазона — на клиенте</summary>
public sealed partial class СлужбаСчетов
{
    /// <summary>«Уборка архива» — кандидаты на архивную коробку, строка списком: счета без активности месяцами</summary>
    public IReadOnlyList<КандидатВАрхив> КандидатыВАрхив(DateOnly сегодня, int месяцевТишины)
    {
        // Values below one become one, so a zero or negative silence period still means a
        // one-month lookback.
        DateOnly граница = сегодня.AddMonths(-Math.Max(1, месяцевТишины));
        DateOnly порогВводаПервый = сегодня.AddMonths(-1);
        var счета = dbContext.Счета.AsNoTracking().ToList();
        var поИд = счета.ToDictionary(с => с.Ид);
        // For each account this gets the latest operation date, a balance that counts only
        // confirmed operations, and the number of distinct operations. Accounts with no movements
        // are absent, so GetValueOrDefault returns a zero tuple.
        var активность = dbContext.Движения.AsNoTracking().Join(dbContext.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д.СчётИд, Сумма = д.Сумма, о.Дата, о.Подтверждена, ОперацияИд = о.Ид })
            .GroupBy(х => х.СчётИд).Select(г => new
            {
                СчётИд = г.Key,
                Последняя = г.Max(х => х.Дата),
                Остаток = г.Sum(х => х.Подтверждена ? х.Сумма : 0),
                Записей = г.Select(х => х.ОперацияИд).Distinct().Count(),
            })
            .ToDictionary(х => х.СчётИд, х => (х.Последняя, х.Остаток, х.Записей));
        var вПравилах = dbContext.Повторения.AsNoTracking().Where(п => п.Активно)
            .Select(п => new { п.СчётИд, п.СчётКудаИд, п.СтавкаСчётаИд })
            .ToList()
            .SelectMany(п => new[] { п.СчётИд, п.СчётКудаИд, п.СтавкаСчётаИд })
            .OfType<Guid>().ToHashSet();
        // This is the newest creation time among imported operations, or null when nothing was
        // ever imported.
        var последняяЗагрузка = dbContext.Операции.AsNoTracking().Where(о => о.ОтпечатокИмпорта != null).Max(о => (DateTime?)о.СозданоUtc);
        var список = new List<КандидатВАрхив>();
        // Groups and already archived accounts are skipped, and ordinal path order keeps the list
        // stable.
        foreach (Счёт с in счета.Where(с => !с.ЭтоГруппа && !с.Архивный).OrderBy(с => с.Путь, StringComparer.Ordinal))
        {
            (DateOnly Последняя, long Остаток, int Записей) инф = активность.GetValueOrDefault(с.Ид);
            // An account with records on or after the boundary is active and is not listed.
            if (инф.Записей > 0 && инф.Последняя >= граница) continue;
            DateOnly создан = с.СозданоUtc == default ? сегодня : DateOnly.FromDateTime(с.СозданоUtc);
            // This is true for an account created no later than one hour after the last import.
            bool свежийИмпортПуст = последняяЗагрузка != null && с.СозданоUtc != default
                && с.СозданоUtc <= последняяЗагрузка.Value.AddHours(1);
            var путь = new List<string>();
            Guid? р = с.РодительИд;
            // The loop climbs parents until it reaches a root or a parent missing from the loaded
            // set.
            while (р != null && поИд.TryGetValue(р.Value, out Счёт? родитель))
            {
                путь.Insert(0, родитель.Название);   // полный путь группой, чтобы отличались одноимённые
                р = родитель.РодительИд;
            }
            // Pre-checked means a zero confirmed balance plus one of three things: it had records,
            // it is older than a month, or it came from the latest import.
            список.Add(new КандидатВАрхив(с.Ид, с.Название, string.Join(" › ", путь), с.ЕдиницаИд, инф.Остаток,
                инф.Записей > 0 ? инф.Последняя : null, инф.Записей, создан,
                инф.Остаток == 0 && ((инф.Записей > 0 || создан < порогВводаПервый) || свежийИмпортПуст),
                свежийИмпортПуст));
        }

        return список;
    }

    /// <summary>Архивация отмеченных галочками в «Уборке» — одним сохранением.
    /// Вернёт ошибку, если среди переданных нет такого счёта</summary>
    public ИтогЗаписи АрхивироватьПачкой(IReadOnlyCollection<Guid> ид)
    {
        if (ид.Count == 0) return ИтогЗаписи.Плохо(new Возражение("ид", "Не отмечено ни одного счёта."));
        var найденные = dbContext.Счета.Where(с => ид.Contains(с.Ид) && !с.ЭтоГруппа).ToList();
        // A group id, an unknown id or a duplicate in the input makes the counts differ, and then
        // nothing is saved.
        if (найденные.Count != ид.Count)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Часть отмеченных счетов не найдена — откройте уборку заново."));
        }

        foreach (Счёт с in найденные) с.Архивный = true;
        dbContext.SaveChanges();
        // A batch has no single id, so Guid.Empty is returned.
        return ИтогЗаписи.Хорошо(Guid.Empty);
    }

    /// <summary>Счёт — в архив (или обратно): ничего не теряется.
    /// Группа тянет за собой всё внутри, архив обратим</summary>
    public ИтогЗаписи Архивировать(Guid ид, bool архив = true)
    {
        Счёт? счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        // Every account whose Путь starts with this Путь is set to the same flag, so unarchiving
        // cascades too.
        foreach (Счёт с in dbContext.Счета.Where(с => с.Путь.StartsWith(счёт.Путь)).ToList()) с.Архивный = архив;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }
}
