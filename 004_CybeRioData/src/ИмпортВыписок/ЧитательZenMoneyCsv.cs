/*
 * Turns a ZenMoney semicolon-separated export into statement operations. Подходит recognises the
 * file by its header columns. Прочитать finds each column by header name and walks the records
 * after the header, reading a date and two amounts per row. Transfers become two operations, one
 * per account, and the date range covers only rows that produced operations. Rows that fail to
 * parse are skipped and reported in the failure list.
 */
namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Выгрузка ZenMoney из приложения: поля через «;», категория вида «Категория / подкатегория».</summary>
public sealed class ЧитательZenMoneyCsv : IЧитательВыписки
{
    public string Банк => "ZenMoney";

    /// <summary>
    /// Matches only when the header has date, outcomeAccountName, incomeAccountName and outcome;
    /// the income column is not required here.
    /// </summary>
    public bool Подходит(string текст)
    {
        var столбцы = ПомощникВыписок.ПоляCsv(ПерваяСтрока(текст), ';');
        return Кол(столбцы, "date") >= 0 && Кол(столбцы, "outcomeAccountName") >= 0
               && Кол(столбцы, "incomeAccountName") >= 0 && Кол(столбцы, "outcome") >= 0;
    }

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        // The loop starts at record 1 because record 0 is taken to be the header line that
        // ПерваяСтрока reads separately.
        var строки = ПомощникВыписок.ЗаписиCsv(текст);
        var столбцы = ПомощникВыписок.ПоляCsv(ПерваяСтрока(текст), ';');
        // A missing column gives -1, so Поле returns an empty string for it, and an empty amount
        // then counts as zero.
        int дата = Кол(столбцы, "date"), категория = Кол(столбцы, "categoryName"), точка = Кол(столбцы, "payee");
        int коммент = Кол(столбцы, "comment");
        int списано = Кол(столбцы, "outcome"), откуда = Кол(столбцы, "outcomeAccountName");
        int получено = Кол(столбцы, "income"), куда = Кол(столбцы, "incomeAccountName");
        int когда = Кол(столбцы, "createdDate");

