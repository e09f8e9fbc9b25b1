/*
 * Builds a detached snapshot of a stored operation for the editing form, and tells the form when
 * an operation must not be edited there. Прочитать reads the operation, its account movements and
 * its split lines without change tracking, then maps them onto the record's fields. Почему only
 * checks the operation's kind and shares no state with Прочитать; both only read.
 */
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;
using CybeRio.Data;
using static CybeRio.Core.ВидОперации;

namespace CybeRio.App.ViewModels;

/// <summary>Снимок записи со всеми её полями.</summary>
public sealed record СнимокОперации(
    Guid Ид, CybeRio.Core.ВидОперации Вид, DateOnly Дата, Guid СчётИд, long Сумма,
    Guid? КудаИд, long? СуммаПолучения, Guid? СтатьяИд, Guid? ПроектИд,
    string Магазин, string Контакт, string Примечание, IReadOnlyList<СтрокаСнимка> Строки,
    bool Подтверждена = true, TimeOnly? Время = null, long? Количество = null,
    Guid? ЕдиницаИзмеренияИд = null, int? СкидкаСотых = null, Guid? УчастникИд = null,
    long Движение = 0, Guid? ВторойСчётИд = null, long ВтораяСумма = 0,
    Guid? ОбщаяСтатьяИд = null, IReadOnlyList<(Guid СтатьяИд, long Сумма)>? ЕщёОплаты = null)
{
    /// <summary>Читает запись из базы; null, если записи нет или у неё нет движений.</summary>
    public static СнимокОперации? Прочитать(КонтекстБазы база, Guid операцияИд)
    {
        Операция? о = база.Операции.AsNoTracking().FirstOrDefault(о => о.Ид == операцияИд);
        if (о is null)
        {
            return null;
        }
        // Ascending signed order matters for transfers and exchanges: the first entry is the most
        // negative movement and the last the most positive.
        List<ДвижениеПоСчёту> движения = база.Движения.AsNoTracking().Where(д => д.ОперацияИд == операцияИд).OrderBy(д => д.Сумма).ToList();
        if (движения.Count == 0)
        {
            return null;
        }
        List<СтрокаРазбиения> строки = база.Разбиения.AsNoTracking().Where(р => р.ОперацияИд == операцияИд).OrderBy(р => р.Порядок).ThenBy(р => р.Ид).ToList();
        bool двухсчётная = о.Вид is Перевод or Обмен;
        // For other kinds, movements are ranked by absolute size: the largest gives the main
        // account, the second gives the second account, and the rest go to ЕщёОплаты. E.g. -500,
        // -300, -200 gives main 500, second 300, extra [200] and Движение 1000.
        List<ДвижениеПоСчёту> большее = движения.OrderByDescending(д => Math.Abs(д.Сумма)).ToList();
        ДвижениеПоСчёту главное = двухсчётная ? движения[0] : большее[0];
        // A transfer with a single movement leaves this null, so Сумма below falls back to the
        // split-line total.
        ДвижениеПоСчёту? второеДвижение = двухсчётная && движения.Count > 1 ? движения[^1] : null;
        ДвижениеПоСчёту? полученный = !двухсчётная && движения.Count > 1 ? большее[1] : null;
        List<(Guid, long)> ещёОплаты = двухсчётная ? [] : большее.Skip(2).Select(д => (д.СчётИд, Math.Abs(д.Сумма))).ToList();
        // Article, quantity, unit and discount are filled only when there is exactly one split
        // line, and that line's project overrides the operation's. СуммаПолучения keeps its sign:
        // a transfer of -1000 and +950 gives Сумма 1000, СуммаПолучения 950 and Движение 1000.
        return new СнимокОперации(
            операцияИд, о.Вид, о.Дата, главное.СчётИд,
            Math.Abs(второеДвижение is null ? строки.Sum(с => с.Сумма) : главное.Сумма),
            второеДвижение?.СчётИд, второеДвижение?.Сумма,
            строки.Count == 1 ? строки[0].СтатьяИд : null,
            строки.Count == 1 ? строки[0].ПроектИд ?? о.ПроектИд : о.ПроектИд,
            о.МагазинИд is { } м ? база.Магазины.AsNoTracking().FirstOrDefault(з => з.Ид == м)?.Название : null,
            о.КонтактИд is { } к ? база.Контакты.AsNoTracking().FirstOrDefault(з => з.Ид == к)?.Название : null,
            о.Примечание,
            строки.Select(с => new СтрокаСнимка(с.СтатьяИд, с.Сумма, с.ПроектИд, с.Количество,
                с.ЕдиницаИзмеренияИд, с.Примечание, с.СкидкаСотых, с.ТоварИд, с.МестоИд)).ToList(),
            о.Подтверждена, о.Время,
            строки.Count == 1 ? строки[0].Количество : null,
            строки.Count == 1 ? строки[0].ЕдиницаИзмеренияИд : null,
            строки.Count == 1 ? строки[0].СкидкаСотых : null, о.УчастникИд,
            двухсчётная ? Math.Abs(главное.Сумма) : движения.Sum(д => Math.Abs(д.Сумма)),
            полученный?.СчётИд, полученный is null ? 0 : Math.Abs(полученный.Сумма),
            о.ОбщаяСтатьяИд, ещёОплаты);
    }

    /// <summary>Почему запись не разбирают на форме — или null, если разбирают.</summary>
    public static string? Почему(КонтекстБазы база, Guid операцияИд)
    {
        Операция? о = база.Операции.AsNoTracking().FirstOrDefault(о => о.Ид == операцияИд);
        if (о is null)
        {
            return "Запись не найдена.";
        }
        if (о.Вид == НачальныйОстаток)
        {
            return "Это начальный остаток счёта. Он правится в карточке счёта, а не как обычная запись.";
        }
        // A null here does not mean Прочитать will succeed, since that also needs movements.
        return о.Вид == Переоценка
            ? "Это изменение стоимости вещи. Оно правится переоценкой, а не как обычная запись."
            : null;
    }
}
