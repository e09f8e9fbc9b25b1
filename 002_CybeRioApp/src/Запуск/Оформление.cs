/*
 * Keeps appearance settings for the whole computer as a flat JSON object of string keys and string
 * values in one file, so they can be read before any database is opened. Every read loads and
 * parses the whole file. Every write loads it, changes one key and rewrites it. Reads and writes
 * share one lock, so writes from threads of this process don't drop each other's keys. Typed
 * readers turn the stored strings back into flags and enum values, and fall back to a default when
 * a key is missing or its value doesn't parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CybeRio.Data.Настройки;

/// <summary>Как оформлены окна.</summary>
public enum ВидОформления
{
    /// <summary>
    /// Enum settings are stored by member name through ToString, so renaming a member makes values
    /// saved under the old name read back as the default.
    /// </summary>
    КакВСистеме,
    Светлое,
    Тёмное,
}

/// <summary>Цветовая гамма программы.</summary>
public enum ЦветоваяСхема
{
    Фирменная,
    Тёплая,
    Серая,
    Синяя,
    Сиреневая,
    Яркая,
    Своя,
}

/// <summary>Размер дробной части сумм.</summary>
public enum РазмерДробной
{
    Мелко,
    Крупнее,
    НаУровняхЦелой,
}

/// <summary>Тон дробной части: тише целой или как целая.</summary>
public enum ТонДробной
{
    Подчёркнутая,
    КакЦелая,
}

/// <summary>
/// Оформление программы — общее для компьютера и всех баз: читается до открытия базы,
/// поэтому лежит не в базе, а в файле «оформление.json» в профиле пользователя.
/// </summary>
public static class Оформление
{
    /// <summary>Файл настроек; переменная CYBERIO_OFORMLENIE указывает другой (для проверок).</summary>
    public static string Файл => Environment.GetEnvironmentVariable("CYBERIO_OFORMLENIE") is { Length: > 0 } свой
        ? свой
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Домашние финансы", "оформление.json");

    /// <summary>
    /// Orders reads in Значение and the read-modify-write in Записать between threads of this
    /// process only; other running copies of the program are not covered by it.
    /// </summary>
    private static readonly object Замок = new();

    /// <summary>
    /// A missing file, an unreadable one, or JSON that deserializes to null all give an empty
    /// dictionary, so callers see every key as absent.
    /// </summary>
    private static Dictionary<string, string> Все()
    {
        try
        {
            return File.Exists(Файл)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Файл)) ?? []
                : [];
        }
        catch (Exception ошибка) when (ошибка is IOException or UnauthorizedAccessException or JsonException)
        {
            // Нечитаемый файл — оформление по умолчанию.
            return [];
        }
    }

    /// <summary>
    /// Null means the key is absent. The file is read afresh on each call, so changes another copy
    /// of the program wrote to disk are picked up.
    /// </summary>
    private static string? Значение(string ключ)
    {
        lock (Замок) return Все().TryGetValue(ключ, out var з) ? з : null;
    }

    /// <summary>
    /// The current contents are reread inside the lock so that keys written since the last read
    /// survive the rewrite. The directory is created on the first save.
    /// </summary>
    private static void Записать(string ключ, string значение)
    {
        lock (Замок)
        {
            var все = Все();
            все[ключ] = значение;
            Directory.CreateDirectory(Path.GetDirectoryName(Файл)!);
            File.WriteAllText(Файл, JsonSerializer.Serialize(все));
        }
    }

    /// <summary>
    /// Bools are stored as "True" or "False". Any value bool.TryParse rejects, including null for a
    /// missing key, yields the default.
    /// </summary>
    private static bool Флаг(string ключ, bool умолчание) => bool.TryParse(Значение(ключ), out var з) ? з : умолчание;

    /// <summary>
    /// The IsDefined check matters because Enum.TryParse also accepts numbers: a stored "42" parses
    /// but names no member, so the default is returned instead.
    /// </summary>
    private static T Вид<T>(string ключ, T умолчание) where T : struct, Enum =>
        Enum.TryParse<T>(Значение(ключ), out var з) && Enum.IsDefined(з) ? з : умолчание;

    public static ВидОформления Прочитать() => Вид("вид", ВидОформления.КакВСистеме);
    public static void Записать(ВидОформления вид) => Записать("вид", вид.ToString());

    public static ЦветоваяСхема ПрочитатьСхему() => Вид("схема", ЦветоваяСхема.Фирменная);
    public static void ЗаписатьСхему(ЦветоваяСхема схема) => Записать("схема", схема.ToString());

    /// <summary>Семена своей гаммы; <paramref name="база"/> — идентификатор базы, <c>null</c> — для всего компьютера.</summary>
    public static СеменаГаммы ПрочитатьСемена(string? база) =>
        JsonSerializer.Deserialize<СеменаГаммы>(Значение(КлючСемян(база)) ?? "{}") is { } с
            ? СеменаГаммы.Выправить(с.Акцент, с.Фон, с.Расход) : СеменаГаммы.Тёплые;

    /// <summary>
    /// These are two separately locked writes, seeds first. Saving seeds also switches the active
    /// scheme to Своя.
    /// </summary>
    public static void ЗаписатьСемена(СеменаГаммы семена, string? база)
    {
        Записать(КлючСемян(база), JsonSerializer.Serialize(семена));
        Записать("схема", ЦветоваяСхема.Своя.ToString());
    }

    /// <summary>
    /// For example, база "abc" gives the key "семена.abc", while null gives the shared "семена".
    /// </summary>
    private static string КлючСемян(string? база) => база is null ? "семена" : "семена." + база;

    /// <summary>Чёткое оформление: шрифт без сглаживания оттенками.</summary>
    public static bool ПрочитатьЧётко() => Флаг("чётко", false);
    public static void ЗаписатьЧётко(bool чётко) => Записать("чётко", чётко.ToString());

    /// <summary>Размер и тон дробной части сумм.</summary>
    public static РазмерДробной ПрочитатьДробную() => Вид("дробная", РазмерДробной.Мелко);
    public static void ЗаписатьДробную(РазмерДробной размер) => Записать("дробная", размер.ToString());
    public static ТонДробной ПрочитатьТонДробной() => Вид("тонДробной", ТонДробной.Подчёркнутая);
    public static void ЗаписатьТонДробной(ТонДробной тон) => Записать("тонДробной", тон.ToString());

    /// <summary>Полосы прокрутки видны всегда, а не только под указателем.</summary>
    public static bool ПрочитатьПолосыВсегда() => Флаг("полосыВсегда", false);
    public static void ЗаписатьПолосыВсегда(bool всегда) => Записать("полосыВсегда", всегда.ToString());

    /// <summary>Мелкие сюрпризы: небольшие украшения и секреты программы.</summary>
    public static bool ПрочитатьМелкиеСюрпризы() => Флаг("мелкиеСюрпризы", true);
    public static void ЗаписатьМелкиеСюрпризы(bool включены) => Записать("мелкиеСюрпризы", включены.ToString());

    public static bool ПрочитатьАнимацию() => Флаг("анимация", true);
    public static void ЗаписатьАнимацию(bool включена) => Записать("анимация", включена.ToString());

    /// <summary>Несколько копий программы — каждая со своей базой.</summary>
    public static bool ПрочитатьНесколькоОкон() => Флаг("несколькоОкон", false);
    public static void ЗаписатьНесколькоОкон(bool можно) => Записать("несколькоОкон", можно.ToString());

    /// <summary>Отрисовка: списки и подсказки внутри окна; рисовать без видеокарты.</summary>
    public static (bool ВстроеннаяОтрисовка, bool ПрограммнаяКартинка) ПрочитатьОтрисовку() =>
        (Флаг("встроеннаяОтрисовка", false), Флаг("программнаяКартинка", false));

    /// <summary>
    /// Each flag goes through its own Записать call, so the file is read and rewritten twice.
    /// </summary>
    public static void ЗаписатьОтрисовку(bool встроенная, bool программная)
    {
        Записать("встроеннаяОтрисовка", встроенная.ToString());
        Записать("программнаяКартинка", программная.ToString());
    }

    /// <summary>
    /// Any value other than Светлое and Тёмное, КакВСистеме included, is labelled "как в системе".
    /// </summary>
    public static string Подписью(ВидОформления вид) => вид switch
    {
        ВидОформления.Светлое => "светлое",
        ВидОформления.Тёмное => "тёмное",
        _ => "как в системе",
    };

    /// <summary>
    /// Фирменная and any value not listed here fall through to "фирменная".
    /// </summary>
    public static string Подписью(ЦветоваяСхема схема) => схема switch
    {
        ЦветоваяСхема.Тёплая => "тёплая",
        ЦветоваяСхема.Серая => "серая",
        ЦветоваяСхема.Синяя => "синяя",
        ЦветоваяСхема.Сиреневая => "сиреневая",
        ЦветоваяСхема.Яркая => "яркая",
        ЦветоваяСхема.Своя => "своя",
        _ => "фирменная",
    };
}
