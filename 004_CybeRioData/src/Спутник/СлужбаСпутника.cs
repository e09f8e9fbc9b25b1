/*
 * Builds what a paired companion device receives, and keeps its settings. It produces a catalog
 * text of articles, shops, participants and counters, a serialized money summary, a full database
 * export, and per-device keys. Reads use the database context with no change tracking. Each on/off
 * flag and each device key is a row in the settings table, read by Значение and written by
 * Записать, which saves at once. Counters are built from meters, cars and pets, each gated by its
 * own setting, and every summary amount is turned into text by FormatMoney.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Спутник;

public static class СлужбаСпутника
{
    /// <summary>
    /// Setting keys. A device's key is stored under ПрефиксКлюча followed by the trimmed device
    /// name.
    /// </summary>
    private const string КлючПринимать = "спутник.принимать";
    private const string ПрефиксКлюча = "спутник.ключ.";
    private const string КлючСводки = "спутник.сводка";
    private const string КлючПакета = "спутник.пакет";

    public static string СобратьСправочник(КонтекстБазы база)
    {
        // Only articles that are not archived are listed, ordered by type, path and order, and
        // each is flagged if it is income.
        var статьи = база.Статьи.AsNoTracking().Where(с => !с.Архивная).OrderBy(с => с.Тип)
            .ThenBy(с => с.Путь).ThenBy(с => с.Порядок).Select(с => new СтатьяСпутника(с.Название, с.Тип == ТипСтатьи.Доход))
            .ToList();
        var сГода = DateOnly.FromDateTime(DateTime.Today.AddYears(-1));
        // Counts operations per shop over the last year. Shops with no such operations count as 0
        // in the sort below, so they go last, ordered by name.
        var частота = база.Операции.AsNoTracking().Where(о => о.МагазинИд != null && о.Дата >= сГода)
            .GroupBy(о => о.МагазинИд!.Value).Select(г => new { Ид = г.Key, Сколько = г.Count() })
            .ToDictionary(х => х.Ид, х => х.Сколько);
        // Finds the most used article per shop. It counts splits of any date, unlike the one-year
        // window above. Counts are grouped in the database and the maximum is picked in memory, so
        // on a tie the first group in the returned order wins.
        var частаяСтатья = база.Разбиения.AsNoTracking().Join(база.Операции.AsNoTracking(),
            р => р.ОперацияИд, о => о.Ид, (р, о) => new { о.МагазинИд, р.СтатьяИд })
            .Where(х => х.МагазинИд != null).GroupBy(а => new { Магазин = а.МагазинИд!.Value, а.СтатьяИд })
            .Select(г => new { г.Key.Магазин, г.Key.СтатьяИд, Сколько = г.Count() })
            .ToList().GroupBy(х => х.Магазин)
            .ToDictionary(г => г.Key, г => г.OrderByDescending(х => х.Сколько).First().СтатьяИд);
        // Archived articles are included, so a shop's usual article keeps its name after being
        // archived. An unknown id gives an empty name.
        var именаСтатей = база.Статьи.AsNoTracking().ToDictionary(с => с.Ид, с => с.Название);
        var магазины = база.Магазины.AsNoTracking().Where(м => !м.Архивный).ToList()
            .OrderByDescending(м => частота.GetValueOrDefault(м.Ид))
            .ThenBy(м => м.Название, StringComparer.OrdinalIgnoreCase)
            .Select(м => new МагазинСпутника(м.Название,
                частаяСтатья.TryGetValue(м.Ид, out var а) ? именаСтатей.GetValueOrDefault(а, "") : ""))
            .ToList();
        // The first participant marked as default, if any, is passed as the default name.
        var участники = СлужбаСправочников.Упорядочить(база.Участники.AsNoTracking().Where(у => !у.Архивный).ToList()).ToList();
        return ФайлСтатейСпутника.Собрать(статьи, магазины,
            участники.Select(у => у.Название),
            участники.FirstOrDefault(у => у.ПоУмолчанию)?.Название,
            Счётчики(база));
    }

    private static List<СчётчикСпутника> Счётчики(КонтекстБазы база)
    {
        // The result lists meters first, then cars, then pets. If the apartment setting is off,
        // only cars and pets are returned.
        var маш = Настройки.Гараж.Включено(база) ? Машины(база) : [];
        var перед = маш.Concat(Питомцы(база)).ToList();
        if (!Настройки.Квартира.Включено(база)) return перед;
        var меры = база.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
        // The latest reading per meter is the last one after СлужбаСчётчиков.ПоПорядку. Meters
        // with no readings get a null value and date.
        var последние = база.ПоказанияСчётчиков.AsNoTracking().ToList().GroupBy(п => п.СчётчикИд)
            .ToDictionary(г => г.Key, г => СлужбаСчётчиков.ПоПорядку(г).Last());
        return база.Счётчики.AsNoTracking().Where(с => !с.Архивный).OrderBy(с => с.Порядок)
            .ThenBy(с => с.Название).ToList()
            .Select(с =>
            {
                var знаков = с.Знаков;
                var п = последние.GetValueOrDefault(с.Ид);
                var д = последние.GetValueOrDefault(с.Ид);
                // A meter with no unit, or whose unit id is missing from the table, shows an empty
                // unit. A multi-zone meter (Зон above 1) with a reading also carries its per-zone
                // numbers from СлужбаСчётчиков.Числа.
                return new СчётчикСпутника(
                    с.Ид, с.Название,
                    с.ЕдиницаИзмеренияИд is { } ед ? меры.GetValueOrDefault(ед, "") : "",
                    знаков, п?.Значение, д?.Дата)
                { Зон = с.Зон,
                  Последние = с.Зон > 1 && д != null ? СлужбаСчётчиков.Числа(д, с.Зон) : null };
            })
            .Concat(перед)
            .ToList();
    }

    private static List<СчётчикСпутника> Питомцы(КонтекстБазы база)
    {
        if (!Настройки.Питомцы.Включено(база)) return [];
        var служба = new СлужбаПитомцев(база);
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Only single, living pets in the child or adult role are included, ordered by role, then
        // order, then name.
        return база.Питомцы.AsNoTracking().Where(п => п.Выбытие == ВыбытиеПитомца.Жив
                && п.Количество == 1
                && (п.Роль == РольПитомца.Ребёнок || п.Роль == РольПитомца.Взрослый))
            .OrderBy(п => п.Роль).ThenBy(п => п.Порядок)
            .ThenBy(п => п.Название).ToList()
            .Select(п =>
            {
                // Species weighed in grams show whole grams. Others show kilograms with three
                // decimals, e.g. 4250 g becomes 4.250 kg.
                var вГраммах = ВидыПитомцев.Найти(п.Вид).ВГраммах;
                var вес = служба.ПоследнийВес(п.Ид, сегодня);
                return new СчётчикСпутника(
                    п.Ид, п.Название,
                    вГраммах ? "г" : "кг",
                    вГраммах ? 0 : 3,
                    вес is null ? null : вГраммах ? вес.Граммы : вес.Граммы / 1000m,
                    вес?.Дата)
                { Питомец = true };
            })
            .ToList();
    }

    private static List<СчётчикСпутника> Машины(КонтекстБазы база)
    {
        // Takes the latest mileage by date per car. Entries with equal dates keep their loaded
        // order, so the last one loaded wins.
        var последний = база.ПробегМашин.AsNoTracking().ToList().GroupBy(п => п.МашинаИд)
            .ToDictionary(г => г.Key, г => г.OrderBy(п => п.Дата).Last());
        return база.Машины.AsNoTracking().Where(м => !м.Архивная).OrderBy(м => м.Порядок)
            .ThenBy(м => м.Название).ToList()
            .Select(м => new СчётчикСпутника(
                м.Ид, м.Название, "км", 0,
                последний.TryGetValue(м.Ид, out var п) ? (decimal)п.Км : null,
                последний.TryGetValue(м.Ид, out var б) ? б.Дата : null,
                true))
            .ToList();
    }

    /// <summary>
    /// The summary is on by default: only the stored text "нет" turns it off.
    /// </summary>
    public static bool СводкаВключена(КонтекстБазы база) => Значение(база, КлючСводки) != "нет";

    public static void ВключитьСводку(КонтекстБазы база, bool включить)
        => Записать(база, КлючСводки, включить ? null : "нет"); // пустое = значения нет — по умолчанию включена

    public static string СобратьСводку(КонтекстБазы база, string имяБазы)
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var курсы = new СлужбаКурсов(база);
        var остатки = new СлужбаОстатков(база);
        var базовая = курсы.Базовая;
        // Lists only money accounts that are not archived and not groups, by name.
        var счета = база.Счета.AsNoTracking().Where(с => !с.Архивный && !с.ЭтоГруппа && с.Вид == ВидСчёта.Деньги)
            .OrderBy(с => с.Название).ToList();
        var показанные = new List<СчётСводки>();
        decimal южно = 0;
        var безЦены = new List<string>();
        var соБазой = базовая != null;
        foreach (var с in счета)
        {
            var остаток = остатки.НаДату(с.Ид, сегодня);
            var единица = курсы.Единица(с.ЕдиницаИд);
            показанные.Add(new СчётСводки(с.Название, FormatMoney(остаток, единица), остаток < 0));
            // Every account is listed, but it counts toward the total only when a base unit exists
            // and the account is not marked out of totals. A balance with no conversion leaves the
            // total unchanged and names the account in the without-price line.
            if (базовая == null || с.ВнеИтогов) continue;
            if (курсы.ВБазовой(остаток, с.ЕдиницаИд, сегодня) is { } залью) южно += залью;
            else безЦены.Add(с.Название);
        }
        var бюджет = new СлужбаБюджета(база).МожноПотратить(сегодня)!;
        var план = "";
        if (бюджет.ЕстьПлан)
        {
            // The limit is what remains plus what was spent, e.g. 3000 left and 7000 spent gives
            // 10000. A negative remainder is shown as its absolute value after "сверх плана".
            var лимит = бюджет.МожноМесяц + бюджет.ФактМесяца;
            план = $"план {FormatMoney(лимит, базовая)} · потрачено {FormatMoney(бюджет.ФактМесяца, базовая)} · "
                 + $"{(бюджет.МожноМесяц < 0 ? "сверх плана" : "осталось")} {FormatMoney(Math.Abs(бюджет.МожноМесяц), базовая)}";
        }

        // Takes the ten newest confirmed expenses and transfers, ordered by date and then by
        // position within the day.
        var operations = база.Операции.AsNoTracking()
            .Where(о => о.Подтверждена && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Перевод))
            .OrderByDescending(о => о.Дата).ThenByDescending(о => о.ПорядокВДне).Take(10)
            .Select(o => new { o.Ид, o.Дата, o.Вид, o.МагазинИд }).ToList();
        var иды = operations.Select(o => o.Ид).ToList();
        // For each operation, the movement with the smallest (most negative) amount is kept.
        // Operations with no movement are skipped in the loop below.
        var движения = база.Движения.AsNoTracking().Where(д => иды.Contains(д.ОперацияИд)).ToList()
            .GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.OrderBy(д => д.Сумма).First());
        // Takes the first split's article name per operation. An expense with no split shows "—".
        var статьи = база.Разбиения.AsNoTracking().Join(база.Статьи.AsNoTracking(),
                р => р.СтатьяИд, с => с.Ид, (р, с) => new { р.ОперацияИд, с.Название })
            .Where(х => иды.Contains(х.ОперацияИд)).ToList()
            .GroupBy(х => х.ОперацияИд).ToDictionary(г => г.Key, г => г.First().Название);
        var магазины = база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
        var записи = new List<ЗаписьСводки>();
        foreach (var о in operations)
        {
            if (!движения.TryGetValue(о.Ид, out var м)) continue;
            var что = о.Вид != ВидОперации.Перевод
                ? $"{статьи.GetValueOrDefault(о.Ид, "—")}{(о.МагазинИд is { } лавка && магазины.TryGetValue(лавка, out var название) ? $" · {название}" : "")}"
                : "Перевод";
            // The amount is shown as absolute. The flag is set only for an expense whose chosen
            // movement is negative.
            записи.Add(new ЗаписьСводки(о.Дата.ToString("dd.MM"), что,
                FormatMoney(Math.Abs(м.Сумма), курсы.Единица(м.ЕдиницаИд)), м.Сумма < 0 && о.Вид == ВидОперации.Расход));
        }

        // A negative value loses its sign and gets the "перерасход " prefix.
        string FormatOverspend(long можно) => (можно < 0 ? "перерасход " : "") + FormatMoney(Math.Abs(можно), базовая);

        // Local time is formatted for display, with UTC time passed alongside it. The total is
        // rounded half away from zero and is empty when there is no base unit.
        return new СводкаСпутника(имяБазы, DateTime.Now.ToString("dd.MM HH:mm"), DateTime.UtcNow,
            соБазой ? FormatMoney((long)Math.Round(южно, MidpointRounding.AwayFromZero), базовая!) : "",
            безЦены.Count > 0 ? "без цены: " + string.Join(", ", безЦены) : "", показанные,
            бюджет.ЕстьПлан ? FormatOverspend(бюджет.МожноСегодня) : "",
            бюджет.ЕстьПлан ? FormatOverspend(бюджет.МожноНеделя) : "",
            бюджет.ЕстьПлан ? FormatOverspend(бюджет.МожноМесяц) : "",
            бюджет.ЕстьПлан && бюджет.МожноСегодня < 0, план, записи).Сериализовать();
    }

    public static bool ПакетВключён(КонтекстБазы база) => Значение(база, КлючПакета) == "1";
    public static void ВключитьПакет(КонтекстБазы база, bool включить)
        => Записать(база, КлючПакета, включить ? "1" : null);

    /// <summary>
    /// Writes the full export from СлужбаОбмена.ВыгрузитьВсё into memory and returns its bytes. The
    /// stream is disposed on return.
    /// </summary>
    public static byte[] СобратьПакетБазы(КонтекстБазы база, string имяБазы, string идентификатор, bool сВидомБазы = false)
    {
        using var m = new MemoryStream();
        Обмен.СлужбаОбмена.ВыгрузитьВсё(база, m, имяБазы, идентификатор, false, сВидомБазы);
        return m.ToArray();
    }

    public static bool ПриёмВключён(КонтекстБазы база) => Значение(база, КлючПринимать) == "1";

    public static void ВключитьПриём(КонтекстБазы база, bool включить)
        => Записать(база, КлючПринимать, включить ? "1" : null);

    /// <summary>
    /// Device names are trimmed, so " phone" and "phone" share one key. A stored key that fails
    /// ПротоколОбмена.КлючДействителен is returned as null.
    /// </summary>
    public static string? КлючУстройства(КонтекстБазы база, string устройство)
    {
        var ключ = Значение(база, ПрефиксКлюча + устройство.Trim());
        return ключ != null && ПротоколОбмена.КлючДействителен(ключ) ? ключ : null;
    }

    public static void ЗапомнитьКлюч(КонтекстБазы база, string устройство, string ключ)
        => Записать(база, ПрефиксКлюча + устройство.Trim(), ключ);

    /// <summary>
    /// Rows are filtered by prefix in the database, but the validity check runs in memory after
    /// AsEnumerable. The names returned are the key suffixes after the prefix.
    /// </summary>
    public static List<string> Устройства(КонтекстБазы база) => база.Настройки.AsNoTracking()
        .Where(н => н.Ключ.StartsWith(ПрефиксКлюча) && н.Значение != null)
        .Select(н => new { Ключ = н.Ключ, Значение = н.Значение })
        .AsEnumerable().Where(н => ПротоколОбмена.КлючДействителен(н.Значение))
        .Select(н => н.Ключ[ПрефиксКлюча.Length..]).ToList();

    /// <summary>
    /// Rows are loaded with tracking so that clearing Значение is saved. Rows are kept with a null
    /// value rather than deleted, and the return value is the number cleared.
    /// </summary>
    public static int ЗабытьСтарыеКлючи(КонтекстБазы база)
    {
        var старые = база.Настройки
            .Where(н => н.Ключ.StartsWith(ПрефиксКлюча) && н.Значение != null)
            .AsEnumerable()
            .Where(н => !ПротоколОбмена.КлючДействителен(н.Значение)).ToList();
        foreach (var н in старые) н.Значение = null;
        if (старые.Count > 0) база.SaveChanges();
        return старые.Count;
    }

    public static void ЗабытьУстройство(КонтекстБазы база, string устройство)
        => Записать(база, ПрефиксКлюча + устройство.Trim(), null);

    /// <summary>
    /// Returns null both when the row is missing and when its value has been cleared.
    /// </summary>
    private static string? Значение(КонтекстБазы база, string ключ)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;

    /// <summary>
    /// Uses a tracked lookup to update an existing row or add a new one, then saves at once, so
    /// each call is its own save. Writing null clears the value but keeps the row.
    /// </summary>
    private static void Записать(КонтекстБазы база, string ключ, string? значение)
    {
        var н = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (н == null) база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else н.Значение = значение;
        база.SaveChanges();
    }

    /// <summary>
    /// Uses the unit's decimal places, or 2 when there is no unit. It appends the symbol, or the
    /// code when the symbol is empty, and nothing when there is no unit.
    /// </summary>
    internal static string FormatMoney(long сумма, ЕдиницаУчёта? ед)
        => Деньги.Показать(сумма, ед?.ЗнаковПослеЗапятой ?? 2, false)
           + (ед == null ? "" : " " + (ед.Символ.Length > 0 ? ед.Символ : ед.Код));
}
