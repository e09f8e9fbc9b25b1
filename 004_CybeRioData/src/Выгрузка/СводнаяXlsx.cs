using System.Text;

namespace CybeRio.Data.Выгрузка;

/// <summary>
/// Книга XLSX со сводной таблицей.  Для сводной в OOXML нужны определение кэша исходных данных, записи кэша и определение
/// самой сводной таблицы.  Кэш помечен к обновлению при открытии, так что Excel заново агрегирует значения по листу данных.
/// </summary>
public sealed class СводнаяXlsx
{
	/// <summary>Поле исходных данных.  Строковые поля в записях кэша ссылаются на список своих различных значений,
	/// числовые хранятся как есть, а в определении кэша для них указываются минимум и максимум.</summary>
	public sealed record Поле(string Имя, bool Строковое, List<object> Значения);

	/// <summary>Имя листа исходных данных — на него сводная ссылается из своего кэша.</summary>
	public string ИмяЛистаДанных { get; init; } = "Данные";

	/// <summary>Имя листа со сводной таблицей.</summary>
	public string ИмяЛистаСводной { get; init; } = "Сводная";

	/// <summary>Поля исходных данных.</summary>
	public List<Поле> Поля { get; } = new();

	/// <summary>Индексы полей в строках сводной.</summary>
	public List<int> Строки { get; } = new();

	/// <summary>Индексы полей в значениях сводной.</summary>
	public List<int> Значения { get; } = new();

	/// <summary>Индексы полей в фильтрах сводной.</summary>
	public List<int> Фильтры { get; } = new();

	/// <summary>Количество записей в исходных данных.</summary>
	public int Записей => Поля.Count == 0 ? 0 : Поля[0].Значения.Count;

	/// <summary>Заносит лист исходных данных — так, чтобы он оказался тем же, по чему построен кэш сводной.</summary>
	public void ЗаполнитьЛистДанных(КнигаXlsx.Лист лист)
	{
		// The header row comes first because the cache range begins at A1 and takes field names
		// from it.
		лист.Строка(true, Поля.Select(п => п.Имя).ToArray());
		for (int i = 0; i < Записей; i++)
			лист.Строка(Поля.Select(п => п.Значения[i]).ToArray());
	}

	/// <summary>Ссылка на исходные данные в кэше сводной — включая строку заголовков, по которой Excel и называет поля.</summary>
	internal string Диапазон()
	{
		// The range starts at A1 so it includes the header row that ЗаполнитьЛистДанных writes
		// before the records.
		string последний = КнигаXlsx.Лист.Адрес(Поля.Count - 1, Записей);
		return "A1:" + последний;
	}

	/// <summary>Различные значения строковых полей, упорядоченные по текущей культуре; для числовых полей — пустые списки.</summary>
	private List<string>[] Общие() => Поля.Select(п => !п.Строковое
			? new List<string>()
			: п.Значения.Select(з => з?.ToString() ?? string.Empty).Distinct().OrderBy(з => з, StringComparer.CurrentCulture).ToList()).ToArray();