        var операции = new List<ОперацияВыписки>();
        var сбои = new List<string>();
        int переводов = 0;
        DateOnly? с = null, по = null;
        for (int i = 1; i < строки.Count; i++)
        {
            if (строки[i].Trim().Length == 0)
                continue;
            var поля = ПомощникВыписок.ПоляCsv(строки[i], ';');
            DateOnly? день = ПомощникВыписок.ДатаИзСтроки(Поле(дата));
            string Поле(int к) => к >= 0 && к < поля.Count ? поля[к].Trim() : string.Empty;
            // An empty amount becomes 0 and an unreadable one becomes null, which skips the row.
            long? сумЗ = Сумма(Поле(списано), знаков), сумП = Сумма(Поле(получено), знаков);
            if (день is null || сумЗ is null || сумП is null)
            {
                // A bad date is reported first; otherwise the outcome text is shown if it failed,
                // else the income text.
                string причина = день is null ? $"дата «{Поле(дата)}» не разобралась"
                                              : $"сумма «{(сумЗ is null ? Поле(списано) : Поле(получено))}» не разобралась";
                сбои.Add($"Строка {i + 1}: {причина} — пропущена: «{ПомощникВыписок.Кратко(строки[i])}»");
                continue;
            }
            string кат = Хвост(Поле(категория));
            string тт = Поле(точка), ком = Поле(коммент);
            string откуд = Поле(откуда), кудаТекст = Поле(куда);
            string время = Время(Поле(когда));
            // Payee and comment are joined with " · "; when both are empty, the last category
            // segment is shown instead.
            string показ = string.Join(" · ", new[] { тт, ком }.Where(з => з.Length > 0));
            if (показ.Length == 0)
                показ = кат;

            // Both amounts positive with different accounts is a transfer: outcome 500 and income
            // 500 from "Card" to "Cash" give -500 on Card and +500 on Cash. If both accounts are
            // the same, only the expense is kept, and a row with both amounts at zero is dropped
            // silently.
            if (сумЗ > 0 && сумП > 0 && !string.Equals(откуд, кудаТекст, StringComparison.OrdinalIgnoreCase))
            {
                операции.Add(Опер(-сумЗ.Value, откуд, true));
                операции.Add(Опер(сумП.Value, кудаТекст, true));
                переводов++;
            }
            else if (сумЗ > 0)
                операции.Add(Опер(-сумЗ.Value, откуд, false));
            else if (сумП > 0)
                операции.Add(Опер(сумП.Value, кудаТекст, false));
            else
                continue;
            с = с is null || день < с ? день : с;
            по = по is null || день > по ? день : по;

            // The fingerprint uses the full category text, not just its last segment.
            ОперацияВыписки Опер(long сумма, string счёт, bool перевод) => new(
                Дата: день.Value, Время: время, Сумма: сумма,
                Описание: показ.Length > 0 ? показ : перевод ? "Перевод" : "—", СчётВыписки: счёт)
            {
                КатегорияБанка = кат, ТорговаяТочка = тт, ПохожеНаПеревод = перевод,
                Отпечаток = ПомощникВыписок.Отпечаток("ZENMONEY", счёт, день.Value, время, сумма, тт + "|" + Поле(категория) + "|" + ком)
            };
        }
        // When every row failed, a hint is put at the top of the failure list.
        if (операции.Count == 0 && сбои.Count > 0)
            сбои.Insert(0, "Ни одна строка не разобралась — похоже, файл открывали и пересохраняли в табличном редакторе (Excel, Numbers): он меняет вид дат и сумм. Возьмите выгрузку из ZenMoney как есть, не открывая её по дороге.");
        var инфо = new List<string> { $"Разобрано операций: {операции.Count}. Контрольных итогов экспорт ZenMoney не несёт." };
        if (переводов > 0)
            инфо.Add($"Переводы Zen приходят одной строкой — развёрнуты в пары ({переводов}) и будут соединены сами.");
        // The statement account is the first operation's account, or empty if there are none.
        return new РазобраннаяВыписка(Банк, операции.FirstOrDefault()?.СчётВыписки ?? string.Empty, с, по, операции, инфо, сбои);
    }

    /// <summary>
    /// Empty text counts as zero so that rows filled on one side only still parse.
    /// </summary>
    private static long? Сумма(string текст, int знаков) =>
        текст.Length == 0 ? 0L : ПомощникВыписок.Деньги(текст, знаков, false);

    /// <summary>«Расход / Бытовые расходы / Коммунальные» → «Коммунальные».</summary>
    private static string Хвост(string категория)
    {
        int р = категория.LastIndexOf(" / ", StringComparison.Ordinal);
        return (р >= 0 ? категория[(р + 3)..] : категория).Trim();
    }

    /// <summary>
    /// Takes the text after the first space, so "x 9:05:30" gives "09:05"; with no space or an
    /// unreadable time the result is empty.
    /// </summary>
    private static string Время(string текст)
    {
        int р = текст.IndexOf(' ');
        if (р < 0)
            return string.Empty;
        return TimeOnly.TryParseExact(текст[(р + 1)..].Trim(), ["H:mm", "H:mm:ss"], out var время)
            ? время.ToString("HH:mm") : string.Empty;
    }

    private static string ПерваяСтрока(string текст)
    {
        int р = текст.IndexOf('\n');
        // The byte-order mark and a trailing carriage return are removed so that the first column
        // name compares cleanly.
        return (р < 0 ? текст : текст[..р]).TrimStart('\uFEFF').TrimEnd('\r');
    }

    /// <summary>
    /// Names are compared ignoring case after trimming whitespace and a leading byte-order mark;
    /// the result is -1 when the name is absent.
    /// </summary>
    private static int Кол(List<string> имена, string имя) => имена.FindIndex(и =>
        string.Equals(и.Trim().TrimStart('\uFEFF'), имя, StringComparison.OrdinalIgnoreCase));
}
