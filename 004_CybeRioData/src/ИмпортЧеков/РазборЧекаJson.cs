/*
 * Turns the text of a JSON receipt into a list of parsed receipt records. Разобрать parses the
 * text. Найти walks the whole tree and collects each object that has both an "items" array and a
 * "totalSum" field. Чек then maps each such object to a record through the small readers Текст,
 * Число, Дробное, ДатаВремя and МераПозиции. Text that is not valid JSON, or that holds no
 * receipt, yields one record of unclear kind that carries the reason.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Разбор чека, присланного приложением: JSON, уже готовый к учёту. Разбирать строку чека не нужно.</summary>
public static class РазборЧекаJson
{
    public static bool ПохожНаJson(string путь) => Path.GetExtension(путь).Equals(".json", StringComparison.OrdinalIgnoreCase);

    public static List<РазобранныйЧек> Разобрать(string текстJson, string файл = "")
    {
        JsonNode? корень;
        try { корень = JsonNode.Parse(текстJson); }
        catch (Exception ex) { return [Пустой(файл, $"Файл не прочитался как JSON: {ex.Message}")]; }

        var чеки = new List<JsonObject>();
        Найти(корень, чеки);

        var результат = new List<РазобранныйЧек>();
        foreach (var ч in чеки) результат.Add(Чек(ч, файл));
        // The caller always gets at least one element: an empty remark marks text in which no
        // receipt was found.
        return результат.Count > 0 ? результат : [Пустой(файл, "")];
    }

    /// <summary>Чек узнаётся по паре полей, которая не бывает где-то ещё: позиции и итог.</summary>
    private static void Найти(JsonNode? узел, List<JsonObject> чеки)
    {
        if (узел is JsonObject объект)
        {
            if (объект["items"] is JsonArray && объект["totalSum"] is not null)
            {
                чеки.Add(объект);
                // Once an object matches, its children are not searched, so receipts nested inside
                // a receipt are not collected.
                return;
            }
            foreach (var (_, потомок) in объект) Найти(потомок, чеки);
        }
        else if (узел is JsonArray массив)
        {
            foreach (var потомок in массив) Найти(потомок, чеки);
        }
    }

    private static РазобранныйЧек Чек(JsonObject ч, string файл)
    {
        var позиции = new List<ПозицияЧека>();
        var проверки = new List<string>();
        var про = new List<string>();

        // The null-forgiving cast relies on Найти admitting only objects whose "items" is a
        // JsonArray.
        foreach (var узел in (ч["items"] as JsonArray)!)
        {
            if (узел is not JsonObject поз) continue;
            var название = Текст(поз["name"]);
            var цена = Число(поз["price"]);
            var количество = Дробное(поз["quantity"]);
            var сумма = Число(поз["sum"]);
            // Only entries with neither a name nor a sum are dropped; an unnamed entry with a
            // nonzero sum is kept under a placeholder title.
            if (название.Length == 0 && сумма == 0) continue;
            позиции.Add(new ПозицияЧека(название.Length > 0 ? название : "(без названия)", цена, количество, сумма)
            {
                Мера = МераПозиции(поз)
            });
        }

        var итог = Число(ч["totalSum"]);
        var суммаПозиций = позиции.Sum(п => п.Сумма);
        // The comparison is exact on whole kopecks: items of 5000 and 2500 against a totalSum of
        // 7500 match.
        проверки.Add(суммаПозиций == итог
            ? "Сумма позиций сошлась с итогом чека."
            : $"Сумма позиций не сошлась с итогом чека: {суммаПозиций} против {итог} (в копейках).");

        var (дата, время) = ДатаВремя(ч["dateTime"]);
        if (дата is null) про.Add("В чеке не разобралась дата.");

        // A missing or unknown operationType reads as 0 or another value and falls through to
        // Приход.
        var вид = (int)Число(ч["operationType"]) switch
        {
            1 => ВидЧека.Приход,
            2 => ВидЧека.ВозвратПрихода,
            3 => ВидЧека.Расход,
            4 => ВидЧека.ВозвратРасхода,
            _ => ВидЧека.Приход
        };

        var чек = new РазобранныйЧек(
            вид,
            Текст(ч["user"]),
            Текст(ч["userInn"]).Trim(),
            дата, время, итог, позиции, проверки, про)
        {
            Наличными = Число(ч["cashTotalSum"]),
            Безналичными = Число(ч["ecashTotalSum"]),
            Предоплатой = Число(ч["prepaidSum"]),
            Бонусами = Число(ч["provisionSum"]),
            Фн = Текст(ч["fiscalDriveNumber"]),
            Фд = Текст(ч["fiscalDocumentNumber"]),
            Фп = Текст(ч["fiscalSign"]),
            МестоРасчётов = Текст(ч["retailPlace"]),
            АдресРасчётов = Текст(ч["retailPlaceAddress"]) is { Length: > 0 } адрес ? адрес : Текст(ч["address"]),
            Файл = файл
        };
        return чек;
    }

    private static (DateOnly? Дата, string Время) ДатаВремя(JsonNode? узел)
    {
        if (узел is null) return (null, string.Empty);

        // Чек приходит двумя способами: готовой строкой или секундами от эпохи.
        if (узел.GetValueKind() == JsonValueKind.Number)
        {
            // A numeric value is treated as Unix seconds and read in UTC, not local time.
            var момент = DateTimeOffset.FromUnixTimeSeconds(Число(узел)).UtcDateTime;
            return (DateOnly.FromDateTime(момент), момент.ToString("HH:mm"));
        }
        // The text is parsed with the invariant culture; on failure the date stays null, and Чек
        // records that in its remarks.
        return DateTime.TryParse(узел.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            ? (DateOnly.FromDateTime(t), t.ToString("HH:mm"))
            : (null, string.Empty);
    }

    private static string МераПозиции(JsonObject поз)
    {
        // A text unit wins over the numeric code; a trailing dot is removed, so "шт." becomes
        // "шт".
        var слово = Текст(поз["unit"]).Trim().TrimEnd('.');
        if (слово.Length > 0) return слово;
        // Число returns 0 for a missing field too, so code 0 means pieces only when the field is
        // actually present; unknown codes give an empty unit.
        return (int)Число(поз["measurementUnit"]) switch
        {
            0 when поз["measurementUnit"] is not null => "шт",
            10 => "г",
            11 => "кг",
            12 => "т",
            20 => "см",
            21 => "дм",
            22 => "м",
            32 => "м²",
            40 => "мл",
            41 => "л",
            42 => "м³",
            50 => "кВт·ч",
            71 => "ч",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Non-string values come back as raw JSON text, so a numeric fiscalDocumentNumber of 123
    /// becomes "123".
    /// </summary>
    private static string Текст(JsonNode? узел)
        => узел is null ? string.Empty : узел.GetValueKind() == JsonValueKind.String
            ? узел.GetValue<string>().Trim()
            : узел.ToJsonString().Trim('"');

    /// <summary>
    /// Strings must hold a whole integer ("12.5" gives 0), while numbers are rounded with banker's
    /// rounding, so 2.5 becomes 2.
    /// </summary>
    private static long Число(JsonNode? узел)
    {
        if (узел is null) return 0;
        return узел.GetValueKind() == JsonValueKind.String
            ? long.TryParse(узел.GetValue<string>(), out var к) ? к : 0
            : узел.GetValueKind() == JsonValueKind.Number ? (long)Math.Round(узел.GetValue<decimal>()) : 0;
    }

    /// <summary>
    /// Commas are replaced with dots, so "1,5" reads as 1.5; unparsable text gives 0.
    /// </summary>
    private static decimal Дробное(JsonNode? узел)
    {
        if (узел is null) return 0m;
        return узел.GetValueKind() == JsonValueKind.String
            ? decimal.TryParse(узел.GetValue<string>().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var д) ? д : 0m
            : узел.GetValueKind() == JsonValueKind.Number ? узел.GetValue<decimal>() : 0m;
    }

    /// <summary>
    /// The record has kind Непонятно, a zero total and no items or checks, and the remark is its
    /// only note.
    /// </summary>
    private static РазобранныйЧек Пустой(string файл, string замечание)
        => new(ВидЧека.Непонятно, string.Empty, string.Empty, null, string.Empty, 0,
            Array.Empty<ПозицияЧека>(), Array.Empty<string>(), [замечание]) { Файл = файл };
}
