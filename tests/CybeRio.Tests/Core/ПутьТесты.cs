/*
 * Tests Путь, the string paths of a tree. A child's path is its parent's path plus its Guid in "N"
 * form and a slash, and the level counts those segments. Moving a branch swaps the old prefix for
 * the new one, and a move into the node's own branch is refused.
 */
using CybeRio.Core;
using Xunit;

namespace CybeRio.Tests.Core;

public class ПутьТесты
{
    /// <summary>
    /// Random Guids shared by the tests; only their distinctness matters.
    /// </summary>
    private static readonly Guid А = Guid.NewGuid(), Б = Guid.NewGuid(), В = Guid.NewGuid();

    [Fact]
    public void Путь_потомка_под_родителем_и_его_уровень()
    {
        var родитель = Путь.Составить(null, А);
        var потомок = Путь.Составить(родитель, Б);
        Assert.Equal(1, Путь.Уровень(родитель));
        Assert.Equal(2, Путь.Уровень(потомок));
        Assert.Equal(родитель, Путь.ПутьРодителя(потомок));
        Assert.Null(Путь.ПутьРодителя(родитель));
    }

    /// <summary>
    /// The node two levels below А keeps its tail Б/В when the prefix of А is replaced by a root
    /// path for В.
    /// </summary>
    [Fact]
    public void Ветвь_переносится_под_новый_префикс()
    {
        var старый = Путь.Составить(null, А);
        var узел = Путь.Составить(Путь.Составить(старый, Б), В);
        var новый = Путь.Составить(null, В);
        Assert.Equal(новый + Б.ToString("N") + "/" + В.ToString("N") + "/", Путь.Перенести(узел, старый, новый));
    }

    /// <summary>
    /// The target lies under the moved node's own path, which would place the node beneath itself,
    /// so the move is refused.
    /// </summary>
    [Fact]
    public void Узел_нельзя_перенести_внутрь_своей_ветви()
    {
        var узел = Путь.Составить(null, А);
        Assert.False(Путь.ПереносДопустим(узел, Путь.Составить(узел, Б)));
        Assert.True(Путь.ПереносДопустим(узел, Путь.Составить(null, Б)));
    }
}
