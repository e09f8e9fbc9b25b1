/*
 * Builds a yearly workbook of monthly sums per category, with one sheet for expense categories and
 * one for income categories. Confirmed expense and income records of the year are joined with
 * their splits and converted to the base unit at each record's date. They are then summed per
 * category and month, and refunds are subtracted. Rows follow the category tree depth-first, with
 * the monthly grand totals kept alongside.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
  #region Сводка по месяцам

  /// <summary>Сводка по месяцам: два листа, расходы и доходы, суммы в основной валюте.</summary>
  public void СводкаПоМесяцам(КнигаXlsx книга, int год)
  {
    var курсы = new СлужбаКурсов(database);
    var базовая = курсы.Базовая;
    // With no base unit, amounts are formatted with 2 decimal places.
    var знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
    var с = new DateOnly(год, 1, 1);
    var по = new DateOnly(год, 12, 31);
    var статьи = database.Статьи.AsNoTracking().ToList();
    // Maps a record's Ид to the unit its amounts are in; the filter below reads it by record Ид.
    var единицы = ЕдиницаЗаписи.За(database, с, по);
    var строки = from р in database.Разбиения.AsNoTracking()
                 join о in database.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                 where о.Дата >= с && о.Дата <= по && о.Подтверждена
                    && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                 select new
                 {
                   о.Ид, о.Вид, р.СтатьяИд, р.Сумма, о.Дата,
                   о.Примечание, ПримечаниеСтроки = р.Примечание
                 };
    // Only records with an entry in единицы and no #неучитывать tag are exported; the rest are dropped without notice.
    var выгружено = строки.ToList()
                    .Where(с => единицы.ContainsKey(с.Ид) && !НеУчитывать.Строка(с.Примечание, с.ПримечаниеСтроки))
                    .Select(с => new { с.Вид, с.СтатьяИд, с.Сумма, с.Дата, ЕдиницаИд = единицы[с.Ид] })
                    .ToList();
    var расходные = Возврат.РасходныеСтатьи(database);
    var суммы = new Dictionary<(Guid, int), decimal>();
    foreach (var з in выгружено)
    {
      // A split that cannot be converted on its date is left out of every total.
      var вБазовой = курсы.ВБазовой(з.Сумма, з.ЕдиницаИд, з.Дата);
      if (вБазовой.HasValue)
      {
        var ключ = (з.СтатьяИд, з.Дата.Month);
        // Refunds count negative, so a 50 expense and a 20 refund in one category and month leave
        // 30 under that key.
        суммы[ключ] = суммы.GetValueOrDefault(ключ) + (Возврат.Это(з.Вид, з.СтатьяИд, расходные) ? -вБазовой.Value : вБазовой.Value);
      }
    }

    foreach (var (вид, имя) in new[] { (ТипСтатьи.Расход, "Расходы"), (ТипСтатьи.Доход, "Доходы") })
    {
      var лист = книга.ДобавитьЛист($"{имя} {год}").Ширина(1, 36).Закрепить(строк: 1);
      // Columns 2 to 14 hold the twelve months and the year total.
      for (var ш = 2; ш <= 14; ш++) лист.Ширина(ш, 12);
      // Each month abbreviation gets an upper-case first letter and loses a trailing dot, so
      // "abc." becomes "Abc".
      лист.Строка(true, new List<object?> { "Статья" }
        .Concat(Enumerable.Range(1, 12).Select(м => (object?)(char.ToUpper(new DateOnly(год, м, 1).ToString("MMM", Русская)[0]) + new DateOnly(год, м, 1).ToString("MMM", Русская).Substring(1).TrimEnd('.'))))
        .Append("За год").ToArray());

      var итогМесяцев = new decimal[13];
      // Recursively adds the sums of all nested categories to the category's own sum for one
      // month.
      decimal ветви(Guid ид, int месяц) => суммы.GetValueOrDefault((ид, месяц)) + статьи.Where(д => д.РодительИд == ид).Sum(д => ветви(д.Ид, месяц));
      void ветвь(Guid? родитель, int глубина)
      {
        foreach (var с in статьи.Where(с => с.Тип == вид && с.РодительИд == родитель).OrderBy(с => с.Порядок))
        {
          var ячейки = new List<object?> { new string(' ', глубина * 3) + с.Название };
          for (var м = 0; м < 12; м++)
          {
            // A row shows its branch (own sums and nested categories'); the grand total takes only
            // each category's own sums, and each category is visited once, so it counts nothing twice.
            итогМесяцев[м] += суммы.GetValueOrDefault((с.Ид, м + 1));
            var сумма = ветви(с.Ид, м + 1);
            // A zero month is written as an empty cell.
            ячейки.Add(сумма == 0 ? null : Целых(сумма, знаков));
          }
          // The year total is written even when it is zero.
          ячейки.Add(Целых(Enumerable.Range(1, 12).Sum(м => ветви(с.Ид, м)), знаков));
          лист.Строка(true, ячейки.ToArray());
          ветвь(с.Ид, глубина + 1);
        }
      }
      // Starts from top-level categories and writes each parent before its children, indenting
      // three spaces per level.
      ветвь(null, 0);
      var итоги = new List<object?> { "Всего" };
      for (var м = 0; м < 12; м++) итоги.Add(итогМесяцев[м] == 0 ? null : Целых(итогМесяцев[м], знаков));
      итоги.Add(Целых(Enumerable.Range(0, 12).Sum(м => итогМесяцев[м]), знаков));
      лист.Строка(true, итоги.ToArray()); лист.Строка();
      // Names the base unit by its symbol, or by its code when the symbol is empty.
      лист.Строка("Суммы в " + (базовая == null ? "базовой единице" : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код)
        + " по курсу на день записи. Ветвь включает вложенные статьи. Запланированное не учтено.");
    }
  }

  #endregion
}
