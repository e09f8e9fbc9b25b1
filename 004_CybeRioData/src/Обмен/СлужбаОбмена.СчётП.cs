/*
 * Declares three sealed records for export and import: СчётП, СтатьяП and СмыслП, nested in the
 * partial СлужбаОбмена class. Each takes its required values, including a Guid id and a DateTime
 * revision, through the positional constructor; СчётП and СтатьяП add optional values as nullable
 * init-only properties.
 */
using System;
using CybeRio.Core;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    #region Модели импорта

    /// <summary>
    /// Счёт для экспорта/импорта.
    /// </summary>
    public sealed record СчётП(
        Guid Ид,
        Guid? РодительИд,
        string Название,
        bool Группа,
        Guid ЕдиницаИд,
        ВидСчёта Вид,
        string Цвет,
        string Значок,
        int Порядок,
        DateTime Ревизия)
    {
        /// <summary>
        /// These values can be set only in an object initializer after the positional constructor,
        /// and they stay null when not given.
        /// </summary>
        public bool? Архивный { get; init; }
        public bool? Избранное { get; init; }
        public int? ПорядокИзбранного { get; init; }
        public bool? ВнеИтогов { get; init; }
        public Guid? СмыслИд { get; init; }
        public DateTime? СмыслРевизия { get; init; }
        public string? Банк { get; init; }
        public DateOnly? ДатаОкончания { get; init; }
    }

    /// <summary>
    /// Статья для экспорта/импорта.
    /// </summary>
    public sealed record СтатьяП(
        Guid Ид,
        Guid? РодительИд,
        string Название,
        ТипСтатьи Тип,
        string Цвет,
        string Значок,
        int Порядок,
        DateTime Ревизия)
    {
        /// <summary>
        /// These follow the same pattern as in СчётП: nullable init-only values that default to
        /// null.
        /// </summary>
        public bool? Избранное { get; init; }
        public int? ПорядокИзбранного { get; init; }
        public Guid? СмыслИд { get; init; }
        public DateTime? СмыслРевизия { get; init; }
    }

    /// <summary>
    /// Смысл для экспорта/импорта.
    /// </summary>
    public sealed record СмыслП(
        Guid Ид,
        string Название,
        string Цвет,
        string Значок,
        int Порядок,
        DateTime Ревизия);

    #endregion
}
