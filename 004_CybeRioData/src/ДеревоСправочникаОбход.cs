using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public static partial class ДеревоСправочника
{
    /// <summary>
    /// Элементы в порядке дерева: корни и под каждым его потомки, по <see cref="IСПорядком.Порядок"/>,
    /// затем по названию; с уровнем и путём. Элемент с неизвестным родителем — корень; петли обрываются.
    /// </summary>
    public static List<Узел<T>> Упорядочить<T>(IEnumerable<T> все) where T : IВложенный
    {
        var список = все.ToList();
        var иды = список.Select(з => з.Ид).ToHashSet();
        var дети = список.ToLookup(з => з.РодительИд is { } р && иды.Contains(р) ? р : (Guid?)null);
        var итог = new List<Узел<T>>(список.Count);
        var пройдены = new HashSet<Guid>();
        void Обойти(Guid? родитель, int уровень, string путь)
        {
            foreach (var з in дети[родитель].OrderBy(з => з.Порядок).ThenBy(з => з.Название, StringComparer.CurrentCulture))
            {
                if (!пройдены.Add(з.Ид)) continue;
                var свой = путь.Length == 0 ? з.Название : путь + Разделитель + з.Название;
                итог.Add(new Узел<T>(з, уровень, свой));
                Обойти(з.Ид, уровень + 1, свой);
            }
        }
        Обойти(null, 0, string.Empty);
        return итог;
    }

    /// <summary>Корень ветки для каждого элемента: Ид → Ид верхнего предка (у корня — он сам).</summary>
    public static Dictionary<Guid, Guid> Корни<T>(IEnumerable<T> все) where T : IВложенный
    {
        var корни = new Dictionary<Guid, Guid>();
        foreach (var у in Упорядочить(все))
            корни[у.Запись.Ид] = у.Уровень == 0 ? у.Запись.Ид : корни[у.Запись.РодительИд!.Value];
        return корни;
    }
}
