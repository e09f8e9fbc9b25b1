/*
 * Lets the user rearrange a board by dragging one tile onto another. A press records the tile
 * under the pointer and where the press landed. Movement past the threshold starts a drag that
 * carries that tile. While the drag passes over the board, the tile under the pointer is lit
 * through ЭтоЦель, and a drop hands the source and target tiles to the callback. The press, move
 * and release handlers share _нажатие and _тащим, and a drag can only start while both are set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Раскладка доски переставляется перетаскиванием плиток друг на друга.</summary>
public sealed class ПеретаскиваниеПлиток
{
    /// <summary>
    /// The threshold is checked per axis. A move of (3, 4) from the press point stays a click,
    /// while (6, 0) starts a drag because one axis reached 5.
    /// </summary>
    private const double Порог = 5;

    private readonly ItemsControl _доска;
    private readonly Func<IEnumerable<ЭлементДоски>> _плитки;
    private readonly Action<ЭлементДоски, ЭлементДоски> _бросили;

    private Point _началоНажатия;
    private ЭлементДоски? _тащим;
    private PointerPressedEventArgs? _нажатие;

    public ПеретаскиваниеПлиток(
        ItemsControl доска,
        Func<IEnumerable<ЭлементДоски>> плитки,
        Action<ЭлементДоски, ЭлементДоски> бросили)
    {
        _доска = доска;
        _плитки = плитки;
        _бросили = бросили;
        DragDrop.SetAllowDrop(доска, true);

        // Tunnel routing lets the board see the press and movement before any control inside a
        // tile handles them.
        доска.AddHandler(InputElement.PointerPressedEvent, Нажали, RoutingStrategies.Tunnel);
        доска.AddHandler(InputElement.PointerMovedEvent, Ведём, RoutingStrategies.Tunnel);
        доска.AddHandler(InputElement.PointerReleasedEvent, Отпустили, RoutingStrategies.Tunnel);
        доска.AddHandler(DragDrop.DragOverEvent, НадЦелью, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        доска.AddHandler(DragDrop.DropEvent, Бросили, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        доска.AddHandler(DragDrop.DragLeaveEvent, (_, _) => Погасить(), RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    private void Нажали(object? отправитель, PointerPressedEventArgs событие)
    {
        if (!событие.GetCurrentPoint(_доска).Properties.IsLeftButtonPressed) return;
        // На сенсорном жесте панелью владеет скролл: стоит тронуть палец – и таскание плиток тоже включалось
        if (событие.Pointer.Type == PointerType.Touch) return;

        _началоНажатия = событие.GetPosition(_доска);
        _тащим = ПодКурсором(событие.Source as Visual);
        // The press is kept only when it hit a tile, so presses on empty board space never start a
        // drag.
        _нажатие = _тащим == null ? null : событие;
    }

    // Перетаскивание начинается, когда указатель отошёл от точки нажатия дальше порога
    private async void Ведём(object? отправитель, PointerEventArgs событие)
    {
        if (_нажатие is not { } нажатие || _тащим is not { } тащим)
        {
            return;
        }

        var точка = событие.GetPosition(_доска);
        if (Math.Abs(точка.X - _началоНажатия.X) < Порог
            && Math.Abs(точка.Y - _началоНажатия.Y) < Порог)
        {
            return;
        }

        // вытащили – дальше это уже перетаскивание, не выбор
        _нажатие = null;

        var данные = new DataTransfer();
        данные.Add(DataTransferItem.Create(Формат, тащим));
        try
        {
            // This waits until the drag finishes. The finally block clears the highlights and the
            // source whether the drag ends in a drop, a cancel or an exception.
            await DragDrop.DoDragDropAsync(нажатие, данные, DragDropEffects.Move);
        }
        finally
        {
            Погасить();
            _тащим = null;
        }
    }

    private void Отпустили(object? отправитель, PointerReleasedEventArgs событие)
    {
        // Нажатие без протаскивания не должно оставить устаревший источник
        _нажатие = null;
        _тащим = null;
    }

    private void НадЦелью(object? отправитель, DragEventArgs событие)
    {
        // Refusing the drop and clearing every highlight first means only the tile now under the
        // pointer can end up lit, and any early return leaves the drop refused.
        событие.DragEffects = DragDropEffects.None;
        Погасить();

        if ((событие.DataTransfer?.TryGetValue(Формат)) is not { } источник) return;
        // A tile dragged onto itself is neither highlighted nor accepted.
        if (ПодКурсором(событие.Source as Visual) is not { } цель || ReferenceEquals(источник, цель))
        {
            return;
        }

        цель.ЭтоЦель = true;
        событие.DragEffects = DragDropEffects.Move;
    }

    private void Бросили(object? отправитель, DragEventArgs событие)
    {
        // Clearing first means a refused drop also leaves no highlight behind.
        Погасить();
        if ((событие.DataTransfer?.TryGetValue(Формат)) is not { } источник) return;
        if (ПодКурсором(событие.Source as Visual) is not { } цель || ReferenceEquals(источник, цель))
        {
            return;
        }

        _бросили(источник, цель);
    }

    // Плитка под курсором: ближайший ContentPresenter с плиткой в пределах доски
    private ЭлементДоски? ПодКурсором(Visual? откуда)
    {
        for (var текущий = откуда; текущий != null; текущий = текущий.GetVisualParent())
        {
            // The walk up the visual tree stops at the board, so a point on the bare board
            // background yields no tile.
            if (ReferenceEquals(текущий, _доска)) return null;
            if (текущий is ContentPresenter { DataContext: ЭлементДоски плитка }) return плитка;
        }
        return null;
    }

    private void Погасить()
    {
        foreach (var плитка in _плитки())
        {
            плитка.ЭтоЦель = false;
        }
    }

    /// <summary>
    /// A drag without this format yields no source, so it is refused.
    /// </summary>
    private static readonly DataFormat<ЭлементДоски> Формат =
        DataFormat.CreateInProcessFormat<ЭлементДоски>("ДомашниеФинансы.ПлиткаДоски");
}
