/*
 * Reads a semicolon-separated TKB export whose header row gives column positions by name, then
 * turns each later non-blank row into one operation. The owner's account is taken as the non-empty
 * account met most often in the payer and payee columns, with ties going to the earlier key in
 * sort order, and the owner's name is the one paired with that account in the first row where it
 * is non-empty. For each row the other side becomes the counterparty, and the posting dates seen
 * set the period bounds. Rows whose date or amount do not parse are skipped with a note, and no
 * totals are checked.
 */
namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// CSV-выписка ТКБ. Общий разбор назначений — в ТкбОбщее, здесь только свои поля.
/// </summary>
public sealed class ЧитательТкбCsv : IЧитательВыписки
{
    public string Банк => "ТКБ (CSV)";

    public bool Подходит(string текст) =>
        текст.StartsWith("number;trans_date;amount;", StringComparison.OrdinalIgnoreCase) &&
        текст.Contains(";purpose;");

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        var строки = ПомощникВыписок.ЗаписиCsv(текст);
        var имена = ПомощникВыписок.ПоляCsv(строки[0], ';');
        // A missing column gives index -1, which GetCell turns into an empty value instead of
        // throwing.
        int к(string имя) => имена.FindIndex(и => и.Trim().Equals(имя, StringComparison.OrdinalIgnoreCase));
        int кНомер = к("number"), кДата = к("trans_date"), кСумма = к("amount"),
            кПлательщик = к("payer_name"), кСчётПлательщика = к("payer_account"), кБанкПлательщика = к("payer_bank"),
            кПолучатель = к("payee_name"), кСчётПолучателя = к("payee_account"), кБанкПолучателя = к("payee_bank"),
            кНазначение = к("purpose");

        var записи = new List<List<string>>();
        var заметки = new List<string>();
        for (var н = 1; н < строки.Count; н++)
        {
            if (строки[н].Trim().Length == 0) continue;
            записи.Add(ПомощникВыписок.ПоляCsv(строки[н], ';'));
        }
        // Счёт владельца — тот, что чаще всех встречается среди плательщиков/получателей.
        var счёт = записи.SelectMany(п => new[] { GetCell(п, кСчётПлательщика), GetCell(п, кСчётПолучателя) })
            .Where(с => с.Length > 0).GroupBy(с => с).OrderByDescending(г => г.Count()).ThenBy(г => г.Key)
            .Select(г => г.Key).FirstOrDefault() ?? string.Empty;
        // If no account was found, счёт is empty, so any row with an empty payer account matches
        // and its payer name is taken.
        var владелец = записи.Select(п =>
            GetCell(п, кСчётПлательщика) == счёт ? GetCell(п, кПлательщик) :
            GetCell(п, кСчётПолучателя) == счёт ? GetCell(п, кПолучатель) : string.Empty)
            .FirstOrDefault(и => и.Length > 0) ?? string.Empty;

        var операции = new List<ОперацияВыписки>();
        DateOnly? с = null, по = null;
        for (var н = 0; н < записи.Count; н++)
        {
            var п = записи[н];
            var проводка = ПомощникВыписок.ДатаИзСтроки(GetCell(п, кДата));
            var сумма = ПомощникВыписок.Деньги(GetCell(п, кСумма), знаков);
            if (проводка is null || сумма is null)
            {
                заметки.Add($"Строка {н + 2}: не разобрались дата или сумма — пропущена: «{ПомощникВыписок.Кратко(строки[н + 1])}»");
                continue;
            }
            // Row's own side is the payer, so the other side is the payee. A row where neither
            // account matches is treated as if the owner were the payee, and its amount sign is
            // kept as given.
            var над = GetCell(п, кСчётПлательщика) == счёт;
            if (!над && GetCell(п, кСчётПолучателя) != счёт)
                заметки.Add($"Строка {н + 2}: ни плательщик, ни получатель — не счёт выписки {счёт}; запись отнесена к нему.");
            // Своя сторона в записи — то плательщик, то получатель; контрагент и его банк — другая сторона.
            var контрагент = над ? GetCell(п, кПолучатель) : GetCell(п, кПлательщик);
            var банк = над ? GetCell(п, кБанкПолучателя) : GetCell(п, кБанкПлательщика);
            var счётСтороны = над ? GetCell(п, кСчётПолучателя) : GetCell(п, кСчётПлательщика);
            var назначение = GetCell(п, кНазначение);
            // У покупок по карте контрагент и банк не берутся.
            if (ТкбОбщее.ЭтоПокупка(назначение)) контрагент = банк = string.Empty;
            // Both names must be non-empty, so two blank names never count as a transfer to
            // oneself.
            var своиДеньги = ТкбОбщее.ЭтоСвоиДеньги(назначение) ||
                             (контрагент.Length > 0 && владелец.Length > 0 && контрагент.Equals(владелец, StringComparison.OrdinalIgnoreCase));
            var (пров, время) = ТкбОбщее.Когда(назначение, проводка.Value);
            // For own money the counterparty and bank are blanked, so the description carries no
            // name.
            операции.Add(new ОперацияВыписки(пров, время, сумма.Value,
                    ТкбОбщее.Описание(назначение, своиДеньги ? string.Empty : контрагент, своиДеньги ? string.Empty : банк, счётСтороны, своиДеньги), счёт)
                { ПохожеНаПеревод = своиДеньги, Отпечаток = ПомощникВыписок.Отпечаток("ТКБ", счёт, пров, время, сумма.Value, GetCell(п, кНомер)) });
            // Running min and max: dates 05.03, 01.03, 09.03 end with с = 01.03 and по = 09.03.
            с = с is not { } ц || пров < ц ? пров : с;
            по = по is not { } п2 || пров > п2 ? пров : по;
        }
        var сводка = new List<string> { $"Разобрано операций: {операции.Count}. Контрольных итогов CSV ТКБ не несёт — сверить не с чем; остатки есть в PDF-выписке." };
        return new РазобраннаяВыписка(Банк, счёт, с, по, операции, сводка, заметки);
    }

    /// <summary>
    /// An index below zero or past the end of the row gives an empty string, and values are
    /// trimmed.
    /// </summary>
    internal static string GetCell(List<string> п, int к) => к < 0 || к >= п.Count ? string.Empty : п[к].Trim();
}
