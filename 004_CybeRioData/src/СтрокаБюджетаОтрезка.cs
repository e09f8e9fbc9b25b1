using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Data;

namespace CybeRio.Data;

/// <summary>
/// Одна строка бюджетного отрезка: категория или цель сбережений с планом
/// и фактом. Остаток считается относительно плана.
/// </summary>
public sealed record СтрокаБюджетаОтрезка(
    ВидСтрокиБюджета Вид,
    Guid Ид,
    string Название,
    string? Цвет,
    string? Значок,
    long План,
    long Факт,
    long Обычно,
    int Записей,
    bool Выбрана,
    bool Доход = false,
    long? ОстатокПрошлого = null,
    string? Примечание = null,
    string? ПеренестиВ = null,
    bool БезУточнения = false)
{
    /// <summary>Сколько осталось до плана; меньше нуля — перерасход.</summary>
    public long Остаток => План - Факт;

    /// <summary>Был ли у прошлого ненулевой остаток (null — не переносился).</summary>
    public bool ЕстьОстатокПрошлого => ОстатокПрошлого is not (null or 0);

    /// <summary>У категории задан план; без него её только учитывать, не «расходовать».</summary>
    public bool ЕстьПлан => План > 0;

    /// <summary>
    /// Потрачено сверх плана. У дохода и у строки без плана не бывает.
    /// </summary>
    public bool Перерасход => !Доход && План > 0 && Факт > План;

    /// <summary>
    /// Для дохода: в Факте набралась сумма плана или больше.
    /// </summary>
    public bool Выполнен => Доход && План > 0 && Факт >= План;
}

/// <summary>
/// Содержание бюджета за отрезок: его строки, дни и суммы по плану и факту.
/// </summary>
public sealed record БюджетОтрезка(
    DateOnly С,
    DateOnly По,
    IReadOnlyList<СтрокаБюджетаОтрезка> Строки,
    int ДнейВсего,
    int ДнейПрошло)
{
    /// <summary>Строки расходов — они составляют суммы бюджета.</summary>
    public IEnumerable<СтрокаБюджетаОтрезка> Расходы => Строки.Where(с => !с.Доход);

    /// <summary>Строки доходов; в итогах расходов не участвуют.</summary>
    public IEnumerable<СтрокаБюджетаОтрезка> Доходы => Строки.Where(с => с.Доход);

    /// <summary>
    /// Only expense rows count here. With expense plans of 500 and 300 and an income plan of 1000,
    /// this gives 800. Enumerable.Sum over long is checked, so an overflowing total throws
    /// OverflowException instead of wrapping.
    /// </summary>
    public long ПланВсего => Расходы.Sum(с => с.План);

    /// <summary>
    /// Includes expense rows with and without a plan, so it always equals ФактПоПлановым plus
    /// ФактБезПлана.
    /// </summary>
    public long ФактВсего => Расходы.Sum(с => с.Факт);

    /// <summary>Сколько потрачено по строкам расходов с планом.</summary>
    public long ФактПоПлановым =>

        Расходы.Where(с => с.ЕстьПлан).Sum(с => с.Факт);

    /// <summary>Сколько ушло по строкам расходов без плана.</summary>
    public long ФактБезПлана =>

        Расходы.Where(с => !с.ЕстьПлан).Sum(с => с.Факт);

    /// <summary>Есть ли строки с планом.</summary>
    public bool ЕстьПлан => Строки.Any(с => с.ЕстьПлан);

    /// <summary>
    /// Сколько доходов предполагается по плану. Без строк доходов возвращает 0.
    /// </summary>
    public long ПланДоходов => Доходы.Sum(с => с.План);

    /// <summary>
    /// Counts every income row, including those without a plan.
    /// </summary>
    public long ФактДоходов => Доходы.Sum(с => с.Факт);

    /// <summary>
    /// True only when some income row has a plan above zero. Zero or negative plans don't count.
    /// </summary>
    public bool ЕстьПланДоходов => Доходы.Any(с => с.ЕстьПлан);

    /// <summary>Сколько свободных денег останется после выполнения плана расходов.</summary>
    public long ОстанетсяПоПлану => ПланДоходов - ПланВсего;
}
