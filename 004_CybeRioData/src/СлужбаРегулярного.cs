using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>
/// Обнаружение регулярных серий: цепочек операций, лежащих по одной в каждом из нескольких подряд идущих
/// месяцев, с одного объекта (магазин или контакт) на одну статью. Результат — список с ожидаемой датой,
/// суммой и состоянием.
/// </summary>
public sealed class СлужбаРегулярного
{
    private readonly КонтекстБазы _база;

    /// <summary>Сколько месяцев подряд должна занимать серия как минимум.</summary>
    public const int МесяцевДляСерии = 3;
    /// <summary>Глубина поиска операций, в месяцах.</summary>
    public const int ГлубинаМесяцев = 18;
    /// <summary>Допуск по интервалу между соседними звеньями серии, в днях.</summary>
    public const int ИнтервалОт = 25;
    public const int ИнтервалДо = 36;
    /// <summary>Допуск по сумме вокруг медианной, в процентах.</summary>
    public const int РазбросСуммы = 10;

    public СлужбаРегулярного(КонтекстБазы база) => _база = база;

    /// <summary>
    /// Серии с разметкой: не меньше трёх месяцев подряд по одной операции, интервалы между ними в пределах
    /// от <see cref="ИнтервалОт"/> до <see cref="ИнтервалДо"/> дней. Сумма считается постоянной, если все суммы
    /// лежат в пределах <see cref="РазбросСуммы"/> процентов вокруг медианы.
    /// Исключены операции вне итогов, операции, уже записанные регулярным повторением, и серии статей,
    /// для которых есть активное повторение.
    /// Сортировка — по состоянию, затем по ожидаемой дате.
    /// </summary>
    public IReadOnlyList<СерияРегулярного> Найти(DateOnly сегодня)
    {
        // The window starts on the first day of the month ГлубинаМесяцев months before the current
        // one, so the current month is covered in full up to today.
        DateOnly с = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-ГлубинаМесяцев);
        var операции = _база.Операции.AsNoTracking()
            .Where(о => о.Подтверждена && о.ПовторениеИд == null && о.Дата >= с && о.Дата <= сегодня
                        && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход))
            .Select(о => new { о.Ид, о.Дата, о.Вид, о.МагазинИд, о.КонтактИд }).ToList();
        var внеИтогов = ВнеИтогов.Записи(_база, с, сегодня);
        if (внеИтогов.Count > 0) операции = операции.Where(о => !внеИтогов.Contains(о.Ид)).ToList();

        // Берутся только операции с одной строкой разбиения: она даёт статью и сумму.
        var иды = операции.Select(о => о.Ид).ToHashSet();
        // The join repeats the date and status filters so only rows inside the window are loaded.
        // An operation split across several articles is dropped entirely.
        var состав = _база.Разбиения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(x => x.о.Подтверждена && x.о.ПовторениеИд == null && x.о.Дата >= с && x.о.Дата <= сегодня)
            .Select(x => new { x.р.ОперацияИд, x.р.СтатьяИд, x.р.Сумма })
            .ToList()
            .Where(р => иды.Contains(р.ОперацияИд))
            .GroupBy(р => р.ОперацияИд)
            .Where(г => г.Count() == 1)
            .ToDictionary(г => г.Key, г => (г.First().СтатьяИд, г.First().Сумма));

        var записи = операции
            .Where(о => состав.ContainsKey(о.Ид))
            .Select(о => new Запись(о.Ид, о.Дата, о.Вид, о.МагазинИд, о.КонтактИд, состав[о.Ид].СтатьяИд, состав[о.Ид].Сумма))
            .ToList();

        var названияСтатей = _база.Статьи.AsNoTracking()
            .Select(с => new { с.Ид, с.Название }).ToDictionary(с => с.Ид, с => с.Название);
        var названияМагазинов = _база.Магазины.AsNoTracking()
            .Select(м => new { м.Ид, м.Название }).ToDictionary(м => м.Ид, м => м.Название);
        var названияКонтактов = _база.Контакты.AsNoTracking()
            .Select(к => new { к.Ид, к.Название }).ToDictionary(к => к.Ид, к => к.Название);
        // Статьи, для которых уже есть активное повторение: их серии не показываются.
        var покрытыеРегулярнымПовторением = _база.Повторения.AsNoTracking()
            .Where(п => п.Активно && п.СтатьяИд != null)
            .Select(п => new { п.Вид, п.СтатьяИд })
            .ToList()
            .Select(п => КлючСтатьи(п.Вид, п.СтатьяИд!.Value))
            .ToHashSet();

        var списком = new List<СерияРегулярного>();
        // Grouping uses the store, else the contact, else "-", so an operation that has both is
        // grouped under its store.
        foreach (var группа in записи.GroupBy(з => Ключ(з.Вид, з.МагазинИд, з.КонтактИд, з.СтатьяИд)))
        {
            var первая = группа.First();
            string название = (первая.МагазинИд != null && названияМагазинов.TryGetValue(первая.МагазинИд.Value, out var м)
                ? м
                : первая.КонтактИд != null && названияКонтактов.TryGetValue(первая.КонтактИд.Value, out var к)
                    ? к : названияСтатей.GetValueOrDefault(первая.СтатьяИд, "—"))
                + ((первая.МагазинИд != null || первая.КонтактИд != null)
                    ? " · " + названияСтатей.GetValueOrDefault(первая.СтатьяИд, "—")
                    : "");

            var серия = СобратьСерию(группа.ToList(), сегодня);
            if (серия == null) continue;

            // Серию, которую уже обслуживает регулярное повторение, не показывать.
            if (покрытыеРегулярнымПовторением.Contains(КлючСтатьи(первая.Вид, первая.СтатьяИд))) continue;

            var (звенья, обычная, постояннаяСумма, днемесяца, ожидаемая, состояние) = серия.Value;
            списком.Add(new СерияРегулярного(
                группа.Key, первая.Вид, название, первая.СтатьяИд, первая.МагазинИд, первая.КонтактИд,
                звенья, обычная, постояннаяСумма, днемесяца, ожидаемая, состояние));
        }
        return списком.OrderBy(с => с.Состояние).ThenBy(с => с.ОжидаемаяДата).ToList();
    }

    private sealed record Запись(
        Guid Ид, DateOnly Дата, ВидОперации Вид, Guid? МагазинИд, Guid? КонтактИд, Guid СтатьяИд, long Сумма);

    private static string КлючСтатьи(ВидОперации вид, Guid статья)
        => $"{(вид == ВидОперации.Доход ? "д" : "р")}|{статья:N}";

    private static string Ключ(ВидОперации вид, Guid? магазин, Guid? контакт, Guid статья)
        => $"{(вид == ВидОперации.Доход ? "д" : "р")}|{магазин?.ToString("N") ?? контакт?.ToString("N") ?? "-"}|{статья:N}";

    /// <summary>
    /// Собирает серию из последовательных месяцев с конца записей: по одной операции на месяц, с интервалом
    /// в допуске. null — когда не набрался минимум из трёх звеньев.
    /// </summary>
    private static (IReadOnlyList<ЗвеноСерии> звенья, long обычная, bool постояннаяСумма, int днемесяца, DateOnly ожидаемая, СостояниеСерии состояние)? СобратьСерию(
        List<Запись> записи, DateOnly сегодня)
    {
        // Месяцы с записями, по возрастанию; серия идёт с конца подряд.
        var месяцы = записи
            .GroupBy(з => (з.Дата.Year, з.Дата.Month))
            .OrderBy(г => г.Key).ToList();
        var звенья = new List<Запись>();
        for (int i = месяцы.Count - 1; i >= 0; i--)
        {
            var месяц = месяцы[i];
            // The walk runs from the newest month backwards and stops at the first month holding
            // more than one operation. A month with no operation breaks the chain through the
            // interval check instead, since the gap then exceeds ИнтервалДо.
            if (месяц.Count() != 1) break;
            var з = месяц.First();
            if (звенья.Count > 0)
            {
                // The last link added is the later one, so this difference is never negative.
                int между = звенья[^1].Дата.DayNumber - з.Дата.DayNumber;
                if (между is < ИнтервалОт or > ИнтервалДо) break;
            }
            звенья.Add(з);
        }
        if (звенья.Count < МесяцевДляСерии) return null;
        // The links are now oldest first, so the Zip intervals below are positive and [^1] is the
        // most recent link.
        звенья.Reverse();

        var суммы = звенья.Select(з => (decimal)Math.Abs(з.Сумма)).ToList();
        long обычная = (long)Math.Round(СлужбаПрогноза.Медиана(суммы));
        // This compares in whole amounts without division. With a median of 1000, amounts from 900
        // to 1100 count as constant. A zero median never counts as constant.
        bool постояннаяСумма = обычная > 0 && суммы.All(с => Math.Abs(с - обычная) * 100 <= обычная * РазбросСуммы);

        int интервал = (int)Math.Round(СлужбаПрогноза.Медиана(звенья.Zip(звенья.Skip(1), (а, б) => (decimal)(б.Дата.DayNumber - а.Дата.DayNumber)).ToList()));
        int днемесяца = (int)Math.Round(СлужбаПрогноза.Медиана(звенья.Select(з => (decimal)з.Дата.Day).ToList()));
        var последняя = звенья[^1].Дата;
        var ожидаемая = последняя.AddDays(интервал);

        // Допуск по сроку — доля от интервала, не меньше пяти дней.
        int допуск = Math.Max(5, интервал / 5);
        // Late once today passes the expected date plus the tolerance; missed once it passes a
        // whole further interval beyond that. With an interval of 30 days the tolerance is 6, so a
        // series due on day D is late after D+6 and missed after D+36.
        var состояние = сегодня.DayNumber > ожидаемая.AddDays(интервал).DayNumber + допуск ? СостояниеСерии.Пропущена
            : сегодня.DayNumber > ожидаемая.DayNumber + допуск ? СостояниеСерии.Задержана
            : СостояниеСерии.Идёт;

        var структуры = звенья
            .Select(з => new ЗвеноСерии(з.Дата, Math.Abs(з.Сумма), з.Ид)).ToList();
        return (структуры, обычная, постояннаяСумма, днемесяца, ожидаемая, состояние);
    }
}
