/*
 * Builds calendar events from the database for a date window and renders them as iCalendar text.
 * Собрать chooses sources from the parameters and the enabled settings, then merges what four
 * producers yield: rule occurrences, planned one-off records, meter windows and verifications, and
 * deadlines. It sorts the result by start date and then by title. Each producer is a lazy
 * iterator, so its queries run only when AddRange enumerates it. Every event carries a stable id
 * prefix, start and end dates, a title, a description and a reminder offset in days or null. Ics
 * then writes the events with escaping and line folding.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Выгрузка;

/// <summary>Сборка дел из базы в события календаря и их выгрузка в формате iCalendar.</summary>
public static class ВыгрузкаКалендаря
{
    /// <summary>За сколько дней до поверки предупреждать.</summary>
    private const int ПоверкаЗаДней = 14;

    /// <summary>События по разделам и параметрам, по дате и заголовку.</summary>
    public static IReadOnlyList<СобытиеКалендаря> Собрать(КонтекстБазы база, ПараметрыКалендаря п)
    {
        // Any other reminder value maps to null. Ics then writes no alarm, and the
        // meter-verification and deadline producers below also drop their own reminder offsets.
        var заДней = п.Напоминание switch
        {
            НапоминаниеКалендаря.ВДень => 0,
            НапоминаниеКалендаря.ЗаДень => 1,
            НапоминаниеКалендаря.ЗаТриДня => 3,
            _ => (int?)null,
        };

        var собрано = new List<СобытиеКалендаря>();

        if (п.Планы)
        {
            // These two sources do not overlap, because Запланированные keeps only records whose
            // ПовторениеИд is null.
            собрано.AddRange(ПоПравилам(база, п, заДней));
            собрано.AddRange(Запланированные(база, п, заДней));
        }

        // Meter events need either of the two apartment settings. The Показания and Поверка flags
        // are checked again inside Счётчики.
        if ((п.Показания || п.Поверка)
            && (Настройки.Квартира.Включено(база) || Настройки.ТолькоКвартира.Включено(база)))
            собрано.AddRange(Счётчики(база, п, заДней));

        if (п.Сроки && Настройки.Сроки.Включено(база))
            собрано.AddRange(СрокиБазы(база, п, заДней));

        // OrderBy is stable, so events with equal date and title keep the order in which the
        // producers yielded them.
        return собрано
            .OrderBy(с => с.Начало)
            .ThenBy(с => с.Заголовок, StringComparer.CurrentCulture)
            .ToList();
    }

    /// <summary>Будущие срабатывания повторений в окне — ждущие и ещё не заведённые.</summary>
    private static IEnumerable<СобытиеКалендаря> ПоПравилам(
        КонтекстБазы база, ПараметрыКалендаря п, int? заДней)
    {
        var сроки = new СлужбаПовторений(база).Предстоящее(п.С, п.По, false);

        foreach (var срок in сроки)
        {
            // Dates outside [С, По] are dropped here, whatever the service returned.
            if (срок.Дата < п.С || срок.Дата > п.По) continue;
            // Only pending and not-yet-created occurrences become events.
            if (срок.Состояние is not (СостояниеСрока.Ждёт or СостояниеСрока.НеЗаведено)) continue;

            // A scenario shows its record count, for example " (3 записи)". Otherwise the title
            // gets " — " and the amount, with "около " in front when the amount is approximate.
            var сумма = срок.ЭтоСценарий
                ? " (" + Записи(срок.Записей) + ")"
                : " — " + (срок.СуммаУточняется ? "около " : "") + Сумма(срок.Сумма, срок.Знаков, срок.Единица);
            var описание = new StringBuilder(срок.Что);
            if (срок.СуммаУточняется)
                описание.Append("\nСумма уточняется — поправьте запись, когда придёт квитанция.");
            описание.Append($"\nИз «Домашних финансов»: правило календаря «{срок.Название}».");

            // The UID joins the rule id and the occurrence date, so each occurrence gets its own
            // event and a re-export keeps the same UID.
            yield return new СобытиеКалендаря(
                $"rule-{срок.ПовторениеИд:N}-{срок.Дата:yyyyMMdd}",
                срок.Дата,
                срок.Дата,
                Действие(срок.Вид, срок.ЭтоСценарий) + ": " + срок.Название + сумма,
                описание.ToString(),
                заДней);
        }
    }

    /// <summary>Неподтверждённые записи без повторения, чья дата попадает в окно.</summary>
    private static IEnumerable<СобытиеКалендаря> Запланированные(
        КонтекстБазы база, ПараметрыКалендаря п, int? заДней)
    {
        // Loads unconfirmed records that have no rule and fall inside the inclusive window, with
        // their movements and splits loaded for the amount and title below.
        var записи = база.Операции
            .AsNoTracking()
            .Include(о => о.Движения)
            .Include(о => о.Разбиение)
            .Where(о => !о.Подтверждена
                && о.ПовторениеИд == null
                && о.Дата >= п.С
                && о.Дата <= п.По)
            .ToList();

        // Returns early, so the category and account lookups are not loaded when there is nothing
        // to show.
        if (записи.Count == 0) yield break;

        var статьи = база.Статьи.AsNoTracking().ToDictionary(с => с.Ид, с => с.Название);
        var счета = база.Счета.AsNoTracking().Include(с => с.Единица).ToDictionary(с => с.Ид);

        foreach (var о in записи)
        {
            // For expenses this picks the most negative movement. For income the sort key is
            // negated, so it picks the largest positive one. Example: an expense with −500 and
            // +500 picks −500. That movement's account supplies the unit and the number of
            // decimals.
            var движение = о.Движения.OrderBy(д => о.Вид == ВидОперации.Доход ? -д.Сумма : д.Сумма).FirstOrDefault();
            var счёт = движение is null ? null : счета.GetValueOrDefault(движение.СчётИд);
            // Falls back to 2 decimals when there is no movement, no account or no unit.
            var знаков = счёт?.Единица?.ЗнаковПослеЗапятой ?? 2;
            // Uses the unit symbol when it is non-empty, otherwise the unit code, and an empty
            // string when there is no unit.
            var единица = счёт?.Единица is { } е ? е.Символ.Length > 0 ? е.Символ : е.Код : string.Empty;

            var внутренний = о.Вид is ВидОперации.Перевод or ВидОперации.Обмен;
            // For transfers and exchanges the amount is the negated sum of the outgoing movements,
            // so −300 and −200 give 500. Other records use the absolute sum of their splits.
            var сумма = внутренний
                ? -о.Движения.Where(д => д.Сумма < 0).Sum(д => д.Сумма)
                : Math.Abs(о.Разбиение.Sum(р => р.Сумма));

            // Split categories missing from the lookup show as "?", and duplicate names are
            // collapsed.
            var статьи1 = о.Разбиение.Select(р => статьи.GetValueOrDefault(р.СтатьяИд, "?")).Distinct().ToList();
            // With no categories the title is the note or "запись". With one it is the last path
            // segment. With three it becomes "X и ещё 2".
            var что = внутренний
                ? (о.Вид == ВидОперации.Обмен ? "Обмен валюты" : "Перевод между счетами")
                : статьи1.Count switch { 0 => о.Примечание is { Length: > 0 } пр ? пр : "запись", 1 => ПоследнееИмя(статьи1[0]), _ => $"{ПоследнееИмя(статьи1[0])} и ещё {статьи1.Count - 1}" };

            var описание = new StringBuilder();
            if (статьи1.Count > 1) описание.Append(string.Join(", ", статьи1.Select(ПоследнееИмя))).Append('\n');
            if (счёт is not null) описание.Append("Счёт: ").Append(счёт.Название).Append('\n');
            if (о.Примечание is { Length: > 0 } прм) описание.Append(прм).Append('\n');
            описание.Append("Из «Домашних финансов»: запись «Запланировано».");

            // Exchanges are passed as Перевод, so both internal kinds get the word "Перевод".
            yield return new СобытиеКалендаря(
                $"plan-{о.Ид:N}",
                о.Дата,
                о.Дата,
                $"{Действие(внутренний ? ВидОперации.Перевод : о.Вид, false)}: {что} — {Сумма(сумма, знаков, единица)}",
                описание.ToString(),
                заДней);
        }
    }

    /// <summary>
    /// Окна передачи показаний, за которые ещё ничего не подано, — одно событие на окно для всех таких счётчиков,
    /// и сроки поверки счётчиков в окне.
    /// </summary>
    private static IEnumerable<СобытиеКалендаря> Счётчики(
        КонтекстБазы база, ПараметрыКалендаря п, int? заДней)
    {
        // Only non-archived meters are used. The order by Порядок and then name carries into each
        // grouped list and into the event titles.
        var счётчики = база.Счётчики.AsNoTracking()
            .Include(с => с.ЕдиницаИзмерения)
            .Where(с => !с.Архивный)
            .OrderBy(с => с.Порядок)
            .ThenBy(с => с.Название)
            .ToList();
        if (счётчики.Count == 0) yield break;

        var иды = счётчики.Select(с => с.Ид).ToList();
        // Readings are grouped per meter and put in the order given by ПоПорядку. The last element
        // of each list is what the description reports as the previous reading.
        var показания = база.ПоказанияСчётчиков
            .AsNoTracking()
            .Where(х => иды.Contains(х.СчётчикИд))
            .ToList()
            .GroupBy(х => х.СчётчикИд)
            .ToDictionary(г => г.Key, г => СлужбаСчётчиков.ПоПорядку(г).ToList());

        if (п.Показания)
        {
            // Keyed by the exact (start, end) window, so meters that share a window merge into one
            // event. The sorted keys also yield the windows in date order.
            var снимки = new SortedDictionary<(DateOnly с, DateOnly по), List<Счётчик>>();
            // Starts one month before the month of С, so that a window opened in the previous
            // month and reaching into [С, По] is still found.
            for (var месяц = СлужбаСчётчиков.Месяц(п.С).AddMonths(-1); месяц <= п.По; месяц = месяц.AddMonths(1))
                foreach (var счётчик in счётчики)
                {
                    if (СлужбаСчётчиков.ОкноМесяца(счётчик, месяц) is not { } окно) continue;
                    var (окноС, окноПо) = окно;
                    // A window is kept if it overlaps [С, По] at all, even partly.
                    if (окноПо < п.С || окноС > п.По) continue;

                    var подано = показания.GetValueOrDefault(счётчик.Ид) ?? [];
                    var отсчёт = СлужбаСчётчиков.ОтсчётОкна(счётчик, окно);

                    // The meter is skipped once any reading dated on or after the window's
                    // reference date exists.
                    if (подано.Any(х => х.Дата >= отсчёт)) continue;

                    if (!снимки.TryGetValue((окноС, окноПо), out var список)) снимки[(окноС, окноПо)] = список = [];
                    список.Add(счётчик);
                }

            foreach (var ((окноС, окноПо), среза) in снимки)
            {
                var описание = new StringBuilder();
                foreach (var счётчик in среза)
                {
                    описание.Append("• ").Append(счётчик.Название);
                    if (счётчик.Номер is { Length: > 0 } номер) описание.Append(", ").Append(Номер(номер));

                    // The list pattern matches only a non-empty list and binds its last element.
                    if (показания.GetValueOrDefault(счётчик.Ид) is [.., var подано])
                        описание.Append(" — было ")
                            .Append(СлужбаСчётчиков.ПоказатьЗоны(подано, счётчик.Зон, счётчик.Знаков))
                            .Append(счётчик.ЕдиницаИзмерения is { } ед ? " " + ед.Обозначение : string.Empty)
                            .Append(" на ").Append(подано.Дата.ToString("dd.MM.yyyy"));
                    описание.Append('\n');
                }
                // Example texts: a one-day window gives "Передать 5 мая.", a window within one
                // month gives "Окно передачи: 15–25 мая.", and any other window gives both full
                // dates.
                описание.Append(окноС == окноПо
                    ? "Передать " + окноС.ToString("d MMMM", Русская) + "."
                    : окноС.Month == окноПо.Month
                        ? $"Окно передачи: {окноС.Day}–{окноПо.ToString("d MMMM", Русская)}."
                        : $"Окно передачи: {окноС.ToString("d MMMM", Русская)} – {окноПо.ToString("d MMMM", Русская)}.");
                описание.Append("\nИз «Домашних финансов»: раздел «Квартира».");

                // The meter ids are sorted before hashing, so the same set of meters and the same
                // window always give the same UID. The UID uses the first 12 lowercase hex
                // characters of the SHA-256 hash.
                var набор = string.Join(",", среза.Select(с => с.Ид.ToString("N")).Order());
                var метка = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(набор)))[..12].ToLowerInvariant();
                yield return new СобытиеКалендаря(
                    $"meters-{метка}-{окноС:yyyyMMdd}-{окноПо:yyyyMMdd}",
                    окноС,
                    окноПо,
                    "Передать показания: " + string.Join(", ", среза.Select(с => с.Название)),
                    ЧистыйТекст(описание.ToString()),
                    заДней);
            }
        }

        if (п.Поверка)
        {
            // Only meters whose verification date falls inside the window are used.
            foreach (var счётчик in счётчики.Where(с => с.ДатаПоверки is { } и && и >= п.С && и <= п.По))
            {
                var описание = new StringBuilder();
                if (счётчик.Номер is { Length: > 0 } номер)
                    описание.Append("Заводской номер: ").Append(номер).Append('\n');
                описание.Append("Без поверки показания могут не принять и начислять по нормативу.\n");
                описание.Append("Из «Домашних финансов»: раздел «Квартира».");

                // When reminders are on, verification always warns 14 days ahead, whatever option
                // was chosen.
                yield return new СобытиеКалендаря(
                    $"verify-{счётчик.Ид:N}-{счётчик.ДатаПоверки:yyyyMMdd}",
                    счётчик.ДатаПоверки!.Value,
                    счётчик.ДатаПоверки.Value,
                    "Поверка счётчика: " + счётчик.Название,
                    описание.ToString(),
                    заДней is null ? null : ПоверкаЗаДней);
            }
        }
    }

    /// <summary>
    /// Сроки с датой в окне, а затем сроки машин по пробегу, чья примерная дата попадает в окно раньше даты срока.
    /// </summary>
    private static IEnumerable<СобытиеКалендаря> СрокиБазы(
        КонтекстБазы база, ПараметрыКалендаря п, int? заДней)
    {
        // Only non-archived deadlines with a date inside the window are used. The machine is
        // loaded for the description and the title.
        var сДатой = база.Сроки.AsNoTracking()
            .Include(с => с.Машина)
            .Where(с => !с.Архивный && с.ДействуетДо != null && с.ДействуетДо >= п.С && с.ДействуетДо <= п.По)
            .ToList();

        foreach (var срок in сДатой)
        {
            var описание = new StringBuilder();
            if (срок.Машина is { } машина) описание.Append("Машина: ").Append(машина.Название).Append('\n');
            if (срок.СледующийКм is { } км)
                описание.Append("Или по пробегу: ").Append(СлужбаСроков.Км(км)).Append(" — что раньше.\n");
            if (срок.Примечание is { Length: > 0 } прим) описание.Append(прим).Append('\n');
            описание.Append("Из «Домашних финансов»: раздел «Сроки».");

            var название = срок.Машина is null ? срок.Название : $"{срок.Название} ({срок.Машина.Название})";

            // The reminder takes the larger of the deadline's own lead time and the chosen one.
            // For example, 30 and 1 give 30.
            yield return new СобытиеКалендаря(
                $"term-{срок.Ид:N}-{срок.ДействуетДо:yyyyMMdd}",
                срок.ДействуетДо!.Value,
                срок.ДействуетДо.Value,
                "Срок: " + название,
                ЧистыйТекст(описание.ToString()),
                заДней is null ? null : Math.Max(срок.ЗаДней, заДней.Value));
        }

        // The mileage forecast is based on today's date, so exports made on different days can
        // show different dates.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var гараж = new СлужбаГаража(база);

        var поПробегу = база.Сроки.AsNoTracking()
            .Include(с => с.Машина)
            .Where(с => !с.Архивный && с.МашинаИд != null && с.СледующийКм != null)
            .ToList();

        foreach (var срок in поПробегу)
        {
            // When the garage service returns no forecast, or Когда gives no date, the deadline is
            // skipped.
            var прогноз = гараж.Скорость(срок.МашинаИд!.Value, сегодня);
            if (прогноз?.Когда(срок.СледующийКм!.Value) is not { } к) continue;
            if (к < п.С || к > п.По) continue;
            // When a dated deadline comes on or before the forecast date, no mileage event is
            // yielded.
            if (срок.ДействуетДо is { } до && до <= к) continue;

            var описание = new StringBuilder();
            описание.Append("Машина: ").Append(срок.Машина!.Название).Append('\n');
            // The monthly figure is the daily rate times 30.4, rounded. For example, 40 km a day
            // gives 1216.
            описание.Append("По пробегу: ").Append(СлужбаСроков.Км(срок.СледующийКм!.Value))
                .Append(". Дата примерная — по среднему пробегу, ")
                .Append(СлужбаСроков.Км((long)Math.Round(прогноз.КмВДень * 30.4)))
                .Append(" в месяц; выгрузите календарь заново, когда внесёте свежий пробег.\n");
            if (срок.Примечание is { Length: > 0 } примСрока) описание.Append(примСрока).Append('\n');
            описание.Append("Из «Домашних финансов»: раздел «Сроки».");

            // The UID includes the target mileage, so a new mileage target gives a separate event.
            yield return new СобытиеКалендаря(
                $"term-km-{срок.Ид:N}-{срок.СледующийКм}",
                к,
                к,
                $"Срок: {срок.Название} ({срок.Машина.Название}) — примерно, по пробегу",
                ЧистыйТекст(описание.ToString()),
                заДней is null ? null : Math.Max(срок.ЗаДней, заДней.Value));
        }
    }

    /// <summary>
    /// A scenario always gets "По сценарию", whatever its kind. Income gets "Поступление", a
    /// transfer gets "Перевод", and every other kind gets "Оплатить".
    /// </summary>
    private static string Действие(ВидОперации вид, bool сценарий) => сценарий ? "По сценарию" : вид switch
    {
        ВидОперации.Доход => "Поступление",
        ВидОперации.Перевод => "Перевод",
        _ => "Оплатить",
    };

    /// <summary>Имя статьи без пути — последняя часть после «/».</summary>
    private static string ПоследнееИмя(string путь)
    {
        // A name with no "/" is returned whole.
        var части = путь.Split('/');
        return части[^1];
    }

    /// <summary>Номер со знаком «№» впереди, если его там ещё нет.</summary>
    private static string Номер(string номер) => номер.Contains('№', StringComparison.Ordinal) ? номер : "№ " + номер;

    /// <summary>
    /// Chooses the Russian plural form: 1 and 21 take "запись"; 2–4, 22 and 34 take "записи"; 11–14
    /// and 5–20 take "записей". For example, 12 has a remainder of 2, but 12 falls in 12–14, so it
    /// gives "12 записей".
    /// </summary>
    private static string Записи(int n)
    {
        var остаток = n % 10;
        var остаток100 = n % 100;
        return остаток == 1 && остаток100 != 11 ? $"{n} запись"
            : остаток is >= 2 and <= 4 && остаток100 is < 12 or > 14 ? $"{n} записи"
            : $"{n} записей";
    }

    /// <summary>Сумма для выгрузки — без особых пробелов и знака минуса, с единицей после числа.</summary>
    private static string Сумма(long сумма, int знаков, string единица) =>
        ЧистыйТекст(Деньги.Показать(сумма, знаков, false)) + (единица.Length > 0 ? " " + единица : string.Empty);

    /// <summary>Узкий и обычный неразрывные пробелы — в обычный пробел, знак минуса — в дефис.</summary>
    private static string ЧистыйТекст(string т) => т.Replace('\u202F', ' ').Replace('\u00A0', ' ').Replace('−', '-');

    /// <summary>
    /// Календарь в формате iCalendar: события на целые дни, оповещение — если у события задано, за сколько дней.
    /// Строки разделяются CRLF и сворачиваются по 75 байт.
    /// </summary>
    public static string Ics(IReadOnlyList<СобытиеКалендаря> события, string имяКалендаря, DateTimeOffset сейчас)
    {
        var строки = new List<string>
        {
            "BEGIN:VCALENDAR",
            "VERSION:2.0",
            "PRODID:-//elrefen.ru//Domashnie finansy//RU",
            "CALSCALE:GREGORIAN",
            "METHOD:PUBLISH",
            "X-WR-CALNAME:" + Экран(имяКалендаря),
        };

        // One UTC stamp is shared by every event in the export.
        var отметка = сейчас.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

        foreach (var с in события)
        {
            строки.Add("BEGIN:VEVENT");
            строки.Add("UID:" + с.Ид + "@cyberio.elrefen.ru");
            строки.Add("DTSTAMP:" + отметка);
            строки.Add($"DTSTART;VALUE=DATE:{с.Начало:yyyyMMdd}");
            // DTEND is exclusive for all-day events, hence the extra day. A one-day event on 5 May
            // gets DTEND of 6 May.
            строки.Add($"DTEND;VALUE=DATE:{с.Конец.AddDays(1):yyyyMMdd}");
            строки.Add("SUMMARY:" + Экран(с.Заголовок));
            // The description property is left out when the description is empty.
            if (с.Описание.Length > 0) строки.Add("DESCRIPTION:" + Экран(с.Описание));

            // Marks the events as not occupying time in free/busy views.
            строки.Add("TRANSP:TRANSPARENT");

            // An alarm is written only when the event has a day offset.
            if (с.ЗаДней is { } дней)
            {
                строки.Add("BEGIN:VALARM");
                строки.Add("ACTION:DISPLAY");
                строки.Add("DESCRIPTION:" + Экран(с.Заголовок));
                строки.Add("TRIGGER:" + Сдвиг(дней));
                строки.Add("END:VALARM");
            }

            строки.Add("END:VEVENT");
        }

        строки.Add("END:VCALENDAR");

        var календарь = new StringBuilder();
        // Each line is folded first and then ends with CRLF.
        foreach (var строка in строки) календарь.Append(Сложить(строка)).Append("\r\n");
        return календарь.ToString();
    }

    /// <summary>Сдвиг оповещения в синтаксисе iCalendar: в 9 утра в день события или за указанное число дней.</summary>
    internal static string Сдвиг(int дней)
    {
        // An offset of zero or less fires 9 hours after the start of the event day. For 1 day, 24
        // − 9 = 15 gives -PT15H, which is 9:00 the day before. For 3 days, 63 hours gives
        // -P2DT15H. For 14 days it gives -P13DT15H.
        if (дней <= 0) return "PT9H";
        var часов = дней * 24 - 9;
        return часов < 24 ? $"-PT{часов}H" : $"-P{часов / 24}DT{часов % 24}H";
    }

    /// <summary>Экранирование по правилам iCalendar: обратный слеш, точка с запятой, запятая и перевод строки.</summary>
    internal static string Экран(string т) => т
        .Replace("\\", "\\\\", StringComparison.Ordinal)
        .Replace(";", "\\;", StringComparison.Ordinal)
        .Replace(",", "\\,", StringComparison.Ordinal)
        .Replace("\r\n", "\n", StringComparison.Ordinal)
        .Replace("\r", "\n", StringComparison.Ordinal)
        .Replace("\n", "\\n", StringComparison.Ordinal);

    /// <summary>
    /// The Russian culture supplies Russian month names for the "d MMMM" dates in meter
    /// descriptions.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Сворачивание строки iCalendar по 75 байт UTF-8, не разрывая символы.</summary>
    internal static string Сложить(string строка)
    {
        // Lines of 75 bytes or fewer are returned unchanged.
        if (Encoding.UTF8.GetByteCount(строка) <= 75) return строка;

        var итог = new StringBuilder();
        var занято = 0;
        var предел = 75;
        // Walking runes keeps multi-byte characters and surrogate pairs whole across a break.
        foreach (var знак in строка.EnumerateRunes())
        {
            var длина = знак.Utf8SequenceLength;
            // A continuation line starts with a space, so занято restarts at 1 and that space
            // counts toward the 75 bytes.
            if (занято + длина > предел)
            {
                итог.Append("\r\n ");
                занято = 1;
                предел = 75;
            }
            итог.Append(знак.ToString());
            занято += длина;
        }
        return итог.ToString();
    }
}
