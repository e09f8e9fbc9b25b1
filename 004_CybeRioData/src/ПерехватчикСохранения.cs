/*
 * An EF Core save interceptor: before each save it walks the tracked entries, stamps creation,
 * revision and device fields on `Запись` entities, turns deletions into soft deletes and adds
 * `ЗаписьЖурнала` rows to the same save. When a `ДвижениеПоСчёту` or `СтрокаРазбиения` changes,
 * the parent `Операция` is found among the tracked entries or loaded, and its revision is bumped
 * too. Undo snapshots gathered in `SavingChanges` wait in `_ждут` and reach the undo journal only
 * from `SavedChanges`; `SaveChangesFailed` discards them. `_ждут` is a single slot per instance,
 * so each saving call must be paired with its completion or failure call before the next save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace CybeRio.Data;

/// <summary>Перехватчик сохранения: помечает и фиксирует изменения всех сущностей в журнале (в том же сохранении).</summary>
public sealed class ПерехватчикСохранения : SaveChangesInterceptor
{
    /// <summary>
    /// Device id written into `УстройствоИд` on every stamped row and on every journal row.
    /// </summary>
    private Guid _устройство;
    /// <summary>
    /// May be null; then no undo snapshots are taken at all.
    /// </summary>
    private Отмена.ЖурналОтмены _журналОтмены;
    /// <summary>Чтение времени. По умолчанию — TimeProvider.System.</summary>
    private readonly TimeProvider _время;

    /// <summary>
    /// Set at the end of `Пометить`, then consumed by `Отдать` or cleared on failure; a second save
    /// that starts before the first completes overwrites it.
    /// </summary>
    private (Отмена.ЖурналОтмены.Сбор Цель, List<Отмена.СнимокСтроки> Снимки)? _ждут;

    /// <summary>
    /// Properties are looked up by these names, so the matching entity types must map them in the
    /// model, or `Property` throws.
    /// </summary>
    private const string ПолеСмысла = "СмыслИд"; // Статья/Счёт
    private const string ПолеРевизииСмысла = "СмыслРевизияUtc";
    private const string ПолеГруппы = "РодительИд";
    private const string ПолеРевизииГруппы = "ГруппаРевизияUtc";
    /// <summary>
    /// On a `Повторение`, a change limited to these properties counts as no real change.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> Служебные = new() { "ЗаведеноПо" };

    /// <summary>
    /// `время` defaults to the system clock; passing a null `отмена` turns off undo capture.
    /// </summary>
    public ПерехватчикСохранения(Guid устройство, TimeProvider время = null, Отмена.ЖурналОтмены отмена = null)
    {
        _устройство = устройство;
        _журналОтмены = отмена;
        _время = время ?? TimeProvider.System;
    }

    public override int SavedChanges(SaveChangesCompletedEventData данные, int результат)
    {
        Отдать();
        return base.SavedChanges(данные, результат);
    }

    public override ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData данные, int результат, CancellationToken токен = default)
    {
        Отдать();
        return base.SavedChangesAsync(данные, результат, токен);
    }

    /// <summary>
    /// Dropping the pending snapshots keeps a failed save out of the undo journal.
    /// </summary>
    public override void SaveChangesFailed(DbContextErrorEventData данные)
    {
        _ждут = null;
        base.SaveChangesFailed(данные);
    }

    public override Task SaveChangesFailedAsync(DbContextErrorEventData данные, CancellationToken токен = default)
    {
        _ждут = null;
        return base.SaveChangesFailedAsync(данные, токен);
    }

    private void Отдать()
    {
        if (_ждут is var (сбор, снимки))
        {
            // An empty snapshot list is not added to the undo journal.
            if (_журналОтмены != null && снимки.Count > 0) { сбор.Добавить(_журналОтмены, снимки); }
        }
        // Cleared in every case, so snapshots are handed over at most once.
        _ждут = null;
    }

    /// <summary>
    /// Runs before EF Core writes, so the stamped values and journal rows go out in the same save.
    /// </summary>
    public override InterceptionResult<int> SavingChanges(DbContextEventData данные, InterceptionResult<int> результат)
    {
        Пометить(данные.Context);
        return base.SavingChanges(данные, результат);
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData данные, InterceptionResult<int> результат, CancellationToken токен = default)
    {
        Пометить(данные.Context);
        return base.SavingChangesAsync(данные, результат, токен);
    }

    private void Пометить(DbContext контекст)
    {
        if (контекст is null) { return; }
        // Авто-детекция выключается на время прохода и восстанавливается в finally даже при сбое.
        var трекер = контекст.ChangeTracker;
        var авто = трекер.AutoDetectChangesEnabled;
        // One `DetectChanges` makes the entry states current; auto-detection is then switched off
        // so the many property sets in the pass don't trigger repeated scans.
        if (авто) { трекер.DetectChanges(); }
        трекер.AutoDetectChangesEnabled = false;
        // The entries are copied to a list first, so headers loaded and journal rows added later
        // in the pass are not walked by this loop.
        try { Пометить(контекст, трекер.Entries().ToList()); }
        finally { трекер.AutoDetectChangesEnabled = авто; }
    }

    private static void ОтметитьСмысл(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry запись, System.DateTime сейчас)
    {
        var ревизия = запись.Property(ПолеРевизииСмысла);
        // Set when an added row has a `СмыслИд` but no revision yet, or when a modified row
        // changed `СмыслИд` without the caller also setting the revision. Example: a `Счёт` whose
        // `СмыслИд` is edited gets `СмыслРевизияUtc` set to now; if the caller set that revision
        // itself, it is left alone.
        var срез = запись.State == EntityState.Added
            ? запись.Property(ПолеСмысла).CurrentValue != null && ревизия.CurrentValue == null
            : запись.State == EntityState.Modified && запись.Property(ПолеСмысла).IsModified && !ревизия.IsModified;
        if (срез)
        {
            Поставить(запись, ПолеРевизииСмысла, сейчас);
        }
    }

    private static void ОтметитьГруппу(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry запись, System.DateTime сейчас)
    {
        var ревизия = запись.Property(ПолеРевизииГруппы);
        // Same rule as `ОтметитьСмысл`, applied to `РодительИд` and `ГруппаРевизияUtc`.
        var срез = запись.State == EntityState.Added
            ? запись.Property(ПолеГруппы).CurrentValue != null && ревизия.CurrentValue == null
            : запись.State == EntityState.Modified && запись.Property(ПолеГруппы).IsModified && !ревизия.IsModified;
        if (срез)
        {
            Поставить(запись, ПолеРевизииГруппы, сейчас);
        }
    }

    private void Пометить(DbContext контекст, List<Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry> записи)
    {
        // One timestamp for the whole save, so rows, headers and journal entries all carry the
        // same value.
        var сейчас = _время.GetUtcNow().UtcDateTime;
        var журнал = new System.Collections.Generic.List<ЗаписьЖурнала>();
        // Операции, чьи ДОЧЕРНИЕ записи менялись.
        var дочерние = new System.Collections.Generic.HashSet<System.Guid>();
        // Шапки операций, набранные ЭТИМ сохранением.
        var своиШапки = new Dictionary<Guid, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry>();
        // Снимки записей до правки — для журнала отмены.
        var отмена = _журналОтмены is not null ? Отмена.ЖурналОтмены.ТекущийСбор : null;
        // Snapshots are collected only when an undo journal is set and `ЖурналОтмены.ТекущийСбор`
        // is non-null.
        var снимки = отмена is null ? null : new System.Collections.Generic.List<Отмена.СнимокСтроки>();
        foreach (var запись in записи)
        {
            // Taken before this pass stamps anything on the entry.
            if (снимки is not null && запись.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            {
                Отмена.ЖурналОтмены.Снять(запись, снимки);
            }
            if (запись.Entity is Запись своя)
            {
                if (своя is Операция)
                {
                    // Recorded whatever its state, so `ПоднятьШапки` won't query this header again
                    // and bumps it only if it is unchanged.
                    своиШапки[своя.Ид] = запись;
                }
                if (запись.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
                {
                    if (своя is ДвижениеПоСчёту с) { дочерние.Add(с.ОперацияИд); }
                    else if (своя is СтрокаРазбиения р) { дочерние.Add(р.ОперацияИд); }
                }
                // Совет по составу — до деления по состоянию.
                if (своя is Статья || своя is Счёт) { ОтметитьСмысл(запись, сейчас); }
                // Runs before the state switch below, which can turn `Deleted` into `Modified`.
                if (своя is IВложенный) { ОтметитьГруппу(запись, сейчас); }
                switch (запись.State)
                {
                    case EntityState.Added:
                        Поставить(запись, "СозданоUtc", сейчас);
                        Поставить(запись, "РевизияUtc", сейчас);
                        Поставить(запись, "УстройствоИд", _устройство);
                        журнал.Add(Строка(запись.Metadata.GetTableName(), своя.Ид, ДействиеЖурнала.Добавлено, сейчас));
                        break;
                    case EntityState.Modified:
                        // A `Повторение` that changed only `ЗаведеноПо` gets no revision and no
                        // journal row.
                        if (ТолькоСлужебное(запись))
                        {
                            break;
                        }
                        Поставить(запись, "РевизияUtc", сейчас);
                        Поставить(запись, "УстройствоИд", _устройство);
                        журнал.Add(Строка(запись.Metadata.GetTableName(), своя.Ид, ДействиеЖурнала.Изменено, сейчас));
                        break;
                    case EntityState.Deleted:
                        // Мягкое удаление: строка отмечается удалённой, физически не стирается.
                        запись.State = EntityState.Modified;
                        Поставить(запись, "УдаленоUtc", сейчас);
                        Поставить(запись, "РевизияUtc", сейчас);
                        Поставить(запись, "УстройствоИд", _устройство);
                        журнал.Add(Строка(запись.Metadata.GetTableName(), своя.Ид, ДействиеЖурнала.Удалено, сейчас));
                        break;
                }
            }
        }

        // Header bumps come after the loop, because only then is the full set of touched
        // operations known.
        ПоднятьШапки(контекст, сейчас, журнал, дочерние, своиШапки, снимки);
        if (журнал.Count > 0)
        {
            // Added after the loop over the copied list, so these rows are neither stamped nor
            // snapshotted themselves.
            контекст.Set<ЗаписьЖурнала>().AddRange(журнал);
        }
        if (отмена is not null && снимки is not null)
        {
            foreach (var снимок in снимки)
            {
                // Records the revision value the row carries after stamping, then drops the entry
                // reference so the snapshot doesn't keep the tracked entry alive.
                if (снимок.СРевизией && снимок.Строка is not null)
                {
                    снимок.РевизияПосле = (System.DateTime?)снимок.Строка.Property("РевизияUtc").CurrentValue;
                }
                снимок.Строка = null;
            }
            _ждут = (отмена, снимки);  // отдаётся в журнал отмены на SavedChanges
        }
    }

    private static void Поставить(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry запись, string свойство, object значение)
    {
        var имя = запись.Property(свойство);
        имя.CurrentValue = значение;
        // For rows that are not new, the flag forces the column into the UPDATE even when the
        // value is unchanged.
        if (запись.State != EntityState.Added) { имя.IsModified = true; }
    }

    private static bool ТолькоСлужебное(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry запись)
    {
        if (запись.Entity is Повторение)
        {
            var изменённые = запись.Properties.Where(с => с.IsModified).Select(с => с.Metadata.Name).ToList();
            // True only if at least one property is modified and every modified one is in
            // `Служебные`.
            if (изменённые is { Count: > 0 } && изменённые.All(Служебные.Contains)) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Фиксация версий головных операций по «следу» дочерних их записей. Не трогает операцию, уже набранную
    /// самим сохранением.
    /// Проход не касается дочерних (только головные операции) — рекурсии не будет.
    /// </summary>
    private void ПоднятьШапки(DbContext контекст, System.DateTime сейчас, System.Collections.Generic.List<ЗаписьЖурнала> журнал, System.Collections.Generic.HashSet<System.Guid> операции, System.Collections.Generic.Dictionary<System.Guid, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry> своиШапки, System.Collections.Generic.List<Отмена.СнимокСтроки> снимки)
    {
        // No headers are bumped while `ИдётПересчётПереоценок` is set on the context.
        if (контекст is КонтекстБазы б && б.ИдётПересчётПереоценок) { return; }
        if (операции.Count == 0) { return; }
        {
            // Пакетами по 200 идентификаторов в запросе.
            var без = операции.Where(ид => !своиШапки.ContainsKey(ид)).ToList();
            // Ids are queried in batches; 450 ids become queries of 200, 200 and 50. Ids with no
            // matching `Операция` row are simply not bumped.
            for (var i = 0; i < без.Count; i += 200)
            {
                var пачка = без.Skip(i).Take(200).ToList();
                foreach (var о in контекст.Set<Операция>().Where(о => пачка.Contains(о.Ид)).ToList())
                {
                    своиШапки[о.Ид] = контекст.Entry(о);
                }
            }
        }
        foreach (var ид in операции)
        {
            // Headers that are already added, modified or deleted were stamped in the main loop;
            // only unchanged ones are bumped here.
            if (своиШапки.TryGetValue(ид, out var шапка) && шапка.State is not (EntityState.Added or EntityState.Modified or EntityState.Deleted))
            {
                if (снимки is not null)
                {
                    // Snapshot taken before the bump, so undo sees the header as it was.
                    Отмена.ЖурналОтмены.Снять(шапка, снимки);
                }
                Поставить(шапка, "РевизияUtc", сейчас);
                Поставить(шапка, "УстройствоИд", _устройство);
                журнал.Add(Строка(шапка.Metadata.GetTableName(), ид, ДействиеЖурнала.Изменено, сейчас));
            }
        }
    }

    private ЗаписьЖурнала Строка(string таблица, Guid ид, ДействиеЖурнала действие, System.DateTime сейчас)
    {
        // A null table name is stored as an empty string.
        return new ЗаписьЖурнала { Таблица = таблица ?? string.Empty, ЗаписьИд = ид, Действие = действие, РевизияUtc = сейчас, УстройствоИд = _устройство };
    }
}
