using Microsoft.Data.Sqlite;

namespace CybeRio.Data.Открытие;

/// <summary>
/// Шифрование файла базы (SQLite3 Multiple Ciphers): узнать, зашифрован ли файл, зашифровать,
/// расшифровать, сменить пароль. Файл при этом не должен быть открыт.
/// </summary>
public static class ШифрБазы
{
    private static readonly byte[] Заголовок = "SQLite format 3\0"u8.ToArray();

    /// <summary>Файл есть, не пуст и начинается не с открытого заголовка SQLite.</summary>
    public static bool ФайлЗашифрован(string путь)
    {
        if (!File.Exists(путь)) return false;
        using var поток = File.Open(путь, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        var начало = new byte[Заголовок.Length];
        int прочитано = поток.ReadAtLeast(начало, начало.Length, throwOnEndOfStream: false);
        return прочитано > 0 && !начало.AsSpan(0, прочитано).SequenceEqual(Заголовок.AsSpan(0, прочитано));
    }

    /// <summary>Шифрует открытый файл паролем.</summary>
    public static void Зашифровать(string путь, string пароль) => Перешифровать(путь, null, пароль);

    /// <summary>Снимает шифр: дальше файл открывается без пароля.</summary>
    public static void Расшифровать(string путь, string пароль) => Перешифровать(путь, пароль, string.Empty);

    /// <summary>Меняет пароль зашифрованного файла.</summary>
    public static void СменитьПароль(string путь, string старый, string новый) => Перешифровать(путь, старый, новый);

    /// <summary>Снимает копию перед сменой шифра; при сбое — <c>false</c> и текст сбоя.</summary>
    public static bool СнятьКопиюПеред(СессияБазы сессия, out string? сбой)
    {
        сбой = null;
        try { сессия.СнятьКопию(); return true; }
        catch (Exception е) { сбой = е.Message; return false; }
    }

    private static void Перешифровать(string путь, string? пароль, string новый)
    {
        SQLitePCL.Batteries_V2.Init();
        using var подключение = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = путь, Mode = SqliteOpenMode.ReadWrite, Pooling = false, Password = пароль,
        }.ToString());
        подключение.Open();
        using var команда = подключение.CreateCommand();
        // Перешифровка в режиме WAL не работает.
        команда.CommandText = "PRAGMA journal_mode=DELETE;";
        команда.ExecuteNonQuery();
        команда.CommandText = "SELECT quote($пароль);";
        команда.Parameters.AddWithValue("$пароль", новый);
        string вКавычках = (string)команда.ExecuteScalar()!;
        команда.Parameters.Clear();
        команда.CommandText = "PRAGMA rekey = " + вКавычках + ";";
        команда.ExecuteNonQuery();
    }
}
