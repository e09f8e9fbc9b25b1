/*
 * An immutable positional record with value equality, nested in the static partial СлужбаОбмена
 * class.
 */
namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    public sealed record МашинаП(Guid Ид,
                                 string Название,
                                 string? Госномер,
                                 Guid? СчётИд,
                                 Guid? ПроектИд,
                                 string? Примечание,
                                 bool Архивная,
                                 int Порядок,
                                 DateTime Ревизия)
    {
        /// <summary>
        /// Кузов and Цвет sit outside the primary constructor, so callers may omit them: they
        /// default to null and are left out of Deconstruct, but still count in record equality.
        /// </summary>
        public string? Кузов { get; init; }
        public string? Цвет { get; init; }
    }
}
