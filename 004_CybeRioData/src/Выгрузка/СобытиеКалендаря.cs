using System;

namespace CybeRio.Data.Выгрузка;

/// <summary>
/// Одно событие календаря.
/// </summary>
/// <param name="Ид">Идентификатор источника события.</param>
/// <param name="Начало">Дата начала события.</param>
/// <param name="Конец">Дата окончания события.</param>
/// <param name="Заголовок">Подпись события.</param>
/// <param name="Описание">Подробности события.</param>
/// <param name="ЗаДней">За сколько дней до <paramref name="Начало"/> показано напоминание; иначе null.</param>
public sealed record СобытиеКалендаря(
    string Ид,
    DateOnly Начало,
    DateOnly Конец,
    string Заголовок,
    string Описание,
    int? ЗаДней);
