/*
 * Values goods on hand at the end of each requested date. Confirmed expense and income splits tied
 * to an item up to the latest date are loaded, their sums passed through the converter from
 * ПересчётВОсновную, and their quantities scaled to the item's own measure. Those rows and the
 * stock movements become dated deltas, which are sorted once and swept in date order into running
 * per-item totals. Each item is valued at its average cost per unit taken in, times the units
 * still held.
 */
using Microsoft.EntityFrameworkCore;

using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаТоваров
{
    /// <summary>
    /// Стоимость остатков товаров к концу каждой из запрошенных дат.
    /// Считается по всей истории сразу: по средней цене поступлений, с учётом движений товара.
    /// Даты без операций о товарах получают 0.
    /// </summary>
    public Dictionary<DateOnly, long> ВТовареПоДатам(IReadOnlyCollection<DateOnly> даты)
    {
        // Duplicates are dropped and dates sorted ascending, because the cursor sweep below relies
        // on that order.
        var цепочка = даты.Distinct().OrderBy(д => д).ToList();
        var результат = цепочка.ToDictionary(д => д, _ => 0L);
        // With no dates or no goods, every date keeps its value of 0.
        if (цепочка.Count == 0 || !dbContext.Товары.Any()) return результат;
        var последняя = цепочка[^1];

        // Все подтверждённые операции о товарах до последней запрошенной даты.
        var знаки = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);
        var пропорций = dbContext.Разбиения.AsNoTracking().Join(dbContext.Операции.AsNoTracking(),
                                             р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
                                         .Where(х => х.р.ТоварИд != null && х.о.Подтверждена && х.о.Дата <= последняя
                                                  && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход))
                                         .Select(х => new { ТоварИд = х.р.ТоварИд!.Value, ОперацияИд = х.о.Ид, х.о.Дата, х.о.Вид,
                                                            х.р.Сумма, х.р.Количество, х.р.ЕдиницаИзмеренияИд, х.о.ГруппаИд })
                                         .ToList();

        var вОсновную = ПересчётВОсновную(пропорций.Select(х => х.ОперацияИд));
        var строки = пропорций.Select(х => new { х.ТоварИд, х.Дата, х.Вид, Сумма = вОсновную(х.Сумма, х.ОперацияИд, х.Дата),
                                                 х.Количество, х.ЕдиницаИзмеренияИд, х.ГруппаИд })
                              .ToList();
        // Holds the (group, item) pairs that occur in income rows, so that quantity-less expense
        // rows from the same group are not counted as extra cost.
        var группыПродаж = ГруппыПродаж(строки.Where(х => х.Вид == ВидОперации.Доход).Select(х => (х.ГруппаИд, х.ТоварИд)));
        var мерыТоваров = МерыТоваров();
        var обозначения = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);

        var накопленная = new List<(DateOnly Дата, Guid Товар, decimal Куплено, long Стоимость, long Расходы,
                                    decimal Продано, decimal Списано, decimal Поступило)>();
        foreach (var х in строки)
        {
            // Falls back to 3 decimal places when the unit is missing or unknown.
            var знак = х.ЕдиницаИзмеренияИд is { } ид && знаки.TryGetValue(ид, out var знаков) ? знаков : 3;
            if (ЧужаяМера(х.Количество, х.ЕдиницаИзмеренияИд, х.ТоварИд, мерыТоваров, обозначения))
                continue;   // неизвестная мера пропускается, иначе её число вошло бы значением
            // Stored quantities are scaled integers: 1500 with 3 places gives 1.5.
            var кг = ВМереТовара((х.Количество ?? 0) / (decimal)Math.Pow(10, знак), х.ЕдиницаИзмеренияИд, х.ТоварИд,
                                 мерыТоваров, обозначения);

            // For an expense, a positive quantity is a purchase with its cost, a negative one a
            // write-off, and a zero quantity outside a sale group an extra expense. For income, a
            // positive quantity is sold and a negative one is taken back in.
            if (х.Вид == ВидОперации.Расход)
            {
                if (кг > 0)
                    накопленная.Add((х.Дата, х.ТоварИд, кг, х.Сумма, 0, 0, 0, 0));
                else if (кг < 0)
                    накопленная.Add((х.Дата, х.ТоварИд, 0, 0, 0, 0, -кг, 0));
                else if (х.ГруппаИд is not { } группа || !группыПродаж.Contains((группа, х.ТоварИд)))
                    накопленная.Add((х.Дата, х.ТоварИд, 0, 0, х.Сумма, 0, 0, 0));
                // служебная запись группы продаж без количества не меняет стоимость
            }
            else if (кг > 0)
                накопленная.Add((х.Дата, х.ТоварИд, 0, 0, 0, кг, 0, 0));
            else if (кг < 0)
                накопленная.Add((х.Дата, х.ТоварИд, 0, 0, 0, 0, 0, -кг));
        }

        // Only write-off and receipt movements count; other kinds are ignored.
        foreach (var д in dbContext.ДвиженияТовара.AsNoTracking().Where(д => д.Дата <= последняя).ToList())
        {
            if (д.Вид == ВидДвиженияТовара.Списание)
                накопленная.Add((д.Дата, д.ТоварИд, 0, 0, 0, 0, д.Количество, 0));
            else if (д.Вид == ВидДвиженияТовара.Приход)
                накопленная.Add((д.Дата, д.ТоварИд, 0, 0, 0, 0, 0, д.Количество));
        }

        // Накопленное располагается по порядку дат: «≤» — одним проходом по курсору, а не фильтром Where
        // над всей историей на каждую дату; курсор монотонен, потому что даты отсортированы по возрастанию.
        накопленная.Sort((а, б) => а.Дата.CompareTo(б.Дата));
        var остатки = new Dictionary<Guid, (decimal Куплено, long Стоимость, long Расходы, decimal Продано, decimal Списано, decimal Поступило)>();
        var курсор = 0;
        foreach (var дата in цепочка)
        {
            // Totals are never reset, so each date sees everything up to and including it, and the
            // cursor only moves forward.
            while (курсор < накопленная.Count && накопленная[курсор].Дата <= дата)
            {
                var н = накопленная[курсор];
                // A new item starts from all-zero totals.
                var было = остатки.GetValueOrDefault(н.Товар);
                остатки[н.Товар] = (было.Куплено + н.Куплено, было.Стоимость + н.Стоимость, было.Расходы + н.Расходы,
                                    было.Продано + н.Продано, было.Списано + н.Списано, было.Поступило + н.Поступило);
                курсор++;
            }

            long сумма = 0;
            foreach (var (куплено, стоимость, расходы, продано, списано, поступило) in остатки.Values)
            {
                // Extra expenses raise the unit price: cost 1000 plus expenses 200 over 3 units in
                // gives 400 per unit.
                var цена = куплено + поступило > 0 ? (decimal)(стоимость + расходы) / (куплено + поступило) : 0;
                // After selling 1 of those 3 units, 2 × 400 = 800. A negative remainder counts as
                // 0, and halves round away from zero.
                сумма += (long)Math.Round(
                    Math.Max(0m, куплено + поступило - продано - списано) * цена,
                    MidpointRounding.AwayFromZero);
            }
            результат[дата] = сумма;
        }
        return результат;
    }
}
