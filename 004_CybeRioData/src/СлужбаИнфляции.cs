using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Инфляция по собственным покупкам: взвешенное сравнение цен одних и тех же
/// товаров в двух периодах.
///
/// Товарной считается позиция разбиения подтверждённого расхода, у которой есть
/// примечание или количество. Ключ товара — примечание без справочного хвоста
/// (<see cref="ИмпортЧеков.СлужбаИмпортаЧеков.БезСправочногоХвоста"/>) в нижнем
/// регистре с одиночными пробелами. Позиция без названия, но с количеством,
/// считается товаром своей статьи.
///
/// Цена — сумма за штуку: количество делится на десять в степени числа знаков
/// после запятой у единицы измерения (по умолчанию три знака). Учитываются только
/// записи в базовой единице учёта; строки, которые велено не учитывать, в корзину
/// не попадают.
/// </summary>
public static class СлужбаИнфляции
{
    /// <summary>
    /// Сравнивает корзину <paramref name="отрезок"/> с корзиной предыдущего
    /// отрезка — или, при <paramref name="годКГоду"/>, с тем же отрезком годом
    /// раньше. <paramref name="статьи"/> ограничивает корзины выбранными статьями.
    /// Потрачено всего — подтверждённые расходы отрезка в базовой единице без
    /// записей вне итогов и за вычетом неучитываемых долей.
    /// </summary>
    public static Итог Посчитать(КонтекстБазы база, Отрезок отрезок,
        IReadOnlySet<Guid>? статьи = null, bool годКГоду = false)
    {
        if (база.Единицы.AsNoTracking().Where(е => е.Базовая).Select(е => (Guid?)е.Ид).FirstOrDefault() is not { } единица)
            return new Итог(null, 0, 0, 0, Array.Empty<Товар>());

        Dictionary<Guid, int> знаки = база.ЕдиницыИзмерения.AsNoTracking()
            .ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);

        Dictionary<string, Куча> было = Корзина(база, годКГоду ? отрезок.ГодомРаньше : отрезок.Предыдущий, единица, статьи, знаки);
        Dictionary<string, Куча> стало = Корзина(база, отрезок, единица, статьи, знаки);

