namespace CybeRio.Data;

using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

public sealed partial class СлужбаТоваров
{
    /// <summary>Журнал товара (или всех товаров) за период: строки записей с товаром и движения товара,
    /// по тем же правилам, что и <see cref="Посчитать"/>; суммы — в основной единице.</summary>
    public IReadOnlyList<СтрокаДвиженияТовара> Движение(Guid? товарИд, DateOnly с, DateOnly по)
    {
        var товары = dbContext.Товары.AsNoTracking().ToDictionary(т => т.Ид, т => т.Название);
        var места = ИменаМест();
        var знаки = dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.ЗнаковПослеЗапятой);
        var кто = dbContext.Магазины.AsNoTracking().Select(м => new { м.Ид, м.Название }).AsEnumerable()
            .Concat(dbContext.Контакты.AsNoTracking().Select(к => new { к.Ид, к.Название }).AsEnumerable()).ToDictionary(х => х.Ид, х => х.Название);
        var строки = dbContext.Разбиения.AsNoTracking().Join(dbContext.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(х => х.р.ТоварИд != null && (товарИд == null || х.р.ТоварИд == товарИд) && х.о.Дата >= с && х.о.Дата <= по
                && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход)).ToList();
        var вОсновную = ПересчётВОсновную(строки.Select(х => х.о.Ид));
        var продажи = ГруппыПродаж(строки.Where(х => х.о.Вид == ВидОперации.Доход).Select(х => ((Guid?)х.о.ГруппаИд, х.р.ТоварИд!.Value)));
        var итог = new List<СтрокаДвиженияТовара>();
        foreach (var (р, о) in строки.Select(х => (х.р, х.о)))
        {
            var кол = (decimal)(р.Количество ?? 0) / (decimal)Math.Pow(10, знаки.TryGetValue(р.ЕдиницаИзмеренияИд ?? Guid.Empty, out var з) ? з : 3);
            var что = о.Вид == ВидОперации.Расход
                ? кол > 0 ? ЧтоСТоваром.Закупка : кол < 0 ? ЧтоСТоваром.Списание
                  : о.ГруппаИд is { } г && продажи.Contains((г, р.ТоварИд!.Value)) ? ЧтоСТоваром.Удержание : ЧтоСТоваром.Затраты
                : кол < 0 ? ЧтоСТоваром.ПришлоБезДенег : ЧтоСТоваром.Продажа;
            var место = р.МестоИд is { } м ? места.GetValueOrDefault(м) : null;
            итог.Add(new(о.Дата, что, р.ТоварИд!.Value, товары.GetValueOrDefault(р.ТоварИд!.Value, ""), Math.Abs(кол), вОсновную(р.Сумма, о.Ид, о.Дата),
                что == ЧтоСТоваром.Продажа ? место! : null!, что == ЧтоСТоваром.Продажа ? null! : место!,
                (о.МагазинИд ?? о.КонтактИд) is { } к ? кто.GetValueOrDefault(к)! : null!, р.Примечание ?? о.Примечание, о.Ид, null, !о.Подтверждена));
        }
        foreach (var д in dbContext.ДвиженияТовара.AsNoTracking().Where(д => (товарИд == null || д.ТоварИд == товарИд) && д.Дата >= с && д.Дата <= по).ToList())
            итог.Add(new(д.Дата, д.Вид switch { ВидДвиженияТовара.Перемещение => ЧтоСТоваром.Перемещение, ВидДвиженияТовара.Списание => ЧтоСТоваром.Списание, _ => ЧтоСТоваром.ПришлоБезДенег },
                д.ТоварИд, товары.GetValueOrDefault(д.ТоварИд, ""), д.Количество, 0, д.МестоИзИд is { } из ? места.GetValueOrDefault(из)! : null!,
                д.МестоВИд is { } в ? места.GetValueOrDefault(в)! : null!, null!, д.Причина!, null, д.Ид, false));
        return итог.OrderBy(х => х.Дата).ToList();
    }
}
