/*
 * Builds and reads the single-sheet spreadsheet used to enter meter readings and car mileage in
 * bulk. Заготовка fills one row per active meter and car from the database, and Пример fills fixed
 * demonstration rows. Both go through Шапка for the header and column widths, then through Справка
 * for a second sheet of filling rules. On the reading side, Прочитать chooses xlsx or csv by file
 * extension and turns either into rows. It hands those rows to Разобрать, which finds the header
 * by its cell texts and returns one parsed row per filled line, each with an error text when it
 * fails validation.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Выгрузка;
using CybeRio.Data.ИмпортВыписок;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Счётчики;

/// <summary>
/// Таблица показаний на все счётчики сразу — чтобы внести за месяц и воду, и
/// электричество, и одометр машины одним файлом, а не десятью окнами.
/// </summary>
/// <remarks>
/// Одна строка — одно показание: что, когда, сколько. Имена — как в программе: у счётчика
/// название или заводской номер, у машины название или госномер. Заготовка строится из текущих
/// показаний, пример — на двухтарифный прибор и замену счётчика: сначала посмотреть, потом
/// стирать своё.
/// </remarks>
public static class ТаблицаПоказаний
{
    /// <summary>Имя листа: его же грузит и «Квартира», и «Гараж».</summary>
    public const string ИмяЛиста = "Показания";

    /// <summary>
    /// Разобрать matches these texts lowercased and by prefix or equality, not exactly. "Счётчик
    /// или машина" is caught by "счётчик или", "Показание или пробег" by "показан", "Ночь (Т2)" by
    /// "ночь", "Полупик (Т3)" by "полупик", and "Новый счётчик" and "Примечание" by their prefixes.
    /// "Было (для справки)" matches nothing, so it is never read back.
    /// </summary>
    public const string ЗаголовокЧто = "Счётчик или машина";
    public const string ЗаголовокДата = "Дата";
    public const string ЗаголовокЗначение = "Показание или пробег";
    public const string ЗаголовокТ2 = "Ночь (Т2)";
    public const string ЗаголовокТ3 = "Полупик (Т3)";
    public const string ЗаголовокЗамена = "Новый счётчик";
    public const string ЗаголовокПримечание = "Примечание";
    public const string ЗаголовокБыло = "Было (для справки)";

    /// <summary>Заготовка: по строке на каждый счётчик и машину — остаётся вписать дату и показание.</summary>
    public static КнигаXlsx Заготовка(КонтекстБазы база)
    {
        КнигаXlsx книга = new();
        КнигаXlsx.Лист лист = Шапка(книга);
        // Unit symbols by id, looked up below to append a unit after a meter's last value.
        Dictionary<Guid, string> единицы = база.ЕдиницыИзмерения.AsNoTracking()
            .ToDictionary(е => е.Ид, е => е.Обозначение);
        // All readings are loaded, grouped per meter and ordered by СлужбаСчётчиков.ПоПорядку, and
        // the last one is kept. Last() cannot throw here because every group has at least one
        // element.
        Dictionary<Guid, ПоказаниеСчётчика> последние = база.ПоказанияСчётчиков.AsNoTracking()
            .ToList().GroupBy(п => п.СчётчикИд)
            .ToDictionary(г => г.Key, г => СлужбаСчётчиков.ПоПорядку(г).Last());
        foreach (Счётчик сч in база.Счётчики.AsNoTracking().Where(с => !с.Архивный).OrderBy(с => с.Порядок).ToList())
        {
            // With a reading, the cell shows the zones formatted for the meter's zone count and
            // digits, the unit symbol if the unit id resolves, and the date. Without one, a
            // multi-zone meter lists its zone names, so the user knows which columns to fill.
            string было = последние.TryGetValue(сч.Ид, out ПоказаниеСчётчика? последнее)
                ? СлужбаСчётчиков.ПоказатьЗоны(последнее, сч.Зон, сч.Знаков)
                    + (сч.ЕдиницаИзмеренияИд is { } ед && единицы.TryGetValue(ед, out string? обозначение) ? " " + обозначение : string.Empty)
                    + $" на {последнее.Дата:dd.MM.yyyy}"
                : сч.Зон > 1 ? "показаний нет · зоны: " + string.Join(", ", ЗоныСчётчика.Названия(сч.Зон)) : "показаний нет";
            // Date and value are left empty. If the user does not fill them, Разобрать skips the
            // row and counts it as skipped, since the name is present.
            лист.Строка(сч.Название, null, null, null, null, null, null, было);
        }

        // Cars use the latest mileage by date rather than a service ordering. The null-forgiving
        // MaxBy is sound because groups are never empty.
        Dictionary<Guid, ПробегМашины> последние_машины = база.ПробегМашин.AsNoTracking().ToList()
            .GroupBy(п => п.МашинаИд)
            .ToDictionary(г => г.Key, г => г.MaxBy(п => п.Дата)!);
        foreach (Машина машина in база.Машины.AsNoTracking().Where(м => !м.Архивная).OrderBy(м => м.Порядок).ToList())
        {
            лист.Строка(машина.Название, null, null, null, null, null, null,
                последние_машины.TryGetValue(машина.Ид, out ПробегМашины? пробег)
                    ? $"{СлужбаСроков.Км(пробег.Км)} на {пробег.Дата:dd.MM.yyyy}" : "пробега нет");
        }
        Справка(книга);
        return книга;
    }

    /// <summary>
    /// Пример: холодная и горячая вода и двухтарифное электричество за три месяца,
    /// замена счётчика горячей воды и два пробега машины.
    /// </summary>
    public static КнигаXlsx Пример()
    {
        КнигаXlsx книга = new();
        КнигаXlsx.Лист лист = Шапка(книга);
        // Three monthly dates. The arrays below are indexed in step with them.
        DateOnly[] даты = [new(2026, 7, 25), new(2026, 8, 25), new(2026, 9, 25)];
        decimal[] дни = [305.123m, 309.871m, 314.402m];
        decimal[] ночи = [158.004m, 160.517m, 0.912m];
        decimal[] горячая = [12408m, 12655m, 12891m];
        decimal[] обратная = [5120m, 5207m, 5290m];
        for (int i = 0; i < даты.Length; i++)
        {
            лист.Строка("Вода холодная", даты[i], new ЧислоXlsx(дни[i]), null, null, null, null, null);
            // On the third date this row drops from 160.517 to 0.912 and is marked "да" with a
            // note. It shows a replacement where the new display restarts near zero.
            лист.Строка("Вода горячая", даты[i], new ЧислоXlsx(ночи[i]), null, null, i == 2 ? "да" : null,
                i == 2 ? "заменили счётчик" : null, null);
            // Two values, in the value column and in Т2, demonstrate a two-zone meter row.
            лист.Строка("Электричество", даты[i], new ЧислоXlsx(горячая[i]), new ЧислоXlsx(обратная[i]),
                null, null, null, null);
        }
        // Two mileage rows with the same name show that repeating a name adds separate readings.
        лист.Строка("Машина", new DateOnly(2026, 9, 1), new ЧислоXlsx(84_210m), null, null, null, "перед отпуском", null);
        лист.Строка("Машина", new DateOnly(2026, 9, 28), new ЧислоXlsx(87_035m), null, null, null, "после отпуска", null);
        Справка(книга);
        return книга;
    }

    private static КнигаXlsx.Лист Шапка(КнигаXlsx книга)
    {
        // The header row comes first on the sheet. The leading true marks it, the same flag
        // Справка sets only on its title line.
        КнигаXlsx.Лист лист = книга.ДобавитьЛист(ИмяЛиста).Закрепить(1);
        лист.Строка(true, ЗаголовокЧто, ЗаголовокДата, ЗаголовокЗначение, ЗаголовокТ2, ЗаголовокТ3,
            ЗаголовокЗамена, ЗаголовокПримечание, ЗаголовокБыло);
        // Widths go to columns 1–8 in the same order as the header texts above.
        лист.Ширина(1, 28).Ширина(2, 13).Ширина(3, 20).Ширина(4, 12).Ширина(5, 13).Ширина(6, 15)
            .Ширина(7, 26).Ширина(8, 34);
        return лист;
    }

    private static void Справка(КнигаXlsx книга)
    {
        КнигаXlsx.Лист лист = книга.ДобавитьЛист("Как заполнять").Ширина(1, 110);
        // Only the first rule, the title, gets the header flag.
        for (int i = 0; i < Правила.Length; i++)
            лист.Строка(i == 0, Правила[i]);
    }

    /// <summary>
    /// Empty strings become blank separator lines on the help sheet.
    /// </summary>
    private static readonly string[] Правила =
    [
        "Как заполнять таблицу показаний",
        "",
        "1. Одна строка — одно показание: счётчик или машина, дата, число с табло или одометра.",
        "2. Имя — как в программе (раздел «Квартира» или «Гараж»); у счётчика можно и заводской номер, у машины — госномер.",
        "3. Строки можно копировать: показания за разные месяцы — каждое своей строкой с тем же именем.",
        "4. Дата — 25.10.2026; число — 305,123 (дробная часть через запятую).",
        "5. «Новый счётчик» — «да», если в этот день счётчик заменили и табло начало с нуля; последнее показание старого — строкой той же даты без «да».",
        "6. Многотарифный счётчик электроэнергии: в «Показание» — день (у трёхзонного — пик), в «Ночь (Т2)» — ночь, в «Полупик (Т3)» — полупик. У остальных эти колонки пустые.",
        "7. Колонку «Было» программа не читает — это последнее известное показание, для сверки.",
        "8. Незаполненные строки пропускаются. Сохраните файл и загрузите: «Квартира» или «Гараж» → «Excel…» → «Загрузить из Excel…».",
        "",
        "Перед записью программа покажет, что куда ляжет, и не возьмёт показание меньше прежнего (табло назад не идёт)."];

    /// <summary>
    /// Returns true only when a header is found. I/O, access, archive and XML failures give false,
    /// and any other exception still propagates.
    /// </summary>
    public static bool Это(string путь)
    {
        try
        {
            return Прочитать(путь) is not null;
        }
        catch (Exception ошибка) when (ошибка is IOException or UnauthorizedAccessException or InvalidDataException
            or System.Xml.XmlException)
        {
            return false;
        }
    }

    /// <summary>
    /// Разбор файла загрузки — `.xlsx` или `.csv` с колонками «Счётчик или машина»,
    /// «Дата», «Показание или пробег». `null` — это не такой файл.
    /// </summary>
    public static РазборТаблицыПоказаний? Прочитать(string путь)
    {
        if (путь.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            using FileStream поток = new(путь, FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            if (!ЧтениеXlsx.ЭтоКнига(поток))
                return null;
            // ЭтоКнига has already read from the stream, so it is rewound before the real read.
            поток.Position = 0;
            return Разобрать(ЧтениеXlsx.Прочитать(поток, ИмяЛиста));
        }
        if (путь.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            return РазобратьCsv(РазборВыписок.ПрочитатьТекст(путь));
        return null;
    }

    public static РазборТаблицыПоказаний? РазобратьCsv(string текст)
    {
        // A leading byte-order mark is stripped so it does not stick to the first header cell.
        List<string> записи = ПомощникВыписок.ЗаписиCsv(текст.TrimStart('\uFEFF'));
        // The separator is decided from the first record only. A comma is used when that record
        // has a comma and no semicolon, and a semicolon otherwise. "Дата;Показание" therefore
        // gives ';', and empty text gives no records, so Разобрать returns null.
        bool запятая = записи.Count > 0 && !записи[0].Contains(';') && записи[0].Contains(',');
        List<ЧтениеXlsx.СтрокаЛиста> строки = [];
        for (int i = 0; i < записи.Count; i++)
            строки.Add(new ЧтениеXlsx.СтрокаЛиста(i + 1,
                ПомощникВыписок.ПоляCsv(записи[i], запятая ? ',' : ';')));
        return Разобрать(строки);
    }

    /// <summary>
    /// Разбор строк файла: заголовок с «дата» и колонкой «показание…», «пробег…» или «значение»,
    /// а колонка имени — «счётчик…», «машина…» или «что». Лишние колонки рядом терпимы
    /// (копия прежнего листа с «Было» тоже подходит).
    /// </summary>
    public static РазборТаблицыПоказаний? Разобрать(IReadOnlyList<ЧтениеXlsx.СтрокаЛиста> строки)
    {
        // −1 means "not found". The three optional columns (replacement, note, Т2/Т3) may stay −1
        // and are then treated as empty.
        int строка_заголовка = -1, колонка_что = -1, колонка_даты = -1, колонка_значения = -1,
            колонка_замены = -1, колонка_примечания = -1, колонка_т2 = -1, колонка_т3 = -1;
        // Only the first ten rows are searched. The loop ends at the first row that has date,
        // value and name columns, and rows above it are ignored.
        for (int i = 0; i < Math.Min(строки.Count, 10) && строка_заголовка < 0; i++)
        {
            List<string> яч = строки[i].Ячейки.Select(т => т.Trim().ToLowerInvariant()).ToList();
            int дата = яч.FindIndex(т => т == "дата");
            // FindIndex takes the leftmost match. "показание или пробег" satisfies the "показан"
            // prefix, so any later column that also matches is never chosen.
            int значение = яч.FindIndex(т =>
                т.StartsWith("показан") ||
                т.StartsWith("пробег") || т == "значение" ||
                т.StartsWith("день") || т.StartsWith("пик"));
            int что = яч.FindIndex(т =>
                т.StartsWith("счётчик или") ||
                т.StartsWith("счетчик или") ||
                т is "счётчик" or "счетчик" or "машина" or "что");
            if (дата < 0 || значение < 0 || что < 0)
                continue;
            строка_заголовка = i;
            колонка_что = что;
            колонка_даты = дата;
            колонка_значения = значение;
            колонка_замены = яч.FindIndex(т => т.StartsWith("новый счётчик") ||
                т.StartsWith("новый счетчик") || т == "замена");
            колонка_примечания = яч.FindIndex(т => т.StartsWith("примечан") || т == "комментарий");
            колонка_т2 = яч.FindIndex(т => т.StartsWith("ночь") || т == "т2" || т == "t2");
            колонка_т3 = яч.FindIndex(т => т.StartsWith("полупик") || т == "т3" || т == "t3");
        }
        if (строка_заголовка < 0)
            return null;
        List<СтрокаТаблицыПоказаний> показания = [];
        int пропущено = 0;
        foreach (ЧтениеXlsx.СтрокаЛиста строка in строки.Skip(строка_заголовка + 1))
        {
            string имя = строка[колонка_что].Trim();
            string дата_текст = строка[колонка_даты].Trim();
            string число_текст = строка[колонка_значения].Trim();
            // A row with neither date nor value is dropped. It counts as skipped only if it has a
            // name, so fully blank lines are not counted.
            if (дата_текст.Length == 0 && число_текст.Length == 0)
            {
                if (имя.Length > 0) пропущено++;
                continue;
            }
            DateOnly? дата = ЧтениеXlsx.Дата(дата_текст);
            decimal? число = ЧтениеXlsx.Число(число_текст);
            string т2_текст = колонка_т2 >= 0 ? строка[колонка_т2].Trim() : string.Empty;
            string т3_текст = колонка_т3 >= 0 ? строка[колонка_т3].Trim() : string.Empty;
            decimal? т2 = т2_текст.Length > 0 ? ЧтениеXlsx.Число(т2_текст) : null;
            decimal? т3 = т3_текст.Length > 0 ? ЧтениеXlsx.Число(т3_текст) : null;
            string замена_текст = колонка_замены >= 0 ? строка[колонка_замены].Trim().ToLowerInvariant() : string.Empty;
            // Any other marker, blank included, means no replacement.
            bool замена = замена_текст is "да" or "истина" or "true" or "yes" or "+" or "1" or "x" or "х";
            // Checks run in order and the first failing one sets the message. A row with a name
            // and a value but no date reports "нет даты" before the value is looked at. Nullable
            // comparisons such as т2 < 0 are false when the zone is absent, so missing Т2/Т3 never
            // trigger the negative-value message.
            string? ошибка =
                имя.Length == 0 ? "не указано, чей это счётчик или машина"
                : дата_текст.Length == 0 ? "нет даты"
                : дата is null ? $"дата «{дата_текст}» не разобралась — нужна вида 25.10.2026"
                : число_текст.Length == 0 ? "нет показания"
                : число is null ? $"число «{число_текст}» не разобралось"
                : число < 0 || т2 < 0 || т3 < 0 ? "показание не бывает отрицательным"
                : т2_текст.Length > 0 && т2 is null ? $"ночь «{т2_текст}» не разобралась"
                : т3_текст.Length > 0 && т3 is null ? $"полупик «{т3_текст}» не разобрался"
                : т3 is not null && т2 is null ? "есть полупик, а ночи нет — у трёхзонного нужны все три зоны"
                : null;
            // Rows with errors are still added, with their message, so the caller can list every
            // problem at once. The source row number travels with each row.
            показания.Add(new СтрокаТаблицыПоказаний(строка.Номер, имя, дата, число, замена,
                колонка_примечания >= 0 ? строка[колонка_примечания].Trim() : string.Empty, ошибка)
                { Т2 = т2, Т3 = т3 });
        }
        // The skipped count covers named but unfilled rows, separately from the parsed ones.
        return new РазборТаблицыПоказаний(показания, пропущено);
    }
}
