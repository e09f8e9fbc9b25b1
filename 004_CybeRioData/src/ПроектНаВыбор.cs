using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Проект для выпадающего списка: компактная строка.</summary>
public sealed record ПроектНаВыбор(Guid Ид, string Название, string Подпись)
{
    /// <summary>
    /// Not a constructor parameter, so false unless set by an initializer.
    /// </summary>
    public bool Рядом { get; init; }
}
