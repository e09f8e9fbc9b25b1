/*
 * Reads and writes a line-based text file of ledger categories, shops, participants and counters.
 * Разобрать strips a byte order mark, requires the marker at the start, then sends lines beginning
 * with «С;» to РазобратьСчётчик and splits the rest into at most three fields. Собрать writes the
 * marker with version 1, then categories, shops, participants and counters in that order. Every
 * name passes through Чисто, so a value cannot inject a «;» or a line break that would shift
 * fields when the text is read back.
 */
using System.Text;

namespace CybeRio.Core;

/// <summary>Файл статей, магазинов, участников и счётчиков спутника-дневника «Статьи спутника».</summary>
/// <remarks>Формат построчный: первая строка маркер и версия, остальные —
/// записи <c>Р;Название</c> (расходная статья), <c>Д;Название</c> (доходная),
/// <c>М;Название;Статья</c> (магазин), <c>У;Имя;умолчание</c> (участник учёта, третье поле
/// необязательно) и <c>С;...</c> (счётчик). Неизвестные маркеры игнорируются, разделитель жёстко <c>;</c>.</remarks>
public static class ФайлСтатейСпутника
{
    /// <summary>Маркер файла — узнавание и подтверждение записанного.</summary>
    public const string Маркер = "Статьи спутника";

    /// <summary>Разбирает текст файла; отсутствие маркера в первой строке — не наш файл, null.</summary>
    public static ФайлСпутника Разобрать(string текст)
    {
        // The byte order mark is removed first; otherwise the marker check would fail on files
        // saved with one.
        текст = текст.TrimStart('\uFEFF');
        // The check is a case-insensitive prefix match, so the version after the marker is not
        // read.
        if (!текст.StartsWith(Маркер, StringComparison.OrdinalIgnoreCase)) return null;

        List<СтатьяСпутника> статьи = [];
        List<МагазинСпутника> магазины = [];
        List<string> участники = [];
        List<СчётчикСпутника> счётчики = [];
        string умолчание = null;
        HashSet<string> виденные = new(StringComparer.OrdinalIgnoreCase);

        // The first line is skipped because it holds only the marker and version.
        foreach (string строка in текст.Replace("\r\n", "\n").Split('\n').Skip(1))
        {
            // Counter lines are handled before the generic split, because splitting into at most
            // three fields would merge their later fields.
            if (строка.StartsWith("С;", StringComparison.OrdinalIgnoreCase))
            {
                СчётчикСпутника сч = РазобратьСчётчик(строка);
                // A counter whose Ид is already present is dropped, so the first occurrence wins.
                if (сч is not null && счётчики.All(с => с.Ид != сч.Ид)) счётчики.Add(сч);
                continue;
            }
            // The limit of three keeps any further «;» inside the third field.
            string[] поля = строка.Split(';', 3);
            if (поля.Length < 2) continue;
            string маркер = поля[0].Trim(), название = поля[1].Trim();
            // The duplicate key joins the upper-cased marker with the name in a case-insensitive
            // set, so «р;еда» repeats «Р;Еда». Lines with unknown markers are also recorded here,
            // but nothing is added for them.
            if (название.Length == 0 || !виденные.Add(маркер.ToUpperInvariant() + ";" + название)) continue;
            if (маркер.Equals("Р", StringComparison.OrdinalIgnoreCase)) статьи.Add(new(название, Расход: true));
            else if (маркер.Equals("Д", StringComparison.OrdinalIgnoreCase)) статьи.Add(new(название, Расход: false));
            else if (маркер.Equals("М", StringComparison.OrdinalIgnoreCase))
               магазины.Add(new(название, поля.Length > 2 ? поля[2].Trim() : string.Empty));
            else if (маркер.Equals("У", StringComparison.OrdinalIgnoreCase))
            {
               участники.Add(название);
               // Only the first participant marked «умолчание» becomes the default.
               if (поля.Length > 2 && поля[2].Trim().Equals("умолчание", StringComparison.OrdinalIgnoreCase)
                   && умолчание is null) умолчание = название;
            }
        }
        return new ФайлСпутника(статьи, магазины) { Участники = участники, УчастникПоУмолчанию = умолчание, Счётчики = счётчики };
    }

