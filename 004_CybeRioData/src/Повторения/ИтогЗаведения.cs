namespace CybeRio.Data.Повторения;

/// <summary>Итог заведения: сколько заведено и какие беды встретились.</summary>
public sealed record ИтогЗаведения(
    int Заведено,
    IReadOnlyList<string> Беды);
