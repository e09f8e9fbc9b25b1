namespace CybeRio.Data;

/// <summary>
/// Иерархия справочников (Группы): обход cущностей по parent_id, пути для отображения, развёрнутые выборки для отчётов.
/// Папка категории серии платежей хранится в Примечании (часть «папка: »).
/// </summary>
public static partial class ДеревоСправочника
{
    public const string Разделитель = " / ";
    public const string ПометкаПапки = "папка: ";

    public sealed record Узел<T>(T Запись, int Уровень, string Путь);

    /// <summary>Путь элемента («Продукты / Сладости») для каждого Ид.</summary>
    public static Dictionary<Guid, string> Пути<T>(IEnumerable<T> все) where T : CybeRio.Core.Сущности.IВложенный =>
        Упорядочить(все).ToDictionary(у => у.Запись.Ид, у => у.Путь);

    /// <summary>Ид выбранного элемента и всех его потомков (подбор элементов родительской группы в отчётах).</summary>
    public static HashSet<Guid> СВложенными<T>(IEnumerable<T> все, Guid ид) where T : CybeRio.Core.Сущности.IВложенный
    {
        // Children are indexed once by parent id, so each breadth-first step is a lookup rather
        // than a scan of every entry.
        var дети = все.Where(к => к.РодительИд != null).ToLookup(к => к.РодительИд!.Value, к => к.Ид);
        var результат = new HashSet<Guid> { ид };
        var очередь = new Queue<Guid>([ид]);
        while (очередь.Count > 0)
            foreach (var дочка in дети[очередь.Dequeue()])
                if (результат.Add(дочка))
                    очередь.Enqueue(дочка);
        return результат;
    }

    /// <summary>Выбранные элементы и все их потомки.</summary>
    public static HashSet<Guid> СВложенными<T>(IEnumerable<T> все, IEnumerable<Guid> иды) where T : CybeRio.Core.Сущности.IВложенный
    {
        // Materialised once so the source is not re-enumerated for each selected id.
        var список = все.ToList();
        var результат = new HashSet<Guid>();
        foreach (var ид in иды)
            результат.UnionWith(СВложенными(список, ид));
        return результат;
    }

    /// <summary>Из выбранного набора убирает ид, у которого среди выбранных есть предок.</summary>
    public static HashSet<Guid> ВерхниеИзНабора<T>(IEnumerable<T> все, IEnumerable<Guid> иды) where T : CybeRio.Core.Сущности.IВложенный
    {
        var по = все.ToDictionary(к => к.Ид);
        var выбранные = иды.ToHashSet();
        var результат = new HashSet<Guid>();
        foreach (var ид in выбранные)
        {
            var предки = new HashSet<Guid> { ид };
            bool естьВыбранныйПредок = false;
            Guid? родитель = по.GetValueOrDefault(ид)?.РодительИд;
            // Walks up parent links; stops at a root, at a parent id missing from the list, or on
            // a cycle, since предки.Add fails on a repeat.
            while (родитель is { } ид2 && по.ContainsKey(ид2) && предки.Add(ид2))
            {
                if (выбранные.Contains(ид2)) { естьВыбранныйПредок = true; break; }
                родитель = по[ид2].РодительИд;
            }
            if (!естьВыбранныйПредок)
                результат.Add(ид);
        }
        // Kept for safety: every selected id then has a selected ancestor, which happens only when
        // the selection forms a cycle, so the whole selection is returned.
        if (результат.Count == 0)
            результат.UnionWith(выбранные);
        return результат;
    }

    public static bool ЕстьГруппы<T>(IEnumerable<T> все) where T : CybeRio.Core.Сущности.IВложенный =>
        все.Any(к => к.РодительИд != null);

    /// <summary>Примечание вида «хвост · папка: путь/до/папки» → (путь, поясняющий текст без маркера) либо null, если папка не задана.</summary>
    public static (string Путь, string? Текст)? ПапкаИзПримечания(string? примечание)
    {
        if (string.IsNullOrWhiteSpace(примечание)) return null;
        var части = примечание.Split(" · ").ToList();
        // The last «папка: » part wins; the match is case-sensitive and ordinal.
        int индекс = части.FindLastIndex(ч => ч.StartsWith(ПометкаПапки, StringComparison.Ordinal));
        if (индекс < 0) return null;
        var путь = части[индекс][ПометкаПапки.Length..].Trim();
        // A marker with an empty path counts as no folder.
        if (путь.Length == 0) return null;
        части.RemoveAt(индекс);
        var текст = string.Join(" · ", части).Trim();
        // The remaining parts keep their order; an empty remainder becomes null.
        return (путь, текст.Length == 0 ? null : текст);
    }
}
