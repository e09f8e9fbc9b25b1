/*
 * Keeps per-session undo and redo stacks of actions built from before/after row snapshots.
 * `Начать` puts a collection into the current async flow. Snapshots taken by `Снять` during saves
 * are added to it per journal through `Сбор.Добавить`. `Закрыть` then hands each journal its
 * share, and `Записать` turns it into an action on the undo stack. `Отменить` writes the original
 * values back in reverse order, and `Повторить` writes the after values in forward order. Both run
 * inside `Вне`, so their own saves are not recorded, and both move the action between the two
 * stacks under one lock.
 */
using System.Reflection;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace CybeRio.Data.Отмена;

/// <summary>
/// Журнал отмены сессии: действия, начатые <see cref="Начать"/>, со снимками строк до и после
/// (их снимает <see cref="ПерехватчикСохранения"/>); отменить и повторить последнее.
/// </summary>
public sealed class ЖурналОтмены
{
    /// <summary>
    /// AsyncLocal gives each async flow its own current collection. A value set in `Начать` is seen
    /// by code awaited further down that flow, but not by unrelated flows.
    /// </summary>
    private static readonly AsyncLocal<Сбор?> _текущий = new();
    /// <summary>
    /// While this flag is true, `ТекущийСбор` reports null even when a collection exists, which
    /// hides it from saves.
    /// </summary>
    private static readonly AsyncLocal<bool> _вне = new();
    /// <summary>Отметки сохранения: их ставит перехватчик, из снимков они не возвращаются.</summary>
    private static readonly HashSet<string> Отметки = ["СозданоUtc", "РевизияUtc", "УстройствоИд"];

    /// <summary>
    /// Undo stack with the latest action last. This list is also the lock object that guards both
    /// stacks.
    /// </summary>
    private readonly List<ДействиеОтмены> _отмена = [];
    /// <summary>
    /// Redo stack, emptied whenever a new action is recorded.
    /// </summary>
    private readonly List<ДействиеОтмены> _повтор = [];

    /// <summary>Части записей (операции и их строки): не справочники.</summary>
    internal static readonly HashSet<Type> ЧастиЗаписей =
        [typeof(Операция), typeof(ДвижениеПоСчёту), typeof(СтрокаРазбиения), typeof(Вложение), typeof(ВложениеДанные)];

    /// <summary>Строки, из которых состоят записи.</summary>
    internal static readonly HashSet<Type> СтрокиЗаписей = [typeof(Операция), typeof(ДвижениеПоСчёту), typeof(СтрокаРазбиения)];

    /// <summary>Действие записано в журнал.</summary>
    public event Action<ДействиеОтмены>? Записано;
    /// <summary>Журнал изменился: записано, отменено, повторено или забыто.</summary>
    public event Action? Изменился;

    /// <summary>Собираемое сейчас действие; вне действия или внутри <see cref="Вне"/> — <c>null</c>.</summary>
    public static Сбор? ТекущийСбор => _вне.Value ? null : _текущий.Value;

    /// <summary>Начинает действие; внутри уже начатого — лишь оболочку его.</summary>
    public static НачатоеДействие Начать(string название)
    {
        // A nested call reuses the outer collection, so saves made inside it join the outer
        // action. `своё: false` marks that this wrapper did not create the collection.
        if (ТекущийСбор is { } внешний) return new НачатоеДействие(внешний, своё: false);
        var сбор = new Сбор(название);
        _текущий.Value = сбор;
        return new НачатоеДействие(сбор, своё: true);
    }

    /// <summary>Сохранения внутри не попадают в журнал отмены.</summary>
    public static IDisposable Вне()
    {
        // The previous value is restored on dispose rather than false, so after nested `Вне` calls
        // the outer scope is still excluded.
        bool было = _вне.Value;
        _вне.Value = true;
        return new Возврат(() => _вне.Value = было);
    }

    /// <summary>Закрывает действие: собранное уходит в журналы, куда записывалось.</summary>
    internal static void Закрыть(Сбор сбор)
    {
        // The current slot is cleared only if it still holds this collection. Each journal that
        // received snapshots then records its own action, so one collection can produce actions in
        // several journals.
        if (_текущий.Value == сбор) _текущий.Value = null;
        foreach (var (журнал, строки) in сбор.Части) журнал.Записать(сбор, строки);
    }

