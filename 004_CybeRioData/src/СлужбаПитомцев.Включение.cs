using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаПитомцев
{
    /// <summary>Включает в базе раздел «Питомцы».</summary>
    public void Включить() => Настройки.Питомцы.Записать(_база, true);

}
