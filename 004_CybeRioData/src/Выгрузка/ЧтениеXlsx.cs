using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

// ReSharper disable once CheckNamespace
namespace CybeRio.Data.Выгрузка;

/// <summary>Чтение .xlsx без зависимостей: открытый формат — пакет ZIP с XML-частями
/// (xl/workbook.xml и листов). Обратная пара к записи <see cref="ВыгрузкаXlsx.КнигаXlsx" />:
/// там пишется тот же минимум, которого достаточно и здесь — общие строки, встроенные строки,
/// числа, даты как есть (как число или как текст ru-RU/ISO).</summary>
public static class ЧтениеXlsx
{
    private static readonly XNamespace Осн = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace Отн = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace Связи = "http://schemas.openxmlformats.org/package/2006/relationships";

    /// <summary>Проверка подписи: ZIP-архив с xl/workbook.xml.</summary>
    public static bool ЭтоКнига(Stream поток)
    {
        try {
            using ZipArchive архив = new(поток, ZipArchiveMode.Read, leaveOpen: true);
            return архив.GetEntry("xl/workbook.xml") != null;
        }
        catch (InvalidDataException) {
            return false;
        }
    }

    /// <summary>Строки листа; пустые хвостовые ячейки отброшены. Без имени — первый лист.</summary>
    public static List<СтрокаЛиста> Прочитать(Stream поток, string? предпочтительныйЛист = null)
    {
        using ZipArchive архив = new(поток, ZipArchiveMode.Read, leaveOpen: true);
        List<string> общие = ОбщиеСтроки(архив);
        string путь = ПутьЛиста(архив, предпочтительныйЛист);
        using Stream поток2 = (архив.GetEntry(путь)?.Open()
            ?? throw new InvalidDataException("В книге нет листа " + путь));
        XDocument лист = XDocument.Load(поток2);
        List<СтрокаЛиста> строки = new();
        int следующаяСтрока = 1;
        foreach (XElement строка in лист.Descendants(Осн + "row")) {
            // A row without an r attribute takes the number after the previous row, so rows whose
            // numbers were skipped keep their later numbers.
            int номер = int.TryParse((string?)строка.Attribute("r"), out int n) ? n : следующаяСтрока;
            следующаяСтрока = номер + 1;
            List<string> ячейки = [];
            int столбец = 0;
            foreach (XElement ячейка in строка.Elements(Осн + "c")) {
                // A cell without a usable r address goes in the column after the previous cell,
                // and the next cell without one continues from here.
                int индекс = Колонка((string?)ячейка.Attribute("r")) ?? столбец;
                столбец = индекс + 1;
                while (ячейки.Count < индекс) ячейки.Add(string.Empty);
                ячейки.Add(Значение(ячейка, общие));
            }
            while (ячейки.Count > 0 && ячейки[^1].Length == 0) ячейки.RemoveAt(ячейки.Count - 1);
            строки.Add(new СтрокаЛиста(номер, ячейки));
        }
        return строки;
    }

