using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Строка на полоске «Ежедневные заботы»: одна таблетка или один уход.</summary>
public sealed record СтрокаЛекарства(Guid Ид, string Название, string Сколько, string Когда, ТонСрока Тон, bool Закрыто = false)
{
    /// <summary>Настало время.</summary>
    public bool Пора => Тон == ТонСрока.Пора;

    /// <summary>Скоро время.</summary>
    public bool Скоро => Тон == ТонСрока.Скоро;

    /// <summary>Запись ещё идёт — не закрыта.</summary>
    public bool Идёт => !Закрыто;
}
