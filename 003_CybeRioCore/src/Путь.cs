namespace CybeRio.Core;

/// <summary>Формат пути к узлу дерева («Материализованный путь»): корневой префикс «/», каждый сегмент
/// по Ид узла и «/». Ни Имя, ни Код узла в путь не входят — переименование узла не трогает путей.</summary>
public static class Путь
{
    /// <summary>Разделитель сегментов пути.</summary>
    public const char Разделитель = '/';

    /// <summary>Путь узла под путём родителя. Родитель null или пустой — «/{ид}/», иначе путь родителя
    /// и «{ид}/». (Ид.ToString("N") — hex без дефисов.)</summary>
    public static string Составить(string? путьРодителя, Guid ид)
    {
        var сегмент = ид.ToString("N");
        // Expects the parent path to already end with '/', as every path built here does.
        return string.IsNullOrEmpty(путьРодителя)
            ? "/" + сегмент + "/"
            : путьРодителя + сегмент + '/';
    }

    /// <summary>Префикс ветви — сам путь.</summary>
    public static string ПрефиксВетви(string путь) => путь;

    /// <summary>Уровень узла по его пути — число разделителей минус 1 (не меньше 0).</summary>
    public static int Уровень(string путь)
    {
        if (string.IsNullOrEmpty(путь)) return 0;
        int сегменты = 0;
        foreach (var ч in путь)
            if (ч == Разделитель) сегменты++;
        // "/a/" has two separators, giving level 0; "/a/b/" gives level 1.
        return Math.Max(0, сегменты - 1);
    }

    /// <summary>Узел с таким путём — часть заданной ветви (равенство — тоже часть).</summary>
    public static bool ВходитВ(string путь, string ветвь) =>
        !string.IsNullOrEmpty(путь) && !string.IsNullOrEmpty(ветвь) && путь.StartsWith(ветвь, StringComparison.Ordinal);

    /// <summary>Путь прямого родителя по пути узла. Узел верхнего уровня родителя не имеет — null; иначе
    /// режет последний сегмент: для «/А/Б/В/» родитель «/А/Б/».</summary>
    public static string? ПутьРодителя(string путь)
    {
        if (string.IsNullOrEmpty(путь) || путь.Length < 2) return null;
        // Starts searching before the trailing '/'. For a top-level "/a/" it finds index 0, so
        // there is no parent.
        int последняя = путь.LastIndexOf(Разделитель, путь.Length - 2);
        return последняя > 0 ? путь[..(последняя + 1)] : null;
    }

    /// <summary>Перенести путь узла под новый префикс: «новый префикс + хвост после старого». Путь
    /// не под старым префиксом возвращается как есть.</summary>
    public static string Перенести(string путьУзла, string старыйПрефикс, string новыйПрефикс)
    {
        // An empty old prefix never matches, so the path is returned unchanged.
        ArgumentException.ThrowIfNullOrEmpty(путьУзла);
        // Every segment ends in '/', so a prefix cannot match half a segment. For example, moving
        // "/a/b/c/" from "/a/b/" to "/x/" gives "/x/c/".
        return ВходитВ(путьУзла, старыйПрефикс)
            ? новыйПрефикс + путьУзла[старыйПрефикс.Length..]
            : путьУзла;
    }

    /// <summary>Можно ли ставить узел под претендента в родители: запрещено переносить узел внутрь
    /// собственной ветви, включая себя самого и любого из своих потомков. Корневой претендент (пустой
    /// путь) всегда допустим.</summary>
    public static bool ПереносДопустим(string путьУзла, string путьНовогоРодителя) =>
        string.IsNullOrEmpty(путьНовогоРодителя) || !ВходитВ(путьНовогоРодителя, путьУзла);
}
