namespace CybeRio.App.ViewModels;

/// <summary>Строка остатка — подпись, остаток, изменение и признаки минуса и плюса.</summary>
public sealed record СтрокаРяда(string Подпись, string Остаток, string Изменение, bool Минус, bool Плюс);
