/*
 * Reads a semicolon-separated file whose first record names the columns. Подходит only checks that
 * the header has «Дата» and «Сумма» columns. Прочитать maps each field to a column index through
 * synonyms, then walks the records. A dated row becomes an operation. An undated row with a
 * product and an amount becomes a line item of the preceding operation. Items pile up in
 * составПоследней until ЗакрытьСостав attaches or drops them, so it must run before each new
 * operation is added and once after the loop.
 */
using System.Globalization;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Простой CSV — свой формат без шапки счёта: «;», запись на строку, первая
/// строка с названиями колонок. Привычные синонимы («Статья», «Описание»,
/// «Комментарий») тоже понимаются; строки без даты с товаром — состав записи.
/// </summary>
public sealed class ЧитательПростойCsv : IЧитательВыписки
{

    public string Банк => "Простой CSV";

    public bool Подходит(string текст)
    {
        // The header is the text up to the first CR or LF, or the whole text if there is neither.
        var точка = текст.IndexOfAny(['\r', '\n']);
        var первая = точка < 0 ? текст : текст[..точка];
        if (!первая.Contains(';')) { return false; }
        // Names are trimmed and compared ignoring case, so « дата » also counts as the date
        // column.
        var имена = ПомощникВыписок.ПоляCsv(первая, ';').Select(и => и.Trim()).ToList();
        return имена.Any(и => string.Equals(и, "Дата", StringComparison.OrdinalIgnoreCase))
               && имена.Any(и => string.Equals(и, "Сумма", StringComparison.OrdinalIgnoreCase));
    }

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        var записи = ПомощникВыписок.ЗаписиCsv(текст);
        // Record 0 is the header; data rows start at index 1.
        var имена = ПомощникВыписок.ПоляCsv(записи[0], ';');

        // Returns the first column whose trimmed name equals any synonym, ignoring case, or -1.
        // Поле turns -1 and indices past the row's end into an empty string, so an absent optional
        // column simply reads as empty.
        int номер(params string[] названия) => имена.FindIndex(
            и => названия.Any(н => string.Equals(
                и.Trim(), н, StringComparison.OrdinalIgnoreCase)));
        var дата = номер("Дата");
        var сумма = номер("Сумма");
        var категория = номер("Статья", "Категория");
        var описание = номер("Описание", "Комментарий", "Примечание");
        var время = номер("Время");
        var счёт = номер("Счёт", "Счет");
        var перевод = номер("Перевод");
        var магазин = номер("Где", "Магазин", "Место");
        var товар = номер("Товар");
        var количество = номер("Количество");
        var участник = номер("Участник", "Кто");
        var тип = номер("Тип", "Вид");
        var контрагент = номер("Должник", "Контрагент");
        var проект = номер("Проект");
        var операции = new List<ОперацияВыписки>();
        var замечания = new List<string>();
        DateOnly? с = null, по = null;

        var позиции = 0;
        var несошлось = 0;
        var составПоследней = new List<ПозицияВыписки>();
        void ЗакрытьСостав()
        {
            // Сошлись позиции с суммой записи — состав переносится на запись.
            if (составПоследней.Count == 0 || операции.Count == 0)
            {
                составПоследней.Clear();
                return;
            }
            var запись = операции[^1];
            // The items' sum is compared with the absolute amount. Items of 300 and 200 under a
            // record of -500 give 500 = 500 and are attached. Under -450 they are dropped and
            // counted as a mismatch.
            if (составПоследней.Sum(п => п.Сумма) == Math.Abs(запись.Сумма))
            {
                // The last operation is replaced with a copy that carries a snapshot of the items,
                // because the list is cleared right after.
                операции[^1] = запись with { Позиции = [.. составПоследней] };
            }
            else
            {
                несошлось++;
            }
            составПоследней.Clear();
        }

