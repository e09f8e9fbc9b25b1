/*
 * Works out, per expense article, the part of confirmed expense operations in a period that was
 * not paid in money, and lists each article's operation ids. НеДеньгами compares an operation's
 * split total with its money movements and spreads the gap across the splits in base currency.
 * Записи groups the period's rows by article.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаОтчётаКуда
{
  /// <summary>
  /// Returns base-currency amounts keyed by article id; when only is given, operations outside that
  /// set are ignored.
  /// </summary>
  private Dictionary<Guid, decimal> НеДеньгами(Отрезок отрезок, IReadOnlySet<Guid>? только = null)
  {
    var вне = ВнеИтогов.Записи(dbContext, отрезок.С, отрезок.По);
    var операции = dbContext.Операции.AsNoTracking()
      .Where(о => о.Дата >= отрезок.С && о.Дата <= отрезок.По
        && о.Подтверждена && о.Вид == ВидОперации.Расход)
      .Select(о => new { о.Ид, о.Дата, о.Примечание }).ToList()
      .Where(о => !вне.Contains(о.Ид) && (только == null || только.Contains(о.Ид))).ToList();
    var ид = операции.Select(о => о.Ид).ToList();
    var примечаниеОперации = операции.ToDictionary(о => о.Ид, о => о.Примечание);

    var разбиения = dbContext.Разбиения.AsNoTracking().Where(р => ид.Contains(р.ОперацияИд))
      .Select(р => new { р.ОперацияИд, р.СтатьяИд, р.Сумма, р.Примечание }).ToList()
      .GroupBy(р => р.ОперацияИд)
      .ToDictionary(
        г => г.Key,
        г => г.ToList());
    var движения = dbContext.Движения.AsNoTracking().Where(д => ид.Contains(д.ОперацияИд))
      .Select(д => new { д.ОперацияИд, д.Сумма, д.ЕдиницаИд }).ToList()
      .GroupBy(д => д.ОперацияИд)
      .ToDictionary(
        г => г.Key,
        г => г.ToList());

    var нд = new Dictionary<Guid, decimal>();
    foreach (var о in операции)
      if (разбиения.TryGetValue(о.Ид, out var строки) && строки.Count > 0)
      {
        // An operation with no movements gets an empty list, so its whole split total counts as
        // non-money.
        var валюты = движения.GetValueOrDefault(о.Ид) ?? [];
        var состав = строки.Sum(р => р.Сумма);
        // For example, splits of 60 and 40 with movements of -70 give 100 - 70 = 30, shared as 18
        // and 12.
        var неДеньгами = состав - валюты.Sum(д => Math.Abs(д.Сумма));
        if (неДеньгами <= 0 || состав <= 0) continue;
        // Guid.Empty marks amounts already treated as base currency; otherwise the first
        // movement's unit is used for conversion.
        var единица = валюты.Count > 0 ? валюты[0].ЕдиницаИд : Guid.Empty;
        var доли = строки.Select(р => (СтатьяИд: р.СтатьяИд, Сумма: неДеньгами * р.Сумма / состав)).ToList();
        var ушло = доли.Sum(д => д.Сумма);
        // Any rounding remainder from the proportional division goes to the largest split, the
        // first one on a tie, so the shares add up exactly to the non-money total.
        var индексНаибольшей = строки.IndexOf(строки.OrderByDescending(р => р.Сумма).First());
        доли[индексНаибольшей] = (доли[индексНаибольшей].СтатьяИд, доли[индексНаибольшей].Сумма + неДеньгами - ушло);
        for (var то = 0; то < доли.Count; то++)
        {
          var доля = доли[то];
          // Shares that are not positive or are excluded by note are dropped after that
          // adjustment, and their amounts are not passed on to other splits.
          if (доля.Сумма <= 0 || НеУчитывать.Строка(примечаниеОперации.GetValueOrDefault(о.Ид),
                      строки[то].Примечание)) continue;
          // If the conversion returns null, that share is left out of the result.
          var уо = единица == Guid.Empty ? (decimal?)доля.Сумма : _курсы.ВБазовой(доля.Сумма, единица, о.Дата);
          if (уо is decimal долябаз)
            нд[доля.СтатьяИд] = нд.GetValueOrDefault(доля.СтатьяИд) + долябаз;
        }
      }

    return нд;
  }

  /// <summary>
  /// Keeps only rows not excluded by note and whose expense sign is non-zero, and maps each article
  /// to the distinct ids of its operations.
  /// </summary>
  private Dictionary<Guid, List<Guid>> Записи(Отрезок отрезок)
  {
    var расходные = Расходные;
    var список = СтрокиОтрезка(отрезок).Item1;

    return список
      .Where(р => !НеУчитывать.Строка(р.Примечание, р.ПримечаниеСтроки))
      .Where(р => Возврат.ЗнакРасхода(р.Вид, р.СтатьяИд, расходные) != 0)
      .GroupBy(р => р.СтатьяИд)
      .ToDictionary(г => г.Key, г => г.Select(р => р.Ид).Distinct().ToList());
  }

  private sealed partial record СтрокаОтрезка(
    Guid Ид, Guid СтатьяИд, long Сумма, DateOnly Дата, ВидОперации Вид,
    Guid? МагазинИд, Guid? КонтактИд, Guid? ПроектСтроки, Guid? ПроектЗаписи,
    string? Примечание, string? ПримечаниеСтроки, Guid? УчастникИд = null);
}
