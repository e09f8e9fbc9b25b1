/*
 * Writes an .xlsx workbook as a ZIP of XML parts. Callers add sheets and rows through the fluent
 * Лист methods and pivots through ДобавитьСводную, then Сохранить emits every part in one pass.
 * Each cell's type is chosen at write time from its value's runtime type, so rows may mix text,
 * numbers, dates and booleans. A sheet's position in _листы fixes its part number and relationship
 * id, and Лист.Сводная links a pivot sheet to its entry in _сводные, so both lists must keep their
 * order until saving.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace CybeRio.Data.Выгрузка;

/// <summary>Число, которое пишется в ячейку как есть, без денежного формата (показания, пробег).</summary>
public readonly record struct ЧислоXlsx(decimal Значение);

/// <summary>Запись .xlsx без зависимостей: пакет ZIP с XML-частями — книга, листы, стили и сводные.
/// Обратная пара к <see cref="ЧтениеXlsx" />: строки встроенные, числа и даты — числами.</summary>
public sealed class КнигаXlsx
{
    /// <summary>Строка листа: ячейки по порядку и жирный шрифт.</summary>
    public sealed record Строка(object?[] Ячейки, bool Жирная);

    /// <summary>Лист книги: строки, ширины колонок и закреплённые сверху строки.</summary>
    public sealed class Лист
    {
        /// <summary>
        /// Internal, so sheets come only from ДобавитьЛист, which also registers them for saving.
        /// </summary>
        internal Лист(string имя) => Имя = имя;

        /// <summary>Имя листа.</summary>
        public string Имя { get; }

        /// <summary>Строки по порядку; место строки можно занять заранее и заполнить потом.</summary>
        public List<КнигаXlsx.Строка> Строки { get; } = new();

        /// <summary>
        /// Keyed by 1-based column and sorted, so the cols element comes out in ascending column
        /// order; setting a column again replaces its width.
        /// </summary>
        internal SortedDictionary<int, double> Ширины { get; } = new();
        internal int Закреплено { get; private set; }
        /// <summary>
        /// Index into _сводные for a pivot sheet, null for an ordinary one.
        /// </summary>
        internal int? Сводная { get; set; }

        /// <summary>Добавляет строку обычным шрифтом.</summary>
        public Лист Строка(params object?[] ячейки) => Строка(false, ячейки);

        /// <summary>Добавляет строку; жирная — для заголовков и итогов.</summary>
        public Лист Строка(bool жирный, params object?[] ячейки)
        {
            // The cell array is kept as passed, not copied, so changing it before saving changes
            // the row.
            Строки.Add(new КнигаXlsx.Строка(ячейки, жирный));
            return this;
        }

        /// <summary>Ширина колонки по её номеру с единицы, в знаках.</summary>
        public Лист Ширина(int колонка, double ширина)
        {
            Ширины[колонка] = ширина;
            return this;
        }

        /// <summary>Закрепляет сверху столько строк.</summary>
        public Лист Закрепить(int строк)
        {
            // Zero or less leaves the sheet unfrozen.
            Закреплено = строк;
            return this;
        }

        /// <summary>Адрес ячейки по номерам колонки и строки с нуля: (0, 0) → A1, (26, 1) → AA2.</summary>
        public static string Адрес(int колонка, int строка)
        {
            // Bijective base 26, one letter per pass from the right, shifted by one so that 26
            // maps to Z rather than a zero digit: column 26 gives к = 27 → A, then к = 1 → A, so
            // AA; column 25 gives к = 26 → Z and stops.
            string буквы = "";
            for (int к = колонка + 1; к > 0; к = (к - 1) / 26)
                буквы = (char)('A' + (к - 1) % 26) + буквы;
            return буквы + (строка + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    private readonly List<Лист> _листы = new();
    private readonly List<СводнаяXlsx> _сводные = new();

    /// <summary>Добавляет лист с этим именем.</summary>
    public Лист ДобавитьЛист(string имя)
    {
        var лист = new Лист(имя);
        _листы.Add(лист);
        return лист;
    }

    /// <summary>Добавляет лист исходных данных сводной и лист с самой сводной таблицей.</summary>
    public void ДобавитьСводную(СводнаяXlsx сводная)
    {
        // The data sheet comes first, with its header row frozen, and the pivot fills it; the
        // pivot sheet takes the current count as its index before the pivot is appended, so index
        // and list position agree.
        сводная.ЗаполнитьЛистДанных(ДобавитьЛист(сводная.ИмяЛистаДанных).Закрепить(1));
        ДобавитьЛист(сводная.ИмяЛистаСводной).Сводная = _сводные.Count;
        _сводные.Add(сводная);
    }

    /// <summary>Пишет книгу в поток; поток остаётся открытым.</summary>
    public void Сохранить(Stream поток)
    {
        // Create mode writes entries in sequence; leaveOpen keeps the caller's stream usable, and
        // disposing the archive at the end of the method completes the ZIP.
        using var архив = new ZipArchive(поток, ZipArchiveMode.Create, leaveOpen: true);
        const string шапка = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
        const string осн = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        const string отн = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string связи = "http://schemas.openxmlformats.org/package/2006/relationships";
        const string вид = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
        // Each part is one entry written without a byte-order mark to match the declared UTF-8;
        // disposing the writer closes the entry, which Create mode needs before the next one
        // opens.
        void Часть(string путь, string текст)
        {
            using var запись = new StreamWriter(архив.CreateEntry(путь, CompressionLevel.Optimal).Open(), new UTF8Encoding(false));
            запись.Write(текст);
        }
        // Ids are rId1, rId2… by list position, so the order in which relationships are added
        // decides their ids.
        string Связи(IEnumerable<(string Тип, string Цель)> список) => шапка + $"<Relationships xmlns=\"{связи}\">"
            + string.Concat(список.Select((с, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"{отн}/{с.Тип}\" Target=\"{с.Цель}\"/>"))
            + "</Relationships>";

        var типы = new StringBuilder(шапка + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
            + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
            + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
            + $"<Override PartName=\"/xl/workbook.xml\" ContentType=\"{вид}sheet.main+xml\"/>"
            + $"<Override PartName=\"/xl/styles.xml\" ContentType=\"{вид}styles+xml\"/>");
        var листыКниги = new StringBuilder();
        var связиКниги = new List<(string, string)>();
        // Sheet relationships are added first, so sheet н gets rId н, which the r:id in its
        // workbook entry relies on.
        for (int н = 1; н <= _листы.Count; н++)
        {
            Лист лист = _листы[н - 1];
            связиКниги.Add(("worksheet", $"worksheets/sheet{н}.xml"));
            листыКниги.Append($"<sheet name=\"{Э(лист.Имя)}\" sheetId=\"{н}\" r:id=\"rId{н}\"/>");
            типы.Append($"<Override PartName=\"/xl/worksheets/sheet{н}.xml\" ContentType=\"{вид}worksheet+xml\"/>");
            Часть($"xl/worksheets/sheet{н}.xml", ТекстЛиста(лист));
            // A pivot sheet points to its pivot table, which points to the cache definition of the
            // same number: pivot index 0 becomes pivotTable1 and pivotCacheDefinition1.
            if (лист.Сводная is int с)
            {
                Часть($"xl/worksheets/_rels/sheet{н}.xml.rels", Связи([("pivotTable", $"../pivotTables/pivotTable{с + 1}.xml")]));
                Часть($"xl/pivotTables/pivotTable{с + 1}.xml", _сводные[с].ОпределениеСводной(с + 1));
                Часть($"xl/pivotTables/_rels/pivotTable{с + 1}.xml.rels", Связи([("pivotCacheDefinition", $"../pivotCache/pivotCacheDefinition{с + 1}.xml")]));
                типы.Append($"<Override PartName=\"/xl/pivotTables/pivotTable{с + 1}.xml\" ContentType=\"{вид}pivotTable+xml\"/>");
            }
        }
        var кэши = new StringBuilder();
        // Caches follow the sheets, so each cache id is the list length right after adding it:
        // with three sheets and one pivot, the cache is rId4 and styles rId5.
        for (int с = 1; с <= _сводные.Count; с++)
        {
            связиКниги.Add(("pivotCacheDefinition", $"pivotCache/pivotCacheDefinition{с}.xml"));
            кэши.Append($"<pivotCache cacheId=\"{с}\" r:id=\"rId{связиКниги.Count}\"/>");
            Часть($"xl/pivotCache/pivotCacheDefinition{с}.xml", _сводные[с - 1].ОпределениеКэша(с));
            Часть($"xl/pivotCache/pivotCacheRecords{с}.xml", _сводные[с - 1].ЗаписиКэша());
            Часть($"xl/pivotCache/_rels/pivotCacheDefinition{с}.xml.rels", Связи([("pivotCacheRecords", $"pivotCacheRecords{с}.xml")]));
            типы.Append($"<Override PartName=\"/xl/pivotCache/pivotCacheDefinition{с}.xml\" ContentType=\"{вид}pivotCacheDefinition+xml\"/>"
                + $"<Override PartName=\"/xl/pivotCache/pivotCacheRecords{с}.xml\" ContentType=\"{вид}pivotCacheRecords+xml\"/>");
        }
        // Added last so it never shifts ids already written into the workbook.
        связиКниги.Add(("styles", "styles.xml"));
        Часть("[Content_Types].xml", типы + "</Types>");
        Часть("_rels/.rels", Связи([("officeDocument", "xl/workbook.xml")]));
        Часть("xl/workbook.xml", шапка + $"<workbook xmlns=\"{осн}\" xmlns:r=\"{отн}\"><sheets>{листыКниги}</sheets>"
            + (кэши.Length > 0 ? $"<pivotCaches>{кэши}</pivotCaches>" : "") + "</workbook>");
        Часть("xl/_rels/workbook.xml.rels", Связи(связиКниги));
        // Стили: 0 — обычный, 1 — жирный, 2/3 — деньги, 4/5 — дата; чётные обычным шрифтом, нечётные жирным.
        Часть("xl/styles.xml", шапка + $"<styleSheet xmlns=\"{осн}\">"
            + "<numFmts count=\"2\"><numFmt numFmtId=\"164\" formatCode=\"#,##0.00\"/><numFmt numFmtId=\"165\" formatCode=\"dd.mm.yyyy\"/></numFmts>"
            + "<fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
            + "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>"
            + "<borders count=\"1\"><border/></borders><cellStyleXfs count=\"1\"><xf/></cellStyleXfs><cellXfs count=\"6\">"
            + string.Concat(new[] { 0, 164, 165 }.SelectMany(ф => new[] { 0, 1 }.Select(ш =>
                $"<xf numFmtId=\"{ф}\" fontId=\"{ш}\" applyNumberFormat=\"{(ф > 0 ? 1 : 0)}\" applyFont=\"{ш}\"/>")))
            + "</cellXfs></styleSheet>");
    }

    /// <summary>XML листа: закрепление, ширины и строки.</summary>
    private static string ТекстЛиста(Лист лист)
    {
        var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
            + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
        // ySplit freezes that many rows and the scrolling pane starts on the row below them: one
        // frozen row gives A2.
        if (лист.Закреплено > 0)
            sb.Append($"<sheetViews><sheetView workbookViewId=\"0\"><pane ySplit=\"{лист.Закреплено}\" topLeftCell=\"{Лист.Адрес(0, лист.Закреплено)}\" "
                + "activePane=\"bottomLeft\" state=\"frozen\"/></sheetView></sheetViews>");
        // Invariant culture keeps the decimal separator a point.
        if (лист.Ширины.Count > 0)
            sb.Append("<cols>" + string.Concat(лист.Ширины.Select(ш =>
                $"<col min=\"{ш.Key}\" max=\"{ш.Key}\" width=\"{ш.Value.ToString(CultureInfo.InvariantCulture)}\" customWidth=\"1\"/>")) + "</cols>");
        sb.Append("<sheetData>");
        // Rows are numbered from 1; a null cell writes nothing, but later cells keep their column
        // because each address comes from the cell's index.
        for (int р = 0; р < лист.Строки.Count; р++)
        {
            sb.Append($"<row r=\"{р + 1}\">");
            // Bold adds 1 to the style index, picking the bold twin of each style pair.
            var (ячейки, жирная) = (лист.Строки[р].Ячейки, лист.Строки[р].Жирная ? 1 : 0);
            for (int к = 0; к < ячейки.Length; к++)
            {
                string адрес = Лист.Адрес(к, р);
                string Число(IFormattable ч, int стиль) =>
                    $"<c r=\"{адрес}\" s=\"{стиль + жирная}\"><v>{ч.ToString(null, CultureInfo.InvariantCulture)}</v></c>";
                // decimal gets the money style, while ЧислоXlsx and the other numeric types get
                // the plain one; dates become OLE Automation serial numbers with the date style,
                // DateOnly taken at midnight. Booleans are written as 1 or 0, and any other value
                // becomes escaped inline text formatted with the current culture.
                sb.Append(ячейки[к] switch
                {
                    null => "",
                    ЧислоXlsx ч => Число(ч.Значение, 0),
                    decimal д => Число(д, 2),
                    int or long or double or float => Число((IFormattable)ячейки[к]!, 0),
                    DateOnly д => Число(д.ToDateTime(TimeOnly.MinValue).ToOADate(), 4),
                    DateTime д => Число(д.ToOADate(), 4),
                    bool б => $"<c r=\"{адрес}\" s=\"{жирная}\" t=\"b\"><v>{(б ? 1 : 0)}</v></c>",
                    var т => $"<c r=\"{адрес}\" s=\"{жирная}\" t=\"inlineStr\"><is><t xml:space=\"preserve\">{Э(Convert.ToString(т, CultureInfo.CurrentCulture) ?? "")}</t></is></c>",
                });
            }
            sb.Append("</row>");
        }
        sb.Append("</sheetData>");
        return sb.Append("</worksheet>").ToString();
    }

    /// <summary>Экранирует текст для XML.</summary>
    private static string Э(string т) => System.Security.SecurityElement.Escape(т);
}
