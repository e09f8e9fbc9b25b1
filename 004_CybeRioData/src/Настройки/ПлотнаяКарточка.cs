using CybeRio.Data.Открытие;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Плотная карточка панелей — выбор помнят <i>между базами</i>, своим на каждом устройстве.
/// Файл — рядом со списком баз (<see cref="СписокБаз.ГдеХранить"/>), не в базе: настройки базы
/// переносятся между машинами (<see cref="ПереносНастроек"/>), а локальный выбор не
/// должен переноситься.
/// </summary>
public static class ПлотнаяКарточка
{
    private const string ИмяФайла = "плотная-карточка.json";

    /// <summary>Записанное, или <c>null</c> — на этом устройстве ещё не выбирали.</summary>
    public static bool? Прочитать()
    {
        // Any read error, such as missing access or a broken path, is treated as "not chosen yet"
        // instead of being thrown to the caller.
        try
        {
            string путь = СписокБаз.ГдеХранить(ИмяФайла);
            if (!File.Exists(путь)) return null;
            // The value is accepted with or without JSON quotes and also as Russian or numeric
            // words. Anything else means "not chosen".
            return File.ReadAllText(путь).Trim().Trim('"') switch
            {
                "true" or "да" or "1" => true,
                "false" or "нет" or "0" => false,
                _ => null,
            };
        }
        catch { return null; }
    }

    /// <summary>Выбранное, иначе обычная карточка.</summary>
    public static bool Включена => Прочитать() ?? false;

    public static void Записать(bool включена)
    {
        // Failing to save only loses a local display preference, so errors are swallowed.
        try
        {
            string путь = СписокБаз.ГдеХранить(ИмяФайла);
            Directory.CreateDirectory(Path.GetDirectoryName(путь)!);
            File.WriteAllText(путь, включена ? "true" : "false");
        }
        catch { }
    }

    /// <summary>
    /// Для новой базы: если на устройстве ещё ничего не выбирали, включает плотную карточку.
    /// Уже сделанный выбор не трогает.
    /// </summary>
    public static void ДляНовойБазы()
    {
        // An unreadable file also returns null, so in that case this writes true over whatever is
        // there.
        if (Прочитать() == null) Записать(true);
    }
}
