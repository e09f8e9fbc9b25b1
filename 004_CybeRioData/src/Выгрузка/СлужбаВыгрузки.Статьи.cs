/*
 * Builds the expense and income article sheets of the export workbook. Confirmed expense and
 * income operations are joined to their split lines and filtered by the #неучитывать mark. Each
 * remaining line is converted into the base unit for its record date and added to a per-article,
 * per-year sum, with refunds on expense articles subtracted. The collected state goes to
 * ArticleRowWriter, which writes rows from each root article of the sheet's type, and the per-year
 * arrays returned for the roots make up the total row. The other members are small helpers:
 * null-aware earlier and later dates, a word for an account kind, a Russian culture and a map of
 * account base values.
 */
using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
    /// <summary>Листы статей расходов и доходов. По каждой статье: суммы по годам в базовой единице,
    /// сколько записей и когда была последняя. Внизу итог по корневым статьям и пояснение.</summary>
    public void Статьи(КнигаXlsx книга, DateOnly сегодня)
    {
        СлужбаКурсов курсы = new(database);
        ЕдиницаУчёта? базовая = курсы.Базовая;
        // With no base unit the sums are rounded to 2 decimal places.
        int знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
        // This text goes into the footnote. The unit's symbol is preferred, its code is used when
        // the symbol is empty, and a generic phrase is used when there is no base unit.
        string единица = базовая == null ? "базовой единице" : (базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код);

        List<Статья> все = database.Статьи.AsNoTracking().ToList();
        // Maps each record Id to its unit over the whole date range. A record missing from this
        // map still counts as a record but adds nothing to the sums.
        Dictionary<Guid, Guid> единицаЗаписи = ЕдиницаЗаписи.За(database, DateOnly.MinValue, DateOnly.MaxValue);

        //  Только подтверждённые расходы и доходы. Сумма берётся по строке разбиения, а не по операции целиком.
        //  Записи с #неучитывать не входят никуда.
        IQueryable<СтрокаРазбиения> строки = database.Разбиения.AsNoTracking();
        IQueryable<Операция> операции = database.Операции.AsNoTracking();
        var подтверждённые = from с in строки
                             join о in операции on с.ОперацияИд equals о.Ид
                             where о.Подтверждена && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                             select new { о.Ид, о.Вид, с.СтатьяИд, с.Сумма, о.Дата, о.Примечание, ПримечаниеСтроки = с.Примечание };
        //  Возврат по расходной статье идёт минусом.
        HashSet<Guid> расходные = Возврат.РасходныеСтатьи(database);

        Dictionary<(Guid статья, int год), decimal> суммы = [];
        Dictionary<Guid, HashSet<Guid>> записи = [];
        Dictionary<Guid, DateOnly> последняя = [];
        // Both ends start at today's year, so the year columns always include the current year,
        // even when there are no records.
        int первый = сегодня.Year, последний = сегодня.Year;

        foreach (var трата in подтверждённые.ToList())
        {
            // Excluded lines are skipped before anything is counted, so they affect neither the
            // record count, the last date nor the year range.
            if (НеУчитывать.Строка(трата.Примечание, трата.ПримечаниеСтроки)) { continue; }
            // Operation Ids are kept as a set, so an operation split into several lines under the
            // same article counts as one record.
            if (!записи.TryGetValue(трата.СтатьяИд, out HashSet<Guid>? множество)) { записи[трата.СтатьяИд] = множество = []; }
            множество.Add(трата.Ид);
            if (!последняя.TryGetValue(трата.СтатьяИд, out DateOnly дата) || трата.Дата > дата) { последняя[трата.СтатьяИд] = трата.Дата; }
            первый = Math.Min(первый, трата.Дата.Year);
            последний = Math.Max(последний, трата.Дата.Year);
            // The record count, last date and year range are already updated here. Only the sum is
            // skipped when the record has no unit or cannot be converted.
            if (!единицаЗаписи.TryGetValue(трата.Ид, out Guid единицаИд)) { continue; }
            if (курсы.ВБазовой(трата.Сумма, единицаИд, трата.Дата) is not decimal суммаВЕдинице) { continue; }
            // A refund of 300 under an expense article lowers that article's sum for that year by
            // 300.
            суммы[(трата.СтатьяИд, трата.Дата.Year)] = суммы.GetValueOrDefault((трата.СтатьяИд, трата.Дата.Year)) + (Возврат.Это(трата.Вид, трата.СтатьяИд, расходные) ? -суммаВЕдинице : суммаВЕдинице);
        }

        // For example, first = 2021 and last = 2024 give four year columns, 2021 through 2024.
        int[] годы = [.. Enumerable.Range(первый, последний - первый + 1)];
        ILookup<Guid?, Статья> поРодителю = все.ToLookup(с => с.РодительИд);
        Dictionary<Guid, Статья> поИд = все.ToDictionary(с => с.Ид);

        var состояние = new ExportState { годы = годы, суммы = суммы, записи = записи, последняя = последняя, поРодителю = поРодителю, поИд = поИд, знаков = знаков };
        ТипСтатьи[] типы = [ТипСтатьи.Расход, ТипСтатьи.Доход];
        for (int ix = 0; ix < типы.Length; ix++)
        {
            ТипСтатьи тип = типы[ix];
            КнигаXlsx.Лист лист = книга.ДобавитьЛист(тип == ТипСтатьи.Расход ? "Статьи расходов" : "Статьи доходов")
                .Ширина(1, 36).Ширина(2, 44).Закрепить(1);
            for (int k = 0; k < годы.Length; k++) { лист.Ширина(3 + k, 13); }
            // With n year columns, years sit in columns 3..2+n, followed by the total, the record
            // count, the last date and the archived flag.
            лист.Ширина(3 + годы.Length, 13).Ширина(4 + годы.Length, 9).Ширина(5 + годы.Length, 12).Ширина(6 + годы.Length, 10);

            List<object> шапка = ["Статья", "Путь"];
            шапка.AddRange(годы.Select(г => (object)г.ToString()));
            шапка.AddRange(["Всего", "Записей", "Последняя запись", "Архивная"]);
            лист.Строка(true, [.. шапка]);
            var писатель = new ArticleRowWriter { тип = тип, State = состояние }; var ручка = new SheetHandle { лист = лист };

            decimal[] итоги = new decimal[годы.Length];
            // Root articles are the ones with a null parent, ordered by Порядок and then by name.
            foreach (Статья корень in поРодителю[null].Where(с => с.Тип == тип).OrderBy(х => х.Порядок).ThenBy(х => х.Название))
            {
                decimal[] поГодам = писатель.BuildArticleRows(корень, 0, ref ручка).Item1;
                for (int k = 0; k < годы.Length; k++) { итоги[k] += поГодам[k]; }
            }

            // The null leaves the path cell of the total row empty.
            List<object> итог = ["Всего", null];
            итог.AddRange(итоги.Select(значение => (object)Целых(значение, знаков)));
            итог.Add(Целых(итоги.Sum(), знаков));
            лист.Строка(true, [.. итог]);

            лист.Строка();
            лист.Строка($"Суммы в {единица} по курсу на день записи; у папки — вместе с вложенными статьями. Возврат покупки — минусом " +
                        "по своей статье; записи с #неучитывать не входят. Запланированное не учтено. "
                        + "Пустые статьи показаны тоже — по ним видно, что можно убрать.");
        }
    }

    private static string ВидСчётаСловом(ВидСчёта вид) => вид switch
    {
        ВидСчёта.Деньги => "Деньги",
        ВидСчёта.Вложение => "Вложение",
        ВидСчёта.Имущество => "Имущество",
        ВидСчёта.Долг => "Долг",
        _ => вид.ToString(),
    };

    /// <summary>
    /// A null date counts as absent, so the other date is returned. Two nulls give null.
    /// </summary>
    private static DateOnly? Меньшая(DateOnly? а, DateOnly? б)
    {
        if (а is null) { return б; }
        if (б is null) { return а; }
        return а < б ? а : б;
    }

    private static DateOnly? Большая(DateOnly? а, DateOnly? б)
    {
        if (а is null) { return б; }
        if (б is null) { return а; }
        return а > б ? а : б;
    }

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Keys are account Ids, and ToDictionary throws if two accounts share an Id. Values may be
    /// null.
    /// </summary>
    internal static Dictionary<Guid, long?> MapShareBaseValues(СрезКапитала срез)
        => срез.Счета.ToDictionary(д => д.Ид, д => д.ВБазовой);
}
