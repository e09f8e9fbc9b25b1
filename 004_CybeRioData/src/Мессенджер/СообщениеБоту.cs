using System;
using System.Collections.Generic;

namespace CybeRio.Data.Мессенджер;
/// <summary>Одно входящее сообщение мессенджера, уже разобранное в модель.</summary>
public sealed record СообщениеБоту(
    string ОтКого,
    string Имя,
    string ИдСообщения,
    string Текст,
    string Действие,
    DateTime КогдаUtc)
{
    /// <summary>Файлы из самого сообщения.</summary>
    public IReadOnlyList<ВложениеБота> Вложения { get; init; } = Array.Empty<ВложениеБота>();

    /// <summary>Файлы уже скачанные в общем амбаре.</summary>
    public IReadOnlyList<ФайлБота> Файлы { get; init; } = Array.Empty<ФайлБота>();
}

/// <summary>Файл из сообщения мессенджера, ещё не принесённый в амбар.</summary>
public sealed record ВложениеБота(string Имя, string Адрес, long Размер = 0, bool Снимок = false);

/// <summary>Файл уже лежащий в общем амбаре.</summary>
public sealed record ФайлБота(string Имя, byte[] Тело, string Беда = null, bool Снимок = false);

/// <summary>Одна кнопка одного ряда.</summary>
public sealed record КнопкаБота(string Текст, string Действие, bool Главная = false)
{
    /// <summary>Сжатый хэш формы, если это кнопка формы.</summary>
    public string ХэшМини { get; init; }
}

/// <summary>Ответ мессенджеру: текст, ряды кнопок и то, убрать ли старую клавиатуру.</summary>
public sealed record ОтветБота(
    string Кому,
    string Текст,
    IReadOnlyList<IReadOnlyList<КнопкаБота>> Кнопки = null,
    bool Клавиатура = false)
{
    /// <summary>Хэш формы за этим ответом, если ответом была форма.</summary>
    public string ХэшФормы { get; init; }
}

/// <summary>Клавиатура главного меню.</summary>
public static class КлавиатураБота
{
    /// <summary>
    /// Expense, income and transfer buttons send a "подсказка:" action, unlike the spendable-amount
    /// and recent-entries buttons, so the handler must match these exact strings; renaming one here
    /// breaks routing for existing keyboards.
    /// </summary>
    public const string Расход = "подсказка:расход";
    public const string Доход = "подсказка:доход";
    public const string Перевод = "подсказка:перевод";
    public const string Можно = "можно";
    public const string Последние = "последние";

    /// <summary>
    /// Built once and shared by every reply, so callers must not expect a fresh list per message:
    /// two rows, three operation buttons then two query buttons.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<КнопкаБота>> Ряды { get; } =
    [
        [new КнопкаБота("➖ Расход", Расход), new КнопкаБота("➕ Доход", Доход), new КнопкаБота("🔁 Перевод", Перевод)],
        [new КнопкаБота("❓ Можно потратить", Можно), new КнопкаБота("📋 Последние", Последние)]
    ];
}

/// <summary>Беда при работе с API мессенджера; Повторить говорит, стоит ли повторить запрос.</summary>
public sealed class БедаМессенджера(string слова, bool повторить = false, int код = 0)
    : Exception(слова)
{
    /// <summary>
    /// Set by the thrower; a caller deciding on a retry reads only this flag, not the message text.
    /// </summary>
    public bool Повторить { get; } = повторить;
    /// <summary>
    /// Defaults to zero when the messenger gave no code, so zero means "unknown", not success.
    /// </summary>
    public int Код { get; } = код;
}
