/*
 * Builds a short list of plain-language observations about the last full calendar month, each
 * compared against the same household's baseline of up to six earlier full months. ЧтоИзменилось
 * first loads confirmed expense and income lines, flips refunds into negative expenses and
 * converts them to the base currency. It then runs four independent checks over that set: root
 * articles that grew, fell or vanished, new places, unusually large records, and repeated payments
 * with no calendar rule. The results are sorted by weight and cut to ten. The database context and
 * the rate service built on it are the only shared state.
 */
using Microsoft.EntityFrameworkCore;

using CybeRio.Core.Сущности;
using CybeRio.Core;

using static CybeRio.Data.ЕдиницаЗаписи;

namespace CybeRio.Data;

/// <summary>
/// Что изменилось в жизни за прошлый месяц — вместо таблиц.
///
/// Каждый вывод сравнивает месяц с его собственной обычной жизнью за предыдущие полные месяцы,
/// так что формулировку можно проверить глазами: статья выросла, упала или пропала, появилось
/// новое место, случилась необычно крупная запись, платёж повторяется без правила в календаре.
///
/// Отбор один для всех сравнений: подтверждённые расходы и доходы, пересчитанные в базовую валюту;
/// возврат считается отрицательным расходом. «Жизнью по этой теме» считается поддерево коренной
/// статьи.
/// </summary>
public sealed class СлужбаИзменений
{
   /// <summary>
   /// How many full months before the reported one may form the baseline; fewer are used when the
   /// data starts later.
   /// </summary>
   private const int МесяцевОсновы = 6;
   private static readonly System.Globalization.CultureInfo Русская =
      System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

   private КонтекстБазы база;
   /// <summary>
   /// Built in the constructor on the same context, so conversions read the same database as the
   /// queries.
   /// </summary>
   private readonly СлужбаКурсов _курсы;

   public СлужбаИзменений(КонтекстБазы база)
   {
      this.база = база;
      _курсы = new(база);
   }

   /// <summary>
   /// <paramref name="сегодня"/> определяет, о каком месяце говорить; 0 наблюдений — честный ответ,
   /// если сравнивать не с чем (первый месяц, пустая база).
   /// </summary>
   public Изменения ЧтоИзменилось(DateOnly сегодня)
   {
      // A today in month M gives месяц = first day of M−1, конецМесяца = first day of M
      // (exclusive), and a baseline window starting six months before месяц.
      var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-1);
      var конецМесяца = месяц.AddMonths(1);
      var началоОсновы = месяц.AddMonths(-МесяцевОсновы);

      string предложный = Предложный(месяц);

      // --- статьи -------------------------------------------------------------------------
      var статьи = база.Статьи.AsNoTracking().ToList();
      var поИд = статьи.ToDictionary(с => с.Ид);
      // Unit lookup keyed by operation id for the whole window; operations missing from it are
      // dropped below.
      var единицы = ЕдиницаЗаписи.За(база, началоОсновы, конецМесяца.AddDays(-1));

      // --- записи ---------------------------------------------------------------------------
      // Возврат считается отрицательным расходом.
      var расходные = Возврат.РасходныеСтатьи(база);

      var операции = база.Операции.AsNoTracking();
      var строки = база.Разбиения.AsNoTracking();

