using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Повторения;

/// <summary>
/// Раскладка повторения в даты и его описание словами.
/// Чистая логика без базы.
/// </summary>
public static class Расписание
{
    static readonly string[] ДниКоротко = { "пн", "вт", "ср", "чт", "пт", "сб", "вс" };
    static readonly string[] МесяцыРод = { "января", "февраля", "марта", "апреля", "мая", "июня", "июля",
                                           "августа", "сентября", "октября", "ноября", "декабря" };

    /// <summary>Бит выбранного дня в битовом поле ДниНедели (пн – младший бит, вс – старший).</summary>
    public static int Бит(DayOfWeek день) => 1 << (int)( день + 6 ) % 7;

    /// <summary>Суббота или воскресенье.</summary>
    public static bool Выходной(DateOnly д) => д.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday;

    /// <summary>
    /// Все даты повторения в отрезок [от; до] – и только их.
    /// Перенос с выходного меняет день: дата, попавшая в выходной, переезжает на соседний рабочий.
    /// </summary>
    public static IEnumerable<DateOnly> Даты( Повторение п, DateOnly от, DateOnly до )
    {
        // с трёхдневным запасом: перенос двигает дату максимум на два дня, и срок из конца
        // отрезка, попавший в выходной, должен приехать в него обратно, а не выпасть
        foreach ( DateOnly базовая in Базовые( п, до.AddDays( 3 ) ) )
        {
            // The end date limits base dates only. A base date on or before it can still be moved
            // past it, for example a Saturday end date moved to Monday.
            DateOnly фактическая = Перенести( базовая, п.Перенос );
            if ( фактическая < от || фактическая > до )
                continue;

            yield return фактическая;
        }
    }

    /// <summary>n ближайших дат, начиная с «от».</summary>
    public static IReadOnlyList<DateOnly> Ближайшие( Повторение п, DateOnly от, int n )
        => Даты( п, от, от.AddYears( 5 ) ).Take( n ).ToList();

    /// <summary>Дата после переноса с выходного.</summary>
    public static DateOnly Перенести( DateOnly д, ПереносСВыходного перенос )
    {
        if ( !Выходной( д ) || перенос == ПереносСВыходного.Оставить )
            return д;

        // For the nearest weekday, Saturday goes back to Friday and Sunday goes on to Monday. No
        // date moves more than two days.
        return перенос switch
        {
            ПереносСВыходного.Вперёд => д.DayOfWeek == DayOfWeek.Saturday ? д.AddDays( 2 ) : д.AddDays( 1 ),
            ПереносСВыходного.Назад => д.DayOfWeek == DayOfWeek.Saturday ? д.AddDays( -1 ) : д.AddDays( -2 ),
            _ /* ближайший будний */ => д.DayOfWeek == DayOfWeek.Saturday ? д.AddDays( -1 ) : д.AddDays( 1 ),
        };
    }

    // ---------- раскладка по видам ----------

    /// <summary>
    /// Даты вида до переноса – не дальше предела, с учётом даты окончания и числа повторений.
    /// Перенос применяется после, в Даты.
    /// </summary>
    public static IEnumerable<DateOnly> Базовые( Повторение п, DateOnly до )
    {
        // An end date earlier than the limit becomes the limit.
        if ( п.ДатаОкончания is { } окончание && окончание < до )
            до = окончание;

        // A missing or non-positive count means no limit.
        int осталось = ( п.СколькоРаз is { } n && n > 0 ) ? n : int.MaxValue;

        // Every kind except the default yields an endless series, so this break is the only way
        // out.
        foreach ( DateOnly д in Сырые( п ) )
        {
            // The count starts from the start date, not from the window start, so dates before the
            // window still use up repeats. The end check runs first, so a date past the limit uses
            // none.
            if ( д > до || осталось-- <= 0 )
                break;

            yield return д;
        }
    }

