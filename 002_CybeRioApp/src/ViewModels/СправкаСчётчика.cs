/*
 * Turns one meter and its analysis into display-ready text and lists, formatting dates and month
 * names in Russian. The constructor computes everything once, and the properties only return what
 * it stored. It builds, in order: the header, the latest reading and average, the
 * submission-window note, the verification note, monthly bars, a receipt reconciliation table and
 * the reading history. The Есть… flags tell the view which blocks to show. Unit, service article,
 * money precision and currency come from the caller.
 */
using System.Globalization;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Понятная сводка по счётчику: показания, полезные цифры, сверка с квитанцией,
/// история. Строится по разбору счётчика (<see cref="РазборСчётчика"/>).</summary>
public sealed class СправкаСчётчика
{
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    public СправкаСчётчика(Счётчик с, РазборСчётчика р, string? мера, string? статья,
        int знаковДенег, string валюта)
    {
        Ид = с.Ид;
        Заголовок = с.Название;
        // Has a leading space so the unit sits after the number, or is empty when there is no
        // unit.
        var зона = мера is null ? string.Empty : " " + мера;
        Мера = мера ?? string.Empty;
        Знаков = с.Знаков;

        var детали = new List<string> { Название(с.Вид) };
        // Strips any leading '№' and spaces first, so a stored "№ 123" is still shown as "№ 123"
        // and not "№ № 123".
        if (!string.IsNullOrWhiteSpace(с.Номер)) детали.Add("№ " + с.Номер.TrimStart('№', ' '));
        if (с.Архивный) детали.Add("в архиве");
        Подзаголовок = string.Join(" · ", детали);

        var последнее = р.Последнее;
        Последнее = последнее is null ? "—" : СлужбаСчётчиков.ПоказатьЗоны(последнее, с.Зон, с.Знаков) + зона;
        ДатаПоследнего = последнее is null ? "показаний ещё нет" : "на " + последнее.Дата.ToString("d MMMM yyyy", Русская);
        Средний = р.Средний is { } ср
            ? "в среднем " + СлужбаСчётчиков.Показать(Math.Round(ср, с.Знаков), с.Знаков) + зона + " в месяц"
            : string.Empty;

        // The Нет case shows the window when the latest reading is not from the current month or
        // there is no reading at all. Otherwise it says this month's reading is taken, or shows
        // nothing if the meter has no window.
        Передача = р.Передача switch
        {
            СостояниеПередачи.Открыта => $"Пора передать показания — до {с.ПередаватьПо}-го.",
            СостояниеПередачи.Впереди => $"Передавать показания с {с.ПередаватьС}-го по {с.ПередаватьПо}-е.",
            СостояниеПередачи.Пропущено => $"Показания этого месяца не переданы — окно было с {с.ПередаватьС}-го по {с.ПередаватьПо}-е.",
            СостояниеПередачи.Нет when с.ПередаватьС is not null && (последнее?.Дата.Year, последнее?.Дата.Month) != (DateTime.Today.Year, DateTime.Today.Month)
                => $"Передавать показания с {с.ПередаватьС}-го по {с.ПередаватьПо}-е.",
            _ => с.ПередаватьС is { } окноС ? $"Показания передаются с {окноС}-го по {с.ПередаватьПо}-е; этого месяца — сняты." : string.Empty,
        };
        // Only an open or a missed window raises the alarm.
        ПередачаТревога = р.Передача is СостояниеПередачи.Открыта or СостояниеПередачи.Пропущено;

        if (р.ДнейДоПоверки is { } дней)
        {
            var срок = с.ДатаПоверки!.Value.ToString("d MMMM yyyy", Русская);
            // A negative day count means overdue. Up to 30 days means soon, and anything later
            // shows just the date.
            Поверка = дней < 0 ? $"Поверка просрочена на {КвартираМодель.Дней(-дней)} (срок — {срок}): показания могут не принять."
                : дней <= 30 ? $"Поверка через {КвартираМодель.Дней(дней)} — {срок}. Договоритесь заранее."
                : "Следующая поверка — " + срок + ".";
            // Also true when overdue, because negative counts are ≤ 30.
            ПоверкаТревога = дней <= 30;
        }

        // Scales a decimal to an integer by the multiplier for the meter's digits. With a
        // multiplier of 100, 12.346 becomes 1235.
        long ДеньгиВМасштабе(decimal x) => (long)Math.Round(x * (decimal)Деньги.Множитель(с.Знаков));

        // The receipt series is null on every bar when no month has a receipt, so the second bar
        // series is dropped entirely. Months without data otherwise count as 0.
        var естьКвитанции = р.ПоМесяцам.Any(мм => мм.ВКвитанции is not null);
        Столбики = р.ПоМесяцам.TakeLast(12)
            .Select(мм => new Столбик(
                мм.Месяц.ToString("MMM", Русская).TrimEnd('.'),
                ДеньгиВМасштабе(мм.Расход ?? 0),
                естьКвитанции ? ДеньгиВМасштабе(мм.ВКвитанции ?? 0) : null,
                0L,
                0L))
            .ToList();
        // True as soon as any one month has consumption, even if other months are empty.
        ЕстьСтолбики = р.ПоМесяцам.Count(мм => мм.Расход is not null) >= 1;
        ЕстьКвитанции = естьКвитанции;

        СтатьяУслуги = статья is null
            ? "Статья услуги не выбрана — сверки с квитанцией нет. Выберите её в карточке счётчика («Изменить…»)."
            : $"Сверка с квитанцией — по статье «{статья}»: объём услуги в квитанции следующего месяца.";

        // Takes months with consumption from the newest end, up to 12, with the newest first.
        Сверка = р.ПоМесяцам.Where(мм => мм.Расход is not null).Reverse().Take(12).Select(мм =>
        {
            // Receipt minus own consumption, set only when both are known.
            var оценка = мм.Расход is { } д && мм.ВКвитанции is { } к ? к - д : (decimal?)null;
            // Flagged when the gap exceeds 5% of consumption, with a 0.01 floor. At consumption
            // 10, a receipt of 10.6 (gap 0.6 > 0.5) is flagged, and 10.4 is not.
            var сомнительно = оценка is not null && Math.Abs(оценка.Value)
                > Math.Max(0.01m, Math.Abs(мм.Расход!.Value) * 0.05m);
            return new СтрокаСверки(КвартираМодель.Месяц(мм.Месяц),
                мм.Расход is { } d2 ? СлужбаСчётчиков.Показать(d2, с.Знаков) : "—",
                мм.ВКвитанции is { } к2 ? СлужбаСчётчиков.Показать(к2, с.Знаков) : "—",
                оценка is { } о && о != 0 ? (о > 0 ? "+" : "−") + СлужбаСчётчиков.Показать(Math.Abs(о), с.Знаков) : string.Empty,
                сомнительно,
                мм.Тариф is { } т ? Деньги.Показать((long)Math.Round(т), знаковДенег, false) + " " + валюта + (мера is null ? string.Empty : "/" + мера) : string.Empty);
        }).ToList();
        ЕстьСверка = ЕстьКвитанции && Сверка.Count > 0;

        // Each reading is compared with the one before it in the list. The first reading gets no
        // delta, and a replacement is marked as a new meter. A null consumption is shown as lower
        // than before, and otherwise the plus delta notes a wrap through zero. The rows are then
        // reversed.
        Показания = р.Показания.Select((п, i) => (п, i))
            .Select(x => new СтрокаПоказания(x.п.Ид,
                x.п.Дата.ToString("dd.MM.yyyy"),
                СлужбаСчётчиков.ПоказатьЗоны(x.п, с.Зон, с.Знаков),
                x.i == 0 ? string.Empty
                    : x.п.Замена ? "новый счётчик"
                    : СлужбаСчётчиков.Расход(р.Показания[x.i - 1], x.п, с.Зон, р.Разрядов) is not { } рс ? "меньше прежнего"
                    : "+" + СлужбаСчётчиков.Показать(рс, с.Знаков) + (СлужбаСчётчиков.ЧерезНоль(р.Показания[x.i - 1], x.п, с.Зон, р.Разрядов) ? " через ноль" : string.Empty),
                x.п.Примечание ?? string.Empty))
            .Reverse().ToList();
    }

