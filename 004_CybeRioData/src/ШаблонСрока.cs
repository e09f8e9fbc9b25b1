using CybeRio.Core.Сущности;
using CybeRio.Data.Повторения;

namespace CybeRio.Data;

/// <summary>
/// Готовый шаблон повторяющегося срока для вида питомца: название, вид срока и период
/// в месяцах или днях. Флаг «Отмечен» говорит, включён ли срок по умолчанию.
/// </summary>
public sealed record ШаблонСрока(string Название, ВидСрока Вид,
    int? КаждыеМесяцев, int? КаждыеДней, bool Отмечен = true)
{
    /// <summary>За сколько дней напомнить: чем короче период, тем ближе напоминание;
    /// для сроков в месяцах и разовых — за две недели.</summary>
    public int ЗаДней => Заранее(КаждыеДней);

    /// <summary>
    /// A null period (month-based or one-off) matches no bound and gets 14 days. For example, every
    /// 7 days gives 1, every 30 gives 3, every 42 gives 7, and every 90 gives 14. Zero or negative
    /// days give 1.
    /// </summary>
    public static int Заранее(int? каждыеДней) => каждыеДней switch
    {
        <= 7 => 1,
        <= 31 => 3,
        <= 62 => 7,
        _ => 14,
    };

    /// <summary>Читаемый повтор.</summary>
    public string Повтор => КаждыеДней switch
    {
        { } d => "раз в " + d + " " + Склонить(d, "день", "дня", "дней"),
        _ => КаждыеМесяцев switch
        {
            { } m => m == 12 ? "раз в год" : "раз в " + m + " " + Склонить(m, "месяц", "месяца", "месяцев"),
            _ => "разово",
        },
    };

    private static string Склонить(int n, string один, string два, string пять)
        => Расписание.Склонить(n, один, два, пять);
}
