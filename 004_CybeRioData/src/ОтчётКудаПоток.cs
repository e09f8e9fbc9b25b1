using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаОтчётаКуда
{
    /// <summary>Строит поток по статьям за отрезок: знаки переводов по остаткам и возвраты, собранные по пути.</summary>
    private sealed partial class FlowSignCalculator
    {
        public СлужбаОтчётаКуда Owner = null!;
        public Отрезок отрезок;
        public List<Статья> статьи = null!;
        public Dictionary<Guid, Счёт> счета = null!;
        public ОтборОтчёта отбор = null!;
        /// <summary>Возвраты, собранные при построении расходов.</summary>
        public long возвраты;
        private Dictionary<Guid, long>? наКонец;
        private Dictionary<Guid, long>? наНачало;
    }
}
