using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>
/// Предмет на поле: слово или вещь, с положением, лицом и направлением.
/// </summary>
public sealed class Предмет
{
    public int Id { get; init; }
    public string Имя { get; set; } = "";
    public bool Слово { get; init; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Лицо { get; set; } = -1;
    public int Dx { get; set; } = 1;
    public int Dy { get; set; }

    /// <summary>Независимая копия предмета.</summary>
    public Предмет Копия() => new()
    {
        Id = Id, Слово = Слово, Имя = Имя, X = X, Y = Y, Лицо = Лицо, Dx = Dx, Dy = Dy,
    };
}
