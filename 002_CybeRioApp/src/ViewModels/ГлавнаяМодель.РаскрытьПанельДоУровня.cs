/*
 * Changes which branches of the side panel (accounts, articles or projects) are collapsed, and
 * builds the set of operations that match the panel filters when a search covers all time. The
 * expand-to-level and collapse-all commands first lift a filter hidden inside a branch being
 * collapsed up to a visible ancestor. They then update the per-panel set of collapsed branch ids.
 * ЗаписатьИПоказатьСвёртку saves that set, refills the panels and re-points the filters at the new
 * rows. КандидатыВсегоВремени intersects the operation ids matched by each active filter and by
 * the search text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Microsoft.EntityFrameworkCore;

using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Модель главного окна: панели счетов, статей и проектов с отборами и свёрткой ветвей, показ архивных записей в панели и отбор операций для поиска за всё время.
/// </summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>
    /// Свернуть ветви панели с указанного уровня и глубже, раскрыть те, что выше; отбор глубже уровня поднимается к предку на этом уровне.
    /// </summary>
    public void РаскрытьПанельДоУровня(int уровень)
    {
        // The second item of each tuple is a path that is measured by level, the third item picks
        // which nodes the loop below toggles, and the first item is the id stored in the collapsed
        // set.
        var (узлы, свёрнутые, ключ) = ДеревоПанели();

        switch (ВидПанели)
        {
            case ВидПанели.Статьи:
            {
                var отбор = ОтборСтатьи;

                // Only a filter deeper than the target level gets lifted. For example, with
                // уровень 2 and an article filter at level 4, the filter moves to its level-2
                // ancestor, which stays visible even though it is itself collapsed.
                if (отбор is { Всё: false } && Путь.Уровень(отбор.Путь) > уровень)
                {
                    // If no ancestor at that level is found, the current filter is kept.
                    ОтборСтатьи = ПредокНаУровне(_всеСтатьи, с => с.Путь, отбор.Путь, уровень) ?? ОтборСтатьи;
                }

                break;
            }
            case ВидПанели.Проекты:
            {
                var отбор = ОтборПроекта;

                if (отбор is { Всё: false } && Путь.Уровень(отбор.Путь) > уровень)
                {
                    ОтборПроекта = ПредокНаУровне(_всеПроекты, п => п.Путь, отбор.Путь, уровень) ?? ОтборПроекта;
                }

                break;
            }
            default:
            {
                // The account filter is only lifted when no reconciliation is pending and the
                // panel search box is empty.
                if (!ЖдущиеСверки && _поискПанели.Trim().Length == 0)
                {
                    var отбор = ОтборСчёта;

                    if (отбор is { Всё: false })
                    {
                        // The account group currently shown in the panel, looked up by id among
                        // all accounts; null when there is no group or it is not found.
                        var показана = _группаПанели?.Ид is Guid гп
                            ? _всеСчета.FirstOrDefault(с => с.Ид == гп)
                            : null;

                        // A filter inside the shown group is never lifted above that group's
                        // level. For example, with уровень 2, the group at level 3 and the filter
                        // at level 5, граница is 3, so the filter moves to its level-3 ancestor.
                        int граница = показана is not null && Путь.ВходитВ(отбор.Путь, показана.Путь)
                            ? Math.Max(уровень, Путь.Уровень(показана.Путь))
                            : уровень;

                        if (Путь.Уровень(отбор.Путь) > граница)
                        {
                            var предок = ПредокНаУровне(_всеСчета, с => с.Путь, отбор.Путь, граница);

                            if (предок is not null)
                            {
                                // The matching row from the displayed Счета list is preferred, so
                                // the filter refers to an object that is actually in the list; the
                                // ancestor from _всеСчета is the fallback.
                                ОтборСчёта = Счета.FirstOrDefault(с => с.Ид == предок.Ид) ?? предок;
                            }
                        }
                    }
                }

                break;
            }
        }

        // Branches at the target level or deeper are collapsed and shallower ones are expanded.
        // With уровень 1, every flagged node is collapsed.
        foreach (var узел in узлы.Where(у => у.Item3))
        {
            if (Путь.Уровень(узел.Item2) >= уровень)
            {
                свёрнутые.Add(узел.Item1);
            }
            else
            {
                свёрнутые.Remove(узел.Item1);
            }
        }

        ЗаписатьИПоказатьСвёртку(свёрнутые, ключ);
    }

    /// <summary>
    /// Предок отобранной строки на заданном уровне дерева.
    /// </summary>
    private static T? ПредокНаУровне<T>(List<T> все, Func<T, string> путь, string путьОтбора, int уровень) where T : class
    {
        // This finds the first element whose path is exactly at the given level and contains the
        // filter's path. It returns null when there is no such element, and callers then keep
        // their current filter.
        return все.FirstOrDefault(с => Путь.Уровень(путь(с)) == уровень && Путь.ВходитВ(путьОтбора, путь(с)));
    }

    /// <summary>
    /// Есть ли в текущей панели ветви, которые можно свернуть.
    /// </summary>
    public bool ЕстьВетвиВПанели => ВидПанели switch
    {
        ВидПанели.Статьи => _всеСтатьи.Any(с => с.Ветвь),
        ВидПанели.Проекты => _всеПроекты.Any(п => п.Ветвь),
        _ => _всеСчета.Any(с => с.Ветвь),
    };

    /// <summary>
    /// Показывать архивные записи в панели; значение сохраняется в настройках, панели перечитываются.
    /// </summary>
    public bool ПоказыватьАрхивныеВПанели
    {
        get => _архивВПанели;
        set
        {
            // SetProperty returns false when the value has not changed, so an unchanged value
            // causes no settings write and no reread.
            if (!SetProperty(ref _архивВПанели, value))
            {
                return;
            }

            // The setting is written through a short-lived context that is disposed before the
            // panels are reread.
            using (var база = Сессия.СоздатьКонтекст())
            {
                АрхивВПанели.Записать(база, value);
            }

            // Перечитать runs after the write, so the reread sees the new value.
            Перечитать();
        }
    }

    /// <summary>
    /// Есть ли в текущей панели архивные записи.
    /// </summary>
    public bool ЕстьАрхивВПанели => ВидПанели switch
    {
        ВидПанели.Статьи => _естьАрхивныеСтатьи,
        ВидПанели.Проекты => false,
        _ => _естьАрхивныеСчета,
    };

    /// <summary>
    /// Свернуть или раскрыть все ветви текущей панели; при свёртке отбор поднимается к корню или к показанной группе.
    /// </summary>
    public void СвернутьВсёВПанели(bool свернуть)
    {
        switch (ВидПанели)
        {
            case ВидПанели.Статьи:
            {
                if (свернуть)
                {
                    var отбор = ОтборСтатьи;

                    // When collapsing, a filter below the root is lifted to its level-1 ancestor.
                    // Expanding leaves the filters as they are.
                    if (отбор is { Всё: false } && Путь.Уровень(отбор.Путь) > 1)
                    {
                        ОтборСтатьи = КореньОтбора(_всеСтатьи, с => с.Путь, отбор.Путь) ?? ОтборСтатьи;
                    }
                }

                // Each panel keeps its own collapsed set under its own settings key, and the ids
                // of all its branches are added or removed together.
                Перекроить(
                    _свёрнутыеСтатьиПанели,
                    "интерфейс.панель.свёрнутые.статьи",
                    _всеСтатьи.Where(с => с.Ветвь).Select(с => с.Ид!.Value),
                    свернуть);
                return;
            }
            case ВидПанели.Проекты:
            {
                if (свернуть)
                {
                    var отбор = ОтборПроекта;

                    if (отбор is { Всё: false } && Путь.Уровень(отбор.Путь) > 1)
                    {
                        ОтборПроекта = КореньОтбора(_всеПроекты, п => п.Путь, отбор.Путь) ?? ОтборПроекта;
                    }
                }

                Перекроить(
                    _свёрнутыеПроектыПанели,
                    "интерфейс.панель.свёрнутые.проекты",
                    _всеПроекты.Where(п => п.Ветвь).Select(п => п.Ид!.Value),
                    свернуть);
                return;
            }
            default:
            {
                if (свернуть)
                {
                    var отбор = ОтборСчёта;

                    if (отбор is { Всё: false })
                    {
                        var показана = _группаПанели?.Ид is Guid гп
                            ? _всеСчета.FirstOrDefault(с => с.Ид == гп)
                            : null;

                        // A filter inside the shown group is lifted only up to that group, and
                        // nothing changes if the group itself is already the filter. A filter
                        // outside the group goes to its root instead.
                        if (показана is not null && Путь.ВходитВ(отбор.Путь, показана.Путь))
                        {
                            if (отбор.Ид != показана.Ид)
                            {
                                ОтборСчёта = Счета.FirstOrDefault(с => с.Ид == показана.Ид) ?? показана;
                            }
                        }
                        else if (Путь.Уровень(отбор.Путь) > 1)
                        {
                            ОтборСчёта = КореньОтбора(_всеСчета, с => с.Путь, отбор.Путь) ?? ОтборСчёта;
                        }
                    }
                }

                Перекроить(
                    _свёрнутыеСчетаПанели,
                    "интерфейс.панель.свёрнутые.счета",
                    _всеСчета.Where(с => с.Ветвь).Select(с => с.Ид!.Value),
                    свернуть);
                return;
            }
        }
    }

    /// <summary>
    /// Корневой предок отобранной строки.
    /// </summary>
    private static T? КореньОтбора<T>(List<T> все, Func<T, string> путь, string путьОтбора) where T : class
    {
        return все.FirstOrDefault(с => Путь.Уровень(путь(с)) == 1 && Путь.ВходитВ(путьОтбора, путь(с)));
    }

    private void Перекроить(HashSet<Guid> свёрнутые, string ключ, IEnumerable<Guid> ветви, bool свернуть)
    {
        if (свернуть)
        {
            // Union and except only touch branch ids, so any other ids already in the set stay
            // there.
            свёрнутые.UnionWith(ветви);
        }
        else
        {
            свёрнутые.ExceptWith(ветви);
        }

        ЗаписатьИПоказатьСвёртку(свёрнутые, ключ);
    }

    /// <summary>
    /// Сохранить свёрнутые ветви и перестроить панели, сохранив отборы без их переприменения.
    /// </summary>
    private void ЗаписатьИПоказатьСвёртку(HashSet<Guid> свёрнутые, string ключ)
    {
        using (var база = Сессия.СоздатьКонтекст())
        {
            // The collapsed set is saved under the panel's key before the panels are rebuilt, so
            // the rebuild reads the new state.
            СвёрнутыеВетки.Записать(база, ключ, свёрнутые);
        }

        // The flag stays true only while the panels are refilled and the filters are restored.
        _перечитываем = true;

        // Only the ids are remembered, because НаполнитьПанели replaces the row objects in the
        // lists.
        var счёт = _отборСчёта?.Ид;
        var статья = _отборСтатьи?.Ид;
        var проект = _отборПроекта?.Ид;

        НаполнитьПанели();

        // The backing fields are set directly, bypassing the property setters, so the filters are
        // not applied again. When a row is no longer listed, the previous object is kept.
        _отборСчёта = Счета.FirstOrDefault(с => с.Ид == счёт) ?? _отборСчёта;
        _отборСтатьи = Статьи.FirstOrDefault(с => с.Ид == статья) ?? _отборСтатьи;
        _отборПроекта = Проекты.FirstOrDefault(п => п.Ид == проект) ?? _отборПроекта;

        _перечитываем = false;

        // The change notifications are raised by hand because the backing fields were written
        // directly.
        OnPropertyChanged(nameof(ОтборСчёта));
        OnPropertyChanged(nameof(ОтборСтатьи));
        OnPropertyChanged(nameof(ОтборПроекта));
        // Списки панели, сменив строку, пишут в отбор null — плашки отбора объявляются заново, как в Перечитать.
        Оповестить();
    }

    /// <summary>
    /// Поиск идёт за всё время: период не задан, «всё время» не выбрано, а строка поиска не пуста.
    /// </summary>
    private bool ПоискЗаВсёВремя => ОтборДат is null && !_всёВремя && Поиск.Trim().Length > 0;

    /// <summary>
    /// Операции, подходящие под отборы статьи, проекта, счёта и поиск; null, если ни один отбор не задан.
    /// </summary>
    private List<Guid>? КандидатыВсегоВремени(
        КонтекстБазы база,
        List<Счёт> счета,
        HashSet<Guid>? поСчёту,
        Dictionary<Guid, string> статьи,
        IEnumerable<Guid> идыСтатей,
        Func<Guid, string> путьСтатьи,
        Dictionary<Guid, string> проекты,
        Dictionary<Guid, string> магазины)
    {
        // итог stays null until some filter applies. In that case the method returns null, meaning
        // no narrowing at all, which is different from an empty list, meaning nothing matched.
        HashSet<Guid>? итог = null;

        // The first active filter seeds the set and each later one intersects it. For example,
        // articles giving {A,B,C} and then a project giving {B,C,D} leave {B,C}.
        void Сузить(IEnumerable<Guid> иды)
        {
            if (итог is null)
            {
                итог = [.. иды];
            }
            else
            {
                итог.IntersectWith(иды);
            }
        }

        List<Guid>? статьиОтбора;

        // A filter that covers a whole article type takes every article of that type. Otherwise
        // the chosen article and all articles whose path starts with its path are taken.
        if (ОтборСтатьи?.ВесьТип is ТипСтатьи весьТип)
        {
            статьиОтбора = база.Статьи.AsNoTracking()
                .Where(с => с.Тип == весьТип)
                .Select(с => с.Ид)
                .ToList();
        }
        else
        {
            var поСтатье = ОтборСтатьи;

            статьиОтбора = поСтатье is null || поСтатье.Всё
                ? null
                : база.Статьи.AsNoTracking()
                    .Where(с => с.Путь.StartsWith(поСтатье.Путь))
                    .Select(с => с.Ид)
                    .ToList();
        }

        if (статьиОтбора is not null)
        {
            // Operations are matched to articles through their splits, because the article is
            // recorded on the split.
            Сузить(база.Разбиения.AsNoTracking()
                .Where(р => статьиОтбора.Contains(р.СтатьяИд))
                .Select(р => р.ОперацияИд)
                .Distinct()
                .ToList());
        }

        var поПроекту = ОтборПроекта;

        if (поПроекту is { Всё: false })
        {
            var ветвь = база.Проекты.AsNoTracking()
                .Where(п => п.Путь.StartsWith(поПроекту.Путь))
                .Select(п => п.Ид)
                .ToList();

            // An operation counts for the project branch if the project is set on the operation
            // itself or on any of its splits. Duplicates between the two lists disappear in the
            // set.
            var операции = база.Операции.AsNoTracking()
                .Where(о => о.ПроектИд != null && ветвь.Contains(о.ПроектИд.Value))
                .Select(о => о.Ид)
                .ToList();

            операции.AddRange(база.Разбиения.AsNoTracking()
                .Where(р => р.ПроектИд != null && ветвь.Contains(р.ПроектИд.Value))
                .Select(р => р.ОперацияИд)
                .Distinct()
                .ToList());

            Сузить(операции);
        }

        // поСчёту is null when no account filter applies. Otherwise operations are matched through
        // their movements on those accounts.
        if (поСчёту is not null)
        {
            var поСчётуСписком = поСчёту.ToList();

            Сузить(база.Движения.AsNoTracking()
                .Where(д => поСчётуСписком.Contains(д.СчётИд))
                .Select(д => д.ОперацияИд)
                .Distinct()
                .ToList());
        }

        var текст = Поиск.Trim();

        if (текст.Length > 0)
        {
            Сузить(КандидатыПоиска(база, текст, счета, статьи, идыСтатей, путьСтатьи, проекты, магазины));
        }
        else
        {
            // When there is no search text, stale search data is cleared and the search does not
            // narrow the result.
            _данныеПоиска = null;
        }

        // The result is returned as a list, or null when no filter narrowed it.
        return итог?.ToList();
    }
}
