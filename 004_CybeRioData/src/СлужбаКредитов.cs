/*
 * Keeps loans as debt accounts. Opening a loan creates the debt account, a disbursement transfer
 * and one record pair per schedule row, then saves the contract into settings. Each pair is a body
 * transfer into the debt account and an interest expense from the paying account, joined by a
 * shared group id. Later calls find these records again through positive movements into the debt
 * account, group ids and the note prefix that ПримечаниеПлатежа builds and НомерПлатежа parses.
 * Multi-step writes run inside a database transaction; any failed step rolls it back and clears
 * the change tracker. ПрименитьИзменение takes its recalculated schedule from
 * ПредпросмотрИзменения, deletes unconfirmed future records and writes new ones.
 */
using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Кредиты;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using static CybeRio.Core.Деньги;

namespace CybeRio.Data;

/// <summary>
/// Кредит — собственный счёт долга (отрицательный остаток) в валюте счёта, куда пришли деньги.
/// Платёж делится на тело (перевод со счёта оплаты на счёт долга) и проценты (обычный расход по
/// статье процентов) — их связывает общая группа. Смена ставки, досрочное погашение или платёж
/// раньше срока пересчитывают график: непроведённые будущие записи удаляются, вместо них
/// пишутся пересчитанные, а изменение попадает в события договора.
/// </summary>
public sealed partial class СлужбаКредитов(КонтекстБазы база)
{
    /// <summary>Начало примечания платежа: «Кредит «Сбер»: платёж 3 из 12».</summary>
    public const string НачалоПримечания = "Кредит «";
    /// <summary>
    /// Name of the expense category created when no interest category exists; СтатьяПроцентов also
    /// checks for it first.
    /// </summary>
    public const string СвояСтатья = "Проценты по кредиту";
    /// <summary>
    /// Suffix on early-repayment transfer notes. ПлатежиКредита sets Досрочный by EndsWith on it,
    /// and ПрименитьИзменение then leaves those transfers out of the schedule.
    /// </summary>
    public const string ПодписьДосрочного = "досрочное погашение";
    /// <summary>
    /// Suffix on a payment made before its due date. Such a note still holds ": платёж N из M", so
    /// it counts as a numbered payment, and EndsWith on this suffix sets the РаньшеСрока flag.
    /// </summary>
    public const string ПодписьРаньшеСрока = "раньше срока";

    /// <summary>
    /// НомерПлатежа and ПлатёжГрафика parse ": платёж N из " and " из N" back out of this text, so
    /// the format must stay in step with them. For example, name X, 3, 12 gives the prefix, then X,
    /// then "»: платёж 3 из 12".
    /// </summary>
    public static string ПримечаниеПлатежа(string название, int номер, int всего) =>
        $"{НачалоПримечания}{название}»: платёж {номер} из {всего}";

    /// <summary>Группа «Долги» для кредитного счёта — только предложение.</summary>
    public Guid? ГруппаДолгов()
    {
        // Candidates are top-level, non-archived group accounts of debt kind, sorted by Порядок.
        var счета = база.Счета.AsNoTracking()
            .Where(с => с.ЭтоГруппа && !с.Архивный && с.РодительИд == null
                && с.Вид == ВидСчёта.Долг).OrderBy(с => с.Порядок)
            .Select(с => new { с.Ид, с.Название }).ToList();
        // A group named "Долги" wins; otherwise the first by order is used, and null is returned
        // when no candidate exists.
        var группа = счета.FirstOrDefault(г => г.Название == "Долги") ?? счета.FirstOrDefault();
        return группа?.Ид;
    }

    /// <summary>
    /// Статья процентов: своя («Проценты по кредиту») → «Проценты по кредитам» → по «процент» + «кредит»
    /// → по «кредит» → по «процент». Иначе — null.
    /// </summary>
    public Guid? СтатьяПроцентов()
    {
        // Archived and income categories are excluded. Sorting by Порядок happens in memory after
        // the projection.
        var статьи = база.Статьи.AsNoTracking().Where(с => !с.Архивная && с.Тип != ТипСтатьи.Доход)
            .Select(с => new { с.Ид, с.Название, с.Порядок }).ToList()
            .OrderBy(с => с.Порядок).ToList();
        // Each fallback scans the whole sorted list, so inside one step the lowest Порядок wins. A
        // name holding both "процент" and "кредит" beats one holding only "кредит", which in turn
        // beats only "процент". Matching ignores case under the current culture.
        var с1 = статьи.FirstOrDefault(с => с.Название == СвояСтатья)
            ?? статьи.FirstOrDefault(с => с.Название == "Проценты по кредитам")
            ?? статьи.FirstOrDefault(с => ContainsIgnoreCase(с.Название, "процент") && ContainsIgnoreCase(с.Название, "кредит"))
            ?? статьи.FirstOrDefault(с => ContainsIgnoreCase(с.Название, "кредит"))
            ?? статьи.FirstOrDefault(с => ContainsIgnoreCase(с.Название, "процент"));
        return с1?.Ид;
    }

