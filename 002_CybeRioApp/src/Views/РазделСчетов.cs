/*
 * Drives the account-node tree in this view: it focuses the selected node once loaded, shows a
 * dialog for a node, and deletes a node then moves to a neighbor. Selection lives in the model's
 * Выбранный, which each method reads or sets, and nodes are matched to the tree's items by Ид
 * rather than by reference.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using FluentAvalonia.UI.Controls;

using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСчетов : UserControl
{
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        var дерево = Дерево;
        // Posted at Background priority so it runs after pending layout work, when item containers
        // are more likely to exist; without a container nothing is focused.
        Dispatcher.UIThread.Post(() =>
        {
            var узел = Модель?.Выбранный;
            if (узел == null) return;
            var контейнер = дерево?.ContainerFromItem(узел);
            if (контейнер == null) return;
            контейнер.Focus(NavigationMethod.Unspecified);
        }, DispatcherPriority.Background);
    }

    public Task<ContentDialogResult> Новый(ContentDialog данные, УзелСчёта узел)
    {
        var дерево = Дерево;
        var ид = узел.Ид;
        УзелСчёта? хотели = null;
        Модель?.Переключить(узел);
        // This post-toggle selection is restored once the dialog closes if it changed meanwhile.
        хотели = Модель?.Выбранный;

        var у = дерево?.ItemsSource?
                        .OfType<УзелСчёта>()
                        .FirstOrDefault(у => у.Ид == ид);
        // The tree's own item with the same Ид replaces the selection while the dialog is open.
        if (у != null)
            Модель!.Выбранный = у;
        return данные.ShowAsync()
                     .ContinueWith(t =>
                     {
                         // Runs on the captured UI synchronization context, so touching the model
                         // here stays on the UI thread.
                         if (Модель is { } м && м.Выбранный != хотели)
                             м.Выбранный = хотели;
                         return t.Result;
                     }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void Удалить(Guid? соседИд = null)
    {
        var дерево = Дерево;
        Показать(Модель!.Удалить());
        // With no neighbor id, the selection is left as the model's deletion set it.
        if (соседИд is not Guid ид) return;

        var сосед = дерево?.ItemsSource?
                          .OfType<УзелСчёта>()
                          .FirstOrDefault(у => у.Ид == ид);
        if (сосед is not null)
        {
            Модель!.Выбранный = сосед;
            дерево?.ScrollIntoView(сосед);
        }
    }

    private static TextBlock СоздатьПодпись() => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Название"),
        [!Layoutable.MarginProperty] = new Binding("Отступ"),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };
}
