using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

///<summary>Как месяц за месяцем менялся запас на счетах: в базовой валюте и в ценах опорного года
/// (в том числе отдельно — имущество, <see cref="ВидСчёта.Имущество"/>).</summary>
public sealed class СлужбаЗапаса(КонтекстБазы база, DateOnly сегодня)
{
    public КартинаЗапаса Построить()
    {
        int с0 = 2025;                                          // опорный год цен
        var счета = база.Счета.AsNoTracking().Where(с => !с.ЭтоГруппа && с.СмыслИд != null)
            .OrderBy(с => с.Порядок).ThenBy(с => с.Название)
            .Select(с => new { с.Ид, с.Название, с.Вид }).ToList();
        if (счета.Count == 0) return new([], [], с0, 0, [], 0);

        var ид = счета.Select(с => с.Ид).ToList();
        var движения = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид,
                  (д, о) => new { д, о })
            .Where(х => х.о.Подтверждена && х.о.Дата <= сегодня && ид.Contains(х.д.СчётИд))
            .Select(х => new { х.д.ОперацияИд, х.о.Дата, х.д.ЕдиницаИд, х.д.Сумма })
            .ToList();
        if (движения.Count == 0) return new([], счета.Select(с => с.Название).ToList(), с0, 0, [], 0);

        var начало = движения.Where(д => д.Дата >= СлужбаСмыслов.Правдоподобно).Select(д => (DateOnly?)д.Дата).ToList();
        var дата0  = начало.Count > 0 ? начало.Min()!.Value : сегодня;

        int m1 = дата0.Year * 12 + дата0.Month - 1;          // помесячная гистограмма идёт с первого правдоподобного месяца
        int m2 = сегодня.Year * 12 + сегодня.Month - 1;
        // This counts distinct operations, not months. One operation with several early movements
        // counts once.
        int б1900 = движения.Where(д => д.Дата < СлужбаСмыслов.Правдоподобно).Select(д => д.ОперацияИд).Distinct().Count();
        // Movements dated before the first plausible month are folded into that month, so their
        // quantities still count from the start of the series.
        var единицыМесяца = движения
            .GroupBy(д => Math.Max(m1, д.Дата.Year * 12 + д.Дата.Month - 1))
            .ToDictionary(г => г.Key,
                          г => г.GroupBy(д => д.ЕдиницаИд).ToDictionary(е => е.Key, е => е.Sum(д => д.Сумма)));

        var курсы = new СлужбаКурсов(база);
        var обычные = new СлужбаПрочности(база).ОбычныеМесяцы(new DateOnly(m1 / 12, m1 % 12 + 1, 1), сегодня);
        // This holds running quantities per unit across all months. Each month is valued at that
        // month's rate, so rate moves alone change the total.
        var количество = new Dictionary<Guid, long>();
        // If the reference year has no inflation data, nothing is restated and every month counts
        // in безЦен.
        double? индекс = Индекс(с0, 12);                      // опорный уровень цен — декабрь опорного года
        var месяцы = new List<МесяцЗапаса>();
        int безЦен = 0, безКурса = 0, в1900 = 0, наСегодня = 0;
        long прошлаяЦена = 0;
        for (int m = m1; m <= m2; m++)
        {
            if (единицыМесяца.TryGetValue(m, out var штуки))
                foreach (var (е, n) in штуки) количество[е] = (количество.GetValueOrDefault(е)) + n;

            int год = m / 12, месяц = m % 12 + 1;
            var на = new DateOnly(год, месяц, 1).AddMonths(1).AddDays(-1);
            if (на > сегодня) на = сегодня;              // последний день месяца, а для текущего — сегодня

            decimal сумма = 0;
            bool echo = false;
            foreach (var (е, n) in количество)
                if (n != 0)
                {
                    // A unit with no rate is left out of the sum. The month counts once in
                    // безКурса, while наСегодня counts each such unit in the current month.
                    var час = курсы.ВБазовой(n, е, на);
                    if (час != null) сумма += час.Value;
                    else { echo = true; if (m == m2) наСегодня++; }
                }
            if (echo) безКурса++;

            long ц = (long)Math.Round(сумма);
            long вЦенах = ц;
            if (индекс != null)
            {
                double k = индекс.Value;
                double? ир = Индекс(год, месяц);
                // This restates the value in December-of-reference-year prices. For example, 1000
                // with k 1.5 and ир 1.2 gives 1250.
                if (ир != null) вЦенах = (long)Math.Round(ц * k / ир.Value);
                else if (год < 2000) { вЦенах = (long)Math.Round(ц * k); в1900++; }
                else безЦен++;
            }
            else безЦен++;

            месяцы.Add(new(год, месяц, ц, вЦенах, m == m1 ? ц : ц - прошлаяЦена)
            {
                ОбычныйМесяц = обычные.TryGetValue(m, out var обычный) ? обычный : null
            });
            прошлаяЦена = ц;

        }

