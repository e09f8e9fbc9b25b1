using System.Text.Json.Serialization;

namespace CybeRio.Core.Сущности;

/// <summary>
/// Вопрос сценария: одно значение, что надо спросить у человека
/// перед проведением. Имя строки формул - латинское и уникальное
/// в пределах сценария.
/// </summary>
public class ВопросСценария : Запись
{
    /// <summary>Сценарий.</summary>
    public required Guid СценарийИд { get; set; }
    /// <summary>Сценарий.</summary>
    public Сценарий	Сценарий { get; set; } = null!;

    /// <summary>Латинское имя строки формулы</summary>
    public string        Ключ { get; set; } = string.Empty;

    /// <summary>Что писать в окне ввода.</summary>
    public string Подпись { get; set; } = string.Empty;

    /// <summary>По умолчанию.</summary>
    public string? Умолчание { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }
}

/// <summary>
/// Сценарий: несколько операций с известными сочетаниями, готовые
/// к проведению одной кнопкой. Все в одной группе.
/// </summary>
public class Сценарий : Запись
{
    /// <summary>Избранное.</summary>
    public bool Избранное { get; set; }

    /// <summary>Порядок в избранном.</summary>
    public int ПорядокИзбранного { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Порядок.</summary>
    public int	Порядок { get; set; }

    /// <summary>Архивный.</summary>
    public bool	Архивный { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Вопросы.</summary>
    public List<ВопросСценария> Вопросы { get; } = [];
    /// <summary>Строки.</summary>
    public List<СтрокаСценария> Строки { get; } = [];
}

/// <summary>Строка сценария: одна операция.</summary>
public class СтрокаСценария : Запись
{
    /// <summary>Сценарий.</summary>
    public required Guid СценарийИд { get; set; }
    /// <summary>Сценарий.</summary>
    public Сценарий	Сценарий { get; set; } = null!;

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Вид.</summary>
    public ВидОперации	Вид { get; set; }

    /// <summary>Счёт.</summary>
    public Guid	СчётИд { get; set; }
    /// <summary>Счёт.</summary>
    public Счёт	Счёт { get; set; } = null!;

    /// <summary>Счёт куда.</summary>
    public Guid?	СчётКудаИд { get; set; }

    /// <summary>Счёт куда.</summary>
    public Счёт?	СчётКуда { get; set; }

    /// <summary>Статья.</summary>
    public Guid? СтатьяИд { get; set; }
    /// <summary>Статья.</summary>
    public Статья? Статья { get; set; }

    /// <summary>Проект.</summary>
    public Guid? ПроектИд { get; set; }
    /// <summary>Проект.</summary>
    public Проект?	Проект { get; set; }
    
    /// <summary>Магазин.</summary>
    public Guid? МагазинИд { get; set; }

    /// <summary>Контакт.</summary>
    public Guid? КонтактИд { get; set; }

    /// <summary>Участник.</summary>
    public Guid? УчастникИд { get; set; }

    /// <summary>
    /// Формула суммы: число или выражение с ответами на вопросы сценария.
    /// </summary>
    public string СуммаФормула { get; set; } = string.Empty;

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }
}

/// <summary>Запуск сценария: дата, ответы и группа проведённых операций.</summary>
public class ЗапускСценария : Запись
{
    /// <summary>Сценарий.</summary>
    public required Guid СценарийИд { get; set; }
    /// <summary>Сценарий.</summary>
    public Сценарий Сценарий { get; set; } = null!;

    /// <summary>Дата.</summary>
    public DateOnly Дата { get; set; }

    /// <summary>Группа операций запуска.</summary>
    public Guid ГруппаИд { get; set; }

    /// <summary>Ответы на вопросы.</summary>
    public string? Ответы { get; set; }
}
