/*
 * Opens a bank statement file and hands it to the first reader whose check accepts its content.
 * Files starting with the four-byte signature go to the PDF reader list, and all others are
 * decoded to text for the text reader list. КакойБанк runs the same detection but only returns the
 * bank name, and it turns any error into null. ПрочитатьФайл also parses the file and lets
 * exceptions through, and ПочемуНеПрочитался can turn those into a user message. Parsed operations
 * pass through Развести, which gives repeated fingerprints within one statement distinct suffixes.
 */
using System.Text;
using CybeRio.Core;
using UglyToad.PdfPig.Exceptions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Открывает файл выписки первым подошедшим читателем.
/// </summary>
public static class РазборВыписок
{
    /// <summary>
    /// Used both for the typed encrypted-PDF case and for the text-search fallback in
    /// ПочемуНеПрочитался.
    /// </summary>
    private const string ЗащищёнПаролем =
        "файл защищён паролем. Снимите защиту — откройте его и сохраните копию без пароля (например, печатью в PDF) — и загрузите копию.";

    /// <summary>Все банки, чьи выписки умеют читаться, — для подсказки на странице загрузки.</summary>
    public static string КакиеФорматы =>
        string.Join(", ", Читатели.Select(ч => ч.Банк).Concat(ЧитателиPdf.Select(ч => ч.Банк)).Distinct());

