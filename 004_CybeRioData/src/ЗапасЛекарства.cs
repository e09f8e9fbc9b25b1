using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Текущий запас выбранного препарата + расчётные даты.
/// </summary>
public sealed record ЗапасЛекарства(
    decimal Сейчас, DateOnly? ХватитДо, DateOnly? КупитьДо, int? Дней);
