/*
 * Writes the accounts sheet of an XLSX workbook. It loads every account with its unit, the
 * balances as of the given day, and the confirmed movements grouped by account. It then walks the
 * account tree from its root accounts through AccountPathBuilder, which holds all of this shared
 * state. The top-level rows return values in the base unit, which are summed into a total row
 * followed by an explanatory note.
 */
using Microsoft.EntityFrameworkCore;

using CybeRio.Core.Сущности;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
    /// Перечень счетов: остаток, приток-отток за год, число записей, даты первой и последней, вид, архивный, путь, примечание. Приток-отток — все движения за год, вместе с переводами, начальным остатком и переоценками. Остаток в долговом виде — честен: по кредитной карте это долг, с минусом.
    public void Счета(КнигаXlsx книга, DateOnly сегодня)
    {
        // Without a base unit, two decimal places are used and the label reads "в базовой".
        // Otherwise the label is the unit's symbol, or its code when the symbol is empty.
        СлужбаКурсов курсы = new СлужбаКурсов(database); ЕдиницаУчёта? базовая = курсы.Базовая; int знак = базовая?.ЗнаковПослеЗапятой ?? 2; string базоваяИм = базовая is null ? "в базовой" : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;
        DateOnly начало = new DateOnly(сегодня.Year, 1, 1);
        List<Счёт> счета = database.Счета.AsNoTracking().Include(с => с.Единица).ToList();
        Dictionary<Guid, long> остатки = new СлужбаОстатков(database).ВсеНаДату(сегодня);
        // Only movements of confirmed operations count. Rows are materialized before grouping, so
        // grouping by account id runs in memory.
        var движения = database.Движения.AsNoTracking().Join(database.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о }).Where(h => h.о.Подтверждена).Select(h => new MovementRecord<Guid, Guid, long, DateOnly>(h.д.ОперацияИд, h.д.СчётИд, h.д.Сумма, h.о.Дата)).ToList().GroupBy(х => х.СчётИд).ToDictionary(г => г.Key, г => г.ToList());

        КнигаXlsx.Лист лист = книга.ДобавитьЛист("Счета").Ширина(1, 36).Ширина(2, 44).Ширина(3, 11).Ширина(4, 8).Ширина(5, 15).Ширина(6, 15).Ширина(7, 15).Ширина(8, 15).Ширина(9, 9).Ширина(10, 12).Ширина(11, 12).Ширина(12, 10).Ширина(13, 36).Закрепить(1);
        лист.Строка(true, "Счёт", "Путь", "Вид", "Единица", "Остаток", $"Остаток, {базоваяИм}", $"Пришло за {сегодня.Year}", $"Ушло за {сегодня.Year}", "Записей", "Первая запись", "Последняя запись", "Архивный", "Примечание");
        ILookup<Guid?, Счёт> поРодителю = счета.ToLookup(с => с.РодительИд); Dictionary<Guid, Счёт> поИд = счета.ToDictionary(с => с.Ид);
        var строитель = new AccountPathBuilder { поИд = поИд, лист = лист, поРодителю = поРодителю, знаковБазовой = знак, остатки = остатки, курсы = курсы, сегодня = сегодня, движения = движения, начало = начало };
        decimal? итого = 0m;
        foreach (Счёт х in поРодителю[null].OrderBy(х => х.Порядок).ThenBy(х => х.Название))
        {
            decimal? зн = строитель.BuildAccountRow(х, 0).Item1;
            // A single missing value makes the total null for good: 100, null, 50 gives null, not
            // 150.
            итого = итого is not null && зн is not null ? итого + зн : null;
        }
        // The total lands in the sixth column, the base-unit balance. It stays empty when some
        // rate was missing.
        лист.Строка(true, "Всего", null, null, null, null, итого is decimal итг ? Целых(итг, знак) : null);
        лист.Строка();
        лист.Строка($"Остаток — по записям программы на {сегодня:dd.MM.yyyy}, без запланированного; долг — с минусом. " + $"«Остаток, {базоваяИм}» — по курсу на этот день; пусто — курса нет (у папки — нет у какого-то счёта внутри). " + "«Пришло» и «Ушло» — все движения за год, вместе с переводами, начальным остатком и переоценками. Кредитная карта — честным остатком (долг с минусом), а не «доступно», как может быть в разделе.");
    }
}
