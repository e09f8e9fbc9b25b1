namespace CybeRio.App.ViewModels;

/// <summary>Откуда пришла команда отмены или повтора: от этого зависит, спрашивать ли перед ней.</summary>
public enum ОткудаОтмена
{
    /// <summary>Ctrl+Z / Ctrl+Y.</summary>
    Клавиша,
    /// <summary>Пункт меню.</summary>
    Меню,
    /// <summary>Плашка «Отменить» после действия.</summary>
    Плашка,
}
