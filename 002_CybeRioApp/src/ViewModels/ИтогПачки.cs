using Avalonia.Media;
using CybeRio.Data;
using System;
using System.Collections.Generic;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Итоги пачки обхода — «сделано, сколько» одной фразой, отказы отдельно.
/// </summary>
public sealed record ИтогПачки(int Сделано, IReadOnlyList<string> Отказы);

/// <summary>Итог пачки слияния — тоже «сделано» одной фразой, но из службы объединения.</summary>
public sealed record ИтогОбъединенияПачки(int Слито, ИтогОбъединения Итог, IReadOnlyList<string> Отказы);

/// <summary>
/// Строка списка «моих дел»: название, чей это срок, когда и какой тон.
/// </summary>
public sealed record СтрокаСрока(Guid Ид, string Название, Значок Значок, string Чей, string Когда, ТонСрока Тон, bool Архивный)
{
    /// <summary>«Пора» — срок красного тона.</summary>
    public bool Пора => Тон == ТонСрока.Пора;

    /// <summary>«Скоро» — срок жёлтого тона.</summary>
    public bool Скоро => Тон == ТонСрока.Скоро;

    /// <summary>Указан ли, чей это срок.</summary>
    public bool ЕстьЧей => Чей.Length > 0;

    /// <summary>Число капсулы и пометка под ним.</summary>
    public string Число { get; init; } = string.Empty;

    public string ПодЧислом { get; init; } = string.Empty;

    public string Капсула { get; init; } = string.Empty;

    /// <summary>
    /// Empty by default, so Подпись is an empty string for a row with neither owner nor date.
    /// </summary>
    public string ДоКогда { get; init; } = string.Empty;

    /// <summary>Подпись «чей · до когда» одной строкой; без владельца — только «до когда».</summary>
    public string Подпись => Чей.Length > 0 ? Чей + " · " + ДоКогда : ДоКогда;

    /// <summary>
    /// Stays null unless set.
    /// </summary>
    public double? Доля { get; init; }

    /// <summary>
    /// Stays null unless set. ЕстьМашина is set on its own and is not derived from this value.
    /// </summary>
    public string Кузов { get; init; }

    public string Цвет { get; init; }

    public bool ЕстьМашина { get; init; }

    /// <summary>
    /// Stays null unless set. ЕстьПитомец is set separately.
    /// </summary>
    public string ВидПитомца { get; init; }

    public string ОкрасПитомца { get; init; }

    public bool ЕстьПитомец { get; init; }

    /// <summary>Есть ли у строки число капсулы.</summary>
    public bool ЕстьЧисло => Число.Length > 0;

    /// <summary>Кисть тона: красный «пора», жёлтый «скоро», серый спокойный.</summary>
    public IBrush КистьТона => Тон switch
    {
        ТонСрока.Скоро => Тона.Скоро,
        ТонСрока.Пора => Тона.Пора,
        _ => Тона.Спокойно,
    };

    /// <summary>Фоновая кисть того же тона.</summary>
    public IBrush ФонТона => Тон switch
    {
        ТонСрока.Скоро => Тона.ФонСкоро,
        ТонСрока.Пора => Тона.ФонПора,
        _ => Тона.ФонСпокойно,
    };
}

/// <summary>
/// Кисти тонов сроков одной росписью: красное «пора», жёлтое «скоро», серое спокойное — одни кисти во всём окне,
/// вьюхам только привязывать их по свойствам <see cref="СтрокаСрока"/>.
/// </summary>
public static class Тона
{
    /// <summary>
    /// Color.Parse reads "#RRGGBB" or "#AARRGGBB" with alpha first. Each brush is built once and
    /// shared by every row.
    /// </summary>
    private static IBrush К(string код) => new SolidColorBrush(Color.Parse(код));

    public static readonly IBrush Пора = К("#C8402F");
    public static readonly IBrush Скоро = К("#B87313");
    public static readonly IBrush Спокойно = К("#7D7C76");
    /// <summary>
    /// Alpha 0x2E is 46/255, about 18%, over the same red as Пора.
    /// </summary>
    public static readonly IBrush ФонПора = К("#2EC8402F");  // Danger 18%
    /// <summary>
    /// Alpha 0x30 is 48/255, about 19%.
    /// </summary>
    public static readonly IBrush ФонСкоро = К("#30E3A417");  // Warn 19%
    /// <summary>
    /// Alpha 0x1F is 31/255, about 12%, over the same grey as Спокойно.
    /// </summary>
    public static readonly IBrush ФонСпокойно = К("#1F7D7C76");
}

/// <summary>
/// Строка списка «моя отметка»: дата, что записано и примечание.
/// </summary>
public sealed record СтрокаОтметки(string Дата, string Что, string Примечание)
{
    /// <summary>Есть ли у отметки примечание — факт для шаблона, чтобы не гнать текст под пусто.</summary>
    public bool ЕстьПримечание => Примечание.Length > 0;
}