	/// <summary>Определение кэша сводной: описания полей данных.</summary>
	internal string ОпределениеКэша(int своднаяId)
	{
		var общие = Общие();
		var sb = new StringBuilder();
		sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
		sb.Append("<pivotCacheDefinition xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" "
				+ $"xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" r:id=\"rId1\" "
				+ $"refreshOnLoad=\"1\" refreshedBy=\"Домашние финансы\" refreshedVersion=\"6\" minRefreshableVersion=\"3\" "
				+ $"recordCount=\"{Записей}\" createdVersion=\"6\">");
		// The sheet name is escaped because it sits inside an XML attribute.
		sb.Append($"<cacheSource type=\"worksheet\"><worksheetSource ref=\"{Диапазон()}\" sheet=\"{Э(ИмяЛистаДанных)}\"/></cacheSource>");
		sb.Append($"<cacheFields count=\"{Поля.Count}\">");
		for (int i = 0; i < Поля.Count; i++)
		{
			Поле п = Поля[i];
			sb.Append($"<cacheField name=\"{Э(п.Имя)}\" numFmtId=\"0\">");
			if (п.Строковое)
			{
				// Numeric fields get no item list; only their bounds are written in the else
				// branch.
				sb.Append($"<sharedItems count=\"{общие[i].Count}\">");
				foreach (string з in общие[i])
					sb.Append($"<s v=\"{Э(з)}\"/>");
				sb.Append("</sharedItems>");
			}
			else
			{
				// Минимум, максимум и целочисленность должны совпадать с тем, что в данных.
				var числа = п.Значения.Select(з => Convert.ToDecimal(з ?? 0m, System.Globalization.CultureInfo.InvariantCulture)).ToList();
				// An empty numeric field reports 0 for both minimum and maximum, since Min and Max
				// would throw on an empty list.
				decimal мин = числа.Count == 0 ? 0 : числа.Min();
				decimal макс = числа.Count == 0 ? 0 : числа.Max();
				// An empty list passes All, so an empty numeric field is marked as integer, with
				// min and max both 0.
				bool целые = числа.All(ч => ч == Math.Truncate(ч));
				sb.Append("<sharedItems containsSemiMixedTypes=\"0\" containsString=\"0\" containsNumber=\"1\""
						+ $"{(целые ? " containsInteger=\"1\"" : "")} minValue=\"{Ч(мин)}\" maxValue=\"{Ч(макс)}\"/>");
			}
			sb.Append("</cacheField>");
		}
		sb.Append("</cacheFields></pivotCacheDefinition>");
		return sb.ToString();
	}

	/// <summary>Записи кэша сводной: по записи на строку исходных данных.  Строковые поля ссылаются на общие значения
	/// кэша по номеру, числовые хранятся как есть.</summary>
	internal string ЗаписиКэша()
	{
		// Each string field's index must come from the same culture-sorted distinct list that
		// ОпределениеКэша writes as sharedItems, so the value x points at the right <s> entry. A
		// null value maps to the empty string in both places.
		var общие = Общие().Select(о => о.Select((з, i) => (з, i)).ToDictionary(х => х.з, х => х.i)).ToArray();
		var sb = new StringBuilder();
		sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
		sb.Append($"<pivotCacheRecords xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" "
				+ $"xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" count=\"{Записей}\">");
		for (int i = 0; i < Записей; i++)
		{
			sb.Append("<r>");
			for (int п = 0; п < Поля.Count; п++)
			{
				// Every field must hold at least Записей values. The record count is taken from
				// the first field only, so a shorter field throws here.
				object? значение = Поля[п].Значения[i];
				if (Поля[п].Строковое)
					sb.Append($"<x v=\"{общие[п][значение?.ToString() ?? string.Empty]}\"/>");
				else
					sb.Append($"<n v=\"{Ч(Convert.ToDecimal(значение ?? 0m, System.Globalization.CultureInfo.InvariantCulture))}\"/>");
			}
			sb.Append("</r>");
		}
		sb.Append("</pivotCacheRecords>");
		return sb.ToString();
	}

	/// <summary>Определение самой сводной таблицы: раскладка полей по строкам, значениям и фильтрам.</summary>
	internal string ОпределениеСводной(int cacheId)
	{
		var общие = Общие();
		var sb = new StringBuilder();
		int фильтров = Фильтры.Count;
		// With two filters, the filters take rows 1–2, row 3 stays empty, and the pivot header
		// starts at row 4.
		int строкаЗаголовка = фильтров + 2; // над таблицей — строки фильтров и пустая строка
		sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
		sb.Append($"<pivotTableDefinition xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" name=\"Сводная\" "
				+ $"cacheId=\"{cacheId}\" applyNumberFormats=\"0\" applyBorderFormats=\"0\" applyFontFormats=\"0\" applyPatternFormats=\"0\" "
				+ $"applyAlignmentFormats=\"0\" applyWidthHeightFormats=\"1\" dataCaption=\"Значения\" updatedVersion=\"6\" "
				+ $"minRefreshableVersion=\"3\" useAutoFormatting=\"1\" itemPrintTitles=\"1\" createdVersion=\"6\" "
				+ $"indent=\"0\" outline=\"1\" outlineData=\"1\" multipleFieldFilters=\"0\">");
		sb.Append($"<location ref=\"A{строкаЗаголовка}:{КнигаXlsx.Лист.Адрес(Значения.Count, строкаЗаголовка + 1)}\" firstHeaderRow=\"1\" "
				+ $"firstDataRow=\"2\" firstDataCol=\"1\" rowPageCount=\"{фильтров}\" colPageCount=\"1\"/>");
		sb.Append($"<pivotFields count=\"{Поля.Count}\">");
		for (int i = 0; i < Поля.Count; i++)
		{
			// A field listed in both Строки and Фильтры goes on the row axis. Only its
			// multipleItemSelectionAllowed flag reflects the filter.
			bool вСтроках = Строки.Contains(i), вФильтрах = Фильтры.Contains(i), вЗначениях = Значения.Contains(i);
			if (вСтроках || вФильтрах)
			{
				sb.Append($"<pivotField axis=\"{(вСтроках ? "axisRow" : "axisPage")}\" showAll=\"0\""
						+ $"{(вФильтрах ? " multipleItemSelectionAllowed=\"1\"" : "")}>");
				// The count covers one item per distinct value plus the trailing default subtotal
				// item.
				sb.Append($"<items count=\"{общие[i].Count + 1}\">");
				for (int п = 0; п < общие[i].Count; п++) sb.Append($"<item x=\"{п}\"/>");
				sb.Append("<item t=\"default\"/></items></pivotField>");
			}
			else if (вЗначениях)
			{
				// A value field stays off every axis and is marked only as a data field, which
				// dataFields then references by index.
				sb.Append("<pivotField dataField=\"1\" showAll=\"0\"/>");
			}
			else
			{
				sb.Append("<pivotField showAll=\"0\"/>");
			}
		}
		sb.Append("</pivotFields>");
		sb.Append($"<rowFields count=\"{Строки.Count}\">");
		foreach (int п in Строки) sb.Append($"<field x=\"{п}\"/>");
		sb.Append("</rowFields>");
		// Only the grand total row is listed; refreshOnLoad makes Excel rebuild the row items when
		// the file is opened.
		sb.Append("<rowItems count=\"1\"><i t=\"grand\"><x/></i></rowItems>");
		// Field index -2 is the virtual Values field, so several data fields are laid out side by
		// side as columns.
		sb.Append("<colFields count=\"1\"><field x=\"-2\"/></colFields>");
		sb.Append($"<colItems count=\"{Значения.Count}\">");
		// The first column item leaves out i and v because both default to 0. Later items carry
		// the index of their data field.
		for (int п = 0; п < Значения.Count; п++) sb.Append(п == 0 ? "<i><x/></i>" : $"<i i=\"{п}\"><x v=\"{п}\"/></i>");
		sb.Append("</colItems>");
		if (Фильтры.Count > 0)
		{
			sb.Append($"<pageFields count=\"{Фильтры.Count}\">");
			foreach (int п in Фильтры) sb.Append($"<pageField fld=\"{п}\" hier=\"-1\"/>");
			sb.Append("</pageFields>");
		}
		sb.Append($"<dataFields count=\"{Значения.Count}\">");
		foreach (int п in Значения)
			sb.Append($"<dataField name=\"{Э(Поля[п].Имя)}\" fld=\"{п}\" baseField=\"0\" baseItem=\"0\" numFmtId=\"4\"/>");
		sb.Append("</dataFields>");
		sb.Append("<pivotTableStyleInfo name=\"PivotStyleLight16\" showRowHeaders=\"1\" showColHeaders=\"1\" showRowStripes=\"0\" showColStripes=\"0\" showLastColumn=\"1\"/>");
		sb.Append("</pivotTableDefinition>");
		return sb.ToString();
	}

	/// <summary>
	/// Invariant culture keeps a dot as the decimal separator whatever the current culture is.
	/// </summary>
	private static string Ч(decimal ч) => ч.ToString(System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>Экранирует текст для XML.</summary>
	private static string Э(string т)
	{
		var sb = new StringBuilder(т.Length);
		foreach (char с in т)
			sb.Append(с switch { '&' => "&amp;", '<' => "&lt;", '>' => "&gt;", '"' => "&quot;", _ => с.ToString() });
		return sb.ToString();
	}
}
