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
    /// <summary>Пути групп товаров по всем товарам базы, архивным тоже.</summary>
    private sealed class GoodsLookup
    {
        public Dictionary<Guid, ProductNode<Guid, string, Guid?>> всеТовары = new();

        /// <summary>Группа товара от корня: «Еда / Крупы»; без группы — пусто.</summary>
        internal string BuildProductPath(СтрокаТовара т)
        {
            var части = new List<string>();
            var видели = new HashSet<Guid>();
            for (Guid? ид = т.РодительИд; ид is { } г && видели.Add(г) && всеТовары.TryGetValue(г, out var группа); ид = группа.РодительИд)
                части.Insert(0, группа.Название);
            return string.Join(" / ", части);
        }
    }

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
