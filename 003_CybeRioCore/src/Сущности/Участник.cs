namespace CybeRio.Core.Сущности;

/// <summary>
/// Участник: человек или организация, кто участвует в операции.
/// </summary>
public class Участник: Запись, IВложенный, IСПорядком
{
    /// <summary>Родитель пути.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Ревизия состава группы (UTC).</summary>
    public DateTime?        ГруппаРевизияUtc { get; set; }

    /// <summary>Цвет.</summary>
    public string? Цвет { get; set; }

    /// <summary>Свой порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>Будет записан в операции по умолчанию.</summary>
    public bool ПоУмолчанию { get; set; }

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Единица измерения: килограмм, литр, пара.</summary>
public class ЕдиницаИзмерения : Запись, IСПорядком
{
    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Обозначение: кг, л, шт.</summary>
    public string        Обозначение { get; set; } = string.Empty;

    /// <summary>Знаков после запятой в количестве.</summary>
    public int ЗнаковПослеЗапятой { get; set; } = 3;

    /// <summary>Свой порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Архивная.</summary>
    public bool Архивная { get; set; }
}

/// <summary>Магазин.</summary>
public class Магазин : Запись, IВложенный, IСПорядком
{
    /// <summary>Родитель пути.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Ревизия состава группы (UTC).</summary>
    public DateTime?           ГруппаРевизияUtc { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Контакт: человек, организация или банк.</summary>
public class Контакт : Запись, IВложенный, IСПорядком
{
    /// <summary>Вид.</summary>
    public ВидКонтакта Вид { get; set; }

    /// <summary>Родитель пути.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Ревизия состава группы (UTC).</summary>
    public DateTime?           ГруппаРевизияUtc { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Смысл операции.</summary>
public class Смысл : Запись, IСПорядком
{
    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Цвет.</summary>
    public string?       Цвет { get; set; }

    /// <summary>Значок.</summary>
    public string?   Значок { get; set; }

    /// <summary>Порядок.</summary>
    public int		Порядок { get; set; }
}

/// <summary>Эпоха: период учёта, начиная с даты.</summary>
public class Эпоха : Запись
{
    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Дата начала.</summary>
    public DateOnly Начало { get; set; }
}

/// <summary>Аватар участника: PNG или JPEG, в базе хранится как BLOB.</summary>
public class АватарУчастника
{
    /// <summary>Участник.</summary>
    public Guid Ид { get; set; }

    /// <summary>Данные.</summary>
    public byte[] Данные { get; set; } = Array.Empty<byte>();

    /// <summary>Тип содержимого.</summary>
    public string? ТипСодержимого { get; set; }
}

/// <summary>Картинка проекта: PNG или JPEG, в базе хранится как BLOB.</summary>
public class КартинкаПроекта
{
    /// <summary>Проект.</summary>
    public Guid   Ид { get; set; }
    
    /// <summary>Данные.</summary>
    public byte[] Данные { get; set; } = Array.Empty<byte>();
    
    /// <summary>Тип содержимого.</summary>
    public string? ТипСодержимого { get; set; }
}
