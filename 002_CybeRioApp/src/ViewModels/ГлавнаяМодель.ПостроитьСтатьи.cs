/*
 * Builds the flat, indented list of category rows for the filter panel, each row showing the
 * category's total over the chosen period. Confirmed operation splits are summed per category,
 * then added into every ancestor branch by walking the slash-separated path. Any branch touching
 * an operation that moves a non-base unit is shown as "–" instead of a sum. Rows are emitted
 * depth-first from the roots, so each child follows its parent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Модель главного окна: список операций, отбор, сводка.</summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>
    /// With categories shown together, expenses come first, then a synthetic "Все доходы" row with
    /// no Ид, then the income categories.
    /// </summary>
    private List<СтрокаОтбораСтатьи> ПостроитьСтатьи(КонтекстБазы база, СлужбаКурсов курсы)
    {
        if (!СтатьиВместе)
        {
            return ПостроитьСтатьиТипа(база, ТипСтатей, курсы);
        }

        var все = new СтрокаОтбораСтатьи(null, string.Empty, "Все доходы", default, false, string.Empty,
            Кисть(null), null, false, false, ТипСтатьи.Доход);
        // The expense pass must run before the income pass, because the income pass folds its
        // archive flag into the one the expense pass set.
        return [.. ПостроитьСтатьиТипа(база, ТипСтатьи.Расход, курсы), все,
            .. ПостроитьСтатьиТипа(база, ТипСтатьи.Доход, курсы)];
    }

    private List<СтрокаОтбораСтатьи> ПостроитьСтатьиТипа(КонтекстБазы база, ТипСтатьи типСтатей, СлужбаКурсов курсыСтатей)
    {
        var граница = НижняяГраница;
        // Looking ahead caps the period at today; otherwise the date filter's end is used, or no
        // upper limit at all.
        var верх = ГруппаВперёд
            ? DateOnly.FromDateTime(DateTime.Today)
            : (ОтборДат?.По ?? DateOnly.MaxValue);
        var статьи = база.Статьи.AsNoTracking().Where(с => с.Тип == типСтатей).ToList();
        var цветаПанели = Настройки.ПодкраскаСтрок.Включена(база) ? Настройки.ПодкраскаСтрок.ЦветаСтатей(статьи) : null;
        var архивная = статьи.Any(с => с.Архивная);
        // In combined mode the income pass ORs its flag with the expense result, so archived
        // categories of either type keep the flag set.
        _естьАрхивныеСтатьи = СтатьиВместе && типСтатей == ТипСтатьи.Доход
            ? _естьАрхивныеСтатьи || архивная
            : архивная;

        var путьОтбора = ОтборСтатьи is { Всё: false }
            ? статьи.FirstOrDefault(с => с.Ид == ОтборСтатьи.Ид)?.Путь
            : null;
        var видЗаписей = типСтатей == ТипСтатьи.Расход ? ВидОперации.Расход : ВидОперации.Доход;
        var разбиения = база.Разбиения.AsNoTracking();
        var движения = база.Движения.AsNoTracking();
        var операции = база.Операции.AsNoTracking();
        // Expense categories also take income splits with their sign flipped, so refunds net out:
        // a 500 expense and a 200 income on one category give 300.
        var создания = разбиения.Join(операции, р => р.ОперацияИд, оп => оп.Ид,
            (р, оп) => new { р, оп })
            .Where(_ => _.оп.Дата >= граница && _.оп.Дата <= верх && _.оп.Подтверждена
                        && (_.оп.Вид == видЗаписей
                            || (видЗаписей == ВидОперации.Расход && _.оп.Вид == ВидОперации.Доход)))
            .Select(_ => new
            {
                СтатьяИд = _.р.СтатьяИд,
                Сумма = _.оп.Вид == видЗаписей ? _.р.Сумма : -_.р.Сумма,
                ОперацияИд = _.р.ОперацияИд,
                Дата = _.оп.Дата
            })
            .ToList();
        var базоваяСтатей = ((Запись?)курсыСтатей.Базовая)?.Ид;
        // Maps each operation with a movement in a non-base unit to the first such unit. With no
        // base unit, nothing counts as foreign.
        var единицаЗаписиСтатей = базоваяСтатей is null
            ? new Dictionary<Guid, Guid>()
            : движения.Join(операции, д => д.ОперацияИд, оп => оп.Ид,
                    (д, оп) => new { д, оп })
                .Where(_ => _.оп.Дата >= граница && _.оп.Дата <= верх && _.д.ЕдиницаИд != базоваяСтатей)
                .Select(_ => new { ОперацияИд = _.д.ОперацияИд, ЕдиницаИд = _.д.ЕдиницаИд })
                .ToList()
                .GroupBy(д => д.ОперацияИд)
                .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        var суммыПрямых = создания.GroupBy(к => к.СтатьяИд)
            .ToDictionary(г => г.Key, г => г.Sum(к => к.Сумма));
        var статьиСИностраннойЗаписью = создания.Where(к => единицаЗаписиСтатей.ContainsKey(к.ОперацияИд))
            .Select(к => к.СтатьяИд)
            .ToHashSet();
        // Ordinal comparison keeps path keys exact, with no culture-specific matching.
        var суммыВетвей = new Dictionary<string, long>(StringComparer.Ordinal);
        var ветвиСЧужим = new HashSet<string>(StringComparer.Ordinal);
        foreach (var статья in статьи)
        {
            if (string.IsNullOrEmpty(статья.Путь))
            {
                continue;
            }

            var сумма = суммыПрямых.GetValueOrDefault(статья.Ид);
            var чужая = статьиСИностраннойЗаписью.Contains(статья.Ид);
            var ветви = new List<string>();
            // The search starts at index 1 to skip a leading slash. Each later slash ends a branch
            // prefix, so "/Еда/Кафе/" gives "/Еда/" and "/Еда/Кафе/".
            var индекс = статья.Путь.IndexOf('/', 1);
            while (индекс >= 0)
            {
                ветви.Add(статья.Путь[..(индекс + 1)]);
                индекс = статья.Путь.IndexOf('/', индекс + 1);
            }

            // A path without a trailing slash, such as "/Еда/Кафе", gets its full path added as
            // the last branch. This way the category's own key always exists.
            if (ветви.Count == 0 || ветви[^1] != статья.Путь)
            {
                ветви.Add(статья.Путь);
            }

            foreach (var ветвь in ветви)
            {
                // Each ancestor branch takes the category's direct sum, so a parent's total
                // includes all its descendants.
                суммыВетвей[ветвь] = суммыВетвей.GetValueOrDefault(ветвь) + сумма;
                if (чужая)
                {
                    ветвиСЧужим.Add(ветвь);
                }
            }
        }

        var детиСтатей = статьи.ToLookup(с => с.РодительИд);

        var строки = new List<СтрокаОтбораСтатьи>();

        void добавить(Guid? родительИд)
        {
            var дети = детиСтатей[родительИд].ToList();
            for (var индекс = 0; индекс < дети.Count; индекс++)
            {
                var статья = дети[индекс];
                // Depth is the segment count minus one. "/Еда/Кафе/" has two segments, so depth is
                // 1 and the indent is 12.
                var глубина = string.IsNullOrEmpty(статья.Путь)
                    ? 0
                    : статья.Путь.Split('/', StringSplitOptions.RemoveEmptyEntries).Length - 1;
                // A category with an empty path finds no branch entry and shows 0.
                var сумма = ветвиСЧужим.Contains(статья.Путь)
                    ? (long?)null
                    : суммыВетвей.GetValueOrDefault(статья.Путь);
                string суммаТекст;
                if (сумма is null)
                {
                    суммаТекст = "–";
                }
                else
                {
                    // A branch without foreign entries holds amounts in the base unit.
                    суммаТекст = Деньги.Показать(сумма.Value, курсыСтатей.Базовая?.ЗнаковПослеЗапятой ?? 2);
                }

                строки.Add(new СтрокаОтбораСтатьи(статья.Ид, статья.Путь, статья.Название,
                    new Avalonia.Thickness(глубина * 12, 0, 0, 0),
                    детиСтатей[статья.Ид].Any(), суммаТекст,
                    Кисть(цветаПанели?.GetValueOrDefault(статья.Ид)),
                    Значки.Найти(Значки.Статьи, статья.Значок),
                    Архивная: статья.Архивная));
                // Recursing right after adding a row places its children directly beneath it.
                добавить(статья.Ид);
            }
        }
        // Roots are the categories whose parent Ид is null.
        добавить(null);

        return строки;
    }
}
