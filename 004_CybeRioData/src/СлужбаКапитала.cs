using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Чистый капитал по срезам. Остатки по счетам в любой валюте, приведённые
/// в базовую единицу по курсу на дату, плюс запас товаров, когда включено
/// «Своё дело». Счета вне итогов в расчёт не входят.
///
/// Итог — целое в базовой единице; точное значение с дробной частью
/// хранится в Точно, разбор изменения за период берётся от него.
/// </summary>
public sealed class СлужбаКапитала
{
    private КонтекстБазы база;
    private readonly СлужбаКурсов _курсы;

    private readonly Dictionary<DateOnly, Dictionary<Guid, long>> _остатки;
    private readonly Dictionary<(DateOnly, bool), СрезКапитала> _срезы;
    private readonly Dictionary<(DateOnly, DateOnly), ИзменениеКапитала> _изменения;
    private List<Счёт>? _счета;
    private bool? _своёДело;

    public СлужбаКапитала(КонтекстБазы база, СлужбаКурсов? курсы = null)
    {
        this.база = база;
        _курсы = курсы ?? new СлужбаКурсов(база);
        _остатки = [];
        _срезы = [];
        _изменения = [];
    }

    /// <summary>Общий для окна отчёта счётчик средних курсов.</summary>
    public СлужбаКурсов Курсы => _курсы;

    /// <summary>
    /// The accounts and the mode flag are read once per instance. Like the snapshot caches, they
    /// never see later changes.
    /// </summary>
    private List<Счёт> ВсеСчета => _счета ??= [.. база.Счета.AsNoTracking()];
    private bool СвоёДело => _своёДело ??= CybeRio.Data.Настройки.СвоёДело.Включено(база);

    /// <summary>
    /// Остатки по счетам на дату в самой валюте счёта.
    /// </summary>
    public IReadOnlyDictionary<Guid, long> ОстаткиНаДату(DateOnly дата) => Остатки(дата);

    /// <summary>
    /// Капитал как он стоит на конец дня: все движения за эту дату уже учтены.
    /// </summary>
    public СрезКапитала НаДату(DateOnly дата) => НаДату(дата, доНачала: false);

    /// <summary>
    /// Капитал до первого дня периода, без его движений: на конец предыдущего
    /// дня, а для самой ранней даты — пустой срез.
    /// </summary>
    public СрезКапитала НаКанун(DateOnly с) => с == DateOnly.MinValue ? НаДату(с, доНачала: true)
        : НаДату(с.AddDays(-1));

    private СрезКапитала НаДату(DateOnly дата, bool доНачала)
    {
        // The key includes доНачала because MinValue can be both the empty opening snapshot and an
        // ordinary end-of-day one.
        if (_срезы.TryGetValue((дата, доНачала), out var готов)) return готов;
        var базовая = _курсы.Базовая;
        var счета = ВсеСчета.Where(с => !с.ЭтоГруппа && !с.ВнеИтогов).ToList();
        var остатки = доНачала ? new Dictionary<Guid, long>() : Остатки(дата);
        var доли = new List<ДоляСчёта>();
        var итог = 0m;
        foreach (var сч in счета)
        {
            var остаток = остатки.GetValueOrDefault(сч.Ид);
            var единица = _курсы.Единица(сч.ЕдиницаИд);
            var своя = базовая != null && сч.ЕдиницаИд == базовая.Ид;
            var доля = _курсы.ВБазовой(остаток, сч.ЕдиницаИд, дата);
            // An account with no rate still gets a share, with a null base value, but adds nothing
            // to the total.
            if (доля is { } в) итог += в;
            доли.Add(new ДоляСчёта(сч.Ид, сч.Название, сч.Путь, сч.Вид, остаток,
                единица?.Символ is { Length: > 0 } с ? с : единица?.Код ?? string.Empty,
                единица?.ЗнаковПослеЗапятой ?? 2,
                доля is { } д2 ? Деньги.ДоМинорной(д2) : null) { Своя = своя });
        }
        // Null base values count as 0. The count only includes accounts with a nonzero balance.
        var виды = Enum.GetValues<ВидСчёта>()
            .Select(вид => new ДоляВида(вид, доли.Where(д => д.Вид == вид).Sum(д => д.ВБазовой ?? 0),
                доли.Count(д => д.Вид == вид && д.Своё != 0))).ToList();
        // Запас товаров входит в капитал, только когда «Своё дело» включено.
        // В срез на начало он не входит.
        var товар = !доНачала && СвоёДело ? new СлужбаТоваров(база).ВТовареНаДату(дата) : 0L;
        итог += товар;
        var срез = new СрезКапитала(дата, Деньги.ДоМинорной(итог), [.. виды],
            [.. доли]) { Точно = итог, Запас = товар };
        _срезы[(дата, доНачала)] = срез;
        return срез;
    }