    /// <summary>Дата: число формата OA/Excel, либо текст dd.MM.yyyy / yyyy-MM-dd.</summary>
    public static DateOnly? Дата(string текст)
    {
        текст = текст.Trim();
        if (текст.Length == 0) return null;
        // A plain number in this range is read as an OA serial date. The upper bound keeps
        // FromOADate from throwing, and smaller numbers fall through to the text formats. Text
        // with ':' is never treated as a serial.
        if (double.TryParse(текст, NumberStyles.Float, CultureInfo.InvariantCulture, out double число)
            && число is >= 20000 and < 2958466 && !текст.Contains(':'))
            return DateOnly.FromDateTime(DateTime.FromOADate(Math.Floor(число)));
        string[] формат = ["dd.MM.yyyy", "d.M.yyyy", "dd.MM.yy", "d.M.yy", "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy"];
        // The text is not empty after Trim, so [0] exists. Only the first word is parsed, which
        // drops a time part such as "01.02.2024 10:00".
        return DateOnly.TryParseExact(текст.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0],
            формат, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly д) ? д : null;
    }

    /// <summary>Сумма: число (точка или запятая, пробелы как у тысяч).</summary>
    public static decimal? Число(string текст)
    {
        // All space kinds, including no-break and narrow no-break, are removed as thousands
        // separators. For example, "1 234,56" becomes "1234,56".
        текст = текст.Trim().Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Replace("\u202F", string.Empty);
        if (текст.Length == 0) return null;
        // Text with a comma skips the invariant parse and goes to ru-RU, where the comma is the
        // decimal separator. For example, "1234,56" gives 1234.56.
        if (decimal.TryParse(текст, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal д) && !текст.Contains(','))
            return д;
        // Dots become commas, so text that the invariant parse rejected gets a second try under
        // ru-RU. Unparsable text gives null.
        return decimal.TryParse(текст.Replace('.', ','), NumberStyles.Float, CultureInfo.GetCultureInfo("ru-RU"), out д) ? д : null;
    }

    private static List<string> ОбщиеСтроки(ZipArchive архив)
    {
        List<string> строки = [];
        ZipArchiveEntry? элемент = архив.GetEntry("xl/sharedStrings.xml");
        if (элемент == null) return строки;
        using Stream поток = элемент.Open();
        foreach (XElement si in XDocument.Load(поток).Root!.Elements(Осн + "si"))
            строки.Add(Текст(si));
        return строки;
    }

    /// <summary>Сплошной текст узла: все t, кроме фонетических подсказок rPh (иероглифические строки Excel).</summary>
    private static string Текст(XElement узел) =>
        string.Concat(узел.Descendants(Осн + "t").Where(t => t.Parent?.Name != Осн + "rPh").Select(t => t.Value));

    /// <summary>Значение ячейки: по типу t (общая строка/встроенная/логическая/ошибка/прочее как есть).</summary>
    private static string Значение(XElement ячейка, List<string> общие)
    {
        string тип = (string?)ячейка.Attribute("t") ?? "n";
        string текст = (string?)ячейка.Element(Осн + "v") ?? string.Empty;
        return тип switch {
            "s" => int.TryParse(текст, out int индекс) && индекс >= 0 && индекс < общие.Count ? общие[индекс] : string.Empty,
            "inlineStr" => ячейка.Element(Осн + "is") is { } вст ? Текст(вст) : string.Empty,
            "b" => текст == "1" ? "да" : "нет",
            "e" => string.Empty,
            _ => текст
        };
    }

    /// <summary>Колонка адреса ячейки: A1 → 0, Z1 → 25, AA1 → 26.</summary>
    private static int? Колонка(string? адрес)
    {
        if (string.IsNullOrEmpty(адрес)) return null;
        int значение = 0, длина = 0;
        foreach (char знак in адрес) {
            if (знак is >= 'A' and <= 'Z') { значение = значение * 26 + (знак - 'A' + 1); длина++; }
            else if (знак is >= 'a' and <= 'z') { значение = значение * 26 + (знак - 'a' + 1); длина++; }
            else break;
        }
        // Only addresses of 1 to 3 letters up to column 16384 are accepted; anything else gives
        // null, and the caller falls back to position. For example, AA gives 1*26+1 = 27, which
        // becomes index 26.
        return длина is > 0 and <= 3 && значение <= 16384 ? значение - 1 : null;
    }

    /// <summary>Файл листа по имени из книги; без имени или при расхождении — первый лист.</summary>
    private static string ПутьЛиста(ZipArchive архив, string? имя)
    {
        ZipArchiveEntry? workbook = архив.GetEntry("xl/workbook.xml");
        ZipArchiveEntry? rels = архив.GetEntry("xl/_rels/workbook.xml.rels");
        if (workbook == null || rels == null) return "xl/worksheets/sheet1.xml";
        XDocument книга, связи;
        using (Stream поток = workbook.Open()) книга = XDocument.Load(поток);
        using (Stream поток = rels.Open()) связи = XDocument.Load(поток);
        List<XElement> листы = книга.Descendants(Осн + "sheet").ToList();
        // Names match case-insensitively. An unknown or null name falls back to the first sheet.
        XElement? лист = листы.FirstOrDefault(л => имя != null && string.Equals((string?)л.Attribute("name"), имя, StringComparison.CurrentCultureIgnoreCase))
            ?? листы.FirstOrDefault();
        string? ид = (string?)лист?.Attribute(Отн + "id");
        string? цель = (string?)связи.Descendants(Связи + "Relationship")
            .FirstOrDefault(с => (string?)с.Attribute("Id") == ид)?.Attribute("Target");
        // A Target is relative to xl/ unless it starts with '/', which makes it package-absolute.
        return цель == null ? "xl/worksheets/sheet1.xml"
            : цель.StartsWith('/') ? цель.TrimStart('/') : "xl/" + цель;
    }

    /// <summary>Строка листа: номер и ячейки по порядку (пустые средние — пустая строка).</summary>
    public sealed record СтрокаЛиста(int Номер, IReadOnlyList<string> Ячейки)
    {
        /// <summary>Ячейка по индексу колонки; за концом строки — пустая строка.</summary>
        public string this[int колонка] => колонка >= 0 && колонка < Ячейки.Count ? Ячейки[колонка] : string.Empty;

        /// <summary>Строка целиком пустая? Такие пропускаются при импорте.</summary>
        public bool Пустая => Ячейки.All(я => я.Length == 0);
    }
}
