/*
 * Builds the month-end task list for the period from с to по: one bank-reconciliation task per
 * eligible account, and one task for unconfirmed planned operations. An account gets a task when
 * the computed balance at its latest reconciliation date differs from the stored balance, or when
 * it has movements dated after that reconciliation. An account that needs neither goes into the
 * out list сверены instead. Planned operations are collapsed by group, and at most three are
 * listed in the text.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаИтоговМесяца
{
    /// <summary>Дела конца периода: сверка счетов с банком и проведение запланированного.</summary>
    public List<ДелоИтогов> Дела(DateOnly с, DateOnly по, DateOnly сегодня, out List<string> сверены, bool подробно = true)
    {
        // сверены — счета, у которых сверка цела и после неё записей нет
        var дела = new List<ДелоИтогов>();
        сверены = new List<string>();
        var свод = new СлужбаСверки(dbContext);
        // Picks the latest reconciliation per account: greatest Дата, with ties broken by greatest
        // РевизияUtc.
        var последние = dbContext.Сверки.AsNoTracking().ToList()
            .GroupBy(св => св.СчётИд)
            .ToDictionary(г => г.Key, г => г.OrderByDescending(св => св.Дата).ThenByDescending(св => св.РевизияUtc).First());

        var отбор = dbContext.Счета.AsNoTracking()
            .Where(сч => !сч.ЭтоГруппа && !сч.Архивный && !сч.Портфель && сч.Вид != ВидСчёта.Деньги);
        // Accounts without any reconciliation, or whose name matches Наличные(), are dropped here,
        // so they get no task and are never reported as reconciled.
        var счета = отбор.Select(сч => new { сч.Ид, сч.Название, сч.Порядок, сч.ЕдиницаИд }).ToList()
            .Where(сч => последние.ContainsKey(сч.Ид) && !Наличные().IsMatch(сч.Название))
            .ToDictionary(сч => сч.Ид, сч => сч);

        // Collects one date per movement of a confirmed operation in the period. An account with
        // no such movement is absent from this map, so it is skipped entirely.
        var дни = dbContext.Движения.AsNoTracking().Join(dbContext.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(х => х.о.Подтверждена && х.о.Дата >= с && х.о.Дата <= по)
            .Select(х => new { х.д.СчётИд, х.о.Дата }).ToList()
            .Where(х => счета.ContainsKey(х.СчётИд)).GroupBy(х => х.СчётИд).ToDictionary(г => г.Key, г => г.Select(х => х.Дата).ToList());
        var единицы = dbContext.Единицы.AsNoTracking().ToDictionary(е => е.Ид);

        foreach (var (счётИд, даты) in дни.OrderBy(х => счета[х.Key].Порядок).ThenBy(х => счета[х.Key].Название))
        {
            var сч = счета[счётИд];
            var сверка = последние[счётИд];
            var сверено = сверка.Дата;
            // A movement dated on the reconciliation day counts as covered; only later dates
            // count. For example, a reconciliation on 10.05 with movements on 10.05, 12.05 and
            // 12.05 gives 2.
            var новых = даты.Count(д => д > сверено);
            // Broken means the stored Остаток no longer matches: for example, 1000 is stored but
            // current entries yield 950 at that date.
            var нарушена = свод.Расчётный(счётИд, сверено) != сверка.Остаток;
            if (!нарушена && новых == 0) { сверены.Add(сч.Название); continue; }
            var номиналы = string.Empty;
            if (подробно && единицы.TryGetValue(сч.ЕдиницаИд, out var ед))
            {
                номиналы = $" Остаток в программе на {по:dd.MM} — {Деньги.Показать(свод.Расчётный(счётИд, по), ед.ЗнаковПослеЗапятой, true)} {(ед.Символ.Length > 0 ? ед.Символ : ед.Код)}: сравните с приложением банка.";
            }
            дела.Add(new ДелоИтогов(ВидДелаИтогов.СверкаСБанком, $"Сверить с банком: {сч.Название}", (нарушена ? $"сверка {сверено:dd.MM} нарушена — записи до неё изменились." : $"сверено {сверено:dd.MM}, после — {новых} {Склонить(новых, "запись", "записи", "записей")} по {по:dd.MM}.") + номиналы, СчётИд: счётИд));
        }

        var запланированные = dbContext.Операции.AsNoTracking()
            .Where(о => !о.Подтверждена && о.Дата >= с && о.Дата <= по && о.Вид != ВидОперации.НачальныйОстаток)
            .OrderBy(о => о.Дата).ThenBy(о => о.ПорядокВДне)
            .Select(о => new { о.Ид, о.Дата, о.Примечание, о.ПовторениеИд, о.ОбщаяСтатьяИд, о.ГруппаИд })
            .ToList();
        if (запланированные.Count > 0)
        {
            var иды = запланированные.Select(о => о.Ид).ToHashSet();
            var суммы = dbContext.Движения.AsNoTracking().Where(д => иды.Contains(д.ОперацияИд))
                .Select(д => new { д.ОперацияИд, д.Сумма, д.ЕдиницаИд }).ToList()
                .GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.OrderBy(д => д.Сумма).First());
            var уточняются = dbContext.Повторения.AsNoTracking().Where(п => п.СуммаУточняется).Select(п => п.Ид).ToHashSet();
            var разбиения = dbContext.Разбиения.AsNoTracking().Where(р => иды.Contains(р.ОперацияИд)).Select(р => new { р.ОперацияИд, р.СтатьяИд }).ToList();
            var статьиЗаписей = разбиения.GroupBy(р => р.ОперацияИд).ToDictionary(г => г.Key, г => г.Select(р => р.СтатьяИд).Distinct().ToList());
            var статьи = dbContext.Статьи.AsNoTracking().Select(с2 => new { с2.Ид, с2.Название }).ToDictionary(с2 => с2.Ид, с2 => с2.Название);

            // Operations sharing a ГруппаИд count once, represented by the earliest one in date
            // and ПорядокВДне order; an operation without a group stands alone.
            var группы = запланированные.GroupBy(о => о.ГруппаИд ?? о.Ид).Select(г => г.First()).ToList();
            var перечень = группы.Take(3).Select(о =>
            {
                var статьиЗаписи = статьиЗаписей.GetValueOrDefault(о.Ид) ?? new();
                // Uses the common article first, otherwise the only distinct split article,
                // otherwise null.
                var статья = о.ОбщаяСтатьяИд is Guid с1 && статьи.TryGetValue(с1, out var н1) ? н1
                    : статьиЗаписи.Count == 1 && статьи.TryGetValue(статьиЗаписи[0], out var н2) ? н2 : null;
                var план = ИмяПлана(о.Примечание, статья);
                // An empty plan name falls back to "запись".
                if (план.Length == 0) план = "запись";
                // For a recurrence whose amount is still being refined, only the date is shown,
                // not an amount.
                if (о.ПовторениеИд is Guid ид && уточняются.Contains(ид)) return $"{план} — {о.Дата:dd.MM}, сумма уточняется";
                var сумма = суммы.TryGetValue(о.Ид, out var д) && единицы.TryGetValue(д.ЕдиницаИд, out var ед)
                    ? $" {Деньги.Показать(Math.Abs(д.Сумма), ед.ЗнаковПослеЗапятой, true)} {(ед.Символ.Length > 0 ? ед.Символ : ед.Код)}" : string.Empty;
                return $"{план}{сумма} — {о.Дата:dd.MM}";
            }).ToList();
            // With five groups, three are listed, followed by "и ещё 2".
            if (группы.Count > 3) перечень.Add($"и ещё {группы.Count - 3}");
            // The title uses the genitive month name of с, and the task points to the earliest
            // planned operation.
            дела.Add(new ДелоИтогов(ВидДелаИтогов.ПроведениеЗапланированного, $"Провести запланированное {МесяцыРод[с.Month - 1]}: {группы.Count}", string.Join("; ", перечень) + ". Было — квадратиком в ленте, не было — «Пропустить» или удалить.", ЗаписьИд: запланированные[0].Ид));
        }

        return дела;
    }
}
