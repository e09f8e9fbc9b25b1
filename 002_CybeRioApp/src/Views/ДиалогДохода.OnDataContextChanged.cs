/*
 * Reacts to property changes on a bound ВводОперации: sets the ВысотаСтрокиЧасти resource to 31 or
 * 35, reruns СлойКарточки.ПересчитатьРазмеры when ШиринаКарточки changes, and brings ПлашкаБеды
 * into view when ЕстьБеда becomes true.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class ДиалогДохода : UserControl
{
    public ДиалогДохода() => AvaloniaXamlLoader.Load(this);

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Any other DataContext, including null, gets no handler.
        if (DataContext is not ВводОперации ввод)
        {
            return;
        }

        ввод.PropertyChanged += (_, с) =>
        {
            if (с.PropertyName == nameof(ВводОперации.Плотно))
            {
                Resources["ВысотаСтрокиЧасти"] = ввод.Плотно ? 31d : 35d;
            }

            if (с.PropertyName == nameof(ВводОперации.ШиринаКарточки))
            {
                // Posting at Loaded priority defers the recalculation until after the layout work
                // for the new width.
                Dispatcher.UIThread.Post(() => СлойКарточки.ПересчитатьРазмеры(this), DispatcherPriority.Loaded);
            }

            if (с.PropertyName == nameof(ВводОперации.ЕстьБеда) && ввод.ЕстьБеда)
            {
                // If no ПлашкаБеды control is found, nothing is scrolled.
                Dispatcher.UIThread.Post(() => this.FindControl<Border>("ПлашкаБеды")?.BringIntoView(), DispatcherPriority.Background);
            }
        };
    }
}
