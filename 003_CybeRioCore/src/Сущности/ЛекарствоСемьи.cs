namespace CybeRio.Core.Сущности;

/// <summary>Лекарство человека: приём в день, остаток, срок годности и примечание.</summary>
public class ЛекарствоСемьи : Запись, IСПорядком
{
    /// <summary>Человек.</summary>
    public required Guid ЧеловекИд { get; set; }
    /// <summary>Человек.</summary>
    public ЧеловекСемьи Человек { get; set; } = null!;

    /// <summary>Таблеток в день.</summary>
    public required decimal ВДень { get; set; }

    /// <summary>Таблеток в упаковке.</summary>
    public required int ВУпаковке { get; set; }

    /// <summary>Остаток на дату _ОстатокНа_.</summary>
    public required decimal Остаток { get; set; }

    /// <summary>Дата, от которой считается остаток.</summary>
    public required DateOnly ОстатокНа { get; set; }

    /// <summary>Статья.</summary>
    public Guid? СтатьяИд { get; set; }
    /// <summary>Статья.</summary>
    public Статья? Статья { get; set; }

    /// <summary>Срок годности.</summary>
    public Guid? СрокИд { get; set; }
    /// <summary>Срок годности.</summary>
    public Срок? Срок { get; set; }

    /// <summary>Заранее, дней.</summary>
    public int ЗаДней { get; set; } = 4;

    /// <summary>Лекарство закрыто.</summary>
    public bool Закрыто { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }

    /// <summary>Порядок.</summary>
    public int Порядок { get; set; }

    /// <summary>Название.</summary>
    public string Название { get; set; } = string.Empty;
}

/// <summary>Отметка о посещении занятия человеком: была или не была.</summary>
public class ПосещениеСемьи : Запись
{
    /// <summary>Занятие.</summary>
    public required Guid ЗанятиеИд { get; set; }
    /// <summary>Занятие.</summary>
    public ЗанятиеСемьи Занятие { get; set; } = null!;

    /// <summary>Дата занятия.</summary>
    public required DateOnly Дата { get; set; }

    /// <summary>Был.</summary>
    public bool Был { get; set; }

    /// <summary>Примечание.</summary>
    public string? Примечание { get; set; }
}