        for (var строк = 1; строк < записи.Count; строк++)
        {
            if (записи[строк].Trim().Length == 0) { continue; }
            var поля = ПомощникВыписок.ПоляCsv(записи[строк], ';');
            // Rows made only of separators or spaces are skipped without a remark.
            if (поля.All(x => x.Trim().Length == 0)) { continue; }
            string Поле(int к) => к < 0 || к >= поля.Count ? string.Empty : поля[к].Trim();

            var когда = Дата(Поле(дата));
            var величина = ПомощникВыписок.Деньги(Поле(сумма), знаков, дробьИзТрёхЦифр: false);
            // A row with no date but with a product and an amount is a line item. Its sign is
            // dropped because it is compared with the absolute record amount.
            if (когда is null && Поле(товар).Length > 0 && величина is not null)
            {
                // Строка-позиция без даты: товар в составе предыдущей записи
                составПоследней.Add(new ПозицияВыписки(
                    Поле(товар), Math.Abs(величина.Value), Штуки(Поле(количество))));
                позиции++;
                continue;
            }
            if (когда is null || величина is null)
            {
                // The number counts the header as 1, hence строк + 1.
                замечания.Add($"Строка {строк + 1}: не разобрались дата или сумма — " +
                              $"пропущена: «{ПомощникВыписок.Кратко(записи[строк])}»");
                continue;
            }
            // Pending items must be settled now, since they belong to the previous operation, not
            // to this one.
            ЗакрытьСостав();

            var статья = Поле(категория);
            var текстОписания = Поле(описание);
            var выписка = Поле(счёт);
            var вид = Поле(тип);
            var значение = величина.Value;
            var похожеНаПеревод = false;
            // A type starting with «расх» makes the amount negative, and one starting with
            // «перевод» marks a transfer. Any other type keeps the amount's sign as written.
            if (вид.Length > 0)
            {
                var vid = вид.ToLowerInvariant();
                if (vid.StartsWith("расх")) { значение = -величина.Value; }
                else if (vid.StartsWith("перевод")) { похожеНаПеревод = true; }
            }

            // Долговая операция с контрагентом: «Вид: контрагент · примечание»,
            // без вида — «Долг: контрагент · примечание».
            var контрагентТекст = Поле(контрагент);
            if (контрагентТекст.Length > 0)
            {
                // For example, an empty type, counterpart «Сосед» and note «обед» give «Долг:
                // Сосед · обед».
                текстОписания = (вид.Length > 0 ? вид + ": " : "Долг: ") +
                            контрагентТекст + (текстОписания.Length > 0 ? " · " + текстОписания : "");
            }
            var назначение = текстОписания.Length > 0 ? текстОписания : статья;

            операции.Add(new ОперацияВыписки(
                когда.Value, Поле(время), значение, назначение, выписка)
                {
                    КатегорияБанка = статья,
                    ТорговаяТочка = Поле(магазин),
                    Участник = Поле(участник),
                    Проект = Поле(проект),
                    ПохожеНаПеревод = Поле(перевод).Length > 0 || похожеНаПеревод,
                    // Счёт и статья входят в отпечаток: одинаковые суммы
                    // по разным счетам и статьям не сливаются в одну запись
                    Отпечаток = ПомощникВыписок.Отпечаток("CSV", выписка, когда.Value, Поле(время), значение,
                        назначение + "|" + статья),
                });
            // A dated row with a product also becomes the first item of its own operation.
            if (Поле(товар).Length > 0)
            {
                составПоследней.Add(new ПозицияВыписки(
                    Поле(товар), Math.Abs(величина.Value), Штуки(Поле(количество))));
                позиции++;
            }

            // The period widens to the earliest and latest dates seen; the first dated row sets
            // both ends.
            с = с is { } с0 && с0 < когда.Value ? с : когда;
            по = по is { } по0 && когда.Value < по0 ? по : когда;
        }
        // Settles the items of the last operation, which no following row would close.
        ЗакрытьСостав();

        var сводка = new List<string>
        {
            $"Разобрано операций: {операции.Count}. Контрольных итогов простой формат не несёт.",
        };
        if (позиции > 0) { сводка.Add($"Позиций состава: {позиции}."); }
        if (несошлось > 0)
        {
            замечания.Add($"У {несошлось} записей сумма позиций не сошлась с " +
                          "суммой записи — они загрузятся без состава.");
        }
        // The account comes from the first operation, or is empty when there are none.
        return new РазобраннаяВыписка(Банк, операции.FirstOrDefault()?.СчётВыписки ?? string.Empty,
            с, по, операции, сводка, замечания);
    }

    // Дата в виде ГГГГ-ММ-ДД тоже принимается
    private static DateOnly? Дата(string текст) =>
        ПомощникВыписок.ДатаИзСтроки(текст) is { } p ? p
        : DateOnly.TryParseExact(текст.Trim(), "yyyy-MM-dd", out var англ) ? (DateOnly?)англ : null;

    /// <summary>
    /// Quantity is kept in thousandths: «1,5» becomes 1.5, then 1500. Zero, negative or unreadable
    /// values give null.
    /// </summary>
    private static long? Штуки(string текст) => decimal.TryParse(
        текст.Trim().Replace(',', '.'), NumberStyles.Number,
        CultureInfo.InvariantCulture, out var д) && д > 0
        ? (long?)Math.Round(д * 1000) : null;
}
