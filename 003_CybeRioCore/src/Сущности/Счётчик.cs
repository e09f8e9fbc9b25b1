namespace CybeRio.Core.Сущности;

/// <summary>
/// Счётчик: электричество, вода, газ, отопление.
/// Показания хранятся как есть; расход считается программой.
/// </summary>
public class Счётчик : Запись, IСПорядком
{
    /// <summary>Вид.</summary>
    public ВидСчётчика Вид { get; set; }

    /// <summary>Единица измерения.</summary>
    public Guid? ЕдиницаИзмеренияИд { get; set; }
    /// <summary>Единица измерения.</summary>
    public ЕдиницаИзмерения? ЕдиницаИзмерения { get; set; }

    /// <summary>Статья начислений.</summary>
    public Guid? СтатьяИд { get; set; }
    /// <summary>Статья начислений.</summary>
    public Статья? Статья { get; set; }

    /// <summary>Знаков после запятой в показаниях.</summary>
    public int Знаков { get; set; } = 3;

    /// <summary>Заводской номер.</summary>
    public string? Номер { get; set; }

    /// <summary>Дата следующей поверки.</summary>
    public DateOnly? ДатаПоверки { get; set; }

    /// <summary>Число зон тарифа.</summary>
    public int Зон { get; set; } = 1;

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>С какого дня месяца передавать показания.</summary>
    public int? ПередаватьС { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>По какой день месяца передавать показания.</summary>
    public int? ПередаватьПо { get; set; }
}

/// <summary>Показание счётчика: дата, значение. Замена — счётчик заменён на новый.</summary>
public class ПоказаниеСчётчика : Запись
{
    /// <summary>Счётчик.</summary>
    public required Guid СчётчикИд { get; set; }
    /// <summary>Счётчик.</summary>
    public Счётчик Счётчик { get; set; } = null!;

    /// <summary>Дата снятия.</summary>
    public DateOnly Дата { get; set; }

    /// <summary>Значение.</summary>
    public decimal Значение { get; set; }

    /// <summary>Показание второй зоны.</summary>
    public decimal? ЗначениеТ2 { get; set; }

    /// <summary>Показание третьей зоны.</summary>
    public decimal? ЗначениеТ3 { get; set; }

    /// <summary>Сумма по всем зонам.</summary>
    public decimal Итог => Значение + (ЗначениеТ2 ?? 0m) + (ЗначениеТ3 ?? 0m);

    /// <summary>Показание зоны по номеру, начиная с нуля.</summary>
    public decimal Зона(int номер) => номер switch { 0 => Значение, 1 => ЗначениеТ2 ?? 0m, _ => ЗначениеТ3 ?? 0m };

    /// <summary>Замена: счётчик заменён на новый.</summary>
    public bool Замена { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }
}
