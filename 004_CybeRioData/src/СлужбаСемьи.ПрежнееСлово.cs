using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// раздел домашний бюджет: служба семьи
public sealed partial class СлужбаСемьи
{
    /// <summary>
    /// Category of the word read just before the current one.
    /// </summary>
    private enum ПрежнееСлово
    {
        /// <summary>
        /// Zero, so a default value means no category.
        /// </summary>
        Иное = 0,
        День = 1,
        Время = 2,
    }
}
