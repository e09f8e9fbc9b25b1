namespace CybeRio.Core.Сущности;

/// <summary>Касса класса: счёт, проект, архив и порядок.</summary>
public class КассаКласса : Запись, IСПорядком
{
    /// <summary>Счёт кассы.</summary>
    public required Guid СчётИд { get; set; }
    /// <summary>Счёт кассы.</summary>
    public Счёт Счёт { get; set; } = null!;

    /// <summary>Проект; пусто - без проекта.</summary>
    public Guid? ПроектИд { get; set; }
    /// <summary>Проект; пусто - без проекта.</summary>
    public Проект? Проект { get; set; }

    /// <summary>Архивная касса.</summary>
    public bool Архивная { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Семья в кассе класса.</summary>
public class СемьяКласса : Запись, IСПорядком
{
    /// <summary>Касса, к которой относится семья.</summary>
    public required Guid КассаИд { get; set; }
    /// <summary>Касса, к которой относится семья.</summary>
    public КассаКласса Касса { get; set; } = null!;

    /// <summary>Контакт семьи; пусто - без контакта.</summary>
    public Guid? КонтактИд { get; set; }
    /// <summary>Контакт семьи; пусто - без контакта.</summary>
    public Контакт? Контакт { get; set; }

    /// <summary>Архивная семья.</summary>
    public bool Архивная { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Сбор кассы: сумма с семьи, дата, срок, проект и закрытие.</summary>
public class СборКассы : Запись
{
    /// <summary>Касса.</summary>
    public required Guid КассаИд { get; set; }
    /// <summary>Касса.</summary>
    public КассаКласса Касса { get; set; } = null!;

    /// <summary>Срок: дата оплаты или пусто.</summary>
    public DateOnly? Срок { get; set; }

    /// <summary>Сумма с одной семьи.</summary>
    public long СНаСемью { get; set; }

    /// <summary>Дата сбора.</summary>
    public DateOnly Дата { get; set; }

    /// <summary>Проект.</summary>
    public Guid? ПроектИд { get; set; }
    /// <summary>Проект.</summary>
    public Проект? Проект { get; set; }

    /// <summary>Сбор закрыт.</summary>
    public bool Закрыт { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Взнос семьи по сбору: операция перевода.</summary>
public class ВзносКассы : Запись
{
    /// <summary>Сбор.</summary>
    public required Guid СборИд { get; set; }
    /// <summary>Сбор.</summary>
    public СборКассы Сбор { get; set; } = null!;

    /// <summary>Семья.</summary>
    public required Guid СемьяИд { get; set; }
    /// <summary>Семья.</summary>
    public СемьяКласса Семья { get; set; } = null!;

    /// <summary>Операция взноса.</summary>
    public required Guid ОперацияИд { get; set; }
    /// <summary>Операция взноса.</summary>
    public Операция Операция { get; set; } = null!;
}
