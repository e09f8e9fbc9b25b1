/*
 * Writes one sheet listing every operation in an inclusive date range. Lookup tables and the
 * period's operations, movements and splits are loaded into memory first, and movements and splits
 * are grouped by operation id. A header row comes next, then for each operation either one row per
 * split (expense or income that has splits) or a single row built from its movements. The only
 * state is the context passed to the constructor.
 */
using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Выгрузка;

/// <summary>
/// Выгрузка данных из базы в книгу: читает нужные таблицы и собирает из них листы.
/// </summary>
public sealed partial class СлужбаВыгрузки
{
    private КонтекстБазы database;

    public СлужбаВыгрузки(КонтекстБазы база)
    {
        database = база;
    }

    /// <summary>
    /// Записи: каждая операция за период — отдельной строкой; расход и доход с разбиением —
    /// строкой на каждую статью. У перевода и обмена в столбце «Счёт» выходит счёт, откуда
    /// ушли деньги, в «Куда (перевод)» — счёт, куда они пришли, а при другой единице там же
    /// в скобках пришедшая сумма. Неподтверждённые операции помечаются в «Запланировано»
    /// словом «да».
    /// </summary>
    public КнигаXlsx.Лист Записи(КнигаXlsx книга, DateOnly с, DateOnly по, string имяЛиста = "Записи")
    {
        // Lookups are read whole into dictionaries keyed by Ид, so later id resolution needs no
        // further queries. ToDictionary throws if a key repeats.
        var статьи = database.Статьи.AsNoTracking().ToList().ToDictionary(х => х.Ид);
        var счета = database.Счета.AsNoTracking().Include(х => х.Единица).ToList().ToDictionary(х => х.Ид);
        var проекты = database.Проекты.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);
        var магазины = database.Магазины.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);
        var контакты = database.Контакты.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);
        var участники = database.Участники.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);

        // Inclusive on both ends; ordering by date and then ПорядокВДне keeps rows in their
        // within-day order.
        var операции = database.Операции.AsNoTracking()
            .Where(о => о.Дата >= с && о.Дата <= по)
            .OrderBy(о => о.Дата).ThenBy(о => о.ПорядокВДне)
            .ToList();
        // Filtered by the parent operation's date with the same bounds, then grouped in memory so
        // each operation finds its movements with one dictionary lookup.
        var движения = database.Движения.AsNoTracking()
            .Where(д => д.Операция.Дата >= с && д.Операция.Дата <= по)
            .ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.ToList());
        var разбиения = database.Разбиения.AsNoTracking()
            .Where(р => р.Операция.Дата >= с && р.Операция.Дата <= по)
            .ToList()
            .GroupBy(р => р.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.ToList());

        // Twelve widths set, one per header cell below.
        var лист = книга.ДобавитьЛист(имяЛиста)
            .Ширина(1, 11).Ширина(2, 14).Ширина(3, 34).Ширина(4, 14).Ширина(5, 8)
            .Ширина(6, 18).Ширина(7, 18).Ширина(8, 22).Ширина(9, 18).Ширина(10, 14)
            .Ширина(11, 36).Ширина(12, 14)
            .Закрепить(1);
        лист.Строка(true, "Дата", "Вид", "Статья", "Сумма", "Единица", "Счёт",
            "Куда (перевод)", "Место или контакт", "Проект", "Участник", "Примечание", "Запланировано");

        var расходныеСтатьи = Возврат.РасходныеСтатьи(database);

        foreach (var о in операции)
        {
            // Operations lacking movements or splits get empty lists, so the Count and
            // FirstOrDefault checks below need no null handling.
            var движ = движения.GetValueOrDefault(о.Ид) ?? [];
            var разб = разбиения.GetValueOrDefault(о.Ид) ?? [];
            // Values not listed fall back to the enum member's name.
            var вид = о.Вид switch
            {
                ВидОперации.Расход => "Расход",
                ВидОперации.Доход => "Доход",
                ВидОперации.Перевод => "Перевод",
                ВидОперации.Обмен => "Обмен",
                ВидОперации.Переоценка => "Изменение стоимости",
                ВидОперации.НачальныйОстаток => "Начальный остаток",
                _ => о.Вид.ToString(),
            };
            // Возврат узнаётся по статьям: это доход, все строки которого отнесены
            // к статьям расходов.
            if (о.Вид == ВидОперации.Доход
                && разб.Count > 0
                && разб.All(р => расходныеСтатьи.Contains(р.СтатьяИд)))
            {
                вид = "Возврат";
            }
            // A shop takes precedence over a contact. Unknown ids yield an empty string rather
            // than throwing.
            var где = о.МагазинИд is { } м ? магазины.GetValueOrDefault(м, string.Empty)
                : о.КонтактИд is { } к ? контакты.GetValueOrDefault(к, string.Empty) : string.Empty;
            var кто = о.УчастникИд is { } у ? участники.GetValueOrDefault(у, string.Empty) : string.Empty;
            var плановая = о.Подтверждена ? null : "да";

            if (о.Вид is ВидОперации.Расход or ВидОперации.Доход && разб.Count > 0)
            {
                // Every split row uses the account of the first movement. With no movements, or an
                // unknown account id, the account columns get null.
                var счётОбщий = движ.Count > 0 && счета.TryGetValue(движ[0].СчётИд, out var с0) ? с0 : null;
                foreach (var р in разб)
                {
                    лист.Строка(о.Дата, вид, ПутьСтатьи(р.СтатьяИд, статьи), Целых(р.Сумма, счётОбщий),
                        Символ(счётОбщий), счётОбщий?.Название, null,
                        где, р.ПроектИд is { } п ? проекты.GetValueOrDefault(п, string.Empty)
                            : о.ПроектИд is { } по2 ? проекты.GetValueOrDefault(по2, string.Empty) : null,
                        кто, о.Примечание, плановая);
                }
                // Prevents the same operation from also being written in the single-row form
                // below.
                continue;
            }

            // The source is the first negative movement, or else the first movement of any sign.
            // The destination is the first positive movement other than the source. Example: a
            // transfer with −500 on account A and +500 on account B gives A as the source and B as
            // the destination.
            var ушло = движ.FirstOrDefault(д => д.Сумма < 0) ?? движ.FirstOrDefault();
            var из = движ.FirstOrDefault(д => д.Сумма > 0 && д != ушло);
            var счётУшло = ушло is not null && счета.TryGetValue(ушло.СчётИд, out var с1) ? с1 : null;
            var счётИз = из is not null && счета.TryGetValue(из.СчётИд, out var с2) ? с2 : null;
            // Opening balances and revaluations keep the sign, so a decrease shows as negative.
            // Other kinds show the absolute amount. The arrived amount is appended in parentheses
            // only when the two accounts' units differ.
            лист.Строка(о.Дата, вид, null,
                ушло is null ? null : Целых(о.Вид is ВидОперации.НачальныйОстаток or ВидОперации.Переоценка ? ушло.Сумма : Math.Abs(ушло.Сумма), счётУшло),
                Символ(счётУшло), счётУшло?.Название,
                счётИз is null ? null : $"{счётИз.Название}{(из is not null && счётУшло?.ЕдиницаИд != счётИз.ЕдиницаИд ? $" ({Целых(из.Сумма, счётИз)} {Символ(счётИз)})" : string.Empty)}",
                где, о.ПроектИд is { } п2 ? проекты.GetValueOrDefault(п2, string.Empty) : null,
                кто, о.Примечание, плановая);
        }
        return лист;
    }
}
