namespace CybeRio.Data;

/// <summary>
/// <para type="summary">Как обстоят дела со сверкой счёта.</para>
/// </summary>
/// <param name="Дата">
/// <para type="element">Дата последней сверки счёта.</para>
/// <para>Пусто — счёт не сверялся.</para>
/// </param>
/// <param name="Нарушена">
/// <para type="element">Сверка нарушена.</para>
/// </param>
/// <param name="ЗаписейПосле">
/// <para type="element">Сколько записей прошло после сверки.</para>
/// </param>
/// <param name="ДвижениеНедавно">
/// <para type="element">По счёту недавно шли записи.</para>
/// </param>
public sealed record ОбзорСверки(DateOnly? Дата, bool Нарушена, int ЗаписейПосле, bool ДвижениеНедавно)
{
    /// <summary>
    /// Never-reconciled accounts wait only if there was recent movement; reconciled ones wait when
    /// broken or when any entry follows the reconciliation.
    /// </summary>
    public bool ЖдётСверки => Дата == null ? ДвижениеНедавно : Нарушена || ЗаписейПосле > 0;

    /// <summary>
    /// <para type="summary">Подпись о состоянии сверки: нарушена ли она и сколько записей прошло после неё.</para>
    /// </summary>
    public string Подпись
    {
        get
        {
            if (Дата is { } дата)
                return Нарушена
                    ? $"сверка {дата:dd.MM} нарушена"
                    : ЗаписейПосле > 0
                        ? $"сверено {дата:dd.MM}, после — {ЗаписейПосле} {Записей(ЗаписейПосле)}"
                        : $"сверено {дата:dd.MM}";

            // Never reconciled and no recent movement gives an empty label.
            return ДвижениеНедавно ? "сверка не записана" : string.Empty;
        }
    }

    /// <summary>
    /// Teens 11–14 are checked before the last digit: 21 gives "запись", 12 and 112 give "записей",
    /// 23 gives "записи".
    /// </summary>
    static string Записей(int н) =>
        (н % 100, н % 10) switch
        {
            (>= 11 and <= 14, _) => "записей",
            (_, 1) => "запись",
            (_, >= 2 and <= 4) => "записи",
            _ => "записей",
        };
}
