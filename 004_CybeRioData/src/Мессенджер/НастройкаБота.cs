using System.Text.Json;
using CybeRio.Data.Открытие;
#nullable enable

namespace CybeRio.Data.Мессенджер;

/// <summary>Настройка бота базы: <c>бот/&lt;база&gt;.json</c>.
/// (Переменная окружения <see cref="КлючиБота.ПеременнаяКорня"/> переносит папку.)</summary>
public sealed partial record НастройкаБота(string Мессенджер, string Ключ, bool Включён, string? ИмяБота = null,
                                   string? Ссылка = null)
{
    /// <summary>
    /// This is the default mini-app id, used when a ВКонтакте setting has no ИдМини of its own.
    /// </summary>
    public const long МиниВКонтакте = 0;

    public long? ИдМини { get; init; }

    /// <summary>Идентификатор приложения ВК Мини: из настройки, а у бота ВКонтакте — заводской.</summary>
    public long? Мини => ИдМини ?? (Мессенджер == КлючиБота.ВКонтакте ? МиниВКонтакте : null);
}

/// <summary>Где лежат настройки ботов, в том числе когда сам бот живёт в отдельной папке (<c>CYBERIO_BOT_DIR</c>).
/// Мессенджер в файле не указан — он в имени: <c>&lt;база&gt;.json</c> для ВКонтакте,
/// <c>&lt;база&gt;.telegram.json</c> для Telegram.</summary>
public static class КлючиБота
{
    /// <summary>Переменная окружения, переносящая папку с настройками ботов.</summary>
    public const string ПеременнаяКорня = "CYBERIO_BOT_DIR";

    public const string ВКонтакте = "ВКонтакте";
    public const string Telegram = "Telegram";

    /// <summary>
    /// An empty variable counts as unset, and the folder "бот" in the profile is used instead.
    /// </summary>
    public static string Корень => Environment.GetEnvironmentVariable(ПеременнаяКорня)
        is { Length: > 0 } каталог ? каталог : Path.Combine(СписокБаз.ПапкаПрофиля(), "бот");

    // ВКонтакте оставляет прежний файл: по нему сделана миграция с настроек, вбитых в конфиг.
    private static string Расширение(string мессенджер) => мессенджер == Telegram ? ".telegram.json" : ".json";

    /// <summary>
    /// This reads only the ВКонтакте setting. Use ПрочитатьДля or Все for Telegram.
    /// </summary>
    public static НастройкаБота? Прочитать(string идБазы, string? корень = null) => ПрочитатьДля(идБазы, ВКонтакте, корень);

    /// <summary>Все настройки базы: по числу мессенджеров.</summary>
    public static IReadOnlyList<НастройкаБота> Все(string идБазы, string? корень = null) =>
        Мессенджеры.Select(м => ПрочитатьДля(идБазы, м, корень)).OfType<НастройкаБота>().ToList();

    /// <summary>Забыть настройку базы в этом мессенджере. Обработанные беседы при этом не трогаются.</summary>
    public static void Забыть(string идБазы, string мессенджер, string? корень = null)
    {
        // Deleting a missing file does not throw. A file that is busy is left in place silently.
        try { File.Delete(Файл(идБазы, корень, Расширение(мессенджер))); }
        catch (IOException) { }
    }

    public static НастройкаБота? ПрочитатьДля(string идБазы, string мессенджер, string? корень = null)
    {
        var файл = Файл(идБазы, корень, Расширение(мессенджер));
        try
        {
            // A missing file, malformed JSON or a read error all give null, the same as having no
            // setting. Other exceptions still propagate.
            return File.Exists(файл)
                ? JsonSerializer.Deserialize<НастройкаБота>(File.ReadAllText(файл), Вид)
                : null;
        }
        catch (Exception e) when (e is JsonException or IOException) { return null; }
    }

    private static readonly JsonSerializerOptions Вид = new()
    {
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true,
    };

    /// <summary>Мессенджеры, для которых у базы может быть настройка бота.</summary>
    public static IReadOnlyList<string> Мессенджеры { get; } = [ВКонтакте, Telegram];

