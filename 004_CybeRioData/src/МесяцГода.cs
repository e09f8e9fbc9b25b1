namespace CybeRio.Data;

/// <summary>
/// A month's future share is what is left of income after its already-lived part, minus the same
/// for spending. Example: income 100 with 40 behind, spending 70 with 30 behind, gives 60 − 40 =
/// 20.
/// </summary>
public sealed record МесяцГода(
    /// <summary>Первый день месяца — или первый кусочек, если месяц начала режет день доходов.</summary>
    DateOnly Начало,
    ВидМесяцаГода Вид,
    long Доход,
    long Расход,
    /// <summary>Часть этого месяца уже пережита.</summary>
    long ДоходУже,
    long РасходУже,
    long ДоходПоПлану = 0,
    long РасходПоПлану = 0,
    bool ДоУчёта = false,
    /// <summary>Долги перетекают, но не входят в доход и расход.</summary>
    long ВзятоВДолг = 0,
    long ОтданоПоДолгам = 0,
    long ВзятоВпереди = 0,
    long ОтданоВпереди = 0)
{
    /// <summary>
    /// Counts the whole month, including any part already lived, whatever its kind.
    /// </summary>
    public long Осталось => Доход - Расход;

    /// <summary>Сколько потока пройдёт только здесь и дальше: будущее, ещё не случившееся.</summary>
    public long ОсталосьВпереди => Вид == ВидМесяцаГода.Прошло ? 0 : Доход - ДоходУже - (Расход - РасходУже);

    /// <summary>Прирост того, что переживёт месяц, без взятого и отданного впереди по долгам.</summary>
    public long КапиталВпереди => Вид == ВидМесяцаГода.Прошло ? 0 : ОсталосьВпереди - (ВзятоВпереди - ОтданоВпереди);
}

/// <summary>
/// Год из месяцев: доход и расход лежат в месяцах, год их суммирует.
/// </summary>
public sealed record ГодЦеликом(
    IReadOnlyList<МесяцГода> Месяцы,
    long ДоходОбычно,
    long РасходОбычно,
    int МесяцевИстории,
    long ДеньгиСейчас,
    long КапиталСейчас,
    int СроковПоПлану)
{
    /// <summary>
    /// Fewer than three months of history counts as little.
    /// </summary>
    public bool МалоИстории => МесяцевИстории < 3;
    public long Доход => Месяцы.Sum(м => м.Доход);
    public long Расход => Месяцы.Sum(м => м.Расход);
    public long Осталось => Доход - Расход;
    public long ОсталосьВпереди => Месяцы.Sum(м => м.ОсталосьВпереди);
    /// <summary>
    /// Past months add zero. In the example, 10 borrowed and 4 repaid ahead turn 20 into 14.
    /// </summary>
    public long КапиталВпереди => Месяцы.Sum(м => м.КапиталВпереди);
    /// <summary>В этом году деньги приходили или уходили по долгам.</summary>
    public bool ЕстьДолги => Месяцы.Any(м => м.ВзятоВДолг != 0 || м.ОтданоПоДолгам != 0);
}