    /// <summary>
    /// Учёт с сегодняшнего дня: сколько платежей графика договора уже прошло и какой долг остаётся.
    /// <paramref name="долгПоБанку"/> — остаток из выписки банка на <paramref name="долгНа"/>
    /// (день последнего платежа): с ним график оставшихся платежей строится заново; без него долг
    /// берётся по графику договора. <paramref name="платёжПоБанку"/> — платёж из банка: с ним срок
    /// считается от платежа, для дифференцированного графика — от тела этого платежа.
    /// </summary>
    public static ВпередиКредита ВпередиССегодня(
        ПараметрыКредита п, DateOnly сегодня, long? долгПоБанку,
        DateOnly? долгНа = null, long? платёжПоБанку = null)
    {
        // The contract schedule is built from the original parameters to find where today falls in
        // it.
        var график = РасчётКредита.Построить(п);
        // A row dated exactly today counts as still ahead, not as past.
        var последняя = график.Строки.LastOrDefault(с => с.Дата < сегодня);
        // The contract debt is the balance after the last past payment, or the full principal when
        // no payment has passed yet.
        var долг = последняя?.Остаток ?? п.Сумма;
        var впереди = график.Строки.Where(с => с.Дата >= сегодня).ToList();
        // прошло is the number of past rows. It is used at the end to renumber recalculated rows
        // so they continue the contract numbering.
        var прошло = график.Строки.Count - впереди.Count;
        // точка is the date the contract balance refers to: the last past payment date, or the
        // issue date.
        var точка = последняя?.Дата ?? п.Выдан;
        var долгНаДату = долгНа ?? точка;
        var долгРасчётный = долгПоБанку ?? долг;
        // When the bank adds nothing new (same balance, same date, no bank payment), the contract
        // tail is returned unchanged. Пересчитан and the refusal are both null in that case.
        if (долгРасчётный == долг && долгНаДату == точка && платёжПоБанку == null)
            return new ВпередиКредита(долг, долг, долгНаДату, прошло, впереди, null, null);
        // Each refusal returns the contract figures with a message in the last field. Открыть
        // turns that message into a single ДолгПоБанку error.
        if (долгРасчётный <= 0) return new ВпередиКредита(долг, долг, точка, прошло, впереди, null,
            "Долг по банку — число больше нуля: «остаток задолженности» из выписки или приложения банка.");
        if (впереди.Count == 0) return new ВпередиКредита(долг, долг, точка, прошло, впереди, null,
            "По графику договора платежей впереди нет — проверьте дату последнего платежа.");
        // The balance date must not be after today or before issue, and must be strictly before
        // the next scheduled payment. The recalculation starts from that date, and its first
        // payment is that next scheduled one.
        if (долгНаДату > сегодня || долгНаДату < п.Выдан || долгНаДату >= впереди[0].Дата)
            return new ВпередиКредита(долг, долг, точка, прошло, впереди, null,
                "Дата долга по банку — день последнего платежа: не позже сегодняшнего, " +
                $"не раньше выдачи и до ближайшего платежа ({впереди[0].Дата:dd.MM.yyyy}).");
        // Rejects a bank payment that does not exceed one month of interest, computed as balance ×
        // annual rate / 1200. For example, a balance of 120000 at 12 gives 1200, so a payment of
        // 1200 or less is refused.
        if (платёжПоБанку is { } знамя && (знамя <= 0
            || знамя <= (long)(долгРасчётный * п.Ставка / 1200m)))
            return new ВпередиКредита(долг, долг, точка, прошло, впереди, null,
                "Платёж по банку меньше процентов за месяц — с ним долг не гасится; проверьте число " +
                "(или оставьте поле пустым).");
        var платёж = платёжПоБанку;
        // For a differentiated schedule the bank figure is a whole payment. It is turned into its
        // principal part for the period from the balance date to the next payment. A null result
        // means interest takes all of it.
        if (платёжПоБанку is { } сумма && п.Вид == ВидПлатежа.Дифференцированный)
        {
            платёж = РасчётКредита.ТелоИзПлатежа(сумма, долгРасчётный, п.Ставка, долгНаДату, впереди[0].Дата, 0);
            if (платёж == null) return new ВпередиКредита(долг, долг, точка, прошло, впереди, null,
                "Платёж по банку не больше процентов ближайшего платежа — с ним долг не гасится; проверьте " +
                "число (или оставьте поле пустым).");
        }
        // The contract's stored payment day is kept; without one, the day is derived from the
        // issue and first-payment dates.
        var день = п.ДеньПлатежа ?? РасчётКредита.ДеньПлатежа(п.Выдан, п.ПервыйПлатёж);
        // The new parameters start from the bank balance on its date, with the first payment on
        // the next scheduled date. Without a bank payment the remaining row count is kept. With
        // one, 600 is passed as the count instead.
        var расчёт = new ПараметрыКредита(долгРасчётный, п.Ставка, долгНаДату, впереди[0].Дата,
            платёжПоБанку == null ? впереди.Count : 600, п.Вид, день, платёж, 0, false);
        // All validation messages of the rebuilt parameters are joined into one refusal text.
        var возражения = РасчётКредита.Проверить(расчёт);
        if (возражения is { Count: > 0 })
            return new ВпередиКредита(долг, долг, точка, прошло, впереди, null,
                string.Join(" ", возражения.Select(в => в.Текст)));
        // Row numbers are shifted by прошло. For example, with 4 rows past, recalculated row 1
        // becomes payment 5.
        var пересчитан = РасчётКредита.Построить(расчёт);
        return new ВпередиКредита(долгРасчётный, долг, долгНаДату, прошло,
            [.. пересчитан.Строки.Select(с => с with { Номер = прошло + с.Номер })], пересчитан, null);
    }

