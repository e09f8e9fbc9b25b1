/*
 * Collects what is needed to trace why an account's ledger balance differs from a bank figure on a
 * given day. It also stores which rows were ticked. Собрать gets the period and any
 * reconciliation, computes the boundary balances, and lists confirmed operations with their net
 * amounts, names, hint labels and saved ticks. Запомнить writes the ticks that Собрать later reads
 * back.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed class ПоискРасхождения
{
    private readonly КонтекстБазы _база;
    public ПоискРасхождения(КонтекстБазы база) { _база = база; }
    public КартинаПоиска Собрать(Guid счётИд, DateOnly день, long банк, int знаков, string символ)
    {
        СлужбаОстатков службаОстатков = new(_база);
        var (начало, свер, следПоказания) = ПодсказкиРасхождения.Период(_база, счётИд, день);
        long левый; var расходится = false;
        // With a reconciliation, its recorded balance is the start, and the flag notes that the
        // ledger now gives another figure for that date; otherwise the start is the balance on the
        // day before the period.
        if (свер is not null)
        {
            левый = свер.Остаток;
            расходится = службаОстатков.НаДату(счётИд, свер.Дата) != свер.Остаток;
        }
        else
            левый = службаОстатков.НаДату(счётИд, начало.AddDays(-1));
        long правый = службаОстатков.НаДату(счётИд, день);
        // Amounts are summed per operation after loading, so an operation with two movements on
        // this account appears once with its net amount, and nets of zero are dropped.
        var записи = (from д in _база.Движения.AsNoTracking()
                      join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                      where д.СчётИд == счётИд && о.Подтверждена && о.Дата >= начало && о.Дата <= день
                      select new { о.Ид, о.Дата, о.ПорядокВДне, о.Вид, о.МагазинИд, о.КонтактИд, о.Примечание, Сумма = д.Сумма })
            .ToList()
            .GroupBy(з => з.Ид).Select(г => new { З = г.First(), Сумма = г.Sum(з => з.Сумма) }).Where(с => с.Сумма != 0)
            .OrderByDescending(с => с.З.Дата).ThenByDescending(с => с.З.ПорядокВДне)
            .ToList();
        // Opening-balance operations go into the left balance instead of becoming rows.
        левый += записи.Where(з => з.З.Вид == ВидОперации.НачальныйОстаток).Sum(з => з.Сумма);
        записи = записи.Where(з => з.З.Вид != ВидОперации.НачальныйОстаток).ToList();
        Dictionary<Guid, ИменаЗаписей.Название> имена = ИменаЗаписей.Назвать(_база, счётИд,
            записи.Select(с => new ИменаЗаписей.Запись(с.З.Ид, с.З.Вид, с.З.МагазинИд, с.З.КонтактИд, с.З.Примечание, с.Сумма)).ToList());
        // The amount searched for is the bank figure minus the ledger balance; for example, 10000
        // and 9500 give 500.
        var подсказки = new ПодсказкиРасхождения(_база).Найти(счётИд, день, банк - правый, знаков, символ, 50);
        var метки = подсказки.Where(п => п.ОперацияИд is not null && п.Метка.Length > 0)
            .GroupBy(п => п.ОперацияИд!.Value).ToDictionary(г => г.Key, г => г.First().Метка);
        var строки = new List<СтрокаПоиска>();
        foreach (var с in записи)
        {
            var з = с.З;
            var имя = имена[з.Ид];
            строки.Add(new СтрокаПоиска(з.Ид, з.Дата, з.Вид, имя.Имя, имя.Подробно, с.Сумма,
                метки.GetValueOrDefault(з.Ид, string.Empty)));
        }
        var суммы = строки.ToDictionary(с => с.ОперацияИд, с => с.Сумма);
        // A saved tick is shown only while the operation's amount still equals the amount stored
        // with the tick.
        var отмеченные = ОтметкиСверки.Прочитать(_база, счётИд).Where(о => суммы.TryGetValue(о.И, out var s) && s == о.С).Select(о => о.И).ToHashSet();
        return new КартинаПоиска(начало, день, левый, свер is not null, расходится, правый, строки, отмеченные, следПоказания,
            подсказки.Take(5).Select(п => п.Текст).ToList());
    }
    public void Запомнить(Guid счётИд, IEnumerable<СтрокаПоиска> строкиОкна, IEnumerable<СтрокаПоиска> отмеченные)
    {
        var вОкне = строкиОкна.Select(с => с.ОперацияИд).ToHashSet();
        // Ticks outside the window are kept, and those inside it are replaced by the given marked
        // rows.
        var старые = ОтметкиСверки.Прочитать(_база, счётИд).Where(о => !вОкне.Contains(о.И));
        ОтметкиСверки.Записать(_база, счётИд, старые.Concat(отмеченные.Select(с => new ОтметкаСверки(с.ОперацияИд, с.Сумма))));
    }
}
