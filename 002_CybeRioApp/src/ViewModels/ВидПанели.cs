namespace CybeRio.App.ViewModels;

/// <summary>Что показывает боковая панель ленты.</summary>
public enum ВидПанели
{
    /// <summary>Светофор: сводка без списка.</summary>
    Светофор,
    /// <summary>Счета.</summary>
    Счета,
    /// <summary>Статьи.</summary>
    Статьи,
    /// <summary>Проекты.</summary>
    Проекты,
}