    /// <summary>
    /// Заводит кредит: счёт долга, получение денег (если учёт не с сегодняшнего дня), записи всех
    /// платежей графика и договор в настройках.
    /// </summary>
    public (ОткрытыйКредит? Кредит, IReadOnlyList<Возражение> Возражения) Открыть(ДанныеКредита д, DateOnly сегодня)
    {
        // Schedule parameter errors are collected together with account and name errors, so the
        // caller gets all of them at once.
        var возражения = new List<Возражение>(РасчётКредита.Проверить(д.Параметры));
        var зачисление = база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == д.СчётЗачисленияИд);
        var оплата = база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == д.СчётОплатыИд);
        // A missing account and a group account are both rejected as the receiving account.
        if (зачисление == null || зачисление.ЭтоГруппа)
            возражения.Add(new Возражение("СчётЗачисленияИд", "Выберите счёт, куда пришли деньги кредита."));
        // The currency comparison runs only when the paying account is valid and the receiving
        // account exists. The loan takes its currency from the receiving account.
        if (оплата == null || оплата.ЭтоГруппа)
            возражения.Add(new Возражение("СчётОплатыИд", "Выберите счёт, с которого платите по кредиту."));
        else if (зачисление != null && оплата.ЕдиницаИд != зачисление.ЕдиницаИд)
            возражения.Add(new Возражение("СчётОплатыИд",
                "Счёт оплаты — в той же валюте, что и кредит (валюта кредита — валюта счёта, куда пришли деньги)."));
        if (д.Название.Trim().Length == 0)
            возражения.Add(new Возражение("Название", "Назовите кредит — например, по банку: «Кредит Сбер»."));
        // No write happens while any error is listed.
        if (возражения.Count > 0) return (null, возражения);

        var график = РасчётКредита.Построить(д.Параметры);
        var название = д.Название.Trim();
        // Today mode applies only when it is requested and the loan is already issued. A
        // future-dated loan always gets the full schedule.
        var сСегодня = д.УчётССегодня && д.Параметры.Выдан <= сегодня;
        var впереди = сСегодня
            ? ВпередиССегодня(д.Параметры, сегодня, д.ДолгПоБанку, д.ДолгНа, д.ПлатёжПоБанку)
            : null;
        if (впереди?.Отказ is { } отказ)
            return (null, [new Возражение("ДолгПоБанку", отказ)]);
        // The debt is zero in full-schedule mode, where the disbursement transfer carries the
        // principal instead. In today mode the debt account opens at minus the remaining debt.
        var долг = впереди?.Долг ?? 0;
        // A non-positive remaining debt means the schedule is already paid off by today.
        if (сСегодня && долг <= 0)
            return (null, [new Возражение("УчётССегодня", "По графику кредит к сегодняшнему дню уже погашен — заводить нечего.")]);

        // Category creation, account creation, every record and the settings write share this
        // transaction. Any failure returns through Откат.
        using var сделка = база.Database.BeginTransaction();
        var операции = new СлужбаОпераций(база) { ДальнийПлан = true };
        // An explicitly chosen category wins over the lookup.
        var статьяИд = д.СтатьяИд ?? СтатьяПроцентов();
        // The own category is created only when none was found and the schedule has overpayment.
        // The later статьяИд!.Value is reached only for rows with interest.
        if (статьяИд == null && график.Переплата > 0)
        {
            var статья = new СлужбаСтатей(база).Создать(СвояСтатья, ТипСтатьи.Расход, null, null, "percent", null, null, null);
            if (!статья.Удалось) return Откат(статья.Возражения);
            статьяИд = статья.Запись;
        }
        // The debt account takes the receiving account's unit and the chosen group, or the
        // suggested debt group. In today mode its balance date is the bank balance date.
        var счёт = new СлужбаСчетов(база).Создать(название, зачисление!.ЕдиницаИд, ВидСчёта.Долг,
            д.ГруппаИд ?? ГруппаДолгов(), -долг, null, впереди?.ДолгНа, false, "debt");
        if (!счёт.Удалось) return Откат(счёт.Возражения);
        var счётИд = счёт.Запись!.Value;

        Guid? получениеИд = null;
        // In today mode the disbursement and past payments are summed up in the opening balance,
        // so no transfer is written.
        if (!сСегодня)
        {
            var получение = операции.ЗаписатьПеревод(д.Параметры.Выдан, счётИд, зачисление.Ид, д.Параметры.Сумма,
                null, $"Получение кредита «{название}»", null, null);
            if (!получение.Удалось) return Откат(получение.Возражения);
            // A disbursement dated after today is marked as planned.
            if (д.Параметры.Выдан > сегодня)
                операции.Запланировать(получение.Запись!.Value, true);
            получениеИд = получение.Запись!.Value;
        }

        var записи = new List<Guid>(график.Строки.Count);
        var проведено = 0;
        // Today mode writes only the rows ahead, which may be recalculated and renumbered.
        // Otherwise every schedule row is written.
        foreach (var строка in впереди?.Впереди ?? график.Строки)
        {
            // In today mode the total comes from ВпередиКредита, so renumbered rows show a
            // matching "of N".
            var примечание = ПримечаниеПлатежа(название, строка.Номер, впереди?.Всего ?? график.Строки.Count);
            // A row stays planned in today mode, when past payments are not marked as done, or
            // when it is dated after today. For example, with today the 10th and
            // ПрошедшиеПроведены set, a row on the 5th is confirmed and a row on the 15th stays
            // planned.
            var вПлан = сСегодня || !д.ПрошедшиеПроведены || строка.Дата > сегодня;
            Операция? тело = null, проценты = null;
            if (строка.Тело > 0)
            {
                var итог = операции.ЗаписатьПеревод(строка.Дата, оплата!.Ид, счётИд, строка.Тело,
                    null, примечание, null, null);
                if (!итог.Удалось) return Откат(итог.Возражения);
                // The new operation is taken from the local tracker so its group and confirmation
                // can be set before saving.
                тело = база.Операции.Local.Single(о => о.Ид == итог.Запись!.Value);
            }
            if (строка.Проценты > 0)
            {
                var итог = операции.ЗаписатьРасход(строка.Дата, оплата!.Ид,
                    [new СтрокаВвода(статьяИд!.Value, строка.Проценты, null, null, null, null, null, null, null)],
                    null, null, null, примечание, null, 0, null, null);
                if (!итог.Удалось) return Откат(итог.Возражения);
                проценты = база.Операции.Local.Single(о => о.Ид == итог.Запись!.Value);
            }
            // A row with neither body nor interest writes nothing and adds no id.
            if (тело == null && проценты == null) continue;
            // Only a full pair gets a shared group id. ЗаписиПлатежа and ПлатежиКредита later
            // rejoin body and interest through it.
            if (тело != null && проценты != null)
                тело.ГруппаИд = проценты.ГруппаИд = Guid.CreateVersion7();
            foreach (var о in new[] { тело, проценты })
                if (о != null) о.Подтверждена = !вПлан;
            // Each row is saved and the tracker cleared, so the next row's Local.Single sees only
            // its own new records.
            база.SaveChanges();
            // The id kept for a row is its body transfer, or the interest expense when there is no
            // body.
            записи.Add((тело ?? проценты)!.Ид);
            if (!вПлан) проведено++;
            база.ChangeTracker.Clear();
        }

        List<СобытиеКредита>? события = null;
        // Only a today-mode recalculation adds an event. The event records the bank balance and
        // its date, the contract balance, and either the bank payment or the new regular payment.
        if (впереди?.Пересчитан is { } пересчитан)
        {
            // The currency's decimal places format the amounts; 2 is used if the unit is not
            // found.
            var знаков = база.Единицы.AsNoTracking().Where(е => е.Ид == зачисление.ЕдиницаИд)
                .Select(е => (int?)е.ЗнаковПослеЗапятой).FirstOrDefault() ?? 2;
            string Д(long сумма) => Показать(сумма, знаков, false);
            события =
            [
                new СобытиеКредита(сегодня,
                    $"Учёт начат с долга по банку {Д(впереди.Долг)} на {впереди.ДолгНа:dd.MM.yyyy} " +
                    $"(по графику договора — {Д(впереди.ДолгПоДоговору)}): " +
                    (д.ПлатёжПоБанку is { } платёж
                        ? $"платёж по банку {Д(платёж)}, платежей впереди {впереди.Впереди.Count}"
                        : $"платёж впереди {Д(пересчитан.ОбычныйПлатёж)}, срок прежний"),
                    null, null)
            ];
        }
        // The contract is stored under the debt account id with the original parameters, not the
        // recalculated ones.
        Настройки.ПараметрыКредитов.Записать(база, счётИд, new СохранённыйКредит(название, д.Параметры.Сумма,
            д.Параметры.Ставка, д.Параметры.Выдан, д.Параметры.ПервыйПлатёж, д.Параметры.Платежей, д.Параметры.Вид,
            зачисление.Ид, оплата!.Ид, статьяИд, д.Параметры.ДеньПлатежа, события, false));
        сделка.Commit();
        // The result carries the original contract schedule, the ids written, the count of
        // confirmed rows and the opening debt.
        return (new ОткрытыйКредит(счётИд, получениеИд, записи, график, проведено, долг), []);
    }

    /// <summary>
    /// Счета долгов, которые ведутся как кредиты: с сохранённым договором либо с полученным кредитом и
    /// платежами по нему. <paramref name="иЭтот"/> показывается всегда.
    /// </summary>
    public IReadOnlyList<КредитВСписке> Кредиты(bool сАрхивными = false, Guid? иЭтот = null)
    {
        // Every non-group debt account is a candidate.
        var данные = база.Счета.AsNoTracking()
            .Where(с => !с.ЭтоГруппа && с.Вид == ВидСчёта.Долг)
            .Select(с => new { с.Ид, с.Название, с.Архивный, с.Порядок })
            .ToList();
        if (данные.Count == 0) return [];
        // Settings keys "кредит.<guid>" mark accounts that have a saved contract. A suffix that
        // fails to parse becomes Guid.Empty.
        var сДоговором = база.Настройки.AsNoTracking().Where(н => н.Ключ.StartsWith("кредит.")).Select(н => н.Ключ)
            .ToList().Select(к => Guid.TryParse(к.Substring("кредит.".Length), out var и) ? и : Guid.Empty)
            .ToHashSet();
        var иды = данные.Select(д => д.Ид).ToList();
        // Movements are loaded into memory per account and sorted by date, then by order within
        // the day.
        var движения = база.Движения.AsNoTracking().Where(д => иды.Contains(д.СчётИд))
            .Select(д => new { д.СчётИд, д.Сумма, д.Операция!.Дата, д.Операция.ПорядокВДне, д.Операция.Вид })
            .ToList().GroupBy(д => д.СчётИд).ToDictionary(
                г => г.Key, г => г.OrderBy(д => д.Дата).ThenBy(д => д.ПорядокВДне).ToList());
        // Without a contract, an account counts as a loan when its first movement is negative and
        // at least one positive transfer or exchange follows. For example, a first movement of
        // −100000 followed by a +5000 transfer qualifies.
        bool СПлатежами(Guid ид) => движения.TryGetValue(ид, out var м) && м[0].Сумма < 0
            && м.Any(д => д.Сумма > 0 && д.Вид is ВидОперации.Перевод or ВидОперации.Обмен);
        // && binds tighter than ||, so иЭтот is listed whatever its archive state or loan
        // evidence. Active accounts come before archived ones.
        return данные
            .Where(д => д.Ид == иЭтот || (сАрхивными || !д.Архивный)
                && (сДоговором.Contains(д.Ид) || СПлатежами(д.Ид)))
            .OrderBy(д => д.Архивный).ThenBy(д => д.Порядок).ThenBy(д => д.Название)
            .Select(д => new КредитВСписке(д.Ид, д.Название, д.Архивный, сДоговором.Contains(д.Ид))).ToList();
    }

    /// <summary>
    /// The full list with archived accounts is built only to check whether any archived loan
    /// exists.
    /// </summary>
    public bool ЕстьАрхивныеКредиты() => Кредиты(сАрхивными: true).Any(к => к.Архивный);

    /// <summary>
    /// Rolls back the transaction Открыть opened and drops tracked entities, so a later save on the
    /// same context cannot persist half-written records.
    /// </summary>
    private (ОткрытыйКредит? Кредит, IReadOnlyList<Возражение> Возражения) Откат(
        IReadOnlyList<Возражение> возражения)
    {
        база.Database.CurrentTransaction?.Rollback();
        база.ChangeTracker.Clear();
        return (null, возражения);
    }

    // --- Работа с одним платежом кредита -------------------------------------

    /// <summary>Запись платежа и записи процентов из её группы.</summary>
    public IReadOnlyList<Guid> ЗаписиПлатежа(Guid операцияИд)
    {
        var о = база.Операции.AsNoTracking().Where(x => x.Ид == операцияИд)
            .Select(x => new { x.Ид, x.ГруппаИд }).FirstOrDefault();
        if (о == null) return [];
        // An operation without a group is returned alone.
        if (о.ГруппаИд is { } группа) { }
        else return [о.Ид];
        // Only expense members of the group are added, so the result is the given record followed
        // by its interest records.
        var прочие = база.Операции.AsNoTracking()
            .Where(x => x.ГруппаИд == группа && x.Ид != о.Ид && x.Вид == ВидОперации.Расход)
            .Select(x => x.Ид).ToList();
        return [о.Ид, .. прочие];
    }

    public ИтогЗаписи ПровестиПлатежи(IEnumerable<Guid> платежи, DateOnly? наДату = null) =>
        Пометить(платежи, true, наДату);

    public ИтогЗаписи ВернутьВПлан(Guid платёж) => Пометить([платёж], false, null);

    /// <summary>
    /// Shared by both public methods: провести true confirms the records, false puts them back into
    /// the plan. наДату optionally moves each record's date.
    /// </summary>
    private ИтогЗаписи Пометить(IEnumerable<Guid> платежи, bool провести, DateOnly? наДату)
    {
        // Duplicates are removed so no record is toggled twice.
        var список = платежи.Distinct().ToList();
        if (список.Count == 0) return ИтогЗаписи.Плохо(new Возражение("платежи", "Не выбран платёж."));
        var служба = new СлужбаОпераций(база);
        using var сделка = база.Database.BeginTransaction();
        foreach (var ид in список)
        {
            // Each id expands to its body and interest records. A record that no longer exists
            // aborts the whole batch.
            var ветвь = ЗаписиПлатежа(ид);
            if (ветвь.Count == 0)
                return Откатить(ИтогЗаписи.Плохо(new Возражение("платежи",
                    "Записи платежа уже нет — её могли удалить в ленте.")));
            foreach (var запись in ветвь)
            {
                // Planned status is the inverse of провести.
                var итог = служба.Запланировать(запись, !провести);
                // Запись, помеченная успешно, переносится на указанную дату
                if (итог.Удалось && наДату is { } к)
                    итог = служба.ПеренестиДату(запись, к);
                // The first failure rolls back every record already changed in this batch.
                if (!итог.Удалось) return Откатить(итог);
            }
        }
        сделка.Commit();
        // Only the first id of the list is returned on success.
        return ИтогЗаписи.Хорошо(список[0]);
    }

    /// <summary>
    /// Same cleanup as Откат, but it keeps the ИтогЗаписи that reported the failure.
    /// </summary>
    private ИтогЗаписи Откатить(ИтогЗаписи итог)
    {
        база.Database.CurrentTransaction?.Rollback();
        база.ChangeTracker.Clear();
        return итог;
    }

    /// <summary>
    /// Платежи кредита в ленте: переводы тела на счёт долга вместе с записями их группы и отдельные
    /// записи процентов без группы с примечанием этого кредита со счёта оплаты.
    /// </summary>
    private List<ПлатёжВГрафике> ПлатежиКредита(Guid счётИд, СохранённыйКредит договор)
    {
        // These are the ids of every operation with a movement on the debt account.
        var своиИды = база.Движения.AsNoTracking().Where(д => д.СчётИд == счётИд)
            .Select(д => д.ОперацияИд).Distinct().ToList();
        // Only transfers and exchanges whose net amount on the debt account is positive are kept,
        // that is, money paid into the debt. The disbursement, being negative there, drops out.
        var переводы = база.Операции.AsNoTracking().Include(о => о.Движения)
            .Where(о => своиИды.Contains(о.Ид)).ToList()
            .Where(о => о.Вид is ВидОперации.Перевод or ВидОперации.Обмен
                && о.Движения.Where(д => д.СчётИд == счётИд).Sum(д => д.Сумма) > 0).ToList();
        var группы = переводы.Where(о => о.ГруппаИд.HasValue)
            .Select(о => о.ГруппаИд!.Value).Distinct().ToList();
        // Group members that do not touch the debt account are the interest expenses of grouped
        // payments.
        var чужие = группы.Count != 0
            ? база.Операции.AsNoTracking().Include(о => о.Движения)
                .Where(о => о.ГруппаИд != null && группы.Contains(о.ГруппаИд.Value) && !своиИды.Contains(о.Ид))
                .ToList()
            : new List<Операция>();
        // The closing quote keeps name "A" from matching notes of a loan named "AB".
        var начало = НачалоПримечания + договор.Название + "»";
        var взятые = чужие.Select(о => о.Ид).ToHashSet();
        // Ungrouped interest expenses are found by this loan's note prefix and a movement on the
        // paying account. Records already taken from groups are skipped.
        var прочие = база.Операции.AsNoTracking().Include(о => о.Движения).Where(
            о => о.Вид == ВидОперации.Расход && о.ГруппаИд == null
                && о.Примечание != null && о.Примечание.StartsWith(начало))
            .ToList()
            .Where(о => !взятые.Contains(о.Ид) && о.Движения.Any(д => д.СчётИд == договор.СчётОплаты))
            .ToList();
        var платежи = new List<ПлатёжВГрафике>();
        foreach (var о in переводы)
        {
            var свои = о.ГруппаИд is { } г
                ? чужие.Where(р => р.ГруппаИд == г).ToList()
                : new List<Операция>();
            var записи = new List<Операция> { о };
            записи.AddRange(свои);
            // Body is the net amount into the debt account, and interest is minus the sum of the
            // group members' movements. The payment counts as done if any of its records is
            // confirmed.
            платежи.Add(new ПлатёжВГрафике(о.Дата, записи,
                о.Движения.Where(д => д.СчётИд == счётИд).Sum(д => д.Сумма),
                свои.Sum(р => -р.Движения.Sum(д => д.Сумма)),
                записи.Any(р => р.Подтверждена),
                о.Примечание?.EndsWith(ПодписьДосрочного) ?? false,
                о.Примечание?.EndsWith(ПодписьРаньшеСрока) ?? false));
        }
        // A stand-alone interest record has zero body and is never marked as early repayment.
        foreach (var о in прочие)
            платежи.Add(new ПлатёжВГрафике(о.Дата, [о], 0, -о.Движения.Sum(д => д.Сумма),
                о.Подтверждена, false, о.Примечание?.EndsWith(ПодписьРаньшеСрока) ?? false));
        return платежи.OrderBy(п => п.Дата).ToList();
    }

    /// <summary>Платёж кредита по переводу тела: null — запись не перевод или не платёж кредита.</summary>
    public ПлатёжГрафика? ПлатёжГрафика(Guid переводИд)
    {
        var о = база.Операции.AsNoTracking().Include(о => о.Движения)
            .FirstOrDefault(о => о.Ид == переводИд);
        // Only a transfer with a note carrying a payment number can be a schedule payment.
        if (о?.Вид != ВидОперации.Перевод) return null;
        if (о.Примечание is not { } примечание) return null;
        var номер = НомерПлатежа(примечание); if (номер <= 0) return null;
        // Each receiving account is tried. The loan is the one whose saved contract name matches
        // the note prefix.
        foreach (var д in о.Движения.Where(д => д.Сумма > 0))
        {
            var договор = Настройки.ПараметрыКредитов.Прочитать(база, д.СчётИд);
            if (договор == null || !примечание.StartsWith(НачалоПримечания + договор.Название + "»")) continue;
            var найдено = System.Text.RegularExpressions.Regex.Match(примечание, " из (\\d+)");
            // Without " из N" in the note, the total falls back to the payment number itself.
            var всего = найдено.Success ? int.Parse(найдено.Groups[1].Value, CultureInfo.InvariantCulture) : номер;
            // Interest is minus the sum of all movements of the group's expense records, or 0
            // without a group.
            var сумма = о.ГруппаИд is { } г
                ? -база.Операции.AsNoTracking()
                    .Where(о => о.ГруппаИд == г && о.Ид != переводИд && о.Вид == ВидОперации.Расход)
                    .SelectMany(о => о.Движения).Sum(дв => дв.Сумма)
                : 0;
            return new ПлатёжГрафика(д.СчётИд, договор.Название, о.Дата, д.Сумма, сумма, номер, всего);
        }
        return null;
    }

    /// <summary>Предупреждение, если последний платёж нового графика в полтора раза и больше превышает обычный.</summary>
    private static string? ПоследнийБольшой(ГрафикКредита новый, long обычный, ИзменениеКредита изм, int знаков, string символ)
    {
        string Д(long сумма) => Показать(сумма, знаков, false) + (символ.Length > 0 ? " " + символ : string.Empty);
        // Schedules with fewer than two rows and a non-positive regular payment give no warning.
        if (новый?.Строки is not { Count: >= 2 } строки || обычный <= 0) return null;
        var последний = строки[строки.Count - 1];
        // Checks "last ≥ 1.5 × regular" in integers without division. For example, regular 10000
        // and last 15000 give 30000 < 30000, which is false, so the warning is shown with ratio
        // 1.5.
        if (последний.Платёж * 2 < обычный * 3) return null;
        var раз = (decimal)последний.Платёж / обычный;
        return $"Внимание: последний платёж {последний.Дата:dd.MM.yyyy} — {Д(последний.Платёж)}, в {раз:0.#} раза больше обычного ({Д(обычный)}). " +
            "При прежнем платеже срок не растёт, и весь остаток долга ложится на последний платёж. Чтобы платежи шли ровно, выберите «срок прежний»" +
            (изм.ТолькоПересчитать ? " или впишите платёж по банку." : ".");
    }

    /// <summary>Одиночный перевод на счёт кредита в одной валюте без группы и без номера платежа.</summary>
    private static bool ПростойПеревод(ПлатёжВГрафике п, Guid счётИд) =>
        п.Записи.Count == 1 && п.Записи[0] is { Вид: ВидОперации.Перевод } о
        && о.ГруппаИд == null && НомерПлатежа(о.Примечание) == 0 && !п.Досрочный && !п.РаньшеСрока
        && о.Движения.Count == 2 && о.Движения.Count(д => д.СчётИд == счётИд) == 1
        && о.Движения.Select(д => д.ЕдиницаИд).Distinct().Count() == 1;

    /// <summary>День первой записи по счёту кредита, если она позже <paramref name="прошлая"/>.</summary>
    private DateOnly НачалоПроцентов(Guid счётИд, DateOnly прошлая, DateOnly по)
    {
        // The earliest operation date on the account up to по is found. If it is later than
        // прошлая, interest starts there: for example, a first record on the 20th with прошлая on
        // the 1st gives the 20th.
        var первая = (from д in база.Движения.AsNoTracking()
                      join о in база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                      where д.СчётИд == счётИд && о.Дата <= по
                      select (DateOnly?)о.Дата).Min();
        return первая is { } день && день > прошлая ? день : прошлая;
    }

    private static int НомерПлатежа(string? примечание)
    {
        // A result of 0 means the note carries no payment number; callers treat 0 as "not a
        // numbered payment".
        if (примечание == null) return 0;
        var найдено = System.Text.RegularExpressions.Regex.Match(примечание, ": платёж (\\d+) из ");
        return найдено.Success ? int.Parse(найдено.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
    }

    /// <summary>Проценты на остаток долга с <paramref name="прошлая"/> по <paramref name="по"/> с учётом смен ставки.</summary>
    private long НабежалоПроцентов(Guid счётИд, СохранённыйКредит договор, DateOnly прошлая, DateOnly по)
    {
        // An empty or reversed period accrues nothing.
        if (по <= прошлая) return 0;
        var движения = (from д in база.Движения.AsNoTracking()
                        join о in база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                        where д.СчётИд == счётИд && о.Дата <= по
                        select new { о.Дата, д.Сумма }).ToList();
        // Only events that carry a previous rate count as rate changes, sorted by date.
        var смены = (договор.События ?? []).Where(с => с.СтавкаБыла != null).OrderBy(с => с.Дата).ToList();
        // The rate on a day is the previous rate of the first change dated on or after it, or the
        // current contract rate if no change follows. For example, with a change on the 10th from
        // 10 to 12, the 5th uses 10 and the 11th uses 12.
        decimal СтавкаНа(DateOnly день) => смены.FirstOrDefault(с => с.Дата >= день)?.СтавкаБыла ?? договор.Ставка;
        // Sub-periods are split at movement and rate-change dates strictly inside the period, and
        // the last one always ends at по.
        var точки = движения.Select(д => д.Дата).Concat(смены.Select(с => с.Дата))
            .Where(д => д > прошлая && д < по).Append(по).Distinct().OrderBy(д => д).ToList();
        var проценты = 0m;
        var начало = прошлая;
        foreach (var день in точки)
        {
            // The debt for each sub-period is minus the balance through its start, clipped at
            // zero.
            var долг = -движения.Where(д => д.Дата <= начало).Sum(д => д.Сумма);
            проценты += РасчётКредита.ПроцентыЗаПериод(Math.Max(долг, 0), СтавкаНа(начало.AddDays(1)), начало, день);
            начало = день;
        }
        // Fractional interest is rounded half away from zero to a whole amount.
        return (long)Math.Round(проценты, MidpointRounding.AwayFromZero);
    }

    // --- Изменение ставки процентов (реструктуризация) -------------------

    /// <summary>Содержит ли название слово без учёта регистра.</summary>
    internal static bool ContainsIgnoreCase(string название, string слово) =>
        название.Contains(слово, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>Меняется только будущее: прошедшие и проведённые платежи остаются как есть.</summary>
    public ИтогЗаписи ПрименитьИзменение(Guid счётИд, ИзменениеКредита изм, DateOnly сегодня)
    {
        // The preview supplies the refusal, the new schedule, the balance adjustment and the
        // early-payment split.
        var пересчёт = ПредпросмотрИзменения(счётИд, изм);
        if (пересчёт.Отказ is { } отказ)
            return ИтогЗаписи.Плохо(new Возражение("изм", отказ));
        var договор = Настройки.ПараметрыКредитов.Прочитать(база, счётИд);
        // Early-repayment transfers are not schedule payments, so they are excluded before
        // counting.
        var платежи = ПлатежиКредита(счётИд, договор).Where(п => !п.Досрочный).ToList();
        var будущие = платежи.Where(п => п.Дата > изм.Дата && !п.Проведён).ToList();
        // Numbering continues from the first future payment: "платёж 7 из 12" gives прошло 6. If
        // that payment has no number, numbered payments up to the change date are counted instead.
        var первыйНомер = будущие[0].Записи.Select(о => НомерПлатежа(о.Примечание)).FirstOrDefault(н => н > 0);
        var прошло = первыйНомер > 0
            ? первыйНомер - 1
            : платежи.Count(п => п.Дата <= изм.Дата
                && п.Записи.Any(о => о.Примечание?.Contains(": платёж ") ?? false));
        // A transaction is opened only when none is active. Under an outer transaction, commit and
        // rollback are left to its owner.
        var сделка = база.Database.CurrentTransaction == null ? база.Database.BeginTransaction() : null;
        Guid? статьяИд = null;

        ИтогЗаписи ОткатСделки(ИтогЗаписи итог)
        {
            сделка?.Rollback();
            база.ChangeTracker.Clear();
            return итог;
        }

        // Creates the own interest category at most once per call, and returns null when a
        // category is available.
        ИтогЗаписи? НужнаСтатья()
        {
            if (статьяИд.HasValue) return null;
            var статья = new СлужбаСтатей(база).Создать(СвояСтатья, ТипСтатьи.Расход, null, null, "percent", null, null, null);
            if (!статья.Удалось) return ИтогЗаписи.Плохо(статья.Возражения.ToArray());
            статьяИд = статья.Запись;
            return null;
        }

        string Д(long сумма) => Показать(сумма, пересчёт.Знаков, false)
            + (пересчёт.Символ.Length > 0 ? " " + пересчёт.Символ : string.Empty);

        try
        {
            var операции = new СлужбаОпераций(база) { ДальнийПлан = true };
            // A non-zero adjustment first reconciles the debt account at the change date to minus
            // ДолгНаДату, so the new schedule starts from the bank figure.
            if (пересчёт.Поправка != 0)
            {
                var сверка = new СлужбаСверки(база).Свериться(счётИд, изм.Дата, -пересчёт.ДолгНаДату, true);
                if (!сверка.Удалось) return ОткатСделки(сверка);
                база.ChangeTracker.Clear();
            }
            // The contract's category is reused while it still exists; otherwise the lookup runs.
            статьяИд = договор.Статья is { } ст0 && база.Статьи.Any(с => с.Ид == ст0) ? ст0 : СтатьяПроцентов();
            Guid? записьИд = null;

            if (изм.РаньшеСрока)
            {
                // A payment before its due date takes the next number, and the total becomes past
                // rows plus new rows.
                прошло++;
                var всего = прошло + (пересчёт.Новый?.Строки.Count ?? 0);
                var примечание = ПримечаниеПлатежа(договор.Название, прошло, всего) + " — " + ПодписьРаньшеСрока;
                var соСчёта = изм.СоСчёта ?? договор.СчётОплаты;
                var записи = new List<Операция>();
                // When the preview points to an existing ledger transfer, that transfer is
                // rewritten in place as this payment's body. The paying account is then taken from
                // its outgoing movement.
                if (пересчёт.ВЛенте is { } изЛенты)
                {
                    var запись = база.Операции.Include(о => о.Движения).Single(о => о.Ид == изЛенты);
                    var списание = запись.Движения.Single(д => д.СчётИд != счётИд);
                    // Both movements get the body with opposite signs, so the transfer stays
                    // balanced.
                    запись.Движения.Single(д => д.СчётИд == счётИд).Сумма = пересчёт.ТелоРаньше;
                    списание.Сумма = -пересчёт.ТелоРаньше;
                    запись.Примечание = примечание;
                    соСчёта = списание.СчётИд;
                    записи.Add(запись);
                }
                else if (пересчёт.ТелоРаньше > 0)
                {
                    var итог = операции.ЗаписатьПеревод(изм.Дата, соСчёта, счётИд, пересчёт.ТелоРаньше,
                        null, примечание, null, null);
                    if (!итог.Удалось) return ОткатСделки(итог);
                    записи.Add(база.Операции.Local.Single(о => о.Ид == итог.Запись!.Value));
                }
                if (пересчёт.ПроцентыРаньше > 0)
                {
                    if (НужнаСтатья() is { } нетСтатьи) return ОткатСделки(нетСтатьи);
                    var итог = операции.ЗаписатьРасход(изм.Дата, соСчёта,
                        [new СтрокаВвода(статьяИд!.Value, пересчёт.ПроцентыРаньше, null, null, null, null, null, null, null)],
                        null, null, null, примечание, null, 0, null, null);
                    if (!итог.Удалось) return ОткатСделки(итог);
                    записи.Add(база.Операции.Local.Single(о => о.Ид == итог.Запись!.Value));
                }
                if (записи.Count == 2)
                    записи[0].ГруппаИд = записи[1].ГруппаИд = Guid.CreateVersion7();
                // A rewritten record keeps its confirmation; a new one is confirmed when dated
                // today or earlier.
                var проведена = пересчёт.ВЛенте.HasValue ? записи[0].Подтверждена : изм.Дата <= сегодня;
                foreach (var запись in записи)
                    запись.Подтверждена = проведена;
                база.SaveChanges();
                записьИд = записи.FirstOrDefault()?.Ид;
                база.ChangeTracker.Clear();
            }
            else if (изм.Досрочно > 0)
            {
                // A prepayment is a plain transfer carrying the early-repayment suffix. It is
                // planned when dated after today.
                var итог = операции.ЗаписатьПеревод(изм.Дата, изм.СоСчёта ?? договор.СчётОплаты, счётИд, изм.Досрочно,
                    null, $"{НачалоПримечания}{договор.Название}»: {ПодписьДосрочного}", null, null);
                if (!итог.Удалось) return ОткатСделки(итог);
                записьИд = итог.Запись;
                if (изм.Дата > сегодня)
                    операции.Запланировать(итог.Запись!.Value, true);
            }

            // Only unconfirmed records of future payments are deleted; confirmed ones stay as they
            // are.
            foreach (var о in будущие.SelectMany(п => п.Записи).Where(о => !о.Подтверждена))
            {
                var итог = операции.Удалить(о.Ид);
                if (!итог.Удалось) return ОткатСделки(итог);
                база.ChangeTracker.Clear();
            }
            база.ChangeTracker.Clear();

            if (пересчёт.Новый is { } новый)
            {
                // The category is needed only when the new schedule has overpayment.
                if (новый.Переплата > 0 && НужнаСтатья() is { } нетСтатьи) return ОткатСделки(нетСтатьи);
                var всего = прошло + новый.Строки.Count;
                // New rows come from the contract's paying account, numbered after прошло, and all
                // stay planned.
                foreach (var строка in новый.Строки)
                {
                    var примечание = ПримечаниеПлатежа(договор.Название, прошло + строка.Номер, всего);
                    Операция? тело = null, проценты = null;
                    if (строка.Тело > 0)
                    {
                        var итог = операции.ЗаписатьПеревод(строка.Дата, договор.СчётОплаты, счётИд, строка.Тело,
                            null, примечание, null, null);
                        if (!итог.Удалось) return ОткатСделки(итог);
                        тело = база.Операции.Local.Single(о => о.Ид == итог.Запись!.Value);
                    }
                    if (строка.Проценты > 0)
                    {
                        var итог = операции.ЗаписатьРасход(строка.Дата, договор.СчётОплаты,
                            [new СтрокаВвода(статьяИд!.Value, строка.Проценты, null, null, null, null, null, null, null)],
                            null, null, null, примечание, null, 0, null, null);
                        if (!итог.Удалось) return ОткатСделки(итог);
                        проценты = база.Операции.Local.Single(о => о.Ид == итог.Запись!.Value);
                    }
                    if (тело == null && проценты == null) continue;
                    if (тело != null && проценты != null)
                        тело.ГруппаИд = проценты.ГруппаИд = Guid.CreateVersion7();
                    foreach (var о in new[] { тело, проценты })
                        if (о != null) о.Подтверждена = false;
                    база.SaveChanges();
                    база.ChangeTracker.Clear();
                }
            }

            // The event list is copied, and the contract is then rewritten with a with-expression
            // rather than changed in place.
            var события = (договор.События ?? []).ToList();
            if (изм.РаньшеСрока)
            {
                var как = изм.ПлатёжПоБанку is { } платёж
                    ? "платёж по банку " + Д(платёж)
                    : изм.КорочеСрок ? "сокращён срок" : "уменьшен платёж";
                события.Add(new СобытиеКредита(изм.Дата, пересчёт.ДолгПосле == 0
                    ? $"Платёж раньше срока {Д(изм.Досрочно)} — кредит погашен полностью"
                    : $"Платёж раньше срока {Д(изм.Досрочно)}: проценты {Д(пересчёт.ПроцентыРаньше)}, в тело {Д(пересчёт.ТелоРаньше)}; " +
                      $"платёж {пересчёт.Закрыт:dd.MM.yyyy} закрыт — {как}",
                    null, null));
            }
            else if (изм.Досрочно > 0)
            {
                события.Add(new СобытиеКредита(изм.Дата, пересчёт.ДолгПосле != 0
                    ? $"Досрочное погашение {Д(изм.Досрочно)} — {(изм.КорочеСрок ? "сокращён срок" : "уменьшен платёж")}"
                    : $"Досрочное погашение {Д(изм.Досрочно)} — кредит погашен полностью",
                    null, null));
            }
            // A rate change stores the old and new rates. НабежалоПроцентов reads the old rate
            // back from such events.
            if (изм.НоваяСтавка is { } ставка && ставка != договор.Ставка)
                события.Add(new СобытиеКредита(изм.Дата, $"Ставка {договор.Ставка:0.###} % → {ставка:0.###} %",
                    договор.Ставка, ставка));
            // A pure recalculation without prepayment or rate change still leaves an event,
            // mentioning the bank balance when an adjustment was made.
            if (изм.ТолькоПересчитать && изм.Досрочно == 0 && изм.НоваяСтавка == null)
            {
                var как = изм.ПлатёжПоБанку is { } платёж
                    ? $"платёж по банку {Д(платёж)}, платежей впереди {пересчёт.ПлатежейСтало}"
                    : изм.КорочеСрок ? "платёж прежний" : "срок прежний";
                события.Add(new СобытиеКредита(изм.Дата, пересчёт.Поправка != 0
                    ? $"Пересчитан график от долга по банку {Д(пересчёт.ДолгНаДату)} (по записям было {Д(пересчёт.ДолгПоЗаписям)}) — {как}"
                    : $"Пересчитан график от долга {Д(пересчёт.ДолгНаДату)} — {как}",
                    null, null));
            }

            // With ЗапомнитьРаньшеСрока the flag takes the current value; otherwise it can only be
            // switched on.
            Настройки.ПараметрыКредитов.Записать(база, счётИд, договор with
            {
                Ставка = изм.НоваяСтавка ?? договор.Ставка,
                События = события,
                РаньшеСрока = изм.ЗапомнитьРаньшеСрока ? изм.РаньшеСрока : договор.РаньшеСрока || изм.РаньшеСрока
            });
            сделка?.Commit();
            return ИтогЗаписи.Хорошо(записьИд ?? счётИд);
        }
        finally
        {
            // Disposal runs on every exit; an own transaction not committed by then is rolled back
            // by EF Core.
            сделка?.Dispose();
        }
    }

    /// <summary>
    /// One schedule payment as found in the ledger: its records, body, interest, whether any record
    /// is confirmed, and flags read from note suffixes.
    /// </summary>
    private sealed record ПлатёжВГрафике(DateOnly Дата, IReadOnlyList<Операция> Записи, long Тело, long Проценты,
        bool Проведён, bool Досрочный = false, bool РаньшеСрока = false);
}
