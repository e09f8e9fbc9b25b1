namespace CybeRio.App.ViewModels;

/// <summary>Что показывает боковая панель ленты.</summary>
public enum ВидПанели
{
    /// <summary>Светофор: вид по умолчанию — та же панель счетов, как его берут ДеревоПанели, ЕстьВетвиВПанели и прочие.</summary>
    Светофор,
    /// <summary>Счета.</summary>
    Счета = Светофор,
    /// <summary>Статьи.</summary>
    Статьи,
    /// <summary>Проекты.</summary>
    Проекты,
}
