using System.Runtime.InteropServices;

namespace CybeRio.App.ViewModels
{
    /// <summary>
    /// Строка верхней таблицы рамки: подпись, сумма, знак и признаки.
    /// </summary>
    public sealed record СтрокаОтчёта(
        string Подпись,
        string Сумма,
        string Пояснение = "",
        bool Минус = false,
        bool Плюс = false,
        bool Жирная = false,
        bool Приблизительно = false)
    {
        public bool ЕстьПояснение => Пояснение.Length > 0;
    }

    /// <summary>
    /// Единая точка правила «средняя в строке вида отчёта».
    /// </summary>
    public static class СредниеОтчёта
    {
        /// <summary>Сколько дней в одном шаге вида: месяц — 30,4375, год — 365,25.</summary>
        public static decimal ДнейВШаге(ВидСумм вид)
        {
            // Any kind not listed gets 0 days per step, so its average comes out as 0.
            return вид switch
            {
                ВидСумм.ВДень => 1m,
                ВидСумм.ВНеделю => 7m,
                ВидСумм.ВМесяц => 30.4375m,
                ВидСумм.ВГод => 365.25m,
                _ => 0m
            };
        }

        /// <summary>
        /// Сколько дней покрыто фактом в отрезке: от его начала до сегодня, но не
        /// дальше конца. Не меньше одного дня.
        /// </summary>
        public static int ДнейОтрезка(Core.Отрезок отрезок, DateOnly сегодня)
        {
            // A period still running counts only up to today, not to its planned end.
            DateOnly конец = отрезок.По > сегодня ? сегодня : отрезок.По;
            // The +1 counts both ends: a period from the 1st to the 1st is one day. A start after
            // today still yields 1.
            return Math.Max(1, конец.DayNumber - отрезок.С.DayNumber + 1);
        }

        /// <summary>
        /// Сколько дней занимает полный отрезок его вида в календаре, считая от начала:
        /// неделя, месяц, квартал или год. Прочие отрезки — до своего конца.
        /// Не меньше одного дня.
        /// </summary>
        public static int ДнейПлана(Core.Отрезок отрезок)
        {
            DateOnly с = отрезок.С;
            // Ends one day before the same date a step later. From 1 March a month ends on 31
            // March, which is 31 days.
            DateOnly по = отрезок.Вид switch
            {
                Core.ВидОтрезка.Неделя => с.AddDays(6),
                Core.ВидОтрезка.Месяц => с.AddMonths(1).AddDays(-1),
                Core.ВидОтрезка.Квартал => с.AddMonths(3).AddDays(-1),
                Core.ВидОтрезка.Год => с.AddYears(1).AddDays(-1),
                _ => отрезок.По
            };
            return Math.Max(1, по.DayNumber - с.DayNumber + 1);
        }

        /// <summary>
        /// Средняя в строке вида, с округлением от нуля. Вид «просто» — сама сумма,
        /// без деления на ноль дней.
        /// </summary>
        public static long Средняя(long сумма, int дней, ВидСумм вид)
        {
            // A plain view, or a non-positive day count, returns the total unchanged, so there is
            // no division by zero.
            if (вид == ВидСумм.Просто || дней <= 0)
                return сумма;
            // Decimal math, rounded away from zero. Example: a monthly view of 3000 over 10 days
            // gives 3000 × 30.4375 / 10 = 9131.25, shown as 9131.
            return (long)Math.Round((decimal)сумма * ДнейВШаге(вид) / дней, MidpointRounding.AwayFromZero);
        }
    }
}
