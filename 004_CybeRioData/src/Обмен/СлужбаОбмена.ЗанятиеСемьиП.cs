/*
 * Declares ЗанятиеСемьиП, a sealed record in СлужбаОбмена that ties an entry to ЧеловекИд, with a
 * long Цена and optional ids for contact, place, project and article.
 */
namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    public sealed record ЗанятиеСемьиП(
        Guid Ид,
        Guid ЧеловекИд,
        string Название,
        Core.Сущности.ОплатаЗанятия Оплата,
        long Цена,
        int? ЗанятийВАбонементе,
        Guid? КонтактИд,
        Guid? МестоИд,
        Guid? ПроектИд,
        Guid? СтатьяИд,
        Core.Сущности.ВычетЗанятия Вычет,
        bool Закрыто,
        string? Примечание,
        int Порядок,
        DateTime Ревизия)
    {
        /// <summary>
        /// Like РасписаниеС, this is init-only and outside the constructor, so it is null unless an
        /// initializer sets it.
        /// </summary>
        public string? Расписание { get; init; }

        public DateOnly? РасписаниеС { get; init; }
    }
}
