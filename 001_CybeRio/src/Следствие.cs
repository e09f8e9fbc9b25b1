using System.Collections.Generic;
namespace CybeRio.Головоломка;

/// <summary>Изменение значений в ячейке: какие значения появились и какие пропали</summary>
public sealed record Следствие(
    int Id,
    int X,
    int Y,
    List<string> Появились,
    List<string> Пропали);
