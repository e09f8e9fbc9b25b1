/*
 * Reads the charge table and header fields from a single payment document for housing and
 * utilities and turns them into a parsed receipt. Each page's table is read by column bands into
 * service positions, and the page's «ВСЕГО» row supplies a reference total. The due date, amount
 * to pay, recipient, tax number, account and period are then pulled from the whole text joined
 * line by line. The services are checked against the amount to pay, and each mismatch or missing
 * field becomes a remark in the result.
 */
using System.Text.RegularExpressions;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Разбор ЕПД — платёжного документа за ЖКУ: таблица начислений по колонкам и строка «ВСЕГО»,
/// а также срок оплаты, период, получатель и лицевой счёт.
/// </summary>
public static partial class РазборЕПД
{
   /// <summary>
   /// Genitive month names; a name's index plus one gives the month number used when parsing the
   /// due date.
   /// </summary>
   private static readonly string[] МесяцыРод = ["января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря"];
   /// <summary>
   /// Nominative month names, indexed by month minus one for the note text.
   /// </summary>
   private static readonly string[] МесяцыИм = ["январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"];

   /// <summary>Строки колонки, отстоящие по вертикали не дальше этого, относятся к одной услуге.</summary>
   private const double ПорогСтроки = 8;
   /// <summary>Левый край колонки лежит на столько левее слова её заголовка.</summary>
   private const double ОтступКолонки = 10;
   /// <summary>
   /// Допуск, с которым сумма относится к колонке льгот или перерасчётов по левому краю её заголовка.
   /// </summary>
   private const double ДопускКолонки = 12;

   /// <summary>Единый платёжный документ узнаётся по названию и по строке «Итого к оплате».</summary>
   public static bool ЭтоЕПД(string текст) =>
      (текст.Contains("ЕПД", StringComparison.Ordinal) || текст.Contains("Единый платёжный документ", StringComparison.OrdinalIgnoreCase) || текст.Contains("Единый платежный документ", StringComparison.OrdinalIgnoreCase))
      && текст.Contains("Итого к оплате", StringComparison.OrdinalIgnoreCase);

   /// <summary>Разбирает PDF-файл ЕПД.</summary>
   public static РазобранныйЧек Разобрать(string путь) => Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