    /// <summary>Строка счётчика: <c>С;Ид;Название;Мера;Знаков;Последнее;Дата[;машина|питомец]</c>,
    /// у многозонного <c>[;;зон;показания|показания]</c>.</summary>
    private static СчётчикСпутника РазобратьСчётчик(string строка)
    {
        // A trailing '\r' is trimmed so the last field still parses.
        string[] поля = строка.TrimEnd('\r').Split(';');
        // A counter needs at least five fields, a parsable Guid and a non-blank name; otherwise it
        // is skipped as null.
        if (поля.Length < 5 || !Guid.TryParse(поля[1], out Guid ид) || поля[2].Trim().Length == 0) return null;
        var инв = System.Globalization.CultureInfo.InvariantCulture;
        // An unreadable digit count falls back to 3 and is clamped to 0–4 later.
        if (!int.TryParse(поля[4], System.Globalization.NumberStyles.Integer, инв, out int знаков)) знаков = 3;
        decimal? последнее = поля.Length > 5 && decimal.TryParse(
           поля[5], System.Globalization.NumberStyles.Number, инв, out decimal п) ? п : null;
        // The date is accepted only in exact yyyy-MM-dd form, with no time part.
        DateOnly? на = поля.Length > 6 && DateOnly.TryParseExact(
           поля[6].Trim(), "yyyy-MM-dd", инв, System.Globalization.DateTimeStyles.None, out DateOnly д) ? д : null;
        bool машина = поля.Length > 7 && поля[7].Trim().Equals("машина", StringComparison.OrdinalIgnoreCase);
        bool питомец = !машина && поля.Length > 7 && поля[7].Trim().Equals("питомец", StringComparison.OrdinalIgnoreCase);
        // Zones are read only for non-car counters and are clamped, so «5» becomes 3 and «0»
        // becomes 1.
        int зон = !машина && поля.Length > 8 && int.TryParse(поля[8], System.Globalization.NumberStyles.Integer, инв, out int з)
           ? Math.Clamp(з, 1, 3) : 1;
        List<decimal> последние = null;
        if (зон > 1 && поля.Length > 9 && поля[9].Trim().Length > 0)
        {
           последние = [];
           foreach (string зн in поля[9].Split('|'))
              if (decimal.TryParse(зн.Trim(), System.Globalization.NumberStyles.Number, инв, out decimal зп)) последние.Add(зп);
           // If any reading fails to parse or the count differs, all readings are dropped. For
           // example, зон 2 with «10|x» yields one value, so the result is null.
           if (последние.Count != зон) последние = null;
        }
        // A pet is forced to one zone with no per-zone readings.
        return new(ид, поля[2].Trim(), поля[3].Trim(), Math.Clamp(знаков, 0, 4), последнее, на, машина)
        {
           Зон = питомец ? 1 : зон, Последние = питомец ? null : последние, Питомец = питомец,
        };
    }

    /// <summary>Собирает файл к записи: статьи Р/Д, магазины М, участники У — третье поле
    /// «умолчание» у участника по умолчанию — и счётчики С. У многозонного счётчика
    /// Последнее пустое, а в конце идут число зон и показания через «|».</summary>
    public static string Собрать(IEnumerable<СтатьяСпутника> статьи, IEnumerable<МагазинСпутника> магазины = null,
       IEnumerable<string> участники = null, string участникПоУмолчанию = null, IEnumerable<СчётчикСпутника> счётчики = null)
    {
        StringBuilder b = new();
        b.Append(Маркер).Append(";1").Append('\n');
        foreach (СтатьяСпутника с in статьи)
        {
            string н = Чисто(с.Название);
            if (н.Length != 0) b.Append(с.Расход ? 'Р' : 'Д').Append(';').Append(н).Append('\n');
        }
        foreach (МагазинСпутника м in магазины ?? [])
        {
            string н = Чисто(м.Название);
            if (н.Length != 0) b.Append('М').Append(';').Append(н).Append(';').Append(Чисто(м.Статья)).Append('\n');
        }
        foreach (string у in участники ?? [])
        {
            string н = Чисто(у);
            if (н.Length == 0) continue;
            b.Append('У').Append(';').Append(н);
            // The default is matched after both names are cleaned, so raw spellings that differ
            // only in «;» or spaces still match.
            if (н == Чисто(участникПоУмолчанию ?? string.Empty) && н.Length > 0) b.Append(";умолчание");
            b.Append('\n');
        }
        var инв = System.Globalization.CultureInfo.InvariantCulture;
        foreach (СчётчикСпутника с in счётчики ?? [])
        {
            string н = Чисто(с.Название);
            if (н.Length == 0) continue;
            // A car is never treated as multi-zone, whatever its Зон.
            bool многозонный = с.Зон > 1 && !с.Машина;
            // For two zones this writes «С;id;Газ;м3;3;;2024-01-31;;2;10|20»: field 5 is empty,
            // field 7 is empty, and the parser reads the zone count from index 8 and the readings
            // from index 9.
            b.Append('С').Append(';').Append(с.Ид.ToString("N")).Append(';').Append(н).Append(';')
               .Append(Чисто(с.Мера)).Append(';').Append(с.Знаков.ToString(инв)).Append(';')
               .Append(многозонный ? string.Empty : с.Последнее?.ToString(инв) ?? string.Empty).Append(';')
               .Append(с.На?.ToString("yyyy-MM-dd", инв) ?? string.Empty);
            // Only one kind suffix is written, with a car checked before a pet.
            if (с.Машина) b.Append(";машина");
            else if (с.Питомец) b.Append(";питомец");
            else if (многозонный)
               b.Append(';').Append(';').Append(с.Зон.ToString(инв)).Append(';')
                  .Append(string.Join("|", (с.Последние ?? []).Select(ч => ч.ToString(инв))));
            b.Append('\n');
        }
        return b.ToString();
    }

    /// <summary>Чистит название от разделителя и переводов строк файла.</summary>
    private static string Чисто(string текст) => текст.Replace(';', ',').Replace('\n', ' ').Replace('\r', ' ').Trim();
}
