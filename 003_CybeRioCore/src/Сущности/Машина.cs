namespace CybeRio.Core.Сущности;

/// <summary>Машина в учёте.</summary>
public class Машина : Запись, IСПорядком
{
    /// <summary>Госномер.</summary>
    public string? Госномер { get; set; }

    /// <summary>Счёт по умолчанию.</summary>
    public Guid? СчётИд { get; set; }
    /// <summary>Счёт по умолчанию.</summary>
    public Счёт? Счёт { get; set; }

    /// <summary>Проект по умолчанию.</summary>
    public Guid? ПроектИд { get; set; }
    /// <summary>Проект по умолчанию.</summary>
    public Проект? Проект { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Архивная.</summary>
    public bool Архивная { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Кузов.</summary>
    public string? Кузов { get; set; }

    /// <summary>Цвет кузова.</summary>
    public string? Цвет { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Картинка машины: PNG или JPEG, в базе хранится как BLOB.</summary>
public class КартинкаМашины
{
    /// <summary>Машина.</summary>
    public Guid Ид { get; set; }

    /// <summary>Данные.</summary>
    public byte[] Данные { get; set; } = Array.Empty<byte>();

    /// <summary>Тип содержимого.</summary>
    public string? ТипСодержимого { get; set; }
}

/// <summary>Показания счетчика пройденного пути: дата, км и опциональное примечание.</summary>
public class ПробегМашины : Запись
{
    /// <summary>Машина.</summary>
    public required Guid МашинаИд { get; set; }
    /// <summary>Машина.</summary>
    public Машина Машина { get; set; } = null!;

    /// <summary>Дата.</summary>
    public required DateOnly Дата { get; set; }

    /// <summary>Км.</summary>
    public required long Км { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }
}

/// <summary>
/// Срок: что надо сделать к дате или пробегу - техосмотр, замена масла,
/// страховка, прививка, обследование.
/// </summary>
public class Срок : Запись, IСПорядком
{
    /// <summary>Вид.</summary>
    public ВидСрока Вид { get; set; }

    /// <summary>Машина.</summary>
    public Guid? МашинаИд { get; set; }
    /// <summary>Машина.</summary>
    public Машина? Машина { get; set; }

    /// <summary>Питомец.</summary>
    public Guid? ПитомецИд { get; set; }
    /// <summary>Питомец.</summary>
    public Питомец? Питомец { get; set; }

    /// <summary>Человек.</summary>
    public Guid? ЧеловекИд { get; set; }
    /// <summary>Человек.</summary>
    public ЧеловекСемьи? Человек { get; set; }

    /// <summary>Действует до.</summary>
    public DateOnly? ДействуетДо { get; set; }

    /// <summary>Каждые месяцев.</summary>
    public int? КаждыеМесяцев { get; set; }

    /// <summary>Каждые дней.</summary>
    public int? КаждыеДней { get; set; }

    /// <summary>Каждые км.</summary>
    public int? КаждыеКм { get; set; }

    /// <summary>Следующий км.</summary>
    public long? СледующийКм { get; set; }

    /// <summary>Статья операции.</summary>
    public Guid? СтатьяИд { get; set; }
    /// <summary>Статья операции.</summary>
    public Статья? Статья { get; set; }

    /// <summary>Сумма операции.</summary>
    public long? Сумма { get; set; }

    /// <summary>Счёт операции.</summary>
    public Guid? СчётИд { get; set; }
    /// <summary>Счёт операции.</summary>
    public Счёт? Счёт { get; set; }

    /// <summary>День месяца.</summary>
    public int? ДеньМесяца { get; set; }

    /// <summary>Отложено до.</summary>
    public DateOnly? ОтложеноДо { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Дата напоминания: отложенная, иначе срок действия.</summary>
    public DateOnly? Напомнить => ОтложеноДо ?? ДействуетДо;

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>Заранее, дней.</summary>
    public int ЗаДней { get; set; } = 14;

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Отметка о выполнении срока: что было и что стало.</summary>
public class ОтметкаСрока : Запись
{
    /// <summary>Срок.</summary>
    public required Guid СрокИд { get; set; }
    /// <summary>Срок.</summary>
    public Срок Срок { get; set; } = null!;

    /// <summary>Дата.</summary>
    public required DateOnly Дата { get; set; }

    /// <summary>Км.</summary>
    public long? Км { get; set; }

    /// <summary>Было до.</summary>
    public DateOnly? БылоДо { get; set; }

    /// <summary>Было км.</summary>
    public long? БылоКм { get; set; }

    /// <summary>Стало до.</summary>
    public DateOnly? СталоДо { get; set; }

    /// <summary>Стало км.</summary>
    public long? СталоКм { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }
}
