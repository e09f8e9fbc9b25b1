namespace CybeRio.Data;

/// <summary>
/// Цель от желания до <b>намерения</b>.
///
/// <paramref name="НеВСчёте"/> — слова, почему желание пока не в счёте (<c>null</c>, когда в
/// счёте).
/// </summary>
public sealed record ЦельВНамерении(
    string Название,
    DateOnly? Срок,
    long ВМесяц,
    long ЗаОтрезок,
    Guid? Смысл,
    string? НеВСчёте)
{
    /// <summary>Входит ли в счёт месяца (вошла — стоит в расходах ровно столько).</summary>
    public bool ВСчёте => НеВСчёте is null && ЗаОтрезок > 0;
}
