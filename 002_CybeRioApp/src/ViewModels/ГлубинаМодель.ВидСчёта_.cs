/*
 * Holds shared helpers for the depth view model: a lookup of account kinds read from the database
 * once and then cached in _видыСчетов, fixed colours and brushes, month names in four Russian
 * grammatical cases, and formatters for stock months. ЛестницаИз turns a climate year's sums into
 * fractional shares paired with the colour of each meaning from _смыслы. ВыбранМесяц and
 * ПереломЗасчитан compare against the _месяцЗапаса and _неТо fields.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Головоломка;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлубинаМодель : ObservableObject
{
    // Виды счетов — из базы один раз.
    private ВидСчёта? ВидСчёта_(Guid? ид)
    {
        // A null id returns null at once, without opening a database context.
        if (ид is not { } сч) return null;
        // The dictionary is filled on the first call with a non-null id. It is never refreshed
        // afterwards, so an account added later is looked up as unknown and yields null.
        if (_видыСчетов is null)
        {
            // The context exists only for this one query and is disposed straight after it. Only
            // the id and kind columns are read, without change tracking.
            using var контекст = _сессия.СоздатьКонтекст();
            _видыСчетов = контекст.Счета.AsNoTracking()
                          .Select(с => new { с.Ид, с.Вид }).ToList()
                          .ToDictionary(с => с.Ид, с => с.Вид);
        }
        // An id that is missing from the cached dictionary gives null, the same result as a null
        // id.
        return _видыСчетов.TryGetValue(сч, out var вид) ? вид : null;
    }

    /// <summary>
    /// Numbers are formatted with a comma as the decimal separator. For example, МесяцевСтрокой
    /// turns 1.26 into "1,3".
    /// </summary>
    private static readonly System.Globalization.CultureInfo Ру = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    private bool ВыбранМесяц(CybeRio.Data.МесяцЗапаса м) => м.Ключ == _месяцЗапаса;

    private static readonly Color[] ЦветаЭпох =
    [
        Color.FromRgb(91, 141, 184),  // синий
        Color.FromRgb(201, 115, 58),  // оранжевый
        Color.FromRgb(44, 122, 95),   // зелёный
        Color.FromRgb(142, 107, 176), // фиолетовый
        Color.FromRgb(160, 138, 46),  // оливковый
        Color.FromRgb(181, 84, 74),   // терракотовый
        Color.FromRgb(79, 138, 158),  // бирюзовый
        Color.FromRgb(107, 127, 58),  // тимьяновый
    ];
    /// <summary>
    /// This has the same RGB value as Серый.
    /// </summary>
    private static readonly Color ЦветБезСмысла = Color.FromRgb(141, 134, 119);

    public static readonly Color ЦветКамнепада = Color.FromRgb(160, 101, 63);
    public static readonly Color ЦветФонтана = Color.FromRgb(62, 127, 168);

    /// <summary>
    /// These brushes are immutable and static, so they are created once and every view shares them.
    /// </summary>
    public static IBrush КистьКамнепада { get; } = new ImmutableSolidColorBrush(ЦветКамнепада);
    public static IBrush КистьФонтана { get; } = new ImmutableSolidColorBrush(ЦветФонтана);

    /// <summary>
    /// This is the same green as the third entry of ЦветаЭпох.
    /// </summary>
    public static readonly Color ЦветСосуда = Color.FromRgb(44, 122, 95);
    public static IBrush КистьСосуда { get; } = new ImmutableSolidColorBrush(ЦветСосуда);

    private static readonly Color Тёплый = Color.FromRgb(192, 88, 62);
    private static readonly Color Холодный = Color.FromRgb(63, 120, 168);

    private static readonly Color Янтарь = Color.FromRgb(201, 138, 33);
    private static readonly Color Серый = Color.FromRgb(141, 134, 119);
    /// <summary>
    /// All four name arrays list the months in calendar order, so index 0 is January in each case.
    /// Month number m maps to index m − 1.
    /// </summary>
    private static readonly string[] МесяцыИм = ["январь", "февраль", "март", "апрель", "май", "июнь",
                                                      "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"];
    private static readonly string[] МесяцыПр = ["январе", "феврале", "марте", "апреле", "мае", "июне",
                                                      "июле", "августе", "сентябре", "октябре", "ноябре", "декабре"];
    /// <summary>Дательный падеж: «к январю», «к маю».</summary>
    private static readonly string[] МесяцыДат = ["январю", "февралю", "марту", "апрелю", "маю", "июню",
                                                      "июлю", "августу", "сентябрю", "октябрю", "ноябрю", "декабрю"];
    /// <summary>
    /// This array holds the genitive case, as in «1 января».
    /// </summary>
    private static readonly string[] МесяцыРод = ["января", "февраля", "марта", "апреля", "мая", "июня",
                                                      "июля", "августа", "сентября", "октября", "ноября", "декабря"];

    /// <summary>Корень — одна из веток куч (без учёта регистра).</summary>
    internal static bool ЭтоКуча(СтатьяГлубины корень)
        => СлужбаСмыслов.ВеткиКуч.Contains(корень.Название, StringComparer.CurrentCultureIgnoreCase);

    /// <summary>Сколько обычных месяцев держит запас этого месяца.</summary>
    internal static string МесяцевСтрокой(CybeRio.Data.МесяцЗапаса м) => м.ОбычныхМесяцев!.Value.ToString("0.0", Ру);

    /// <summary>
    /// The month is zero-padded and the year is not, so month 3 gives "03." followed by the year.
    /// </summary>
    internal static string ДатаМесяца(CybeRio.Data.МесяцЗапаса м) => $"{м.Месяц:00}.{м.Год}";
    /// <summary>Первое число месяца запаса.</summary>
    internal static DateOnly СрезМесяца(CybeRio.Data.МесяцЗапаса м) => new(м.Год, м.Месяц, 1);

    /// <summary>
    /// A break is counted unless its month is listed in _неТо.
    /// </summary>
    private bool ПереломЗасчитан(ПереломСостава п) => !_неТо.Contains(п.Месяц);

    /// <summary>Каждый смысл года — своя доля своим цветом, остаток — неразнесённая доля.</summary>
    private ЛестницаГода ЛестницаИз(ГодКлимата г)
    {
        // Each share is the sum floored at 0 divided by the total floored at 1. For example, 300
        // out of 1200 gives 0.25, and a zero total still divides by 1. A meaning missing from
        // _смыслы is drawn in gray.
        return new ЛестницаГода(
            г.Год, г.Неполный,
            [.. г.Доли.Смыслы.Select(д => (Math.Max(0, д.Сумма) / (double)Math.Max(1, г.Доли.Всего),
                                           _смыслы.TryGetValue(д.Ид, out var с) ? с.Цвет : Colors.Gray))],
            Math.Max(0, г.Доли.Неразнесено) / (double)Math.Max(1, г.Доли.Всего));
    }
}
