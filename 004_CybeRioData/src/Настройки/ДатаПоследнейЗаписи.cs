using System;
using System.IO;
using CybeRio.Data.Открытие;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Последняя дата, на которую вводили платёж, помнится в памяти до конца дня. Признак
/// включения общий для всех баз на машине и хранится в файле рядом со списком баз.
/// </summary>
public static class ДатаПоследнейЗаписи
{
    private const string ИмяФайла = "дата-последней-записи.json";
    /// <summary>
    /// These fields are static, so the remembered date is shared by every database opened in the
    /// process.
    /// </summary>
    private static DateOnly? _последняя;
    private static DateOnly _когдаЗапомнили;

    /// <summary>Последняя дата ввода, которая помнится только до конца этого дня.</summary>
    public static DateOnly? Последняя => _последняя is { } д && _когдаЗапомнили == DateOnly.FromDateTime(DateTime.Today) ? д : null;

    /// <summary>Запомнить дату ввода на сегодняшний день.</summary>
    public static void Запомнить(DateOnly дата)
    {
        _последняя = дата;
        _когдаЗапомнили = DateOnly.FromDateTime(DateTime.Today);
    }

    /// <summary>Забыть запомненную дату.</summary>
    public static void Забыть() => _последняя = null;

    /// <summary>Включён ли признак; без файла или при ошибке чтения — нет.</summary>
    public static bool Включена
    {
        get
        {
            try
            {
                var путь = СписокБаз.ГдеХранить(ИмяФайла);
                if (!File.Exists(путь))
                    return false;
                // Quotes are stripped so that a JSON string value also reads. Only "true", "да" or
                // "1" count, matched case-sensitively.
                var текст = File.ReadAllText(путь).Trim().Trim('"');
                return текст is "true" or "да" or "1";
            }
            catch { return false; }
        }
    }

    /// <summary>Поставить или снять признак.</summary>
    public static void Записать(bool включена)
    {
        try
        {
            var путь = СписокБаз.ГдеХранить(ИмяФайла);
            // The folder is created first because WriteAllText does not create it. Any write error
            // is dropped, leaving the previous state in place.
            Directory.CreateDirectory(Path.GetDirectoryName(путь)!);
            File.WriteAllText(путь, включена ? "true" : "false");
        }
        catch { }
    }
}
