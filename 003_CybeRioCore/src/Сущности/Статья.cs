namespace CybeRio.Core.Сущности;

/// <summary>Статья учёта операций: папка, цвет и прочее.</summary>
public class Статья : Запись, IДерево
{
    /// <summary>Избранное.</summary>
    public bool      Избранное { get; set; }

    /// <summary>Порядок в избранном.</summary>
    public int	ПорядокИзбранного { get; set; }

    /// <summary>Родитель пути.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Родитель.</summary>
    public Статья? Родитель { get; set; }

    /// <summary>Потомки.</summary>
    public List<Статья> Потомки { get; } = [];

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Путь.</summary>
    public string Путь { get; set; } = string.Empty;

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Тип.</summary>
    public ТипСтатьи Тип { get; set; }

    /// <summary>Цвет.</summary>
    public string? Цвет { get; set; }

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Архивная.</summary>
    public bool Архивная { get; set; }

    /// <summary>Сумма по умолчанию.</summary>
    public long? СуммаПоУмолчанию { get; set; }

    /// <summary>Единица учёта (валюта) по умолчанию.</summary>
    public Guid? ЕдиницаПоУмолчаниюИд { get; set; }
    /// <summary>Единица учёта (валюта).</summary>
    public ЕдиницаУчёта? ЕдиницаПоУмолчанию { get; set; }

    /// <summary>Единица измерения по умолчанию.</summary>
    public Guid? ЕдиницаИзмеренияПоУмолчаниюИд { get; set; }
    /// <summary>Единица измерения.</summary>
    public ЕдиницаИзмерения? ЕдиницаИзмеренияПоУмолчанию { get; set; }

    /// <summary>Смысл по умолчанию.</summary>
    public Guid? СмыслИд { get; set; }

    /// <summary>Ревизия смысла (UTC).</summary>
    public DateTime? СмыслРевизияUtc { get; set; }
}