      // The join and date/kind filter run in the database; the note-based exclusion and the unit
      // lookup need in-memory code, so they run after the first ToList.
      var записи = строки.Join(операции, р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
         .Where(х => х.о.Подтверждена
            && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход)
            && х.о.Дата >= началоОсновы && х.о.Дата < конецМесяца)
         .Select(х => new
         {
            х.о.Ид, х.о.Вид, х.о.Дата, х.о.МагазинИд, х.р.СтатьяИд, х.р.Сумма,
            Примечание = х.о.Примечание, ПримечаниеСтроки = х.р.Примечание,
         })
         .ToList()
         .Where(х => !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки) && единицы.ContainsKey(х.Ид))
         .ToList();

      // A refund is relabelled as an expense with its sign flipped, then each line gets its root
      // article and a base-currency amount; lines that ВБазовой cannot convert (null) are
      // discarded.
      var расходыИДоходы = записи
         .Select(х =>
         {
            bool возврат = Возврат.Это(х.Вид, х.СтатьяИд, расходные);
            return new
            {
               х.Ид,
               Вид = возврат ? ВидОперации.Расход : х.Вид,
               х.Дата, х.МагазинИд, х.СтатьяИд,
               Сумма = возврат ? -х.Сумма : х.Сумма,
               ЕдиницаИд = единицы[х.Ид],
            };
         })
         .ToList()
         .Select(х => (х.Ид, х.Вид, х.Дата, х.МагазинИд, Корень: ResolveRootArticle(х.СтатьяИд).Ид,
            Статья: х.СтатьяИд, Минорных: _курсы.ВБазовой(х.Сумма, х.ЕдиницаИд, х.Дата)))
         .Where(х => х.Минорных != null)
         .Select(х => (х.Ид, х.Вид, х.Дата, х.МагазинИд, х.Корень, х.Статья, Минорных: х.Минорных.Value))
         .ToList();

      var наблюдения = new List<Наблюдение>();

      // The split is by date only; both halves keep the refund and conversion treatment above.
      var основа = расходыИДоходы.Where(з => з.Дата < месяц).ToList();
      var в_месяце = расходыИДоходы.Where(з => з.Дата >= месяц).ToList();

      // Основа — только полные месяцы от первой записи, но не дальше МесяцевОсновы назад.
      DateOnly? перваяЗапись = база.Операции
         .AsNoTracking()
         .Where(о => о.Подтверждена && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход))
         .OrderBy(о => о.Дата)
         .Select(о => (DateOnly?)о.Дата)
         .FirstOrDefault();
      // Only full months count: a first record on day 1 keeps that month, any later day moves to
      // the next month. With no records at all the start equals месяц, so the baseline is empty.
      var первыйМесяц = перваяЗапись is DateOnly п
         ? (п.Day == 1 ? п : new DateOnly(п.Year, п.Month, 1).AddMonths(1))
         : месяц;
      if (первыйМесяц < началоОсновы)
         первыйМесяц = началоОсновы;

      var месяцыОсновы = new List<DateOnly>();
      for (var м = первыйМесяц; м < месяц; м = м.AddMonths(1))
         месяцыОсновы.Add(м);
      int месяцев = месяцыОсновы.Count;

      // With fewer than two baseline months, or nothing recorded in the month, the result carries
      // the month count but no observations.
      if (месяцев < 2 || в_месяце.Count == 0)
         return new(месяц, месяцев, Array.Empty<Наблюдение>());

      // Any operation dated before the month counts here, whatever its kind or confirmation state.
      var былиМеста = база.Операции
         .AsNoTracking()
         .Where(о => о.МагазинИд != null && о.Дата < месяц)
         .Select(о => о.МагазинИд!.Value)
         .Distinct()
         .ToHashSet();

      // В минорных единицах базы: процент от расхода месяца, но не меньше 500 единиц базовой валюты.
      var порогСуммы = Math.Max(
         в_месяце.Where(з => з.Вид == ВидОперации.Расход).Sum(з => з.Минорных) * 0.01m,
         500m * Деньги.Множитель(_курсы.Базовая?.ЗнаковПослеЗапятой ?? 2));

      // --- коренные статьи: выросли, упали, пропали -----------------------------------------
      foreach (var вид in new[] { ВидОперации.Расход, ВидОперации.Доход })
         foreach (var корень in расходыИДоходы.Where(з => з.Вид == вид).Select(з => з.Корень).Distinct())
         {
            // One total per baseline month for this root; months without records contribute 0 and
            // pull the median down.
            var помесячно = месяцыОсновы
               .Select(м => основа.Where(з => з.Корень == корень && з.Дата >= м && з.Дата < м.AddMonths(1)).Sum(з => з.Минорных))
               .ToList();
            var тема = СлужбаПрогноза.Медиана(помесячно);
            decimal расход = в_месяце.Where(з => з.Корень == корень).Sum(з => з.Минорных);
            string имяТемы = поИд[корень].Название;
            string что = вид == ВидОперации.Расход ? "расход" : "доход";

            // A root counts as vanished when the month has nothing and enough baseline months were
            // positive: max(2, 6*2/3) = 4 of six months, or max(2, 2) = 2 of three.
            if (расход == 0 && помесячно.Count(с => с > 0) >= Math.Max(2, месяцев * 2 / 3))
            {
               наблюдения.Add(new(
                  ВидНаблюдения.Пропало,
                  $"По «{имяТемы}» в {предложный} ничего не записано — обычно около {FormatMoney(тема)} в месяц.",
                  корень, Деньги.ДоМинорной(тема)));
               continue;
            }

            // Runs after the vanished check, so a zero month that failed it and roots with
            // non-positive usual totals produce nothing.
            if (тема <= 0 || расход == 0)
               continue;

            decimal остаток = расход - тема;
            // Both limits must hold. Example: usual 10000, month 13000 gives a difference of 3000
            // and 3000/10000 = 30%, enough if 3000 also reaches порогСуммы.
            if (Math.Abs(остаток) >= порогСуммы && Math.Abs(остаток) / тема >= 0.25m)
            {
               double процент = (double)(остаток / тема * 100m);
               наблюдения.Add(new(
                  остаток > 0 ? ВидНаблюдения.СтатьяВыросла : ВидНаблюдения.СтатьяУпалаНиже,
                  $"«{имяТемы}»: {что} в {предложный} {FormatMoney(расход)} — обычно {FormatMoney(тема)}, {(остаток > 0 ? "больше" : "меньше")} на {FormatMoney(Math.Abs(остаток))} ({(остаток > 0 ? "+" : "−")}{Math.Abs(процент):0}%).",
                  корень, Деньги.ДоМинорной(Math.Abs(остаток))));
            }
         }

      // --- новые места ------------------------------------------------------------------------
      var места = база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
      // Only records with a place never seen before the month; the count is of distinct
      // operations, because one operation may have several lines.
      foreach (var ряд in в_месяце.Where(з => з.МагазинИд is Guid м && !былиМеста.Contains(м))
         .GroupBy(з => з.МагазинИд!.Value))
      {
         decimal сумма = ряд.Sum(з => з.Минорных);
         int записей = ряд.Select(з => з.Ид).Distinct().Count();
         наблюдения.Add(new(ВидНаблюдения.НовыйМагазин,
            $"Новое место: {места.GetValueOrDefault(ряд.Key, "—")} — {Записей(записей)} на {FormatMoney(сумма)}.",
            null, Деньги.ДоМинорной(сумма)));
      }

      // --- необычно крупные записи: втрое больше обычной записи по коренной статье ----------
      foreach (var корень in в_месяце.Select(з => з.Корень).Distinct())
      {
         // Baseline records are summed per operation, so a split operation is one record; at least
         // five are needed for a meaningful median.
         var обычные = основа.Where(з => з.Корень == корень)
            .GroupBy(з => з.Ид)
            .Select(г => г.Sum(з => з.Минорных))
            .ToList();
         if (обычные.Count < 5) continue;
         var средняя = СлужбаПрогноза.Медиана(обычные);
         if (средняя <= 0) continue;

         // A record must be at least three times the median and also reach порогСуммы; at most the
         // two largest per root are reported.
         var крупные = в_месяце.Where(з => з.Корень == корень)
            .GroupBy(з => з.Ид)
            .Select(г => new { Ид = г.Key, Сумма = г.Sum(з => з.Минорных), г.First().Дата, г.First().Статья })
            .Where(з => з.Сумма >= средняя * 3 && з.Сумма >= порогСуммы);

         foreach (var крупнейший in крупные.OrderByDescending(з => з.Сумма).Take(2))
         {
            наблюдения.Add(new(
               ВидНаблюдения.НеобычноКрупная,
               $"Необычно крупная запись {крупнейший.Дата.ToString("d MMMM", Русская)}: «{поИд[крупнейший.Статья].Название}» на {FormatMoney(крупнейший.Сумма)} — обычная запись по «{поИд[корень].Название}» около {FormatMoney(средняя)}.",
               корень, Деньги.ДоМинорной(крупнейший.Сумма)));
         }
      }

      // --- регулярные платежи без правила в календаре ---------------------------------------
      // Окно — последние три месяца, включая разбираемый.
      var окно = месяц.AddMonths(-2);
      var операцииОкна = база.Операции.AsNoTracking();
      var строкиОкна = база.Разбиения.AsNoTracking();
      // This check uses raw line amounts from the last three months, without conversion, refund
      // handling or note exclusion. Lines are summed per operation, and the recipient is the shop
      // if present, otherwise the contact.
      var платежи = операцииОкна.Join(строкиОкна, о => о.Ид, р => р.ОперацияИд, (о, р) => new { о, р })
         .Where(х => х.о.Подтверждена && х.о.Вид == ВидОперации.Расход && х.о.Дата >= окно && х.о.Дата < конецМесяца
            && (х.о.МагазинИд != null || х.о.КонтактИд != null))
         .Select(х => new { х.о.Ид, х.о.Дата, х.о.МагазинИд, х.о.КонтактИд, х.р.СтатьяИд, х.р.Сумма })
         .ToList()
         .GroupBy(з => з.Ид) // платёж из нескольких строк считается одной суммой
         .Select(г => new { Ид = г.Key, Дата = г.First().Дата, Получатель = г.First().МагазинИд ?? г.First().КонтактИд!.Value, СтатьяИд = г.First().СтатьяИд, Сумма = г.Sum(х => х.Сумма) })
         .ToList();
      var правила = база.Повторения.AsNoTracking().Where(п => п.Активно)
         .Select(п => new { п.МагазинИд, п.КонтактИд, п.СтатьяИд, п.Сумма }).ToList();
      var магазины = база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
      var люди = база.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название);

      // Integer division rounds the amount down to a multiple of 100, e.g. 1234 and 1299 both key
      // as 1200.
      foreach (var г in платежи.GroupBy(з => (з.Получатель, Сумма: з.Сумма / 100 * 100)))
      {
         // Since the window is exactly three months, passing both checks means exactly one payment
         // in each of them.
         var по_месяцам = г.GroupBy(з => new DateOnly(з.Дата.Year, з.Дата.Month, 1)).ToList();
         if (по_месяцам.Count < 3) continue;                                      // три месяца
         if (по_месяцам.Any(м => м.Count() != 1)) continue;                       // раз в месяц
         long сумма = г.First().Сумма;
         // Within a group, amounts may still differ by at most 100 minor units.
         if (г.Max(з => з.Сумма) - г.Min(з => з.Сумма) > 100) continue;             // сумма постоянна

         Guid получатель = г.Key.Получатель;
         if (правила.Any(п => п.МагазинИд == получатель || п.КонтактИд == получатель || п.СтатьяИд == г.First().СтатьяИд && Math.Abs(п.Сумма - сумма) <= 100)) continue; // уже записано — ведётся по календарю

         var имя = магазины.GetValueOrDefault(получатель) ?? люди.GetValueOrDefault(получатель) ?? "—";
         наблюдения.Add(new(ВидНаблюдения.Повторяется, $"Три месяца подряд {Деньги.Показать(сумма, _курсы.Базовая?.ЗнаковПослеЗапятой ?? 2, false)} — «{имя}», а правила в календаре нет: если платёж регулярный, заведите правило из записи.", г.First().СтатьяИд, сумма));
      }

      // Only the ten observations with the highest Вес are returned.
      return new(месяц, месяцев, наблюдения.OrderByDescending(н => н.Вес).Take(10).ToList());

      // Climbs parent links until a parent id is null or not among the loaded articles, then
      // returns the last article reached.
      Статья ResolveRootArticle(Guid ид)
      {
         var статья = поИд[ид];
         while (статья.РодительИд is Guid родительИд && поИд.TryGetValue(родительИд, out var родитель))
            статья = родитель;
         return статья;
      }

      // The decimal minor amount is rounded through ДоМинорной and shown with the base currency's
      // decimals, or 2 when no base currency is set.
      string FormatMoney(decimal минорных) =>
         Деньги.Показать(Деньги.ДоМинорной(минорных), _курсы.Базовая?.ЗнаковПослеЗапятой ?? 2, false);
   }

   /// <summary>
   /// Prepositional month name for phrases like «в феврале»; any month outside 1–11 falls to
   /// December.
   /// </summary>
   private static string Предложный(DateOnly м) => м.Month switch
   {
      1 => "январе",
      2 => "феврале",
      3 => "марте",
      4 => "апреле",
      5 => "мае",
      6 => "июне",
      7 => "июле",
      8 => "августе",
      9 => "сентябре",
      10 => "октябре",
      11 => "ноябре",
      _ => "декабре",
   };

   /// <summary>
   /// Russian plural for «запись»: 11–14 by the last two digits take «записей», a last digit 1
   /// takes «запись», 2–4 take «записи». Example: 21 → «21 запись», 112 → «112 записей», 23 → «23
   /// записи».
   /// </summary>
   private static string Записей(int n)
   {
      int десяток = n % 100, единица = n % 10;
      return десяток is >= 11 and <= 14 ? $"{n} записей"
         : единица == 1 ? $"{n} запись"
         : единица is >= 2 and <= 4 ? $"{n} записи"
         : $"{n} записей";
   }
}
