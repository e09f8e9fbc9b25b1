namespace CybeRio.Core;

/// <summary>Брендинг программы: имя, фирменная гамма и логотип. Не задан — обычный вид.</summary>
public sealed class Бренд
{
    /// <summary>Текущий бренд; null — бренд не задан.</summary>
    public static Бренд? Текущий { get; set; }

    /// <summary>Название программы.</summary>
    public string? Программа { get; init; }

    /// <summary>Есть своя гамма цветов.</summary>
    public bool ЕстьГамма { get; init; }

    /// <summary>Байты логотипа.</summary>
    public byte[]? ЛоготипБайты { get; init; }
}
