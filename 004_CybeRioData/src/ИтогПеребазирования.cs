using CybeRio.Core;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Итог перевода курсов единиц на новую базовую единицу.</summary>
public sealed record ИтогПеребазирования(ИтогЗаписи Итог, int Пересчитано, int Потеряно)
{
    /// <summary>
    /// Success comes only from the write result, so rates dropped for want of a new-base rate still
    /// succeed and show only in Рассказ.
    /// </summary>
    public bool Удалось => Итог.Удалось;

    /// <summary>Сколько курсов пересчитано и сколько убрано без пересчёта.</summary>
    public string Рассказ =>
        Потеряно != 0
            ? $"Пересчитано курсов: {Пересчитано}. Убрано без пересчёта: {Потеряно} — "
              + "на эти даты не было курса новой базовой единицы."
            : Пересчитано != 0
                ? $"Пересчитано курсов: {Пересчитано}."
                : "Курсы пересчитывать было не нужно.";
}
