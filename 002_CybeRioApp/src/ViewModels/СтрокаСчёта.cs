using Avalonia;
using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна строка иерархии счетов: <see cref="Ид"/> равен null у псевдострок «Все».
/// <see cref="Остаток"/> — сумма в копейках.
/// </summary>
public sealed record СтрокаСчёта(
    Guid? Ид,
    string Путь,
    string Название,
    Thickness Отступ,
    string Рубли,
    string Копейки,
    bool Группа,
    bool Отрицательный,
    IBrush Цвет,
    Значок? Метка = null,
    bool Ветвь = false,
    bool Свёрнута = false,
    bool Архивный = false,
    long Остаток = 0,
    long? ВБазовой = null,
    string? Вперёд = null)
{
    /// <summary>Число знаков после запятой в сумме.</summary>
    public int Знаков { get; init; } = 2;

    /// <summary>Заливка строки.</summary>
    public IBrush ЗаливкаСтроки { get; init; }

    /// <summary>У строки задан <see cref="Вперёд"/>.</summary>
    public bool ЕстьВперёд => Вперёд is not null;

    /// <summary>Псевдострока «Все».</summary>
    public bool Всё => !Ид.HasValue;

    /// <summary>
    /// Always the inverse of Свёрнута, recomputed on each read, so the two never disagree. Rows
    /// that are not branches report expanded, because Свёрнута defaults to false. The account total
    /// is carried in Остаток and the Рубли/Копейки strings.
    /// </summary>
    public bool Развёрнута => !Свёрнута;

    /// <summary>Метка-значок показывается у строк с меткой, кроме групп.</summary>
    public bool ЕстьМетка => Метка is not null && !Группа;

    /// <summary>Точка вместо иконки — у строк без метки, кроме групп.</summary>
    public bool ТочкаВместоМетки => Метка is null && !Группа;
}
