using Microsoft.EntityFrameworkCore;

using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаСчетов
{
    private List<System.Guid> СверкиСЧисломПодОбъединение(System.Guid изЧего, System.Guid воЧто)
    {
        IQueryable<System.Guid> записиИз = dbContext.Движения.AsNoTracking()
            .Where(д => д.СчётИд == изЧего).Select(д => д.ОперацияИд);
        IQueryable<System.Guid> записиВо = dbContext.Движения.AsNoTracking()
            .Where(д => д.СчётИд == воЧто).Select(д => д.ОперацияИд);

        var окноСверки = dbContext.Операции.AsNoTracking()
            .Where(о => записиИз.Contains(о.Ид))
            .Min(о => (System.DateOnly?)о.Дата);
        if (окноСверки is not { } с) return [];

        return dbContext.Операции.AsNoTracking()
            .Where(о => о.СтоимостьПосле != null &&
                (записиИз.Contains(о.Ид) || (о.Дата >= с && записиВо.Contains(о.Ид))))
            .Select(о => о.Ид).ToList();
    }

    /// <summary>
    /// Слить счёт <paramref name="изЧего"/> в счёт <paramref name="воЧто"/>. Если предпросмотр слияния
    /// отказывает, возвращается ошибка по <paramref name="воЧто"/>; архивная цель допускается только явно.
    /// </summary>
    public ИтогЗаписи Объединить(System.Guid изЧего, System.Guid воЧто, bool разрешитьАрхивнуюЦель = false)
    {
        if (ПредпросмотрОбъединения(изЧего, воЧто, разрешитьАрхивнуюЦель) is { Отказ: { } отказ })
            return ИтогЗаписи.Плохо(new Возражение(nameof(воЧто), отказ));

        return СделкаОбъединения.Выполнить(dbContext, воЧто, () => Слить(изЧего, воЧто));
    }

    /// <summary>
    /// Куда слит счёт: по цепочке слияний до последнего счёта, если он ещё жив.
    /// Пусто, если счёт не слит никуда или конечный счёт уже удалён.
    /// </summary>
    public System.Guid? КудаСлит(System.Guid ид)
    {
        var посещённые = new HashSet<System.Guid>();
        System.Guid? цель = null;
        System.Guid? шаг = ПамятьСлияний.Куда(dbContext, ПамятьСлияний.ПрефиксСчетов, ид);
        while (шаг is { } ц && посещённые.Add(ц))
        {
            цель = ц;
            шаг = ПамятьСлияний.Куда(dbContext, ПамятьСлияний.ПрефиксСчетов, ц);
        }

        return цель is { } и && dbContext.Счета.Any(с => с.Ид == и) ? и : null;
    }

    /// <summary>
    /// Куда слит удалённый счёт с таким названием: среди живых целей слияний удалённых счетов
    /// с этим именем — первая неархивная, иначе первая. Пусто, если целей нет.
    /// </summary>
    public System.Guid? КудаСлитПоИмени(string название)
    {
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0) return null;

        var живыеКлючи = ПамятьСлияний.Все(dbContext, ПамятьСлияний.ПрефиксСчетов).Keys.ToList();
        if (живыеКлючи.Count == 0) return null;

        // живые цели слияний удалённых счетов с этим именем
        var цели = dbContext.Счета.AsNoTracking().IgnoreQueryFilters()
            .Where(с => с.УдаленоUtc != null && с.Название == название)
            .OrderByDescending(с => с.УдаленоUtc).Select(с => с.Ид).AsEnumerable()
            .Where(живыеКлючи.Contains).Select(КудаСлит).OfType<System.Guid>().Distinct().ToList();
        if (цели.Count == 0) return null;

        var неархивные = dbContext.Счета.AsNoTracking().Where(с => цели.Contains(с.Ид) && !с.Архивный)
            .Select(с => с.Ид).ToHashSet();
        return цели.Where(неархивные.Contains).Select(ц => (System.Guid?)ц).FirstOrDefault() ?? цели[0];
    }
}