    /// <summary>Обработанные беседы базы по мессенджеру. У каждого свой, чтобы заявка Telegram не лишала
    /// вопроса бота ВКонтакте.</summary>
    public static string КлючОбработанных(string идБазы, string мессенджер) => мессенджер == Telegram
        ? идБазы + ".telegram" : идБазы;

    /// <summary>Файл метки бота ВКонтакте.</summary>
    public static string ФайлМетки(string идБазы, string? корень = null) => Файл(идБазы, корень, ".метка");

    public static void Записать(string идБазы, НастройкаБота? настройка, string? корень = null)
    {
        // A null setting has no messenger, so it falls back to the ВКонтакте file name. Записать
        // with null therefore deletes only the ВКонтакте file, never the Telegram one.
        var файл = Файл(идБазы, корень, Расширение(настройка?.Мессенджер ?? ВКонтакте));
        if (настройка != null)
        {
            // Под новым ключом «Обработано» начинается с чистого листа: вопросы, уже заданные, могли
            // завести собеседники другого бота. Та же настройка (включение переключателем) ключ не меняет.
            var прежняя = ПрочитатьДля(идБазы, настройка.Мессенджер, корень);
            // On the first write there is no previous setting, so any existing processed list
            // survives. Only a real key change clears it.
            if (прежняя != null && прежняя.Ключ != настройка.Ключ)
            {
                // The name goes through КлючОбработанных, so a Telegram key change clears only
                // "<база>.telegram.обработано" and leaves the ВКонтакте list alone.
                try { File.Delete(Файл(КлючОбработанных(идБазы, настройка.Мессенджер), корень, ".обработано")); }
                catch (IOException) { }
                // Only the ВКонтакте bot has a label file, so the label is dropped only when its
                // key changes.
                if (настройка.Мессенджер == ВКонтакте)
                {
                    try { File.Delete(ФайлМетки(идБазы, корень)); }
                    catch (IOException) { }
                }
            }
        }
        if (настройка == null)
        {
            try { File.Delete(файл); }
            catch (IOException) { }
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(файл)!);
        // Писать сразу в файл нельзя: бот может прочитать недописанное. Пишем рядом
        // и переносим: перенос заменяет файл целиком.
        var черновик = файл + ".tmp";
        // UTF-8 is written without a BOM. Relaxed escaping keeps Cyrillic readable in the file.
        File.WriteAllText(черновик, JsonSerializer.Serialize(настройка, Вид), new System.Text.UTF8Encoding(false));
        // Overwriting is allowed, so an existing setting is replaced by the finished draft in one
        // step.
        File.Move(черновик, файл, true);
    }

    // Сколько последних обработанных бесед помнить; более старые отбрасываются.
    private const int Помнить = 1000;

    /// <summary>Уже обработанные ботом беседы. Список переживает перезапуск,
    /// и одна и та же беседа не обрастает ответами.</summary>
    public static HashSet<string> Обработано(string идБазы, string? корень = null)
    {
        var файл = Файл(идБазы, корень, ".обработано");
        // Blank lines are skipped, so a trailing newline never adds an empty conversation number.
        try { return File.Exists(файл) ? [.. File.ReadAllLines(файл).Where(с => с.Length > 0)] : []; }
        catch (IOException) { return []; }
    }

    public static void ЗапомнитьОбработанное(string идБазы, string номер, string? корень = null)
    {
        var файл = Файл(идБазы, корень, ".обработано");
        Directory.CreateDirectory(Path.GetDirectoryName(файл)!);
        var все = File.Exists(файл) ? File.ReadAllLines(файл).Where(с => с.Length > 0).ToList() : [];
        все.Add(номер);
        // Only the newest Помнить entries are kept. With 1001 lines after Add, Skip(1) drops the
        // oldest; with 10 lines, Skip(0) keeps them all.
        File.WriteAllLines(файл, все.Skip(Math.Max(0, все.Count - Помнить)));
    }

    private static string Файл(string идБазы, string? корень, string расширение)
    {
        var плохие = Path.GetInvalidFileNameChars();
        // Invalid file name characters become '_', so two base ids that differ only in such
        // characters share the same files.
        var безопасный = new string(идБазы.Select(з => плохие.Contains(з) ? '_' : з).ToArray());
        return Path.Combine(корень ?? Корень, безопасный + расширение);
    }
}
