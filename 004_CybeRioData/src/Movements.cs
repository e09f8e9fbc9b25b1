#nullable enable
namespace CybeRio.Data;

/// <summary>
/// Движение по одному счёту за период: остаток на начало, обороты с разбивкой по типу
/// пары и остаток на конец.
///
/// <para>Зачем такая разбивка, а не просто «приход/расход»: перевод между своими счетами —
/// это траты одного лежат приходом на другом и в чистом движении учёта не считаются. Если
/// складывать пришедшее и ушедшее в лоб, то переезд денег между счетами раздувает оба итога
/// и превращает «куда квартал ушло» в «куда квартал ушло плюс сколько туда зашло
/// переводами». Разносить обороты сразу по статьям — значит уметь отвечать на
/// вопросы честнее и ничего не прятать.</para>
///
/// <para>Пришло     = Доходы + ПереводыНа + ПрочееПлюс<br/>
/// Ушло       = Расходы + ПереводыС + ПрочееМинус<br/>
/// НаКонец    = НаНачало + Пришло − Ушло</para>
/// </summary>
public sealed record ДвижениеСчёта(
    Guid СчётИд, string Название, Guid? РодительИд, string Путь,
    Core.ВидСчёта Вид, bool Архивный,
    Guid ЕдиницаИд, int Знаков, string Символ,
    long НаНачало, long Доходы, long ПереводыНа, long ПрочееПлюс,
    long Расходы, long ПереводыС, long ПрочееМинус)
{
    /// <summary>
    /// This includes transfers, so it is gross inflow rather than income. The long sums are
    /// unchecked and wrap on overflow.
    /// </summary>
    public long Пришло => Доходы + ПереводыНа + ПрочееПлюс;
    public long Ушло => Расходы + ПереводыС + ПрочееМинус;
    /// <summary>
    /// Computed on every read and not stored, so it cannot drift from the parts. For example,
    /// НаНачало 1000, Пришло 300 and Ушло 450 give 850.
    /// </summary>
    public long НаКонец => НаНачало + Пришло - Ушло;

    /// <summary>Ни остатка на начало, ни движений.</summary>
    public bool Пусто => НаНачало == 0 && Пришло == 0 && Ушло == 0;
}

/// <summary>
/// Обороты по одной группе счетов. Только обороты, остатки для группы не считаются.
/// </summary>
public readonly record struct Оборот(long Пришло, long Ушло)
{
    /// <summary>
    /// This is negative when more went out than came in. For example, 200 in and 500 out gives
    /// −300.
    /// </summary>
    public long Сальдо => Пришло - Ушло;
}
