using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Стоимость содержания питомца. Семья считает расходы «по статьям», и ответ на
/// простой вопрос «сколько стоит питомец» обычно прячется в общей куче. Но у
/// питомца есть проект — корневая запись своей ветки, и всё, что живёт ниже,
/// по определению его.
///
/// Если такого проекта нет — берём ветку статей «Животные» целиком.
/// Работает, пока питомец один; если их несколько — скажет об этом вслух,
/// а не промолчит нулём.
///
/// Каждая операция берётся в валюте своей записи и пересчитывается в базовую
/// по курсу на её дату. Операции в разных валютах складывать числами нельзя.
/// </summary>
public static class РасчётСтоимостиПитомца
{
    public static СтоимостьПитомца Посчитать(
        КонтекстБазы база, Guid питомецИд, DateOnly с, DateOnly по)
    {
        var питомец = база.Питомцы.AsNoTracking().Include(п => п.Проект)
            .First(п => п.Ид == питомецИд);
        var ветка = СлужбаПитомцев.ВеткаЖивотные(база);
        // The path prefix match takes the branch root and everything beneath it.
        var веткаЖивотных = ветка is null ? [] : база.Статьи.AsNoTracking()
            .Where(х => х.Путь.StartsWith(ветка.Путь))
            .Select(х => х.Ид).ToList();

        string? источник = null, причина = null;
        var проекты = ВеткаПроекта(база, питомец.ПроектИд);
        var статьи = new List<Guid>();
        if (питомец.ПроектИд is not null)
            источник = $"записи проекта «{питомец.Проект?.Название}»"
                       + (проекты.Count > 1 ? " и вложенных" : "");
        else
        {
            // This count includes the pet itself if it is alive, so more than one means the branch
            // cannot be attributed.
            var живых = база.Питомцы.AsNoTracking()
                .Count(п => п.Выбытие == ВыбытиеПитомца.Жив);
            if (ветка is null)
                причина = "Укажите питомцу проект в его карточке — по нему из ленты "
                          + "соберутся его траты.";
            else if (живых > 1)
                причина = "Питомцев несколько, а проекта у этого нет — траты ветки "
                          + "«Животные» не разделить. Укажите проект в карточке.";
            else
            {
                статьи = веткаЖивотных;
                источник = "статьи ветки «Животные» (проекта у питомца нет)";
            }
        }

        // With no source the costs are empty and причина explains why.
        var траты = источник is null ? []
            : Траты(база, проекты, статьи, false, с, по);

        // Траты ветки «Животные» без проекта — общие для всех питомцев,
        // в долю этого питомца они не попали.
        var доДоли = питомец.ПроектИд is not null && веткаЖивотных.Count > 0
            ? Траты(база, [], веткаЖивотных, true, с, по).Sum(х => х.Сумма) : 0L;

        return new СтоимостьПитомца(с, по, источник, причина,
            траты.Sum(х => х.Сумма), траты, доДоли, Math.Max(1, питомец.Количество));
    }

    private static List<Guid> ВеткаПроекта(КонтекстБазы база, Guid? проектИд)
    {
        if (проектИд is Guid ид
            && база.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == ид)
                is Проект проект)
            return база.Проекты.AsNoTracking()
                .Where(п => п.Путь.StartsWith(проект.Путь))
                .Select(п => п.Ид).ToList();
        return [];
    }

    private static List<СтатьяТратМашины> Траты(
        КонтекстБазы база, List<Guid> проекты, List<Guid> статьи,
        bool безПроекта, DateOnly с, DateOnly по)
    {
        var строки = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид,
                (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена && (х.о.Вид == ВидОперации.Расход
                                             || х.о.Вид == ВидОперации.Доход)
                        && х.о.Дата >= с && х.о.Дата <= по);
        var операции = строки.Select(х => new
        {
            х.о.Ид, х.о.Дата, х.о.Вид, СтатьяИд = х.р.СтатьяИд, х.р.ПроектИд,
            ПроектЗаписи = х.о.ПроектИд, х.р.Сумма
        });

        // A split's own project decides first. The record's project applies only when the split
        // has none, so a split assigned to another project is left out.
        if (проекты.Count > 0)
            операции = операции.Where(х => х.ПроектИд != null && проекты.Contains(х.ПроектИд!.Value)
                                       || х.ПроектИд == null && х.ПроектЗаписи != null
                                                             && проекты.Contains(х.ПроектЗаписи!.Value));
        else if (статьи.Count > 0)
        {
            операции = операции.Where(х => статьи.Contains(х.СтатьяИд));
            // Here only rows with no project on either the split or the record remain, which are
            // the shared animal costs.
            if (безПроекта)
                операции = операции.Where(х => х.ПроектИд == null && х.ПроектЗаписи == null);
        }
        else
            return [];

        var расходные = Возврат.РасходныеСтатьи(база);
        // Expenses count as positive. Refunds are subtracted only if Возврат.Это accepts them, and
        // other refunds are dropped. This check runs in memory after AsEnumerable.
        var край = операции.AsEnumerable()
            .Where(x => x.Вид == ВидОперации.Расход || Возврат.Это(x.Вид, x.СтатьяИд, расходные))
            .Select(х => new { х.Ид, х.Дата, х.СтатьяИд,
                Сумма = х.Вид == ВидОперации.Расход ? х.Сумма : -х.Сумма })
            .ToList();

        // Каждая операция — в базовую по ВАЛЮТЕ СВОЕЙ ЗАПИСИ и курсу на её дату,
        // а не числом «для удобства».
        var курсы = new СлужбаКурсов(база);
        var иды = край.Select(х => х.Ид).Distinct().ToList();
        // A record's currency is taken from its first movement. A record with no movements keeps
        // its amount unconverted.
        var единыеЗаписи = база.Движения.AsNoTracking()
            .Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд })
            .ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        var базовая = курсы.Базовая?.Ид;
        long пересчёт(long сумма, Guid запись, DateOnly дата)
        {
            if (!базовая.HasValue || !единыеЗаписи.TryGetValue(запись, out var единица)
                || единица == базовая)
                return сумма;
            // The converted amount is rounded half away from zero, so 12.5 becomes 13 and −12.5
            // becomes −13. With no rate for that date the original number is kept.
            return курсы.ВБазовой(сумма, единица, дата) is decimal до
                ? (long)Math.Round(до, MidpointRounding.AwayFromZero)
                : сумма;
        }

        var названия = база.Статьи.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);
        return край.GroupBy(х => х.СтатьяИд)
            .Select(г => new СтатьяТратМашины(
                г.Key, названия.GetValueOrDefault(г.Key) ?? "—",
                г.Sum(х => пересчёт(х.Сумма, х.Ид, х.Дата)), г.Select(х => х.Ид).Distinct().Count()))
            .OrderByDescending(х => х.Сумма).ToList();
    }
}
