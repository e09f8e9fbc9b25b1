using System;

namespace CybeRio.Data.Выгрузка;

/// <summary>
/// Какие типы событий включать в календарь и какой уровень напоминаний использовать.
/// </summary>
public sealed record ПараметрыКалендаря
{
    /// <summary>Начало периода.</summary>
    public required DateOnly С { get; init; }
    /// <summary>Конец периода.</summary>
    public required DateOnly По { get; init; }

    /// <summary>Включить плановые записи.</summary>
    public bool Планы { get; init; } = true;
    /// <summary>Включить показания.</summary>
    public bool Показания { get; init; } = true;
    /// <summary>Включить записи поверки.</summary>
    public bool Поверка { get; init; } = true;
    /// <summary>Включить плановые записи замены по сроку службы.</summary>
    public bool Сроки { get; init; } = true;
    /// <summary>Уровень напоминаний о плановых сроках (см. <see cref="НапоминаниеКалендаря"/>).</summary>
    public НапоминаниеКалендаря Напоминание { get; init; } = НапоминаниеКалендаря.ЗаДень;
}