    /// <summary>Сырой ряд вида – самих дат до любого окончания.</summary>
    static IEnumerable<DateOnly> Сырые( Повторение п )
    {
        DateOnly начало = п.ДатаНачала;
        // A step below 1 is treated as 1, so the series always moves forward.
        int шаг = Math.Max( 1, п.Каждые );

        switch ( п.Расписание )
        {
            case ВидРасписания.КаждыйДень:
            {
                for ( DateOnly д = начало; ; д = д.AddDays( 1 ) )
                    yield return д;
            }

            case ВидРасписания.ПоБудням:
            {
                for ( DateOnly д = начало; ; д = д.AddDays( 1 ) )
                {
                    if ( !Выходной( д ) )
                        yield return д;
                }
            }

            case ВидРасписания.Еженедельно:
            {
                // An empty bit field means the weekday of the start date.
                int биты = п.ДниНедели != 0 ? п.ДниНедели : Бит( начало.DayOfWeek );

                for ( DateOnly д = начало; ; д = д.AddDays( 1 ) )
                {
                    if ( ( биты & Бит( д.DayOfWeek ) ) != 0 )
                        yield return д;
                }
            }

            case ВидРасписания.КаждыеNДней:
            {
                for ( DateOnly д = начало; ; д = д.AddDays( шаг ) )
                    yield return д;
            }

            case ВидРасписания.Ежемесячно:
            {
                // день больше длины месяца прижимается к последнему дню; даты раньше начала пропускаются
                for ( DateOnly д = new DateOnly( начало.Year, начало.Month, 1 ); ; д = д.AddMonths( шаг ) )
                {
                    // Each month starts again from its 1st, so clamping does not carry forward.
                    // Day 31 gives 28 Feb, then 31 Mar, not 28 Mar.
                    DateOnly с = ВМесяце( д, п.ДеньМесяца );
                    // With a start on 20 Jan and day 5, January's 5th is skipped and the first
                    // date is 5 Feb.
                    if ( с >= начало )
                        yield return с;
                }
            }

            case ВидРасписания.Ежегодно:
            {
                // A month outside 1–12 is clamped rather than rejected.
                int месяц = Math.Clamp( п.Месяц, 1, 12 );

                for ( int год = начало.Year; ; год++ )
                {
                    // Day 29 in February gives the 28th in non-leap years.
                    DateOnly с = ВМесяце( new DateOnly( год, месяц, 1 ), п.ДеньМесяца );
                    if ( с >= начало )
                        yield return с;
                }
            }

            default: yield break;
        }
    }

    /// <summary>Заданный день в месяце первого числа: больше длины месяца или «день ≤ 0» – последний день месяца.</summary>
    public static DateOnly ВМесяце( DateOnly первоеЧисло, int день )
    {
        int в = DateTime.DaysInMonth( первоеЧисло.Year, первоеЧисло.Month );
        int д = день <= 0 ? в : Math.Min( день, в );
        return new DateOnly( первоеЧисло.Year, первоеЧисло.Month, д );
    }

    public static string Словами( Повторение п, bool сКонцом = true )
    {
        int каждые = Math.Max( 1, п.Каждые );

        string основа = п.Расписание switch
        {
            ВидРасписания.КаждыйДень => "каждый день",
            ВидРасписания.ПоБудням => "по будням",
            ВидРасписания.Еженедельно => "по " + ДниСловами( п.ДниНедели != 0 ? п.ДниНедели : Бит( п.ДатаНачала.DayOfWeek ) ),
            ВидРасписания.КаждыеNДней => каждые == 1 ? "каждый день" : $"каждые {каждые} {Склонить( каждые, "день", "дня", "дней" )}",
            ВидРасписания.Ежемесячно => ( п.ДеньМесяца <= 0 ? "в последний день" : $"{п.ДеньМесяца}-го числа" )
                                        + ( каждые == 1 ? " каждого месяца" : $" раз в {каждые} {Склонить( каждые, "месяц", "месяца", "месяцев" )}" ),
            ВидРасписания.Ежегодно => "каждый год " + ( п.ДеньМесяца <= 0 ? "в последний день " : $"{п.ДеньМесяца} " )
                                      + МесяцыРод[Math.Clamp( п.Месяц, 1, 12 ) - 1],
            _ => "?",
        };

        string перенос = п.Перенос switch
        {
            ПереносСВыходного.Вперёд => ", выходной → следующий рабочий",
            ПереносСВыходного.Назад => ", выходной → предыдущий рабочий",
            ПереносСВыходного.Ближайший => ", выходной → ближайший рабочий",
            _ => string.Empty,
        };

        // An end date wins over a repeat count when both are set.
        string хвост = !сКонцом ? string.Empty :
                       п.ДатаОкончания is { } окончание ? ", до " + окончание.ToString( "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture ) :
                       ( п.СколькоРаз is { } раз && раз > 0 ) ? $", {раз} {Склонить( раз, "раз", "раза", "раз" )}" :
                       string.Empty;

        return основа + перенос + хвост;
    }

    /// <summary>«пн, вт и ср».</summary>
    public static string ДниСловами( int биты )
    {
        var дни = new List<string>();
        // Bit 0 is Monday, matching the order of ДниКоротко.
        for ( int b = 0; b < 7; b++ )
        {
            if ( ( биты & ( 1 << b ) ) != 0 )
                дни.Add( ДниКоротко[b] );
        }

        // An empty set gives a dash.
        return дни.Count switch
        {
            0 => "—",
            1 => дни[0],
            _ => string.Join( ", ", дни.Take( дни.Count - 1 ) ) + " и " + дни[^1],
        };
    }

    public static string Склонить( int n, string один, string два, string пять )
    {
        // 21 gives один, 3 gives два, and 12 and 111 give пять, because 11–19 in the last two
        // digits always take пять.
        int a = Math.Abs( n ) % 100, b = a % 10;
        if ( a is >= 11 and <= 19 ) return пять;
        return b == 1 ? один : b is >= 2 and <= 4 ? два : пять;
    }
}
