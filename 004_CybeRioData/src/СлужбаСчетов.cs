/*
 * Builds a read-only preview of merging one account into another; every query uses AsNoTracking
 * and nothing is saved. The method first runs blocking checks, each of which returns a description
 * that carries only a reason. Otherwise it counts what will move, be deleted or vanish, and adds
 * notes on the resulting balance, reconciliations, starting balances and account kind. The counts
 * depend on each other: transfers between the two accounts, expected interest operations and
 * merged starting balances are taken out of the moving records, and rules or scenario rows between
 * the accounts are listed as removed rather than moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСчетов
{
    // ---------------- Объединение счетов ----------------

    /// <summary>
    /// Что случится при объединении: из <c>изЧего</c> уходит в <c>воЧто</c>.
    /// Перечисляет, что переедет, что удалится и что пропадёт, и добавляет
    /// заметки об остатках и сверках.
    /// </summary>
    public ЧтоОбъединится ПредпросмотрОбъединения(Guid изЧего, Guid воЧто,
        bool разрешитьАрхивнуюЦель = false)
    {
        Счёт? из = dbContext.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == изЧего);
        Счёт? во = dbContext.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == воЧто);
        if (из is null || во is null)
            return new ЧтоОбъединится("Счёт не найден.", из?.Название ?? "", во?.Название ?? "");
        if (из.Ид == во.Ид)
            return BuildMergeDescription("Это один и тот же счёт.");
        if (из.ЭтоГруппа || во.ЭтоГруппа)
            return BuildMergeDescription($"«{(из.ЭтоГруппа ? из.Название : во.Название)}» — группа, " +
                "своих записей у неё нет. Объединяются только счета; группу можно перенести " +
                "или удалить, когда она опустеет.");
        if (из.ЕдиницаИд != во.ЕдиницаИд)
            return BuildMergeDescription($"Счета в разных валютах — сначала переведите остаток «{из.Название}» " +
                $"переводом на «{во.Название}» (это обмен по курсу), а «{из.Название}» уберите в архив. " +
                "Объединение сумм не пересчитывает.");
        if (из.ВнеИтогов != во.ВнеИтогов && !разрешитьАрхивнуюЦель)
            return BuildMergeDescription($"«{(из.ВнеИтогов ? из.Название : во.Название)}» — счёт вне итогов " +
                $"(деньги не ваши), а «{(из.ВнеИтогов ? во.Название : из.Название)}» — ваш. " +
                "Объединение смешало бы чужие деньги со своими. Если это и правда один счёт — " +
                "сначала сравняйте галку «Вне итогов» в их карточках.");
        if (во.Архивный && !разрешитьАрхивнуюЦель)
            return BuildMergeDescription($"«{во.Название}» в архиве. Верните его из архива — " +
                $"или объедините наоборот, «{во.Название}» с «{из.Название}».");
        ДоговорСчёта? договор = ДоговорКредита(изЧего);
        ДоговорСчёта? договорЦели = ДоговорКредита(воЧто);
        if (договор is not null && договорЦели is not null && !разрешитьАрхивнуюЦель)
            return BuildMergeDescription($"У «{из.Название}» и у «{во.Название}» — свои договоры кредита " +
                "(заведены мастером «Кредит…»). Договор у счёта один: пересчёт графика по одному " +
                "снял бы плановые платежи другого. Если это один и тот же кредит, заведённый " +
                $"дважды, — удалите лишний счёт («Удалить вместе с записями…»); если кредиты " +
                $"разные — пусть остаются двумя счетами.");

        // Each entry pairs an operation with an amount, and the code treats zero as removable.
        // Transfers with a nonzero amount survive the merge as self-transfers so the balance stays
        // the same. Only the zero ones go into иды, which keeps them out of the record count.
        IReadOnlyList<(Guid операцияИд, long суммаВо)> переводыМежду = ПереводыМежду(изЧего, воЧто);
        int переводыСРазницей = переводыМежду.Count(о => о.суммаВо != 0);
        int переводы = переводыМежду.Count - переводыСРазницей;
        var иды = переводыМежду.Where(о => о.суммаВо == 0).Select(о => о.операцияИд).ToHashSet();
        // Recurrence rules whose rate account is the source generate its interest, and they vanish
        // together with the rate. Their unconfirmed operations (ожидания) are therefore excluded
        // from the moving records and mentioned next to the lost rate.
        var ставочные = dbContext.Повторения.AsNoTracking()
            .Where(п => п.СтавкаСчётаИд == изЧего)
            .Select(п => п.Ид)
            .ToList();
        HashSet<Guid> ожидания = dbContext.Операции.AsNoTracking()
            .Where(о => о.ПовторениеИд != null
                     && ставочные.Contains(о.ПовторениеИд.Value)
                     && !о.Подтверждена)
            .Select(о => о.Ид)
            .ToHashSet();
        // Counts distinct operations that have a movement on the source. The exclusion predicate
        // uses in-memory sets, so the filter runs client-side after AsEnumerable.
        int записей = dbContext.Движения.AsNoTracking()
            .Where(д => д.СчётИд == изЧего)
            .Select(д => д.ОперацияИд)
            .Distinct()
            .AsEnumerable()
            .Count(IsNotExcluded);
        IReadOnlyList<(Guid счётИд, DateOnly дата, long остаток)> начальныеИсточника =
            НачальныеОстатки(изЧего);
        (Guid операцияИд, DateOnly дата, long сумма)? началоВо =
            НачальныеОстатки(воЧто).Select(х => ((Guid, DateOnly, long)?)х).FirstOrDefault();
        // Starting balances merge only when both accounts have one. In that case the source's
        // starting entries do not move as separate records. For example, 12 operations with 1
        // source start give 11.
        bool началоСлучится = начальныеИсточника.Count > 0 && началоВо is not null;
        if (началоСлучится) записей -= начальныеИсточника.Count;
        var правилаМежду = ПравилаМежду(изЧего, воЧто);
        // Counts rules where the source is the from or to account. Interest rules of the source
        // are skipped because they vanish with the rate, and rules between the two accounts are
        // skipped because they are listed as deleted.
        int правил = dbContext.Повторения.AsNoTracking()
            .Where(п => (п.СчётИд == изЧего || п.СчётКудаИд == изЧего)
                     && п.СтавкаСчётаИд != изЧего)
            .Select(п => п.Ид)
            .AsEnumerable()
            .Count(IsNotRuleBetween);
        var строкиСценариев = dbContext.СтрокиСценариев.AsNoTracking()
            .Where(с => с.СчётИд == изЧего || с.СчётКудаИд == изЧего)
            .ToList();
        int строкМежду = строкиСценариев.Count(ПереводМеждуВСценарии(изЧего, воЧто));
        // A scenario counts once even when several of its rows reference the source. Rows that are
        // transfers between the two accounts are dropped first.
        int сценариев = строкиСценариев
            .Where(IsNotTransferBetween)
            .Select(с => с.СценарийИд).Distinct().Count();
        int сверок = dbContext.Сверки.AsNoTracking().Count(с => с.СчётИд == изЧего);
        int машин = dbContext.Машины.AsNoTracking().Count(м => м.СчётИд == изЧего);
        int вложений = dbContext.Вложения.AsNoTracking().Count(в => в.СчётИд == изЧего);
        // Deposits whose interest is credited to the source will be redirected. The target itself
        // is excluded because it would otherwise accrue interest onto itself.
        int вкладов = dbContext.Счета.AsNoTracking().Count(с => с.СчётНачисленияИд == изЧего && с.Ид != воЧто);
        Guid? проект = из.ПроектИд;

        var м = new ЧтоОбъединится(null, из.Название, во.Название)
        {
            Записей = записей,
            Правил = правил,
            Сценариев = сценариев,
            Переводов = переводы,
            ПереводовСРазницей = переводыСРазницей,
            ПравилПереводов = правилаМежду.Count,
            Сверок = сверок,
        };
        // Each count is passed with the three Russian plural forms, and the words are chosen by
        // ЧтоОбъединится.Число.
        if (записей > 0) м.Переедет.Add(ЧтоОбъединится.Число(записей, "запись", "записи", "записей"));
        if (правил > 0) м.Переедет.Add(ЧтоОбъединится.Число(правил, "правило календаря", "правила календаря", "правил календаря"));
        if (сценариев > 0) м.Переедет.Add(ЧтоОбъединится.Число(сценариев, "сценарий", "сценария", "сценариев"));
        if (машин > 0) м.Переедет.Add(машин == 1 ? "машина «Гаража»" : ЧтоОбъединится.Число(машин, "машина", "машины", "машин") + " «Гаража»");
        if (вложений > 0) м.Переедет.Add(ЧтоОбъединится.Число(вложений, "вложенный файл", "вложенных файла", "вложенных файлов"));
        if (вкладов > 0) м.Переедет.Add("проценты " + (вкладов == 1 ? "1 вклада" : $"{вкладов} вкладов"));
        if (переводы > 0)
            м.Уйдёт.Add(
                $"{ЧтоОбъединится.Число(переводы, "перевод", "перевода", "переводов")} " +
                $"между «{из.Название}» и «{во.Название}» {ЧтоОбъединится.Глагол(переводы, "удалится", "удалятся")}: " +
                "после объединения это был бы перевод счёта самому себе.");
        if (правилаМежду.Count > 0)
            м.Уйдёт.Add(
                $"{ЧтоОбъединится.Число(правилаМежду.Count, "правило календаря", "правила календаря", "правил календаря")} " +
                $"с переводом между ними {ЧтоОбъединится.Глагол(правилаМежду.Count, "удалится", "удалятся")}.");
        if (строкМежду > 0)
            м.Уйдёт.Add(
                $"Из сценариев {ЧтоОбъединится.Глагол(строкМежду, "уберётся", "уберутся")} " +
                $"{ЧтоОбъединится.Число(строкМежду, "строка", "строки", "строк")} " +
                "с переводом между ними.");
        if (сверок > 0)
            м.Уйдёт.Add(
                $"{ЧтоОбъединится.Число(сверок, "сверка", "сверки", "сверок")} " +
                $"«{из.Название}» с банком {ЧтоОбъединится.Глагол(сверок, "снимется", "снимутся")} — " +
                $"сверки «{во.Название}» остаются.");
        ЕдиницаУчёта? единица = dbContext.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == во.ЕдиницаИд);
        // The rate is stored in hundredths of a percent, so 1250 shows as "12.5 %".
        if (из.СтавкаСотых is int ставка)
            м.Пропадёт.Add(
                $"ставка {ставка / 100m:0.##} %" +
                (ожидания.Count > 0 ? $" (ожидаемые проценты по ней — {ожидания.Count} в «Запланировано» — уйдут)" : ""));
        if (из.КредитныйЛимит is long лимит)
            м.Пропадёт.Add("кредитный лимит " + FormatAmount(лимит) + (из.ОстатокКакВБанке ? " и показ «как в банке»" : ""));
        if (проект is not null)
        {
            Guid доПроекта = проект.Value;
            // The project is reported as lost only when the target has a different project and the
            // project's name is still found.
            if (во.ПроектИд != доПроекта)
            {
                string? названиеПроекта = dbContext.Проекты.AsNoTracking()
                    .Where(пр => пр.Ид == доПроекта)
                    .Select(пр => пр.Название)
                    .FirstOrDefault();
                if (названиеПроекта is not null)
                    м.Пропадёт.Add($"проект «{названиеПроекта}»");
            }
        }
        if (из.Портфель && !во.Портфель)
            м.Пропадёт.Add("признак «стоимость меняется рынком»");

        if (договор is not null)
        {
            string имя = договор.Название?.Length > 0 ? $"договор кредита «{договор.Название}»" : "договор кредита";
            // Reaching the else branch requires разрешитьАрхивнуюЦель, because two contracts
            // without the flag were refused above.
            if (договорЦели is null)
                м.Переедет.Add($"{имя} (график, досрочное погашение, смена ставки)");
            else
                м.Пропадёт.Add($"{имя} (у «{во.Название}» остаётся свой договор)");
        }

        var остатки = new СлужбаОстатков(dbContext);
        DateOnly сегодня = DateOnly.FromDateTime(DateTime.Today);
        long остатокИз = остатки.НаДату(изЧего, сегодня);
        long остатокВо = остатки.НаДату(воЧто, сегодня);
        // The sign is written separately because FormatAmount receives the absolute value. For
        // example, −150.00 plus 50.00 gives "−100.00" followed by the target's unit code.
        if (остатокИз != 0)
            м.Заметки.Add(
                $"Остаток «{во.Название}» станет {(остатокИз + остатокВо < 0 ? "−" : "")}{FormatAmount(Math.Abs(остатокИз + остатокВо))} — сумма обоих.");
        if (переводыСРазницей > 0)
            м.Заметки.Add(
                $"{ЧтоОбъединится.Число(переводыСРазницей, "перевод", "перевода", "переводов")} " +
                $"между ними с разными суммами списания и зачисления " +
                $"{ЧтоОбъединится.Глагол(переводыСРазницей, "останется записью", "останутся записями")} на «{во.Название}», " +
                "чтобы остаток не изменился. Это будет перевод счёта самому себе — " +
                $"{(переводыСРазницей == 1 ? "его" : "их")} стоит поправить: разницу записать комиссией " +
                "(расходом) или доходом, а сам перевод удалить.");
        int разошедшихсяСверок = СверкиСЧисломПодОбъединение(изЧего, воЧто).Count;
        if (разошедшихсяСверок > 0)
            м.Заметки.Add(
                (разошедшихсяСверок == 1
                    ? "Сверка с брокером (переоценка)"
                    : $"{ЧтоОбъединится.Число(разошедшихсяСверок, "сверка с брокером", "сверки с брокером", "сверок с брокером")} (переоценки)")
                + $" {ЧтоОбъединится.Глагол(разошедшихсяСверок, "перестанет", "перестанут")} держать своё число и {ЧтоОбъединится.Глагол(разошедшихсяСверок, "останется", "останутся")} разницей — " +
                $"иначе {(разошедшихсяСверок == 1 ? "она" : "они")} поглотили бы деньги «{из.Название}». Остаток станет суммой обоих; " +
                $"сверьте «{во.Название}» заново.");
        var сверкиВо = dbContext.Сверки.AsNoTracking()
            .Where(с => с.СчётИд == воЧто)
            .Select(с => с.Дата)
            .ToList();
        // Counts target reconciliations whose date falls after source money has already landed.
        // The confirmed source sums are grouped by day on the server, sorted client-side and
        // accumulated into running totals.
        int сверокМимо = 0;
        if (сверкиВо.Count > 0)
        {
            // Подтверждённые суммы «из» по дням, накопленные по дату сверки включительно.
            var поДням = (from д in dbContext.Движения.AsNoTracking()
                          join о in dbContext.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                          where д.СчётИд == изЧего && о.Подтверждена
                          group д.Сумма by о.Дата into г
                          select new { Дата = г.Key, Сумма = г.Sum() })
                .ToList()
                .OrderBy(х => х.Дата)
                .ToList();
            var даты = поДням.Select(х => х.Дата).ToList();
            var накоплено = new long[поДням.Count];
            for (int и = 0; и < поДням.Count; и++)
                накоплено[и] = (и > 0 ? накоплено[и - 1] : 0) + поДням[и].Сумма;
            foreach (DateOnly датаСверки in сверкиВо)
            {
                // BinarySearch returns either the exact index or the complement of the insertion
                // point, so ~найдено − 1 is the last day before the reconciliation date. With days
                // 01.03, 05.03 and 10.03 and totals 100, 0 and 50, a reconciliation on 07.03 gets
                // index 1 (total 0) and is not counted, one on 12.03 gets index 2 (total 50) and
                // is counted, and one on 01.02 gets −1 and is skipped.
                int найдено = даты.BinarySearch(датаСверки);
                int последний = найдено >= 0 ? найдено : ~найдено - 1;
                if (последний >= 0 && накоплено[последний] != 0)
                    сверокМимо++;
            }
        }
        if (сверокМимо > 0)
            м.Заметки.Add(
                $"{(сверокМимо == 1 ? "Сверка" : ЧтоОбъединится.Число(сверокМимо, "сверка", "сверки", "сверок"))} " +
                $"«{во.Название}» {ЧтоОбъединится.Глагол(сверокМимо, "разойдётся", "разойдутся")} с остатком: к нему прибавятся деньги «{из.Название}» " +
                "на тот день — сверьте счёт заново.");
        if (началоСлучится)
        {
            var началоВоСн = началоВо!.Value;
            // The merged starting balance takes the earliest date among all starts, and its sum
            // adds every source start to the target's first start.
            DateOnly посуточно = начальныеИсточника.Select(н => н.дата).Append(началоВоСн.дата).Min();
            long после = начальныеИсточника.Sum(н => н.остаток) + началоВоСн.сумма;
            string разныеДаты = начальныеИсточника.Any(IsOtherStart)
                ? $" Даты у них разные (у «{из.Название}» — {string.Join(", ", начальныеИсточника.Select(н => н.дата.ToString("dd.MM.yyyy")).Distinct())}, " +
                  $"у «{во.Название}» — {началоВоСн.дата:dd.MM.yyyy}): остаётся более ранняя."
                : string.Empty;
            м.Заметки.Add(
                $"Начальные остатки сложатся в один — у «{во.Название}»: " +
                $"{(после < 0 ? "−" : "")}{FormatAmount(Math.Abs(после))} на {посуточно:dd.MM.yyyy}." +
                разныеДаты);
        }
        // The name of each kind and two further phrasings of the target's kind come from the tuple
        // returned by Вид. The tail of the sentence depends on whether the target is a debt, the
        // source is a debt, or neither is.
        if (из.Вид != во.Вид)
            м.Заметки.Add(
                $"«{из.Название}» — {Вид(из.Вид).Item1}, а «{во.Название}» — {Вид(во.Вид).Item1}: " +
                $"счёт сменит вид на вид «{во.Название}», " +
                $"и всё, что было на «{из.Название}», станет {Вид(во.Вид).Item2}" +
                (во.Вид == ВидСчёта.Долг
                    ? $": остаток «{из.Название}» попадёт в «Долги» и в часть капитала «Долги»."
                    : из.Вид == ВидСчёта.Долг
                        ? $": из «Долгов» «{из.Название}» уйдёт, остаток — в часть капитала «{Вид(во.Вид).Item3}»."
                        : $": остаток «{из.Название}» перейдёт в часть капитала «{Вид(во.Вид).Item3}»."));
        return м;

        // This helper is only called after the null check above, so the null-forgiving operators
        // on из and во hold.
        ЧтоОбъединится BuildMergeDescription(string причина) =>
            new ЧтоОбъединится(причина, из!.Название, во!.Название);

        // Leaves out zero-amount transfers between the accounts and expected interest operations
        // from the source's rate rules.
        bool IsNotExcluded(Guid операцияИд) =>
            !иды.Contains(операцияИд) && !ожидания.Contains(операцияИд);

        bool IsNotRuleBetween(Guid повторениеИд) => !правилаМежду.Contains(повторениеИд);

        bool IsNotTransferBetween(СтрокаСценария строка) => !ПереводМеждуВСценарии(изЧего, воЧто)(строка);

        // Amounts are stored in hundredths. TrimEnd removes the trailing space when the unit or
        // its code is missing.
        string FormatAmount(long сумма) => $"{сумма / 100m:N2} {единица?.Код}".TrimEnd();

        // This is only called when началоСлучится is true, which guarantees that началоВо has a
        // value.
        bool IsOtherStart((Guid, DateOnly, long) начало) => начало.Item2 != началоВо!.Value.дата;
    }
}
