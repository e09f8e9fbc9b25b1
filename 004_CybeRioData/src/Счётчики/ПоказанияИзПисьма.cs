namespace CybeRio.Data.Счётчики;

/// Показания, которые пришли письмом.
public sealed record ПоказанияИзПисьма(
    string Файл, DateOnly Дата, string Откуда, IReadOnlyList<ПоказаниеИзПисьма> Показания)
{
    /// Письмо пришло вместе со счётом ЖКУ.
    public bool ИзСчёта { get; init; }
}
