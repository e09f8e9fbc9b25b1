using System.Collections.Generic;

namespace CybeRio.Data;

/// <summary>Снимок профиля: количество месяцев истории + списки точек по срезам.</summary>
public sealed record КартинаРежимов(
    int МесяцевИстории,
    IReadOnlyList<ТочкаРежима> Месяцы,
    IReadOnlyList<ТочкаРежима> Годы,
    IReadOnlyList<ТочкаРежима> Эпохи,
    IReadOnlyList<ТочкаРежима> Счета,
    IReadOnlyList<ТочкаРежима> Статьи)
{
    /// <summary>Меньше 13 месяцев истории.</summary>
    public bool МалоИстории => МесяцевИстории < 13;
}
