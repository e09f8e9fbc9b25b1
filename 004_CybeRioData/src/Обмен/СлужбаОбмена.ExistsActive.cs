/*
 * Queries entity sets for the exchange service without tracking and selects a local record to
 * stand in for an incoming deletion. The Пакет record carries every exchanged list in one
 * document. ExistsActive and ExistsById both bypass query filters and differ only in whether
 * soft-deleted rows count. FindReplacement uses ExistsById to decide whether to fall back to
 * matching by content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.Json;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Обмен;

/// <summary>Пакет обмена записями между устройствами.</summary>
public static partial class СлужбаОбмена
{
    /// <summary>Единица текущей базы по идентификатору, без режима удаления.</summary>
    internal static bool ExistsActive<T>(DbSet<T> набор, Guid ид) where T : Запись
    {
        // Query filters are bypassed, so the deletion-time check is made explicitly here.
        return набор.IgnoreQueryFilters()
            .AsNoTracking()
            .Any(x => x.Ид == ид && x.УдаленоUtc == null);
    }

    /// <summary>Заранее заданное соответствие: локальная запись с тем же
    /// идентификатором, старшая по возрасту.</summary>
    internal static T FindReplacement<T>(DbSet<T> набор, УдалениеП у, Dictionary<Guid, Guid> карта,
        System.Linq.Expressions.Expression<Func<T, bool>> тотЖе) where T : Запись
    {
        // Unlike the Exists methods, this lookup keeps query filters. A row hidden by a filter
        // yields null here, while ExistsById still finds it and blocks the content fallback.
        var ид = набор.AsNoTracking().FirstOrDefault(x => x.Ид == у.Ид)?.Ид;
        if (ид == null && у.Название != null && !ExistsById(набор, у.Ид))
        {
            // Takes the oldest match by creation time that is not already a value in the map, so
            // two deletions cannot claim the same local record. AsEnumerable moves the map check
            // into memory.
            ид = набор.AsNoTracking().Where(тотЖе)
                .OrderBy(x => x.СозданоUtc).AsEnumerable()
                .FirstOrDefault(x => !карта.ContainsValue(x.Ид))?.Ид;
        }
        var цель = ид != null ? набор.AsNoTracking().FirstOrDefault(x => x.Ид == ид) : null;
        // Rejects a target revised or created after the deletion. For example, with a deletion at
        // 10:00 and a revision at 10:05, the method returns null.
        if (цель is null || карта.ContainsValue(цель.Ид) ||
            !(цель.РевизияUtc <= у.Когда && цель.СозданоUtc <= у.Когда))
            return null;
        return цель;
    }

    /// <summary>Запись с тем же идентификатором есть, в том числе среди удалённых.</summary>
    internal static bool ExistsById<T>(DbSet<T> набор, Guid ид) where T : Запись
    {
        return набор.IgnoreQueryFilters()
            .AsNoTracking()
            .Any(x => x.Ид == ид);
    }

    internal static bool SameElements<T>(IEnumerable<T> а, IEnumerable<T> б)
    {
        // Both sequences are sorted first, so [2,1,1] equals [1,1,2], but [1,2] differs from
        // [1,2,2] because duplicates count.
        return а.Order().SequenceEqual(б.Order());
    }

    /// <summary>Пакет обмена: все записи и нужные справочники одним документом.</summary>
    public sealed partial record Пакет(int Версия, string ИмяБазы, string ИдентификаторБазы,
        string Устройство, DateTime Собран,
        List<ЕдиницаП> Единицы,
        List<СчётП> Счета,
        List<СтатьяП> Статьи,
        List<ПроектП> Проекты,
        List<ИмяП> Магазины,
        List<ИмяП> Контакты,
        List<ИмяП> Участники,
        List<ОперацияП> Операции,
        List<ВложениеП> Вложения,
        List<УдалениеП> Удаления = null,
        List<ЦенаП> Цены = null)
    {
        /// <summary>
        /// Init-only lists left out at construction stay null.
        /// </summary>
        public List<СценарийП> Сценарии { get; init; }
        public List<ПравилоП> Правила { get; init; }
        public List<УдалениеП> УдаленияПравил { get; init; }
        public List<УдалениеП> УдаленияСценариев { get; init; }
        public List<СчётчикП> Счётчики { get; init; }
        public List<ПоказаниеП> Показания { get; init; }
        public List<УдалениеП> УдаленияСчётчиков { get; init; }
        public List<УдалениеП> УдаленияПоказаний { get; init; }
        public List<МашинаП> Машины { get; init; }
        public List<ПробегП> Пробег { get; init; }
        public List<СрокП> Сроки { get; init; }
        public List<ОтметкаП> ОтметкиСроков { get; init; }
        public List<УдалениеП> УдаленияМашин { get; init; }
        public List<УдалениеП> УдаленияПробега { get; init; }
        public List<УдалениеП> УдаленияСроков { get; init; }
        public List<УдалениеП> УдаленияОтметок { get; init; }
        public List<ПитомецП> Питомцы { get; init; }
    }
}
