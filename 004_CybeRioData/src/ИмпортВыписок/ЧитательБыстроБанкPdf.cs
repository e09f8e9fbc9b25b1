/*
 * Turns the text lines of a БыстроБанк PDF statement, page by page, into a parsed statement.
 * Header lines supply the account, the period, the opening and closing balances and the file's
 * turnovers, and each line matching the operation pattern starts a draft. Later unmatched lines
 * are split by word position into name and comment and appended to the newest draft. Drafts not in
 * status «Актив» are dropped, and the signs of all operations are flipped if only the reversed
 * sign fits the balances. The result is then checked against the file's turnovers and balances.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписки БыстроБанка в PDF.
/// </summary>
/// <remarks>
/// Операция начинается строкой с датой, номером документа, статусом, наименованием и суммами
/// расхода и прихода; следующие строки продолжают наименование и комментарий и делятся по
/// левому краю столбца «РАСХОД» из шапки таблицы на этой странице. Сумма операции — приход
/// минус расход. Операции не в статусе «Актив» в запись не идут.
/// </remarks>
public sealed partial class ЧитательБыстроБанкPdf : IЧитательВыпискиPdf
{
    public string Банк => "БыстроБанк (PDF)";

    /// <summary>
    /// Both markers must occur in the opening text, so a statement from another bank that shares
    /// one phrase is not claimed.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("«БыстроБанк» Номер счета:") && начало.Contains("ВЫПИСКА ПО СЧЕТУ");

    /// <summary>
    /// знаков is passed unchanged to every amount parse and display, so all sums and balances share
    /// one scale.
    /// </summary>
    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счётВыписки = string.Empty;
        DateOnly? начало = null, конец = null;
        long? входящий = null, исходящий = null, оборотРасход = null, оборотПриход = null;
        var черновики = new List<Черновик>();
        var комментарииСтроки = new List<string>();
        // Boundary between name and comment on continuation lines; it survives across pages, so a
        // page without its own table header reuses the last one.
        double? правеЦифр = null;
        foreach (var страница in страницы)
        {
            // Reset on each page, so lines above the table on a new page are never appended to the
            // previous page's last operation.
            var шапкаНайдена = false;
            foreach (var строка in страница)
            {
                var текст = строка.Текст.Trim();
                if (текст.Length == 0) continue;

                // The checks run in a fixed order, so header, balance and turnover lines are
                // consumed before the operation pattern can see them.
                var мСчёт = СчётРегекс().Match(текст);
                if (мСчёт.Success) { счётВыписки = мСчёт.Groups[1].Value; continue; }
                var мПериод = ПериодРегекс().Match(текст);
                if (мПериод.Success)
                {
                    начало = ПомощникВыписок.ДатаИзСтроки(мПериод.Groups[1].Value);
                    конец = ПомощникВыписок.ДатаИзСтроки(мПериод.Groups[2].Value);
                    continue;
                }
                if (текст.StartsWith("ДАТА"))
                {
                    var столбец = строка.Слова.FirstOrDefault(сл => сл.Текст == "РАСХОД");
                    // Four units of slack let words starting slightly left of the «РАСХОД» header
                    // still count as comment; a «ДАТА» line without that word falls through to the
                    // later checks.
                    if (столбец is not null) { правеЦифр = столбец.Лево - 4; шапкаНайдена = true; continue; }
                }
                if (текст == "ДОКУМЕНТА") continue;
                var мВх = ВходящийРегекс().Match(текст);
                if (мВх.Success) { входящий = Сумма(мВх.Groups[1].Value, знаков); continue; }
                var мИх = ИсходящийРегекс().Match(текст);
                if (мИх.Success) { исходящий = Сумма(мИх.Groups[1].Value, знаков); continue; }
                var мОб = ОборотыРегекс().Match(текст);
                if (мОб.Success)
                {
                    оборотРасход = Сумма(мОб.Groups[1].Value, знаков);
                    оборотПриход = Сумма(мОб.Groups[2].Value, знаков);
                    continue;
                }
                // Summary lines that did not match their exact patterns are still skipped, so they
                // never become continuation text.
                if (текст.StartsWith("Входящий") || текст.StartsWith("Исходящий") || текст.StartsWith("Блок. сумма")) continue;
                var м = ОперацияРегекс().Match(текст);
                // The date must also parse; a line whose date fails goes to the ДатаВНачале branch
                // and is reported instead of being kept.
                if (м.Success && ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value) is { } дата)
                {
                    // Both amount groups are required by the pattern, so the fallback to 0 covers
                    // only a failed parse; расход 500-00 and приход 0-00 give a negative sum.
                    var расход = Сумма(м.Groups[5].Value, знаков) ?? 0;
                    var приход = Сумма(м.Groups[6].Value, знаков) ?? 0;
                    var комментарий = м.Groups[7].Value.Trim();
                    черновики.Add(new Черновик(дата, м.Groups[2].Value, м.Groups[3].Value, приход - расход,
                        [м.Groups[4].Value.Trim()], комментарий.Length > 0 ? [комментарий] : []));
                    continue;
                }
                // A line that looks like an operation start but did not parse is reported, never
                // glued onto the previous operation.
                if (ДатаВНачале().IsMatch(текст))
                    комментарииСтроки.Add("Строка «" + ПомощникВыписок.Кратко(текст) + "» не разобралась — пропущена.");
                else if (шапкаНайдена && черновики.Count > 0 && правеЦифр is { } цифры)
                {
                    // Words are split only by their left edge: everything left of the boundary
                    // extends the name, everything at or right of it extends the comment.
                    var наименование = string.Join(" ", строка.Слова.Where(сл => сл.Лево < цифры).Select(сл => сл.Текст));
                    var комментарий = string.Join(" ", строка.Слова.Where(сл => сл.Лево >= цифры).Select(сл => сл.Текст));
                    if (наименование.Length > 0) черновики[^1].Операция.Add(наименование);
                    if (комментарий.Length > 0) черновики[^1].Комментарий.Add(комментарий);
                }
            }
        }

        var операции = new List<ОперацияВыписки>();
        var документы = new List<string>();
        long оборотРасходФакт = 0, оборотПриходФакт = 0;
        foreach (var черновик in черновики)
        {
            var описание = string.Join(" ", черновик.Операция);
            var каноническое = string.Join(" ", черновик.Комментарий);
            // The status match ignores case; excluded drafts are listed in the comments and left
            // out of the computed turnovers.
            if (!черновик.Статус.Equals("Актив", StringComparison.OrdinalIgnoreCase))
            {
                комментарииСтроки.Add($"{черновик.Дата:dd.MM.yyyy}, «{БыстроБанкОбщее.Описание(описание, каноническое)}»: статус «{черновик.Статус}» — операция не проведена, в записи не идёт.");
                continue;
            }
            // A zero sum lands in the income branch and adds nothing.
            if (черновик.Сумма < 0) оборотРасходФакт += -черновик.Сумма; else оборотПриходФакт += черновик.Сумма;
            операции.Add(new ОперацияВыписки(черновик.Дата, string.Empty, черновик.Сумма,
                    БыстроБанкОбщее.Описание(описание, каноническое), счётВыписки)
                {
                    ПохожеНаПеревод = БыстроБанкОбщее.ПохожеНаПеревод(описание, каноническое),
                    Отпечаток = БыстроБанкОбщее.Отпечаток(черновик.Дата, черновик.Сумма, черновик.Документ),
                });
            // Document numbers are kept at the same index as the operations, because a sign flip
            // recomputes each fingerprint from them.
            документы.Add(черновик.Документ);
        }

        // Если остатки сходятся с операциями только при обратном знаке, знаки операций и обороты
        // переворачиваются.
        if (входящий is { } вх && исходящий is { } исх && операции.Count > 0)
        {
            var нетто = операции.Sum(о => о.Сумма);
            // With opening 1000, closing 800 and a net of +200, adding gives 1200 and subtracting
            // gives 800, so the signs flip; a zero net is skipped because flipping would change
            // nothing.
            if (нетто != 0 && вх + нетто != исх && вх - нетто == исх)
            {
                // The index н from Select lines up with документы because both lists were filled
                // in the same loop; the computed and file turnovers are swapped to match the new
                // signs.
                операции = [.. операции.Select((о, н) => о with
                {
                    Сумма = -о.Сумма,
                    Отпечаток = БыстроБанкОбщее.Отпечаток(о.Дата, -о.Сумма, документы[н]),
                })];
                (оборотРасходФакт, оборотПриходФакт) = (оборотПриходФакт, оборотРасходФакт);
                (оборотРасход, оборотПриход) = (оборотПриход, оборотРасход);
                комментарииСтроки.Add("Колонки «РАСХОД» и «ПРИХОД» в файле спорят с остатками: остатки сходятся только с обратным знаком — записано по остаткам.");
            }
        }

        var сверка = new List<string>();
        // The turnover check runs only when the file's «Обороты за период» line was found and both
        // of its amounts parsed.
        if (оборотРасход is { } obR && оборотПриход is { } obП)
        {
            var сошлось = obR == оборотРасходФакт && obП == оборотПриходФакт;
            сверка.Add(сошлось
                ? $"Обороты сошлись: расход {ПомощникВыписок.Показать(оборотРасходФакт, знаков)}, приход {ПомощникВыписок.Показать(оборотПриходФакт, знаков)}"
                : $"ОБОРОТЫ НЕ СОШЛИСЬ: по операциям расход {ПомощникВыписок.Показать(оборотРасходФакт, знаков)} и приход {ПомощникВыписок.Показать(оборотПриходФакт, знаков)}, в файле {ПомощникВыписок.Показать(obR, знаков)} и {ПомощникВыписок.Показать(obП, знаков)}");
            if (!сошлось) комментарииСтроки.Add("Обороты по операциям не совпали с файлом — возможно, часть строк не разобралась.");
        }
        if (входящий is { } вх2 && исходящий is { } исх2)
        {
            // The expected closing balance is rebuilt from the computed turnovers, so any dropped
            // or unparsed line shows up here as a mismatch.
            var итог = вх2 - оборотРасходФакт + оборотПриходФакт;
            сверка.Add(итог == исх2
                ? $"Остатки сходятся: {ПомощникВыписок.Показать(вх2, знаков)} на начало, {ПомощникВыписок.Показать(исх2, знаков)} на конец"
                : $"ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит {ПомощникВыписок.Показать(итог, знаков)}, в файле {ПомощникВыписок.Показать(исх2, знаков)}");
            if (итог != исх2) комментарииСтроки.Add("Исходящий остаток не сошёлся с операциями — возможно, часть строк не разобралась.");
        }
        сверка.Add($"Разобрано операций: {операции.Count}.");

        return new РазобраннаяВыписка(Банк, счётВыписки, начало, конец, операции, сверка, комментарииСтроки)
        {
            ВходящийОстаток = входящий,
            ИсходящийОстаток = исходящий,
        };
    }

    /// <summary>
    /// Копейки идут через дефис после суммы («13 070-00» — 13 070 рублей 00 копеек); дефис перед
    /// двумя последними цифрами заменяется запятой.
    /// </summary>
    private static long? Сумма(string текст, int знаков) =>
        ПомощникВыписок.Деньги(КопейкиЧерезДефис().Replace(текст.Trim(), @",$1"), знаков);

    /// <summary>
    /// Only a hyphen followed by the last two characters of the string is replaced, so a leading
    /// minus in «-5-00» survives as «-5,00».
    /// </summary>
    [GeneratedRegex("-(\\d{2})$")] private static partial Regex КопейкиЧерезДефис();

    /// <summary>
    /// Groups: 1 date in ISO or dd.MM.yyyy form, 2 document number, 3 one-word status, 4 name, 5
    /// expense, 6 income, 7 optional comment; the lazy name stops at the first pair of adjacent
    /// amounts, and those amounts carry no sign.
    /// </summary>
    [GeneratedRegex(@"^(\d{4}-\d{2}-\d{2}|\d{2}\.\d{2}\.\d{4}) (\d+) (\S+) (.*?) (\d{1,3}(?: \d{3})*-\d{2}) (\d{1,3}(?: \d{3})*-\d{2})(?:\s+(.*))?$")] private static partial Regex ОперацияРегекс();

    /// <summary>
    /// A date followed by a space and a digit, the shape of an operation line's start even when the
    /// rest fails to parse.
    /// </summary>
    [GeneratedRegex(@"^(\d{4}-\d{2}-\d{2}|\d{2}\.\d{2}\.\d{4}) \d")] private static partial Regex ДатаВНачале();

    /// <summary>
    /// The account number must be exactly 20 digits in a row.
    /// </summary>
    [GeneratedRegex(@"Номер счета:\s*(\d{20})")] private static partial Regex СчётРегекс();

    /// <summary>
    /// The letter before the first date may be Latin c or Cyrillic с.
    /// </summary>
    [GeneratedRegex(@"За период:\s*[cс]\s*(\S+)\s+по\s+(\S+)")] private static partial Regex ПериодРегекс();

    /// <summary>
    /// The lazy prefix lets the match take the amount at the very end of the line, which may be
    /// negative.
    /// </summary>
    [GeneratedRegex(@"^Входящий балансовый остаток.*?(-?\d{1,3}(?: \d{3})*-\d{2})$")] private static partial Regex ВходящийРегекс();

    [GeneratedRegex(@"^Исходящий балансовый остаток.*?(-?\d{1,3}(?: \d{3})*-\d{2})$")] private static partial Regex ИсходящийРегекс();

    /// <summary>
    /// Expense then income, in the same order as the table's columns.
    /// </summary>
    [GeneratedRegex(@"^Обороты за период:\s*(\d{1,3}(?: \d{3})*-\d{2})\s+(\d{1,3}(?: \d{3})*-\d{2})")] private static partial Regex ОборотыРегекс();

    /// <remarks>Операция из строки с датой; строки-продолжения дописывают наименование
    /// и комментарий.</remarks>
    private sealed record Черновик(DateOnly Дата, string Документ, string Статус, long Сумма,
        List<string> Операция, List<string> Комментарий);
}
