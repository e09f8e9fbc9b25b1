namespace CybeRio.Core.Сущности;

/// <summary>
/// Проект: срезать траты и доходы независимо от папки и счёта.
/// Иерархия - своя, от самого крупного к подробнейшему.
/// </summary>
public class Проект: Запись, IДерево
{
    /// <summary>Родитель пути.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Родитель.</summary>
    public Проект? Родитель { get; set; }
    /// <summary>Потомки.</summary>
    public List<Проект> Потомки { get; } = [];

    /// <summary>Путь.</summary>
    public string Путь { get; set; } = string.Empty;

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Свой порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Цвет.</summary>
    public string? Цвет { get; set; }

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Открыт. Можно закрывать, чтобы не мешался в выборе.</summary>
    public bool Открыт { get; set; } = true;

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Дата начала.</summary>
    public DateOnly? ДатаНачала { get; set; }

    /// <summary>Дата окончания.</summary>
    public DateOnly? ДатаОкончания { get; set; }

    /// <summary>Смета: плановая сумма.</summary>
    public long? Смета { get; set; }

    /// <summary>Дата закрытия; пусто - не закрыт.</summary>
    public DateOnly? ДатаЗакрытия { get; set; }
}
