/*
 * Writes report sheets into a КнигаXlsx workbook. Товары reads per-product figures from
 * СлужбаТоваров, writes one sheet with a row per product plus a totals row, then a second sheet
 * listing the period's goods movements. БалансПоМесяцам builds a yearly sheet month by month:
 * income and expense sections, a capital breakdown with a check row, and account balances at each
 * month end. It keeps its working data in a MonthlyBalanceState whose fields are filled before the
 * writer calls that follow them. Shared helpers turn minor-unit amounts into decimals and join
 * article names into " / " paths.
 */
using System.Data;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
    public void Товары(КнигаXlsx книга, DateOnly с, DateOnly по, string имяБазы)
    {
        GoodsLookup поиск = new();
        // The first unit flagged as base sets decimals and symbol; with no such unit, 2 decimals
        // and an empty symbol are used.
        ЕдиницаУчёта? базовая = database.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        int знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
        // An empty Символ falls back to the unit's Код.
        string символ = базовая == null ? string.Empty
            : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;

        СлужбаТоваров службаТоваров = new(database);
        // Non-archived products are always kept; archived ones only while they still have stock,
        // sales or purchases.
        List<СтрокаТовара> строки =
            [.. службаТоваров.Посчитать(с, по).Where(т => !т.Архивный
                || т.ОстатокШт != 0 || т.Продажи != 0 || т.Закупки != 0)];
        // Filled before the first BuildProductPath call below; ToDictionary would throw on a
        // repeated Ид.
        поиск.всеТовары = database.Товары.AsNoTracking()
            .Select(т => new ProductNode<Guid, string, Guid?>(т.Ид, т.Название, т.РодительИд))
            .ToDictionary(т => т.Ид);

        // The four rows written next (title, note, blank, header) sit above the frozen boundary.
        КнигаXlsx.Лист лист = книга.ДобавитьЛист("Товары").Закрепить(4)
            .Ширина(1, 30).Ширина(2, 24).Ширина(3, 10).Ширина(4, 12).Ширина(5, 12)
            .Ширина(6, 10).Ширина(7, 12).Ширина(8, 12).Ширина(9, 10).Ширина(10, 12)
            .Ширина(11, 12).Ширина(12, 12).Ширина(13, 9).Ширина(14, 12).Ширина(15, 12)
            .Ширина(16, 14).Ширина(17, 30).Ширина(18, 8).Ширина(19, 12).Ширина(20, 12);
        лист.Строка(жирный: true, $"Товары — {имяБазы}, отрезок с {с:dd.MM.yyyy} по {по:dd.MM.yyyy}, "
            + $"суммы в {символ}");
        лист.Строка("Остаток и «в товаре» — на конец отрезка; куплено, продано и заработано — за "
            + "отрезок. Стоило за штуку — средняя за всё время: закупки с затратами, делённые на "
            + "купленное. Заработано = выручка − удержано площадкой − себестоимость проданного и "
            + "списанного. В неделю — по последним восьми неделям. «По прайсу» — остаток × цена "
            + "продажи из карточки товара; в капитал не идёт.");
        лист.Строка();
        лист.Строка(true, "Товар", "Группа", "Остаток", "Стоило за шт", "В товаре",
            "Куплено", "Закупки", "Затраты", "Продано", "Выручка", "Удержано", "Заработано",
            "Маржа %", "Последняя продажа", "В неделю", "Хватит недель", "Где лежит",
            "Единица", "Цена продажи", "По прайсу");
        // BuildProductPath runs twice per product, once as the sort key and once for the "Группа"
        // column; equal paths are ordered by name.
        foreach (СтрокаТовара т in строки.OrderBy(поиск.BuildProductPath).ThenBy(т => т.Название))
            лист.Строка(т.Название, поиск.BuildProductPath(т),
                т.ОстатокШт, Целых(т.СтоилоЗаШт, знаков), Целых(т.ВТоваре, знаков),
                т.КупленоШт, Целых(т.Закупки, знаков), Целых(т.Затраты, знаков),
                т.ПроданоШт, Целых(т.Продажи, знаков), Целых(т.Удержано, знаков),
                Целых(т.Заработано, знаков),
                т.Маржа == null ? null : Math.Round((decimal)т.Маржа.Value * 100, 1),
                т.ПоследняяПродажа,
                т.ПроданоЗаВосемьНедель > 0 ? Math.Round(т.ВНеделю, 2) : null,
                т.НедельХватит == null ? null : Math.Round((decimal)т.НедельХватит.Value, 1),
                string.Join("; ", т.ПоМестам.Select(м => $"{м.Место} {м.Остаток:#,0.###}")),
                т.Единица, т.ЦенаПродажи == null ? null : Целых(т.ЦенаПродажи.Value, знаков),
                т.ПоПрайсу == null ? null : Целых(т.ПоПрайсу.Value, знаков));

        ИтогТоваров итог = СлужбаТоваров.Итог(строки);
        // Quantity totals are shown only if every row uses the same unit, since adding different
        // units is meaningless; with no rows Count is 0, so the sums are 0.
        bool одна = строки.Select(т => т.Единица).Distinct().Count() <= 1;
        лист.Строка();
        // "В товаре", "Выручка", "Заработано" and "По прайсу" come from СлужбаТоваров.Итог, the
        // other money columns are summed straight from the rows; margin is Заработано·100/Продажи,
        // e.g. 250 of 1000 gives 25.0, and is null without sales to avoid dividing by zero.
        лист.Строка(true, "Итого", null,
            одна ? строки.Sum(т => т.ОстатокШт) : (decimal?)null, null,
            Целых(итог.ВТоваре, знаков), одна ? строки.Sum(т => т.КупленоШт) : (decimal?)null,
            Целых(строки.Sum(т => т.Закупки), знаков), Целых(строки.Sum(т => т.Затраты), знаков),
            одна ? строки.Sum(т => т.ПроданоШт) : (decimal?)null, Целых(итог.Продажи, знаков),
            Целых(строки.Sum(т => т.Удержано), знаков), Целых(итог.Заработано, знаков),
            итог.Продажи > 0 ? Math.Round(итог.Заработано * 100m / итог.Продажи, 1) : null,
            null, null, null, null, null, null, итог.ЕстьПрайс ? Целых(итог.ПоПрайсу, знаков) : null);

        КнигаXlsx.Лист движение = книга.ДобавитьЛист("Движение товара").Закрепить(1)
            .Ширина(1, 12).Ширина(2, 20).Ширина(3, 30).Ширина(4, 10).Ширина(5, 12)
            .Ширина(6, 18).Ширина(7, 18).Ширина(8, 18).Ширина(9, 30);
        движение.Строка(true, "Дата", "Что", "Товар", "Сколько", "Сумма", "Откуда", "Куда",
            "Кто", "Примечание");
        // A null product asks for movements of all goods; OrderBy is stable, so same-day entries
        // keep the service's order.
        foreach (СтрокаДвиженияТовара д in службаТоваров.Движение(null, с, по)
            .OrderBy(д => д.Дата))
            движение.Строка(д.Дата,
                (д.Что switch { ЧтоСТоваром.Закупка => "Закупка",
                    ЧтоСТоваром.Затраты => "Затраты на товар", ЧтоСТоваром.Продажа => "Продажа",
                    ЧтоСТоваром.Перемещение => "Перемещение", ЧтоСТоваром.Списание => "Списание",
                    ЧтоСТоваром.Удержание => "Удержано площадкой",
                    _ => "Пришло без денег" })
                + (д.План ? " (план)" : string.Empty),
                д.Товар, д.Количество == 0 ? null : д.Количество,
                д.Сумма == 0 ? null : Целых(д.Сумма, знаков), д.Откуда, д.Куда, д.Кто,
                д.Примечание);
    }

    /// <summary>
    /// Builds the path of ид below корень: walking up from A/B/C with корень A yields "B / C". If
    /// корень is not an ancestor the walk runs to the top and returns the full path.
    /// </summary>
    private static string ПутьВнутри(Guid ид, Guid корень, Dictionary<Guid, Статья> статьи)
    {
        // The root itself gets its own name with a marker; the indexer throws if корень is not in
        // статьи.
        if (ид == корень) return статьи[ид].Название + " (сама)";

        List<string> части = [];
        // Each step prepends the parent's name and stops at корень, at a missing parent or at the
        // top.
        for (Статья? т = статьи.GetValueOrDefault(ид); т != null
            && т.Ид != корень; т = т.РодительИд != null
            ? статьи.GetValueOrDefault(т.РодительИд.Value) : null)
            части.Insert(0, т.Название);
        return string.Join(" / ", части);
    }

    /// <summary>
    /// Full path from the top article down, e.g. "A / B / C"; an unknown ид gives an empty string.
    /// </summary>
    private static string ПутьСтатьи(Guid ид, Dictionary<Guid, Статья> статьи)
    {
        List<string> части = [];
        for (Статья? т = статьи.GetValueOrDefault(ид); т != null;
            т = т.РодительИд != null ? статьи.GetValueOrDefault(т.РодительИд.Value) : null)
            части.Insert(0, т.Название);
        return string.Join(" / ", части);
    }

    /// <summary>Деньги без округления — чтобы цена единицы не терялась знаком.</summary>
    private static decimal Целых(long минорных, Счёт? счёт) =>
        (decimal)минорных / Деньги.Множитель(счёт?.Единица?.ЗнаковПослеЗапятой ?? 2);

    /// <summary>
    /// Divides by the multiplier for знаков decimals and rounds to that many places, using
    /// Math.Round's default to-even rule for midpoints.
    /// </summary>
    private static decimal Целых(decimal минорных, int знаков) =>
        Math.Round(минорных / Деньги.Множитель(знаков), знаков);

    /// <summary>
    /// Same fallback as in Товары: empty without a unit, otherwise Символ, or Код when Символ is
    /// empty.
    /// </summary>
    private static string Символ(Счёт? счёт) => счёт?.Единица == null ? string.Empty
        : счёт.Единица.Символ.Length > 0 ? счёт.Единица.Символ : счёт.Единица.Код;

    /// <summary>Лист баланса по месяцам года: сальдо доходов и расходов, из чего сложился
    /// капитал и остатки на конец каждого месяца.</summary>
    public КнигаXlsx.Лист БалансПоМесяцам(КнигаXlsx книга, int год, string имяБазы,
        DateOnly сегодня)
    {
        MonthlyBalanceState состояние = new();
        состояние.капитал = new СлужбаКапитала(database);
        ЕдиницаУчёта? базовая = состояние.капитал.Курсы.Базовая;
        состояние.знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
        // Without a base unit the title reads "суммы в базовой единице".
        string символ = базовая == null ? "базовой единице" : базовая.Символ.Length > 0
            ? базовая.Символ : базовая.Код;

        // Границы месяцев: с 1-го по последний день.
        DateOnly начало = new(год, 1, 1);
        DateOnly концы = new(год, 12, 31);
        // For the current year the report ends on сегодня: later months are dropped and the last
        // kept month ends on сегодня instead of its last day.
        DateOnly конец = концы < сегодня ? концы : сегодня;
        состояние.месяцы = [];
        for (int м = 1; м <= 12; м++)
        {
            DateOnly с = new(год, м, 1);
            // If сегодня is before the year starts, no months are added at all.
            if (с > конец) break;
            // The day before next month's first day is the month's last day, whatever its length.
            DateOnly след = с.AddMonths(1), по = след.AddDays(-1);
            состояние.месяцы.Add((с, по > конец ? конец : по));
        }

        состояние.лист = книга.ДобавитьЛист($"Баланс {год}").Ширина(1, 42).Ширина(2, 14)
            .Закрепить(2);
        // Columns 3–15 hold the twelve months and the "За год" column.
        for (int к = 3; к <= 15; к++) состояние.лист.Ширина(к, 13);
        состояние.лист.Строка(жирный: true, $"Баланс по месяцам — {имяБазы}, {год} год, суммы в {символ}");
        List<object?> шапка = ["", "на начало года"];
        for (int м = 1; м <= 12; м++)
        {
            DateOnly с = new(год, м, 1);
            // Month abbreviation in the Русская culture with any trailing dot trimmed and the
            // first letter capitalised.
            string краткое = с.ToString("MMM", Русская).TrimEnd('.');
            шапка.Add(char.ToUpper(краткое[0]) + краткое[1..]);
        }
        шапка.Add("За год");
        состояние.лист.Строка(жирный: true, [.. шапка]);

        // Skipped when no months exist, so СтатьиПоМесяцам is never asked for a range whose start
        // follows its end.
        состояние.статьиМесяцев = состояние.месяцы.Count == 0 ? []
            : new СлужбаОтчётаКуда(database, состояние.капитал).СтатьиПоМесяцам(начало, конец);

        состояние.статьи = [.. database.Статьи.AsNoTracking()];
        long[] доход = состояние.WriteTypeSection(ТипСтатьи.Доход);
        long[] расход = состояние.WriteTypeSection(ТипСтатьи.Расход);
        // Zip pairs the two arrays position by position, so the balance has as many columns as the
        // shorter one.
        состояние.WriteRow("Сальдо: доходы − расходы", [.. доход.Zip(расход, (д, р) => д - р)],
            true, true);

        // Секция изменений: было + слагаемые = стало.
        состояние.лист.Строка();
        // One capital change per reported month; the rows below and the check row all read this
        // list.
        состояние.изменения = [.. состояние.месяцы.Select(состояние.CapitalForPeriod)];
        состояние.лист.Строка(true, "КАПИТАЛ: ИЗ ЧЕГО СЛОЖИЛСЯ");
        состояние.WriteCapitalRow("Было на начало месяца", и => и.Было, true);
        состояние.WriteCapitalChange("+ заработано (доходы)", и => и.Заработано, true);
        // Expenses are negated so every line in the section reads as a term added to "Было".
        состояние.WriteCapitalChange("− потрачено (расходы)", и => -и.Потрачено, true);
        состояние.WriteCapitalChange("± не учитывается (#неучитывать)", и => и.НеУчитывается, false);
        состояние.WriteCapitalChange("± на счета вне итогов", и => и.ВнеИтогов, false);
        состояние.WriteCapitalChange("± записано как было (начальные остатки)", и => и.ЗаписаноКакБыло, false);
        состояние.WriteCapitalChange("± переоценка вещей и вложений", и => и.ПереоценкаВещей, false);
        состояние.WriteCapitalChange("± курс валют на конец месяца", и => и.ЦенаЕдиницИзменилась, false);
        состояние.WriteCapitalChange("± разница при обмене валюты", и => и.РазницаПриОбмене, false);
        состояние.WriteCapitalChange("± товар на складе", и => и.ИзменениеЗапаса, false);
        состояние.WriteCapitalRow("= Стало на конец месяца", и => и.Стало, false);
        // Maps each account's Ид to its base-currency value in a slice; a repeated Ид would make
        // ToDictionary throw.
        Dictionary<Guid, long?> Карта(СрезКапитала срез) =>
            срез.Счета.ToDictionary(д => д.Ид, д => д.ВБазовой);
        List<object?> проверка = ["Проверка: было + слагаемые = стало", null];
        // Months beyond the reported range get nulls so the row stays aligned with the twelve
        // header columns.
        for (int м = 0; м < 12; м++)
            проверка.Add(м < состояние.изменения.Count
                ? состояние.CheckStatusText(состояние.изменения[м]) : null);
        // The year column is empty with no months, "сходится" only if every month checks out,
        // otherwise "см. месяцы".
        проверка.Add(состояние.изменения.Count == 0 ? null : состояние.изменения.All(и => и.Сходится)
            ? "сходится" : "см. месяцы");
        состояние.лист.Строка([.. проверка]);

        состояние.лист.Строка();
        состояние.лист.Строка(true, "ОСТАТКИ НА КОНЕЦ МЕСЯЦА");
        // The slice on the eve of the year start supplies the "на начало года" column.
        СрезКапитала канун = состояние.капитал.НаКанун(начало);
        List<СрезКапитала> концам = [.. состояние.месяцы.Select(состояние.CapitalSliceAtDate)];
        состояние.счета = [.. database.Счета.AsNoTracking()];
        состояние.наНачало = Карта(канун);
        состояние.наКонец = [.. концам.Select(Карта)];
        // Starts empty and is read after the account tree is written, for the closing note.
        состояние.безЦены = [];
        состояние.WriteAccountTree(null, 0);
        // The stock row appears only if stock is non-zero at the start or at any month end.
        if (канун.Запас != 0 || концам.Any(с => с.Запас != 0))
        {
            List<object?> запас = ["Товар на складе (по себестоимости)", состояние.ScaleMinor(канун.Запас)];
            for (int м = 0; м < 12; м++)
                запас.Add(м < концам.Count ? состояние.ScaleMinor(концам[м].Запас) : null);
            состояние.лист.Строка([.. запас]);
        }
        // Bold total row using the same column layout as the stock row.
        List<object?> всего = ["Всего (= стало)", состояние.ScaleMinor(канун.Всего)];
        for (int м = 0; м < 12; м++)
            всего.Add(м < концам.Count ? состояние.ScaleMinor(концам[м].Всего) : null);
        состояние.лист.Строка(true, [.. всего]);

        // Примечания
        состояние.лист.Строка();
        состояние.лист.Строка($"Обороты — в {символ} по курсу на день записи, остатки — по курсу на "
            + "конец месяца; разница курса — своей строкой в «Капитале».");
        состояние.лист.Строка("Долги и кредиты — счета вида «Долг» в своих группах, минусом: капитал их "
            + "уже вычел. Счета «вне итогов» (касса класса) в капитал не входят.");
        // Added only when the year was cut off at сегодня.
        if (конец < концы)
            состояние.лист.Строка($"Учтено по {конец:dd.MM.yyyy}: следующие месяцы ещё не наступили, "
                + "запланированное не учтено.");
        if (состояние.безЦены.Count > 0)
            состояние.лист.Строка("Нет курса на конец месяца — в итог не вошли: "
                + string.Join(", ", состояние.безЦены) + ".");

        // The sheet is returned so the caller can add to it further.
        return состояние.лист;
    }
}
