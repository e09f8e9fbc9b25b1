/*
 * Reads an Alzex Finance CSV export into a РазобраннаяВыписка. The delimiter is taken from the
 * header line and used for the whole file. Прочитать finds columns by English or Russian name and
 * turns each row with a readable date and amount into an ОперацияВыписки. Other rows are reported
 * in сбои, and the earliest and latest dates are tracked.
 */
namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// CSV-экспорт Alzex Finance: Date, Account, Category, Amount (со знаком), Currency, Comment;
/// разделитель — «;» или «,». Русские заголовки тоже понимаются.
/// </summary>
public sealed class ЧитательAlzexCsv : IЧитательВыписки
{
    public string Банк => "Alzex Finance";

    public bool Подходит(string текст)
    {
        // Only the English names are checked here, while Прочитать also accepts the Russian ones.
        var поля = ПомощникВыписок.ПоляCsv(ПерваяСтрока(текст), Разделитель(текст));
        return Кол(поля, "Date") >= 0 && Кол(поля, "Account") >= 0
               && Кол(поля, "Category") >= 0 && Кол(поля, "Amount") >= 0;
    }

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        char р = Разделитель(текст);
        var строки = ПомощникВыписок.ЗаписиCsv(текст);
        var поля = ПомощникВыписок.ПоляCsv(ПерваяСтрока(текст), р);
        int кДата = Кол(поля, "Date", "Дата"), кСчёт = Кол(поля, "Account", "Счёт"),
            кКатег = Кол(поля, "Category", "Категория"), кСумма = Кол(поля, "Amount", "Сумма"),
            кВалюта = Кол(поля, "Currency", "Валюта"), кЗаметка = Кол(поля, "Comment", "Note", "Комментарий"),
            кКуда = Кол(поля, "Payee", "Получатель");

        var операции = new List<ОперацияВыписки>();
        var сбои = new List<string>();
        DateOnly? с = null, по = null;
        // Record 0 is the header, so н + 1 in messages counts records including it.
        for (int н = 1; н < строки.Count; н++)
        {
            // Blank records are skipped without a message.
            if (строки[н].Trim().Length == 0) continue;
            var п = ПомощникВыписок.ПоляCsv(строки[н], р);
            // A missing column (index −1) or a short row yields an empty field rather than an
            // error.
            string Поле(int к) => к >= 0 && к < п.Count ? п[к].Trim() : string.Empty;
            // Only text before the first space is parsed, dropping a time after the date.
            var дата = ПомощникВыписок.ДатаИзСтроки(Поле(кДата).Split(' ')[0]);
            var сумма = ПомощникВыписок.Деньги(Поле(кСумма), знаков);
            if (дата is null || сумма is null)
            {
                сбои.Add($"Строка {н + 1}: не разобрались дата или сумма — пропущена: «{ПомощникВыписок.Кратко(строки[н])}»");
                continue;
            }
            string счёт = Поле(кСчёт), категория = Поле(кКатег), заметка = Поле(кЗаметка), куда = Поле(кКуда);
            // Payee and comment are joined, leaving out empty ones; if both are empty, the
            // category becomes the description.
            string описание = string.Join(" · ", new[] { куда, заметка }.Where(з => з.Length > 0));
            операции.Add(new ОперацияВыписки(дата.Value, string.Empty, сумма.Value,
                описание.Length > 0 ? описание : категория, счёт)
            {
                КатегорияБанка = категория,
                ТорговаяТочка = куда,
                ВалютаОперации = Поле(кВалюта),
                Отпечаток = ПомощникВыписок.Отпечаток("ALZEX", счёт, дата.Value, string.Empty, сумма.Value,
                    описание + "|" + категория)
            });
            с = с is null || дата < с ? дата : с;
            по = по is null || дата > по ? дата : по;
        }
        var сводка = new List<string> { $"Разобрано операций: {операции.Count}. Контрольных итогов экспорт Alzex не несёт." };
        // The account comes from the first operation and is empty when none parsed.
        return new РазобраннаяВыписка(Банк, операции.FirstOrDefault()?.СчётВыписки ?? string.Empty,
            с, по, операции, сводка, сбои);
    }

    /// <summary>«;», если он есть в строке заголовков, иначе «,».</summary>
    private static char Разделитель(string текст) => ПерваяСтрока(текст).Contains(';') ? ';' : ',';

    private static string ПерваяСтрока(string текст)
    {
        int к = текст.IndexOf('\n');
        return (к < 0 ? текст : текст[..к]).TrimStart('\uFEFF').TrimEnd('\r');
    }

    /// <summary>
    /// Names are compared after trimming spaces and quotes, ignoring case; the first match wins,
    /// and −1 means none.
    /// </summary>
    private static int Кол(List<string> имена, params string[] варианты) => имена.FindIndex(и =>
        варианты.Any(в => string.Equals(и.Trim().Trim('"'), в, StringComparison.OrdinalIgnoreCase)));
}
