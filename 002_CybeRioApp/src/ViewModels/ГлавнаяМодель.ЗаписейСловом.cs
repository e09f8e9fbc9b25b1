/*
 * Undo and redo for the main model: it decides when an undo or redo needs a confirmation question,
 * names actions for the button captions and the timed notice, and runs each step against a fresh
 * database context before refreshing whatever the current section shows. The notice fields, the
 * naming caches, `_раздел` and `_разделыДействий` are shared by these paths. Callers of the split
 * methods must take the action's name before `ОтменитьВБазе` or `ПовторитьВБазе` runs. The file
 * also tracks records whose exchange rates are missing and drives the load-rates command. It also
 * keeps the register's group-selection total and the delete caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CybeRio.Core;
using CybeRio.Data.Повторения;
using CybeRio.Data.Курсы;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>
    /// Returns null when no question is needed. A request from the notice, or with no action, never
    /// asks. Otherwise a question is asked for a large action, or for a small one that came from
    /// somewhere other than the menu and was made in a different section than the current one.
    /// </summary>
    ВопросОтмены? Вопрос(ОткудаОтмена откуда, ДействиеОтмены? действие, bool повтор)
    {
        if (откуда == ОткудаОтмена.Плашка || действие is null)
            return null;

        // Large means more than 5 operations, or more than 20 operations and dictionary rows
        // together. For example, 3 operations and 18 dictionary rows give 21, which is large.
        bool крупное = действие.Операции.Count > 5 || действие.Операции.Count + действие.СтрокСправочников > 20;
        // The recorded section counts only when it differs from the current one, so an action made
        // right here gives null.
        var раздел = _разделыДействий.TryGetValue(действие, out var б) && б.Value != _раздел ? б.Value : (Раздел?)null;
        // A small action asked from the menu never gets a question, and neither does a small
        // action made in the current section.
        if (!крупное && (откуда == ОткудаОтмена.Меню || раздел is null))
            return null;

        string подпись = Заглавной(Назвать(действие));
        // The count phrase uses redo wording when `повтор` is set and undo wording otherwise. It
        // is null for fewer than two operations.
        string? ответная = повтор ? СколькоПовторится(действие) : СколькоВернётся(действие);
        // Отмена удаления счёта или бюджета уже пишет в подпись, сколько возвращается.
        if (ответная is not null && подпись.Contains(ЗаписейСловом(действие.Операции.Count), StringComparison.Ordinal))
            ответная = null;
        // The section line reads as the feed for Главная, names any other section, and is null
        // when the action was made in the current section.
        return new ВопросОтмены(подпись, раздел is { } р ? (р == Раздел.Главная ? "Сделано в ленте." : $"Сделано в разделе «{ИмяРаздела(р)}».") : null, ответная);
    }

    /// <summary>
    /// Groups digits with the ru-RU separator and adds the word form chosen by
    /// `Расписание.Склонить`, so 1234 becomes "1 234" followed by the form for that number.
    /// </summary>
    private static string ЗаписейСловом(int n) =>
        n.ToString("N0", CultureInfo.GetCultureInfo("ru-RU"))
        + " "
        + Расписание.Склонить(n, "запись", "записи", "записей");

    /// <summary>
    /// Builds the undo count line, and only for two or more operations. The verb depends on which
    /// kind of change dominates.
    /// </summary>
    private static string? СколькоВернётся(ДействиеОтмены д)
    {
        int всего = д.Операции.Count;
        if (всего < 2)
            return null;
        // A singular verb is used for 1, 21, 101 and so on, but not for 11 or 111, so 21 reads
        // "Вернётся 21 запись" and 11 reads "Вернутся 11 записей".
        bool women = всего % 10 == 1 && всего % 100 != 11;
        string n = ЗаписейСловом(всего);
        // Ties go to deletions first, then additions beat edits. For example, 3 deleted and 3
        // added use the deleted-records wording.
        if (д.Удалено >= д.Добавлено && д.Удалено >= д.Изменено)
            return women ? $"Вернётся {n} — из удалённых." : $"Вернутся {n} — из удалённых.";
        if (д.Добавлено >= д.Изменено)
            return (women ? $"Уйдёт из ленты {n}." : $"Уйдут из ленты {n}.");
        return women ? $"Станет как была {n}." : $"Станут как были {n}.";
    }

    /// <summary>
    /// The redo mirror of `СколькоВернётся`: the same dominance order, but redoing a deletion
    /// removes records again, and redoing an addition brings them back.
    /// </summary>
    private static string? СколькоПовторится(ДействиеОтмены д)
    {
        int n = д.Операции.Count;
        if (n < 2) return null;
        bool women = n % 10 == 1 && n % 100 != 11;
        string почти = ЗаписейСловом(n);
        if (д.Удалено >= д.Добавлено && д.Удалено >= д.Изменено)
            return (women ? $"Снова уйдёт из ленты {почти}." : $"Снова уйдут из ленты {почти}.");
        if (д.Добавлено >= д.Изменено)
            return (women ? $"Снова появится {почти}." : $"Снова появятся {почти}.");
        return (women ? $"Снова изменится {почти}." : $"Снова изменятся {почти}.");
    }

    /// <summary>
    /// Any value not listed here falls through to "Сценарии".
    /// </summary>
    public static string ИмяРаздела(Раздел раздел) => раздел switch
    {
        Раздел.Главная => "Главная",
        Раздел.Реестр => "Реестр",
        Раздел.Счета => "Счета",
        Раздел.Статьи => "Статьи",
        Раздел.Проекты => "Проекты",
        Раздел.Дело => "Своё дело",
        Раздел.Квартира => "Квартира",
        Раздел.Сроки => "Сроки",
        Раздел.Гараж => "Гараж",
        Раздел.Питомцы => "Питомцы",
        Раздел.Семья => "Семья",
        Раздел.Глубина => "Глубина",
        Раздел.Справочники => "Справочники",
        Раздел.Отчёты => "Отчёты",
        Раздел.Бюджет => "Бюджет",
        Раздел.Календарь => "Календарь",
        _ => "Сценарии",
    };

    /// <summary>
    /// Without a subject, this is true when there are no operations or when anything was deleted or
    /// edited, so only pure additions skip the notice. With a subject, it is true unless the
    /// subject is new.
    /// </summary>
    private static bool НужнаПлашка(ДействиеОтмены д)
        => !ЕстьПредмет(д) ? д.Операции.Count == 0 || д.Удалено > 0 || д.Изменено > 0 : !д.ПредметНовый;

    /// <summary>
    /// A subject counts only if its `Тип` or its `Имя` is set.
    /// </summary>
    private static bool ЕстьПредмет(ДействиеОтмены д) => д.Предмет is { Тип: not null } or { Имя: not null };

    public bool МожноОтменить => Сессия.Отмена.Есть;

    /// <summary>Подпись кнопки «Отменить»: «Отменить: последнее действие».</summary>
    public string ПодписьОтмены => Сессия.Отмена.Последнее is { } д
        ? "Отменить: " + Части(д).Действие
        : "Отменить";

    /// <summary>Что именно отменится.</summary>
    public string ЧтоОтменится => Сессия.Отмена.Последнее is { } д ? Части(д).Запись : string.Empty;

    public bool МожноПовторить => Сессия.Отмена.МожноПовторить;

    /// <summary>
    /// One flag so the bound view can show or hide the undo/redo group as a whole.
    /// </summary>
    public bool ЕстьОтменаИлиПовтор => МожноОтменить || МожноПовторить;

    /// <summary>Подпись кнопки «Повторить»: «Повторить: перевод».</summary>
    public string ПодписьПовтора => Сессия.Отмена.Повторимое is { } д
        ? "Повторить: " + ЧастиПовтора(д).Действие
        : "Повторить";

    /// <summary>Что повторится — как и для отмены.</summary>
    public string ЧтоПовторится => Сессия.Отмена.Повторимое is { } д ? ЧастиПовтора(д).Запись : string.Empty;

    /// <summary>Название повторимого действия разбирают часто — подпись кнопки и плашки считают одно.</summary>
    private (string Действие, string Запись) ЧастиПовтора(ДействиеОтмены действие)
    {
        // Caches by reference identity. `НазватьЧасти` may open a database context, and each bound
        // caption property would otherwise repeat that work.
        if (!ReferenceEquals(_названоПовтор, действие))
        {
            _частиПовтора = НазватьЧасти(действие);
            _названоПовтор = действие;
        }

        return _частиПовтора;
    }

    /// <summary>Название отменяемого действия разбирают часто: на каждое свойство подписи кнопки.</summary>
    private (string Действие, string Запись) Части(ДействиеОтмены действие)
    {
        // This is a separate cache from the redo one, so the undo and redo captions don't evict
        // each other when both are shown.
        if (!ReferenceEquals(_названо, действие))
        {
            _частиНазванного = НазватьЧасти(действие);
            _названо = действие;
        }

        return _частиНазванного;
    }

    /// <summary>Пусто — оповещение скрыто; ведёт за собой признак «Есть».</summary>
    public string ПлашкаОтмены
    {
        get => _плашкаОтмены;
        private set
        {
            // `SetProperty` returns false for an unchanged value, so the dependent flags are only
            // announced on a real change.
            if (!SetProperty(ref _плашкаОтмены, value))
                return;

            OnPropertyChanged(nameof(ЕстьПлашкаОтмены));
            OnPropertyChanged(nameof(ПлашкаВнизуОкна));
        }
    }

    /// <summary>
    /// An empty text means no notice.
    /// </summary>
    public bool ЕстьПлашкаОтмены => ПлашкаОтмены.Length > 0;

    /// <summary>
    /// The notice sits at the bottom of the window only outside Главная.
    /// </summary>
    public bool ПлашкаВнизуОкна => ЕстьПлашкаОтмены && _раздел != Раздел.Главная;

    /// <summary>Действие, ради которого висит плашка: кнопку «Отменить» на ней показывают только для последнего и нетронутого.</summary>
    public ДействиеОтмены? ДействиеПлашки => _действиеПлашки;

    /// <summary>
    /// True for `ПлашкаНеСпешит` after each show or hide, since both stamp `_плашкаСменилась`.
    /// </summary>
    public bool ПлашкаТолькоЧтоСменилась => DateTime.UtcNow - _плашкаСменилась < ПлашкаНеСпешит;

    public bool ПлашкаСКнопкой
    {
        // The undo button stays only while the notice's action is still the session's last one.
        // Once a newer action lands, the getter turns false without any change notification here.
        get => _плашкаСКнопкой && _действиеПлашки is not null && ReferenceEquals(Сессия.Отмена.Последнее, _действиеПлашки);
        private set
        {
            _плашкаСКнопкой = value;
            OnPropertyChanged();
        }
    }

    public bool ПлашкаСПовтором
    {
        // Same rule for redo: it holds only while the notice's action is still the session's
        // redoable one.
        get => _плашкаСПовтором && _действиеПлашки is not null && ReferenceEquals(Сессия.Отмена.Повторимое, _действиеПлашки);
    }

    /// <summary>
    /// `_действиеПлашки` is set before the `ПлашкаСКнопкой` setter notifies, because its getter
    /// reads that field. The text goes last, so `ЕстьПлашкаОтмены` flips after the button flags are
    /// already current.
    /// </summary>
    private void ПоказатьПлашкуОтмены(string текст, ДействиеОтмены действие, bool сКнопкой, bool сПовтором = false)
    {
        _действиеПлашки = действие;
        _плашкаСменилась = DateTime.UtcNow;
        _плашкаСПовтором = сПовтором;
        ПлашкаСКнопкой = сКнопкой;
        OnPropertyChanged(nameof(ПлашкаСПовтором));
        ПлашкаОтмены = текст;
        // The 12-second timer is created once. Removing the handler before adding it keeps a
        // single subscription, and Stop then Start gives every new notice the full 12 seconds.
        _таймерПлашки ??= new Avalonia.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(12) };
        _таймерПлашки.Tick -= ПлашкаИстекла;
        _таймерПлашки.Tick += ПлашкаИстекла;
        _таймерПлашки.Stop();
        _таймерПлашки.Start();
    }

    /// <summary>
    /// Timer expiry simply hides the notice.
    /// </summary>
    private void ПлашкаИстекла(object? отправитель, EventArgs аргументы) => СкрытьПлашкуОтмены();

    /// <summary>
    /// Clearing `_действиеПлашки` makes both button getters false. They are announced explicitly
    /// because their setters aren't used here.
    /// </summary>
    public void СкрытьПлашкуОтмены()
    {
        _таймерПлашки?.Stop();
        _действиеПлашки = null;
        // Hiding also stamps the change time, so `ПлашкаТолькоЧтоСменилась` is true right after a
        // hide too.
        _плашкаСменилась = DateTime.UtcNow;
        ПлашкаОтмены = string.Empty;
        OnPropertyChanged(nameof(ПлашкаСКнопкой));
        OnPropertyChanged(nameof(ПлашкаСПовтором));
    }

    /// <summary>
    /// Empty strings are returned as they are, and only the first character is upper-cased.
    /// </summary>
    private static string Заглавной(string т) =>
        т.Length == 0 ? т : char.ToUpperInvariant(т[0]) + т[1..];

    /// <summary>
    /// Builds the one-line caption from the two parts. Without a subject: no operations gives just
    /// the verb, one operation gives the verb and the quoted name, and many operations give the
    /// verb, a dash and the count.
    /// </summary>
    public string Назвать(ДействиеОтмены действие)
    {
        var (глагол, объект) = НазватьЧасти(действие);
        if (!ЕстьПредмет(действие))
        {
            if (действие.Операции.Count == 0)
                return глагол;

            if (действие.Операции.Count == 1)
                return $"{глагол} «{объект}»";

            // The last " и ещё " splits the text so that only the name is quoted, so "изменение"
            // and "A и ещё 4" become изменение «A» и ещё 4.
            int до = объект.LastIndexOf(" и ещё ", StringComparison.Ordinal);
            return до < 0 ? $"{глагол} — {объект}" : $"{глагол} «{объект[..до]}»{объект[до..]}";
        }

        var п = действие.Предмет;
        if (объект.Length == 0)
            return глагол;

        // A pair of names already comes quoted from `НазватьЧасти`, so no extra quotes are added.
        if (п.Второе is not null)
            return $"{глагол} {объект}";

        // When the subject has an id and `Название` holds a {0} placeholder, the quoted name is
        // put into that template instead.
        if (п.Ид is not null && (действие.Название?.Contains("{0}", StringComparison.Ordinal) ?? false))
            return действие.Название.Replace("{0}", $"«{объект}»");

        // A subject without an id gets the dash form.
        return п.Ид is null ? $"{глагол} — {объект}" : $"{глагол} «{объект}»";
    }

    /// <summary>Глагол и объект по отдельности — на кнопку надпись ложится в два столбика.</summary>
    public (string Действие, string Запись) НазватьЧасти(ДействиеОтмены действие)
    {
        // Subject path: one name, or two quoted names joined. The verb comes from `Название` or
        // `ПоУмолчанию`, with the placeholder removed together with its leading space first, so
        // "удалить {0}" becomes "удалить".
        if (ЕстьПредмет(действие))
        {
            var п = действие.Предмет;
            string имя = п.Второе is null ? п.Имя ?? string.Empty : $"«{п.Имя}» и «{п.Второе}»";
            string глагол = (действие.Название ?? ПоУмолчанию(действие)).Replace(" {0}", string.Empty).Replace("{0}", string.Empty);
            return (глагол, имя);
        }

        // Operation path: only the first operation is looked up by name, and the wording rests on
        // the counts.
        int всего = действие.Операции.Count;
        if (всего == 0)
            return (действие.Название ?? "изменение", string.Empty);

        // Имя предмета — без 1000 SQL-переменных на действие из тысячи записей.
        string первое = "запись";
        // The context lives only for this lookup. If the record can't be described, the word
        // "запись" stays.
        using (var контекст = Сессия.СоздатьКонтекст())
        {
            if (CybeRio.App.ViewModels.ПоследниеЗаписи.Описать(контекст, [действие.Операции[0]], DateTime.Now).TryGetValue(действие.Операции[0], out var запись))
                первое = запись.Что;
        }

        // The count here is written without digit grouping.
        string почти = $"{всего} {Расписание.Склонить(всего, "запись", "записи", "записей")}";
        string объект = всего == 1 ? первое : почти;

        // A custom `Название` wins. Then all deleted gives "удаление", and all added gives "новая
        // запись" or "новые записи".
        if (действие.Название is { Length: > 0 } произвольное)
            return (произвольное, объект);
        if (действие.Удалено == всего)
            return ("удаление", объект);
        if (действие.Добавлено == всего)
            return (всего == 1 ? "новая запись" : "новые записи", объект);
        // Mixed or edited sets name the first record plus the rest, for example 5 operations give
        // "A и ещё 4".
        return ("изменение", всего == 1 ? первое : $"{первое} и ещё {всего - 1}");
    }

    /// <summary>
    /// A new subject gets `СловаОтмены.Новый`. Otherwise the text is a deletion or edit noun plus
    /// `СловаОтмены.Чего` for the subject's type.
    /// </summary>
    private static string ПоУмолчанию(ДействиеОтмены д) => д.ПредметНовый
        ? СловаОтмены.Новый(д.Предмет?.Тип)
        : (д.ПредметУдалён ? "удаление " : "изменение ") + СловаОтмены.Чего(д.Предмет?.Тип);

    /// <summary>Большая отмена не мгновенна — сессия отвечает отдельно для кнопки ожидания.</summary>
    public bool БольшаяОтмена => Сессия.Отмена.Последнее is { } д && д.Строк > 300;

    /// <summary>
    /// Empty when there is nothing to undo.
    /// </summary>
    public string НазватьПоследнее() => Сессия.Отмена.Последнее is { } д ? Назвать(д) : string.Empty;

    /// <summary>
    /// Отмена последнего действия.
    /// <paramref name="ожидается"/> — отменяется ровно то действие, о котором читали в подписи.
    /// </summary>
    public ИтогОтмены ОтменитьПоследнее(ДействиеОтмены? ожидается = null)
    {
        // Nothing to undo returns a failed result with a message, and the notice is left as it is.
        if (Сессия.Отмена.Последнее is not { } д)
            return new ИтогОтмены(false, "Отменять нечего.", null, null);

        // The name is taken before the undo runs, and from `ожидается` when given, so it matches
        // what the user read and the records it needs are still there.
        string что = Назвать(ожидается ?? д);
        return ПослеОтмены(ОтменитьВБазе(ожидается), что);
    }

    /// <summary>
    /// `ОтменитьПоследнее` is this database step followed by `ПослеОтмены`. The context is disposed
    /// once the session's undo returns.
    /// </summary>
    public ИтогОтмены ОтменитьВБазе(ДействиеОтмены? ожидается = null)
    {
        using var контекст = Сессия.СоздатьКонтекст();
        return Сессия.Отмена.Отменить(контекст, ожидается);
    }

    public ИтогОтмены ПослеОтмены(ИтогОтмены итог, string что)
    {
        // On failure, or when the result carries no action, the notice is hidden and the result is
        // returned unchanged.
        if (!итог.Удалось || итог.Действие is not { } действие)
        {
            СкрытьПлашкуОтмены();
            return итог;
        }

        // After an undo, a newly created subject no longer exists, so its id isn't passed on for
        // refreshing.
        Перечитать(действие, предметЖив: !действие.ПредметНовый);
        // The notice after an undo offers redo, not undo.
        ПоказатьПлашкуОтмены($"Отменено: {что}", действие, сКнопкой: false, сПовтором: true);
        // `Отменено` is raised after both undo and redo.
        Отменено?.Invoke(действие);
        return итог;
    }

    /// <summary>
    /// Over 300 rows counts as a large redo.
    /// </summary>
    public bool БольшойПовтор => Сессия.Отмена.СтрокПовтора > 300;

    public string НазватьПовторимое() => Сессия.Отмена.Повторимое is { } д ? Назвать(д) : string.Empty;

    /// <summary>
    /// Как с отменой: пока ждали кнопки, могли покончить с самим действием; <paramref name="ожидается"/> — у клавиш.
    /// </summary>
    public ИтогОтмены ПовторитьОтменённое(ДействиеОтмены? ожидается = null)
    {
        // Redo fails with a message once the session no longer has a redoable action.
        if (Сессия.Отмена.Повторимое is not { } д)
            return new ИтогОтмены(false, "Повторять уже нечего: после отмены было новое действие, обмен или восстановление из копии.", null, null);

        // Named after the redo, so a redone edit shows its new amounts; a redone deletion (every row
        // erased) is named before, while its record is still there to read the name from.
        string? что = д.Удалено == д.Строк ? Назвать(ожидается ?? д) : null;
        // Everything except a full deletion is named after the redo, in `ПослеПовтора`'s argument.
        var итог = ПовторитьВБазе(ожидается);
        return ПослеПовтора(итог, что ?? Назвать(ожидается ?? д));
    }

    /// <summary>
    /// Same split as undo: a fresh context, disposed right after the session's redo.
    /// </summary>
    public ИтогОтмены ПовторитьВБазе(ДействиеОтмены? ожидается = null)
    {
        using var контекст = Сессия.СоздатьКонтекст();
        return Сессия.Отмена.Повторить(контекст, ожидается);
    }

    public ИтогОтмены ПослеПовтора(ИтогОтмены итог, string что)
    {
        if (!итог.Удалось || итог.Действие is not { } действие)
        {
            СкрытьПлашкуОтмены();
            return итог;
        }

        // Повтор возвращает действие наверх — раздел, в котором его вернули, должен стать его разделом.
        _разделыДействий.AddOrUpdate(действие, new StrongBox<Раздел>(_раздел));
        // After a redo, a deleted subject is gone again, so its id isn't passed on.
        Перечитать(действие, предметЖив: !действие.ПредметУдалён);
        // A redone action can be undone straight from the notice.
        ПоказатьПлашкуОтмены($"Снова сделано: {что}", действие, сКнопкой: true);
        Отменено?.Invoke(действие);
        return итог;
    }

    /// <summary>
    /// Refreshes what the action touched, depending on `_раздел`. Own sections call `Встать` with
    /// the action's ids instead of `Перечитать`.
    /// </summary>
    private void Перечитать(ДействиеОтмены действие, bool предметЖив)
    {
        var п = действие.Предмет;
        // A subject id is passed on only when the subject has a type and an id and is still alive.
        var предмет = п?.Тип is not null && п.Ид is { } ид && предметЖив ? ид : (Guid?)null;

        bool лента = _раздел == Раздел.Реестр;
        if (лента)
            Перечитать();

        // The `Справочник` refresh runs in every section.
        Справочник.Перечитать(действие.ИдыСправочника<Счёт>());

        if (_раздел == Раздел.Счета && действие.ИдыСправочника<Счёт>() is { } изС)
            Справочник.Встать(изС);

        if (_раздел == Раздел.Статьи && действие.ИдыСправочника<Статья>() is { } статья)
            Классификатор.Встать(статья);
        else
            Классификатор.Перечитать(действие.ИдыСправочника<Статья>());

        if (_раздел == Раздел.Проекты && действие.ИдыСправочника<Проект>() is { } проектИд)
            Дела.Встать(проектИд);
        else
            Дела.Перечитать(действие.ИдыСправочника<Проект>());

        // Справочники gets the subject's type and id, and Календарь gets its ids. Every other
        // section except Главная, Реестр, Счета and Статьи reloads the open view.
        if (_раздел == Раздел.Справочники)
            Справочники.Встать(п?.Тип, предмет);
        else if (_раздел == Раздел.Календарь)
            Календарь.Перечитать(действие.ИдыСправочника<Повторение>());
        else if (_раздел is not Раздел.Главная and not Раздел.Реестр and not Раздел.Счета and not Раздел.Статьи)
            ПеречитатьОткрытый();

        // In the register, a subjectless action is jumped to only if its first operation still
        // exists. A fresh no-tracking query checks this, since undoing an addition removes the
        // record.
        if (лента && п?.Тип is null && действие.Операции.Count > 0)
        {
            using var проверка = Сессия.СоздатьКонтекст();
            if (проверка.Операции.AsNoTracking().Any(о => о.Ид == действие.Операции[0]))
                ПоказатьЗапись(действие.Операции[0]);
        }
    }

    /// <summary>
    /// Replacing the set announces the button flag and the hint as well.
    /// </summary>
    public IReadOnlyDictionary<Guid, DateOnly> БезКурсаС
    {
        get => _безКурсаС;
        private set
        {
            _безКурсаС = value;
            OnPropertyChanged(nameof(БезКурсаС));
            OnPropertyChanged(nameof(МожноЗагрузитьКурсы));
            OnPropertyChanged(nameof(ПодсказкаЗагрузкиКурсов));
        }
    }

    /// <summary>Кнопка есть, пока недостаёт что-то из того, за чем пойдёт сеть.</summary>
    public bool МожноЗагрузитьКурсы => !_грузимКурсы && _естьЗагружаемые;

    /// <summary>
    /// Set without its own notification; the `БезКурсаС` setter announces it.
    /// </summary>
    public string ПодсказкаЗагрузкиКурсов { get; private set; } = string.Empty;

    /// <summary>
    /// A unit is loadable when `ЗагрузкаКурсов.Можно` allows it. A cryptocurrency also needs its
    /// gap to start within the last 365 days, so a gap starting 400 days ago is left out.
    /// </summary>
    private static bool Загружаемая(ЕдиницаУчёта? единица, DateOnly с) =>
        единица is not null
        && ЗагрузкаКурсов.Можно(единица.Вид, единица.Код)
        && (единица.Вид != ВидЕдиницы.Криптовалюта || с > DateOnly.FromDateTime(DateTime.Today).AddDays(-365));

    /// <summary>
    /// Lists the loadable units sorted by code, each as the code and its start date in dd.MM.yyyy
    /// form. The result is empty when none qualifies, and the second service is mentioned only if a
    /// cryptocurrency is in the list.
    /// </summary>
    private static string ПодсказкаКурсов(IReadOnlyDictionary<Guid, DateOnly> безКурсаС, Func<Guid, ЕдиницаУчёта?> единица)
    {
        var виды = безКурсаС
            .Select(н => (Еу: единица(н.Key), С: н.Value))
            .Where(н => Загружаемая(н.Еу, н.С))
            .OrderBy(н => н.Еу!.Код, StringComparer.Ordinal)
            .ToList();
        if (виды.Count == 0)
            return string.Empty;

        bool есть_крипта = виды.Any(н => н.Еу!.Вид == ВидЕдиницы.Криптовалюта);
        return "Догрузить курсы для записей, которые не вошли в итоги: "
            + string.Join(", ", виды.Select(н => $"{н.Еу!.Код} — с {н.С:dd.MM.yyyy}")) + ".\n"
            + $"Программа один раз обратится к сайту cbr.ru{(есть_крипта ? " (криптовалюты — к сервису coingecko.com)" : string.Empty)}"
            + " и подставит курсы за весь пробел — до первого уже известного курса. Итоги пересчитаются сразу.";
    }

    /// <summary>
    /// `догрузить` can replace the default call to `ОбновительКурсов.Догрузить`. A repeated call
    /// while loading, or an empty set, returns an empty result at once.
    /// </summary>
    public async Task<ИтогДогрузкиКурсов> ЗагрузитьНедостающиеКурсы(
        Func<IReadOnlyDictionary<Guid, DateOnly>, Task<ИтогДогрузкиКурсов>>? догрузить = null)
    {
        // The set is captured before the await, so a replacement during loading doesn't change
        // what is requested.
        var набор = _безКурсаС;
        if (_грузимКурсы || набор.Count == 0)
            return new ИтогДогрузкиКурсов([], 0, []);

        _грузимКурсы = true;
        OnPropertyChanged(nameof(МожноЗагрузитьКурсы));
        try
        {
            var итог = await (догрузить
                ?? (н => ОбновительКурсов.Догрузить(Сессия, н)))(набор);
            // The lists are reloaded only when something was written and the session is still
            // open.
            if (итог.ЕстьЗаписанное && !Сессия.Закрыта)
            {
                Перечитать();
                Справочник.Перечитать();
            }

            return итог;
        }
        finally
        {
            // The flag is reset in finally, so the button comes back even if loading throws.
            _грузимКурсы = false;
            OnPropertyChanged(nameof(МожноЗагрузитьКурсы));
        }
    }

    /// <summary>
    /// Switching the mode drops the marked count and resets the total to zeros.
    /// </summary>
    public bool ГрупповойПодсчёт
    {
        get => _групповойПодсчёт;
        set
        {
            if (!SetProperty(ref _групповойПодсчёт, value))
                return;

            _отмеченоЗаписей = 0;
            ИтогВыделенного = ПодписьПодсчёта(0, 0, 0, false);
            OnPropertyChanged(nameof(ПодписьУдаления));
        }
    }

    /// <summary>
    /// The count appears only in group mode with at least one marked record.
    /// </summary>
    public string ПодписьУдаления =>
        !_групповойПодсчёт || _отмеченоЗаписей <= 0
            ? "Удалить"
            : $"Удалить отмеченные ({_отмеченоЗаписей})…";

    public string ИтогВыделенного
    {
        get => _итогВыделенного;
        private set => SetProperty(ref _итогВыделенного, value);
    }

    /// <summary>
    /// Collapses the selected rows to one row per operation, in first-seen order. Rows without an
    /// operation id are skipped, and a whole-record row replaces a part row of the same operation.
    /// </summary>
    public List<СтрокаРеестра> ЗаписиОтмеченных(IEnumerable<СтрокаРеестра> строки)
    {
        var записи = new List<СтрокаРеестра>();
        var чипы = new Dictionary<Guid, int>();
        foreach (var с in строки)
        {
            if (с.ОперацияИд is not { } чек)
                continue;

            if (чипы.TryGetValue(чек, out int где))
            {
                if (записи[где].ЭтоЧасть && !с.ЭтоЧасть)
                    записи[где] = с;
            }
            else
            {
                чипы[чек] = записи.Count;
                записи.Add(с);
            }
        }

        for (int i = 0; i < записи.Count; i++)
        {
            // Any slot still holding a part is swapped for the register's top row of that
            // operation, the one that is neither a part nor a header. For example, two parts of A
            // and one row of B give A's top row and B.
            if (записи[i].ЭтоЧасть && записи[i].ОперацияИд is { } чек &&
                Реестр.FirstOrDefault(р => р.ОперацияИд == чек && !р.ЭтоЧасть && !р.Заголовок) is { } верх)
            {
                записи[i] = верх;
            }
        }

        return записи;
    }
}
