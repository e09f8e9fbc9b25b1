namespace CybeRio.Core.Сущности;

/// <summary>
/// Единица учёта: всё, чем можно владеть и перемещать.
/// </summary>
public class ЕдиницаУчёта : Запись
{
    /// <summary>Вид.</summary>
    public ВидЕдиницы Вид { get; set; }

    /// <summary>Код, для валют по ISO 4217.</summary>
    public string Код { get; set; } = string.Empty;

    /// <summary>Базовая единица учёта.</summary>
    public bool Базовая { get; set; }

    /// <summary>Знаков после запятой в балансе и остатках.</summary>
    public int	ЗнаковПослеЗапятой { get; set; } = 2;

    /// <summary>Архивная.</summary>
    public bool	Архивная { get; set; }

    /// <summary>Цены по датам.</summary>
    public List<ЦенаЕдиницы> Цены { get; } = [];

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Обозначение.</summary>
    public string	Символ { get; set; } = string.Empty;
}

/// <summary>Цена одной единицы учёта за одну дату.</summary>
public class ЦенаЕдиницы : Запись
{
    /// <summary>Единица учёта.</summary>
    public required Guid ЕдиницаИд { get; set; }
    /// <summary>Единица учёта.</summary>
    public ЕдиницаУчёта Единица { get; set; } = null!;

    /// <summary>С этой даты действует до следующей.</summary>
    public required DateOnly Дата { get; set; }

    /// <summary>Номинал: за сколько единиц указана цена.</summary>
    public int Номинал { get; set; } = 1;

    /// <summary>Цена в базовой единице.</summary>
    public required long ЦенаВБазовой { get; set; }

    /// <summary>Цена за одну единицу.</summary>
    public decimal ЗаОдну => Номинал > 0
        ? (decimal)ЦенаВБазовой / Номинал
        : 0m;

    /// <summary>Источник.</summary>
    public ИсточникЦены Источник { get; set; }
}