    public Guid Ид { get; }
    public string Заголовок { get; }
    public string Подзаголовок { get; }
    public string Мера { get; }
    public int Знаков { get; }
    public string Последнее { get; }
    public string ДатаПоследнего { get; }
    public string Средний { get; }
    public bool ЕстьСредний => Средний.Length > 0;
    public string Передача { get; }
    public bool ЕстьПередача => Передача.Length > 0;
    public bool ПередачаТревога { get; }
    /// <summary>
    /// Stays empty when the analysis gives no days until verification, which hides the block.
    /// </summary>
    public string Поверка { get; } = string.Empty;
    public bool ЕстьПоверка => Поверка.Length > 0;
    public bool ПоверкаТревога { get; }
    public IReadOnlyList<Столбик> Столбики { get; }
    public bool ЕстьСтолбики { get; }
    public bool ЕстьКвитанции { get; }
    public string СтатьяУслуги { get; }
    public IReadOnlyList<СтрокаСверки> Сверка { get; }
    public bool ЕстьСверка { get; }
    public IReadOnlyList<СтрокаПоказания> Показания { get; }
    public bool ЕстьПоказания => Показания.Count > 0;

    /// <summary>
    /// Any kind not listed gets the generic label "счётчик".
    /// </summary>
    public static string Название(ВидСчётчика вид) => вид switch
    {
        ВидСчётчика.ХолоднаяВода => "холодная вода",
        ВидСчётчика.ГорячаяВода => "горячая вода",
        ВидСчётчика.Электричество => "электричество",
        ВидСчётчика.Газ => "газ",
        ВидСчётчика.Тепло => "тепло",
        ВидСчётчика.Абонемент => "абонемент",
        _ => "счётчик",
    };
}
