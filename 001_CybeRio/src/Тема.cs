/*
 * Loads the game's theme from JSON. The text is first parsed as a node tree, with comments and
 * trailing commas allowed, and every "_" property is removed at any depth. The tree is then
 * re-serialized and bound by the Russian property names. Подготовить fills the JSON-ignored
 * reverse tables, so a Тема must come through ИзJson before those tables are read. Lookups of role
 * words, item ids and message templates fall back to the key they were given.
 */
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

// Тема — слова ролей, предметы, сообщения, поздравления и цвета игры.
// В комнате лежат только id, имя берётся из темы при рисовании.
public sealed class Тема
{
   public static readonly string[] ВсеРоли =
      { "Я", "Стоп", "Груз", "Победа", "Топь", "Провал", "Пост", "Допуск", "Мотор", "Прицеп", "Лёд" };

   /// <summary>
   /// Maps a direction letter to a grid step with y growing downwards, so 'U' is (0, -1).
   /// </summary>
   public static readonly IReadOnlyDictionary<char, (int dx, int dy)> Курсы =
      new Dictionary<char, (int, int)> { ['R'] = (1, 0), ['L'] = (-1, 0), ['U'] = (0, -1), ['D'] = (0, 1) };
   private static readonly JsonSerializerOptions Параметры = new()
   {
      ReadCommentHandling = JsonCommentHandling.Skip,
      AllowTrailingCommas = true
   };

   [JsonPropertyName("название")]
   public string Название { get; set; } = "";
   [JsonPropertyName("ключХранения")]
   public string КлючХранения { get; set; } = "";
   [JsonPropertyName("поле")]
   public РазмерПоля Поле { get; set; } = new();
   [JsonPropertyName("служебные")]
   public Служебные Служебные { get; set; } = new();
   [JsonPropertyName("роли")]
   public Dictionary<string, string> Роли { get; set; } = new();
   [JsonPropertyName("предметы")]
   public Dictionary<string, ОписаниеПредмета> Предметы { get; set; } = new();
   [JsonPropertyName("этажи")]
   public List<Этаж> Этажи { get; set; } = new();
   [JsonPropertyName("сообщения")]
   public Dictionary<string, string> Сообщения { get; set; } = new();
   [JsonPropertyName("поздравления")]
   public List<Поздравление> Поздравления { get; set; } = new();
   [JsonPropertyName("цвета")]
   public Dictionary<string, Dictionary<string, string>> Цвета { get; set; } = new();
   [JsonPropertyName("кот")]
   public ОписаниеКота Кот { get; set; } = new();
   [JsonPropertyName("рисунки")]
   public Dictionary<string, Рисунок> Рисунки { get; set; } = new();

   /// <summary>
   /// These reverse tables are not read from JSON and stay empty until Подготовить runs.
   /// </summary>
   [JsonIgnore]
   public Dictionary<string, string> СловоПредмет { get; } = new();
   [JsonIgnore]
   public Dictionary<string, string> СловоРоль { get; } = new();
   [JsonIgnore]
   public Dictionary<char, string> БукваПредмет { get; } = new();
   [JsonIgnore]
   public HashSet<string> Стены { get; } = new();

   /// <summary>
   /// Falls back to the role key itself, so a role with no word in the theme is shown by its key.
   /// </summary>
   public string Слово(string роль) =>
      Роли.TryGetValue(роль, out var w) ? w : роль;

   // Идентификатор предмета по имени; без описания — само имя
   public string Кого(string имя) =>
      Предметы.TryGetValue(имя, out var п) && п.Кого is { } к ? к : имя;

   /// <summary>
   /// A missing template leaves the key itself as the text, and only placeholders whose argument is
   /// non-null are replaced; {Слово} gets the word with its first letter upper-cased, so "кот"
   /// becomes "Кот".
   /// </summary>
   public string Сообщение(string ключ, string кого = null, string правило = null, string слово = null)
   {
      string т = Сообщения.TryGetValue(ключ, out var v) ? v : ключ;
      if (кого is not null) т = т.Replace("{кого}", кого);
      if (правило is not null) т = т.Replace("{правило}", правило);
      if (слово is not null) т = т.Replace("{слово}", слово).Replace("{Слово}",
         char.ToUpper(слово[0]) + слово[1..]);
      return т;
   }

