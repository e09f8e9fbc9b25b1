namespace CybeRio.Core.Сущности;

/// <summary>Товар, вещь: двери, компьютер, книга.</summary>
public class Товар : Запись
{
    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Родитель.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Родитель.</summary>
    public Товар? Родитель { get; set; }
    /// <summary>Потомки.</summary>
    public List<Товар> Потомки { get; set; } = [];

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Единица измерения товара.</summary>
    public Guid? ЕдиницаИзмеренияИд { get; set; }

    /// <summary>Единица измерения товара.</summary>
    public ЕдиницаИзмерения? ЕдиницаИзмерения { get; set; }

    /// <summary>Цена продажи.</summary>
    public long? ЦенаПродажи { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}
