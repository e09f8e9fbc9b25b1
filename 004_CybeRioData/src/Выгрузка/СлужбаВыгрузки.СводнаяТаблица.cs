/*
 * Builds a pivot-table sheet of confirmed income and expense splits in a date range and adds it to
 * the workbook. Lookup dictionaries for articles, accounts, projects, shops, contacts and
 * participants are loaded first. Each split is then joined to its operation and gets the account
 * and unit of that operation's movement. Each split that converts to the base currency is rounded
 * and appended as one value to each of twelve fields, so the n-th entry of every field describes
 * the same split. Row, value and filter roles are then assigned by field index.
 */
using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
    /// <summary>
    /// Сводная по подтверждённым операциям: участники и статьи по строкам, годы, месяцы,
    /// проекты и счета в фильтрах, приход/расход/баланс в значениях.
    /// </summary>
    public void СводнаяТаблица(
        КнигаXlsx книга, DateOnly с, DateOnly по)
    {
        var курсы = new СлужбаКурсов(database);
        // Falls back to two decimal places when there is no base currency.
        int знакиБазы = курсы.Базовая?.ЗнаковПослеЗапятой ?? 2;
        var статьи = database.Статьи.AsNoTracking().ToList()
            .ToDictionary(х => х.Ид);
        var счета = database.Счета.AsNoTracking()
            .ToDictionary(х => х.Ид, х => х.Название);
        var размерности = database.Проекты.AsNoTracking()
            .ToDictionary(х => х.Ид, х => х.Название);
        var магазины = database.Магазины.AsNoTracking()
            .ToDictionary(х => х.Ид, х => х.Название);
        var места = database.Контакты.AsNoTracking()
            .ToDictionary(х => х.Ид, х => х.Название);
        var участники = database.Участники.AsNoTracking()
            .ToDictionary(у => у.Ид, у => у.Название);

        // Maps each income or expense operation in the range to its first movement, which supplies
        // the account and currency unit; unlike the split query below, it does not check
        // confirmation.
        var движенияЗаписей = database.Движения.AsNoTracking()
            .Join(database.Операции.AsNoTracking(),
                д => д.ОперацияИд, о => о.Ид,
                (д, о) => new { д, о })
            .Where(h => h.о.Дата >= с && h.о.Дата <= по
                     && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход))
            .Select(h => new { h.д.ОперацияИд, h.д.ЕдиницаИд, h.д.СчётИд })
            .AsEnumerable()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First());

        // Splits are read in date and in-day order, and those whose article is not in the loaded
        // set are dropped.
        var разбиения = database.Разбиения.AsNoTracking()
            .Join(database.Операции.AsNoTracking(),
                р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Дата >= с && h.о.Дата <= по && h.о.Подтверждена
                     && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход))
            .OrderBy(h => h.о.Дата).ThenBy(h => h.о.ПорядокВДне)
            .Select(h => new
            {
                h.о.Ид, h.о.Вид, h.о.Дата, h.о.УчастникИд, h.о.МагазинИд,
                h.о.КонтактИд, ПроектОперации = h.о.ПроектИд,
                h.р.СтатьяИд, ПроектСтроки = h.р.ПроектИд, h.р.Сумма
            })
            .AsEnumerable()
            .Where(ст => статьи.ContainsKey(ст.СтатьяИд))
            .Select(ст =>
            {
                // An operation without a movement gets empty account and unit ids here.
                var (счётИд, единица) = движенияЗаписей.TryGetValue(ст.Ид, out var д)
                    ? (д.СчётИд, д.ЕдиницаИд) : (Guid.Empty, Guid.Empty);
                return new { ст.Вид, ст.Дата, ст.УчастникИд, ст.МагазинИд,
                             ст.КонтактИд, ст.ПроектОперации, ст.СтатьяИд, ст.ПроектСтроки, ст.Сумма,
                             СчётИд = счётИд, ЕдиницаИд = единица };
            })
            .ToList();

        // These are indices into измерения: participant, article group and article become rows,
        // the three amounts become values, and year, month, project and account become filters;
        // place and date get no role.
        var статьяи = new int[] { 0, 1, 2 };
        var значения = new int[] { 9, 10, 11 };
        var фильтры = new int[] { 3, 4, 5, 6 };

        var лист = new СводнаяXlsx();
        string[] измерения = { "Участник", "Группа статей", "Статья", "Год", "Месяц",
            "Проект", "Счёт", "Место", "Дата", "Приход", "Расход", "Баланс" };
        // The nine descriptive fields are flagged true and the three numeric amount fields false.
        bool[] наборы = { true, true, true, true, true, true, true, true, true,
            false, false, false };
        for (int и = 0; и < измерения.Length; и++)
            лист.Поля.Add(new СводнаяXlsx.Поле(измерения[и], наборы[и], []));

        foreach (var р in разбиения)
        {
            if (!статьи.TryGetValue(р.СтатьяИд, out var статья)) continue;
            decimal? вБазовой = курсы.ВБазовой(р.Сумма, р.ЕдиницаИд, р.Дата);
            // Splits whose amount cannot be converted to the base currency are left out of every
            // field.
            if (вБазовой is null) continue;
            // The converted amount is divided by the base currency's scale factor and rounded to
            // its decimal places.
            decimal округлённая = Math.Round(вБазовой.Value / Деньги.Множитель(знакиБазы), знакиБазы);
            // Доход lines count as income and Расход lines as expense, so balance is income
            // minus expense.
            decimal приход = р.Вид == ВидОперации.Доход ? округлённая : 0m;
            decimal расход = р.Вид == ВидОперации.Расход ? округлённая : 0m;

            // A null id gives a placeholder label, while an id missing from its dictionary gives
            // "—". The split's own project overrides the operation's, and a shop overrides a
            // contact for the place.
            object[] значенияСтроки =
            {
                р.УчастникИд is { } у ? участники.GetValueOrDefault(у, "—") : "Не указан",
                new ExportFilter { статьи = статьи }.FindTopArticle(статья).Название,
                ПутьСтатьи(р.СтатьяИд, статьи),
                р.Дата.Year.ToString(CultureInfo.InvariantCulture),
                р.Дата.ToString("yyyy-MM", CultureInfo.InvariantCulture),
                (р.ПроектСтроки ?? р.ПроектОперации) is { } пр
                    ? размерности.GetValueOrDefault(пр, "—") : "Без проекта",
                счета.GetValueOrDefault(р.СчётИд, "—"),
                р.МагазинИд is { } мг ? магазины.GetValueOrDefault(мг, "—")
                    : р.КонтактИд is { } ко ? места.GetValueOrDefault(ко, "—") : "Без места",
                р.Дата.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                приход, расход, приход - расход
            };
            // Adding one value per field keeps all fields the same length, so the array above must
            // follow the order of измерения.
            for (int и = 0; и < значенияСтроки.Length; и++)
                лист.Поля[и].Значения.Add(значенияСтроки[и]);
        }

        // Field roles are set only after every field has been filled.
        лист.Строки.AddRange(статьяи);
        лист.Значения.AddRange(значения);
        лист.Фильтры.AddRange(фильтры);
        книга.ДобавитьСводную(лист);
    }
}
