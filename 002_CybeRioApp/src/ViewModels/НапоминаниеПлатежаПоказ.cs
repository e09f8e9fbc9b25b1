namespace CybeRio.App.ViewModels;

/// <summary>Строка списка напоминаний о платежах.</summary>
public sealed record НапоминаниеПлатежаПоказ(Guid Ид, string Название, string Когда, string Сумма, bool Пора)
{
    /// <summary>
    /// An empty string means no amount.
    /// </summary>
    public bool ЕстьСумма => Сумма.Length > 0;
}
