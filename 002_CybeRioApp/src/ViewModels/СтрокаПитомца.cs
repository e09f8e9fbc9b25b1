/*
 * Immutable records hold pre-formatted text for pet rows, weights, documents, tabs, offspring and
 * activities, and add boolean flags that a view can bind to.
 */
using Avalonia.Media.Imaging;
using System;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>One строка списка питомца: готовая к показу, без навигации.</summary>
public sealed record СтрокаПитомца(
    Guid Ид, string Название, string Метка, string О,
    string Срок, ТонСрока Тон, bool Выбыл,
    string? Вид = null, string? Окрас = null, Bitmap? Фото = null)
{
    /// <summary>
    /// Пора and Скоро each test Тон for one value, so a row whose tone is anything else has both
    /// false.
    /// </summary>
    public bool Пора => Тон == ТонСрока.Пора;
    public bool Скоро => Тон == ТонСрока.Скоро;
    /// <summary>
    /// Empty strings mean there is nothing to show, so ЕстьСрок and ЕстьМетка check length only.
    /// </summary>
    public bool ЕстьСрок => Срок.Length > 0;
    public bool ЕстьМетка => Метка.Length > 0;
    /// <summary>
    /// ЕстьФото and БезФото are always opposites, so exactly one of them is true for any row.
    /// </summary>
    public bool ЕстьФото => Фото is not null;
    public bool БезФото => Фото is null;
}

public sealed record СтрокаВеса(Guid Ид, string Дата, string Вес, string Изменение);

public sealed record ДокументПитомца(Guid Ид, string ИмяФайла, string Размер);

public sealed record ВкладкаПитомцев(РольПитомца Роль, string Подпись);

/// <summary>Детёныш на карточке родителя.</summary>
public sealed record СтрокаДетёныша(
    Guid Ид, string Название, string О, string Статус, ТонСрока Тон, bool Выбыл)
{
    public bool Пора => Тон == ТонСрока.Пора;
    public bool Скоро => Тон == ТонСрока.Скоро;
    // Имена, которые читает строка детёныша с меню статусов (РазделПитомцев.СтрокаДетёныша).
    public Guid Запись => Ид;
    public string Имя => Название;
    public string Подробности => О;
    public string Когда => Статус;
}

public sealed record СтрокаЗанятия(Guid Ид, string Дата, string Что, string Цена);