    /// <summary>Снимок строки до сохранения: прежние значения и те, что будут записаны.</summary>
    internal static void Снять(EntityEntry запись, List<СнимокСтроки> снимки)
    {
        // Only the first primary-key property is read, so a composite key is identified by its
        // first part.
        var ключ = запись.Property(запись.Metadata.FindPrimaryKey()!.Properties[0].Name).CurrentValue;
        bool новая = запись.State == EntityState.Added, стёрта = запись.State == EntityState.Deleted;
        bool мягкая = стёрта && запись.Entity is Запись;
        // New rows have no original values, so `исходные` is null for them. Otherwise it maps
        // every property name to its original value.
        var исходные = новая ? null : запись.Properties.ToDictionary(п => п.Metadata.Name, п => п.OriginalValue);
        // Non-Guid keys give `Guid.Empty` here and are carried in `Ключ` when they are strings.
        // The sixth argument is true when there are no originals or the original `УдаленоUtc` was
        // null.
        снимки.Add(new СнимокСтроки(запись.Metadata.ClrType, ключ is Guid ид ? ид : Guid.Empty, новая, исходные, стёрта,
            исходные?.GetValueOrDefault(nameof(Запись.УдаленоUtc)) is null, запись)
        {
            // A soft-deleted `Запись` still counts as existing afterwards (`ЕстьПосле`), but any
            // deleted row stores no after values.
            Ключ = ключ as string,
            Мягкая = мягкая,
            ЕстьПосле = !стёрта || мягкая,
            ЗначенияПосле = стёрта ? null : запись.Properties.ToDictionary(п => п.Metadata.Name, п => п.CurrentValue),
        });
    }

    /// <summary>Имя записи (её <c>Название</c>), если запись есть.</summary>
    internal static string? ИмяСтроки(КонтекстБазы база, Type тип, Guid ид) =>
        Найти(база, тип, ид) is { } строка ? тип.GetProperty("Название")?.GetValue(строка) as string : null;

    /// <summary>
    /// Even the redo count is read under the undo-list lock, because that one lock guards both
    /// lists.
    /// </summary>
    public bool Есть { get { lock (_отмена) return _отмена.Count > 0; } }
    public bool МожноПовторить { get { lock (_отмена) return _повтор.Count > 0; } }
    /// <summary>Что отменится.</summary>
    public ДействиеОтмены? Последнее { get { lock (_отмена) return _отмена.LastOrDefault(); } }
    /// <summary>Что повторится.</summary>
    public ДействиеОтмены? Повторимое { get { lock (_отмена) return _повтор.LastOrDefault(); } }
    /// <summary>Строк в том, что повторится.</summary>
    public int СтрокПовтора => Повторимое?.Строк ?? 0;

    /// <summary>Забывает всё: после обмена или восстановления снимки больше не про эту базу.</summary>
    public void Забыть()
    {
        // The event is raised only after the lock has been released.
        lock (_отмена) { _отмена.Clear(); _повтор.Clear(); }
        Изменился?.Invoke();
    }

    private void Записать(Сбор сбор, List<СнимокСтроки> строки)
    {
        var предмет = сбор.Предмет;
        // A snapshot counts as the subject only if a subject exists, its `Ид` is not null, and
        // both the type and the id match.
        bool Предметная(СнимокСтроки с) => предмет is { Ид: { } ид } && с.Тип == предмет.Тип && с.Ид == ид;
        // The counts cover new, deleted and changed rows, where changed means neither new nor
        // deleted. For example, 2 added splits and 1 edited operation give 2, 0 and 1, and the
        // operation list holds that one operation id.
        var действие = new ДействиеОтмены(сбор.Название,
            строки.Where(с => с.Тип == typeof(Операция)).Select(с => с.Ид).Distinct().ToList(),
            строки.Count(с => с.Новая), строки.Count(с => с.Стёрта), строки.Count(с => !с.Новая && !с.Стёрта), строки)
        {
            Предмет = предмет,
            ПредметНовый = строки.Any(с => с.Новая && Предметная(с)),
            ПредметУдалён = строки.Any(с => с.Стёрта && Предметная(с)),
        };
        // A new action empties the redo stack, so anything undone earlier can no longer be redone.
        lock (_отмена) { _отмена.Add(действие); _повтор.Clear(); }
        Записано?.Invoke(действие);
        Изменился?.Invoke();
    }

