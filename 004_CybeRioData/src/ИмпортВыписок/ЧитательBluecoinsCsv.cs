/*
 * Turns a Bluecoins CSV export into a parsed statement. Подходит checks only the header line for
 * the required columns. Прочитать splits the records, finds columns by Russian or English header
 * names, and turns each data row into an operation. Rows whose date or amount cannot be parsed are
 * skipped and reported in the checks list. The earliest and latest dates and the set of currencies
 * are gathered along the way.
 */
using System.Globalization;
using System.Text;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// CSV-экспорт Bluecoins: Type Date Time Title Amount Currency Category Account Notes Labels
/// (и русскоязычные заголовки). Переводы приходят парами строк, каждая уже помечена Type=Перевод.
/// </summary>
public sealed class ЧитательBluecoinsCsv : IЧитательВыписки
{
    public string Банк => "Bluecoins";

    /// <summary>
    /// Only Type, Date, Amount, Account and Category are required here. Time, Title, Currency,
    /// Notes and Labels may be absent and later read as empty strings.
    /// </summary>
    public bool Подходит(string текст)
    {
        var поля = Поля(ПерваяСтрока(текст));
        return Кол(поля, "Тип", "Type") >= 0
            && Кол(поля, "Дата", "Date") >= 0
            && Кол(поля, "Сумма", "Amount") >= 0
            && Кол(поля, "Счёт", "Account") >= 0
            && Кол(поля, "Категория", "Category") >= 0;
    }

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        var строки = ПомощникВыписок.ЗаписиCsv(текст);
        // Record zero is treated as the header, so the text must yield at least one record.
        var поля = Поля(строки[0]);
        int кТип = Кол(поля, "Тип", "Type");
        int кДата = Кол(поля, "Дата", "Date");
        // A missing column gives -1, which the local Поле helper below turns into an empty string
        // for every row.
        int кВремя = Кол(поля, "Установить время", "Time");
        int кИмя = Кол(поля, "Имя", "Item", "Title");
        int кСумма = Кол(поля, "Сумма", "Amount");
        int кВалюта = Кол(поля, "Валюта", "Currency");
        int кКатег = Кол(поля, "Категория", "Category");
        int кСчёт = Кол(поля, "Счёт", "Account");
        int кЗаметка = Кол(поля, "Примечания", "Notes");
        int кЯрлыки = Кол(поля, "Ярлыки", "Labels");

        var операции = new List<ОперацияВыписки>();
        var проверки = new List<string>();
        var валюты = new HashSet<string>();
        DateOnly? min = null, max = null;

        // Starts at 1 to skip the header. Messages report н + 1, so the first data row appears as
        // row 2.
        for (int н = 1; н < строки.Count; н++)
        {
            if (строки[н].Trim().Length == 0) continue;
            var п = Поля(строки[н]);
            string Поле(int к) => к >= 0 && к < п.Count ? п[к].Trim() : string.Empty;

            var тип = Поле(кТип);
            var дата = Дата(Поле(кДата));
            var сумма = ПомощникВыписок.Деньги(Поле(кСумма), знаков, false);
            if (дата == null || сумма == null)
            {
                проверки.Add($"Строка {н + 1}: не разобрались дата или сумма — пропущена: «{ПомощникВыписок.Кратко(строки[н])}»");
                continue;
            }

            var имя = Поле(кИмя);
            var заметка = Поле(кЗаметка);
            var ярлыки = Поле(кЯрлыки);
            // An empty title falls back to the category. Notes and labels are then appended with "
            // · ": title "Coffee", notes "work" and no labels give "Coffee · work".
            var описание = имя.Length > 0 ? имя : Поле(кКатег);
            var хвост = string.Join(" · ", new[] { заметка, ярлыки }.Where(з => з.Length > 0));
            var счёт = Поле(кСчёт);
            var время = Поле(кВремя);
            var валюта = Поле(кВалюта);
            if (валюта.Length > 0) валюты.Add(валюта);

            // The transfer flag needs an exact, case-sensitive type value. The fingerprint
            // combines account, date, time, amount, description and category.
            операции.Add(new ОперацияВыписки(дата.Value, время, сумма.Value,
                хвост.Length > 0 ? $"{описание} · {хвост}" : описание, счёт)
            {
                КатегорияБанка = Поле(кКатег),
                ПохожеНаПеревод = тип == "Перевод" || тип == "Transfer",
                Отпечаток = ПомощникВыписок.Отпечаток("BLUECOINS", счёт, дата.Value, время, сумма.Value,
                    $"{описание}|{Поле(кКатег)}")
            });

            // When min is null, comparing дата with it is false, so the explicit null check is
            // what stores the first date.
            min = min == null || дата < min ? дата : min;
            max = max == null || дата > max ? дата : max;
        }

        var предупреждения = new List<string>
        {
            $"Разобрано операций: {операции.Count}. Контрольных итогов экспорт Bluecoins не несёт.",
            "Переводы между счетами Bluecoins приходят парами строк — они уже помечены переводами.",
        };
        // Currency codes are compared as raw strings, so differently cased codes count as separate
        // currencies.
        if (валюты.Count > 1)
            проверки.Add($"В файле несколько валют: {string.Join(", ", валюты.OrderBy(в => в))}. Загружайте каждый счёт на счёт программы в его валюте.");

        // The statement's account comes from the first parsed operation, or is empty when no row
        // was parsed.
        return new РазобраннаяВыписка(Банк, операции.FirstOrDefault()?.СчётВыписки ?? string.Empty,
            min, max, операции, предупреждения, проверки);
    }

    private static string ПерваяСтрока(string текст)
    {
        int к = текст.IndexOf('\n');
        // Drops a leading byte-order mark and a trailing carriage return so the header names
        // match.
        return (к < 0 ? текст : текст[..к]).TrimStart('\uFEFF').TrimEnd('\r');
    }

    /// <summary>
    /// Returns the index of the first header matching any variant after trimming, ignoring case, or
    /// -1.
    /// </summary>
    private static int Кол(List<string> имена, params string[] варианты)
        => имена.FindIndex(и => варианты.Any(в => string.Equals(и.Trim(), в, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// An ISO yyyy-MM-dd prefix is accepted even with trailing time text; anything else goes to the
    /// shared date parser.
    /// </summary>
    private static DateOnly? Дата(string текст) => текст.Length >= 10
        && DateOnly.TryParseExact(текст[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var iso)
        ? iso : ПомощникВыписок.ДатаИзСтроки(текст);

    /// <summary>
    /// Commas inside quotes stay in the field and a doubled quote yields one quote. The last field
    /// is always added, so "a,,b" gives three fields and an empty line gives one.
    /// </summary>
    private static List<string> Поля(string строка)
    {
        var поля = new List<string>();
        var сб = new StringBuilder();
        bool вКавычках = false;
        for (int н = 0; н < строка.Length; н++)
        {
            char ч = строка[н];
            if (вКавычках)
            {
                if (ч == '"' && н + 1 < строка.Length && строка[н + 1] == '"') { сб.Append('"'); н++; }
                else if (ч == '"') вКавычках = false;
                else сб.Append(ч);
            }
            else if (ч == '"') вКавычках = true;
            else if (ч == ',') { поля.Add(сб.ToString()); сб.Clear(); }
            else сб.Append(ч);
        }
        поля.Add(сб.ToString());
        return поля;
    }
}