        // записи вне итогов и неучитываемые доли в трату не входят
        Dictionary<Guid, decimal> неУчитывать = НеУчитывать.Доли(база, отрезок.С, отрезок.По);
        HashSet<Guid> вне = ВнеИтогов.Записи(база, отрезок.С, отрезок.По);
        // Each movement is reduced by its uncounted share: a share of 0.25 keeps 75% of the sum.
        // Rounding happens once, after summing, and then the sign is flipped.
        long потрачено = -(long)Math.Round(база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), дв => дв.ОперацияИд, оп => оп.Ид, (дв, оп) => new { дв, оп })
            .Where(п => п.оп.Вид == ВидОперации.Расход && п.оп.Подтверждена
                     && п.оп.Дата >= отрезок.С && п.оп.Дата <= отрезок.По
                     && п.дв.ЕдиницаИд == единица)
            .Select(п => new { п.дв.ОперацияИд, п.дв.Сумма })
            .ToList()
            .Where(п => !вне.Contains(п.ОперацияИд))
            .Sum(п => п.Сумма * (decimal.One - неУчитывать.GetValueOrDefault(п.ОперацияИд))));

        var (процент, сравнимых, товары) = Сравнить(было, стало);
        // This total covers every item in the later basket, not only the comparable ones.
        decimal итого = Math.Round(стало.Values.Sum(т => т.Сумма));
        return new Итог(процент, сравнимых, (long)итого, потрачено, товары);
    }

    /// <summary>
    /// Сравнивает две корзины по товарам, что есть в обеих и имеют положительную
    /// цену за штуку. Процент (в сотых долях) взвешен по тратам прошлой корзины;
    /// товары идут по убыванию вклада — трата теперь, умноженная на изменение цены.
    /// </summary>
    static (int? Процент, long Сравнимых, List<Товар> Товары) Сравнить(
        Dictionary<string, Куча> было, Dictionary<string, Куча> стало)
    {
        List<Товар> товары = [];
        long сТоварами = 0;
        decimal влияние = 0, участвует = 0;
        foreach (var (ключ, тогда) in стало)
        {
            // In this loop `сейчас` holds the earlier basket's entry and `тогда` the later one's.
            // An item must appear in both baskets with a positive count of pieces, otherwise the
            // division below has no meaning.
            if (!было.TryGetValue(ключ, out Куча? сейчас) || сейчас.Штук <= 0 || тогда.Штук <= 0) continue;
            // Unit prices are rounded to whole units of the sum before comparing. An item whose
            // price rounds to zero is dropped on the next line, so it never becomes a divisor.
            long ценаБыла = (long)Math.Round(сейчас.Сумма / сейчас.Штук);
            long ценаСтала = (long)Math.Round(тогда.Сумма / тогда.Штук);
            if (ценаБыла <= 0 || ценаСтала <= 0) continue;   // нулевая цена — не цена

            // Change in hundredths of a percent. For example, a price of 250 that becomes 275
            // gives (1.1 − 1) × 10000 = 1000, which is 10.00%.
            int изменение = (int)Math.Round(((decimal)ценаСтала / ценаБыла - 1) * 10000);
            long потрачено = (long)Math.Round(тогда.Сумма);
            товары.Add(new Товар(тогда.Имя, ценаБыла, ценаСтала, потрачено, изменение, ключ));
            сТоварами += потрачено;
            // Each item's weight is its earlier spend. For example, spending 1000 on an item up
            // 10% and 3000 on an item up 0% gives 100 / 4000 × 10000 = 250, which is 2.50%.
            влияние += сейчас.Сумма * ((decimal)ценаСтала / ценаБыла - 1);
            участвует += сейчас.Сумма;
        }
        // взвешено по тратам прошлой корзины
        int? процент = участвует > 0 ? (int)Math.Round(влияние / участвует * 10000) : null;
        // Sorted by the absolute value of later spend times change, so large falls rank alongside
        // large rises.
        return (процент, сТоварами, товары.OrderByDescending(т => Math.Abs(т.ПотраченоСтало * (decimal)т.ИзменениеСотых)).ToList());
    }

    /// <summary>
    /// Точка года <paramref name="год"/> из <see cref="ПоГодам"/>; если её нет —
    /// ближайший предыдущий год, а без него ближайший следующий.
    /// </summary>
    public static ГодоваяТочка? ЗаГод(КонтекстБазы база, int год, DateOnly сегодня)
    {
        var все = ПоГодам(база, сегодня);
        return все.FirstOrDefault(т => т.Год == год)
           ?? все.Where(т => т.Год < год).MaxBy(т => т.Год)   // ближайший год, за который есть точка
           ?? все.Where(т => год < т.Год).MinBy(т => т.Год);
    }

    /// <summary>
    /// Обесценение накоплений за <paramref name="дней"/> дней при годовом росте
    /// цен <paramref name="годовыхСотых"/> (в сотых долях процента), по сложному
    /// проценту.
    /// </summary>
    public static long Обесценение(long накоплено, int годовыхСотых, int дней)
    {
        // An annual change of −100% or lower would make the base of the power zero or negative.
        // With a fractional exponent that base yields NaN, so such rates return 0.
        if (накоплено <= 0 || дней <= 0 || годовыхСотых <= -10000) return 0;
        // Compound growth over a fraction of a year. For example, 100000 saved at 1000 hundredths
        // for 365 days gives 1.1¹ − 1 = 0.1, which is 10000. Negative rates give a negative
        // result.
        double множитель = Math.Pow(1 + годовыхСотых / 10000.0, дней / 365.0) - 1;
        // The clamp keeps the cast to long within range for huge balances or rates.
        return (long)Math.Round(Math.Clamp(накоплено * множитель, -1e15, 1e15));
    }

    /// <summary>
    /// Инфляция по годам: каждый год, начиная со следующего за первым годом
    /// с расходами, сравнивается с тем же отрезком годом раньше; текущий год
    /// берётся до <paramref name="сегодня"/>. Товарные строки выбираются одним
    /// запросом, корзины считаются в памяти. Год без сравнимых товаров пропускается.
    /// </summary>
    public static List<ГодоваяТочка> ПоГодам(КонтекстБазы база, DateOnly сегодня, IReadOnlySet<Guid>? статьи = null)
    {
        if (база.Операции.AsNoTracking().Where(о => о.Вид == ВидОперации.Расход && о.Подтверждена)
                .Select(о => (DateOnly?)о.Дата).Min() is not { } первый) return [];
        if (база.Единицы.AsNoTracking().Where(е => е.Базовая).Select(е => (Guid?)е.Ид).FirstOrDefault() is not { } единица) return [];
        Dictionary<Guid, int> знаки = база.ЕдиницыИзмерения.AsNoTracking()
            .ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);
        Dictionary<Guid, string> именаСтатей = база.Статьи.AsNoTracking()
            .ToDictionary(с => с.Ид, с => с.Название);

        List<(int Год, Отрезок С, Отрезок Предыдущий)> года = [];
        // The first year with expenses has no previous year to compare against, so counting starts
        // one year later. If that year is already the current one, the list stays empty.
        for (int год = первый.Year + 1; год <= сегодня.Year; год++)
        {
            DateOnly по = год == сегодня.Year ? сегодня : new DateOnly(год, 12, 31);
            Отрезок с = Отрезок.Свой(new DateOnly(год, 1, 1), по);
            года.Add((год, с, с.ГодомРаньше));
        }
        if (года.Count == 0) return [];

        // One date range covers every year and its comparison segment, so the rows are fetched
        // once. Each year's basket then filters that same list.
        DateOnly от = года.Min(г => г.Предыдущий.С), до = года.Max(г => г.С.По);
        List<Товарная> все = Товарные(база, от, до, единица, знаки, именаСтатей, статьи);

        // корзины всех лет собираются в памяти из одной выборки
        Dictionary<string, Куча> Корзина(Отрезок отрезок) =>
            Собрать(все.Where(т => т.Дата >= отрезок.С && т.Дата <= отрезок.По));

        List<ГодоваяТочка> точки = [];
        foreach (var (год, отрезок, прошлый) in года)
        {
            var (процент, _, товары) = Сравнить(Корзина(прошлый), Корзина(отрезок));
            // A year without comparable items has a null percent and gets no point.
            if (процент is { } сотых)
                точки.Add(new ГодоваяТочка(год, сотых, товары.Count));
        }
        return точки;
    }

    /// <summary>
    /// Цены одного товара с ключом <paramref name="ключ"/> за год, что кончается
    /// концом <paramref name="отрезок"/>: средняя цена по месяцам и по магазинам,
    /// число покупок и сколько на него потрачено.
    /// </summary>
    public static ИсторияТовара История(КонтекстБазы база, string ключ, Отрезок отрезок)
    {
        if (база.Единицы.AsNoTracking().Where(е => е.Базовая).Select(е => (Guid?)е.Ид).FirstOrDefault() is not { } единица)
            return new ИсторияТовара([], [], 0, 0);
        Dictionary<Guid, int> знаки = база.ЕдиницыИзмерения.AsNoTracking()
            .ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);
        Dictionary<Guid, string> именаСтатей = база.Статьи.AsNoTracking()
            .ToDictionary(с => с.Ид, с => с.Название);
        Dictionary<Guid, string> именаМагазинов = база.Магазины.AsNoTracking()
            .ToDictionary(м => м.Ид, м => м.Название);

        // The window is exactly one year, inclusive at both ends: it starts the day after the same
        // date a year earlier.
        DateOnly от = отрезок.По.AddYears(-1).AddDays(1);
        List<Товарная> все = Товарные(база, от, отрезок.По, единица, знаки, именаСтатей, статьи: null)
            .Where(т => т.Ключ == ключ).ToList();

        // средняя цена за штуку по месяцам
        List<ЦенаМесяца> ПоМесяцам() => все
            .GroupBy(т => new DateOnly(т.Дата.Year, т.Дата.Month, 1))
            .OrderBy(г => г.Key)
            .Select(г => new ЦенаМесяца(г.Key, (long)Math.Round(г.Sum(т => т.Сумма)
                / Math.Max(0.000000001m, г.Sum(т => т.Штук)))))
            .Where(ц => ц.Цена > 0).ToList();

        // средняя цена за штуку по известным магазинам
        List<ЦенаМагазина> ПоМагазинам() => все
            .Where(т => т.МагазинИд is { } и && именаМагазинов.ContainsKey(и))
            .GroupBy(т => т.МагазинИд!.Value)
            .Select(г => new ЦенаМагазина(
                именаМагазинов[г.Key],
                (long)Math.Round(г.Sum(т => т.Сумма) / Math.Max(0.000000001m, г.Sum(т => т.Штук))),
                г.Count()))
            .Where(ц => ц.Цена > 0)
            .OrderBy(ц => ц.Цена)        // сначала дешевле
            .ToList();

        // The purchase count and total include rows without a store or with an unknown store, even
        // though those rows are left out of the per-store prices.
        return new ИсторияТовара(ПоМесяцам(), ПоМагазинам(), все.Count, все.Sum(т => т.Сумма));
    }

    /// <summary>
    /// Товарные строки подтверждённых расходов с <paramref name="от"/> по
    /// <paramref name="до"/> включительно, записанных в единице
    /// <paramref name="единица"/>.
    /// </summary>
    static List<Товарная> Товарные(КонтекстБазы база, DateOnly от, DateOnly до, Guid единица, Dictionary<Guid, int> знаки, Dictionary<Guid, string> именаСтатей, IReadOnlySet<Guid>? статьи = null)
    {
        // Rows whose operation has no entry in this map are dropped by the filter below, just like
        // rows in another unit.
        Dictionary<Guid, Guid> единицыЗаписей = ЕдиницаЗаписи.За(база, от, до);
        var строки = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), с => с.ОперацияИд, оп => оп.Ид, (с, оп) => new { с, оп })
            .Where(п => п.оп.Вид == ВидОперации.Расход && п.оп.Подтверждена
                     && п.оп.Дата >= от && п.оп.Дата <= до)
            .Where(п => п.с.Примечание != null && п.с.Примечание != "" || п.с.Количество != null)
            .Select(п => new
            {
                п.оп.Ид,
                п.с.Примечание,
                п.с.Сумма,
                п.с.Количество,
                единицаИд = п.с.ЕдиницаИзмеренияИд,
                статья = п.с.СтатьяИд,
                магазин = п.оп.МагазинИд,
                п.оп.Дата,
                примечаниеЗаписи = п.оп.Примечание,
            })
            .ToList()
            .Where(п => единицыЗаписей.TryGetValue(п.Ид, out Guid е) && е == единица)
            .Where(п => !НеУчитывать.Строка(п.примечаниеЗаписи, п.Примечание))
            .Where(п => статьи == null || статьи.Contains(п.статья));

        List<Товарная> товарные = [];
        foreach (var с in строки)
        {
            // примечание без справочного хвоста — название товара
            string название = ИмпортЧеков.СлужбаИмпортаЧеков.БезСправочногоХвоста(с.Примечание ?? "");
            string ключ, имя;
            if (название.Length > 0)
            {
                имя = название;
                // The prefixes keep product names apart from article keys. Only spaces are
                // collapsed, so "Milk  1L" becomes "т:milk 1l" while a tab stays as it is.
                ключ = "т:" + string.Join(' ', имя.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                // A row without a name counts only if it has a positive quantity and a known
                // article.
                if (с.Количество is not > 0 || !именаСтатей.TryGetValue(с.статья, out string? статья)) continue;
                ключ = "с:" + с.статья;
                имя = статья;
            }
            // A name made only of spaces joins to an empty string and leaves just the prefix, so
            // it is skipped here.
            if (ключ.Length <= 2) continue;            // не название

            // A row with no unit, or a unit missing from the map, is read with three decimal
            // places. For example, 1500 becomes 1.5 pieces, and a sum of 300 gives a price of 200.
            int знак = с.единицаИд != null && знаки.TryGetValue((Guid)с.единицаИд, out int s) ? s : 3;
            // A missing or non-positive quantity counts as one piece, so the sum itself becomes
            // the price.
            decimal штук = с.Количество is > 0 ? (decimal)с.Количество / (decimal)Math.Pow(10, знак) : decimal.One;
            товарные.Add(new Товарная(ключ, имя, с.Сумма, штук, с.магазин, с.Дата));
        }
        return товарные;
    }

    /// <summary>Корзина отрезка: его товарные строки, собранные по ключу.</summary>
    static Dictionary<string, Куча> Корзина(КонтекстБазы база, Отрезок отрезок, Guid единица, IReadOnlySet<Guid>? статьи, Dictionary<Guid, int> знаки)
    {
        // Article names are reloaded on every call, and `Посчитать` makes two such calls.
        Dictionary<Guid, string> именаСтатей = база.Статьи.AsNoTracking()
            .ToDictionary(с => с.Ид, с => с.Название);
        return Собрать(Товарные(база, отрезок.С, отрезок.По, единица, знаки, именаСтатей, статьи));
    }

    /// <summary>Складывает суммы и штуки товарных строк с одним ключом.</summary>
    static Dictionary<string, Куча> Собрать(IEnumerable<Товарная> строки)
    {
        Dictionary<string, Куча> корзина = [];
        foreach (Товарная m in строки)
        {
            // The record is replaced rather than changed in place. The name comes from the first
            // row with this key.
            корзина[m.Ключ] = корзина.TryGetValue(m.Ключ, out Куча? й)
                ? й with { Сумма = й.Сумма + m.Сумма, Штук = й.Штук + m.Штук }
                : new Куча(m.Имя, m.Сумма, m.Штук);
        }
        return корзина;
    }

    /// <summary>Товар: как стоил тогда, как — теперь.</summary>
    public sealed record Товар(string Название, long ЦенаБыла, long ЦенаСтала, long ПотраченоСтало, int ИзменениеСотых,
        string? Ключ);

    /// <summary>Цена товара, собранная из чеков по месяцам.</summary>
    public sealed record ЦенаМесяца(DateOnly Месяц, long Цена);

    /// <summary>Цена товара в одном магазине, собранная по всем покупкам.</summary>
    public sealed record ЦенаМагазина(string Магазин, long Цена, int Покупок);

    /// <summary>История цен товара: по месяцам, по магазинам, число покупок и сколько потрачено.</summary>
    public sealed record ИсторияТовара(IReadOnlyList<ЦенаМесяца> ПоМесяцам,
        IReadOnlyList<ЦенаМагазина> ПоМагазинам, int Покупок, long Потрачено);

    /// <summary>Итог сравнения: процент в сотых долях, траты на сравнимые товары,
    /// на все товары корзины, все расходы отрезка и сами товары.</summary>
    public sealed record Итог(int? ПроцентСотых, long ПотраченоСравнимых,
        long ПотраченоСТоварами, long ПотраченоВсего, IReadOnlyList<Товар> Товары);

    /// <summary>Инфляция одного года на шкале — взвешенный рост цен на
    /// покупаемое в том году к прошлому.</summary>
    public sealed record ГодоваяТочка(int Год, int ПроцентСотых, int Товаров);

    /// <summary>Товар в корзине: сумма и штуки за отрезок.</summary>
    private sealed record Куча(string Имя, decimal Сумма, decimal Штук);

    /// <summary>Одна товарная строка расхода.</summary>
    private sealed record Товарная(string Ключ, string Имя, long Сумма, decimal Штук, Guid? МагазинИд, DateOnly Дата);
}
