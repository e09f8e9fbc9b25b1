/*
 * Builds one summary row per product for the period from с to по. Confirmed expense and income
 * splits dated up to по are loaded once, their sums are converted through ПересчётВОсновную, and
 * they are grouped by product together with stock movements up to по. Each product then gets
 * running totals: all-time values up to по feed the cost and balance, while rows dated on or after
 * с also feed the period figures. Average cost, balance, stock value, period profit and a
 * per-place balance are derived from these totals.
 */
namespace CybeRio.Data;

using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

/// <summary>Сводка по товарам: обороты за период, себестоимость и раскладка остатка по местам.</summary>
public sealed partial class СлужбаТоваров
{
    public IReadOnlyList<СтрокаТовара> Посчитать(DateOnly с, DateOnly по)
    {
        // Row order in the result follows this ordering, because products are visited in this
        // sequence.
        var товары = dbContext.Товары.AsNoTracking().OrderBy(т => т.Порядок).ThenBy(т => т.Название).ToList();
        if (товары.Count == 0)
            return [];
        var единицыПо = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);
        var имена = ИменаМест();
        var имяЕдиницы = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
        // Only splits tied to a product are kept, and nothing after по is loaded, so all-time
        // totals mean totals up to по.
        var строки = dbContext.Разбиения.AsNoTracking().Join(dbContext.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид,
            (р, о) => new { р, о }).Where(х => х.р.ТоварИд != null && х.о.Подтверждена && х.о.Дата <= по
                && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход)).Select(х =>
                new { ТоварИд = х.р.ТоварИд!.Value, ОперацияИд = х.о.Ид, х.о.Дата, Вид = (ВидОперации)х.о.Вид, х.р.Сумма, х.р.Количество, х.р.ЕдиницаИзмеренияИд, х.р.МестоИд,
                    ГруппаИд = (Guid?)х.о.ГруппаИд }).ToList();
        // The returned function is applied to every split, so all sums below are already
        // converted.
        var вОсновную = ПересчётВОсновную(строки.Select(х => х.ОперацияИд));
        var пересчитанные = строки.Select(х => new { х.ТоварИд, х.Дата, х.Вид, Сумма = вОсновную(х.Сумма, х.ОперацияИд, х.Дата), х.Количество, х.ЕдиницаИзмеренияИд, х.МестоИд, х.ГруппаИд }).ToList();
        var движения = dbContext.ДвиженияТовара.AsNoTracking().Where(д => д.Дата <= по).ToList();
        // Collects the (group, product) pairs that have an income split, so a zero-quantity
        // expense in the same group can be recognised below.
        var группыПродаж = ГруппыПродаж(пересчитанные.Where(х => х.Вид == ВидОперации.Доход)
            .Select(х => ((Guid? ГруппаИд, Guid ТоварИд))(х.ГруппаИд, х.ТоварИд)));
        var поТовару = пересчитанные.ToLookup(х => х.ТоварИд);
        var движенияПо = движения.ToLookup(д => д.ТоварИд);

        var результат = new List<СтрокаТовара>();
        foreach (var т in товары)
        {
            var операции = поТовару[т.Ид].ToList();
            var движенияТовара = движенияПо[т.Ид].ToList();
            // архивный товар без операций и движений в таблицу не попадает
            if (операции.Count == 0 && движенияТовара.Count == 0 && т.Архивный)
                continue;
            decimal покупки = 0, продажи = 0, списания = 0, поступления = 0;
            long купСумма = 0, доплаты = 0;
            decimal купЗаПериод = 0, продЗаПериод = 0, списЗаПериод = 0, поступЗаПериод = 0, заВосемьНедель = 0;
            long купСуммаЗаПериод = 0, доплатыЗаПериод = 0, продСуммаЗаПериод = 0, непроданоЗаПериод = 0;
            DateOnly? последняяПродажа = null, первыйПриход = null;
            // Fifty-six days is the eight-week window before по that feeds заВосемьНедель.
            var восемьНедельНазад = по.AddDays(-56);
            var поМестам = new Dictionary<Guid, decimal>();
            void ВМесто(Guid? место, decimal кол)
            {
                // A split or movement with no place is kept under Guid.Empty, which later sorts
                // first as "(не указано)".
                var ключ = место ?? Guid.Empty;
                поМестам[ключ] = поМестам.GetValueOrDefault(ключ) + кол;
            }
            // еТов stays null when the product has no unit or its unit is not found, and that
            // turns off unit conversion below; "шт" is then only the displayed label.
            var еТов = т.ЕдиницаИзмеренияИд != null && имяЕдиницы.TryGetValue(т.ЕдиницаИзмеренияИд.Value, out var обозначение) ? обозначение : null;
            var едТов = еТов ?? "шт";
            var ценаПоследней = ЦенаПоследнейПродажи(операции.Select(х => (х.Вид, х.Дата, х.Сумма, х.Количество, х.ЕдиницаИзмеренияИд)), единицыПо, имяЕдиницы, еТов);
            var ошибки = new List<string>();
            int несовместимых = 0;
            foreach (var х in операции)
            {
                var входит = х.Дата >= с;
                var поЗнаку = единицыПо.TryGetValue(х.ЕдиницаИзмеренияИд ?? Guid.Empty, out var з) ? з : 3;
                // Quantities are stored as integers scaled by the unit's decimals, with 3 used
                // when the unit is unknown: 2500 with 3 decimals gives 2.5.
                decimal кол = (decimal)(х.Количество ?? 0) / (decimal)Math.Pow(10, поЗнаку);
                var еРод = х.ЕдиницаИзмеренияИд != null && имяЕдиницы.TryGetValue(х.ЕдиницаИзмеренияИд.Value, out var найденная) ? найденная : едТов;
                var несовместимЕд = false;
                // A split whose unit differs from the product's unit is converted. If conversion
                // fails, the split is counted, its unit is listed once in the errors, and the
                // split is left out of every total.
                if (кол != 0 && еТов != null && !string.Equals(еРод, еТов, StringComparison.OrdinalIgnoreCase))
                {
                    if (РодствоМер.Перевести(кол, еРод, еТов) is { } переведено) кол = переведено;
                    else { несовместимых++; if (!ошибки.Contains(еРод)) ошибки.Add(еРод); кол = 0; несовместимЕд = true; }
                }
                if (несовместимЕд) continue; // единица несовместима с единицей товара — в пересчёт не идёт
                if (х.Вид == ВидОперации.Расход)
                {
                    // A zero-quantity expense in a group that also sells this product counts as
                    // unsold for the period and adds nothing to cost.
                    if (кол == 0 && х.ГруппаИд is { } гр && группыПродаж.Contains((гр, х.ТоварИд)))
                    {
                        if (входит) непроданоЗаПериод += х.Сумма;
                        continue;
                    }
                    // Positive expense is a purchase, negative is a write-off, and zero is a
                    // surcharge that still raises the average cost.
                    if (кол > 0) { покупки += кол; купСумма += х.Сумма; ВМесто(х.МестоИд, кол); if (входит) { купЗаПериод += кол; купСуммаЗаПериод += х.Сумма; } if (первыйПриход is not { } fp || х.Дата < fp) первыйПриход = х.Дата; }
                    else if (кол < 0) { списания += -кол; ВМесто(х.МестоИд, кол); if (входит) списЗаПериод += -кол; }
                    else { доплаты += х.Сумма; if (входит) доплатыЗаПериод += х.Сумма; }
                }
                else
                {
                    // Positive income is a sale, negative income is stock coming back in, and zero
                    // income only adds revenue for the period.
                    if (кол > 0) { продажи += кол; ВМесто(х.МестоИд, -кол); if (входит) { продЗаПериод += кол; продСуммаЗаПериод += х.Сумма; } if (последняяПродажа is not { } e || х.Дата > e) последняяПродажа = х.Дата; if (х.Дата >= восемьНедельНазад) заВосемьНедель += кол; }
                    else if (кол < 0) { поступления += -кол; ВМесто(х.МестоИд, -кол); if (входит) поступЗаПериод += -кол; }
                    else if (входит) продСуммаЗаПериод += х.Сумма;
                }
            }
            foreach (var д in движенияТовара)
            {
                var входит = д.Дата >= с;
                // A transfer changes only the per-place split, a write-off reduces stock, and
                // every other kind is treated as a receipt.
                switch (д.Вид)
                {
                    case ВидДвиженияТовара.Перемещение:
                        ВМесто(д.МестоИзИд, -д.Количество);
                        ВМесто(д.МестоВИд, д.Количество);
                        break;
                    case ВидДвиженияТовара.Списание:
                        списания += д.Количество;
                        ВМесто(д.МестоИзИд, -д.Количество);
                        if (входит) списЗаПериод += д.Количество;
                        break;
                    default:
                        поступления += д.Количество;
                        ВМесто(д.МестоВИд, д.Количество);
                        if (входит) поступЗаПериод += д.Количество;
                        break;
                }
            }
            // Average cost spreads purchases plus surcharges over all incoming quantity: 4 units
            // for 1000, a surcharge of 200 and 1 received unit give 1200 / 5 = 240. With no
            // incoming quantity the cost is 0.
            var себестоимость = покупки + поступления > 0 ? (decimal)(купСумма + доплаты) / (покупки + поступления) : 0m;
            var остаток = покупки + поступления - продажи - списания;
            // A negative balance is valued at zero.
            var стоимостьОстатка = (long)Math.Round(Math.Max(0, остаток) * себестоимость, MidpointRounding.AwayFromZero);
            // Profit is period revenue minus unsold sums minus the cost of units sold and written
            // off in the period. With revenue 900, unsold 0, 3 sold and 1 written off at cost 240,
            // the profit is 900 − 960 = −60.
            var прибыльЗаПериод = продСуммаЗаПериод - непроданоЗаПериод - (long)Math.Round((продЗаПериод + списЗаПериод) * себестоимость, MidpointRounding.AwayFromZero);
            var единица = едТов;
            // Places whose balance nets to zero are dropped, and the rest are sorted by place
            // name.
            var стакан = поМестам.Where(п => п.Value != 0).OrderBy(п => п.Key == Guid.Empty ? 0 : 1).ThenBy(п => имена.GetValueOrDefault(п.Key, "")).Select(п => new ОстатокВМесте(п.Key, имена.GetValueOrDefault(п.Key, "(не указано)"), п.Value, единица)).ToList();
            результат.Add(new СтрокаТовара(т.Ид, т.Название, т.РодительИд, т.Архивный, купЗаПериод, купСуммаЗаПериод, доплатыЗаПериод,
                продЗаПериод, продСуммаЗаПериод, списЗаПериод, поступЗаПериод, остаток, себестоимость, стоимостьОстатка, прибыльЗаПериод, стакан, непроданоЗаПериод, последняяПродажа, первыйПриход, заВосемьНедель,
                единица, несовместимых, string.Join(", ", ошибки), т.ЦенаПродажи, ценаПоследней));
        }
        return результат;
    }
}
