namespace CybeRio.Core.Сущности;

/// <summary>Картинка товара: PNG или JPEG, в базе хранится как BLOB.</summary>
public class КартинкаТовара
{
    /// <summary>Товар.</summary>
    public Guid Ид { get; set; }
    
    /// <summary>Данные.</summary>
    public byte[] Данные { get; set; } = Array.Empty<byte>();
    
    /// <summary>Тип содержимого.</summary>
    public string? ТипСодержимого { get; set; }
}

/// <summary>Место хранения товара: шкаф, кладовка, балкон.</summary>
public class МестоТовара : Запись
{
    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Архивное.</summary>
    public bool	Архивное { get; set; }
    
    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Картинка места: PNG или JPEG, в базе хранится как BLOB.</summary>
public class КартинкаМеста
{
    /// <summary>Место.</summary>
    public Guid    Ид { get; set; }
    
    /// <summary>Данные.</summary>
    public byte[] Данные { get; set; } = Array.Empty<byte>();
    
    /// <summary>Тип содержимого.</summary>
    public string? ТипСодержимого { get; set; }
}