    /// <summary>Отменяет последнее действие (или ровно <paramref name="ожидается"/>, если оно последнее).</summary>
    public ИтогОтмены Отменить(КонтекстБазы база, ДействиеОтмены? ожидается = null)
    {
        // The last action is read under the lock, but the code below uses it after the lock is
        // released.
        var д = Последнее;
        if (д is null) return new ИтогОтмены(false, "Отменять нечего.", null);
        // Actions are compared by reference, so a caller that holds an older action is refused
        // rather than undoing a different one.
        if (ожидается is not null && !ReferenceEquals(д, ожидается))
            return new ИтогОтмены(false, "Последним стало другое действие — отмените сначала его.", д);
        // Запись, изменённую после действия, отмена не затирает.
        foreach (var с in д.Строки.GroupBy(с => (с.Тип, с.Ид, с.Ключ)).Select(г => г.Last()))
            if (с.СРевизией && с.ЕстьПосле && Найти(база, с.Тип, с.Ид) is Запись з && з.РевизияUtc != с.РевизияПосле)
                return new ИтогОтмены(false, $"«{д.Название}» не отменить: {СловаОтмены.Чего(с.Тип)} с тех пор изменена.", д);
        // Before this point each row's final snapshot was checked, with grouping by type, id and
        // key keeping the last one for a row saved several times. Only if every `Запись` still had
        // the revision the action left does the restore run.
        try
        {
            using (Вне())
            {
                // Going backwards means that a row saved twice in one action ends up with the
                // original values of its first snapshot. Rows the action created get null values
                // and are removed.
                for (int и = д.Строки.Count - 1; и >= 0; и--)
                    Поставить(база, д.Строки[и], д.Строки[и].Новая ? null : д.Строки[и].Исходные);
                // All changes go out in one save. If it throws, the stacks are left untouched and
                // the action stays undoable.
                база.SaveChanges();
            }
        }
        catch (Exception е) { return new ИтогОтмены(false, "Отменить не вышло: " + е.Message, д, е); }
        // After a successful undo, the action moves from the undo stack to the redo stack.
        lock (_отмена) { _отмена.Remove(д); _повтор.Add(д); }
        Изменился?.Invoke();
        return new ИтогОтмены(true, string.Empty, д);
    }

    /// <summary>Повторяет отменённое.</summary>
    public ИтогОтмены Повторить(КонтекстБазы база, ДействиеОтмены? ожидается = null)
    {
        var д = Повторимое;
        if (д is null) return new ИтогОтмены(false, "Повторять нечего.", null);
        if (ожидается is not null && !ReferenceEquals(д, ожидается))
            return new ИтогОтмены(false, "Повторить можно только последнее отменённое.", д);
        try
        {
            using (Вне())
            {
                // Replays the snapshots in their original order with the after values. Rows the
                // action deleted get null values and are removed again.
                foreach (var с in д.Строки) Поставить(база, с, с.ЕстьПосле && !с.Стёрта ? с.ЗначенияПосле : null);
                база.SaveChanges();
            }
            // Ревизии после повтора — новые: по ним проверится следующая отмена.
            foreach (var с in д.Строки.Where(с => с.СРевизией))
                if (Найти(база, с.Тип, с.Ид) is Запись з) с.РевизияПосле = з.РевизияUtc;
        }
        catch (Exception е) { return new ИтогОтмены(false, "Повторить не вышло: " + е.Message, д, е); }
        // After a successful redo, the action moves back onto the undo stack.
        lock (_отмена) { _повтор.Remove(д); _отмена.Add(д); }
        Изменился?.Invoke();
        return new ИтогОтмены(true, string.Empty, д);
    }

