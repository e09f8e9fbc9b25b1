using System.Text.Json;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Перенос настроек вида между базами файлом, не затрагивая деньги. Вид — это то, как пользователь
/// хочет <i>видеть</i>: состав реестра, плотность записей, закладка при открытии, кегль и прочее
/// из <c>интерфейс.*</c> и <c>главная.*</c>. Это не данные: в отличие от выгрузки базы их можно
/// спокойно назначать новой базе по умолчанию — ничего не пропадёт и не задвоится.
///
/// Отдельно стоит файл <b>умолчаний</b> (<see cref="ФайлУмолчаний"/>, рядом со списком баз).
///
/// Что в файл кладётся, решается по началу ключа: берётся то, что начинается с <see cref="Берём"/>,
/// кроме того, что начинается с <see cref="НеБерём"/> — счёт реестра, свёрнутые панели и разделы,
/// картинка цели, цели и виджеты своей базы.
/// </summary>
public static class ПереносНастроек
{
    public const string ИмяФайла = "настройки-вида.json";

    /// <summary>Начала ключей, которые переносятся.</summary>
    private static readonly string[] Берём = ["интерфейс.", "главная."];

    /// <summary>Начала ключей, которые не переносятся, хотя подходят под <see cref="Берём"/>.</summary>
    private static readonly string[] НеБерём =
    [
        "интерфейс.реестр.счёт",
        "интерфейс.панель.свёрнутые.",
        "интерфейс.раздел.свёрнутые.",
        "главная.цель.картинка.",
        "главная.цели",
        "главная.виджеты",
    ];

    /// <summary>
    /// A key must start with one of the taken prefixes and with none of the excluded ones;
    /// comparison is ordinal, so case and culture matter. For example, "интерфейс.реестр.счёт" is
    /// dropped even though it starts with "интерфейс.".
    /// </summary>
    public static bool Переносится(string ключ) =>
        Берём.Any(п => ключ.StartsWith(п, StringComparison.Ordinal))
        && !НеБерём.Any(п => ключ.StartsWith(п, StringComparison.Ordinal));

    /// <summary>Файл умолчаний: рядом со списком баз, общий на компьютер.</summary>
    public static string ФайлУмолчаний => СписокБаз.ГдеХранить(ИмяФайла);

    public static bool ЕстьУмолчания => File.Exists(ФайлУмолчаний);

    public static int СделатьУмолчанием(КонтекстБазы база) => Сохранить(база, ФайлУмолчаний);

    public static int ПрименитьУмолчания(КонтекстБазы база)
    {
        // A computer with no defaults file leaves the new database untouched and reports zero
        // settings applied.
        if (!ЕстьУмолчания) return 0;
        return Загрузить(база, ФайлУмолчаний);
    }

    /// <summary>Пишет настройки вида базы. Возвращает их число.</summary>
    public static int Сохранить(КонтекстБазы база, string путь)
    {
        // The rows are pulled to the client before filtering because the prefix check is a plain
        // C# method. A null value is written as an empty string, so after a round trip it comes
        // back as empty text rather than null.
        Dictionary<string, string> настройки = база.Настройки.AsEnumerable().Where(н => Переносится(н.Ключ))
                                                  .OrderBy(н => н.Ключ, StringComparer.Ordinal)
                                                  .ToDictionary(н => н.Ключ, н => н.Значение ?? string.Empty);

        Directory.CreateDirectory(Path.GetDirectoryName(путь)!);
        string json = JsonSerializer.Serialize(new Файл("Домашние финансы — настройки вида", 1, настройки),
                                               new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        // UTF-8 is written without a byte-order mark.
        File.WriteAllText(путь, json, new System.Text.UTF8Encoding(false));
        return настройки.Count;
    }

    /// <summary>Вносит в базу настройки файла: перезаписывает одноимённые, прочих не касается.</summary>
    public static int Загрузить(КонтекстБазы база, string путь)
    {
        string json = File.ReadAllText(путь);
        Файл разбор = JsonSerializer.Deserialize<Файл>(json)
                   ?? throw new InvalidDataException("Файл пуст или не читается как настройки.");
        // A JSON object that parses but has no settings field would otherwise look like an empty
        // file and silently change nothing.
        if (разбор.Настройки == null)
            throw new InvalidDataException("В файле нет настроек — это не файл настроек «Домашних финансов».");

        return Влить(база, разбор.Настройки);
    }

    /// <summary>Переносит вид из одной базы в другую прямо на месте.</summary>
    public static int Перенести(КонтекстБазы из, КонтекстБазы в)
    {
        // This reads from the source database only, so it does not track the source rows and
        // avoids marking them in that context.
        Dictionary<string, string> настройки = из.Настройки.AsNoTracking().AsEnumerable().Where(н => Переносится(н.Ключ))
                        .ToDictionary(н => н.Ключ, н => н.Значение ?? string.Empty);

        return Влить(в, настройки);
    }

    /// <summary>
    /// Keys not present in the file are left unchanged. The count includes values that were
    /// overwritten with the same text. All changes are saved in one SaveChanges call at the end.
    /// </summary>
    private static int Влить(КонтекстБазы база, Dictionary<string, string> настройки)
    {
        int внесено = 0;
        foreach ((string ключ, string значение) in настройки)
        {
            // Вдруг имя не проходит — молча не трогаем, а не пишем чужое.
            if (!Переносится(ключ)) continue;

            // The lookup runs against the database, not against rows added earlier in this loop.
            // That is fine because keys in the dictionary are already unique.
            CybeRio.Core.Сущности.Настройка? строка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
            if (строка == null)
            {
                база.Настройки.Add(new CybeRio.Core.Сущности.Настройка { Ключ = ключ, Значение = значение });
            }
            else
            {
                строка.Значение = значение;
            }
            внесено++;
        }
        база.SaveChanges();
        return внесено;
    }

    private sealed record Файл(string Что, int Версия, Dictionary<string, string> Настройки);
}
