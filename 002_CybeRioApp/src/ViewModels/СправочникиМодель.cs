/*
 * Drives the directory page, where one of five kinds of record is open at a time. Changing Открыт
 * raises change notices for every property that depends on the kind and then rereads the list.
 * Перечитать loads the open kind's rows through the matching Собрать method and, for shops,
 * contacts and participants, adds group-tree data. It then applies the collapsed branches, the
 * archive filter and the search, fills Строки and restores the selection. Each command opens a
 * short-lived context from the session, brackets its service calls in one ЖурналОтмены action and
 * rereads when the call succeeds. Collapsed branches are cached per kind and written back through
 * СвёрнутыеВетки.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Курсы;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Data.Отмена;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Модель страницы справочников: валюты и единицы учёта, единицы измерения, магазины,
/// контакты и участники.</summary>
public sealed partial class СправочникиМодель : ObservableObject
{
    public ПунктОтмены ПунктОтмены { get; set; } = null!;

    /// <summary>Тип записей вида — для журнала отмены, чтобы пункт открывался на том же справочнике.</summary>
    public static Type ТипСтрок(ВидСправочника вид) => вид switch
    {
        ВидСправочника.Единицы  => typeof(ЕдиницаУчёта),
        ВидСправочника.Меры     => typeof(ЕдиницаИзмерения),
        ВидСправочника.Магазины => typeof(Магазин),
        ВидСправочника.Контакты => typeof(Контакт),
        _                       => typeof(Участник),
    };

    /// <summary>Встать списком на запись: вид выводится из типа записи.</summary>
    public void Встать(Type тип, Guid? ид)
    {
        // The cast to a nullable enum lets FirstOrDefault return null when no kind maps to тип,
        // instead of the enum's default value. ТипСтрок sends every value outside the first four
        // arms to Участник, so typeof(Участник) matches Участники. For example, typeof(Магазин)
        // resolves to Магазины.
        var вид = Enum.GetValues<ВидСправочника>().Cast<ВидСправочника?>().FirstOrDefault(в => ТипСтрок(в!.Value) == тип);
        // The kind is switched only when a target id is given and the kind differs. The Открыт
        // setter clears Выбрана and rereads, and the Перечитать below then lands on ид.
        if (вид is { } найден && ид is not null && найден != Открыт) Открыт = найден;
        // An unrecognised type passes no target, so Перечитать falls back to keeping the current
        // selection.
        Перечитать(встатьНа: вид is null ? null : ид);
    }

    /// <summary>
    /// Each operation opens its own context from this session and disposes it, so no context lives
    /// between calls.
    /// </summary>
    private readonly СессияБазы _сессия;
    public ObservableCollection<СтрокаСправочника> Строки { get; } = new();

    /// <summary>
    /// Maps a child id to its parent id, rebuilt by each Перечитать for the group kinds and left
    /// empty for the others. ВидимаяГруппа and ПереместитьВыбранные walk up through it, so it
    /// reflects the state at the last reread.
    /// </summary>
    private Dictionary<Guid, Guid?> _родители = new();
    /// <summary>
    /// Rows left after the archive filter but before search and collapse are applied, so Остальные
    /// can offer records that are not currently visible in Строки.
    /// </summary>
    private List<СтрокаСправочника> _всеСтроки = new();

    public СправочникиМодель(СессияБазы сессия)
    {
        // The field must be set before the context below is opened, because Перечитать and the
        // setters use it.
        _сессия = сессия;
        using (var контекст = сессия.СоздатьКонтекст())
        {
            // The backing field is assigned directly so the property setter does not write the
            // same value straight back to the settings.
            _обновлятьПриОткрытии = ОбновительКурсов.ОбновлятьПриОткрытии(контекст);
            ОбновитьПодписьКурсов(контекст);
        }
        // The first load uses whatever kind _открыт holds by default.
        Перечитать();
    }

    public bool ОбновлятьПриОткрытии
    {
        get => _обновлятьПриОткрытии;
        set
        {
            // SetProperty returns false when the value is unchanged, so the setting is only
            // written to the database on a real change.
            if (!SetProperty(ref _обновлятьПриОткрытии, value)) return;
            using var контекст = _сессия.СоздатьКонтекст();
            ОбновительКурсов.ЗаписатьПриОткрытии(контекст, value);
        }
    }
    private bool _обновлятьПриОткрытии;

    public bool ОбновляемКурсы
    {
        get => _обновляемКурсы;
        // НеОбновляемКурсы is computed from the same field, so its notice is raised by hand here.
        private set { SetProperty(ref _обновляемКурсы, value); OnPropertyChanged(nameof(НеОбновляемКурсы)); }
    }
    private bool _обновляемКурсы;
    public bool НеОбновляемКурсы => !_обновляемКурсы;

    public string СостояниеКурсов { get => _состояниеКурсов; private set => SetProperty(ref _состояниеКурсов, value); }
    private string _состояниеКурсов = string.Empty;

    private void ОбновитьПодписьКурсов(КонтекстБазы база)
    {
        var последнее = ОбновительКурсов.ПоследнееОбновление(база);
        // An update made today reads as "Курсы обновлялись сегодня в HH:mm". An update on another
        // day shows the date with the Russian month name and the year in place of "сегодня".
        СостояниеКурсов = последнее is { } когда
            ? "Курсы обновлялись "
              + (когда.Date == DateTime.Today ? "сегодня" : когда.ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("ru-RU")))
              + когда.ToString(" в HH:mm")
            : "Курсы с сайта банка ещё не загружались";
    }

    /// <summary>Загрузить курсы с сайта банка; при новых курсах список перечитывается.</summary>
    public async Task ОбновитьКурсы()
    {
        // Guards against re-entry: a second call while a download is running returns at once. The
        // flag also drives НеОбновляемКурсы for the view.
        if (ОбновляемКурсы) return;
        ОбновляемКурсы = true;
        СостояниеКурсов = "Обращаюсь к сайту cbr.ru…";
        try
        {
            var итог = await ОбновительКурсов.Обновить(_сессия, null, default);
            СостояниеКурсов = итог.Сообщение;
            // If the database was closed while the await was pending, the method stops here and
            // does not reread through a closed session.
            if (итог.БазаЗакрыта || _сессия.Закрыта) return;
            // The list is reread and КурсыОбновлены invoked only when the update actually wrote
            // something, so a no-op download leaves the list untouched.
            if (итог.ЕстьЗаписанное)
            {
                Перечитать();
                КурсыОбновлены?.Invoke();
            }
        }
        catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
        {
            // The filter lets OutOfMemoryException propagate. Every other failure becomes status
            // text, which differs depending on whether the session was closed in the meantime.
            СостояниеКурсов = _сессия.Закрыта ? "Обновление курсов прервано: база закрыта." : "Не получилось: " + ошибка.Message;
        }
        finally
        {
            // Runs on success, on early return and on error, so the busy flag is always cleared
            // and the button becomes available again.
            ОбновляемКурсы = false;
        }
    }

    /// <summary>
    /// Callback for other pages, raised only after new rates were written and the list reread.
    /// </summary>
    public Action? КурсыОбновлены { get; set; }

    private ВидСправочника _открыт;
    public ВидСправочника Открыт
    {
        get => _открыт;
        set
        {
            // Nothing below runs when the same kind is set again, so re-selecting the current tab
            // does not reread.
            if (!SetProperty(ref _открыт, value)) return;
            // Every listed property is computed from Открыт and has no backing field, so each
            // needs an explicit notice when the kind changes.
            foreach (var имя in new[]
                     {
                         nameof(ЭтоЕдиницы), nameof(ЭтоМеры), nameof(ЭтоМагазины), nameof(ЭтоКонтакты),
                         nameof(ЭтоУчастники), nameof(МожноГруппы),
                         nameof(Заголовок), nameof(Пояснение), nameof(ПолеОткрытого), nameof(ПодписьДобавления), nameof(МожноОбъединять),
                         nameof(МожноНазначитьБазовой), nameof(МожноПереставлять), nameof(МожноПеретаскивать),
                         nameof(МожноОбъединитьВыбранное),
                     })
                OnPropertyChanged(имя);
            // The selection is cleared before rereading because Перечитать falls back to
            // Выбрана?.Ид. Without this it would look for an id from the previous kind.
            Выбрана = null;
            Перечитать();
        }
    }

    /// <summary>
    /// These flags work like radio buttons: setting true switches the kind and setting false is
    /// ignored, so unchecking one tab does not change anything.
    /// </summary>
    public bool ЭтоЕдиницы    { get => Открыт == ВидСправочника.Единицы;   set { if (value) Открыт = ВидСправочника.Единицы; } }
    public bool ЭтоМеры       { get => Открыт == ВидСправочника.Меры;      set { if (value) Открыт = ВидСправочника.Меры; } }
    public bool ЭтоМагазины   { get => Открыт == ВидСправочника.Магазины;  set { if (value) Открыт = ВидСправочника.Магазины; } }
    public bool ЭтоКонтакты   { get => Открыт == ВидСправочника.Контакты;  set { if (value) Открыт = ВидСправочника.Контакты; } }
    public bool ЭтоУчастники  { get => Открыт == ВидСправочника.Участники; set { if (value) Открыт = ВидСправочника.Участники; } }

    /// <summary>
    /// The default arm covers Участники.
    /// </summary>
    public string Заголовок => Открыт switch
        {
            ВидСправочника.Единицы  => "Валюты и единицы учёта",
            ВидСправочника.Меры     => "Единицы измерения",
            ВидСправочника.Магазины => "Магазины и места",
            ВидСправочника.Контакты => "Контакты",
            _                       => "Участники",
        };

    /// <summary>Какое поле карточки записи заполняется из этого справочника.</summary>
    public static string ПолеВКарточке(ВидСправочника вид) => вид switch
    {
        ВидСправочника.Единицы  => "в чём ведём счёт",
        ВидСправочника.Меры     => "поле «Количество»",
        ВидСправочника.Магазины => "поле «Где»",
        ВидСправочника.Контакты => "поля «Кому» и «От кого»",
        _                       => "поле «Кто»",
    };

    /// <summary>
    /// Reuses the static ПолеВКарточке so the same wording is available without a model instance.
    /// </summary>
    public string ПолеОткрытого => ПолеВКарточке(Открыт);

    /// <summary>Пояснение наверху правой области — на каждой вкладке своё.</summary>
    public string Пояснение => Открыт switch
        {
            ВидСправочника.Единицы  => "В чём ведётся счёт: рубли, тенге, граммы золота, монеты, доли в фонде — программе всё равно, что считать. Базовая — та, в которой сходятся капитал и итоги отчётов. Не путать с единицами измерения: там про то, сколько всего куплено.",
            ВидСправочника.Меры     => "Чем меряется купленное: литры, килограммы, штуки, мешки, ящики. Отсюда потом видно, сколько всего взяли и по какой цене. Не путать с тем, в чём ведётся счёт.",
            ВидСправочника.Магазины => "Где потратили — это поле «Где» в карточке записи. Заводятся сами при вводе расхода; здесь их можно причесать и свести дубли.",
            ВидСправочника.Контакты => "Кто по другую сторону: работодатель, арендатор, брат, банк. В карточке записи это поля «Кому» у расхода и «От кого» у дохода. Не путать с участниками: там — кто платил из своих.",
            _                       => "Кто из своих потратил или внёс — это поле «Кто» в карточке записи. Список короткий и нужен для отчётов по семье. Не путать с контактами: там — кому платили.",
        };

    /// <summary>
    /// The default arm supplies the participant label.
    /// </summary>
    public string ПодписьДобавления => Открыт switch
        {
            ВидСправочника.Единицы  => "Добавить",
            ВидСправочника.Меры     => "Единица измерения",
            ВидСправочника.Магазины => "Магазин",
            ВидСправочника.Контакты => "Контакт",
            _                       => "Участник",
        };

    /// <summary>Объединять можно валюты, магазины и контакты.</summary>
    public bool МожноОбъединять => Открыт is ВидСправочника.Единицы or ВидСправочника.Магазины or ВидСправочника.Контакты;

    /// <summary>Справочник с ручным порядком записей; у валют его нет.</summary>
    private СправочникСПорядком? ВидПорядка => Открыт switch
    {
        ВидСправочника.Меры     => СправочникСПорядком.Меры,
        ВидСправочника.Магазины => СправочникСПорядком.Магазины,
        ВидСправочника.Контакты => СправочникСПорядком.Контакты,
        ВидСправочника.Участники => СправочникСПорядком.Участники,
        _ => null,
    };

    /// <summary>Переставлять строки можно там, где у справочника ручной порядок.</summary>
    public bool МожноПереставлять => ВидПорядка is not null;

    /// <summary>Передвинуть строку стрелкой: соседом на одном уровне, не прыгая через чужие вложенные.</summary>
    public ИтогЗаписи Сдвинуть(int направление)
    {
        // Only kinds with a manual order can be moved, and a row must be selected.
        if (ВидПорядка is not { } вид || Выбрана is not { } строка)
            return ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано."));

        // IndexOf returns -1 when the selected row is not in the visible list. The loop condition
        // индекс >= 0 then skips the search, and the method reports that there is nowhere to move.
        var индекс = Строки.IndexOf(строка);
        СтрокаСправочника? сосед = null;
        // Only visible rows are scanned, stepping in the given direction. Deeper rows, which
        // belong to other branches, are skipped; a shallower row ends the search. With rows A(0),
        // A1(1), A2(1), B(0), moving B up skips A2 and A1 and settles before A. Moving A1 up hits
        // A at level 0 and stops with no neighbour.
        for (var i = индекс + направление; индекс >= 0 && i >= 0 && i < Строки.Count; i += направление)
        {
            if (Строки[i].Уровень < строка.Уровень) break;        // вышли из своей ветки наверх
            if (Строки[i].Уровень == строка.Уровень
                && Строки[i].РодительИд == строка.РодительИд)
            {
                сосед = Строки[i];
                break;
            }
        }

        // No sibling in that direction means the row is already first or last within its own
        // group.
        if (сосед is null) return ИтогЗаписи.Плохо(new Возражение("направление", "Дальше двигать некуда."));

        using var контекст = _сессия.СоздатьКонтекст();
        ИтогЗаписи итог;
        // The using block brackets only the service call, so the move is recorded as one undo
        // entry tied to the row's type, id and name.
        using (ЖурналОтмены.Начать("перемещение " + СловаОтмены.Чего(ТипСтрок(Открыт)))
                   .Предмет(ТипСтрок(Открыт), строка.Ид, строка.Название))
        {
            // A negative direction places the row before its neighbour; any other direction places
            // it after.
            итог = new СлужбаСправочников(контекст).Положить(вид, new[] { строка.Ид }, сосед.Ид,
                направление < 0 ? МестоБроска.Перед : МестоБроска.После);
        }
        // Rereads and stays on the moved row.
        if (итог.Удалось) Перечитать(строка.Ид);
        return итог;
    }

    /// <summary>Перетаскивать можно, когда список ручной и поиск пуст: на отфильтрованном холсте
    /// точки «на место» нет.</summary>
    public bool МожноПеретаскивать => МожноПереставлять && Поиск.Trim().Length == 0;

    /// <summary>Бросок строк с холста перед, после или внутрь целевой записи.</summary>
    public ИтогЗаписи Бросить(IReadOnlyList<Guid> иды, Guid цельИд, ЦельБроска место)
    {
        // Dropping needs a manually ordered kind, at least one id and a real drop position.
        if (ВидПорядка is not { } вид || иды.Count == 0 || место == ЦельБроска.Нигде)
            return ИтогЗаписи.Плохо(new Возражение(string.Empty, "Перетаскивать здесь нельзя."));

        var тип = ТипСтрок(Открыт);
        using var контекст = _сессия.СоздатьКонтекст();
        ИтогЗаписи итог;
        // The undo label names a single row by its visible title, which is null if the row is not
        // in Строки. Several rows are described by a count such as Записей(3).
        using (var действие = ЖурналОтмены.Начать("перемещение " + (иды.Count == 1 ? СловаОтмены.Чего(тип) : СловаОтмены.Многих(тип)))
                   .Предмет(тип, иды.Count == 1 ? иды[0] : null,
                       иды.Count == 1 ? Строки.FirstOrDefault(с => с.Ид == иды[0])?.Название : Записей(иды.Count)))
            итог = new СлужбаСправочников(контекст).Положить(вид, иды, цельИд,
                       место switch
                       {
                           ЦельБроска.Перед  => МестоБроска.Перед,
                           ЦельБроска.Внутрь => МестоБроска.Внутрь,
                           _                 => МестоБроска.После,
                       });
        // On failure the list is left as it was and the result is returned for the view to show.
        if (!итог.Удалось) return итог;

        // Dropping into a collapsed group expands it so the dropped rows stay visible. The
        // collapse state is saved only when the group really was collapsed.
        if (место == ЦельБроска.Внутрь && Свёрнутые(контекст).Remove(цельИд)) ЗапомнитьСвёртку();
        // Lands on the first dropped id and hands all dropped ids to Перечитать so a multi-row
        // selection is restored.
        Перечитать(иды[0], выделить: иды);
        return итог;
    }

    /// <summary>Вернуть подборку алфавитному порядку.</summary>
    public void ПоАлфавиту()
    {
        // Kinds without a manual order have nothing to re-sort.
        if (ВидПорядка is not { } вид) return;
        using (var контекст = _сессия.СоздатьКонтекст())
        using (ЖурналОтмены.Начать("расстановка по алфавиту")
                   .Предмет(ТипСтрок(Открыт), null, "весь список"))
            new СлужбаСправочников(контекст).ПоАлфавиту(вид);
        // Rereads outside the context block; the sort was done in a context that is already
        // disposed.
        Перечитать();
    }

    /// <summary>
    /// Only a single, ordinary, active unit can become the base unit.
    /// </summary>
    public bool МожноНазначитьБазовой =>
        ЭтоЕдиницы && ОдинВыбран && Выбрана is { Особая: false, Архивная: false };

    public СтрокаСправочника? Выбрана
    {
        get => _выбрана;
        set
        {
            // The selection notices and the side panel are refreshed only when the selected row
            // actually changes.
            if (!SetProperty(ref _выбрана, value)) return;
            ОбновитьВыбор();
            ОбновитьСправку();
        }
    }
    private СтрокаСправочника? _выбрана;

    /// <summary>
    /// ЕстьСправка is computed from the same field, so its notice is raised together with Справка.
    /// </summary>
    public СправкаЕдиницы? Справка { get => _справка; private set { SetProperty(ref _справка, value); OnPropertyChanged(nameof(ЕстьСправка)); } }
    private СправкаЕдиницы? _справка;
    public bool ЕстьСправка => _справка is not null;

    /// <summary>Справка по выбранной валюте и разбор по выбранному магазину, контакту или участнику.</summary>
    private void ОбновитьСправку()
    {
        // A new СправкаЕдиницы is built for every selected unit. Its Изменилась callback captures
        // строка so that a change made in the panel rereads the list and stays on that same unit.
        Справка = Открыт == ВидСправочника.Единицы && Выбрана is { } строка
            ? new СправкаЕдиницы(_сессия, строка.Ид) { Изменилась = () => Перечитать(встатьНа: строка.Ид) }
            : null;

        // The `or` pattern applies to Открыт only, so a breakdown is built for shops, contacts and
        // participants and is null for units and measures.
        Разбор = Выбрана is { } с && Открыт is ВидСправочника.Магазины or ВидСправочника.Контакты or ВидСправочника.Участники
            ? СобратьРазбор(с.Ид) : null;
    }

    public РазборСтатьиПоказ? Разбор
    {
        get => _разбор;
        private set { SetProperty(ref _разбор, value); OnPropertyChanged(nameof(ЕстьРазбор)); }
    }
    private РазборСтатьиПоказ? _разбор;
    public bool ЕстьРазбор => _разбор is not null;

    private РазборСтатьиПоказ? СобратьРазбор(Guid ид)
    {
        using var контекст = _сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var служба = new СлужбаРазбораСтатьи(контекст);
        // Participants and places use different service methods. Either may return null, in which
        // case no breakdown panel is shown.
        var разбор = Открыт == ВидСправочника.Участники
            ? служба.РазобратьУчастника(ид, сегодня, 12, default)
            : служба.РазобратьМесто(ид, сегодня, 12);
        if (разбор is null) return null;

        var базовая = new СлужбаЕдиниц(контекст).Базовая();
        // The display symbol is the base unit's symbol, or its code when the symbol is empty, or
        // an empty string when there is no base unit.
        var символ = базовая is null ? string.Empty : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;
        // Without a base unit, amounts are shown with 2 decimal places.
        return new РазборСтатьиПоказ(разбор, базовая?.ЗнаковПослеЗапятой ?? 2, символ, _ => { })
        {
            // The delegate value held by ПоказатьЗаписи at build time is copied here. Assigning
            // ПоказатьЗаписи later has no effect on a breakdown that already exists.
            ВРеестр = ПоказатьЗаписи,
        };
    }

    /// <summary>Показать записи разбора в реестре.</summary>
    public Action<РазборСтатьиПоказ>? ПоказатьЗаписи { get; set; }

    /// <summary>
    /// Reflects the single selection only, not the multi-row set in Выделены.
    /// </summary>
    public bool ЕстьВыбор => Выбрана is not null;

    /// <summary>Есть в выборе хоть одна обычная запись, с которой что-то можно делать пачкой.</summary>
    public bool МожноУбратьВАрхив => ВыбранныеСтроки.Any(с => !с.Особая);

    /// <summary>Подпись кнопки архива: если все выбранные уже в архиве — возврат из него.</summary>
    public string ПодписьАрхива =>
        !НесколькоВыбрано
            ? Выбрана?.Архивная == true ? "Вернуть из архива" : "В архив"
            : ВыбранныеСтроки.Where(с => !с.Особая).All(с => с.Архивная)
                ? $"Вернуть из архива ({ВыбранныеСтроки.Count(с => !с.Особая)})"
                : $"В архив ({ВыбранныеСтроки.Count(с => !с.Особая && !с.Архивная)})";

    /// <summary>Показывать ли в списке сами архивные записи (по умолчанию прячутся).
    /// Архивные группы, под которыми есть действующие записи, остаются — иначе дерево развалится.</summary>
    public bool ПоказыватьАрхивные
    {
        get => _показыватьАрхивные;
        // Toggling the archive filter rereads so archived rows appear or vanish immediately.
        set { if (SetProperty(ref _показыватьАрхивные, value)) Перечитать(); }
    }
    private bool _показыватьАрхивные;

    /// <summary>
    /// Set by each Перечитать from the full row set, so search and collapse do not change the
    /// counts.
    /// </summary>
    public string Подвал { get => _подвал; private set => SetProperty(ref _подвал, value); }
    private string _подвал = string.Empty;
    /// <summary>
    /// Hands out a fresh context from the session; the caller owns it and must dispose it.
    /// </summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>Поиск по названию и пояснению; список перечитывается после паузы в наборе.</summary>
    public string Поиск
    {
        get => _поиск;
        set
        {
            // Null is stored as an empty string, so later calls to Trim never see null.
            if (!SetProperty(ref _поиск, value ?? string.Empty)) return;
            // Dragging is allowed only with an empty search, so the flag is refreshed on every
            // change.
            OnPropertyChanged(nameof(МожноПеретаскивать));
            // The timer is created once, on the first keystroke, and its handler stops it so each
            // run rereads exactly once.
            if (_поискНеСпеша is null)
            {
                _поискНеСпеша = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                _поискНеСпеша.Tick += (_, _) =>
                {
                    _поискНеСпеша.Stop();
                    Перечитать();
                };
            }
            // Restarting on every change means Перечитать runs only after 300 ms with no typing.
            // DispatcherTimer ticks on the UI dispatcher, where Строки may be changed.
            _поискНеСпеша.Stop();
            _поискНеСпеша.Start();
        }
    }
    private string _поиск = string.Empty;
    private DispatcherTimer? _поискНеСпеша;

    /// <summary>Перечитать справочник из базы. <paramref name="встатьНа"/> — запись, которую выбрать
    /// после перечитывания; <paramref name="выделить"/> — полный набор выделения после перечитывания.</summary>
    public void Перечитать(Guid? встатьНа = null, IReadOnlyCollection<Guid>? выделить = null)
    {
        // With no explicit target, the current selection is kept. As a result the выделить branch
        // at the end is reached only when nothing was selected.
        встатьНа ??= Выбрана?.Ид;
        using var контекст = _сессия.СоздатьКонтекст();
        var строки = Открыт switch
        {
            ВидСправочника.Единицы  => СобратьЕдиницы(контекст),
            ВидСправочника.Меры     => СобратьМеры(контекст),
            ВидСправочника.Магазины => СобратьМагазины(контекст),
            ВидСправочника.Контакты => СобратьКонтакты(контекст),
            _                       => СобратьУчастников(контекст),
        };

        // Дерево групп: родитель засчитывается, только если он есть в том же справочнике
        var родители = new Dictionary<Guid, Guid?>();
        // Only shops, contacts and participants have groups; the other kinds keep null parents and
        // an empty map.
        if (МожноГруппы)
        {
            var вложенные = ВсеВложенные(контекст);
            var иды = вложенные.Select(з => з.Ид).ToHashSet();
            foreach (var з in вложенные)
                родители[з.Ид] = з.РодительИд is { } р && р != з.Ид && иды.Contains(р) ? р : null;

            // Collects every id that is the parent of at least one record, which marks the rows
            // that can be expanded.
            var сВложенными = родители.Values.OfType<Guid>().ToHashSet();
            // Once any group exists, every row is flagged as part of a tree so the view can lay
            // them out consistently.
            var вДереве = сВложенными.Count > 0;
            var свёрнутые = Свёрнутые(контекст);
            // Rows are records and are copied with `with`. A row is collapsed when its id is in
            // the cached collapsed set for this kind.
            строки = строки.Select(с => с with
            {
                РодительИд = родители.GetValueOrDefault(с.Ид),
                ПринимаетВнутрь = true,
                ЕстьВложенные = сВложенными.Contains(с.Ид),
                Развёрнута = !свёрнутые.Contains(с.Ид),
                ВДереве = вДереве,
            }).ToList();
        }
        _родители = родители;
        // Levels are computed from the unfiltered rows, so search does not change the depth menu.
        ОбновитьУровни(строки);

        var текст = Поиск.Trim();
        var предкиДействующих = new HashSet<Guid>();
        // Marks every ancestor of each active row. Add returns false once an ancestor is already
        // known, which ends the walk early and also stops on a cycle. An archived group G with one
        // active child stays visible so that child keeps its place.
        if (!ПоказыватьАрхивные)
            foreach (var с in строки.Where(с => !с.Архивная))
            {
                var р = родители.GetValueOrDefault(с.Ид);
                while (р is { } г && предкиДействующих.Add(г))
                    р = родители.GetValueOrDefault(г);
            }

        // Все строки, кроме спрятанных архивных, — без учёта поиска и свёртки
        _всеСтроки = строки.Where(с => ПоказыватьАрхивные || !с.Архивная || предкиДействующих.Contains(с.Ид)).ToList();

        // Rebuilds the visible list in place, so views bound to the collection see the update.
        Строки.Clear();
        int? скрытоДо = null;
        foreach (var с in строки)
        {
            // Collapse is honoured only without a search, so matches inside collapsed branches
            // still show while searching.
            if (текст.Length == 0)
            {
                // скрытоДо holds the level of the last collapsed group. For G(0, collapsed), C(1),
                // D(2), H(0), the rows C and D are skipped and H resets the marker.
                if (скрытоДо is { } д && с.Уровень > д) continue;   // свёрнутая ветка прячет строки под собой
                скрытоДо = с.ЕстьВложенные && !с.Развёрнута ? с.Уровень : null;
            }
            // Archived rows stay hidden unless the filter is off or they are ancestors of active
            // rows.
            if (!ПоказыватьАрхивные && с.Архивная && !предкиДействующих.Contains(с.Ид)) continue;
            // A row matches on its name or its explanation. Matching children are added without
            // their parents, so search results are flat.
            if (текст.Length == 0 || ПоискВДереве.Совпадает(с.Название, текст) || ПоискВДереве.Совпадает(с.Пояснение, текст))
                Строки.Add(с);
        }

        // Counts cover every loaded row regardless of filters. Ten rows with three archived give
        // "Записей: 7   ·   В архиве: 3".
        var архивных = строки.Count(с => с.Архивная);
        Подвал = $"Записей: {строки.Count - архивных}"
                 + (архивных > 0 ? $"   ·   В архиве: {архивных}" : string.Empty);

        // Контакты, разложенные по папкам старой версии: совет, а не ошибка
        КонтактовСПапкой = Открыт == ВидСправочника.Контакты
            ? new СлужбаСправочников(контекст).КонтактовСПапкойСтаройВерсии() : 0;
        // КонтактовСПапкой is an auto-property without notifications, so it and the two properties
        // derived from it are announced here.
        OnPropertyChanged(nameof(КонтактовСПапкой));
        OnPropertyChanged(nameof(МожноРазложить));
        OnPropertyChanged(nameof(ПодписьРазложить));

        // The target row is chosen when visible. Otherwise, without a search, its nearest visible
        // group is chosen, for example when it sits inside a collapsed group. With no target, the
        // first visible id from выделить is chosen, or else the first row.
        Выбрана = встатьНа is { } ид ? Строки.FirstOrDefault(с => с.Ид == ид)
                  ?? (текст.Length == 0 ? ВидимаяГруппа(ид) : null)
                  : выделить is { Count: > 0 } ? Строки.FirstOrDefault(с => выделить.Contains(с.Ид)) ?? Строки.FirstOrDefault()
                  : Строки.FirstOrDefault();

        // A multi-row selection is pushed back to the view only when more than one requested row
        // is visible.
        if (выделить is { Count: > 1 } && ВыделитьСтроки is { } выделитьСтроки)
        {
            var о = Строки.Where(с => выделить.Contains(с.Ид)).ToList();
            if (о.Count > 1) выделитьСтроки(о);   // одна видимая запись — ряд останется выбранным сам
        }
    }

    /// <summary>Ближайшая видимая группа над записью, если сама запись в списке не видна.</summary>
    private СтрокаСправочника? ВидимаяГруппа(Guid ид)
    {
        // Walks up the parent map from the last reread. The visited set stops the walk on a cycle,
        // and null is returned when no ancestor is visible.
        var увиденные = new HashSet<Guid>();
        var родитель = _родители.GetValueOrDefault(ид);
        while (родитель is { } р && увиденные.Add(р))
        {
            if (Строки.FirstOrDefault(с => с.Ид == р) is { } группа) return группа;
            родитель = _родители.GetValueOrDefault(р);
        }
        return null;
    }

    private static List<СтрокаСправочника> СобратьЕдиницы(КонтекстБазы база)
    {
        // Counts only non-group accounts per unit. ToList runs the grouped query before the
        // dictionary is built in memory.
        var счетов = база.Счета.AsNoTracking().Where(с => !с.ЭтоГруппа).GroupBy(с => с.ЕдиницаИд)
            .Select(г => new { г.Key, Сколько = г.Count() }).ToList().ToDictionary(с => с.Key, с => с.Сколько);
        // Counts stored rates per unit in the same way.
        var курсов = база.ЦеныЕдиниц.AsNoTracking().GroupBy(ц => ц.ЕдиницаИд)
            .Select(г => new { г.Key, Сколько = г.Count() }).ToList().ToDictionary(с => с.Key, с => с.Сколько);
        // The base unit comes first, then the rest sorted by code. Each row shows "Название ·
        // Код".
        return база.Единицы.AsNoTracking().OrderByDescending(е => е.Базовая).ThenBy(е => е.Код).ToList()
            .Select(е => new СтрокаСправочника(е.Ид, е.Название + " · " + е.Код,
                                               Пояснить(е, счетов.GetValueOrDefault(е.Ид), курсов.GetValueOrDefault(е.Ид)),
                                               е.Символ, е.Архивная, е.Базовая)).ToList();
    }

    /// <summary>Пояснение к валюте: базовая ли она, сколько на ней счетов и курсов, в архиве ли.
    /// Курсы у базовой не показываются: она ценится сама по себе.</summary>
    private static string Пояснить(ЕдиницаУчёта единица, int счетов, int курсов)
    {
        var части = new List<string>();
        // The base unit is always mentioned first in the explanation.
        if (единица.Базовая) части.Add("базовая — в ней считаются итоги");
        // Picks the Russian plural form. For example, 3 and 22 give "счёта", while 5, 11 and 12
        // give "счетов", because 12 % 100 falls in the excluded 12–14 range.
        части.Add(счетов switch
        {
            0 => "счетов нет",
            1 => "1 счёт",
            _ when (счетов % 10 is >= 2 and <= 4) && (счетов % 100 is < 12 or > 14) => $"{счетов} счёта",
            _ => $"{счетов} счетов",
        });
        // The base unit never shows a rate count; other units show "курса нет" or the number of
        // rates.
        if (!единица.Базовая) части.Add(курсов == 0 ? "курса нет" : $"курсов: {курсов}");
        if (единица.Архивная) части.Add("в архиве");
        return string.Join(" · ", части);
    }

    private static List<СтрокаСправочника> СобратьМеры(КонтекстБазы база)
    {
        // Counts splits that carry a measurement unit, grouped by that unit.
        var количеств = база.Разбиения.AsNoTracking().Where(р => р.ЕдиницаИзмеренияИд != null)
            .GroupBy(р => р.ЕдиницаИзмеренияИд!.Value)
            .Select(г => new { г.Key, Сколько = г.Count() }).ToList().ToDictionary(с => с.Key, с => с.Сколько);
        // The order comes from СлужбаСправочников.Упорядочить. Each row's explanation combines
        // usage, decimal places and the archive mark.
        return СлужбаСправочников.Упорядочить(база.ЕдиницыИзмерения.AsNoTracking().ToList())
            .Select(е => new СтрокаСправочника(е.Ид, е.Название,
                                               Использовано(количеств.GetValueOrDefault(е.Ид), "записей с количеством")
                                               + $" · знаков: {е.ЗнаковПослеЗапятой}"
                                               + (е.Архивная ? " · в архиве" : string.Empty),
                                               е.Обозначение, е.Архивная)).ToList();
    }

    private static List<СтрокаСправочника> СобратьМагазины(КонтекстБазы база)
    {
        // Counts operations per shop; shops with no operations show "ещё не использовалось".
        var операций = база.Операции.AsNoTracking().Where(о => о.МагазинИд != null)
                          .GroupBy(о => о.МагазинИд!.Value)
                          .Select(г => new { г.Key, Сколько = г.Count() }).ToList().ToDictionary(с => с.Key, с => с.Сколько);
        var все = база.Магазины.AsNoTracking().ToList();
        // Child counts are computed from all shops before ordering, for the "группа: вложено N"
        // suffix.
        var вложено = Вложено(все);
        // ДеревоСправочника.Упорядочить yields tree order with each node's level. The icon is
        // looked up in the Значки.Контакты set.
        return ДеревоСправочника.Упорядочить(все)
            .Select(у => new СтрокаСправочника(
                у.Запись.Ид,
                у.Запись.Название,
                Использовано(операций.GetValueOrDefault(у.Запись.Ид), "операций")
                    + (у.Запись.Примечание is { Length: > 0 } пр ? " · " + пр : string.Empty)
                    + Группа(вложено, у.Запись.Ид)
                    + (у.Запись.Архивный ? " · в архиве" : string.Empty),
                ЗначокСтроки: Значки.Найти(Значки.Контакты, у.Запись.Значок),
                Архивная: у.Запись.Архивный, Уровень: у.Уровень)).ToList();
    }

    /// <summary>Контакты: человек или организация, сколько операций, сколько вложено.</summary>
    private static List<СтрокаСправочника> СобратьКонтакты(КонтекстБазы база)
    {
        // Counts operations per contact; the explanation starts with the person or organisation
        // label.
        var операций = база.Операции.AsNoTracking().Where(о => о.КонтактИд != null)
                          .GroupBy(о => о.КонтактИд!.Value)
                          .Select(г => new { г.Key, Сколько = г.Count() }).ToList().ToDictionary(с => с.Key, с => с.Сколько);
        var все = база.Контакты.AsNoTracking().ToList();
        var вложено = Вложено(все);
        // Same tree ordering as shops, with the level carried into each row.
        return ДеревоСправочника.Упорядочить(все)
            .Select(у => new { у.Запись, у.Уровень })
            .Select(х => new СтрокаСправочника(
                х.Запись.Ид,
                х.Запись.Название,
                (х.Запись.Вид == ВидКонтакта.Человек ? "человек" : "организация")
                    + " · " + Использовано(операций.GetValueOrDefault(х.Запись.Ид), "операций")
                    + (х.Запись.Примечание is { Length: > 0 } пр ? " · " + пр : string.Empty)
                    + Группа(вложено, х.Запись.Ид)
                    + (х.Запись.Архивный ? " · в архиве" : string.Empty),
                ЗначокСтроки: Значки.Найти(Значки.Контакты, х.Запись.Значок),
                Архивная: х.Запись.Архивный, Уровень: х.Уровень)).ToList();
    }

    /// <summary>Участники: операции, счета, цвет, значок и аватар.</summary>
    private static List<СтрокаСправочника> СобратьУчастников(КонтекстБазы база)
    {
        // Counts operations per participant.
        var операций = база.Операции.AsNoTracking().Where(о => о.УчастникИд != null)
                          .GroupBy(о => о.УчастникИд!.Value)
                          .Select(г => new { г.Key, Сколько = г.Count() }).ToList().ToDictionary(с => с.Key, с => с.Сколько);
        var справочники = new СлужбаСправочников(база);
        // Ids that have an avatar stored. The set both flags the row and decides whether the image
        // is loaded.
        var сАватаром = справочники.КтоСАватаром();
        // Account names per participant. One account gives "счёт «X»"; two give "счета «X», «Y»".
        var счета = ЧейСчёт.СчетаУчастников(база);
        var все = база.Участники.AsNoTracking().ToList();
        var вложено = Вложено(все);
        // The positional arguments after the explanation follow the record's parameter order; the
        // colour is parsed by Кисти.Разобрать.
        return ДеревоСправочника.Упорядочить(все)
            .Select(узел => new { х = узел.Запись, узел.Уровень })
            .Select(х => new СтрокаСправочника(
                х.х.Ид,
                х.х.Название,
                Использовано(операций.GetValueOrDefault(х.х.Ид), "операций")
                    + (счета.TryGetValue(х.х.Ид, out var названия)
                        ? " · " + (названия.Count == 1 ? "счёт " : "счета ")
                          + string.Join(", ", названия.Select(с => "«" + с + "»"))
                        : string.Empty)
                    + Группа(вложено, х.х.Ид)
                    + (х.х.Архивный ? " · в архиве" : string.Empty),
                string.Empty,
                х.х.Архивный,
                false,
                Кисти.Разобрать(х.х.Цвет),
                Значки.Найти(Значки.Контакты, х.х.Значок),
                сАватаром.Contains(х.х.Ид),
                х.Уровень)
            {
                // The image is fetched and decoded only for participants in сАватаром; a bad image
                // yields null through Картинка.
                Аватар = сАватаром.Contains(х.х.Ид) ? Картинка(справочники.Аватар(х.х.Ид)) : null,
            }).ToList();
    }

    /// <summary>Сколько записей вложено в каждую группу.</summary>
    private static Dictionary<Guid, int> Вложено<T>(List<T> все) where T : IВложенный =>
        все.Where(к => к.РодительИд is not null)
           .GroupBy(к => к.РодительИд!.Value)
           .ToDictionary(г => г.Key, г => г.Count());

    /// <summary>Пометка о вложенных записях для пояснения группы.</summary>
    private static string Группа(Dictionary<Guid, int> вложено, Guid ид)
    {
        // For a group with three children this returns " · группа: вложено 3"; records without
        // children get an empty suffix.
        var сколько = вложено.GetValueOrDefault(ид);
        return сколько > 0 ? $" · группа: вложено {сколько}" : string.Empty;
    }

    private static Bitmap? Картинка(byte[]? байты)
    {
        // Null or empty bytes mean no avatar.
        if (байты is not { Length: > 0 }) return null;
        try
        {
            // The stream is disposed after the Bitmap is constructed from it.
            using var поток = new MemoryStream(байты);
            return new Bitmap(поток);
        }
        catch { return null; }   // битый файл — без аватара, список не падает
    }

    /// <summary>
    /// Zero reads as "ещё не использовалось"; otherwise the label is followed by the count, for
    /// example "операций: 5".
    /// </summary>
    private static string Использовано(int сколько, string чего) =>
        сколько == 0 ? "ещё не использовалось" : $"{чего}: {сколько}";

    /// <summary>Убрать выбранную запись в архив или вернуть из него.</summary>
    public ИтогЗаписи Архивировать()
    {
        // Acts on the single selected row only; the multi-row version is АрхивироватьВыбранные.
        if (Выбрана is not { } строка) return ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано."));

        using var контекст = _сессия.СоздатьКонтекст();
        // Toggles the row's state: an active row is archived and an archived row is restored.
        var вАрхив = !строка.Архивная;
        var служба = new СлужбаСправочников(контекст);
        // The undo wording is read before the change, so for units it reflects the unit's kind.
        var было = ЧегоСтроки(контекст, строка);
        using var действие = ЖурналОтмены
            .Начать(строка.Архивная ? "возврат " + было + " {0} из архива" : "архив " + было)
            .Предмет(ТипСтрок(Открыт), строка.Ид, ИмяСтроки(строка));
        // Each kind is routed to its own service method; units go through СлужбаЕдиниц.
        var итог = Открыт switch
        {
            ВидСправочника.Единицы  => new СлужбаЕдиниц(контекст).Архивировать(строка.Ид, вАрхив),
            ВидСправочника.Меры     => служба.АрхивироватьМеру(строка.Ид, вАрхив),
            ВидСправочника.Магазины => служба.АрхивироватьМагазин(строка.Ид, вАрхив),
            ВидСправочника.Контакты => служба.АрхивироватьКонтакт(строка.Ид, вАрхив),
            _                       => служба.АрхивироватьУчастника(строка.Ид, вАрхив),
        };
        // On success the list is reread, staying on the same row when it is still visible.
        if (итог.Удалось) Перечитать();
        return итог;
    }

    public ИтогЗаписи Удалить()
    {
        // Acts on the single selected row.
        if (Выбрана is not { } строка) return ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано."));

        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСправочников(контекст);
        var было = ЧегоСтроки(контекст, строка);
        ИтогЗаписи итог;
        // The deletion is recorded as one undo entry named after the row.
        using (var действие = ЖурналОтмены.Начать("удаление " + было)
                   .Предмет(ТипСтрок(Открыт), строка.Ид, ИмяСтроки(строка)))
            итог = Открыт switch
            {
                ВидСправочника.Единицы  => new СлужбаЕдиниц(контекст).Удалить(строка.Ид),
                ВидСправочника.Меры     => служба.УдалитьМеру(строка.Ид),
                ВидСправочника.Магазины => служба.УдалитьМагазин(строка.Ид),
                ВидСправочника.Контакты => служба.УдалитьКонтакт(строка.Ид),
                _                       => служба.УдалитьУчастника(строка.Ид),
            };
        // The selection is cleared first, so Перечитать does not look for the deleted id and
        // selects the first row instead.
        if (итог.Удалось) { Выбрана = null; Перечитать(); }
        return итог;
    }

    public ИтогПеребазирования НазначитьБазовой()
    {
        // With no selection, a failure result is returned with both counts at 0.
        if (Выбрана is not { } строка)
            return new ИтогПеребазирования(ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано.")), 0, 0);

        using var контекст = _сессия.СоздатьКонтекст();
        var итог = new СлужбаЕдиниц(контекст).СделатьБазовой(строка.Ид);
        // Stays on the new base unit after rereading, so its refreshed explanation is shown.
        if (итог.Удалось) Перечитать(строка.Ид);
        return итог;
    }

    public ИтогОбъединенияЕдиниц ОбъединитьЕдиницы(Guid изЧего, Guid воЧто, bool копияСнята = false)
    {
        // Перед объединением — копия базы: не снялась — объединение не проводится
        if (!копияСнята)
        {
            // A database copy is taken before merging unless the caller says it already took one.
            // If the copy fails, the merge is not attempted.
            try { _сессия.СнятьКопию(); }
            catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
            {
                return new ИтогОбъединенияЕдиниц(
                    ИтогЗаписи.Плохо(new Возражение(nameof(изЧего), $"Перед объединением не удалось снять копию базы: {ошибка.Message}")), 0, 0,
                    Array.Empty<string>());
            }
        }

        using var контекст = _сессия.СоздатьКонтекст();
        // Both names are read before the merge because the source unit may no longer exist
        // afterwards; they label the undo entry.
        var имя = ИмяЕдиницы(контекст, изЧего);
        var назначение = ИмяЕдиницы(контекст, воЧто);
        ИтогОбъединенияЕдиниц итог;
        try
        {
            using var действие = ЖурналОтмены.Начать("объединение валют")
                .Предмет<ЕдиницаУчёта>(изЧего, имя, назначение);
            // Any failure apart from running out of memory is returned as an objection saying the
            // database was not changed.
            итог = new СлужбаЕдиниц(контекст).Объединить(изЧего, воЧто);
        }
        catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
        {
            return new ИтогОбъединенияЕдиниц(
                ИтогЗаписи.Плохо(new Возражение(nameof(изЧего), $"Объединить не получилось, в базе ничего не изменилось: {ошибка.Message}")), 0, 0,
                Array.Empty<string>());
        }
        // On success the list is reread and lands on the unit that remains.
        if (итог.Удалось) { Выбрана = null; Перечитать(воЧто); }
        return итог;
    }

    /// <summary>Объединение двух магазинов или двух контактов одной записью журнала отмены.</summary>
    public ИтогОбъединения Объединить(Guid изЧего, Guid воЧто)
    {
        // Any kind other than shops is merged as contacts.
        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСправочников(контекст);
        ИтогОбъединения итог;
        // The undo entry takes both titles from the visible rows; a title is null when its row is
        // not in Строки.
        using (var действие = ЖурналОтмены
                   .Начать("объединение " + СловаОтмены.Многих(ТипСтрок(Открыт)))
                   .Предмет(ТипСтрок(Открыт), изЧего,
                       Строки.FirstOrDefault(с => с.Ид == изЧего)?.Название,
                       Строки.FirstOrDefault(с => с.Ид == воЧто)?.Название))
            итог = Открыт == ВидСправочника.Магазины
                ? служба.ОбъединитьМагазины(изЧего, воЧто)
                : служба.ОбъединитьКонтакты(изЧего, воЧто);
        // Clears the selection, since the source record is gone, and lands on the merge target.
        if (итог.Удалось) { Выбрана = null; Перечитать(воЧто); }
        return итог;
    }

    /// <summary>Чего касается действие — для журнала отмены; у валют — по виду единицы.</summary>
    private string ЧегоСтроки(КонтекстБазы база, СтрокаСправочника строка)
    {
        // Only for units, the undo wording depends on the unit's kind. The nullable projection
        // yields null for a missing row, which falls back to the generic wording.
        if (Открыт == ВидСправочника.Единицы
            && база.Единицы.AsNoTracking().Where(е => е.Ид == строка.Ид).Select(е => (ВидЕдиницы?)е.Вид).FirstOrDefault() is { } вид)
            return СловаОтмены.ЧегоЕдиницы(вид);
        return СловаОтмены.Чего(ТипСтрок(Открыт));
    }

    /// <summary>Название записи для журнала; у единиц учёта не передаётся.</summary>
    private string? ИмяСтроки(СтрокаСправочника строка) =>
        Открыт == ВидСправочника.Единицы ? null : строка.Название;

    /// <summary>
    /// Returns null when no unit has this id.
    /// </summary>
    private static string? ИмяЕдиницы(КонтекстБазы база, Guid ид) =>
        база.Единицы.AsNoTracking().Where(е => е.Ид == ид).Select(е => е.Название).FirstOrDefault();

    /// <summary>Сколько контактов разложено по папкам старой версии.</summary>
    public int КонтактовСПапкой { get; private set; }
    /// <summary>
    /// Enabled only on the contacts tab and only while КонтактовСПапкой, counted in Перечитать, is
    /// above zero.
    /// </summary>
    public bool МожноРазложить => Открыт == ВидСправочника.Контакты && КонтактовСПапкой > 0;
    /// <summary>
    /// Shows the same count as КонтактовСПапкой.
    /// </summary>
    public string ПодписьРазложить => $"Разложить по папкам старой версии ({КонтактовСПапкой})";

    /// <summary>
    /// Kinds that support groups, the tree and the collapse state.
    /// </summary>
    public bool МожноГруппы => Открыт is ВидСправочника.Магазины or ВидСправочника.Контакты or ВидСправочника.Участники;

    /// <summary>
    /// Every kind other than shops and contacts reads participants, so callers must only use this
    /// for group kinds.
    /// </summary>
    private List<IВложенный> ВсеВложенные(КонтекстБазы база) => Открыт switch
    {
        ВидСправочника.Магазины => база.Магазины.AsNoTracking().ToList<IВложенный>(),
        ВидСправочника.Контакты => база.Контакты.AsNoTracking().ToList<IВложенный>(),
        _                       => база.Участники.AsNoTracking().ToList<IВложенный>(),
    };

    /// <summary>
    /// Reads the archive flag of the three group types; any other type counts as active.
    /// </summary>
    private static bool Архивная(IВложенный з) => з switch
    {
        Контакт к => к.Архивный,
        Магазин м => м.Архивный,
        Участник у => у.Архивный,
        _ => false,
    };

    /// <summary>Куда можно переместить запись: наверх или в действующую группу, кроме неё самой
    /// и вложенных в неё.</summary>
    public IReadOnlyList<(Guid? Ид, string Путь)> КудаПереместить(Guid ид)
    {
        // Loads every record of the open group kind in a fresh context.
        using var контекст = _сессия.СоздатьКонтекст();
        var все = ВсеВложенные(контекст);
        // The record and its descendants are excluded, so it cannot be moved into itself or its
        // own subtree.
        var нельзя = ДеревоСправочника.СВложенными(все, ид);

        // The first option, with a null id, moves the record to top level.
        var список = new List<(Guid?, string)> { (null, "— наверх, без группы —") };
        // Archived records are left out of the tree, except the record being moved, and each
        // option carries its path.
        список.AddRange(ДеревоСправочника.Упорядочить(все.Where(з => !Архивная(з) || з.Ид == ид))
            .Where(у => !нельзя.Contains(у.Запись.Ид))
            .Select(у => ((Guid?)у.Запись.Ид, у.Путь)));
        return список;
    }

    /// <summary>Текущая группа записи.</summary>
    public Guid? ГруппаЗаписи(Guid ид)
    {
        using var контекст = _сессия.СоздатьКонтекст();
        // Returns null both for a top-level record and for an unknown id.
        return ВсеВложенные(контекст).FirstOrDefault(з => з.Ид == ид)?.РодительИд;
    }

    /// <summary>Переместить запись в группу или наверх.</summary>
    public ИтогЗаписи Переместить(Guid ид, Guid? группаИд)
    {
        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСправочников(контекст);
        ИтогЗаписи итог;
        // Recorded as one undo entry; the name comes from the visible row and may be null.
        using (var действие = ЖурналОтмены.Начать("перемещение в группу")
                   .Предмет(ТипСтрок(Открыт), ид, Строки.FirstOrDefault(с => с.Ид == ид)?.Название))
            итог = Открыт switch
            {
                ВидСправочника.Магазины => служба.ПереместитьМагазин(ид, группаИд),
                ВидСправочника.Контакты => служба.ПереместитьКонтакт(ид, группаИд),
                _                       => служба.ПереместитьУчастника(ид, группаИд),
            };
        // Stays on the moved record after rereading.
        if (итог.Удалось) Перечитать(ид);
        return итог;
    }

    /// <summary>Разложить контакты по папкам старой версии одной записью журнала отмены.</summary>
    public (int ПапокСоздано, int КонтактовРазложено) РазложитьПоПапкам()
    {
        using var контекст = _сессия.СоздатьКонтекст();
        (int, int) итог;
        // The whole folder layout is one undo entry. The returned pair counts the groups created
        // and the contacts placed.
        using (ЖурналОтмены.Начать("раскладка контактов по папкам").Предмет<Контакт>(null, "контакты"))
            итог = new СлужбаСправочников(контекст).РазложитьПоПапкамСтаройВерсии();
        // Rereads in every case, since КонтактовСПапкой and the tree both change.
        Перечитать();
        return итог;
    }

    /// <summary>Все записи справочника, кроме указанной.</summary>
    public IReadOnlyList<СтрокаСправочника> Остальные(Guid кроме) =>
        _всеСтроки.Where(с => с.Ид != кроме).ToList();

    /// <summary>
    /// Joins n with the form of "запись" that Склонить picks for that number.
    /// </summary>
    private static string Записей(int n) => n + " " + Расписание.Склонить(n, "запись", "записи", "записей");

    /// <summary>
    /// The settings key for collapsed branches. Units and measures have none, so their collapse
    /// state is not saved.
    /// </summary>
    private string? КлючСвёртки => Открыт switch
    {
        ВидСправочника.Контакты => "интерфейс.раздел.свёрнутые.контакты",
        ВидСправочника.Магазины => "интерфейс.раздел.свёрнутые.места",
        ВидСправочника.Участники => "интерфейс.раздел.свёрнутые.участники",
        _ => null,
    };

    /// <summary>
    /// The collapsed ids for each kind, loaded once and then changed in place by Переключить,
    /// Бросить, РаскрытьДоУровня and ПереместитьВыбранные.
    /// </summary>
    private readonly Dictionary<ВидСправочника, HashSet<Guid>> _свёрнутые = new();

    private HashSet<Guid> Свёрнутые(КонтекстБазы база)
    {
        // The database is read only the first time a kind is needed; later calls return the same
        // set object.
        if (!_свёрнутые.TryGetValue(Открыт, out var набор))
            _свёрнутые[Открыт] = набор = КлючСвёртки is { } ключ
                ? СвёрнутыеВетки.Прочитать(база, ключ) : new HashSet<Guid>();
        return набор;
    }

    private void ЗапомнитьСвёртку()
    {
        // Without a key there is nothing to save.
        if (КлючСвёртки is not { } ключ) return;
        using var контекст = _сессия.СоздатьКонтекст();
        // Writes the whole cached set for the open kind under its key.
        СвёрнутыеВетки.Записать(контекст, ключ, Свёрнутые(контекст).ToList());
    }

    /// <summary>Свернуть или развернуть ветку.</summary>
    public void Переключить(СтрокаСправочника строка)
    {
        // Rows without children cannot be collapsed.
        if (!строка.ЕстьВложенные) return;
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            var набор = Свёрнутые(контекст);
            // Remove returns false when the id was not collapsed, and then the id is added. A
            // single call therefore flips the state.
            if (!набор.Remove(строка.Ид)) набор.Add(строка.Ид);
        }
        ЗапомнитьСвёртку();
        // Passes the current multi-row selection so it survives the reread.
        Перечитать(выделить: ВыделенныеИды());
    }

    /// <summary>Уровни для кнопки раскрытия дерева; без групп — пусто.</summary>
    public IReadOnlyList<УровеньДерева> Уровни
    {
        get => _уровни;
        // Notifies both Уровни and ЕстьУровни, because the view binds to both.
        private set { _уровни = value; OnPropertyChanged(nameof(Уровни)); OnPropertyChanged(nameof(ЕстьУровни)); }
    }
    private IReadOnlyList<УровеньДерева> _уровни = Array.Empty<УровеньДерева>();
    public bool ЕстьУровни => _уровни.Count > 0;

    private void ОбновитьУровни(List<СтрокаСправочника> строки)
    {
        // The number of depth levels is the deepest level plus one. Rows at levels 0, 1 and 2 give
        // 3.
        var максимум = строки.Count == 0 ? 0 : строки.Max(с => с.Уровень) + 1;
        // Each group is stored with its level plus one, which is the depth at which its children
        // appear. РаскрытьДоУровня compares against this value.
        _группы = строки.Where(с => с.ЕстьВложенные).Select(с => (с.Ид, Уровень: с.Уровень + 1)).ToList();
        var состояние = строки.Where(с => с.ЕстьВложенные).Select(с => (Уровень: с.Уровень + 1, с.Развёрнута)).ToList();
        // Group kinds build one entry per depth together with the current expansion state; other
        // kinds get an empty list, which hides the control.
        IReadOnlyList<УровеньДерева> уровни = МожноГруппы ? УровеньДерева.Для(максимум, УровеньДерева.ТекущийУровень(состояние, максимум))
            : Array.Empty<УровеньДерева>();
        // Assigned only when the list differs, so a reread that changes nothing raises no notices.
        if (!уровни.SequenceEqual(_уровни)) Уровни = уровни;
    }

    private List<(Guid Ид, int Уровень)> _группы = new();

    /// <summary>
    /// With уровень 2, groups stored at 1 (top-level groups) are expanded and all deeper groups are
    /// collapsed. Top rows and their direct children stay visible; уровень 1 collapses every group.
    /// </summary>
    public void РаскрытьДоУровня(int уровень)
    {
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            var свёрнутые = Свёрнутые(контекст);
            // Uses the group list from the last reread.
            foreach (var (ид, у) in _группы)
            {
                // ветки выше уровня раскрываются, остальные сворачиваются
                if (у < уровень) свёрнутые.Remove(ид);
                else свёрнутые.Add(ид);
            }
        }
        // Saves the new collapse state before rereading with the selection kept.
        ЗапомнитьСвёртку();
        Перечитать(выделить: ВыделенныеИды());
    }

    /// <summary>Выделение, которое должно пережить перечитывание.</summary>
    private List<Guid>? ВыделенныеИды() => НесколькоВыбрано ? _выделены.Select(с => с.Ид).ToList() : null;

    /// <summary>Строки, выделенные в списке.</summary>
    public IReadOnlyList<СтрокаСправочника> Выделены
    {
        get => _выделены;
        set
        {
            // Null from the view is stored as an empty list.
            _выделены = value ?? Array.Empty<СтрокаСправочника>();
            // A hash set copy lets ВыбранныеСтроки test membership quickly while keeping the list
            // order.
            var набор = new HashSet<СтрокаСправочника>();
            foreach (var с in _выделены) набор.Add(с);
            _выделеныНабор = набор;
            // Only the derived selection notices are raised; Выделены itself is not announced.
            ОбновитьВыбор();
        }
    }
    private IReadOnlyList<СтрокаСправочника> _выделены = Array.Empty<СтрокаСправочника>();
    private HashSet<СтрокаСправочника> _выделеныНабор = new();

    /// <summary>
    /// More than one row selected counts as a multi-row selection.
    /// </summary>
    public bool НесколькоВыбрано => _выделены.Count > 1;
    /// <summary>
    /// True for exactly one selected row, not for several.
    /// </summary>
    public bool ОдинВыбран => Выбрана is not null && !НесколькоВыбрано;
    /// <summary>
    /// Empty text for a single selection.
    /// </summary>
    public string ПодписьВыбора => НесколькоВыбрано ? $"Выбрано: {_выделены.Count}" : string.Empty;

    /// <summary>Выделенные строки в порядке списка; при одиночном выборе — выбранная строка.</summary>
    public IReadOnlyList<СтрокаСправочника> ВыбранныеСтроки =>
        НесколькоВыбрано ? Строки.Where(_выделеныНабор.Contains).ToList()
        : Выбрана is { } с ? new List<СтрокаСправочника>(1) { с }
        : new List<СтрокаСправочника>();

    /// <summary>Выделить строки в списке на холсте.</summary>
    public Action<IReadOnlyList<СтрокаСправочника>>? ВыделитьСтроки { get; set; }

    /// <summary>Объединять выбранное можно всегда, кроме нескольких валют сразу.</summary>
    public bool МожноОбъединитьВыбранное => ЕстьВыбор && (!ЭтоЕдиницы || !НесколькоВыбрано);

    /// <summary>
    /// Every property listed depends on Выбрана or Выделены and has no backing field.
    /// </summary>
    private void ОбновитьВыбор()
    {
        foreach (var имя in new[] { nameof(ЕстьВыбор), nameof(ОдинВыбран), nameof(НесколькоВыбрано),
                                    nameof(ПодписьВыбора), nameof(МожноУбратьВАрхив), nameof(ПодписьАрхива),
                                    nameof(МожноНазначитьБазовой), nameof(МожноОбъединитьВыбранное) })
            OnPropertyChanged(имя);
    }

    /// <summary>Массовая архивация/возврат: если все выбранные в архиве — вернуть, иначе убрать.
    /// Отмена — одна запись журнала целиком.</summary>
    public ИтогПачки АрхивироватьВыбранные()
    {
        // Special rows are never archived. If every remaining row is already archived, they are
        // all restored; otherwise only the active ones are archived. For three rows with one
        // archived, the other two are archived.
        var видимые = ВыбранныеСтроки.Where(с => !с.Особая).ToList();
        var вернуть = видимые.Count > 0 && видимые.All(с => с.Архивная);
        var строки = видимые.Where(с => с.Архивная == вернуть).ToList();
        // Nothing to do returns zero successes and no failures, without creating an undo entry.
        if (строки.Count == 0) return new ИтогПачки(0, Array.Empty<string>());

        var провалились = new List<string>();
        int удалось = 0;
        var тип = ТипСтрок(Открыт);
        using (var контекст = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать((вернуть ? "возврат из архива: " : "архив: ") + СловаОтмены.Многих(тип))
                   .Предмет(тип, null, Записей(строки.Count)))
        {
            var служба = new СлужбаСправочников(контекст);
            var единицы = new СлужбаЕдиниц(контекст);
            foreach (var строка in строки)
            {
                // Each row is handled independently; a failed row does not stop the rest.
                var итог = Открыт switch
                {
                    ВидСправочника.Единицы  => единицы.Архивировать(строка.Ид, !вернуть),
                    ВидСправочника.Меры     => служба.АрхивироватьМеру(строка.Ид, !вернуть),
                    ВидСправочника.Магазины => служба.АрхивироватьМагазин(строка.Ид, !вернуть),
                    ВидСправочника.Контакты => служба.АрхивироватьКонтакт(строка.Ид, !вернуть),
                    _                       => служба.АрхивироватьУчастника(строка.Ид, !вернуть),
                };
                // A failure is recorded as the row's title followed by its objection texts.
                if (итог.Удалось) удалось++; else провалились.Add($"«{строка.Название}»: {Словами(итог)}");
            }
        }
        // Lands on the first processed row and reselects all processed rows. Rows hidden by the
        // archive filter simply do not reappear.
        Перечитать(строки[0].Ид, строки.Select(с => с.Ид).ToList());
        return new ИтогПачки(удалось, провалились);
    }

    /// <summary>Массовое удаление одной записью журнала.
    /// Занятые строки отлетают в список «не удалось» со словами записи.</summary>
    public ИтогПачки УдалитьВыбранные()
    {
        // Снизу вверх: вложенные раньше своих групп
        var строки = ВыбранныеСтроки.Where(с => !с.Особая).OrderByDescending(с => с.Уровень).ToList();
        // A selection made only of special rows returns early without creating an undo entry.
        if (строки.Count == 0) return new ИтогПачки(0, Array.Empty<string>());

        var провалились = new List<string>();
        int удалось = 0;
        var тип = ТипСтрок(Открыт);
        // One context and one undo entry cover the whole batch.
        using (var контекст = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать("удаление " + СловаОтмены.Многих(тип))
                   .Предмет(тип, null, Записей(строки.Count)))
        {
            var служба = new СлужбаСправочников(контекст);
            var единицы = new СлужбаЕдиниц(контекст);
            foreach (var строка in строки)
            {
                // Because rows are sorted deepest first, children are deleted before the groups
                // that contain them.
                var итог = Открыт switch
                {
                    ВидСправочника.Единицы  => единицы.Удалить(строка.Ид),
                    ВидСправочника.Меры     => служба.УдалитьМеру(строка.Ид),
                    ВидСправочника.Магазины => служба.УдалитьМагазин(строка.Ид),
                    ВидСправочника.Контакты => служба.УдалитьКонтакт(строка.Ид),
                    _                       => служба.УдалитьУчастника(строка.Ид),
                };
                // Rows the service refuses are collected by title with their objection texts.
                if (итог.Удалось) удалось++; else провалились.Add($"«{строка.Название}»: {Словами(итог)}");
            }
        }
        // The selection is cleared so the reread does not look for deleted ids. Rows that failed
        // to delete are reselected from the list passed in выделить.
        Выбрана = null;
        Перечитать(выделить: строки.Select(с => с.Ид).ToList());
        return new ИтогПачки(удалось, провалились);
    }

    /// <summary>Куда можно переместить выбранные записи: наверх или в действующую группу, кроме них
    /// самих и вложенных в них.</summary>
    public IReadOnlyList<(Guid? Ид, string Путь)> КудаПереместить(IReadOnlyCollection<Guid> иды)
    {
        // The multi-row version of КудаПереместить, excluding every selected record and all of
        // their descendants.
        using var контекст = _сессия.СоздатьКонтекст();
        var все = ВсеВложенные(контекст);
        var нельзя = ДеревоСправочника.СВложенными(все, иды);

        var список = new List<(Guid?, string)> { (null, "— наверх, без группы —") };
        // Here every archived record is left out, with no exception for the records being moved.
        список.AddRange(ДеревоСправочника.Упорядочить(все.Where(з => !Архивная(з)))
            .Where(у => !нельзя.Contains(у.Запись.Ид))
            .Select(у => ((Guid?)у.Запись.Ид, у.Путь)));
        return список;
    }

    public Guid? ГруппаВыбранных(IReadOnlyCollection<Guid> иды)
    {
        using var контекст = _сессия.СоздатьКонтекст();
        // Collects the distinct parents of the given ids that exist in the database.
        var родители = ВсеВложенные(контекст).Where(з => иды.Contains(з.Ид)).Select(з => з.РодительИд).Distinct().ToList();
        // The common group is returned only when all share one parent. Rows split between a group
        // and top level give null, as does an all-top-level selection.
        return родители.Count == 1 ? родители[0] : null;
    }

    public ИтогПачки ПереместитьВыбранные(Guid? группаИд)
    {
        var строки = ВыбранныеСтроки;
        // Only group kinds can move records, and an empty selection does nothing.
        if (строки.Count == 0 || !МожноГруппы) return new ИтогПачки(0, Array.Empty<string>());
        var провалились = new List<string>();
        int удалось = 0;
        var тип = ТипСтрок(Открыт);

        using var контекст = _сессия.СоздатьКонтекст();
        using (var действие = ЖурналОтмены.Начать("перемещение в группу")
                   .Предмет(тип, строки.Count == 1 ? строки[0].Ид : null,
                       строки.Count == 1 ? строки[0].Название : Записей(строки.Count)))
        {
            var служба = new СлужбаСправочников(контекст);
            // Вложенные переносятся вместе со своей группой
            var верхние = ДеревоСправочника.ВерхниеИзНабора(ВсеВложенные(контекст), строки.Select(с => с.Ид));
            // Selected rows whose ancestor is also selected are skipped, and the rest are moved in
            // list order.
            foreach (var строка in строки.Where(с => верхние.Contains(с.Ид)))
            {
                var итог = Открыт switch
                {
                    ВидСправочника.Магазины => служба.ПереместитьМагазин(строка.Ид, группаИд),
                    ВидСправочника.Контакты => служба.ПереместитьКонтакт(строка.Ид, группаИд),
                    _                       => служба.ПереместитьУчастника(строка.Ид, группаИд),
                };
                // Each row's failure is collected without stopping the batch.
                if (итог.Удалось) удалось++; else провалились.Add($"«{строка.Название}»: {Словами(итог)}");
            }

            // Цель и её предки выходят из свёрнутых: иначе перенесённые записи спрячутся
            var раскрыт = false;
            var свёрнутые = Свёрнутые(контекст);
            var пройденные = new HashSet<Guid>();
            // Walks from the target group up through the parent map from the last reread. The
            // visited set stops the walk on a cycle.
            for (var р = группаИд; р is { } г && пройденные.Add(г);
                 р = _родители.GetValueOrDefault(г))
                раскрыт |= свёрнутые.Remove(г);
            // Saves only if at least one branch was actually expanded.
            if (раскрыт) ЗапомнитьСвёртку();
        }

        // Lands on the first selected row and restores the multi-row selection.
        Перечитать(строки[0].Ид, строки.Select(с => с.Ид).ToList());
        return new ИтогПачки(удалось, провалились);
    }

    /// <summary>Слить выбранные магазины или контакты в одну запись; в журнале отмены — одна запись
    /// на всю пачку.</summary>
    public ИтогОбъединенияПачки ОбъединитьВыбранные(Guid воЧто)
    {
        // Every selected row except the target is merged into it, deepest first so children are
        // merged before their groups.
        var проигравшие = ВыбранныеСтроки.Where(с => с.Ид != воЧто).OrderByDescending(с => с.Уровень).ToList();
        var провалились = new List<string>();
        int удалось = 0, переехало = 0, правил = 0, сценариев = 0;
        var тип = ТипСтрок(Открыт);
        using var контекст = _сессия.СоздатьКонтекст();
        using (var действие = ЖурналОтмены.Начать("объединение " + СловаОтмены.Многих(тип))
                   .Предмет(тип, воЧто, Записей(проигравшие.Count),
                       Строки.FirstOrDefault(с => с.Ид == воЧто)?.Название))
        {
            var служба = new СлужбаСправочников(контекст);
            foreach (var строка in проигравшие)
            {
                // Any kind other than shops is merged as contacts.
                var итог = Открыт == ВидСправочника.Магазины
                    ? служба.ОбъединитьМагазины(строка.Ид, воЧто)
                    : служба.ОбъединитьКонтакты(строка.Ид, воЧто);
                // Successful merges add up the moved records, rules and scenarios reported for
                // each row.
                if (!итог.Удалось) провалились.Add($"«{строка.Название}»: {Словами(итог.Итог)}");
                else { удалось++; переехало += итог.Переехало; правил += итог.Правил; сценариев += итог.Сценариев; }
            }
        }
        // The merged records are gone, so the selection is cleared and the reread lands on the
        // target.
        Выбрана = null;
        Перечитать(воЧто);
        // The summary is always built as a success for воЧто carrying the summed counts; per-row
        // failures travel in the last argument.
        return new ИтогОбъединенияПачки(удалось, new ИтогОбъединения(ИтогЗаписи.Хорошо(воЧто), переехало) { Правил = правил, Сценариев = сценариев }, провалились);
    }

    /// <summary>Собрать выбранные записи в новую группу.</summary>
    public ИтогЗаписи ГруппаИзВыбранных(string название)
    {
        // A null name is treated as empty and surrounding spaces are removed; an empty name is
        // refused.
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0) return ИтогЗаписи.Плохо(new Возражение(nameof(название), "Назовите группу."));

        var строки = ВыбранныеСтроки;
        // Needs a selection and a group kind with a manual order, since the new group is placed by
        // position.
        if (строки.Count == 0 || !МожноГруппы || ВидПорядка is not { } вид)
            return ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано."));

        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаСправочников(контекст);
        var все = ВсеВложенные(контекст);
        // Indexes records by id for the parent walk below.
        var поИд = все.ToDictionary(з => з.Ид);
        var верхние = ДеревоСправочника.ВерхниеИзНабора(все, строки.Select(с => с.Ид));
        // Keeps only the selected rows with no selected ancestor, in list order. These are the
        // ones moved into the new group.
        var иды = строки.Where(с => верхние.Contains(с.Ид)).Select(с => с.Ид).ToList();

        // Новая группа встаёт рядом с первой выделенной; если у выделенных разные группы —
        // рядом с верхним предком первой.
        var брат = иды[0];
        // When the selected rows have different parents, the anchor climbs from the first row to
        // its topmost known ancestor. With A1 under A and a top-level B selected, the new group
        // goes before A at top level.
        if (иды.Select(ид => поИд[ид].РодительИд).Distinct().Count() > 1)
        {
            var пройденные = new HashSet<Guid> { брат };
            while (поИд[брат].РодительИд is { } родитель && поИд.ContainsKey(родитель) && пройденные.Add(родитель))
                брат = родитель;
        }

        var тип = ТипСтрок(Открыт);
        ИтогЗаписи итог;
        using (ЖурналОтмены.Начать("группа из выбранных").Предмет(тип, null, название))
        {
            // A contact group takes the most common ВидКонтакта among the moved contacts. On a
            // tie, the kind that appears first wins, because GroupBy keeps first-seen order and
            // OrderByDescending is stable.
            итог = Открыт switch
            {
                ВидСправочника.Магазины => служба.СоздатьМагазин(название),
                ВидСправочника.Контакты => служба.СоздатьКонтакт(название, контекст.Контакты.AsNoTracking()
                    .Where(к => иды.Contains(к.Ид)).Select(к => к.Вид).ToList()
                    .GroupBy(в => в).OrderByDescending(г => г.Count()).Select(г => г.Key).First()),
                _                       => служба.СоздатьУчастника(название),
            };
            // Two steps: the new group is placed before the anchor, then the selected records go
            // inside it. If either step fails, that failure becomes the result, while the created
            // group is still inside the same undo entry.
            if (итог.Удалось && итог.Запись is { } новая)
            {
                // Группа встаёт перед соседом, затем выделенные уходят внутрь неё
                var положение = служба.Положить(вид, new[] { новая }, брат, МестоБроска.Перед);
                var вложение = положение.Удалось ? служба.Положить(вид, иды, новая, МестоБроска.Внутрь) : положение;
                if (!вложение.Удалось) итог = вложение;
            }
        }
        // On success the reread lands on the new group's id.
        if (итог.Удалось) Перечитать(итог.Запись);
        return итог;
    }

    /// <summary>
    /// Joins all objection texts with spaces for the per-row failure list.
    /// </summary>
    private static string Словами(ИтогЗаписи итог) =>
        string.Join(" ", итог.Возражения.Select(в => в.Текст));
}