   /// <summary>Разбирает уже прочитанные страницы.</summary>
   public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string файл)
   {
      var замечания = new List<string>();
      var верно = new List<string>();
      var услуги = new List<ПозицияЧека>();
      // Each page that has a «ВСЕГО» row overwrites this value, so the last such page wins.
      var поВсего = 0L;

      foreach (var страница in страницы)
         Таблица(страница, услуги, ref поВсего);

      // Trimmed, non-empty lines joined by newlines; the recipient pattern relies on these line
      // boundaries.
      var весь = string.Join("\n", страницы.SelectMany(с => с).Select(с => с.Текст.Trim()).Where(с => с.Length > 0));

      var оплатаДо = Срок(весь);
      if (оплатаДо is null)
      {
         замечания.Add("Срок оплаты в документе не нашёлся.");
         // Without a due date, the creation date stands in; it may also be null.
         оплатаДо = Создан(весь);
      }

      var итогоКОплате = Копейки(Поле(ИтогоКОплате(), весь)) ?? 0;
      // A zero or missing amount to pay falls back to the «ВСЕГО» total of the table.
      if (итогоКОплате == 0) итогоКОплате = поВсего;
      var учреждение = Поле(Учреждение(), весь).Trim();
      if (учреждение.Length == 0) учреждение = "Оплата ЖКУ";

      var инн = Поле(ИннСДвоеточием(), весь);
      var лицевой = Поле(Лицевой(), весь);
      var (год, месяц) = Период(весь);

      if (услуги.Count == 0)
      {
         замечания.Add("В документе не нашлось ни одной услуги.");
         // When the table yields nothing, a single position for the whole amount keeps the receipt
         // balanced.
         if (итогоКОплате > 0) услуги.Add(new ПозицияЧека("Жилищно-коммунальные услуги", итогоКОплате, 1, итогоКОплате));
      }

      if (итогоКОплате == 0)
         замечания.Add("Не нашлась сумма к оплате.");
      else
      {
         // Sums are compared in kopecks, so any difference counts, even one kopeck.
         var всего = услуги.Sum(п => п.Сумма);
         if (всего == итогоКОплате) верно.Add($"Услуги сходятся с итогом к оплате: {Деньги.Показать(итогоКОплате)}");
         else замечания.Add($"Услуги дают {Деньги.Показать(всего)}, а к оплате — {Деньги.Показать(итогоКОплате)}: расхождение {Деньги.Показать(итогоКОплате - всего, 2, true)}.");

         if (поВсего > 0 && поВсего != итогоКОплате)
            замечания.Add($"Строка «ВСЕГО» даёт {Деньги.Показать(поВсего)}, а «Итого к оплате» — {Деньги.Показать(итогоКОплате)}.");
      }

      // For example, period (2024, 3) gives "март 2024".
      var меся = месяц > 0 ? $"{МесяцыИм[месяц - 1]} {год}" : string.Empty;
      return new РазобранныйЧек(ВидЧека.Приход, учреждение, инн, оплатаДо, string.Empty, итогоКОплате, услуги, верно, замечания)
      {
         Безналичными = итогоКОплате,
         МестоРасчётов = учреждение,
         Файл = файл,
         Услуги = true,
         Документ = ВидДокумента.СчётКОплате,
         Примечание = меся.Length > 0 ? "ЕПД за " + меся : "ЕПД за ЖКУ",
         СвойОтпечаток = лицевой.Length > 0 && месяц > 0 ? $"епд:{лицевой}|{год:0000}-{месяц:00}" : null,
      };
   }

   /// <summary>
   /// Таблица начислений: шапка задаёт левые края колонок по слову «платежа», строки до «ВСЕГО»
   /// разбираются по колонкам, а суммы льгот и перерасчётов узнаются по их заголовкам.
   /// </summary>
   private static void Таблица(List<СтрокаPdf> страница, List<ПозицияЧека> позиции, ref long поВсего)
   {
      var шапка = страница.FindIndex(с => Есть(с, ""));
      // A page without the header row adds nothing.
      if (шапка < 0) return;

      // Each header word «платежа» marks a column whose left edge lies 10 units to its left; a
      // word at 300 gives an edge at 290.
      var колонки = страница[шапка].Слова.Where(с => Равно(с.Текст, "платежа")).Select(с => с.Лево - ОтступКолонки).ToList();
      if (колонки.Count == 0) return;
      var левыйКрай = колонки[0];
      // With a single column, the first band runs to the right end of the page.
      var правыйКрай = колонки.Count > 1 ? колонки[1] : double.MaxValue;

      var перв = шапка + 1;
      while (перв < страница.Count && Заголовочная(страница[перв])) перв++;

      // Строка «ВСЕГО» правее левого края завершает таблицу и даёт её итог.
      var последняя = страница.FindIndex(перв, с => с.Слова.Any(сл => Равно(сл.Текст, "ВСЕГО") && сл.Лево >= левыйКрай));
      // Without «ВСЕГО», the body runs to the end of the page; otherwise the last number at or
      // right of the first edge becomes the total.
      if (последняя < 0) последняя = страница.Count;
      else поВсего = Числа(страница[последняя].Слова.Where(с => с.Лево >= левыйКрай)).LastOrDefault();

      // Заголовки «Льгота» и «расчёт» ищутся в шапке и в нескольких строках над ней.
      var из = Math.Max(0, шапка - 3);
      // Words from up to three rows above the header through the last sub-header row, where the
      // benefit and recalculation titles may sit.
      var шапкаТабличн = страница.Skip(из).Take(перв - из).SelectMany(с => с.Слова).ToList();

      var льготы = шапкаТабличн.Where(с => Равно(с.Текст, "Льгота")).Select(с => с.Лево).ToList();
      var перерасчёты = шапкаТабличн.Where(с => Равно(с.Текст, "расчёт")).Select(с => с.Лево).ToList();

      var тело = страница.Skip(перв).Take(последняя - перв).ToList();
      // The first band lies between the two edges and the second lies right of the second edge;
      // each is read as its own column of services.
      var границы = new[] { (левыйКрай, правыйКрай), (правыйКрай, double.MaxValue) };
      foreach (var (лево, право) in границы)
         if (!double.IsPositiveInfinity(лево)) Колонка(тело, лево, право, позиции, льготы, перерасчёты);
   }

   /// <summary>
   /// An amount counts as in a titled column when its left edge is within 12 of a title's; a title
   /// at 400 takes an amount at 410 but not one at 415.
   /// </summary>
   private static bool ВКолонке(double лево, List<double> колонки) => колонки.Any(к => Math.Abs(к - лево) <= ДопускКолонки);

   private static void Колонка(List<СтрокаPdf> тело, double лево, double право, List<ПозицияЧека> позиции, List<double> льготы, List<double> перерасчёты)
   {
      var имя = new List<string>();
      var суммы = new List<long>();
      var льгота = 0L;
      var перерасчёт = 0L;
      var количество = 0m;
      var мера = string.Empty;
      // NaN until the first row with words in the band; it then holds the previous such row's Y.
      var bottom = double.NaN;
      // Emits the collected service if it has both a name and an amount, then clears all
      // per-service state for the next one.
      void FlushRow()
      {
         var partstate = string.Join(" ", имя).Trim(' ', '*', ':', ',');
         if (partstate.Length > 0 && суммы.Count > 0)
         {
            var итого = суммы[^1];
            // With two or more amounts, the first is the charge and the last is the total due;
            // amounts 1 200,50 and 1 150,00 give 120050 and 115000.
            var услуга = суммы.Count > 1 ? суммы[0] : итого;
            var примечание = partstate + (льгота != 0 ? " · льгота " + Деньги.Показать(льгота) : "") + (перерасчёт != 0 ? " · перерасчёт " + Деньги.Показать(перерасчёт, 2, true) : "");
            // A service without a quantity is recorded as one unit.
            позиции.Add(new ПозицияЧека(примечание, услуга, количество > 0 ? количество : 1, итого) { Мера = мера });
         }
         имя.Clear(); суммы.Clear(); льгота = 0; перерасчёт = 0; количество = 0; мера = string.Empty;
      }

      foreach (var строка in тело)
      {
         // Only words whose left edge falls inside the band belong to this column.
         var в = строка.Слова.Where(с => с.Лево >= лево && с.Лево < право).ToList();
         var текст = в.Select(с => с.Текст).ToList();
         if (текст.Count == 0) continue;

         // A drop in Y of more than 8 starts a new service; from 500 to 490 flushes, from 500 to
         // 495 continues the same name.
         if (!double.IsNaN(bottom) && bottom - строка.Y > ПорогСтроки) FlushRow();
         bottom = строка.Y;

         // Имя — слова до первого числа и слова между суммами.
         var i = 0;
         while (i < текст.Count && Копейки(текст[i]) is null) имя.Add(текст[i++]);
         // Число, за которым идёт не число, — количество и единица измерения.
         if (i + 1 < текст.Count && Дробь(текст[i]) is { } число && Дробь(текст[i + 1]) is null)
         {
            количество = число;
            мера = текст[i + 1];
            i += 2;
         }

         while (i < текст.Count)
         {
            // Non-numbers extend the name; amounts under a benefit or recalculation title replace
            // the earlier value there, and all other amounts collect in order.
            if (Копейки(текст[i]) is not { } сумма) имя.Add(текст[i]);
            else if (ВКолонке(в[i].Лево, льготы)) льгота = сумма;
            else if (ВКолонке(в[i].Лево, перерасчёты)) перерасчёт = сумма;
            else суммы.Add(сумма);
            i++;
         }
      }

      // The last service has no following row to trigger its flush.
      FlushRow();
   }

   /// <summary>Подзаголовочная строка шапки таблицы, которую разбор пропускает.</summary>
   private static bool Заголовочная(СтрокаPdf строка) => Есть(строка, "") || Есть(строка, "") || Есть(строка, "") || Есть(строка, "") || Есть(строка, "") || Есть(строка, "");

   private static bool Есть(СтрокаPdf строка, string слово) => строка.Слова.Any(с => Равно(с.Текст, слово));
   /// <summary>
   /// Only the word is trimmed; case is ignored.
   /// </summary>
   private static bool Равно(string слово, string какое) => string.Equals(слово.Trim(), какое, StringComparison.OrdinalIgnoreCase);

   /// <summary>
   /// Words that are not amounts are dropped, so the result holds kopecks in word order.
   /// </summary>
   private static List<long> Числа(IEnumerable<СловоPdf> слова) => слова.Select(с => Копейки(с.Текст)).Where(с => с.HasValue).Select(с => с!.Value).ToList();

   private static string Поле(Regex образец, string весь)
   {
      var м = образец.Match(весь);
      // Group 1 of the first match, trimmed; no match gives an empty string, which callers treat
      // as not found.
      return м.Success ? м.Groups[1].Value.Trim() : string.Empty;
   }

   /// «Оплатить до 10 августа 2024 года».
   private static DateOnly? Срок(string весь)
   {
      var м = ОплатитьДо().Match(весь);
      if (!м.Success || !int.TryParse(м.Groups[1].Value, out var день) || !int.TryParse(м.Groups[3].Value, out var год)) return null;

      // For "до 10 августа 2024 года" the index of «августа» is 7, so the month is 8; an unknown
      // word gives 0 and no date.
      var месяц = Array.FindIndex(МесяцыРод, м2 => string.Equals(м2, м.Groups[2].Value, StringComparison.OrdinalIgnoreCase)) + 1;
      return месяц > 0 && день is >= 1 and <= 31 ? new DateOnly(год, месяц, день) : null;
   }

   /// <summary>
   /// Only an exact dd.MM.yyyy value after «Дата создания» is accepted.
   /// </summary>
   private static DateOnly? Создан(string весь) => DateOnly.TryParseExact(Поле(ДатаСоздания(), весь), "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var д) ? д : null;

   /// «ПЕРИОД 1 месяц 2026» или «ПЕРИОД 01 2026»: год и месяц нужны только для отпечатка и примечания.
   /// Месяц вне 1–12 считается ненайденным.
   private static (int Год, int Месяц) Период(string весь)
   {
      var м = ПериодЕПД().Match(весь);
      // For "ПЕРИОД 01 2026" this yields (2026, 1).
      return м.Success && int.TryParse(м.Groups[1].Value, out var месяц) && int.TryParse(м.Groups[2].Value, out var год) && месяц is >= 1 and <= 12 ? (год, месяц) : (0, 0);
   }

   /// <summary>
   /// Rubles become kopecks, rounding half away from zero; "1 234,56" gives 123456.
   /// </summary>
   private static long? Копейки(string текст) => Дробь(текст) is { } рубли ? (long)Math.Round(рубли * 100m, MidpointRounding.AwayFromZero) : null;

   /// <summary>Число в дробной записи с пробелами-тысячниками и запятой или точкой в дробной части.</summary>
   private static decimal? Дробь(string текст)
   {
      // The shape check comes first, so words like "12а" or "1.2.3" are rejected before parsing.
      if (!Число().IsMatch(текст.Trim())) return null;
      // Group separators are removed and a comma becomes a dot, so "1 234,5" parses as 1234.5
      // under invariant culture.
      return decimal.TryParse(Пробелы().Replace(текст.Trim(), "").Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var рубли) ? рубли : null;
   }

   /// <summary>
   /// Optional minus, digits in groups of three separated by space, no-break space or narrow
   /// no-break space, and an optional fraction after a dot or comma.
   /// </summary>
   [GeneratedRegex(@"^-?\d+(?:[ \u00A0\u202F]\d{3})*(?:[.,]\d+)?$")]
   private static partial Regex Число();

   [GeneratedRegex("[ \u00A0\u202F]")]
   private static partial Regex Пробелы();

   [GeneratedRegex(@"до\s+(\d{1,2})\s+([а-яё]+)\s+(\d{4})\s+года", RegexOptions.IgnoreCase)]
   private static partial Regex ОплатитьДо();

   [GeneratedRegex(@"Дата\s+создания:?\s*(\d{2}\.\d{2}\.\d{4})", RegexOptions.IgnoreCase)]
   private static partial Regex ДатаСоздания();

   [GeneratedRegex(@"ПЕРИОД\s+(\d{1,2})\s+(?:месяц\s+)?(\d{4})", RegexOptions.IgnoreCase)]
   private static partial Regex ПериодЕПД();

   /// <summary>
   /// Unlike the general number pattern, this requires exactly two fraction digits.
   /// </summary>
   [GeneratedRegex(@"Итого\s+к\s+оплате\s+(-?\d+(?:[ \u00A0\u202F]\d{3})*[.,]\d{2})", RegexOptions.IgnoreCase)]
   private static partial Regex ИтогоКОплате();

   /// <summary>
   /// The recipient is the text before "(л/с digits)" on the same line.
   /// </summary>
   [GeneratedRegex(@"^(.*?)\s*\(л/с\s*\d+\)", RegexOptions.Multiline)]
   private static partial Regex Учреждение();

   /// <summary>
   /// Takes a 10 to 12 digit number after "ИНН:", case-sensitive.
   /// </summary>
   [GeneratedRegex(@"ИНН:\s*(\d{10,12})")]
   private static partial Regex ИннСДвоеточием();

   /// <summary>
   /// The account is four or more digits after «ФЛС», with an optional «№».
   /// </summary>
   [GeneratedRegex(@"ФЛС\s*№?\s*(\d{4,})", RegexOptions.IgnoreCase)]
   private static partial Regex Лицевой();
}
