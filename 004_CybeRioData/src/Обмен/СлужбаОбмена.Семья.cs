using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    /// <summary>Человек из «Семьи» в пакете обмена. Ссылки за списком параметров: пустой Guid — ссылки нет.</summary>
    public sealed record ЧеловекП(Guid Ид, string Название, РольВСемье Роль, DateOnly? ДатаРождения, Guid? МестоИд,
        int? Класс, int? КлассВГоду, string? Цвет, Guid? ПроектИд, Guid? СчётИд, string? Примечание, bool Архивный,
        int Порядок, DateTime Ревизия)
    {
        public ЖильёРодителя Жильё { get; init; }
        public Guid ВрачИд { get; init; }
        public Guid КотёлИд { get; init; }
        public Guid КонтактИд { get; init; }
        public string Телефон { get; init; } = "";
    }

    /// <summary>Лекарство человека из «Семьи» в пакете обмена: сколько в день, в упаковке и осталось.</summary>
    public sealed record ЛекарствоП(Guid Ид, Guid ЧеловекИд, string Название, decimal ВДень, int ВУпаковке,
        decimal Остаток, DateOnly ОстатокНа, int ЗаДней, Guid? СтатьяИд, Guid? СрокИд, bool Закрыто, string? Примечание,
        int Порядок, DateTime Ревизия);
}
