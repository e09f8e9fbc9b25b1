using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка ОТП Банк в PDF. Слова читаются с координатами: положение колонок
/// «Расход», «Приход», «Назначение» берётся из шапки таблицы, а по нему
/// решается, приход это или расход и где идёт назначение платежа.
/// </summary>
public sealed partial class ЧитательОтпPdf : IЧитательВыпискиPdf
{
    public string Банк => "ОТП Банк (PDF)";

    /// <summary>
    /// Both phrases must appear in the start text; "Расход Приход" only matches when the two header
    /// words sit side by side.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("Назначение платежа") && начало.Contains("Расход Приход");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        DateOnly? с = null, по = null;
        var замечания = new List<string>();

        // Положение колонок по шапке таблицы: середины «Расход» и «Приход»
        // и левый край «Назначение»
        var серединаРасхода = 0.0;
        // With no header word found, both midpoints stay 0, the distances tie and the strict
        // comparison below makes every amount negative.
        var серединаПрихода = 0.0;
        // Until a header with «Назначение» is seen, no word reaches this boundary, so continuation
        // lines add nothing.
        var границаНазначения = double.MaxValue;
        var внутриТаблиц = false;

        var операции = new List<(
            int Строка, DateOnly Дата, string ВидОперации,
            long Сумма, List<string> Назначение)>();

        foreach (var страница in страницы)
        foreach (var строка in страница)
        {
            var без = строка.Текст;

            var шапка = СчётРегекс().Match(без);
            if (шапка.Success) { счёт = шапка.Groups[1].Value; }

            var период = ПериодРегекс().Match(без);
            if (период.Success)
            {
                с = ПомощникВыписок.ДатаИзСтроки(период.Groups[1].Value);
                по = ПомощникВыписок.ДатаИзСтроки(период.Groups[2].Value);
            }

            // Шапка таблицы повторяется на страницах: положение колонок
            // берётся из последней встреченной.
            if (без.Contains("Расход") && без.Contains("Приход"))
            {
                var ср = строка.Слова.FirstOrDefault(сл => сл.Текст == "Расход");
                var сп = строка.Слова.FirstOrDefault(сл => сл.Текст == "Приход");
                var сн = строка.Слова.FirstOrDefault(сл => сл.Текст == "Назначение");
                if (ср is not null) { серединаРасхода = (ср.Лево + ср.Право) / 2; }
                if (сп is not null) { серединаПрихода = (сп.Лево + сп.Право) / 2; }
                // The 10-unit margin keeps continuation words that start slightly left of the
                // header word.
                if (сн is not null) { границаНазначения = сн.Лево - 10; }
                внутриТаблиц = true;
                // The header line itself is never parsed as an operation.
                continue;
            }

            // Подпись под таблицей завершает её.
            if (внутриТаблиц &&
                (без.Contains("С уважением") || без.Contains("Руководитель")))
            {
                внутриТаблиц = false;
                continue;
            }

            if (!внутриТаблиц) { continue; }

            // Основная строка операции: номер в столбце «№» и дата в начале строки.
            var основная = РядРегекс().Match(без);
            // A number with an unparsable date falls through and is treated as a continuation
            // line.
            if (основная.Success && ПомощникВыписок.ДатаИзСтроки(основная.Groups[2].Value)
                is { } дата)
            {
                // Сумма — первое слово вида «123.45»; приход это или расход,
                // решает, к какой из колонок она ближе.
                var сумма = строка.Слова.FirstOrDefault(
                    сл => СуммаРегекс().IsMatch(сл.Текст));
                // After a skipped row, its continuation lines attach to the previous operation.
                if (сумма is not { } у ||
                    ПомощникВыписок.Деньги(у.Текст, знаков, дробьИзТрёхЦифр: false)
                        is not { } величина)
                {
                    замечания.Add($"Строка {основная.Groups[1].Value} без суммы — пропущена.");
                    continue;
                }

                var середина = (у.Лево + у.Право) / 2;
                // Example: Приход midpoint 400, Расход midpoint 300, amount midpoint 410: 10 <
                // 110, so the amount stays positive.
                var минус = Math.Abs(середина - серединаПрихода) <
                            Math.Abs(середина - серединаРасхода);

                // Первые два слова — номер и дата; до суммы идёт вид операции,
                // после неё — назначение.
                var видТекст = new List<string>();
                var назначение = new List<string>();
                var дошлили = false;
                // Assumes the number and date are exactly the first two words.
                foreach (var слово in строка.Слова.Skip(2))
                {
                    // Reference comparison: only the first amount-like word splits the line, and
                    // later ones go to the purpose.
                    if (слово == у) { дошлили = true; continue; }
                    (дошлили ? назначение : видТекст).Add(слово.Текст);
                }

                операции.Add((
                    int.Parse(основная.Groups[1].Value), дата,
                    string.Join(" ", видТекст), минус ? величина : -величина,
                    назначение));
                continue;
            }

            // Строки-продолжения: слова в колонке назначения дописываются
            // к последней операции.
            if (операции.Count > 0)
            {
                // Continuation lines before the first operation are dropped.
                foreach (var слово in строка.Слова.Where(сл => сл.Лево >= границаНазначения))
                {
                    // The indexer returns a tuple copy, but the list inside it is shared, so the
                    // words land in the stored operation.
                    операции[^1].Назначение.Add(слово.Текст);
                }
            }
        }

