using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Data.Настройки;

namespace CybeRio.Data.Кредиты;

/// <summary>Строка графика/факта для отчёта по карточке: плановая либо фактическая выплата.</summary>
public sealed record СтрокаОтчётаКредита(DateOnly Дата, string Что, long? Получено, long? Платёж, long? Проценты, long? Тело,
    long Остаток, bool Проведена, string Примечание, Guid ОперацияИд = default, bool? ТелоПроведено = null)
{
    /// <summary>Тело действительно ушло — проведены обе операции платежа (ТелоПроведено), иначе отдельно Проведена.</summary>
    public bool ТелоУшло => ТелоПроведено ?? Проведена;
}

/// <summary>Отчёт по карточке кредита/долга: сам договор и плановый/фактический график платежей.</summary>
public sealed record ОтчётКредита(string Название, string Символ, int Знаков, СохранённыйКредит Договор,
    string? СчётЗачисления, string? СчётОплаты, string Статья, IReadOnlyList<СтрокаОтчётаКредита> Строки)
{
    /// <summary>
    /// Rows with no Платёж, such as the opening balance or receipts, are left out of every total
    /// and count below.
    /// </summary>
    private IEnumerable<СтрокаОтчётаКредита> Платежи => Строки.Where(с => с.Платёж is not null);

    /// <summary><i>Выплачено тела суммой</i>: проведённые платежи (с учётом досрочных погашений).</summary>
    public long ВыплаченоТела => Платежи.Where(с => с.ТелоУшло).Sum(с => с.Тело ?? 0L);

    /// <summary><i>Выплачено процентов суммой</i>: только проведённые платежи.</summary>
    public long ВыплаченоПроцентов => Платежи.Where(с => с.Проведена).Sum(с => с.Проценты ?? 0L);

    /// <summary><i>Осталось выплатить тела суммой</i>: непроведённые платежи (с учётом досрочных).</summary>
    public long ОсталосьТелаПоПлану => Платежи.Where(с => !с.ТелоУшло).Sum(с => с.Тело ?? 0L);

    /// <summary><i>Осталось выплатить процентов суммой</i>: только непроведённые платежи.</summary>
    public long ОсталосьПроцентовПоПлану => Платежи.Where(с => !с.Проведена).Sum(с => с.Проценты ?? 0L);

    /// <summary><i>Выплачено платежей</i>: количество проведённых платежей.</summary>
    public int ПлатежейПроведено => Платежи.Count(с => с.Проведена);

    /// <summary><i>Осталось выплатить платежей</i>: количество непроведённых платежей.</summary>
    public int ПлатежейВПлане => Платежи.Count(с => !с.Проведена);

    /// <summary>Тело, с которого начат договор без полного комплекта (баланс учёта &lt; &lt;Сумма&gt;, посев «Начальный остаток»).</summary>
    public long ПогашеноДоУчёта =>
        Договор is { } д && Строки.FirstOrDefault(с => с.Что == "Начальный остаток") is { } ст
            ? Math.Max(0L, д.Сумма - ст.Остаток)
            : 0L;

    /// <summary>Число платежей, пройденных мимо учёта (парсит «платёж N из …» из примечания первого факт-шага).</summary>
    public int ПлатежейДоУчёта
    {
        get
        {
            // The note is parsed only when something was repaid before tracking, so a stray match
            // on a fully tracked contract gives 0.
            if (ПогашеноДоУчёта <= 0) return 0;
            // Only the first payment row's note is read; no payments or a null note give an empty
            // string, no match and 0.
            var m = Regex.Match(Платежи.FirstOrDefault()?.Примечание ?? "", @": платёж (\d+) из ");
            // Payment N is the first tracked one, so "платёж 5 из 12" means 4 payments were made
            // before tracking.
            return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : 0;
        }
    }

    /// <summary><i>Осталось долга суммой</i>: Σ дельт баланса по платежам сверх проведённого тела
    /// (досрочные гасят без нового платежа).</summary>
    public long ОсталосьДолга
    {
        get
        {
            long долг = 0, пред = 0;
            foreach (var с in Строки)
            {
                // Each delta is taken against the previous row of any kind. For example, balances
                // 100 then 90, with the second row's body gone, add −10.
                if (с.ТелоУшло) долг += с.Остаток - пред;
                // The base moves on every row, so a row whose body has not gone still sets the
                // base for the next delta.
                пред = с.Остаток;
            }
            return долг;
        }
    }
}
