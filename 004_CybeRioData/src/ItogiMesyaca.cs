using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>
/// Итоги закрытого месяца.
/// </summary>
public sealed partial class СлужбаИтоговМесяца
{
    private readonly КонтекстБазы dbContext;

    public СлужбаИтоговМесяца(КонтекстБазы база)
    {
        dbContext = база;
    }

    /// <summary>
    /// Месяц плитки: до <see cref="ПлиткаДоЧисла"/>-го включительно — итоги прошлого, позже плитки нет.
    /// </summary>
    public const int ПлиткаДоЧисла = 10;

    /// <summary>Сколько крупных трат спросить.</summary>
    public const int КрупныхТрат = 5;

    private DateOnly? _начало;
    private bool _началоЧитано;

    private static readonly System.Globalization.CultureInfo Ру = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>Названия месяцев по-русски, со строчной.</summary>
    public static readonly string[] Месяцы = { "январь", "февраль", "март", "апрель", "май", "июнь",
        "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };

    /// <summary>Название месяца по-русски с заглавной: «Май 2026».</summary>
    public static string Название(DateOnly месяц)
    {
        // Only the first letter is upper-cased, with a fixed culture, so the result does not
        // depend on the machine. Month 5 gives "май", which becomes "Май 2026".
        char з = char.ToUpper(Месяцы[месяц.Month - 1][0], Ру);
        return з + Месяцы[месяц.Month - 1][1..] + " " + месяц.Year.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Дата первой подтверждённой операции не раньше правдоподобной даты; читается один раз.
    /// </summary>
    public DateOnly? НачалоУчёта()
    {
        // The separate flag lets a null result be cached too. Without it, a table with no
        // confirmed operations would be queried again on every call.
        if (!_началоЧитано)
        {
            // Раньше правдоподобной даты своих операций быть не может.
            _начало = dbContext.Операции.AsNoTracking()
                .Where(о => о.Подтверждена && о.Дата >= Правдоподобно)
                .OrderBy(о => о.Дата)
                .Select(о => (DateOnly?)о.Дата)
                .FirstOrDefault();

            _началоЧитано = true;
        }

        return _начало;
    }

    /// <summary>Раньше этого ничего своего быть не может.</summary>
    private static readonly DateOnly Правдоподобно = new(2000, 1, 1);

    /// <summary>
    /// Месяц закрыт: он уже кончился, и учёт к его началу уже шёл.
    /// </summary>
    public bool Полный(DateOnly месяц, DateOnly сегодня)
    {
        var начало = new DateOnly(месяц.Year, месяц.Month, 1);

        // Year 9999 is excluded so that AddMonths(1) below cannot go past DateOnly.MaxValue and
        // throw.
        if (начало < Правдоподобно || начало.Year >= 9999)
        {
            return false;
        }

        // The date test comes first, so the database is read only for months that are already
        // over. For example, May 2026 counts as closed from 1 June 2026, and only if the first
        // operation is on or before 1 May. If there are no operations, the month is never closed.
        return начало.AddMonths(1) <= сегодня && НачалоУчёта() is { } учёт && учёт <= начало;
    }

    /// <summary>
    /// О каком месяце плитка сейчас. До числа <see cref="ПлиткаДоЧисла"/> — о прошлом, если он полный;
    /// после числа — ни о каком.
    /// </summary>
    public DateOnly? МесяцПлитки(DateOnly сегодня)
    {
        // Day 11 and later give null.
        if (сегодня.Day > ПлиткаДоЧисла)
        {
            return null;
        }

        // In January this gives December of the previous year, e.g. 5 Jan 2026 → 1 Dec 2025.
        var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-1);
        return Полный(месяц, сегодня) ? месяц : null;
    }

    /// <summary>Три числа — для памятки, где каждая строка на счету.</summary>
    public (long Деньги, long Долг, int Дела) Коротко(DateOnly месяц, DateOnly сегодня)
    {
        var старт = new DateOnly(месяц.Year, месяц.Month, 1);
        // Last day of the month, e.g. February 2028 → 29 Feb.
        var конец = старт.AddMonths(1).AddDays(-1);

        ИзменениеКапитала капитал = new СлужбаКапитала(dbContext, null).ЗаПериод(старт, конец);
        return (капитал.Заработано - капитал.Потрачено, капитал.Изменение,
            Дела(старт, конец, сегодня, out List<string> _, подробно: true).Count);
    }

    public ИтогиМесяца Посчитать(DateOnly месяц, DateOnly сегодня)
    {
        var старт = new DateOnly(месяц.Year, месяц.Month, 1);
        var конец = старт.AddMonths(1).AddDays(-1);

        // Одна служба курсов на весь расчёт: все суммы пересчитываются по одним и тем же курсам.
        var курсы = new СлужбаКурсов(dbContext);
        var капитал = new СлужбаКапитала(dbContext, курсы);
        ИзменениеКапитала за = капитал.ЗаПериод(старт, конец);

        // Память: прошлый месяц целиком. Если учёта тогда ещё не было — памяти нет.
        DateOnly прошлый = старт.AddMonths(-1);
        // Without a full previous month of records, there is nothing to compare against.
        ИзменениеКапитала? памятью = НачалоУчёта() is { } учёт && учёт <= прошлый
            ? капитал.ЗаПериод(прошлый, старт.AddDays(-1))
            : null;

        ДеньгиМесяца деньги = ПосчитатьДеньги(старт, конец, курсы, капитал);

        var бюджет = new СлужбаБюджета(dbContext).Показать(старт, конец, Array.Empty<(DateOnly, DateOnly)>(), сегодня);

        List<СтрокаБюджетаОтрезка> строкиБюджета = бюджет.Расходы.ToList();

        // Перерасходы — от самого крупного.
        var строкиЗаПлан = строкиБюджета
            .Where(р => р.Перерасход)
            .OrderByDescending(р => р.Факт - р.План)
            .Select(р => new СтрокаЗаПлан(р.Название, р.План, р.Факт))
            .ToList();

        var прочность = new СлужбаПрочности(dbContext);
        ЗапасПрочности запас = прочность.Посчитать(старт.AddMonths(1));
        ЗапасПрочности ожидание = прочность.Посчитать(старт);

        // Запас в месяцах обычных трат: на конец месяца и на его начало.
        decimal? коэффициент = запас.ОбычныеТраты <= 0 ? null : (decimal)деньги.Стало / запас.ОбычныеТраты;
        // Zero or negative usual spending gives null instead of dividing by zero. The
        // start-of-month figure also needs at least two months of history. For example, 300000 /
        // 100000 = 3.0 months.
        decimal? вУгон = ожидание.ОбычныеТраты <= 0 || ожидание.Месяцы.Count < 2 ? null
            : (decimal)деньги.Было / ожидание.ОбычныеТраты;

        // With no income the rate is null. Spending more than was earned makes it negative: 100000
        // earned, 80000 spent → 0.2.
        decimal? сбережение = за.Заработано <= 0 ? null
            : (decimal)(за.Заработано - за.Потрачено) / за.Заработано;

        var делаБыли = Дела(старт, конец, сегодня, out List<string> невыполнено, подробно: false);

        return new ИтогиМесяца(
            Месяц: старт,
            Капитал: за,
            Прошлый: памятью,
            Деньги: деньги,
            ЕстьПлан: бюджет.ЕстьПлан,
            ЗаПлан: строкиЗаПлан,
            СтатейСПланом: строкиБюджета.Count(р => р.ЕстьПлан),
            ПланРасходов: бюджет.ПланВсего,
            ФактПоПлановым: бюджет.ФактПоПлановым,
            ФактБезПлана: бюджет.ФактБезПлана,
            Прочность: запас,
            Подушка: коэффициент,
            ПодушкаРаньше: вУгон,
            НормаМесяца: сбережение,
            Крупные: Крупные(старт, конец, курсы),
            Впереди: Впереди(конец.AddDays(1), курсы),
            Дела: делаБыли,
            Сверены: невыполнено);
    }
}
