using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Анализирует ритм записей: раскладывает операции окна по дням (число записей, расходы и доходы
/// в базовой валюте, крупнейшие статьи дня) и готовит <see cref="РитмОкна"/>, а из него —
/// <see cref="ФактыРитма"/>. Считается каждый раз заново.
/// </summary>
public sealed class СлужбаРитма(КонтекстБазы база)
{
    private readonly СлужбаКурсов _курсы = new(база);

    /// <summary>Сколько недель показывает «фонарь» и задействует в расчёте ритма</summary>
    public const int Недель = 53;

    /// <summary>
    /// Окно не короче стольких недель, даже если записи начались позже.
    /// </summary>
    public const int НедельНеМеньше = 26;

    /// <summary>На столько недель раньше первой подтверждённой записи может начинаться окно</summary>
    private const int НедельДоНачала = 4;

    /// <summary>На столько ступеней делим диапазон значений в «фонаре»</summary>
    public const int Ступеней = 5;

    /// <summary>
    /// Сколько учтённых дней подряд без записей считается пропуском.
    /// </summary>
    public const int ДнейПропуска = 3;

    /// <summary>
    /// Последний понедельник не позже <paramref name="дата"/>.
    /// </summary>
    public static DateOnly Понедельник(DateOnly дата)
        => дата.AddDays(-(((int)дата.DayOfWeek + 6) % 7));

    /// <summary>
    /// Готовит ритм за окно недель, заканчивающееся неделей даты <paramref name="по"/>; начало окна
    /// подтягивается к первой подтверждённой записи, но окно не короче <see cref="НедельНеМеньше"/> недель.
    /// До <paramref name="сегодня"/> включительно — подтверждённые операции, позже — план
    /// (на <paramref name="недельВперёд"/> недель). Суммы считаются в базовой валюте.
    /// <paramref name="вЧём"/> + <paramref name="ценаНа"/> — показать суммы в другой валюте по курсу на дату.
    /// </summary>
    public РитмОкна Посчитать(DateOnly по, DateOnly сегодня, ОтборРитма? отбор = null,
                              int недельВперёд = 0, Guid? вЧём = null, DateOnly? ценаНа = null)
    {
        // Monday is reached by stepping back (DayOfWeek + 6) % 7 days. A Sunday (0) goes back 6.
        var следПонедельник = Понедельник(по);
        var конец = следПонедельник.AddDays(6);

        // 53 × 7 = 371 days ending on Sunday, so the start is a Monday.
        var с = конец.AddDays(-Недель * 7 + 1);
        var начало = база.Операции.AsNoTracking().Where(о => о.Подтверждена)
            .OrderBy(о => о.Дата).Select(о => (DateOnly?)о.Дата).FirstOrDefault();
        if (начало is { } нач)
        {
            следПонедельник = Понедельник(нач);
            var начПредел = следПонедельник.AddDays(-НедельДоНачала * 7);
            var конПредел = конец.AddDays(-НедельНеМеньше * 7 + 1);
            // Moves the start only later, and never past the 26-week floor. If the first record is
            // 10 weeks before the end, the start is 14 weeks back, and the earlier 26-week limit
            // wins. All three candidates fall on Mondays.
            if (начПредел > с) с = начПредел < конПредел ? начПредел : конПредел;
        }
        // Plan extension applies only when the window reaches today or later.
        if (недельВперёд > 0 && по >= сегодня)
        {
            var граница = конец.AddDays(недельВперёд * 7);
            var конПлана = база.Операции.AsNoTracking()
                .Where(о => !о.Подтверждена && о.Дата > сегодня && о.Дата <= граница)
                .OrderByDescending(о => о.Дата).Select(о => (DateOnly?)о.Дата).FirstOrDefault();
            // Only the end moves, never the start, so with planned entries the window can be
            // longer than Недель weeks.
            if (конПлана is { } к && к > конец)
                конец = Понедельник(к).AddDays(6);
        }

        var расходныеСтатьи = Возврат.РасходныеСтатьи(база);

        var названия = база.Статьи.AsNoTracking()
            .Select(с => new { с.Ид, с.Название })
            .ToDictionary(с => с.Ид, с => с.Название);

        // строки операций окна — одним запросом, разложенные по дням; будущий день — план, прошлый/
        // сегодняшний — факт; внутренние проводки и перемещения (ВнеИтогов — одно правило с отчётом)
        // и записи, что отбор не касается, не считаются
        var операции = база.Операции.AsNoTracking()
            .Where(о => о.Дата >= с && о.Дата <= конец && (о.Подтверждена && о.Дата <= сегодня || !о.Подтверждена && о.Дата > сегодня))
            .Select(о => new { о.Ид, о.Дата, о.Вид, о.УчастникИд, о.Примечание })
            .ToList();
        var движения = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д.ОперацияИд, д.СчётИд, д.ЕдиницаИд, о.Дата })
            .Where(h => h.Дата >= с && h.Дата <= конец)
            .ToLookup(h => h.ОперацияИд, h => new { h.СчётИд, h.ЕдиницаИд });
        var разбиения = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р.ОперацияИд, р.СтатьяИд, р.Сумма, р.Примечание, о.Дата, о.Вид })
            .Where(h => h.Дата >= с && h.Дата <= конец && (h.Вид == ВидОперации.Доход || h.Вид == ВидОперации.Расход))
            .ToLookup(h => h.ОперацияИд, h => new { h.СтатьяИд, h.Сумма, h.Примечание });
        // With an account filter set, nothing is excluded as off-totals. The empty set never
        // matches.
        var внеИтогов = отбор?.Счета is null ? ВнеИтогов.Записи(база, с, конец) : [];

        var расход = new Dictionary<DateOnly, Dictionary<Guid, decimal>>();
        var доход = new Dictionary<DateOnly, Dictionary<Guid, decimal>>();
        var записей = new Dictionary<DateOnly, int>();

        foreach (var t in операции)
        {
            // Участники is consulted only when УчастникИд is set. With the set, operations without
            // a participant are dropped.
            if (отбор?.УчастникИд is { } участник
                && !(отбор.Участники is { } участники
                    ? t.УчастникИд is { } уч && участники.Contains(уч)
                    : t.УчастникИд == участник))
                continue;
            if (!внеИтогов.Contains(t.Ид))
            {
                var счета = отбор?.Счета;
                // A lookup with a missing key yields an empty sequence, so with an account filter
                // an operation without movements is excluded.
                if (счета is null || движения[t.Ид].Any(д => счета.Contains(д.СчётИд)))
                {
                    var статьи = отбор?.Статьи;
                    var строки = статьи is not null ? разбиения[t.Ид].Where(p => статьи.Contains(p.СтатьяИд)).ToList() : разбиения[t.Ид].ToList();
                    // With an article filter, an operation needs at least one matching split to
                    // count at all.
                    if (отбор?.Статьи is null || строки.Count != 0)
                    {
                        // The record counts before any amount is checked. A day with only
                        // transfers, or with amounts that were all skipped, still counts as a day
                        // with records, so it breaks a gap.
                        записей[t.Дата] = записей.GetValueOrDefault(t.Дата) + 1;
                        if (t.Вид is ВидОперации.Доход or ВидОперации.Расход)
                        {
                            // The first movement's unit is used for every split of the operation.
                            // An operation without movements is counted but adds no amount.
                            var движение = движения[t.Ид].FirstOrDefault();
                            if (движение != null)
                                foreach (var p in строки)
                                {
                                    if (НеУчитывать.Строка(t.Примечание, p.Примечание))
                                        continue;
                                    var у = _курсы.ВБазовой(p.Сумма, движение.ЕдиницаИд, t.Дата);
                                    // When there is no rate for the operation's date, the split is
                                    // skipped silently.
                                    if (у is not { } v)
                                        continue;
                                    var я = Возврат.ЭтоДоход(t.Вид, p.СтатьяИд, расходныеСтатьи);
                                    var словарь = я ? доход : расход;
                                    if (!словарь.TryGetValue(t.Дата, out var о))
                                        словарь[t.Дата] = о = [];
                                    // Expense amounts take the sign from ЗнакРасхода, so an
                                    // article can net below zero for a day. The day total includes
                                    // such values.
                                    var знак = я ? v : Возврат.ЗнакРасхода(t.Вид, p.СтатьяИд, расходныеСтатьи) * v;
                                    о[p.СтатьяИд] = о.GetValueOrDefault(p.СтатьяИд) + знак;
                                }
                        }
                    }
                }
            }
        }

        var множитель = decimal.One;
        var знаков = _курсы.Базовая?.ЗнаковПослеЗапятой ?? 2;
        Guid? ценаСтроки = null;
        // The multiplier stays 1 and decimals stay the base ones unless the target differs from
        // base, is known, and has a rate on the date.
        if (вЧём is { } в && _курсы.Базовая is { } б && в != б.Ид && _курсы.Единица(в) is { } цель)
        {
            var долей1 = Деньги.Множитель(б.ЗнаковПослеЗапятой) * 1_000_000L;
            if (_курсы.Точно(долей1, б.Ид, в, ценаНа ?? сегодня) is { } цена)
            {
                // The ratio of the converted amount to a large base amount gives the display
                // multiplier.
                множитель = цена / долей1;
                знаков = цель.ЗнаковПослеЗапятой;
                ценаСтроки = в;
            }
        }

        var дни = new List<ДеньРитма>(Недель * 7);
        for (var д = с; д <= конец; д = д.AddDays(1))
        {
            var (расходДня, статьиРасхода) = сложить(расход, д, названия);
            var (доходДня, статьиДохода) = сложить(доход, д, названия);
            дни.Add(new ДеньРитма(д, расходДня, доходДня, записей.GetValueOrDefault(д), статьиРасхода, статьиДохода, д > сегодня));
        }
        return new РитмОкна(с, конец, сегодня, начало, _курсы.Базовая?.ЗнаковПослеЗапятой ?? 2, дни, ценаСтроки, множитель, знаков);
    }

    /// <summary>
    /// Вычисляет из готового <see cref="РитмОкна"/> факты ритма для выбранного значения без пересчёта операций.
    /// </summary>
    internal static ФактыРитма Факты(РитмОкна окно, ЧтоВРитме что)
    {
        var вУчёте = окно.Дни.Where(д => окно.ВУчёте(д.Дата)).ToList();
        var объёмы = вУчёте.Where(д => д.Значение(что) > 0).ToList();
        var записи = объёмы.Select(д => д.Значение(что)).OrderBy(з => з).ToList();
        // Plan days come from the whole window, not only from the counted days.
        var план = окно.Дни.Where(д => д.План && д.Значение(что) > 0).ToList();

        // ступени «фонаря» — округлённые квантили ненулевых значений, строго возрастающие и ниже максимума
        var откуда = new List<long>();
        // Quantiles 0.2–0.8 are tried. A step is kept only if positive, below the maximum and
        // above the previous one, so there may be fewer than four.
        if (записи.Count >= 2)
            for (var s = 1; s < Ступеней; s++)
            {
                var откуда1 = Округло(Квантиль(записи, (decimal)s / Ступеней), что, окно.ЗнаковБазовой);
                if (откуда1 > 0 && откуда1 < записи[^1] && (откуда.Count == 0 || откуда1 > откуда[^1]))
                    откуда.Add(откуда1);
            }

        // 95-й процентиль — только для сумм и при достаточном числе дней со значением
        var последняя = записи.Count >= 20 && что != ЧтоВРитме.Записи ? (long?)Квантиль(записи, 0.95m) : null;

        // длинный пропуск — только внутри учтённого окна: тишину до начала и после конца окна
        // тишиной записи не объявляют
        ПропускУчёта? пропуск = null;
        DateOnly? серия = null;
        foreach (var день in вУчёте)
            if (день.Записей == 0)
            {
                var новый = new ПропускУчёта(серия ??= день.Дата, день.Дата);
                // Gaps are measured by record count, whatever value is chosen. Only a strictly
                // longer run replaces the kept one, so among equal gaps the earliest stays.
                if (новый.Дней >= ДнейПропуска && (пропуск is null || новый.Дней > пропуск.Дней))
                    пропуск = новый;
            }
            else
                серия = null;

        return new ФактыРитма(
            Что: что,
            Пороги: откуда,
            ПорогКрупного: последняя,
            ПоДнямНедели: столбики(7, д => ((int)д.DayOfWeek + 6) % 7 + 1),
            ПоЧислам: столбики(31, д => д.Day),
            ДнейУчёта: вУчёте.Count,
            ДнейСоЗначением: объёмы.Count,
            ДнейБезЗаписей: вУчёте.Count(д => д.Записей == 0),
            ДлинныйПропуск: пропуск,
            СамыйБольшой: объёмы.OrderByDescending(д => д.Значение(что)).FirstOrDefault(),
            Всего: вУчёте.Sum(д => д.Значение(что)),
            Впереди: план.Sum(д => д.Значение(что)),
            ВпередиДней: план.Count,
            ВпередиПо: план.Select(д => (DateOnly?)д.Дата).LastOrDefault());

        static long Квантиль(IReadOnlyList<long> поВозрастанию, decimal доля)
        {
            // Nearest-rank quantile: index = ceil(p·n) − 1, so for n = 10 and p = 0.2 it is 1, the
            // second smallest value. For n = 20 and p = 0.95 it is 18. The clamp keeps p = 0 at
            // index 0.
            var способ = (int)Math.Ceiling(доля * поВозрастанию.Count) - 1;
            return поВозрастанию[Math.Clamp(способ, 0, поВозрастанию.Count - 1)];
        }

        // суммы округляем до двух значащих цифр (меньше 10 единиц — до целых), число записей не округляем
        static long Округло(long значение, ЧтоВРитме что, int знаков)
        {
            if (что == ЧтоВРитме.Записи)
                return значение;
            var множ = Деньги.Множитель(знаков);
            var в = (decimal)значение / множ;
            if (в < 10)
                return (long)Math.Round(в) * множ;
            // Rounds to two significant digits. For 1234.56, log10 ≈ 3.09, so the step is 10^(3−1)
            // = 100, and 12.3456 rounds to 12, giving 1200. Math.Round on decimal rounds half to
            // even, so 2.5 becomes 2.
            var десятка = (decimal)Math.Pow(10, Math.Floor(Math.Log10((double)в)) - 1);
            return (long)(Math.Round(в / десятка) * десятка) * множ;
        }

        // столбики по «корзине» (день недели, число месяца): медиана ненулевых значений учтённых дней корзины
        IReadOnlyList<СтолбикРитма> столбики(int сколько, Func<DateOnly, int> номер) => Enumerable.Range(1, сколько).Select(н =>
        {
            var учтены = вУчёте.Where(д => номер(д.Дата) == н).ToList();
            var объём = учтены.Select(д => д.Значение(что)).Where(з => з > 0).Select(з => (decimal)з).ToList();
            var медианаСтолбика = объём.Count == 0 ? 0L : (long)Math.Round(СлужбаПрогноза.Медиана(объём));
            return new СтолбикРитма(н, медианаСтолбика, объём.Count, учтены.Count);
        }).ToList();
    }

    /// <summary>
    /// Сумма дня в минорных единицах и до трёх крупнейших положительных статей дня.
    /// </summary>
    private static (long Сумма, IReadOnlyList<СтатьяДня> Состав) сложить(Dictionary<DateOnly, Dictionary<Guid, decimal>> откуда, DateOnly дата, Dictionary<Guid, string> названия)
    {
        if (!откуда.TryGetValue(дата, out var статьи))
            return (0, []);
        // The total includes negative articles, while the top three list only positive ones. An
        // unknown article shows as "—".
        return (
            Деньги.ДоМинорной(статьи.Values.Sum()),
            статьи.Where(п => п.Value > 0).OrderByDescending(п => п.Value).Take(3)
                .Select(п => new СтатьяДня(названия.GetValueOrDefault(п.Key, "—"), Деньги.ДоМинорной(п.Value))).ToList());
    }
}

#if ПОВТОР // built copy: RhythmModels.cs
/// <summary>
/// Факты ритма, вычисленные из <see cref="РитмОкна"/> для выбранного значения.
/// </summary>
public sealed record ФактыРитма(
    ЧтоВРитме Что,
    IReadOnlyList<long> Ступени,
    long? Последняя,
    IReadOnlyList<СтолбикРитма> Недели,
    IReadOnlyList<СтолбикРитма> ДниМесяца,
    int ВУчёте,
    int УчтённыхВесьДень,
    int ДнейНуля,
    ПропускУчёта? Пропуск,
    ДеньРитма? Саммит,
    long Сумма,
    long СуммаПлана,
    int РабочихПлана,
    DateOnly? ПоследнийПлан);
#endif