    /// <summary>Какой банк выдал выписку — по её содержимому; null, если узнать не вышло.</summary>
    public static string? КакойБанк(string путь)
    {
        // Any failure while probing, such as a missing or damaged file, gives null instead of an
        // exception.
        try
        {
            byte[] начало = new byte[4];
            // A file shorter than four bytes leaves trailing zeros in the buffer, so it cannot
            // match the signature and is handled as text.
            using (var поток = File.OpenRead(путь)) поток.Read(начало, 0, начало.Length);

            // Для определения банка хватает начала первых двух страниц.
            if (начало is [0x25, 0x50, 0x44, 0x46])
            {
                string текст = ЧтениеPdf.Начало(ЧтениеPdf.Страницы(путь, 2), 2);
                return ЧитателиPdf.FirstOrDefault(ч => ч.Подходит(текст))?.Банк;
            }

            string полный = ПрочитатьТекст(путь);
            // FirstOrDefault follows list order, so a later reader is tried only when every
            // earlier one declines; the simple reader at the end of Читатели is reached last.
            return Читатели.FirstOrDefault(ч => ч.Подходит(полный))?.Банк;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Читает файл выписки подходящим читателем; null, если ни один не подошёл.</summary>
    /// <param name="знаков">Сколько знаков после точки в суммах выписки.</param>
    public static РазобраннаяВыписка? ПрочитатьФайл(string путь, int знаков)
    {
        // Формат узнают по содержимому, а не по расширению.
        byte[] начало = new byte[4];
        // Nothing here catches exceptions, unlike КакойБанк, so file and PDF errors reach the
        // caller.
        using (var поток = File.OpenRead(путь)) поток.Read(начало, 0, начало.Length);
        if (начало is [0x25, 0x50, 0x44, 0x46])
        {
            var страницы = ЧтениеPdf.Страницы(путь);
            // All pages are loaded for parsing, but matching uses only the text of the first two,
            // as in КакойБанк.
            string подписисть = ЧтениеPdf.Начало(страницы, 2);
            // When no reader matches, the null-conditional call yields null and Развести passes it
            // straight through.
            return Развести(ЧитателиPdf.FirstOrDefault(ч => ч.Подходит(подписисть))?.Прочитать(страницы, знаков));
        }

        string текст = ПрочитатьТекст(путь);
        return Развести(Читатели.FirstOrDefault(ч => ч.Подходит(текст))?.Прочитать(текст, знаков));
    }

    /// <summary>Понятное объяснение, почему файл выписки не прочитался.</summary>
    public static string ПочемуНеПрочитался(Exception ошибка)
    {
        // Walks the exception and then its inner exceptions; the first level that matches a case
        // decides the message.
        for (Exception? причина = ошибка; причина is not null; причина = причина.InnerException)
        {
            switch (причина)
            {
                case PdfDocumentEncryptedException:
                    return ЗащищёнПаролем;
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // they must be tested before the IOException case or they would get the busy-file
                // message.
                case FileNotFoundException or DirectoryNotFoundException:
                    return "файла нет на месте — его переместили или удалили.";
                case UnauthorizedAccessException:
                    return "нет прав прочитать файл. Скопируйте его, например, в «Документы» и загрузите оттуда.";
                case IOException:
                    return "файл занят другой программой или ещё не докачался. Закройте его там, дождитесь конца загрузки и попробуйте снова.";
            }
        }

        // Runs only when no typed case matched anywhere in the chain. ToString includes inner
        // exceptions, so any mention of encryption there still counts as a password-protected
        // file.
        if (ошибка.ToString().Contains("encrypt", StringComparison.OrdinalIgnoreCase))
            return ЗащищёнПаролем;

        return "файл повреждён, скачан не до конца или устроен непривычно. Скачайте его заново; не поможет — пришлите файл разработчику (адрес почты есть на странице программы). Подробности: "
            + ошибка.Message;
    }

    /// <summary>
    /// Одинаковым отпечаткам в одной выписке дописывает номер повтора («#2», «#3»…), чтобы
    /// одинаковые операции не слились в одну.
    /// </summary>
    private static РазобраннаяВыписка? Развести(РазобраннаяВыписка? выписка)
    {
        if (выписка is null) return null;
        var счётчики = new Dictionary<string, int>();
        var операции = new List<ОперацияВыписки>(выписка.Операции.Count);
        foreach (var операция in выписка.Операции)
        {
            // Counts occurrences per fingerprint, and empty fingerprints are neither counted nor
            // renamed. For example, three operations with fingerprint A become A, A#2 and A#3.
            int вБанке = операция.Отпечаток.Length == 0 ? 0 : счётчики.GetValueOrDefault(операция.Отпечаток);
            if (операция.Отпечаток.Length > 0) счётчики[операция.Отпечаток] = вБанке + 1;
            операции.Add(вБанке == 0 ? операция : операция with { Отпечаток = операция.Отпечаток + "#" + (вБанке + 1) });
        }
        // The with-expression builds a new statement record that holds the renumbered list.
        return выписка with { Операции = операции };
    }

    /// <summary>Текст выписки с учётом кодовых страниц: 1С чаще всего в Windows‑кодировке, некоторые выписки — в UTF‑8.</summary>
    public static string ПрочитатьТекст(string путь)
    {
        // Registration makes code pages 1251 and 866 available to Encoding.GetEncoding below.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        byte[] данные = File.ReadAllBytes(путь);

        // UTF-16 byte-order marks are checked before UTF-8 and skipped when decoding.
        if (данные.Length >= 2 && данные[0] == 0xFF && данные[1] == 0xFE)
            return Encoding.Unicode.GetString(данные, 2, данные.Length - 2);
        if (данные.Length >= 2 && данные[0] == 0xFE && данные[1] == 0xFF)
            return Encoding.BigEndianUnicode.GetString(данные, 2, данные.Length - 2);

        try
        {
            byte[] байты = данные.Length >= 3 && данные[0] == 0xEF && данные[1] == 0xBB && данные[2] == 0xBF
                ? данные[3..] : данные;
            // The second constructor argument makes invalid UTF-8 throw DecoderFallbackException,
            // which leads to the 1251 fallback. A UTF-8 byte-order mark is cut off beforehand so
            // it does not show up in the text.
            return new UTF8Encoding(false, true).GetString(байты);
        }
        catch (DecoderFallbackException)
        {
            // The header being checked is Latin text, so it matches under either code page. If the
            // Cyrillic section names are missing from the 1251 reading, the same bytes are decoded
            // again as 866.
            string вWindows = Encoding.GetEncoding(1251).GetString(данные);
            // Обменный файл 1С без признаков Windows‑кодировки читается в DOS‑кодировке (866).
            if (вWindows.StartsWith("1CClientBankExchange", StringComparison.Ordinal)
                && !вWindows.Contains("СекцияДокумент", StringComparison.Ordinal)
                && !вWindows.Contains("СекцияРасчСчет", StringComparison.Ordinal)
                && !вWindows.Contains("Кодировка=Windows", StringComparison.Ordinal))
                return Encoding.GetEncoding(866).GetString(данные);
            return вWindows;
        }
    }

    /// <summary>1С — основной формат выписок — среди читателей первым.</summary>
    public static readonly IReadOnlyList<IЧитательВыписки> Читатели =
    [
        new ЧитательВыписки1С(),
        new ЧитательПсбCsv(),
        new ЧитательВтбCsv(),
        new ЧитательТкбCsv(),
        new ЧитательBluecoinsCsv(),
        new ЧитательZenMoneyCsv(),
        new ЧитательAlzexCsv(),
        new ЧитательЧековCsv(),
        new ЧитательЮманиCsv(),
        new ЧитательБыстроБанкCsv(),
        new ЧитательРенессансCsv(),
        new ЧитательУралсибCsv(),
        // Резервный разбор — идёт последним.
        new ЧитательПростойCsv(),
    ];

    /// <summary>Читатели выписок в PDF. Простого резервного разбора для PDF нет.</summary>
    public static readonly IReadOnlyList<IЧитательВыпискиPdf> ЧитателиPdf =
    [
        new ЧитательБыстроБанкPdf(),
        new ЧитательБеларусбанкPdf(),
        new ЧитательВтбКредиткаPdf(),
        new ЧитательРенессансPdf(),
        new ЧитательСберPdf(),
        new ЧитательТБанкPdf(),
        new ЧитательТБанкДоговорPdf(),
        new ЧитательХалваPdf(),
        new ЧитательАльфаPdf(),
        new ЧитательОтпPdf(),
        new ЧитательСовкомPdf(),
        new ЧитательПсбPdf(),
        new ЧитательПсбСчётPdf(),
        new ЧитательОзонPdf(),
        new ЧитательВтбPdf(),
        new ЧитательВтбПриложениеPdf(),
        new ЧитательВтбСчётPdf(),
        new ЧитательТкбPdf(),
        new ЧитательЮманиPdf(),
        new ЧитательЯндексPdf(),
        new ЧитательУралсибPdf(),
        new ЧитательWbPdf(),
        new ЧитательЭксиБанкPdf(),
        new ЧитательЧекаОперации(),
        new ЧитательЧекаЕрип(),
    ];
}