    /// <summary>Приводит строку к значениям; без значений — удаляет (запись — мягко).</summary>
    private static void Поставить(КонтекстБазы база, СнимокСтроки с, Dictionary<string, object?>? значения)
    {
        // A string key is used when the snapshot has one; otherwise the Guid id is used.
        var строка = Найти(база, с.Тип, (object?)с.Ключ ?? с.Ид);
        if (значения is null)
        {
            if (строка is not null) база.Remove(строка);
            return;
        }
        if (строка is null)
        {
            // If the row cannot be found even with query filters ignored, it is rebuilt with a
            // parameterless constructor. Every listed property that exists on the type is set,
            // including the key and the stamp fields.
            строка = Activator.CreateInstance(с.Тип)!;
            foreach (var (имя, значение) in значения) с.Тип.GetProperty(имя)?.SetValue(строка, значение);
            база.Add(строка);
            return;
        }
        var запись = база.Entry(строка);
        // A row already marked for deletion in this pass is switched back to Modified, so the save
        // updates it instead of deleting it.
        if (запись.State == EntityState.Deleted) запись.State = EntityState.Modified;
        // The key and the save stamps in `Отметки` are skipped, so an existing row keeps its
        // identity and gets fresh stamps.
        foreach (var (имя, значение) in значения)
            if (!Отметки.Contains(имя) && !запись.Property(имя).Metadata.IsPrimaryKey())
                запись.Property(имя).CurrentValue = значение;
    }

    /// <summary>Строка по ключу: сперва среди отслеживаемых, затем в базе, удалённые тоже.</summary>
    private static object? Найти(КонтекстБазы база, Type тип, object ключ)
    {
        // Only the first key property is used, matching how `Снять` reads keys.
        var имя = база.Model.FindEntityType(тип)!.FindPrimaryKey()!.Properties[0].Name;
        // Tracked entries are checked first, so rows added or removed earlier in the same pass but
        // not yet saved are still found.
        var своя = база.ChangeTracker.Entries().FirstOrDefault(з => з.Metadata.ClrType == тип && Equals(з.Property(имя).CurrentValue, ключ));
        if (своя is not null) return своя.Entity;
        // Reflection calls the generic lookup with the runtime entity type and key type, for
        // example a Guid or a string.
        return typeof(ЖурналОтмены).GetMethod(nameof(НайтиВБазе), BindingFlags.NonPublic | BindingFlags.Static)!
            .MakeGenericMethod(тип, ключ.GetType()).Invoke(null, [база, имя, ключ]);
    }

    /// <summary>
    /// `IgnoreQueryFilters` lets the lookup find rows that the context's filters would hide, such
    /// as soft-deleted ones.
    /// </summary>
    private static T? НайтиВБазе<T, К>(КонтекстБазы база, string имя, К ключ) where T : class =>
        база.Set<T>().IgnoreQueryFilters().FirstOrDefault(з => EF.Property<К>(з, имя)!.Equals(ключ));

    /// <summary>Собираемое действие: название, предмет и снимки по журналам.</summary>
    public sealed class Сбор
    {
        internal Сбор(string название) => Название = название;

        public string Название { get; internal set; }
        public ПредметОтмены? Предмет { get; internal set; }
        /// <summary>
        /// Snapshots are grouped per journal, so each journal records only the saves that went
        /// through it.
        /// </summary>
        internal Dictionary<ЖурналОтмены, List<СнимокСтроки>> Части { get; } = [];

        /// <summary>Снимки одного удачного сохранения.</summary>
        internal void Добавить(ЖурналОтмены журнал, List<СнимокСтроки> снимки)
        {
            // Calls to `Добавить` take this lock, so snapshots from several saves are appended to
            // the map one at a time.
            lock (Части)
            {
                if (!Части.TryGetValue(журнал, out var все)) Части[журнал] = все = [];
                все.AddRange(снимки);
            }
        }
    }

    /// <summary>
    /// Runs the given action once on dispose. `Вне` uses it to restore the previous flag value.
    /// </summary>
    private sealed class Возврат(Action вернуть) : IDisposable
    {
        public void Dispose() => вернуть();
    }
}