    public ИзменениеКапитала ЗаПериод(DateOnly с, DateOnly по)
    {
        if (_изменения.TryGetValue((с, по), out var готов)) return готов;
        var базовая = _курсы.Базовая;
        var доНачала = с == DateOnly.MinValue;
        // DateOnly.MinValue has no previous day, and AddDays(-1) would throw. For it the eve stays
        // MinValue, and the opening snapshot is the empty one.
        var накануне = доНачала ? с : с.AddDays(-1);
        var начало = НаКанун(с);
        var конец = НаДату(по);
        var движения = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(х => х.о.Дата >= с && х.о.Дата <= по && х.о.Подтверждена)
            .Select(х => new { х.о.Ид, х.о.Вид, х.о.Дата, х.д.СчётИд, х.д.ЕдиницаИд, х.д.Сумма })
            .ToList();
        var вне = ВсеСчета.Where(сч => сч.ВнеИтогов).Select(сч => сч.Ид).ToHashSet();
        // Grouped by operation id, so every leg of an operation that touches an off-total account
        // goes to доСвои in one sum. The off-total legs themselves are skipped below.
        HashSet<Guid> задетыеВне = вне.Count == 0 ? [] : движения.Where(д => вне.Contains(д.СчётИд)).Select(д => д.Ид).ToHashSet();
        long О(decimal з) => Деньги.ДоМинорной(з);
        decimal поступления = 0, расходы = 0, коррекции = 0, обмен = 0, вСвоих = 0, доСвои = 0;
        var принятыеПрежние = new HashSet<Guid>();
        var расходныеСтатьи = Возврат.РасходныеСтатьи(база);
        var целиком = Возврат.ЦеликомВозвраты(база, с, по, расходныеСтатьи);
        var долиСвоих = НеУчитывать.Доли(база, с, по);
        var сДолей = new HashSet<Guid>();
        var доПоступлений = new HashSet<Guid>();
        var доРасходов = new HashSet<Guid>();
        var доКоррекций = new HashSet<Guid>();
        var долиВнеПериода = 0;
        foreach (var д in движения)
        {
            if (вне.Contains(д.СчётИд)) continue;
            var в = _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата);
            // A movement with no rate is only counted here. It stays out of every line, so its
            // effect ends up in the remainder.
            if (в == null) { долиВнеПериода++; continue; }
            // Операции, задевшие счёт вне итогов, идут одной суммой.
            if (задетыеВне.Contains(д.Ид)) { доСвои += в.Value; принятыеПрежние.Add(д.Ид); continue; }
            // Доля поступления или расхода, которую не учитывают, выносится
            // отдельно; остаток идёт в свою строку.
            if (д.Вид is ВидОперации.Расход or ВидОперации.Доход && долиСвоих.TryGetValue(д.Ид, out var доля))
            {
                // With доля 0.25 and в = -200, -50 goes to вСвоих and -150 goes on as an expense.
                // With доля of 1 or more, the whole movement goes to вСвоих.
                var долей = в.Value * доля;
                вСвоих += долей;
                сДолей.Add(д.Ид);
                if (доля >= 1) continue;
                в -= долей;
            }
            switch (д.Вид)
            {
                case ВидОперации.Расход:
                    // Expenses are kept positive, which is why they are subtracted in
                    // прибыльПрочего.
                    расходы += -в.Value;
                    доРасходов.Add(д.Ид);
                    break;
                case ВидОперации.Доход:
                    // Полный возврат уменьшает расходы, а не пополняет поступления.
                    if (целиком.Contains(д.Ид))
                    {
                        // A refund is positive, so it lowers expenses.
                        расходы -= в.Value;
                        доРасходов.Add(д.Ид);
                        break;
                    }
                    поступления += в.Value;
                    доПоступлений.Add(д.Ид);
                    break;
                case ВидОперации.Переоценка:
                    коррекции += в.Value;
                    доКоррекций.Add(д.Ид);
                    break;
                case ВидОперации.Обмен:
                case ВидОперации.НачальныйОстаток:
                    обмен += в.Value;
                    break;
            }
        }
        // Разница курсов между концами перевода: учитывается, только если
        // для всех его движений нашёлся курс.
        var разницаПереводов = 0m;
        // Transfer legs are summed in the base currency. Legs in the same unit cancel, and legs in
        // different units leave the rate difference. A transfer is dropped whole if any leg lacks
        // a rate.
        foreach (var группа in движения.Where(д => д.Вид == ВидОперации.Перевод && !задетыеВне.Contains(д.Ид)).GroupBy(д => д.Ид))
        {
            decimal в = 0;
            var все = true;
            foreach (var д in группа)
            {
                var б = _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата);
                if (б == null) { все = false; continue; }
                в += б.Value;
            }
            if (все) разницаПереводов += в;
        }
        var переоценка = 0m;
        // Without a base currency no revaluation is computed, and its effect falls into the
        // remainder.
        if (базовая != null)
        {
            // Переоценка остатков в чужой валюте с начала до конца периода.
            var остаткиДо = доНачала ? new Dictionary<Guid, long>() : Остатки(накануне);
            var счётаПеречня = ВсеСчета.ToDictionary(a => a.Ид);
            foreach (var (счётИд, остаток) in остаткиДо)
            {
                if (счётаПеречня.GetValueOrDefault(счётИд) is { } сч && !сч.ВнеИтогов
                    && сч.ЕдиницаИд != базовая.Ид && остаток != 0)
                {
                    // The opening balance is valued at the end rate and at the eve rate. For
                    // example, 100 units at 90 and then at 95 give +500.
                    var конец_ = _курсы.ВБазовой(остаток, сч.ЕдиницаИд, по);
                    var начало_ = _курсы.ВБазовой(остаток, сч.ЕдиницаИд, накануне);
                    if (конец_ != null && начало_ != null) переоценка += конец_.Value - начало_.Value;
                }
            }
            // Переоценка движений в чужой валюте с их даты до конца периода.
            foreach (var д in движения.Where(д => д.ЕдиницаИд != базовая.Ид && д.Сумма != 0 && !вне.Contains(д.СчётИд)))
            {
                // Each movement in a foreign unit is revalued from its own date to the end of the
                // period. Either rate missing skips it.
                var было = _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, по);
                var осталось = _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата);
                if (было != null && осталось != null) переоценка += было.Value - осталось.Value;
            }
        }
        // The opening stock is 0 for the empty snapshot.
        var запасИзменение = конец.Запас - начало.Запас;
        var прибыльПрочего = поступления - расходы + вСвоих + коррекции + обмен + переоценка
            + разницаПереводов + запасИзменение + доСвои;
        // The remainder is what the other lines do not explain. If the exact totals go from 1000
        // to 1300 and the explained parts add up to 250, it is 50.
        var прибыль = конец.Точно - начало.Точно - прибыльПрочего;
        return _изменения[(с, по)] = new ИзменениеКапитала(с, по,
            начало.Всего, конец.Всего, О(поступления), О(расходы), О(обмен),
            О(коррекции), О(переоценка), О(разницаПереводов), О(прибыль),
            доПоступлений.Count, доРасходов.Count, доКоррекций.Count, долиВнеПериода,
            начало.БезЦены, конец.БезЦены, О(запасИзменение), О(вСвоих),
            сДолей.Count, О(доСвои), принятыеПрежние.Count);
    }

    // Остатки по счетам на конец даты: сумма подтверждённых движений по
    // каждому счёту. Повторный запрос той же даты берётся из кеша.
    private Dictionary<Guid, long> Остатки(DateOnly дата)
    {
        if (_остатки.TryGetValue(дата, out var готовы)) return готовы;
        // Only confirmed operations up to and including the date are summed. An account with no
        // movements is absent, and callers read it as 0.
        return _остатки[дата] = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(х => х.о.Дата <= дата && х.о.Подтверждена)
            .GroupBy(х => х.д.СчётИд, х => х.д)
            .Select(г => new { СчётИд = г.Key, Сумма = г.Sum(д => д.Сумма) })
            .ToList()
            .ToDictionary(о => о.СчётИд, о => о.Сумма);
    }

}
