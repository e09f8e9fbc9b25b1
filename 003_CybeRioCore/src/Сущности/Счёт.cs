namespace CybeRio.Core.Сущности;

/// <summary>
/// Счёт: копилка, карта, ипотека, акции - что угодно, где бывают
/// остатки, поступления и расходы.
/// </summary>
public class Счёт : Запись, IДерево
{
    /// <summary>Избранное.</summary>
    public bool Избранное { get; set; }

    /// <summary>Порядок в избранном.</summary>
    public int ПорядокИзбранного { get; set; }

    /// <summary>Родитель пути.</summary>
    public Guid? РодительИд { get; set; }

    /// <summary>Родитель.</summary>
    public Счёт? Родитель { get; set; }

    /// <summary>Потомки.</summary>
    public List<Счёт> Потомки { get; } = [];

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Это группа.</summary>
    public bool ЭтоГруппа { get; set; }

    /// <summary>Путь.</summary>
    public string Путь { get; set; } = string.Empty;

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;

    /// <summary>Единица учёта и валюта: один и тот же, в котором считают.</summary>
    public required Guid   ЕдиницаИд { get; set; }
    /// <summary>Единица учёта и валюта: один и тот же, в котором считают.</summary>
    public ЕдиницаУчёта Единица { get; set; } = null!;

    /// <summary>Вид.</summary>
    public ВидСчёта Вид { get; set; }

    /// <summary>Цвет.</summary>
    public string? Цвет { get; set; }

    /// <summary>Значок.</summary>
    public string? Значок { get; set; }

    /// <summary>Архивный.</summary>
    public bool Архивный { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Не входит в баланс и итоги.</summary>
    public bool ВнеИтогов { get; set; }

    /// <summary>Проект по умолчанию.</summary>
    public Guid? ПроектИд { get; set; }
    /// <summary>Проект по умолчанию.</summary>
    public Проект? Проект { get; set; }

    /// <summary>Смысл по умолчанию.</summary>
    public Guid? СмыслИд { get; set; }

    /// <summary>Ревизия смысла (UTC).</summary>
    public DateTime? СмыслРевизияUtc { get; set; }

    /// <summary>Кредитный лимит.</summary>
    public long? КредитныйЛимит { get; set; }

    /// <summary>День платежа.</summary>
    public int? ДеньПлатежа { get; set; }

    /// <summary>Остаток показывать как в банке.</summary>
    public bool ОстатокКакВБанке { get; set; }

    /// <summary>Портфель.</summary>
    public bool Портфель { get; set; }

    /// <summary>Ставка в сотых долях процента.</summary>
    public int? СтавкаСотых { get; set; }

    /// <summary>Начислять раз в столько месяцев.</summary>
    public int? НачислятьРазВМесяцев { get; set; }

    /// <summary>День начисления.</summary>
    public int? ДеньНачисления { get; set; }

    /// <summary>На какой счёт начислять.</summary>
    public Guid? СчётНачисленияИд { get; set; }

    /// <summary>Счёт, куда зачислять начисление.</summary>
    public Счёт? СчётНачисления { get; set; }

    /// <summary>Статья начисления.</summary>
    public Guid? СтатьяНачисленияИд { get; set; }

    /// <summary>Статья начисления.</summary>
    public Статья? СтатьяНачисления { get; set; }

    /// <summary>Банк.</summary>
    public string? Банк { get; set; }

    /// <summary>Дата окончания.</summary>
    public DateOnly? ДатаОкончания { get; set; }
}
