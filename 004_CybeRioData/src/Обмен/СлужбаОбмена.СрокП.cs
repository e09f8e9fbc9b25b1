/*
 * An immutable record nested in СлужбаОбмена, built from fourteen positional values, including a
 * ВидСрока kind, optional month and Km intervals and a DateTime Ревизия, plus nine optional
 * init-only properties.
 */
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    public sealed record СрокП(Guid Ид,
                               string Название,
                               ВидСрока Вид,
                               Guid? МашинаИд,
                               DateOnly? ДействуетДо,
                               int? КаждыеМесяцев,
                               int? КаждыеКм,
                               long? СледующийКм,
                               int ЗаДней,
                               Guid? СтатьяИд,
                               string? Примечание,
                               bool Архивный,
                               int Порядок,
                               DateTime Ревизия)
    {
        /// <summary>
        /// The init-only properties from here down are set only through an object initializer; each
        /// is nullable, so any it omits stays null, and none appears in Deconstruct.
        /// </summary>
        public Guid? ПитомецИд { get; init; }
        public int? КаждыеДней { get; init; }
        public Guid? ЧеловекИд { get; init; }
        /// <summary>
        /// Unlike the positional Вид, ВидТочно is nullable, so it stays null when an initializer
        /// leaves it out.
        /// </summary>
        public ВидСрока? ВидТочно { get; init; }
        public long? Сумма { get; init; }
        public Guid? СчётИд { get; init; }
        public bool? Платёж { get; init; }
        public int? ДеньМесяца { get; init; }
        public DateOnly? ОтложеноДо { get; init; }
    }
}
