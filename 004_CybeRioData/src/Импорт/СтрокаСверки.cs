namespace CybeRio.Data.Импорт;

/// <summary>
/// Сверка остатка одного счёта после переноса: сколько было в старой базе и сколько стало в новой
/// (в единице счёта), с разбором и перечнем расхождений.
/// </summary>
public sealed record СтрокаСверки(string Счёт, decimal Было, decimal Стало, string Единица, string Разбор, IReadOnlyList<string> Расхождения)
{
    public bool Сходится => Было == Стало;
}
