using CybeRio.Core;

namespace CybeRio.Data;

public sealed record ИтогВещи(
    Guid СчётИд, string Название, ВидСчёта Вид,
    bool Портфель, string Значок, string Цвет,
    string Единица, int ЗнаковЕдиницы, bool СвояЕдиница,
    Guid? ПроектИд, string? Проект, DateOnly? Владеем, int Месяцев,
    long СтоитВСвоей, long? Стоит, long Вложено, long Изъято, long Иное, long Переоценка,
    long? Курсовая, long Потрачено, long Принесла,
    int ЗаписейРасходов, int ЗаписейДоходов, int ЗаписейБезКурса)
{
    /// <summary>
    /// Null when Стоит is null. Example: worth 1000, put in 800, taken out 100, other 0 gives 300.
    /// </summary>
    public long? ИзменениеСтоимости => Стоит - (Вложено - Изъято + Иное);
    /// <summary>
    /// Stays null whenever the change in worth is null, even with spending and income known.
    /// </summary>
    public long? Итог => Принесла - Потрачено + ИзменениеСтоимости;

    /// <summary>Средний чистый расход на владение за месяц. Пока ни месяца нет — ноль.</summary>
    public long ВМесяц => Месяцев > 0 ? (Потрачено - Принесла) / Месяцев : 0;

    public bool БезЦены => Стоит is null;

    /// <summary>Вещи назначен проект — её расходы и доходы считаются по нему.</summary>
    public bool ЕстьПроект => ПроектИд is not null;
}
