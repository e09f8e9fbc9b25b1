using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Статьи по умолчанию: отдельные для закупки и продажи,
/// как и в рабочем столе. Незаданная из них подбирается по названию, если
/// такая статья уже есть, иначе остаётся пустой.
public static class СтатьиДела
{
    public const string КлючЗакупки = "дело.статья-закупки";
    public const string КлючПродажи = "дело.статья-продажи";

    /// <summary>
    /// Reads only an explicitly saved choice. Income uses the sale key; every other type uses the
    /// purchase key.
    /// </summary>
    public static Guid? Прочитать(КонтекстБазы база, ТипСтатьи тип) =>
        ПрочитатьПоКлючу(база, Ключ(тип), тип);

    /// <summary>
    /// A saved choice wins. Otherwise income looks for "Выручка" and any other type for "Закупка
    /// товара".
    /// </summary>
    public static Guid? Подобрать(КонтекстБазы база, ТипСтатьи тип) =>
        ПодобратьПоКлючу(база, Ключ(тип), тип,
            тип == ТипСтатьи.Доход ? "Выручка" : "Закупка товара");

    public static void Записать(КонтекстБазы база, ТипСтатьи тип, Guid статьяИд) =>
        ЗаписатьПоКлючу(база, Ключ(тип), статьяИд);

    /// Доставка: статья расхода.
    public const string КлючДоставки = "дело.статья-доставки";

    /// Удержание площадки: статья расхода, которой гасится удержание.
    public const string КлючУдержания = "дело.статья-удержания";

    /// Та же статья, что в рабочем столе: выбрана там — берётся она, иначе
    /// — статья расхода, похожая по названию из набора.
    public static Guid? ПодобратьДоставку(КонтекстБазы база) =>
        ПодобратьПоКлючу(база, КлючДоставки, ТипСтатьи.Расход, "Доставка", "Логистика", "Транспорт");

    public static Guid? ПодобратьУдержание(КонтекстБазы база) =>
        ПодобратьПоКлючу(база, КлючУдержания, ТипСтатьи.Расход,
            "Комиссия площадки", "Комиссия", "Реклама");

    /// Настройка, сохранённая рабочим столом: статья задана явно. Архивная
    /// или другого типа статья не подходит.
    public static Guid? ПрочитатьПоКлючу(КонтекстБазы база, string ключ, ТипСтатьи тип)
    {
        var значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == ключ)?.Значение;
        // A missing or unparsable value gives null. So does an item that has since been archived
        // or changed type.
        if (!Guid.TryParse(значение, out var ид) ||
            !база.Статьи.Any(с => с.Ид == ид && !с.Архивная && с.Тип == тип))
            return null;
        return ид;
    }

    public static Guid? ПодобратьПоКлючу(
        КонтекстБазы база, string ключ, ТипСтатьи тип, params string[] имена)
    {
        var заданная = ПрочитатьПоКлючу(база, ключ, тип);
        if (заданная != null) return заданная;
        // Столбцы-папки выбору не подлежат: операции выбирают лист.
        var папки = база.Статьи.AsNoTracking()
            .Where(с => с.РодительИд != null)
            .Select(с => с.РодительИд!.Value).Distinct()
            .ToHashSet();
        // Folders are excluded in memory, after ToList, against the set of ids that some item uses
        // as its parent.
        var статьи = база.Статьи.AsNoTracking()
            .Where(с => с.Тип == тип && !с.Архивная)
            .Select(с => new IdNamePair<Guid, string>(с.Ид, с.Название))
            .ToList().Where(с => !папки.Contains(с.Ид)).ToList();
        var служба = new СлужбаСтатей(база);
        // Names are tried in the order given, so the first one that matches wins. For example,
        // with both "Доставка" and "Логистика" present, delivery gets "Доставка".
        foreach (var имя in имена)
        {
            var статья = статьи.FirstOrDefault(с => с.Название == имя);
            if (статья != null) return статья.Ид;
            // If no leaf has this exact name, the service's merged-item lookup is tried before
            // moving on to the next name.
            var найденная = служба.ЦельСлитойПоИмени(имя, тип, толькоКорневые: false);
            if (найденная != null) return найденная;
        }
        return null;
    }

    public static void ЗаписатьПоКлючу(КонтекстБазы база, string ключ, Guid статьяИд)
    {
        var значение = статьяИд.ToString();
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // An unchanged value returns early, so no SaveChanges runs.
        if (запись?.Значение == значение) return;
        if (запись == null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }

    private static string Ключ(ТипСтатьи тип) =>
        тип == ТипСтатьи.Доход ? КлючПродажи : КлючЗакупки;
}
