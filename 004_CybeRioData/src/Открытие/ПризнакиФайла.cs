using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

namespace CybeRio.Data.Открытие;

/// <summary>
/// Признаки файла <c>.дф</c> внутри самого SQLite. Расширение имя файла не делает.
/// </summary>
/// <remarks>
/// <para>Файл опознаётся по <c>PRAGMA application_id</c>, версия схемы хранится в
/// <c>PRAGMA user_version</c>, прочее — в таблице Мета.</para>
/// </remarks>
public static class ПризнакиФайла
{
    /// <summary>Расширение базы.</summary>
    public const string Расширение = ".дф";

    /// <summary>Запасное расширение латиницей.</summary>
    public const string РасширениеЗапасное = ".hfin";

    /// <summary>Своё application_id — «HOMF».</summary>
    public const int КодПриложения = 0x484F4D46;

    /// <summary>Сквозная версия схемы.</summary>
    public const int ВерсияСхемы = 55;

    /// <summary>Ключи таблицы Мета — явные, короткие, через наш код.</summary>
    public const string КлючВерсииСхемы = "ВерсияСхемы";
    public const string КлючИдентификатораБазы = "ИдентификаторБазы";
    public const string КлючБазовойЕдиницы = "БазоваяЕдиница";
    public const string КлючЭтоДемо = "ЭтоДемо";
    public const string КлючЧистоеЗакрытие = "ЧистоеЗакрытие";   // признак чистого закрытия
    public const string КлючИмениБазы = "ИмяБазы";

    /// <summary>Короткий отпечаток файла для сверки глазами.</summary>
    /// <remarks>
    /// <para>Это зрительная проверка, а не защита: первые восемь шестнадцатеричных знаков SHA-256.</para>
    /// </remarks>
    /// <returns>Две группы по четыре шестнадцатеричных знака через пробел.</returns>
    public static string Отпечаток(string путь)
    {
        using var поток = File.OpenRead(путь);
        string hex = Convert.ToHexString(SHA256.HashData(поток));
        return hex[..4] + " " + hex[4..8];
    }

    /// <summary>Содержит ли имя расширение нашего формата — до любых операций с байтами.</summary>
    public static bool РасширениеНаше(string путь)
    {
        string рас = Path.GetExtension(путь);
        return рас.Equals(Расширение, StringComparison.OrdinalIgnoreCase)
            || рас.Equals(РасширениеЗапасное, StringComparison.OrdinalIgnoreCase);
    }

    // ---- SQLite: application_id, user_version, наличие схемы ----------------------------------

    public static int ПрочитатьКодПриложения(SqliteConnection подключение)
    {
        using var команда = подключение.CreateCommand();
        команда.CommandText = "PRAGMA application_id;";
        return Convert.ToInt32(команда.ExecuteScalar() ?? 0);
    }

    public static void ЗаписатьКодПриложения(SqliteConnection подключение)
    {
        using var команда = подключение.CreateCommand();
        команда.CommandText = $"PRAGMA application_id = {КодПриложения};";
        команда.ExecuteNonQuery();
    }

    public static int ПрочитатьВерсиюФайла(SqliteConnection подключение)
    {
        using var команда = подключение.CreateCommand();
        команда.CommandText = "PRAGMA user_version;";
        return Convert.ToInt32(команда.ExecuteScalar() ?? 0);
    }

    public static void ЗаписатьВерсиюФайла(SqliteConnection подключение, int версия)
    {
        using var команда = подключение.CreateCommand();
        команда.CommandText = $"PRAGMA user_version = {версия};";
        команда.ExecuteNonQuery();
    }

    /// <summary>Пустая база (без таблиц) — под неё строится новый файл, а не помечается как «чужая».</summary>
    public static bool БазаПустая(SqliteConnection подключение)
    {
        using var команда = подключение.CreateCommand();
        команда.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table';";
        return Convert.ToInt32(команда.ExecuteScalar() ?? 0) == 0;
    }

    /// <summary>
    /// Целостность страниц — строками, которые нужно показать человеку дословно.
    /// </summary>
    /// <param name="полностью"><c>true</c> — <c>PRAGMA integrity_check</c> (после ненормального
    /// закрытия); <c>false</c> — быстрая <c>PRAGMA quick_check</c>.</param>
    public static IReadOnlyList<string> ПроверитьЦелостность(SqliteConnection подключение, bool полностью = true)
    {
        var замечания = new List<string>();
        using var команда = подключение.CreateCommand();
        команда.CommandText = полностью ? "PRAGMA integrity_check;" : "PRAGMA quick_check;";
        SqliteDataReader чтение;
        // SQLITE_CORRUPT либо SQLITE_NOTADB — это «повреждена», не «ошибка».
        try
        {
            чтение = команда.ExecuteReader();
            using (чтение)
                while (чтение.Read())
                {
                    string строка = чтение.GetString(0);
                    if (!строка.Equals("ok", StringComparison.OrdinalIgnoreCase))
                        замечания.Add(строка);
                }
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode is 11 or 26)
        {
            замечания.Add(ex.Message);
        }
        return замечания;
    }

    /// <summary>Сжатие (VACUUM).</summary>
    public static void Сжать(SqliteConnection подключение)
    {
        using var команда = подключение.CreateCommand();
        команда.CommandText = "VACUUM;";
        команда.ExecuteNonQuery();
    }
}
