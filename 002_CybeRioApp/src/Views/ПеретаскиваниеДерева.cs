using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Handles drag and drop of tree rows in a ListBox: press, move past the threshold to start the
/// drag, then drop before, after or into a row via the callback.
/// </summary>
public sealed class ПеретаскиваниеДерева
{
    /// <summary>
    /// Pixels the pointer must move on either axis before a press becomes a drag.
    /// </summary>
    private const double Порог = 5;

    private readonly ListBox _список;
    private readonly Func<IEnumerable<IУзелДерева>> _строки;
    private readonly Action<IУзелДерева, IУзелДерева, ЦельБроска> _бросили;
    private readonly Func<bool>? _можно;
    private readonly Func<IReadOnlyList<IУзелДерева>>? _выделенные;

    private Point _началоНажатия;
    private IУзелДерева? _тащим;
    private PointerPressedEventArgs? _нажатие;
    private bool _придержали;

    // Rows of the current drag: the pressed row, or the selection it belongs to.
    public IReadOnlyList<IУзелДерева> Тащим { get; private set; } = Array.Empty<IУзелДерева>();

    public ПеретаскиваниеДерева(
        ListBox список,
        Func<IEnumerable<IУзелДерева>> строки,
        Action<IУзелДерева, IУзелДерева, ЦельБроска> бросили,
        Func<bool>? можно = null,
        Func<IReadOnlyList<IУзелДерева>>? выделенные = null)
    {
        _список = список;
        _строки = строки;
        _бросили = бросили;
        _можно = можно;
        _выделенные = выделенные;
        DragDrop.SetAllowDrop(список, true);

        // Tunnel routing sees the press before the ListBox changes the selection, so the handler
        // can mark it handled.
        список.AddHandler(InputElement.PointerPressedEvent, Нажали, RoutingStrategies.Tunnel);
        список.AddHandler(InputElement.PointerMovedEvent, Ведём, RoutingStrategies.Tunnel);
        список.AddHandler(InputElement.PointerReleasedEvent, Отпустили, RoutingStrategies.Tunnel);
        список.AddHandler(DragDrop.DragOverEvent, НадЦелью, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        список.AddHandler(DragDrop.DropEvent, Бросили, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        список.AddHandler(DragDrop.DragLeaveEvent, (_, _) => Погасить(), RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    private void Нажали(object? отправитель, PointerPressedEventArgs событие)
    {
        // A false from the permission callback stops the drag; a null callback allows it.
        if (!событие.GetCurrentPoint(_список).Properties.IsLeftButtonPressed || _можно?.Invoke() == false)
        {
            return;
        }

        // На сенсорном жесте панелью владеет скролл: стоит тронуть палец – и таскание дерева тоже включалось
        if (событие.Pointer.Type == PointerType.Touch)
        {
            return;
        }

        _началоНажатия = событие.GetPosition(_список);
        _тащим = ПодКурсором(событие.Source as Visual)?.DataContext as IУзелДерева;
        // The press is kept only when it landed on a row; Ведём needs it to start the drag.
        _нажатие = _тащим == null ? null : событие;

        // Grabbing a selected row drags the whole selection, as a file manager does;
        // with Ctrl or Meta the press toggles that row off, so it is left out of the drag.
        var выделенные = _тащим == null ? null : _выделенные?.Invoke();
        if (_тащим is { } узел && выделенные is { Count: > 1 } && выделенные.Any(в => в.Ид == узел.Ид))
        {
            // Example: with rows A, B, C selected, Ctrl+press on B drags A and C only.
            Тащим = (событие.KeyModifiers & (KeyModifiers.Control | KeyModifiers.Meta)) == KeyModifiers.None
                ? выделенные
                : выделенные.Where(в => в.Ид != узел.Ид).ToList();

            // A plain press on a selected row keeps the selection for a drag; a button on the row still gets the press
            _придержали = (событие.KeyModifiers == KeyModifiers.None
                           && (событие.Source as Visual)?.FindAncestorOfType<Button>(true) == null);
            if (_придержали)
            {
                событие.Handled = true;   // so the list doesn't collapse the selection before the release
            }

            return;
        }

        // A press off every selection of two or more drags just the pressed row; off any row it
        // drags nothing.
        Тащим = _тащим == null ? Array.Empty<IУзелДерева>() : new[] { _тащим };
        _придержали = false;
    }

    private async void Ведём(object? отправитель, PointerEventArgs событие)
    {
        if (_нажатие is not { } нажатие || _тащим is not { } тащим)
        {
            return;
        }

        var точка = событие.GetPosition(_список);
        if (Math.Abs(точка.X - _началоНажатия.X) < Порог
            && Math.Abs(точка.Y - _началоНажатия.Y) < Порог)
        {
            return;
        }

        // Clearing the press first keeps later move events from starting a second drag while this
        // one is awaited.
        _нажатие = null;   // вытащили – дальше это уже перетаскивание, не выбор
        _придержали = false;

        var данные = new DataTransfer();
        // Only the pressed row travels in the data; the other rows of the selection are read from
        // Тащим on the receiving side.
        данные.Add(DataTransferItem.Create(Формат, тащим));
        try
        {
            await DragDrop.DoDragDropAsync(нажатие, данные, DragDropEffects.Move);
        }
        finally
        {
            // Runs even if the drag fails, so no row keeps its highlight and no stale rows stay in
            // Тащим.
            Погасить();
            _тащим = null;
            Тащим = Array.Empty<IУзелДерева>();
        }
    }

    private void Отпустили(object? отправитель, PointerReleasedEventArgs событие)
    {
        // A press on a selected row that didn't turn into a drag selects just that row
        if (_придержали && _нажатие != null && _тащим != null)
        {
            // Runs only for a held press that was not turned into a drag, since Ведём clears
            // _нажатие once the drag starts.
            _список.SelectedItems?.Clear();
            _список.SelectedItem = _тащим;
        }

        _придержали = false;
        _нажатие = null;
        _тащим = null;
    }

    private void НадЦелью(object? отправитель, DragEventArgs событие)
    {
        // The effect starts as None and every highlight is cleared, so each early return leaves
        // the cursor refusing the drop.
        событие.DragEffects = DragDropEffects.None;
        Погасить();

        if (_можно?.Invoke() == false)
        {
            return;
        }

        if ((событие.DataTransfer?.TryGetValue(Формат)) is not { } источник) return;
        var строка = ПодКурсором(событие.Source as Visual);
        if (строка?.DataContext is not IУзелДерева цель) return;

        // Нельзя бросить на одну из перетаскиваемых строк
        if (Тащим.Any(т => т.Ид == цель.Ид))
        {
            return;
        }

        var место = Место(событие, строка, источник, цель);

        if (место == ЦельБроска.Нет)
        {
            return;
        }

        цель.Цель = место;
        событие.DragEffects = DragDropEffects.Move;
    }

    private void Бросили(object? отправитель, DragEventArgs событие)
    {
        if (_можно?.Invoke() == false) { Погасить(); return; }

        if ((событие.DataTransfer?.TryGetValue(Формат)) is not { } источник) return;
        var строка = ПодКурсором(событие.Source as Visual);
        if (строка?.DataContext is not IУзелДерева цель) return;

        // The checks repeat those of the drag-over, because the drop position may differ from the
        // last one highlighted.
        var место = Тащим.Any(т => т.Ид == цель.Ид) ? ЦельБроска.Нет : Место(событие, строка, источник, цель);
        Погасить();
        if (место != ЦельБроска.Нет)
        {
            _бросили(источник, цель, место);
        }
    }

    // Куда кладём по высоте строки: четверть сверху – перед, середина – внутрь папки, четверть снизу – после.
    private static ЦельБроска Место(DragEventArgs событие, ListBoxItem строка, IУзелДерева источник, IУзелДерева цель)
    {
        if (ReferenceEquals(источник, цель) || источник.Ид == цель.Ид)
        {
            return ЦельБроска.Нет;
        }

        var высота = строка.Bounds.Height;
        if (высота <= 0)
        {
            return ЦельБроска.Нет;
        }

        // Example: a 40-pixel row with the pointer at Y=8 gives 0.2, so the drop lands before the
        // row; Y=34 gives 0.85, after.
        var отверх = событие.GetPosition(строка).Y / высота;
        if (отверх < 0.25) return ЦельБроска.Перед;
        if (отверх > 0.75) return ЦельБроска.После;

        // Внутрь кладём только в то, что умеет быть родителем
        if (!цель.ПринимаетВнутрь)
        {
            // Outside the middle half of a row that can't hold children, the upper half means
            // before and the lower half after.
            return отверх < 0.5 ? ЦельБроска.Перед : ЦельБроска.После;
        }

        return ЦельБроска.Внутрь;
    }

    private static ListBoxItem? ПодКурсором(Visual? откуда)
    {
        for (var текущий = откуда; текущий != null; текущий = текущий.GetVisualParent())
        {
            if (текущий is ListBoxItem строка) return строка;
        }
        return null;
    }

    private void Погасить()
    {
        foreach (var строка in _строки())
        {
            строка.Цель = ЦельБроска.Нет;
        }
    }

    /// <summary>
    /// An in-process format, so the dragged node object is handed over as is and no other
    /// application can supply it.
    /// </summary>
    private static readonly DataFormat<IУзелДерева> Формат =
        DataFormat.CreateInProcessFormat<IУзелДерева>("ДомашниеФинансы.УзелДерева");
}