   public string Поздравление(int звёзд, int всего)
   {
      // A house with no stars to earn counts as fraction 0, which avoids dividing by zero.
      double доля = всего == 0 ? 0 : (double)звёзд / всего;
      // Picks the greeting with the largest threshold the fraction reaches, with 1e-9 slack for
      // rounding: for thresholds 1, 0.5 and 0, 3 of 6 stars gives 0.5 and selects the 0.5
      // greeting; with none reached the greeting is empty and Trim drops the trailing space.
      string кого = Поздравления.OrderByDescending(p => p.Доля)
         .FirstOrDefault(p => доля >= p.Доля - 1e-9)?.Текст ?? "";
      return (Сообщение("домПройден")
         .Replace("{звёзд}", звёзд.ToString()).Replace("{всего}", всего.ToString()) + " " + кого).Trim();
   }

   // Обратные таблицы: слово → предмет, буква → предмет, слово → роль
   internal void Подготовить()
   {
      // When two items share a word or letter, the one enumerated last wins; calling this again
      // rewrites the same entries.
      foreach (var (кого, п) in Предметы)
      {
         СловоПредмет[п.Слово] = кого;
         foreach (char б in п.Буква) БукваПредмет[б] = кого;
         if (п.Стена) Стены.Add(кого);
      }
      foreach (var (кого, слово) in Роли) СловоРоль[слово] = кого;
   }

   public static Тема ИзJson(string json)
   {
      // JSON that is literally null deserializes to null and is reported as an empty theme file.
      var тема = JsonSerializer.Deserialize<Тема>(БезЗаметок(json), Параметры)
         ?? throw new InvalidDataException("тема.json пуст");
      тема.Подготовить();
      return тема;
   }

   // Служебные комментарии-строки "_" выбрасываются
   internal static string БезЗаметок(string json)
   {
      var узлы = JsonNode.Parse(json, null, new JsonDocumentOptions
      {
         CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true
      });
      ОбрезатьЗаметки(узлы);
      return узлы?.ToJsonString() ?? "null";
   }

   internal static void ОбрезатьЗаметки(JsonNode n)
   {
      switch (n)
      {
         case JsonObject o:
            o.Remove("_");
            // Recurses into the values through a copy of the property list; scalars and nulls
            // match no case and are left as they are.
            foreach (var (_, b) in o.ToList()) ОбрезатьЗаметки(b);
            break;
         case JsonArray a:
            foreach (var b in a) ОбрезатьЗаметки(b);
            break;
      }
   }

   // Встроенные тема и уровни — ресурсы сборки
   public static Тема Встроенная() => ИзJson(Ресурс("тема.json"));

   public static List<Уровень> ВстроенныеУровни() =>
      Уровень.СписокИзJson(Ресурс("уровни.json"));

   internal static string Ресурс(string имя)
   {
      // The resource name must match exactly, and a missing one raises FileNotFoundException
      // naming it.
      using var поток = Assembly.GetExecutingAssembly().GetManifestResourceStream(имя)
         ?? throw new FileNotFoundException("нет ресурса " + имя);
      using var чтец = new StreamReader(поток);
      return чтец.ReadToEnd();
   }
}

public sealed class РазмерПоля
{
   /// <summary>
   /// The 11 by 9 defaults stay in place when the theme omits these fields.
   /// </summary>
   [JsonPropertyName("ширина")]
   public int Ширина { get; set; } = 11;
   [JsonPropertyName("высота")]
   public int Высота { get; set; } = 9;
}

// Служебные слова и связки правил
public sealed class Служебные
{
   [JsonPropertyName("связка")]
   public string Связка { get; set; } = "—";
   [JsonPropertyName("не")]
   public string Не { get; set; } = "не";
   [JsonPropertyName("и")]
   public string И { get; set; } = "и";
}
