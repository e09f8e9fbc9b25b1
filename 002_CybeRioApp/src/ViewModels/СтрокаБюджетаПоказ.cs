using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Строка бюджета на экране: статья или проект отрезка с его планом и фактом.</summary>
public sealed class СтрокаБюджетаПоказ(БюджетМодель модель, СтрокаБюджетаОтрезка строка, int знаков, string единица, double доляВремени)
{
    /// <summary>Модель бюджета, в которую пишется план строки.</summary>
    public БюджетМодель Модель { get; } = модель;

    /// <summary>Статья это или проект.</summary>
    public ВидСтрокиБюджета Вид => строка.Вид;

    /// <summary>Ид статьи или проекта.</summary>
    public Guid Ид => строка.Ид;

    /// <summary>На строку поставлен план.</summary>
    public bool ЕстьПлан => строка.План > 0;

    /// <summary>Подкраска строки цветом статьи или проекта; нет цвета — нет заливки.</summary>
    public Avalonia.Media.IBrush? ЗаливкаСтроки { get; init; }

    /// <summary>Знаков после запятой у сумм строки.</summary>
    public int Знаков { get; } = знаков;

    /// <summary>Обозначение валюты сумм.</summary>
    public string Единица { get; } = единица;

    /// <summary>Прошедшая доля отрезка, от 0 до 1.</summary>
    public double ДоляВремени { get; } = доляВремени;

    /// <summary>Название статьи или проекта.</summary>
    public string Название => строка.Название;

    /// <summary>Записанный план текстом; без плана — пусто.</summary>
    public string ЗаписанныйПлан => строка.План > 0 ? Деньги.Показать(строка.План, знаков) : string.Empty;

    /// <summary>План в поле строки; записанное уходит в модель бюджета.</summary>
    public string План { get => ЗаписанныйПлан; set => Модель.Применить(this, value); }

    /// <summary>Факт строки текстом.</summary>
    public string Факт => Деньги.Показать(строка.Факт, знаков);

    /// <summary>Строке можно поставить план: у остатка ветви «без уточнения» своего плана нет.</summary>
    public bool МожноПланировать => !строка.БезУточнения;
}
