using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Строка прогноза по статье: обычная, наименьшая и наибольшая сумма за месяц, уже потраченное, план и ожидание.</summary>
public sealed record СтрокаПрогноза(
    Guid СтатьяИд,
    string Название,
    ТипСтатьи Тип,
    long Обычно,
    long Наименьшее,
    long Наибольшее,
    long УжеВЭтом,
    long Запланировано,
    long Ожидается,
    int МесяцевСДанными,
    int МесяцевСПланом = 0,
    int МесяцевЗаПланом = 0)
{
    /// <summary>Счёт плана есть, когда план был хотя бы в двух месяцах.</summary>
    public bool ЕстьСчётПлана => МесяцевСПланом >= 2;

    /// <summary>Словами — «за план выходили X из Y».</summary>
    public string ЗаПланомСловами =>
        $"за план выходили {МесяцевЗаПланом} из {МесяцевСПланом}";
}

/// <summary>
/// Totals of spending and income for one month, dated by Начало; Прогноз marks a forecast month as
/// opposed to an actual one.
/// </summary>
public sealed record МесяцПрогноза(
    DateOnly Начало,
    long Расход,
    long Доход,
    bool Прогноз);
