using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

/// <summary>Элемент доски: плитка из набора или виджет; общее — ключ и место на доске.</summary>
public abstract class ЭлементДоски : ObservableObject
{
    /// <summary>
    /// Both flags start false, so a new element is neither ЭтоЦель nor wide.
    /// </summary>
    private bool _цель;
    private bool _широкая;

    /// <summary>
    /// The key is fixed at construction and never changes.
    /// </summary>
    protected ЭлементДоски(string ключ) => Ключ = ключ;

    public string Ключ { get; }

    public bool ЭтоЦель
    {
        get => _цель;
        set => SetProperty(ref _цель, value);
    }

    /// <summary>На две ячейки.</summary>
    public bool Широкая
    {
        get => _широкая;
        set => SetProperty(ref _широкая, value);
    }
}

/// <summary>Плитка-раздел из набора: знает свою доску.</summary>
public abstract class ПлиткаРаздела(string ключ, ДоскаМодель доска) : ЭлементДоски(ключ)
{
    /// <summary>
    /// The board is set once by the subclass and cannot be replaced.
    /// </summary>
    public ДоскаМодель Доска { get; } = доска;
}

/// <summary>
/// Each tile type fixes its own key literal, and no two types here share one.
/// </summary>
public sealed class ПлиткаКапитала(ДоскаМодель доска) : ПлиткаРаздела("капитал", доска);
public sealed class ПлиткаОсталось(ДоскаМодель доска) : ПлиткаРаздела("осталось", доска);
public sealed class ПлиткаБюджета(ДоскаМодель доска) : ПлиткаРаздела("бюджет", доска);
public sealed class ПлиткаМожно(ДоскаМодель доска) : ПлиткаРаздела("можно", доска);
public sealed class ПлиткаСкорости(ДоскаМодель доска) : ПлиткаРаздела("скорость", доска);
public sealed class ПлиткаДинамики(ДоскаМодель доска) : ПлиткаРаздела("динамика", доска);
public sealed class ПлиткаЗаписей(ДоскаМодель доска) : ПлиткаРаздела("записи", доска);
public sealed class ПлиткаДнейНедели(ДоскаМодель доска) : ПлиткаРаздела("дни", доска);
public sealed class ПлиткаДоходРасход(ДоскаМодель доска) : ПлиткаРаздела("доходрасход", доска);
public sealed class ПлиткаПлатежей(ДоскаМодель доска) : ПлиткаРаздела("платежи", доска);
public sealed class ПлиткаСчетов(ДоскаМодель доска) : ПлиткаРаздела("счета", доска);
public sealed class ПлиткаПрочности(ДоскаМодель доска) : ПлиткаРаздела("прочность", доска);
public sealed class ПлиткаИтогов(ДоскаМодель доска) : ПлиткаРаздела("итоги", доска);
public sealed class ПлиткаРитма(ДоскаМодель доска) : ПлиткаРаздела("ритм", доска);

/// <summary>Плитка товаров.</summary>
public sealed class ПлиткаТоваров(ДоскаМодель доска) : ПлиткаРаздела("товары", доска);

/// <summary>Плитка сроков: когда что истекает.</summary>
public sealed class ПлиткаСроков(ДоскаМодель доска) : ПлиткаРаздела("сроки", доска);

/// <summary>Строка плитки сроков: что, когда, пора ли или скоро.</summary>
public sealed record СтрокаСрокаПлитки(string Название, string Когда, bool Пора, bool Скоро);

/// <summary>Строка плитки товаров: название, остаток и сколько в товаре.</summary>
public sealed record СтрокаТовараПлитки(string Название, string Остаток, string ВТоваре);

/// <summary>Строка плитки записей: когда, что, сколько и знак.</summary>
public sealed record СтрокаПлитки(string Дата, string Что, string Сумма, bool Минус, bool Плюс);
