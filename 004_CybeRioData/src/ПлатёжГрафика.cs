namespace CybeRio.Data;

/// <summary>Платёж графика по конкретному кредиту/ипотеке.</summary>
public sealed record ПлатёжГрафика(
    Guid КредитИд,
    string Название,
    DateOnly Дата,
    long Тело,
    long Проценты,
    int Номер,
    int Всего);
