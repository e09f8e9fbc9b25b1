/*
 * Declares ПитомецП, a sealed positional record nested in the static partial class СлужбаОбмена
 * that carries a pet's fields together with Выбытие, ДатаВыбытия, Порядок and a Ревизия timestamp;
 * as a record it compares by value across all of them.
 */
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    /// <summary>
    ///     Питомец с выбытием и его регулярным занятием.
    /// </summary>
    public sealed partial record ПитомецП(
        Guid Ид,
        string Название,
        string? Вид,
        string? Порода,
        ПолПитомца Пол,
        DateOnly? ДатаРождения,
        bool РождениеПримерно,
        string? Окрас,
        string? Чип,
        Guid? КлиникаИд,
        int Количество,
        Guid? ПроектИд,
        string? Примечание,
        ВыбытиеПитомца Выбытие,
        DateOnly? ДатаВыбытия,
        int Порядок,
        DateTime Ревизия)
    {
        /// <summary>
        /// This sits outside the positional parameters, so it can only be set through an object
        /// initializer or a with-expression. It stays null when left unset, and it still takes part
        /// in record equality.
        /// </summary>
        public ЗанятиеЖивотногоП? Занятие { get; init; }
    }
}
