using Avalonia.Media;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка отбора статьи в отчётах: как <see cref="СтрокаСчёта"/>, но с суммой
/// вместо баланса. Псевдострока «Все»: <see cref="Ид"/> == null.
/// </summary>
/// <param name="Свёрнута">Свёрнута ли ветвь.</param>
/// <param name="Архивная">Архивная статья.</param>
/// <param name="ВесьТип">Тип статей, итог по которому показывает строка;
/// <see langword="null"/> — обычная строка.</param>
public sealed record СтрокаОтбораСтатьи(
    Guid? Ид,
    string Путь,
    string Название,
    Avalonia.Thickness Отступ,
    bool Ветвь,
    string Сумма,
    IBrush Цвет,
    Значок? Метка = null,
    bool Свёрнута = false,
    bool Архивная = false,
    ТипСтатьи? ВесьТип = null)
{
    /// <summary>Псевдострока «Все».</summary>
    public bool Всё => !Ид.HasValue && ВесьТип is null;

    /// <summary>Строка итога по типу статей.</summary>
    public bool ЭтоВесьТип => ВесьТип is not null;

    /// <summary>
    /// Always the inverse of Свёрнута, computed on each read. Rows created without Свёрнута,
    /// including the «Все» and type-total rows, report expanded.
    /// </summary>
    public bool Развёрнута => !Свёрнута;

    /// <summary>
    /// An empty Сумма reads as having no total. Сумма is declared non-nullable, so a null passed in
    /// anyway would throw here instead of returning false.
    /// </summary>
    public bool ЕстьСумма => Сумма.Length > 0;

    /// <summary>У строки есть метка-значок.</summary>
    public bool ЕстьМетка => Метка is not null;

    /// <summary>Точка вместо иконки — у строк без метки, кроме ветвей.</summary>
    public bool ТочкаВместоМетки => Метка is null && !Ветвь;

    /// <summary>Заливка строки.</summary>
    public IBrush ЗаливкаСтроки { get; init; }
}
