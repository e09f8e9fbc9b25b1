/*
 * Creates products in a user-built hierarchy, sets or clears their sale price, and works out the
 * last sale price per unit of the product's own measure in the base currency. Every write goes
 * through the shared database context and is saved at once. The price lookup first reads units,
 * matching sale rows and exchange data from the database. It then hands plain values to a static
 * method, so the arithmetic runs without database access.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Товары — иерархия, которую пользователь заводит сам.</summary>
public sealed partial class СлужбаТоваров
{
    /// <summary>
    /// Shared by every method here; each successful write calls SaveChanges on it straight away.
    /// </summary>
    private readonly КонтекстБазы dbContext;

    public const string УСебя = "У себя";

    /// <summary>Наибольший размер картинки товара — 2 МБ.</summary>
    public const int НаибольшаяКартинка = 2 * 1024 * 1024;

    /// <summary>
    /// Знаков после запятой в количестве строки, мера которой не найдена.
    /// </summary>
    public const int ЗнаковБезМеры = 3;

    public СлужбаТоваров(КонтекстБазы база)
    {
        dbContext = база;
    }

    /// <summary>Заводит товар в указанной группе последним по порядку.</summary>
    /// <remarks>
    /// Название в одной группе не повторяется: если тёзка уже есть, запись отклоняется.
    /// </remarks>
    public ИтогЗаписи Создать(string название, string? примечание = null, Guid? родительИд = null,
                              string? значок = null, Guid? единицаИд = null)
    {
        // A null result becomes an empty string, so a missing name fails the length check below.
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У товара должно быть название."));
        }
        // The parent is checked only when one is given; a null parent places the product at the
        // top level.
        if (родительИд is Guid р && !dbContext.Товары.Any(т => т.Ид == р))
        {
            return ИтогЗаписи.Плохо(new Возражение("родительИд", "Группа не найдена."));
        }
        if (ЕстьТёзка(название, родительИд, null))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Товар «{название}» здесь уже есть."));
        }
        // The nullable Max gives null for an empty group, so its first product gets 1; with
        // siblings at 1, 2 and 5 the new one gets 6, and gaps are never filled.
        int место = dbContext.Товары.Where(т => т.РодительИд == родительИд).Max(т => (int?)т.Порядок) is int макс ? макс + 1 : 1;
        var строка = new Товар
        {
            Название = название,
            Примечание = Почистить(примечание),
            РодительИд = родительИд,
            Порядок = место,
            Значок = Почистить(значок),
            ЕдиницаИзмеренияИд = единицаИд,
        };
        dbContext.Товары.Add(строка);
        // The id is returned only after the save, so the caller gets the key of the stored row.
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(строка.Ид);
    }

    /// <summary>
    /// Ставит цену продажи товара; нулевая или пустая цена снимает её.
    /// </summary>
    public ИтогЗаписи ПоставитьЦену(Guid ид, long? цена)
    {
        Товар? строка = dbContext.Товары.FirstOrDefault(т => т.Ид == ид);
        if (строка is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Товар не найден."));
        }
        // A null price does not match this pattern, so it passes and clears the price below.
        if (цена is < 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("цена", "Цена не бывает отрицательной."));
        }
        // Zero is stored as null, the same as no price.
        строка.ЦенаПродажи = цена is > 0 ? цена : null;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Цена последней продажи товара за единицу его меры, в базовой валюте.
    /// </summary>
    /// <param name="товарИд">товар.</param>
    public long? ЦенаПоследнейПродажи(Guid товарИд)
    {
        var знаки = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);
        var обозначения = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
        // Gives null both when the product does not exist and when it has no unit.
        Guid? единицаТовара = dbContext.Товары.AsNoTracking().Where(т => т.Ид == товарИд).Select(т => т.ЕдиницаИзмеренияИд).FirstOrDefault();
        string? мераТовара = единицаТовара is Guid ед && обозначения.TryGetValue(ед, out string? обозн) ? обозн : null;
        // Uses the local date, so operations dated later than today are ignored.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);

        // Only confirmed expense rows with a positive quantity are loaded, and the list is
        // materialised before any currency conversion runs.
        var строки = (from р in dbContext.Разбиения.AsNoTracking()
                      join о in dbContext.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                      where р.ТоварИд == товарИд && о.Подтверждена && о.Вид == ВидОперации.Расход
                            && р.Количество > 0 && о.Дата <= сегодня
                      select new { ОперацияИд = о.Ид, о.Вид, о.Дата, р.Сумма, р.Количество, р.ЕдиницаИзмеренияИд })
                     .ToList();

        var вОсновную = ПересчётВОсновную(строки.Select(х => х.ОперацияИд));

        return ЦенаПоследнейПродажи(
            строки.Select(х => (х.Вид, х.Дата, вОсновную(х.Сумма, х.ОперацияИд, х.Дата), х.Количество, х.ЕдиницаИзмеренияИд)),
            знаки,
            обозначения,
            мераТовара);
    }

    /// <summary>
    /// Переносит сумму записи в базовую валюту по курсу на дату; если все счета
    /// ведутся в базовой валюте, сумма не меняется.
    /// </summary>
    private Func<long, Guid, DateOnly, long> ПересчётВОсновную(IEnumerable<Guid> записи)
    {
        var курсы = new СлужбаКурсов(dbContext);
        Guid? базовая = курсы.Базовая?.Ид;
        // Conversion is needed only when a base currency is set and at least one account that is
        // not a group uses another unit.
        bool нужен = базовая is Guid && dbContext.Счета.AsNoTracking().Any(с => !с.ЭтоГруппа && с.ЕдиницаИд != базовая);
        if (!нужен)
        {
            return (сумма, _, _) => сумма;
        }
        var единицаЗаписи = ЕдиницаЗаписи.Для(dbContext, записи);
        // Keeps the original sum when the record's unit is unknown, is already the base one, or
        // has no rate for that date.
        return (сумма, запись, дата) => единицаЗаписи.TryGetValue(запись, out Guid ед) && ед != базовая
            && курсы.ВБазовой(сумма, ед, дата) is decimal из
            ? (long)decimal.Round(из, MidpointRounding.AwayFromZero)
            : сумма;
    }

    /// <summary>Чистая часть расчёта — отдельно от той, что читает базу.</summary>
    /// <param name="строки">
    /// строки расходных операций: вид, дата, перенесённая в основную валюту сумма,
    /// количество и мера из строки.
    /// </param>
    private static long? ЦенаПоследнейПродажи(IEnumerable<(ВидОперации вид, DateOnly дата, long сумма, long? количество, Guid? едИд)> строки, IReadOnlyDictionary<Guid, int> знакиМер, IReadOnlyDictionary<Guid, string> единицы, string? мераТовара)
    {
        // Rows are tried newest first, and the first one whose quantity can be expressed in the
        // product's measure decides the result.
        foreach (var строка in строки.Where(х => х.вид == ВидОперации.Расход && х.количество > 0).OrderByDescending(х => х.дата))
        {
            int знаки = строка.едИд is Guid ед && знакиМер.TryGetValue(ед, out int з) ? з : ЗнаковБезМеры;
            // Quantities are stored as scaled integers: 1500 with 3 decimal places gives 1.5.
            decimal количество = (decimal)строка.количество!.Value / (decimal)Math.Pow(10, знаки);
            // Falls back to the product's own measure and then to "шт" when the row's unit is
            // missing or unknown.
            string? мера = (строка.едИд is Guid ед2 && единицы.TryGetValue(ед2, out string? обозн) ? обозн : null) ?? мераТовара ?? "шт";
            if (мераТовара is not null && !string.Equals(мера, мераТовара, StringComparison.OrdinalIgnoreCase))
            {
                if (РодствоМер.Перевести(количество, мера, мераТовара) is not decimal пересчитанное)
                {
                    // A row whose measure cannot be converted is skipped in favour of the next
                    // older sale.
                    continue;
                }
                количество = пересчитанное;
            }
            // For example, a sum of 4500 for 1.5 units gives a price of 3000, rounded half away
            // from zero.
            return количество > 0 ? (long)Math.Round(строка.сумма / количество, MidpointRounding.AwayFromZero) : null;
        }
        // Null when no row could be used.
        return null;
    }
}
