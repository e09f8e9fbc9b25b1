/*
 * Turns a single-operation receipt PDF into a statement with at most one operation. Lines are
 * trimmed, and the first line with a "day month year hh:mm:ss мск" date gives the date and time.
 * Every line that exactly equals a known label opens a field, whose value is the lines that follow
 * it up to the next label. Direction, amount, counterparty, description and document number are
 * then each taken from the first non-empty label in a fixed priority list. Without both a date and
 * an amount, no operation is produced, only notes.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// «Чек по операции» из Сбербанк Онлайн — короткий PDF с одной операцией. Подписи полей («Операция»,
/// «Откуда», «Куда», «Сколько», «Сумма», «Итого», «Назначение платежа», «Номер документа» и т. п.)
/// стоят на своих строках, значения — на строках под ними; дата вида «4 сентября 2026 10:42:05 мск».
/// Зачисление или списание определяется по полю «Операция» и по тому, какие из «Откуда» и «Куда»
/// заполнены.
/// </summary>
public sealed partial class ЧитательЧекаОперации : IЧитательВыпискиPdf
{
    /// <summary>
    /// Labels match only as whole lines, case-insensitively; a label missing from this list is read
    /// as value text of the previous field.
    /// </summary>
    private static readonly string[] Подписи =
    [
        "Операция", "Откуда", "Куда", "Сколько", "Сумма", "Сумма перевода", "Сумма платежа",
        "Сумма операции", "Комиссия", "Итого", "Получатель", "ФИО получателя",
        "Наименование получателя", "Телефон получателя", "Номер карты получателя",
        "Счёт получателя", "Счет получателя", "Банк получателя", "Отправитель",
        "ФИО отправителя", "Счёт списания", "Счет списания", "Карта списания",
        "Счёт зачисления", "Счет зачисления", "Назначение платежа", "Сообщение получателю",
        "Номер документа", "Номер операции", "Код авторизации", "Идентификатор операции",
        "Статус", "Дата и время операции", "Терминал", "Магазин"
    ];

    /// <summary>
    /// Genitive month names; the index plus one is the month number, so "сентября" gives 9.
    /// </summary>
    private static readonly string[] Месяцы =
    [
        "января", "февраля", "марта", "апреля", "мая", "июня",
        "июля", "августа", "сентября", "октября", "ноября", "декабря"
    ];

    public string Банк => "Чек по операции (Сбер)";

    /// <summary>
    /// All three must hold: the title, a date marked мск, and at least one line that is exactly a
    /// known label.
    /// </summary>
    public bool Подходит(string начало)
        => начало.Contains("Чек по операции", StringComparison.OrdinalIgnoreCase) &&
           ДатаМск().IsMatch(начало) &&
           начало.Split('\n').Any(с => ЭтоПодпись(с.Trim()));

    [GeneratedRegex(@"(\d{1,2})\s+([А-Яа-яЁё]+)\s+(\d{4})\s+(\d{2}:\d{2}:\d{2})\s*(?:мск|МСК)")]
    private static partial Regex ДатаМск();

    private static bool ЭтоПодпись(string строка)
        => Подписи.Any(п => string.Equals(строка, п, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Returns the value of the first key whose field exists and is non-empty, so key order sets
    /// priority; returns an empty string when none does.
    /// </summary>
    private static string Поле(Dictionary<string, string> поля, params string[] ключи)
    {
        foreach (var ключ in ключи)
            if (поля.TryGetValue(ключ, out var значение) && значение.Length > 0) return значение;
        return string.Empty;
    }

    /// <summary>
    /// Null when no listed field has text; otherwise whatever the shared parser returns for it.
    /// </summary>
    private static long? Деньги(Dictionary<string, string> поля, int знаков, params string[] ключи)
    {
        var текст = Поле(поля, ключи);
        return текст.Length == 0 ? null : ПомощникВыписок.Деньги(текст, знаков);
    }

    [GeneratedRegex("зачислен|входящ|поступлен|получен", RegexOptions.IgnoreCase)]
    private static partial Regex ЭтоЗачисление();

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        // Lines from all pages are flattened and blank ones dropped, so a value spanning several
        // lines is later joined with single spaces.
        var строки = страницы.SelectMany(с => с)
            .Select(с => с.Текст.Trim())
            .Where(с => с.Length > 0)
            .ToList();

        var пояснения  = new List<string>();
        var уведомления = new List<string>();

        DateOnly?   дата = null;
        var время1  = string.Empty;
        var местоМск = string.Empty;
        // Only the first dated line is used; if its month name is unknown, дата stays null but the
        // time is still taken, e.g. местоМск "10:42:05" and время1 "10:42".
        foreach (var строка in строки)
        {
            if (ДатаМск().Match(строка) is not { Success: true } м) continue;
            var месяц = Array.IndexOf(Месяцы, м.Groups[2].Value.ToLowerInvariant()) + 1;
            if (месяц > 0 && int.TryParse(м.Groups[1].Value, out var день) &&
                int.TryParse(м.Groups[3].Value, out var год))
                дата = new DateOnly(год, месяц, день);
            местоМск = м.Groups[4].Value;
            время1   = местоМск[..5];
            break;
        }

        // Подпись поля стоит на своей строке, значение — на строках под ней до следующей подписи.
        var значения = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string? текущая = null;
        var значение = new List<string>();
        // Stores the collected lines under the open label only if there are any and the label was
        // not stored before, so the first of repeated labels wins; lines before the first label
        // are dropped.
        void Закрыть()
        {
            if (текущая is not null && значение.Count > 0 && !значения.ContainsKey(текущая))
                значения[текущая] = string.Join(" ", значение);
            текущая = null;
            значение.Clear();
        }
        foreach (var строка in строки)
        {
            if (ЭтоПодпись(строка)) { Закрыть(); текущая = строка; }
            else if (текущая is not null) значение.Add(строка);
        }
        // The last field has no label after it, so it is closed here.
        Закрыть();

        var операция   = Поле(значения, "Операция");
        var списание   = Поле(значения, "Откуда", "Счёт списания", "Счет списания", "Карта списания");
        var зачисление = Поле(значения, "Куда", "Счёт зачисления", "Счет зачисления");
        var получатель = Поле(значения, "Получатель", "ФИО получателя", "Наименование получателя", "Магазин");
        var назначение = Поле(значения, "Назначение платежа", "Сообщение получателю");
        var документ   = Поле(значения, "Номер документа", "Номер операции", "Код авторизации",
            "Идентификатор операции");

        // "Итого" counts as the full amount; without it, e.g. Сумма 100000 and Комиссия 1500 give
        // 101500.
        var сколько = Деньги(значения, знаков, "Итого");
        // Без «Итого» сумма складывается из суммы операции и комиссии.
        if (сколько is null)
        {
            сколько = Деньги(значения, знаков, "Сколько", "Сумма", "Сумма перевода",
                "Сумма платежа", "Сумма операции");
            if (сколько is { } тело && Деньги(значения, знаков, "Комиссия") is { } пошлость)
                сколько = тело + пошлость;
        }

        var операции = new List<ОперацияВыписки>();
        if (дата is null) пояснения.Add(@"В чеке по операции не разобралась дата («4 сентября 2026 10:42:05 мск»).");
        if (сколько is null) пояснения.Add(@"В чеке по операции не нашлась сумма («Сколько», «Сумма» или «Итого»).");

        // Credit when the operation text has a credit stem, or when only the destination side is
        // filled.
        var зач = ЭтоЗачисление().IsMatch(операция) ||
                             (списание.Length == 0 && зачисление.Length > 0);
        // Flags a likely transfer when the operation mentions "своими" or "вклад".
        var похожаяНаПеревод1 = операция.Contains("своими", StringComparison.CurrentCultureIgnoreCase) ||
                                 операция.Contains("вклад", StringComparison.CurrentCultureIgnoreCase);
        // банк is the own side: the destination for credits and the source for debits; it goes
        // into both constructors where ЧитательХалваPdf passes владелец.
        var банк = зач ? зачисление : списание;

        if (дата is { } д && сколько is { } сумма)
        {
            var детали = new List<string>();
            if (операция.Length > 0) детали.Add(операция);
            // The counterparty is the source for credits, and for debits the destination, falling
            // back to the recipient name or shop.
            var контрагент = зач ? списание : зачисление.Length > 0 ? зачисление : получатель;
            if (контрагент.Length > 0) детали.Add(контрагент);
            if (назначение.Length > 0) детали.Add(назначение);
            var описание = детали.Count > 0 ? string.Join(" · ", детали) : "Операция по чеку банка";
            // The sign comes from the direction alone, whatever sign the parsed figure had.
            var сумма2 = зач ? System.Math.Abs(сумма) : -System.Math.Abs(сумма);
            // The fingerprint uses the full time with seconds and, when there is one, "№" plus the
            // document number in place of the description.
            операции.Add(new ОперацияВыписки(д, время1, сумма2, описание, банк)
            {
                ИзЧека          = true,
                ПохожеНаПеревод = похожаяНаПеревод1,
                Отпечаток       = ПомощникВыписок.Отпечаток("Сбер-чек", банк, д, местоМск, сумма2, документ.Length > 0 ? "№" + документ : описание)
            });
            // The notice shows the amount as parsed, without the direction sign.
            уведомления.Add("Чек по операции — одна операция на " + CybeRio.Core.Деньги.Показать(сумма, знаков));
            if (документ.Length > 0) уведомления.Add("Номер документа " + документ);
        }
        // The period starts and ends on the receipt's date, which is null if it did not parse.
        return new РазобраннаяВыписка(Банк, банк, дата, дата, операции, уведомления, пояснения);
    }
}