        var имущество = счета.Where(с => с.Вид == ВидСчёта.Имущество).Select(с => с.Название).ToList();
        return new(месяцы, счета.Select(с => с.Название).ToList(), с0, безЦен, Спады(месяцы), наСегодня)
        {
            МесяцевДоЦен = в1900, МесяцевБезКурса = безКурса,
            ЗаписейДо1900 = б1900, Имущество = имущество
        };
    }

    ///<summary>Накопленный индекс цен с января 2000-го по указанный месяц включительно.
    /// null — если год раньше 2000-го или за него нет данных об инфляции.
    ///</summary>
    public static double? Индекс(int год, int месяц)
    {
        if (год < 2000 || БольшойМир.ИнфляцияГода(год) == null) return null;
        double дозволено = 1;
        for (int г = 2000; г <= год; г++)
            for (int ц = 1; ц <= (г == год ? месяц : 12); ц++)
                дозволено *= 1 + (БольшойМир.ЦеныЗаМесяц(г, ц) ?? 0) / 100.0;
        return дозволено;
    }

    ///<summary>Спады в ценах опорного года — от вершины до глубочайшей точки перед новой вершиной.
    /// В счёт идут спады не меньше 15% с вершиной не ниже десятой доли наибольшего значения;
    /// список упорядочен по убыванию глубины.
    ///</summary>
    private static List<СпадЗапаса> Спады(IReadOnlyList<МесяцЗапаса> месяцы)
    {
        var итог = new List<СпадЗапаса>();
        if (месяцы.Count == 0) return итог;
        long наибольшее = месяцы.Max(м => м.ВЦенах);
        int вершина = 0, дно = 0;                   // индексы вершины и глубочайшей точки текущего разворота
        for (int i = 1; i < месяцы.Count; i++)
        {
            // Because of >=, an equal value moves the peak forward, so a decline is measured from
            // the latest equal peak.
            if (месяцы[i].ВЦенах >= месяцы[вершина].ВЦенах)
            {
                if (дно > вершина) Добавить();
                вершина = дно = i;                  // новая вершина — новый разворот
            }
            else if (месяцы[i].ВЦенах < месяцы[дно].ВЦенах) дно = i;
        }
        if (дно > вершина) Добавить();              // дошли до дна без нового роста — спад виден до конца истории
        return итог.OrderByDescending(с => с.Доля).ToList();

        void Добавить()
        {
            var было  = месяцы[вершина];
            var стало = месяцы[дно];
            var с = new СпадЗапаса(было.Год, было.Месяц, стало.Год, стало.Месяц, было.ВЦенах, стало.ВЦенах);
            // The integer division drops the remainder. With a largest value of 95, the threshold
            // is 9.
            if (с.Доля >= 0.15 && было.ВЦенах >= наибольшее / 10) итог.Add(с);
        }
    }
}
