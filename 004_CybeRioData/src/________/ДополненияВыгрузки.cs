namespace CybeRio.Data.Выгрузка;

/// <summary>Когда календарь напоминает о событии.</summary>
public enum НапоминаниеКалендаря
{
    /// <summary>Без напоминаний.</summary>
    Нет,
    /// <summary>В день события, в 9:00.</summary>
    ВДень,
    /// <summary>За день, в 9:00.</summary>
    ЗаДень,
    /// <summary>За три дня, в 9:00.</summary>
    ЗаТриДня,
    /// <summary>То же, что <see cref="ВДень"/>.</summary>
    ВСобытии = ВДень,
}

public sealed partial class СлужбаВыгрузки
{
    /// <summary>Лист, в который пишутся строки статей.</summary>
    private struct SheetHandle
    {
        public КнигаXlsx.Лист лист;
    }

    /// <summary>Лист ветки статей и итоги её верхних строк по месяцам.</summary>
    private struct SheetTotals
    {
        public КнигаXlsx.Лист лист;
        public decimal[] итогМесяцев;
    }
}
