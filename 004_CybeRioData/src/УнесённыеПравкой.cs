/*
 * Finds movements that an edit took off archived accounts and re-created on another account, lets
 * the user hide found ones, and moves chosen ones back. Найти reads archived accounts, operations
 * and all of their movements, deleted ones included, and pairs each deleted movement with a live
 * one that replaced it. КПредложению filters that list by the moment stored under КлючОставлено,
 * which Оставить writes. Вернуть takes records from either list and rewrites their live movement's
 * account and unit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Движения, которые правка унесла с архивных счетов: поиск, «не показывать больше»
/// и возврат на прежний счёт.</summary>
public static class УнесённыеПравкой
{
    /// <summary>
    /// Settings key whose value is a UTC moment in round-trip "o" format; records at or before it
    /// are hidden by КПредложению.
    /// </summary>
    public const string КлючОставлено = "база.унесённые.оставлено";

    /// <summary>Удалённые движения под архивными счетами, у которых в той же операции в тот же
    /// миг появилась живая замена на другом счёте.</summary>
    public static List<УнесённаяЗапись> Найти(КонтекстБазы база)
    {
        var архивные = база.Счета.AsNoTracking()
            .Where(с => с.Архивный && !с.ЭтоГруппа)
            .Select(с => new { с.Ид, с.Название, с.РевизияUtc, с.ЕдиницаИд })
            .ToDictionary(с => с.Ид);
        if (архивные.Count == 0)
        {
            return [];
        }
        var иды = архивные.Keys.ToList();
        var записи = база.Движения.AsNoTracking().IgnoreQueryFilters()
            .Where(д => д.УдаленоUtc != null && иды.Contains(д.СчётИд))
            .Select(д => д.ОперацияИд).Distinct().ToList();
        if (записи.Count == 0)
        {
            return [];
        }
        var операции = база.Операции.AsNoTracking()
            .Where(о => записи.Contains(о.Ид))
            .Select(о => new
            {
                о.Ид,
                о.Дата,
                о.Вид,
                о.Примечание
            })
            .ToDictionary(о => о.Ид);
        if (операции.Count == 0)
        {
            return [];
        }
        var движения = база.Движения.AsNoTracking().IgnoreQueryFilters()
            .Where(д => записи.Contains(д.ОперацияИд))
            .Select(д => new Движение(
                д.Ид, д.ОперацияИд, д.СчётИд, д.ЕдиницаИд, д.Сумма, д.СозданоUtc, д.УдаленоUtc))
            .ToList();
        // Names of all accounts, not only archived ones, because the replacement can sit on any
        // account.
        var счета = база.Счета.AsNoTracking()
            .Select(с => new { с.Ид, с.Название })
            .ToDictionary(с => с.Ид, с => с.Название);
        var единицы = база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);
        // Статьи разбиения операций — для краткого описания записи.
        var статьи = база.Разбиения.AsNoTracking()
            .Join(база.Статьи.AsNoTracking(), р => р.СтатьяИд, с => с.Ид,
                (р, с) => new { р.ОперацияИд, с.Название })
            .Where(р => записи.Contains(р.ОперацияИд))
            .ToList()
            .GroupBy(р => р.ОперацияИд)
            .ToDictionary(г => г.Key,
                г => г.Select(р => р.Название).Distinct().ToList());
        var найденные = new List<УнесённаяЗапись>();
        var занятые = new HashSet<Guid>();
        // A live movement used as a partner goes into занятые, so two deleted movements in one
        // operation never map to the same live one.
        foreach (var группа in движения.GroupBy(д => д.ОперацияИд))
        {
            if (!операции.TryGetValue(группа.Key, out var шапка))
            {
                continue;
            }
            var всеПары = группа.ToList();
            var живые = всеПары.Where(д => д.УдаленоUtc is null).ToList();
            foreach (var снятое in всеПары.Where(д => д.УдаленоUtc is not null
                && архивные.ContainsKey(д.СчётИд)).OrderBy(д => д.УдаленоUtc))
            {
                // Счёт правили уже после удаления движения — не этот случай.
                var мигУдаления = снятое.УдаленоUtc!.Value;
                // A revision later than the deletion means the account itself was edited after the
                // edit that moved the movement, so it is skipped.
                if (архивные[снятое.СчётИд].РевизияUtc > мигУдаления)
                {
                    continue;
                }
                // Живого движения на том же счёте быть не должно.
                if (живые.Any(д => д.СчётИд == снятое.СчётИд))
                {
                    continue;
                }
                // The match relies on exact timestamp equality. Movements created at the deletion
                // moment count as the edit's new movements, and those deleted at that moment as
                // its old ones.
                var новые = всеПары.Where(д => д.СозданоUtc == мигУдаления).ToList();
                var старые = всеПары.Where(д => д.УдаленоUtc == мигУдаления).ToList();
                if (новые.Any(д => д.СчётИд == снятое.СчётИд))
                {
                    continue;
                }
                // The replacement keeps the sign and lies on an account that lost no movement in
                // that same edit, with an equal amount preferred. Example: -500 removed from
                // archived A at T, with -500 on B and -300 on C both created at T and nothing
                // deleted on B or C. Both qualify and B wins because its amount is equal.
                var замена = новые
                    .Where(н => Math.Sign(н.Сумма) == Math.Sign(снятое.Сумма)
                        && !старые.Any(с => с.СчётИд == н.СчётИд))
                    .OrderBy(н => н.Сумма == снятое.Сумма ? 0 : 1)
                    .FirstOrDefault();
                if (замена is null)
                {
                    continue;
                }
                // The partner is the live movement now on the replacement's account with the same
                // sign. It may differ from the replacement row, and one with the replacement's
                // amount is preferred.
                var партнёр = живые
                    .Where(д => д.СчётИд == замена.СчётИд
                        && Math.Sign(д.Сумма) == Math.Sign(снятое.Сумма)
                        && !занятые.Contains(д.Ид))
                    .OrderBy(д => д.Сумма == замена.Сумма ? 0 : 1)
                    .FirstOrDefault();
                if (партнёр is null)
                {
                    continue;
                }
                занятые.Add(партнёр.Ид);
                var единица = единицы.GetValueOrDefault(снятое.ЕдиницаИд);
                // The unit's symbol is used when it is non-empty. Otherwise the code is used, and
                // an empty string if the unit is unknown.
                var символДоВозврата = единица?.Символ is { Length: > 0 } с ? с : единица?.Код ?? string.Empty;
                // The description is at most two article names with " и др." when there are more
                // than two. Without articles it is the trimmed note, and otherwise "перевод" for a
                // transfer or "запись".
                var суть = (статьи.TryGetValue(шапка.Ид, out var имена) && имена.Count > 0
                        ? string.Join(", ", имена.Take(2)) + (имена.Count > 2 ? " и др." : string.Empty)
                        : !string.IsNullOrWhiteSpace(шапка.Примечание)
                            ? шапка.Примечание.Trim()
                            : шапка.Вид == ВидОперации.Перевод ? "перевод" : "запись");
                найденные.Add(new УнесённаяЗапись(
                    шапка.Ид, партнёр.Ид, шапка.Дата, суть, партнёр.Сумма,
                    единица?.ЗнаковПослеЗапятой ?? 2, символДоВозврата,
                    снятое.СчётИд, архивные[снятое.СчётИд].Название,
                    снятое.ЕдиницаИд, партнёр.СчётИд,
                    счета.GetValueOrDefault(партнёр.СчётИд, "?"), мигУдаления));
            }
        }
        return найденные
            .OrderBy(з => з.Дата).ThenBy(з => з.КогдаUtc)
            .ToList();
    }

    /// <summary>Те, что ещё не «оставлены как есть».</summary>
    public static List<УнесённаяЗапись> КПредложению(КонтекстБазы база)
    {
        var все = Найти(база);
        if (все.Count == 0)
        {
            return все;
        }
        var черта = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == КлючОставлено)?.Значение;
        // A missing or unparsable setting shows everything. The comparison is strict, so a record
        // exactly at the stored moment stays hidden.
        return черта is not null && DateTime.TryParse(
            черта, null, DateTimeStyles.RoundtripKind, out var до)
            ? все.Where(з => з.КогдаUtc > до).ToList()
            : все;
    }

    /// <summary>Не показывать больше: запоминает миг самой поздней из переданных записей.</summary>
    public static void Оставить(КонтекстБазы база, IReadOnlyCollection<УнесённаяЗапись> что)
    {
        if (что.Count == 0)
        {
            return;
        }
        // The stored moment is overwritten rather than compared, so passing only older records
        // moves the line back.
        var до = что.Max(з => з.КогдаUtc).ToString("o", CultureInfo.InvariantCulture);
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == КлючОставлено);
        if (запись is null)
        {
            база.Настройки.Add(new Настройка { Ключ = КлючОставлено, Значение = до });
        }
        else
        {
            запись.Значение = до;
        }
        база.SaveChanges();
    }

    /// <summary>Возвращает движения на прежний счёт и единицу, если они всё ещё стоят на счёте
    /// замены. Отдаёт число возвращённых.</summary>
    public static int Вернуть(КонтекстБазы база, IReadOnlyCollection<УнесённаяЗапись> что)
    {
        var иды = что.Select(з => з.ДвижениеИд).ToList();
        // The query is tracked, unlike those in Найти, so the assignments below are saved by
        // SaveChanges.
        var движения = база.Движения
            .Where(д => иды.Contains(д.Ид)).ToDictionary(д => д.Ид);
        var вернули = 0;
        foreach (var з in что)
        {
            // A movement that no longer exists or has already moved off the replacement account is
            // left alone and not counted. This also keeps a second call from moving it again.
            if (!движения.TryGetValue(з.ДвижениеИд, out var д)
                || д.СчётИд != з.СталСчётИд)
            {
                continue;
            }
            д.СчётИд = з.БылСчётИд;
            д.ЕдиницаИд = з.БылаЕдиницаИд;
            вернули++;
        }
        // Nothing is saved when no movement was returned.
        if (вернули > 0)
        {
            база.SaveChanges();
        }
        return вернули;
    }

    /// <summary>
    /// A compact copy of a movement row, where a null УдаленоUtc means the movement is live.
    /// </summary>
    private sealed record Движение(
        Guid Ид, Guid ОперацияИд, Guid СчётИд, Guid ЕдиницаИд,
        long Сумма, DateTime СозданоUtc, DateTime? УдаленоUtc);
}
