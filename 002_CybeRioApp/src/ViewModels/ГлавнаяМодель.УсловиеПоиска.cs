/*
 * Builds the account search filter, keeps the group list of the account panel in step with the
 * accounts, and manages the date filter of the record feed together with its optional saved
 * period. It also carries jumps from reports and other sections into the register, which reset the
 * other filters and then point the feed at an account, project, article, place or record. Most
 * jumps assign backing fields directly while _перечитываем is true, so setters do not schedule
 * rereads in the middle of a reset. They then raise the property notifications by hand and go to
 * the feed once. _выборПериода and _отрезокВыбора remember the named period so that ОсвежитьПериод
 * can move it forward when the day changes.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Головоломка;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    // Условие поиска по словарю «Сумма» отличается от поиска по имени: если искомое похоже на деньги —
    // цифры, пробелы, точка, запятая или минус — подходят и те счета, в чьём остатке оно встречается:
    // «4 3»→«4 300 ₽». Иначе — прежний поиск по имени.
    private static Func<СтрокаСчёта, bool> УсловиеПоиска(string искомое, bool поСумме)
    {
        // Money-like only when searching by amount, with at least one digit and only digits,
        // spaces, comma, dot or minus signs: "4 3" qualifies, while "рент 4" and an empty string
        // do not.
        var этоСумма = поСумме
            && искомое.Any(char.IsDigit)
            && искомое.All(з => char.IsDigit(з) || char.IsWhiteSpace(з) || з is ',' or '.' or '-' or '−');
        // Any other input keeps plain name matching.
        if (!этоСумма)
            return с => ПоискВДереве.Совпадает(с.Название, искомое);
        // Spaces are dropped, dots become commas and the typographic minus becomes a hyphen: "4 3"
        // becomes "43" and "1.5" becomes "1,5".
        var цифры = new string(искомое.Where(з => !char.IsWhiteSpace(з)).ToArray()).Replace('.', ',').Replace('−', '-');
        // The name still matches as before. Groups never match by amount; for other accounts the
        // shown balance, with spaces removed, is searched ordinally: "4 300 ₽" becomes "4300₽",
        // which contains "43".
        return с => ПоискВДереве.Совпадает(с.Название, искомое)
            || (!с.Группа && new string(Деньги.Показать(с.Остаток, с.Знаков, true)
                .Where(з => !char.IsWhiteSpace(з)).ToArray()).Replace('−', '-').Contains(цифры, StringComparison.Ordinal));
    }

    // ──── Выбор группы (панель со всеми счетами, только дерево) ────

    public void ПоказатьВсеСчетаПанели()
    {
        // Первый пункт групп — «Все счета».
        if (ГруппыПанели.Count > 0) ГруппаПанели = ГруппыПанели[0];
    }

    /// <summary>
    /// Both labels depend on the selected panel group, so they are raised together wherever that
    /// group changes.
    /// </summary>
    private void ОповеститьГруппуПанели()
    {
        OnPropertyChanged(nameof(ПоказанаГруппаПанели));
        OnPropertyChanged(nameof(ПодписьГруппыПанели));
    }

    /// <summary>
    /// The previous choice is remembered by Ид and the waiting flag together, because «Все счета»
    /// and «Ждут сверки» both have a null Ид.
    /// </summary>
    private void СобратьГруппыПанели()
    {
        var была = _группаПанели?.Ид;
        var былиЖдущие = ЖдущиеСверки;
        // «Все счета» первым — к общему списку счетов всегда есть выход.
        var список = new List<ПунктГруппы> { new(null, "Все счета", 0) };
        // Пункт «Ждут сверки» — если такие счета есть.
        if (_всеСчета.Any(с => _ждутСверки.Contains(с.Ид!.Value))) список.Add(new(null, "Ждут сверки", 0, true));
        // Группы — только узлы.
        список.AddRange(_всеСчета.Where(с => с.Группа).Select(с => new ПунктГруппы(с.Ид, с.Название, Путь.Уровень(с.Путь) - 1)));
        // The flag is raised only while the collection is reconciled and is lowered in finally
        // even if reconciling throws.
        _собираемГруппыПанели = true;
        try
        {
            // Entries are treated as equal only when all four fields match, so a renamed or moved
            // group counts as a different entry.
            СписокНаМесте.Привести(ГруппыПанели, список, (а, б) => а.Ид == б.Ид && а.ЖдутСверки == б.ЖдутСверки
                && а.Название == б.Название && а.Уровень == б.Уровень);
            // If the old choice has gone, for example a deleted group, the selection falls back to
            // the first entry, «Все счета», which список always starts with.
            _группаПанели = ГруппыПанели.FirstOrDefault(п => п.Ид == была && п.ЖдутСверки == былиЖдущие) ?? ГруппыПанели[0];
        }
        finally
        {
            _собираемГруппыПанели = false;
        }
        // The backing field was set directly, so the notifications are raised here, after the flag
        // has been lowered.
        OnPropertyChanged(nameof(ГруппаПанели));
        OnPropertyChanged(nameof(ЕстьГруппыПанели));
        ОповеститьГруппуПанели();
    }

    /// <summary>
    /// Falls back to the first entry and keeps the current one only if the list is empty, then
    /// refills the panels.
    /// </summary>
    private void СнятьГруппуПанели()
    {
        _группаПанели = ГруппыПанели.FirstOrDefault() ?? _группаПанели;
        OnPropertyChanged(nameof(ГруппаПанели));
        ОповеститьГруппуПанели();
        НаполнитьПанели();
    }

    /// <summary>Счёт из панели с родителями-группами к отбору — как «Показать в реестре», только в панельной модели; null, если счёта больше нет.</summary>
    public СтрокаСчёта? СчётВПанели(Guid ид)
    {
        // Если счёта нет в видимом списке — ищем его среди всех счетов.
        var строка = Счета.FirstOrDefault(с => с.Ид == ид);
        // Already visible, so nothing is changed.
        if (строка is not null) return строка;
        var счёт = _всеСчета.FirstOrDefault(с => с.Ид == ид);
        // null when the account no longer exists at all.
        if (счёт is null) return null;
        // A panel search text could hide the account, so it is cleared.
        if (_поискПанели.Length > 0) { _поискПанели = string.Empty; OnPropertyChanged(nameof(ПоискПанели)); }
        // The outer value is saved and restored in finally, so a caller that had already raised
        // the flag keeps it raised.
        var перечитывать = _перечитываем;
        _перечитываем = true;
        try
        {
            // Свёрнутые в сохранённом наборе узлы на пути к счёту раскрываются заново,
            // иначе нужный счёт в панели не окажется.
            using (var db = Сессия.СоздатьКонтекст())
                РаскрытьКОтбору(_свёрнутыеСчетаПанели, "интерфейс.панель.свёрнутые.счета", db, счёт.Путь);
            // Счёта нет среди ждущих сверки — от «Ждут сверки» уходим, иначе его не будет видно.
            if (ЖдущиеСверки && !_ждутСверки.Contains(ид))
                СнятьЖдущиеТихо();
            // Счёт не входит в выбранную группу — возвращаемся к первому пункту; панели заполняем заново.
            if (_группаПанели?.Ид is { } g
                && _всеСчета.FirstOrDefault(с => с.Ид == g) is { } гр
                && !CybeRio.Core.Путь.ВходитВ(счёт.Путь, гр.Путь))
            {
                // The same as СнятьГруппуПанели but without its refill, because the panels are
                // refilled once below.
                _группаПанели = ГруппыПанели.FirstOrDefault() ?? _группаПанели;
                OnPropertyChanged(nameof(ГруппаПанели));
                ОповеститьГруппуПанели();
            }
            // A single refill after all the adjustments above.
            НаполнитьПанели();
        }
        finally
        {
            _перечитываем = перечитывать;
        }
        // Looked up again after the refill; this can still be null if other panel filters hide the
        // account.
        return Счета.FirstOrDefault(с => с.Ид == ид);
    }

    public СтрокаСчёта? ОтборСчёта
    {
        get => _отборСчёта;
        set
        {
            // An unchanged value stops here, with no notifications and no reread.
            if (!SetProperty(ref _отборСчёта, value)) return;
            // Воронка к выбранному неуместна — сбрасываем тихо (перечитывание ниже и так есть).
            if (!ВоронкаСчетовУместна)
                ВоронкаСчетов.СброситьТихо();
            // Выбран конкретный счёт — прочие отборы снимаются.
            if (value is { Всё: false }) ЗаменитьПрочиеОтборы(true, false, false);
            Оповестить();
            // Within a batch reset (_перечитываем) the caller rereads itself.
            if (!_перечитываем) ПеречитатьПозже();
        }
    }

    public ObservableCollection<СтрокаОтбораСтатьи> Статьи { get; } = [];

    // ──── Отбор по дате (по умолчанию — последние 45 дней) ────

    public CybeRio.Core.Отрезок? ОтборДат
    {
        get => _отборДат;
        set
        {
            // Like ОтборСчёта: no reread is scheduled while a reset is in progress.
            if (!SetProperty(ref _отборДат, value)) return;
            Оповестить();
            if (!_перечитываем) ПеречитатьПозже();
        }
    }

    /// <summary>
    /// «All time» keeps ОтборДат null, so it counts as a filter through its own flag.
    /// </summary>
    public bool ЕстьОтборДат => ОтборДат is not null || _всёВремя;

    public string ОтборДатПодпись => ОтборДат?.ЗаголовокНа(DateOnly.FromDateTime(DateTime.Today)) ?? (_всёВремя ? "всё время" : string.Empty);

    /// <summary>
    /// Clears both the interval and all-time, forgets the saved choice and rereads right away
    /// instead of later.
    /// </summary>
    public void СнятьОтборДат()
    {
        _всёВремя = false;
        ОтборДат = null;
        ЗапомнитьПериод(null);
        Оповестить();
        Перечитать();
    }

    public int ЭтотГод => System.DateTime.Today.Year;
    public int ПрошлыйГод => System.DateTime.Today.Year - 1;

    // Нижняя граница текущего отбора: готовая дата «С», «сегодня − 45» для «обычно», «за всё время» — без ограничения.
    private DateOnly НижняяГраница => ОтборДат?.С
        ?? (_всёВремя ? DateOnly.MinValue : DateOnly.FromDateTime(DateTime.Now).AddDays(-45));

    /// <summary>Нижняя граница отбора — с какого дня лента вообще видит записи.</summary>
    public DateOnly ГраницаПоказа => НижняяГраница;

    /// <summary>Ставит готовый отбор по дате и запоминает выбор.</summary>
    public void ОтобратьОтрезок(string какой)
    {
        // «обычно», «всё» and unknown names all give a null interval; only всё tells them apart.
        _отрезокВыбора = ОтрезокПоИмени(какой, out var всё);
        ОтборДат = _отрезокВыбора;
        // «обычно» is stored as null, so ПериодВыбран falls back to it.
        ЗапомнитьПериод(какой == "обычно" ? null : какой);
        // Going between «обычно» and «всё» leaves ОтборДат null, so its setter does not reread;
        // the flip of all-time rereads here.
        if (всё != _всёВремя) { _всёВремя = всё; Оповестить(); Перечитать(); }
    }

    /// <summary>Готовый отрезок по имени выбора (как на экране «Период») — от сегодня; «обычно», «всё» и неизвестное — null.</summary>
    private static CybeRio.Core.Отрезок? ОтрезокПоИмени(string какой, out bool всё)
        => ОтрезокПоИмени(какой, DateOnly.FromDateTime(DateTime.Today), out всё);

    /// <summary>Готовый отрезок по имени выбора от заданного сегодня.</summary>
    public static CybeRio.Core.Отрезок? ОтрезокПоИмени(string какой, DateOnly сегодня, out bool всё)
    {
        // Set for every name, including «свой:» ones, where it is false.
        всё = какой == "всё";
        if (какой.StartsWith("свой:", StringComparison.Ordinal))
        {
            // A custom choice is «свой:» followed by two yyyy-MM-dd dates. Any other number of
            // parts or an unparsable date gives null.
            var р = какой.Split(':');
            return р.Length == 3 && DateOnly.TryParseExact(р[1], "yyyy-MM-dd", out var с)
                && DateOnly.TryParseExact(р[2], "yyyy-MM-dd", out var по)
                ? CybeRio.Core.Отрезок.Свой(с, по) : null;
        }
        // Named intervals are built relative to сегодня; the «прошлый» ones take the current month
        // or year and shift it back with Назад.
        return какой switch
        {
            "сегодня" => CybeRio.Core.Отрезок.День(сегодня),
            "вчера" => CybeRio.Core.Отрезок.День(сегодня.AddDays(-1)),
            "неделя" => CybeRio.Core.Отрезок.Неделя(сегодня),
            "месяц" => CybeRio.Core.Отрезок.Месяц(сегодня),
            "квартал" => CybeRio.Core.Отрезок.Квартал(сегодня),
            "год" => CybeRio.Core.Отрезок.Год(сегодня),
            "прошлыйМесяц" => CybeRio.Core.Отрезок.Месяц(сегодня).Назад(),
            "прошлыйГод" => CybeRio.Core.Отрезок.Год(сегодня).Назад(),
            _ => null,
        };
    }

    /// <summary>Сдвигает готовый выбор вместе со временем — только если он на месте и день переменился.</summary>
    public bool ОсвежитьПериод(DateOnly сегодня)
    {
        // Only a named relative choice still in force is moved: not «обычно», not custom, and the
        // current filter still equal to the interval built for that choice. After
        // РаздвинутьДоЗаписи widens the filter they differ, and nothing moves.
        if (_выборПериода is not { } выбор || выбор == "обычно" || выбор.StartsWith("свой:", StringComparison.Ordinal)
            || _отборДат is null || _отборДат != _отрезокВыбора) return false;
        var отрезок = ОтрезокПоИмени(выбор, сегодня, out _);
        // Same day, same interval: nothing to do.
        if (отрезок is null || отрезок == _отборДат) return false;
        // Backing fields are written, so no reread is scheduled here; a true result tells the
        // caller that the interval moved.
        _отборДат = _отрезокВыбора = отрезок;
        OnPropertyChanged(nameof(ОтборДат));
        Оповестить();
        return true;
    }

    /// <summary>Какой период выбран сейчас, готовый пункт или свои границы.</summary>
    public string ПериодВыбран => _выборПериода ?? "обычно";

    /// <summary>
    /// The saved choice is shown only while remembering is on.
    /// </summary>
    public string ПодписьПамятиПериода => _помнитьПериод
        ? "Запоминать выбранный период" + (_выборПериода is null ? "" : $" · сохранён: {НазваниеПериода(_выборПериода)}")
        : "Запоминать выбранный период";

    /// <summary>
    /// Unknown names read as «как обычно», the same as a null choice.
    /// </summary>
    private static string НазваниеПериода(string выбор) => выбор switch
    {
        "сегодня" => "сегодня",
        "вчера" => "вчера",
        "неделя" => "эта неделя",
        "месяц" => "этот месяц",
        "квартал" => "этот квартал",
        "год" => "этот год",
        "прошлыйМесяц" => "прошлый месяц",
        "прошлыйГод" => "прошлый год",
        "всё" => "всё время",
        _ => выбор.StartsWith("свой:", StringComparison.Ordinal) ? "свой период" : "как обычно",
    };

    private void ОповеститьПериод()
    {
        OnPropertyChanged(nameof(ПериодВыбран));
        OnPropertyChanged(nameof(ПодписьПамятиПериода));
    }

    /// <summary>Запоминание выбранного периода: включили — и прежний выбор пишем сразу.</summary>
    public bool ПомнитьПериод
    {
        get => _помнитьПериод;
        set
        {
            // Turning remembering on writes the current choice at once; turning it off writes
            // null, so the stored choice is dropped.
            if (!SetProperty(ref _помнитьПериод, value)) return;
            using var db = Сессия.СоздатьКонтекст();
            ПериодРеестра.ЗаписатьПомнить(db, value);
            ПериодРеестра.ЗаписатьВыбор(db, value ? _выборПериода : null);
            ОповеститьПериод();
        }
    }

    /// <summary>
    /// The choice is always kept in memory and written to the database only while remembering is
    /// on.
    /// </summary>
    private void ЗапомнитьПериод(string? выбор)
    {
        _выборПериода = выбор;
        ОповеститьПериод();
        if (!_помнитьПериод) return;
        using var db = Сессия.СоздатьКонтекст();
        ПериодРеестра.ЗаписатьВыбор(db, выбор);
    }

    /// <summary>Свой отбор по дате с заданными границами; запоминается как «свой:с:по».</summary>
    public void ОтобратьСвой(DateOnly с, DateOnly по)
    {
        _всёВремя = false;
        ОтборДат = CybeRio.Core.Отрезок.Свой(с, по);
        // Non-null because it was just assigned; the saved text uses the stored interval's bounds
        // rather than the arguments.
        var отрезок = ОтборДат!;
        ЗапомнитьПериод($"свой:{отрезок.С:yyyy-MM-dd}:{отрезок.По:yyyy-MM-dd}");
        Оповестить();
    }

    // ──── Переходы из отчётов и других разделов ────

    public void ПоказатьВРеестре(РазборСтатьиПоказ разбор)
    {
        var отрезок = CybeRio.Core.Отрезок.Свой(разбор.С, разбор.По);
        if (разбор.Что == ЧтоПодЛупой.Статья)
        {
            // An article goes through the overload with no account or project and all-time off.
            ПоказатьВРеестре(разбор.СтатьяИд, разбор.Тип, отрезок, null, null, false);
            return;
        }
        var ид = разбор.СтатьяИд;
        ВоронкаОтбора? воронка;
        using (var db = Сессия.СоздатьКонтекст())
        {
            // A participant is checked among Участники. Otherwise the id is tried as a place, then
            // as a contact, and null means it was found nowhere.
            воронка = разбор.Что == ЧтоПодЛупой.Участник
                ? (db.Участники.AsNoTracking().Any(у => у.Ид == ид) ? ВоронкаУчастников : null)
                : db.Магазины.AsNoTracking().Any(м => м.Ид == ид) ? ВоронкаМест
                : db.Контакты.AsNoTracking().Any(к => к.Ид == ид) ? ВоронкаКонтактов
                : null;
        }
        // The filter key has the shape its funnel expects; without a funnel the raw id is passed.
        object ключ = ReferenceEquals(воронка, ВоронкаКонтактов) ? КлючКонтакта(ид)
            : ReferenceEquals(воронка, ВоронкаМест) ? КлючМеста(ид)
            : ReferenceEquals(воронка, ВоронкаУчастников) ? КлючУчастника(ид)
            : (object)ид;
        // The record kind follows the article type: expenses for Расход, incomes for anything
        // else.
        ВРеестрИзОтчёта(Guid.Empty, разбор.Тип, отрезок, null, null, false, воронка, ключ,
            разбор.Тип == ТипСтатьи.Расход ? ВидЗаписей.Расходы : ВидЗаписей.Доходы);
        // With no funnel the feed is still shown, without that filter, and the message explains
        // why.
        if (воронка is null)
            ПереходНеНашёл = (разбор.Что == ЧтоПодЛупой.Участник ? "Участника" : "Места") + " «" + разбор.Заголовок
                + "» в базе больше нет — лента показана без отбора по нему.";
    }

    public void ПоказатьВОтчёте(РазборСтатьиПоказ разбор)
    {
        Открыт = Раздел.Отчёты;
        ЭтоОтчётПрогноз = true;
        Прогноз.ПоказатьПодЛупой(разбор.СтатьяИд);
    }

    public void ПоказатьСчётВРеестре(Guid счётИд)
    {
        ЗабытьПереход();
        // Item2 tells whether the account still exists.
        var есть = ЧтоЕсть(null, счётИд, null).Item2;
        // Other filters are reset through backing fields while rereads are suppressed;
        // notifications follow, then a single move to the feed.
        _перечитываем = true;
        СнятьЖдущиеТихо();
        _поиск = string.Empty;
        _отборСтатьи = Статьи.FirstOrDefault(с => с.Всё);
        _отборПроекта = Проекты.FirstOrDefault(п => п.Всё);
        _отборВида = ВидыЗаписей[0];
        // A placeholder carrying only Ид stands in until the lists are reread.
        _отборСчёта = есть ? ЗаготовкаСчёта(счётИд) : Счета.FirstOrDefault(с => с.Всё);
        _перечитываем = false;
        OnPropertyChanged(nameof(Поиск));
        OnPropertyChanged(nameof(ОтборСтатьи));
        OnPropertyChanged(nameof(ОтборПроекта));
        OnPropertyChanged(nameof(ОтборВида));
        ЭтоСчетаВПанели = true;
        ВЛентуОдинРаз();
        // Reported when the account was missing or the selected filter ended up on another id.
        if (!есть || _отборСчёта?.Ид != счётИд)
            ПереходНеНашёл = "Счёта, по которому пришли, в базе больше нет — лента показана без отбора по счёту.";
    }

    public bool ПоказатьЗапись(Guid операцияИд)
    {
        // null means the record does not exist; true means the days or the date filter changed,
        // which calls for a reread before locating it.
        if (РаздвинутьДоЗаписи(операцияИд) is not { } раздвинули) return false;
        if (раздвинули) Перечитать();
        return ПоказатьИВстать(операцияИд, true);
    }

    /// <summary>Лента по счёту и встать на его запись.</summary>
    private bool ПоказатьЗаписьСчёта(Guid счётИд, Guid операцияИд)
    {
        ПоказатьСчётВРеестре(счётИд);
        return ПоказатьЗапись(операцияИд);
    }

    /// <summary>Просьба к окну подвести ленту к показанной записи.</summary>
    public event Action? ПросьбаПодвести;

    public bool ПоказатьЗаписьСчётаВЛенте(Guid счётИд, Guid операцияИд)
    {
        // Existence is checked before switching the section, so a missing record leaves the open
        // section as it was.
        using (var db = Сессия.СоздатьКонтекст())
        {
            if (!db.Операции.AsNoTracking().Any(о => о.Ид == операцияИд)) return false;
        }
        Открыт = Раздел.Реестр;
        if (!ПоказатьЗаписьСчёта(счётИд, операцияИд)) return false;
        // The window is asked to scroll only after the record was actually shown.
        ПросьбаПодвести?.Invoke();
        return true;
    }

    public bool ПоказатьЗаписьВЛенте(Guid операцияИд)
    {
        using (var db = Сессия.СоздатьКонтекст())
        {
            if (!db.Операции.AsNoTracking().Any(о => о.Ид == операцияИд)) return false;
        }
        Открыт = Раздел.Реестр;
        if (!ПоказатьЗапись(операцияИд)) return false;
        ПросьбаПодвести?.Invoke();
        return true;
    }

    // Раскрывает день записи и, если подтверждённая запись вне отбора по дате, раздвигает его до неё;
    // null — записи нет, true — отбор или дни изменились.
    private bool? РаздвинутьДоЗаписи(Guid операцияИд)
    {
        DateOnly дата;
        bool подтверждена;
        using (var db = Сессия.СоздатьКонтекст())
        {
            var запись = db.Операции.AsNoTracking()
                .Where(x => x.Ид == операцияИд)
                .Select(x => new { x.Дата, x.Подтверждена })
                .FirstOrDefault();
            if (запись is null) return null;
            дата = запись.Дата;
            подтверждена = запись.Подтверждена;
        }
        // Remove returns true if the record's day was collapsed, and that alone already needs a
        // reread.
        var раздвинули = _свёрнутыеДни.Remove(дата);
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // With no interval this is today minus 45 days, or the earliest date for all-time; the
        // upper bound is open without an interval.
        var с = НижняяГраница;
        var по = ОтборДат?.По ?? DateOnly.MaxValue;
        // Future dated records in the forward group are not a reason to widen the dates.
        var впереди = ГруппаВперёд && дата > сегодня;
        // Only confirmed records widen the filter; unconfirmed ones are left as they are.
        if (подтверждена && !впереди && (дата < с || дата > по))
        {
            // Widening covers the record and never shrinks: with the default 45-day window, a
            // record 60 days back gives an interval from its date to today. A record after По
            // moves the end to its date.
            var доДня = ОтборДат?.По ?? сегодня;
            _всёВремя = false;
            // The backing field is written directly; ПоказатьЗапись rereads when this returns
            // true.
            _отборДат = CybeRio.Core.Отрезок.Свой(дата < с ? дата : с, дата > доДня ? дата : доДня);
            OnPropertyChanged(nameof(ОтборДат));
            раздвинули = true;
        }
        return раздвинули;
    }

    /// <summary>Записи для главного окна.</summary>
    public List<ПоследняяЗапись> ПоследниеЗаписи()
    {
        using var db = Сессия.СоздатьКонтекст();
        return CybeRio.App.ViewModels.ПоследниеЗаписи.Прочитать(db, DateTime.Now);
    }

    public void ПоказатьПроектВРеестре(Guid проектИд)
    {
        ЗабытьПереход();
        var есть = ЧтоЕсть(null, null, проектИд).Item3;
        _перечитываем = true;
        СнятьЖдущиеТихо();
        _поиск = string.Empty;
        _отборСчёта = Счета.FirstOrDefault(с => с.Всё);
        _отборСтатьи = Статьи.FirstOrDefault(с => с.Всё);
        _отборВида = ВидыЗаписей[0];
        // A project jump shows all time, so none of the project's records fall outside the dates.
        _отборДат = null;
        _всёВремя = true;
        _отборПроекта = есть ? ЗаготовкаПроекта(проектИд) : Проекты.FirstOrDefault(п => п.Всё);
        _перечитываем = false;
        OnPropertyChanged(nameof(Поиск));
        OnPropertyChanged(nameof(ОтборСчёта));
        OnPropertyChanged(nameof(ОтборСтатьи));
        OnPropertyChanged(nameof(ОтборВида));
        OnPropertyChanged(nameof(ОтборДат));
        ЭтоПроектыВПанели = true;
        ВЛентуОдинРаз();
        if (!есть || _отборПроекта?.Ид != проектИд)
            ПереходНеНашёл = "Проекта, по которому пришли, в базе больше нет — лента показана без отбора по проекту.";
    }

    // Заготовки строк отбора: только Ид, остальное пусто — до перечитывания списков.
    private static СтрокаСчёта ЗаготовкаСчёта(Guid ид)
        => new(ид, string.Empty, string.Empty, default(Avalonia.Thickness), string.Empty, string.Empty,
            false, false, Кисть(null), null, false, false, false, 0L, null, null);

    /// <summary>
    /// The article placeholder carries only Ид, like the account and project ones.
    /// </summary>
    private static СтрокаОтбораСтатьи ЗаготовкаСтатьи(Guid ид)
        => new(ид, string.Empty, string.Empty, default(Avalonia.Thickness), false, string.Empty,
            Кисть(null), null, false, false, null);

    private static СтрокаОтбораПроекта ЗаготовкаПроекта(Guid ид)
        => new(ид, string.Empty, string.Empty, default(Avalonia.Thickness), false, string.Empty,
            Кисть(null), false, false);
}
