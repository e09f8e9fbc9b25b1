using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Скидываемся — семейный котёл одного родного, отдельно от общей домашней кассы. Взнос родственника — доход
/// на счёт-котёл со статьёй «Взносы родственников»; свой взнос — перевод со своего счёта в котёл.
/// </summary>
public sealed partial class СлужбаСемьи
{
    /// <summary>
    /// Внести взнос в котёл родного: от родственника — доход со статьёй «Взносы родственников»; без имени —
    /// перевод со своего счёта <c>соСчёта</c>, иначе отказ.
    /// </summary>
    public ИтогЗаписи Взнос(Guid ид, DateOnly дата, long сумма, string родственник, Guid? соСчёта = null)
    {
        var человек = dbContext.ЛюдиСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид);
        if (человек is null) return НетТакого(ид);
        Guid котёл;
        if (человек.КотёлИд is { } к &&
            dbContext.Счета.Any(с => с.Ид == к)) котёл = к;
        else return ИтогЗаписи.Плохо(new Возражение("ид", "Котла пока нет — заведите его кнопкой «Скидываемся…»."));
        // Checked after the pot, so a missing pot is reported first.
        if (сумма <= 0) return ИтогЗаписи.Плохо(new Возражение("сумма", "Сумма — больше нуля."));
        // A null or blank name means the user's own contribution.
        var кто = родственник?.Trim() ?? string.Empty;
        // Свой взнос — чистый перевод со своего счёта в котёл, доходом не записывается.
        if (кто.Length == 0)
        {
            if (соСчёта is not { } источник) return ИтогЗаписи.Плохо(new Возражение
                ("соСчёта", "С какого своего счёта — или впишите, кто из родных внёс."));
            // A transfer from the pot into itself is refused.
            if (источник == котёл) return ИтогЗаписи.Плохо(new Возражение
                ("соСчёта", "Это и есть котёл — выберите свой счёт, с которого вносите."));
            return new СлужбаОпераций(dbContext).ЗаписатьПеревод
                (дата, источник, котёл, сумма, null, "Скидываемся — " + человек.Название);
        }
        var службаСправочников = new СлужбаСправочников(dbContext);
        // Matching runs in memory over all contacts so the case-insensitive comparison applies.
        // The first match wins.
        var контакт = dbContext.Контакты.AsNoTracking().AsEnumerable().FirstOrDefault(к =>
            string.Equals(к.Название, кто, StringComparison.OrdinalIgnoreCase));
        var ктоИд = контакт?.Ид
            ?? службаСправочников.СоздатьКонтакт(кто, ВидКонтакта.Человек).Запись;
        if (СтатьяВзносов() is not { } статья) return ИтогЗаписи.Плохо
            (new Возражение("ид", "Статью «Взносы родственников» завести не вышло."));
        return new СлужбаОпераций(dbContext).ЗаписатьДоход(дата, котёл,
            [new СтрокаВвода(статья, сумма)],
            ктоИд, null, СвойПроект(ид), "Скидываемся — " + человек.Название);
    }

    /// <summary>
    /// Статья «Взносы родственников» — общая на все семьи. Архивную статью не ищем: не нашлась живая —
    /// заводим новую.
    /// </summary>
    public Guid? СтатьяВзносов()
    {
        // Exact name match that skips Двойной and archived categories. Otherwise a new category is
        // created.
        if (dbContext.Статьи.AsNoTracking().FirstOrDefault(с => с.Название == "Взносы родственников"
                                                          && с.Тип != ТипСтатьи.Обе
                                                          && !с.Архивная) is { } уже) return уже.Ид;
        var итог = new СлужбаСтатей(dbContext).Создать("Взносы родственников",
            ТипСтатьи.Доход, null, null, "family");
        // Null tells the caller to refuse the contribution.
        return итог.Удалось ? итог.Запись : null;
    }

    /// <summary>
    /// Котёл одного родного за отрезок: кто сколько вложил (поступления на счёт котла; перевод со своего
    /// счёта — «я»), сколько ушло расходами и на какие статьи, и нынешний остаток котла.
    /// Пусто — родного нет или котла ещё нет.
    /// </summary>
    public КотёлЗаОтрезок? Котёл(Guid ид, DateOnly с, DateOnly по)
    {
        if (dbContext.ЛюдиСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид)?.КотёлИд is not { } котёл) return null;
        // The result is null when the pot id points to an account that no longer exists.
        if (dbContext.Счета.AsNoTracking().FirstOrDefault(x => x.Ид == котёл) is not { } счёт) return null;
        // Only confirmed operations are included, and both period ends are inclusive.
        var он = (from д in dbContext.Движения.AsNoTracking()
                  join о in dbContext.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                  where д.СчётИд == котёл && о.Подтверждена && о.Дата >= с && о.Дата <= по
                  select new { Ид = о.Ид, о.Вид, о.КонтактИд, Сумма = д.Сумма })
            .ToList();
        var контакты = dbContext.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название);
        // Every incoming transfer counts as "я". Income whose contact is missing or unknown goes
        // under "без имени". Rows are sorted largest first.
        var вложили = он.Where(x => x.Сумма > 0 && x.Вид is ВидОперации.Доход or ВидОперации.Перевод)
            .GroupBy(x => x.Вид == ВидОперации.Перевод ? "я"
                : x.КонтактИд is { } кто && контакты.TryGetValue(кто, out var имя) ? имя : "без имени")
            .Select(г => (Кто: г.Key, Сумма: г.Sum(x => x.Сумма)))
            .OrderByDescending(x => x.Сумма).ToList();
        var расходы = он.Where(x => x.Вид == ВидОперации.Расход)
            .Select(x => x.Ид).ToHashSet();
        var названия = dbContext.Статьи.AsNoTracking().ToDictionary(x => x.Ид, x => x.Название);
        var sql = from р in dbContext.Разбиения.AsNoTracking() where расходы.Contains(р.ОперацияИд) select р;
        // Sums every split of those expense operations, not just the pot's share. Each category
        // shows the number of distinct operations, and "—" when its name is unknown.
        var поСтатьям = sql.Select(р => new { р.СтатьяИд, р.Сумма, р.ОперацияИд }).ToList().GroupBy(р => р.СтатьяИд)
            .Select(г => new СтатьяТратМашины(г.Key, названия.GetValueOrDefault(г.Key) ?? "—",
                г.Sum(р => р.Сумма), г.Select(р => р.ОперацияИд).Distinct().Count()))
            .OrderByDescending(х => х.Сумма).ToList();
        // Only outgoing pot movements of expense operations count, with the sign flipped:
        // movements of -300 and -200 give 500.
        var ушло = -он.Where(x => x.Сумма < 0 && x.Вид == ВидОперации.Расход).Sum(x => x.Сумма);
        return new КотёлЗаОтрезок(счёт.Название, вложили, ушло, поСтатьям,
            new СлужбаОпераций(dbContext).Остаток(котёл));
    }

    /// <summary>Текст котла для буфера. <paramref name="р"/> — формат суммы.</summary>
    public static string КотёлТекстом(string кому, string заголовок, КотёлЗаОтрезок к, bool сИменами, Func<long, string> р)
    {
        var лог = new System.Text.StringBuilder();
        лог.AppendLine($"Скидываемся — {кому}");
        лог.AppendLine(заголовок);
        лог.AppendLine();
        var вложено = к.Вложили.Sum(x => x.Сумма);
        лог.AppendLine($"Вложили: {р(вложено)}");
        if (сИменами)
        {
            foreach (var (корт, сумма) in к.Вложили) лог.AppendLine($"  {корт} — {р(сумма)}");
        }
        else if (к.Вложили.Count > 1) лог.AppendLine($"  нас {к.Вложили.Count}");
        лог.AppendLine($"Ушло: {р(к.Ушло)}");
        // Since the list is sorted descending, these are the eight largest categories.
        foreach (var х in к.ПоСтатьям.Take(8)) лог.AppendLine($"  {х.Название} — {р(х.Сумма)}");
        лог.AppendLine($"В котле сейчас: {р(к.ВКотле)}");
        // Drops the newline after the last line.
        return лог.ToString().TrimEnd();
    }
}
