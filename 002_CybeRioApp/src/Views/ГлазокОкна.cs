using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CybeRio.App.Views;

/// <summary>
/// Следит за классами верхнего окна, в котором показан элемент, и перерисовывает элемент
/// при каждой их смене.
/// <para>Признак скрытия итогов — класс «итогиСкрыты» на верхнем окне. Пока наблюдение
/// не подключено, признак считается снятым.</para>
/// </summary>
public sealed class ГлазокОкна
{
    /// <summary>Элемент, который перерисовывается при смене классов окна.</summary>
    private Control _элемент;
    /// <summary>За каким окном следить; null, пока не подключено.</summary>
    private TopLevel _верх;

    /// <summary>
    /// Следит за окном, в котором показывается <paramref name="кто"/>.
    /// </summary>
    public ГлазокОкна(Control кто)
    {
        _элемент = кто;
    }

    /// <summary>Стоит ли на верхнем окне класс «итогиСкрыты».</summary>
    public bool Закрыт => _верх?.Classes.Contains("итогиСкрыты") ?? false;

    /// <summary>Начать следить за верхним окном элемента.</summary>
    /// <remarks>Если элемент ещё не в дереве и верхнего окна нет, наблюдение не ставится.</remarks>
    public void Подключить()
    {
        // Unhooking first keeps a repeated call from leaving a second handler on the same window,
        // which would redraw twice per change.
        Отключить();
        // Null while the element is outside a visual tree; then Закрыт reads false until
        // Подключить runs again.
        _верх = TopLevel.GetTopLevel(_элемент);
        if (_верх != null)
            _верх.Classes.CollectionChanged += Перемена;
    }

    /// <summary>Перестать следить за окном.</summary>
    public void Отключить()
    {
        if (_верх != null)
            _верх.Classes.CollectionChanged -= Перемена;
        _верх = null;
    }

    /// <summary>
    /// Классы окна сменились: элемент перерисовывается.
    /// </summary>
    private void Перемена(object? a, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs _)
    {
        // Any class change on the window triggers a redraw, not only the hidden-totals flag; the
        // element reads Закрыт when it renders.
        _элемент.InvalidateVisual();
    }
}
