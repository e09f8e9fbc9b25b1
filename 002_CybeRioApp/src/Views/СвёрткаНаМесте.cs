using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace CybeRio.App.Views;

/// <summary>
/// Свёртка ветви дерева панели на месте: ветвь сворачивается или раскрывается, список пересобирается,
/// а строка ветви остаётся там же, где стояла, — список под ней не уезжает.
/// </summary>
internal static class СвёрткаНаМесте
{
    /// <param name="список">Список дерева; нет списка — только переключение.</param>
    /// <param name="ветвь">Строка ветви до переключения.</param>
    /// <param name="переключить">Свернуть или раскрыть ветвь в модели (список пересобирается).</param>
    /// <param name="найти">Строка той же ветви в пересобранном списке.</param>
    public static void Выполнить(ListBox? список, object ветвь, Action переключить, Func<object?> найти)
    {
        // Where the branch row stood in the list before the rebuild; a row out of view has no container.
        var было = список?.ContainerFromItem(ветвь)?.TranslatePoint(default, список);
        переключить();
        if (список is null || найти() is not { } новая) return;
        список.ScrollIntoView(новая);
        if (было is not { } точка) return;
        // The new containers exist only after layout, so the offset is corrected at Background priority.
        Dispatcher.UIThread.Post(() =>
        {
            if (список.ContainerFromItem(новая)?.TranslatePoint(default, список) is not { } стало
                || список.FindDescendantOfType<ScrollViewer>() is not { } прокрутка) return;
            прокрутка.Offset = прокрутка.Offset.WithY(Math.Max(0, прокрутка.Offset.Y + стало.Y - точка.Y));
        }, DispatcherPriority.Background);
    }
}
