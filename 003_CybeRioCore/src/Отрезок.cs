using System.Globalization;

namespace CybeRio.Core;

/// <summary>
/// Отрезок времени, за который пользователь смотрит на деньги.
/// Границы включительные: «с» входит в отрезок, «по» тоже.
/// Всё считается на датах календаря, без времени суток и без часовых поясов.
/// </summary>
public sealed record Отрезок(
    DateOnly С,
    DateOnly По,
    ВидОтрезка Вид)
{
    /// <summary>Дней внутри отрезка.</summary>
    public int Дней => По.DayNumber - С.DayNumber + 1;

    /// <summary>День, который идёт прямо перед отрезком.</summary>
    public DateOnly Канун => Днями(С, -1);

    public static Отрезок Неделя(DateOnly сегодня)
    {
        // Weeks start on Monday. DayOfWeek counts Sunday as 0, so Sunday steps back 6 days.
        // Wednesday (3) steps back 1 - 3 = -2 days.
        var понедельник = (int)сегодня.DayOfWeek is (int)DayOfWeek.Sunday ? -6 : 1 - (int)сегодня.DayOfWeek;
        return new Отрезок(сегодня.AddDays(понедельник), сегодня, ВидОтрезка.Неделя);
    }

    public static Отрезок Месяц(DateOnly сегодня) =>
        new(new DateOnly(сегодня.Year, сегодня.Month, 1), сегодня, ВидОтрезка.Месяц);

    public static Отрезок Квартал(DateOnly сегодня)
    {
        // This is the first month of the quarter: May (5) gives (4 / 3) * 3 + 1 = 4, which is
        // April.
        var первоеЧисло = new DateOnly(сегодня.Year, (сегодня.Month - 1) / 3 * 3 + 1, 1);
        return new Отрезок(первоеЧисло, сегодня, ВидОтрезка.Квартал);
    }

    public static Отрезок Год(DateOnly сегодня) =>
        new(new DateOnly(сегодня.Year, 1, 1), сегодня, ВидОтрезка.Год);

    /// <summary>Выбранный руками отрезок; если границы перепутаны, они меняются местами.</summary>
    public static Отрезок Свой(DateOnly с, DateOnly по) =>
        с <= по ? new Отрезок(с, по, ВидОтрезка.Свой) : new Отрезок(по, с, ВидОтрезка.Свой);

    /// <summary>Один день.</summary>
    public static Отрезок День(DateOnly день) => new(день, день, ВидОтрезка.Свой);

    /// <summary>
    /// Конечный день после выбора нового начального: конец, заданный человеком и не раньше нового начала, остаётся;
    /// иначе концом становится новое начало.
    /// </summary>
    public static DateOnly ПоПослеВыбораС(DateOnly новаяС, DateOnly? по, bool поЗаданоЧеловеком) =>
        по is { } конец && поЗаданоЧеловеком && конец >= новаяС ? конец : новаяС;

    /// <summary>Заголовок с оговорками «сегодня» и «вчера» для пустого состояния.</summary>
    public string ЗаголовокНа(DateOnly сегодня)
    {
        // A span of several days always uses Заголовок. A single day gets a prefix only when it is
        // today or yesterday.
        if (С != По)
            return Заголовок;
        if (С == сегодня)
            return "сегодня, " + Диапазон;
        if (С == сегодня.AddDays(-1))
            return "вчера, " + Диапазон;

        return Диапазон;
    }

    /// <summary>
    /// Отрезок перед этим, для сравнения.
    /// Для месяца, квартала и года это столько же дней с начала прошлого месяца, квартала и года, но не дальше их конца.
    /// Для остального это та же длина, сдвинутая назад.
    /// </summary>
    public Отрезок Предыдущий
    {
        get
        {
            switch (Вид)
            {
                case ВидОтрезка.Неделя:
                    // The result has the same length, starting seven days earlier. Monday to
                    // Wednesday gives the previous Monday to Wednesday.
                    return new Отрезок(Днями(С, -7), Днями(С, -7 + Дней - 1), Вид);
                case ВидОтрезка.Месяц:
                {
                    // Takes the same count of days from the start of the month before, cut at that
                    // month's last day. For example, 1 to 31 March gives 1 February to 3 March,
                    // which becomes 1 to 28 February in a non-leap year.
                    var начало = Месяцами(С, -1);
                    var конецМесяца = new DateOnly(начало.Year, начало.Month, DateTime.DaysInMonth(начало.Year, начало.Month));
                    var конец = Днями(начало, Дней - 1);
                    return new Отрезок(начало, конец > конецМесяца ? конецМесяца : конец, Вид);
                }
                case ВидОтрезка.Квартал:
                {
                    var начало = Месяцами(С, -3);
                    // The quarter's last day is three months after its start minus one day, so it
                    // covers 28 to 31 day months alike.
                    var конецКвартала = Днями(Месяцами(начало, 3), -1);
                    var конец = Днями(начало, Дней - 1);
                    return new Отрезок(начало, конец > конецКвартала ? конецКвартала : конец, Вид);
                }
                case ВидОтрезка.Год:
                {
                    // DateOnly has no year 0, so in year 1 the previous year stays year 1.
                    var год = Math.Max(1, С.Year - 1);
                    var начало = new DateOnly(год, 1, 1);
                    var конецГода = new DateOnly(год, 12, 31);
                    var конец = Днями(начало, Дней - 1);
                    return new Отрезок(начало, конец > конецГода ? конецГода : конец, Вид);
                }
                default:
                    // Shifting both ends back by the length makes the result end the day before С.
                    // For example, days 10 to 14 become days 5 to 9.
                    return new Отрезок(Днями(С, -Дней), Днями(По, -Дней), Вид);
            }
        }
    }

    /// <summary>
    /// Такой же по положению отрезок годом раньше.
    /// Полный месяц, квартал и год дают полный месяц, квартал и год годом раньше.
    /// Остальное сдвигается на год день в день, с обрезкой 29 февраля в невисокосном году.
    /// </summary>
    public Отрезок ГодомРаньше
    {
        get
        {
            // Only a whole calendar month, quarter or year maps to a whole one a year earlier. A
            // part of one keeps the same dates, shifted by a year.
            if (Полон)
            {
                return Вид switch
                {
                    ВидОтрезка.Месяц => ОтрезокМесяца(Годами(С, -1)),
                    ВидОтрезка.Квартал => ОтрезокКвартала(Годами(С, -1)),
                    ВидОтрезка.Год => new Отрезок(new DateOnly(Math.Max(1, С.Year - 1), 1, 1), new DateOnly(Math.Max(1, С.Year - 1), 12, 31), Вид),
                    _ => new Отрезок(Годами(С, -1), Годами(По, -1), Вид),
                };
            }

            return new Отрезок(Годами(С, -1), Годами(По, -1), Вид);
        }
    }

    /// <summary>Подпись подсказки о ряде с прошлого года.</summary>
    public string ПодписьГодомРаньше
    {
        get
        {
            var прежний = ГодомРаньше;
            // On its own, "MMMM" gives the lowercase name in the nominative, such as «март», and
            // Родительный turns it into «марта».
            var месяц = прежний.С.ToString("MMMM", Русская);
            var месяцЗаглавный = Родительный(месяц);
            // Months 1 to 3 give quarter 1, and months 10 to 12 give quarter 4.
            var квартал = (прежний.С.Month - 1) / 3 + 1;

            return Вид switch
            {
                ВидОтрезка.Месяц => Полон
                    ? $"весь {месяц} {прежний.С.Year} года"
                    : $"столько же дней {месяцЗаглавный} {прежний.С.Year} года",
                ВидОтрезка.Квартал => Полон
                    ? $"{квартал}-й квартал {прежний.С.Year} года"
                    : $"столько же дней {квартал}-го квартала {прежний.С.Year} года",
                ВидОтрезка.Год => Полон
                    ? $"весь {прежний.С.Year} год"
                    : $"столько же дней {прежний.С.Year} года",
                _ => "те же числа годом раньше",
            };
        }
    }

    /// <summary>Полный календарный месяц, квартал или год.</summary>
    private bool Полон => Вид switch
    {
        ВидОтрезка.Месяц => С.Day == 1
            && По == С.AddMonths(1).AddDays(-1),
        ВидОтрезка.Квартал => С.Day == 1
            && (С.Month - 1) % 3 == 0
            && По == С.AddMonths(3).AddDays(-1),
        ВидОтрезка.Год => С.Day == 1
            && С.Month == 1
            && По == new DateOnly(С.Year, 12, 31),
        _ => false,
    };

    /// <summary>
    /// Отрезок перед этим, для пролистывания назад.
    /// Для месяца, квартала и года это полный прошлый месяц, квартал и год, для недели — прошлая неделя,
    /// для остального — та же длина, сдвинутая назад.
    /// </summary>
    public Отрезок Назад() => Вид switch
    {
        ВидОтрезка.Неделя => new Отрезок(Днями(С, -7), Днями(С, -1), Вид),
        ВидОтрезка.Месяц => ОтрезокМесяца(Месяцами(С, -1)),
        ВидОтрезка.Квартал => ОтрезокКвартала(Месяцами(С, -3)),
        ВидОтрезка.Год => new Отрезок(new DateOnly(Math.Max(1, С.Year - 1), 1, 1), new DateOnly(Math.Max(1, С.Year - 1), 12, 31), Вид),
        _ => new Отрезок(Днями(С, -Дней), Днями(По, -Дней), Вид),
    };

    /// <summary>
    /// Такой же по длине отрезок сразу после этого, обрезанный по сегодняшний день включительно.
    /// Для полного прошлого периода он заканчивается сегодняшним днём, а не прыгает в будущее.
    /// </summary>
    public Отрезок Вперёд(DateOnly сегодня)
    {
        var следующий = Вид switch
        {
            ВидОтрезка.Неделя => new Отрезок(По.AddDays(1), По.AddDays(7), Вид),
            ВидОтрезка.Месяц => ОтрезокМесяца(С.AddMonths(1)),
            ВидОтрезка.Квартал => ОтрезокКвартала(С.AddMonths(3)),
            ВидОтрезка.Год => new Отрезок(new DateOnly(С.Year + 1, 1, 1), new DateOnly(С.Year + 1, 12, 31), Вид),
            _ => new Отрезок(С.AddDays(Дней), По.AddDays(Дней), Вид),
        };

        // В будущее не листается: отрезок остаётся прежним.
        if (следующий.С > сегодня)
            return this;

        // A full past period that reaches beyond today is cut to end today. On 10 May, stepping
        // forward from April gives 1 to 10 May.
        return следующий.По > сегодня ? следующий with { По = сегодня } : следующий;
    }

    /// <summary>Этот отрезок заканчивается сегодняшним днём.</summary>
    public bool Текущий(DateOnly сегодня) => По == сегодня;

    /// <summary>Название отрезка для заголовка окна.</summary>
    public string Заголовок => Вид switch
    {
        ВидОтрезка.Месяц => Заглавная(С.ToString("MMMM yyyy", Русская)),
        ВидОтрезка.Квартал => $"{(С.Month - 1) / 3 + 1}-й квартал {С.Year}",
        ВидОтрезка.Год => С.Year.ToString(Русская),
        ВидОтрезка.Неделя => "Неделя " + Диапазон,
        _ => Диапазон,
    };

    /// <summary>
    /// Подпись диапазона; у текущего отрезка ещё и сколько дней периода уже прошло.
    /// </summary>
    public string Подпись(DateOnly сегодня)
    {
        var диапазон = Диапазон;
        if (!Текущий(сегодня))
            return диапазон;

        // Полная длина периода, к которому относится отрезок.
        var длинаПериода = Вид switch
        {
            ВидОтрезка.Месяц => DateTime.DaysInMonth(С.Year, С.Month),
            ВидОтрезка.Квартал => С.AddMonths(3).DayNumber - С.DayNumber,
            ВидОтрезка.Год => DateTime.IsLeapYear(С.Year) ? 366 : 365,
            ВидОтрезка.Неделя => 7,
            _ => Дней,
        };

        // Once the whole period has passed, and always for Свой, where the two lengths match, no
        // "passed" count is shown.
        if (длинаПериода <= Дней)
            return диапазон;

        // For example, 1 to 10 March gives "прошло 10 дней из 31".
        return $"{диапазон} · прошло {Склонить(Дней)} из {длинаПериода}";
    }

    /// <summary>Подпись отрезка до этого, для подсказки на стрелке «назад».</summary>
    public string ПодписьПредыдущего
    {
        get
        {
            var прежний = Предыдущий;
            var месяц = прежний.С.ToString("MMMM", Русская);
            var месяцЗаглавный = Родительный(месяц);

            return Вид switch
            {
                ВидОтрезка.Месяц => прежний.Дней < Дней
                    // В апреле неоткуда взять целый тридцать один день.
                    ? $"весь {месяц}: в нём {Склонить(прежний.Дней)}"
                    : $"столько же дней {месяцЗаглавный}, с {прежний.С.Day} по {прежний.По.Day}",
                ВидОтрезка.Квартал => $"столько же дней {(прежний.С.Month - 1) / 3 + 1}-го квартала",
                ВидОтрезка.Год => $"столько же дней {прежний.С.Year} года",
                ВидОтрезка.Неделя => "неделей раньше",
                _ => Склонить(Дней) + " перед этим",
            };
        }
    }

    /// <summary>Диапазон дат без лишних повторов названия месяца и года.</summary>
    private string Диапазон
    {
        get
        {
            if (С == По)
                return С.ToString("d MMMM yyyy", Русская);

            // Within one month, the month and year are written once: "3 — 10 марта 2024".
            if (С.Year == По.Year && С.Month == По.Month)
                return $"{С.Day} — {По.ToString("d MMMM yyyy", Русская)}";

            if (С.Year == По.Year)
                return С.ToString("d MMMM", Русская) + " — " + По.ToString("d MMMM yyyy", Русская);

            return С.ToString("d MMMM yyyy", Русская) + " — " + По.ToString("d MMMM yyyy", Русская);
        }
    }

    /// <summary>Дата, сдвинутая на сколько-то дней, с обрезкой по краям календаря.</summary>
    private static DateOnly Днями(DateOnly дата, int дней)
    {
        // The sum is taken as a long so that a large shift cannot overflow int. A date past either
        // calendar edge becomes that edge instead of throwing.
        var цель = (long)дата.DayNumber + дней;
        if (цель < DateOnly.MinValue.DayNumber)
            return DateOnly.MinValue;

        if (цель > DateOnly.MaxValue.DayNumber)
            return DateOnly.MaxValue;

        return DateOnly.FromDayNumber((int)цель);
    }

    /// <summary>Дата, сдвинутая на сколько-то месяцев, с обрезкой по краям календаря.</summary>
    private static DateOnly Месяцами(DateOnly дата, int месяцев)
    {
        // Months are counted from January of year 1 as index 0, so 9999 * 12 is one past December
        // 9999. Out-of-range targets are clamped here because AddMonths would throw.
        var цель = (дата.Year - 1) * 12L + дата.Month - 1 + месяцев;
        if (цель < 0)
            return DateOnly.MinValue;

        if (цель >= 9999L * 12)
            return DateOnly.MaxValue;

        // AddMonths keeps the day but clamps it to the month's length, so 31 March minus one month
        // is 28 or 29 February.
        return дата.AddMonths(месяцев);
    }

    /// <summary>Дата, сдвинутая на сколько-то лет, с обрезкой по краям календаря.</summary>
    private static DateOnly Годами(DateOnly дата, int лет)
    {
        // Years outside 1 to 9999 are clamped to the calendar edges. Inside that range, AddYears
        // moves 29 February to 28 February in a non-leap year.
        var цель = дата.Year + (long)лет;
        if (цель < 1)
            return DateOnly.MinValue;

        if (цель > 9999)
            return DateOnly.MaxValue;

        return дата.AddYears(лет);
    }

    /// <summary>Календарный квартал, в котором лежит дата.</summary>
    private static Отрезок ОтрезокКвартала(DateOnly вКвартале)
    {
        var первоеЧисло = new DateOnly(вКвартале.Year, (вКвартале.Month - 1) / 3 * 3 + 1, 1);
        return new Отрезок(первоеЧисло, первоеЧисло.AddMonths(3).AddDays(-1), ВидОтрезка.Квартал);
    }

    /// <summary>Календарный месяц, в котором лежит данный день.</summary>
    private static Отрезок ОтрезокМесяца(DateOnly первоеЧисло) =>
        new(
            new DateOnly(первоеЧисло.Year, первоеЧисло.Month, 1),
            new DateOnly(первоеЧисло.Year, первоеЧисло.Month, DateTime.DaysInMonth(первоеЧисло.Year, первоеЧисло.Month)),
            ВидОтрезка.Месяц);

    /// <summary>Первая буква заглавная.</summary>
    private static string Заглавная(string текст) =>
        текст.Length == 0 ? текст : char.ToUpper(текст[0], Русская) + текст[1..];

    /// <summary>Месяц в родительном падеже.</summary>
    private static string Родительный(string месяц) => месяц switch
    {
        "март" => "марта",
        "август" => "августа",
        _ when месяц.EndsWith('ь') => месяц[..^1] + "я",
        _ when месяц.EndsWith('й') => месяц[..^1] + "я",
        _ => месяц + "а",
    };

    /// <summary>«день», «дня», «дней» по правилу русского языка.</summary>
    private static string Склонить(int дней) =>
        дней % 10 == 1 && дней % 100 != 11 ? $"{дней} день"
        : дней % 10 is 2 or 3 or 4 && дней % 100 is not (>= 12 and <= 14) ? $"{дней} дня"
        : $"{дней} дней";

    /// <summary>
    /// The culture supplies the Russian month names used in every title and caption.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");
}
