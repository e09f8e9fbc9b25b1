/*
 * Builds a monthly trend map from confirmed expense and income operations. Each non-income article
 * is collapsed into a unit, split rows are filtered and converted to the base currency, and the
 * results are summed into month arrays. There are series per unit, per listed meaning, for all
 * other meanings, and one over every row, plus the earliest spending day per unit and month. The
 * month axis starts at the earliest remaining row and ends at the current month.
 */
namespace CybeRio.Data;

using CybeRio.Core;
using CybeRio.Core.Сущности;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// Строит карту тренда из истории подтверждённых операций. Статьи схлопываются в единицы: ветка
/// «кучи» целиком, иначе статья второго уровня сверху иерархии. Суммы приводятся к базовой валюте
/// и раскладываются по месяцам, отдельно по «своим» смыслам и по прочим.
/// </summary>
public sealed class СлужбаПогоды
{
    private readonly КонтекстБазы _база;
    private readonly DateOnly _сегодня;

    public СлужбаПогоды(КонтекстБазы база, DateOnly сегодня)
    {
        _база = база;
        _сегодня = сегодня;
    }

    public КартаПогоды Построить()
    {
        var курсы = new СлужбаКурсов(_база);
        var смыслы = new СлужбаСмыслов(_база);
        var список = смыслы.Список();
        var свои = список.Select(с => с.Ид).ToHashSet();
        var смыслСтатьи = смыслы.СмыслыСтатей();

        var статьи = _база.Статьи.AsNoTracking().Where(х => х.Тип != ТипСтатьи.Доход)
            .Select(х => new { х.Ид, х.РодительИд, х.Название })
            .ToList().ToDictionary(х => х.Ид);

        // Walks from the article up through its parents and returns the chain ordered from the
        // article to its topmost known ancestor. It stops when a parent is missing or not among
        // the loaded non-income articles, and the cap of 64 entries ends the loop on cyclic parent
        // links.
        System.Collections.Generic.List<Guid> стрелка(Guid ид)
        {
            var цепь = new System.Collections.Generic.List<Guid> { ид };
            while(цепь.Count < 64 && статьи.TryGetValue(цепь[^1], out var х) && х.РодительИд is { } про
                && статьи.ContainsKey(про)) цепь.Add(про);
            return цепь;
        }
        // Gives the names from the top ancestor down to the article, joined with slashes.
        string путь(Guid ид) => string.Join("/", стрелка(ид).AsEnumerable().Reverse().Select(и => статьи[и].Название));

        var куч = СлужбаСмыслов.ВеткиКуч;
        var верх = new System.Collections.Generic.Dictionary<Guid, Guid>();
        foreach(var ид in статьи.Keys)
        {
            var цепь = стрелка(ид);
            var выше = цепь[^1];
            // A heap branch collapses entirely into its top article. Otherwise the unit is the
            // child of the top: a chain of C, B, A with A not a heap gives B. Chains of one or two
            // entries stay as the article itself.
            верх[ид] = куч.Contains(статьи[выше].Название, StringComparer.CurrentCultureIgnoreCase) ? выше
                : цепь.Count >= 3 ? цепь[^2] : ид;
        }

        var единицы = ЕдиницаЗаписи.За(_база, СлужбаСмыслов.Правдоподобно, _сегодня);
        var вне = ВнеИтогов.Записи(_база, СлужбаСмыслов.Правдоподобно, _сегодня);
        // Date, kind and confirmation are filtered in the query. The remaining conditions (known
        // article, unit record, exclusion set, note markers) are checked in memory after ToList.
        var строки = _база.Разбиения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена && х.о.Дата >= СлужбаСмыслов.Правдоподобно
                && х.о.Дата <= _сегодня && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход))
            .Select(х => new { х.о.Ид, х.о.Дата, х.о.Вид, х.р.СтатьяИд, х.р.Сумма, х.р.СмыслИд, х.о.Примечание,
                ПримечаниеСтроки = х.р.Примечание })
            .ToList()
            .Where(х => статьи.ContainsKey(х.СтатьяИд) && единицы.ContainsKey(х.Ид) && !вне.Contains(х.Ид)
                && !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки))
            .ToList();

        // With no rows, the map has zero months and empty series, anchored at the current month.
        if(строки.Count == 0)
            return new КартаПогоды(_сегодня, _сегодня.Year, _сегодня.Month, 0, [], new(), [], new(), [], new(), список);
        var начало = строки.Min(х => х.Дата);
        var р = начало.Year;
        var м = начало.Month;
        // Inclusive month count. A start in month 11 and a current month of 2 in the next year
        // gives 12 - 9 + 1 = 4.
        var n = (_сегодня.Year - р) * 12 + (_сегодня.Month - м) + 1;
        var по = new System.Collections.Generic.Dictionary<Guid, long[]>();
        var свой = new System.Collections.Generic.Dictionary<Guid, long[]>();
        var прочие = new long[n];
        var свои_ = new long[n];
        var день = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.Dictionary<int, int>>();
        foreach(var х in строки)
        {
            if(!единицы.TryGetValue(х.Ид, out var ванна)) continue;
            if(курсы.ВБазовой(х.Сумма, ванна, х.Дата) is not { } ска) continue;
            // Income is negated so that it offsets spending in the same unit and month.
            var другая = (long)Math.Round(х.Вид == ВидОперации.Доход ? -ска : ска);
            // Always in the range 0 to n - 1, because every row lies between the start month and
            // today.
            var месяц = (х.Дата.Year - р) * 12 + (х.Дата.Month - м);
            var куда = верх[х.СтатьяИд];
            if(!по.TryGetValue(куда, out var ряд)) по[куда] = ряд = new long[n];
            ряд[месяц] += другая;
            // This series receives every converted row, whatever its meaning.
            свои_[месяц] += другая;
            // The row's own meaning takes precedence over the article's meaning. A row whose
            // meaning is null or not in the list is counted as other.
            if((х.СмыслИд ?? смыслСтатьи.GetValueOrDefault(х.СтатьяИд)) is { } ид && свои.Contains(ид))
            {
                if(!свой.TryGetValue(ид, out var рядСвой)) свой[ид] = рядСвой = new long[n];
                рядСвой[месяц] += другая;
            }
            else прочие[месяц] += другая;
            // Для расходов по единице запоминается самый ранний день месяца.
            if(другая > 0)
            {
                if(!день.TryGetValue(куда, out var дни)) день[куда] = дни = new();
                // Keeps the smallest day seen for this unit and month.
                дни[месяц] = дни.TryGetValue(месяц, out var был) ? Math.Min(был, х.Дата.Day) : х.Дата.Day;
            }
        }
        // Only units that received at least one row appear here. Each is flagged as a heap when
        // its top ancestor's name matches a heap branch, and the list is sorted by name path.
        var единицы_ = по.Keys.Select(е => new ЕдиницаПогоды(е, статьи[е].Название, путь(е),
            смыслСтатьи.GetValueOrDefault(е), куч.Contains(статьи[стрелка(е)[^1]].Название,
                StringComparer.CurrentCultureIgnoreCase)))
            .OrderBy(е => е.ПутьИмён, StringComparer.CurrentCulture).ToList();
        return new КартаПогоды(_сегодня, р, м, n, единицы_, по, свои_, свой, прочие, день, список);
    }
}