        var операцииВыписки = операции.Select(о =>
        {
            var назначение = Regex.Replace(
                string.Join(" ", о.Назначение), "\\s+", " ").Trim();
            var описание = назначение.Length > 0
                ? о.ВидОперации + ": " + назначение
                : о.ВидОперации;
            return new ОперацияВыписки(о.Дата, string.Empty, о.Сумма, описание, счёт)
            {
                КатегорияБанка = о.ВидОперации,
                ПохожеНаПеревод = назначение.Contains("Между своими счетами"),

                // Номер строки «№» различает одинаковые операции одного файла
                Отпечаток = ПомощникВыписок.Отпечаток("ОТП", счёт, о.Дата, о.Строка.ToString(), о.Сумма,
                    описание),
            };
        }).ToList();

        // «№» в файле идёт 1, 2, 3… подряд — разрыв тут означает пропавшую строку
        var сводка = new List<string>();
        // Example: rows 1, 2, 4 fail, and so do numbering from 0 or a repeat. An empty file passes
        // as "0 из 0".
        var сплошные = операции.Select(о => о.Строка).SequenceEqual(
            Enumerable.Range(1, операции.Count));
        сводка.Add(сплошные
            ? $"Нумерация строк сплошная: {операции.Count} из {операции.Count} — ничего не потерялось"
            : "НУМЕРАЦИЯ СТРОК РВЁТСЯ — часть операций не разобралась.");
        if (!сплошные)
        {
            замечания.Add("Нумерация строк файла идёт с пропусками — часть операций не разобралась.");
        }
        сводка.Add("Контрольных итогов выписка ОТП не несёт — сверить суммы не с чем.");

        return new РазобраннаяВыписка(Банк, счёт, с, по, операцииВыписки, сводка, замечания);
    }

    // Операция начинается с номера в столбце «№» и даты в одной строке
    [GeneratedRegex(@"^(\d{1,5}) (\d{2}\.\d{2}\.\d{4}) ")]
    private static partial Regex РядРегекс();

    [GeneratedRegex(@"^\d+\.\d{2}$")]
    private static partial Regex СуммаРегекс();

    [GeneratedRegex(@"^Счет: (\d{20})")]
    private static partial Regex СчётРегекс();

    [GeneratedRegex(@"За период с: (\d{2}\.\d{2}\.\d{4}) по: (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();
}
