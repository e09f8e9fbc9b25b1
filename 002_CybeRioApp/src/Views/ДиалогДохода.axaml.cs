/*
 * Code-behind for an Avalonia income dialog whose DataContext is expected to be a ВводОперации
 * view model. Most handlers forward a click to one view-model method. Row-level handlers take
 * their item from the button's Tag or from the field's DataContext. The measure combo box catches
 * the invite entry: it restores the previous choice, opens the add-measure window, and then
 * selects the created measure. Once a view model is attached, it drives a row-height resource and
 * posts layout work through the UI dispatcher.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using System.Linq;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог дохода.
/// </summary>
public partial class ДиалогДохода : UserControl
{
    public ДиалогДохода()
    {
        InitializeComponent();
        // This must come after InitializeComponent, because FindControl only finds "Прокрутка"
        // once the XAML is loaded.
        СамаПлотнее.Следить(this, this.FindControl<ScrollViewer>("Прокрутка"));
    }

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// This is null for any other DataContext, so every handler that uses Ввод?. does nothing then.
    /// </summary>
    private ВводОперации? Ввод => DataContext as ВводОперации;

    /// <summary>«+ Завести новую…» в списке выбора меры — переиграть
    /// выбор обратно и открыть окно добавления меры.</summary>
    private async void МераВыбрана(object? отправитель, SelectionChangedEventArgs аргументы)
    {
        // Ordinary selections return here; only the invite entry goes on to the add-measure flow.
        if (отправитель is not ComboBox список
            || !НоваяМера.ЭтоПриглашение(список.SelectedItem as ПунктМеры))
        {
            return;
        }

        // RemovedItems holds the choice the invite replaced; on a first selection it is empty, so
        // the box goes back to no selection.
        var предыдущая = аргументы.RemovedItems.Count > 0
            ? аргументы.RemovedItems[0] as ПунктМеры
            : null;
        список.SelectedItem = предыдущая;

        // The base comes from the combo box's own DataContext, i.e. the row it sits in, not from
        // the dialog's view model.
        var база = ВводОперации.БазаМеры(список.DataContext);
        if (база is null || DataContext is not ВводОперации карточка)
        {
            return;
        }

        var заведённая = await НоваяМераОкно.Спросить(this, база);
        if (заведённая is null)
        {
            return;                        // отказались — остаётся прежний выбор
        }

        // РаздатьМеру runs before the lookup so the new measure can be among the list items; if no
        // item has a matching Ид, FirstOrDefault leaves the selection null.
        карточка.РаздатьМеру(заведённая);
        список.SelectedItem = список.Items.OfType<ПунктМеры>()
            .FirstOrDefault(п => п.Ид == заведённая.Ид);
    }

    private void РаскрытьОтКого(object? отправитель, RoutedEventArgs аргументы)
    {
        // Only an income input can reveal the "from whom" field; for other view models the click
        // is ignored.
        if (Ввод is not ВводДохода ввод)
        {
            return;
        }

        ввод.РаскрытьОтКого();

        // Поле появляется не раньше следующего прохода разметки —
        // спросим фокус у него, когда оно уже на месте
        Dispatcher.UIThread.Post(
            () => this.FindControl<AutoCompleteBox>("ПолеОтКого")?.Focus(),
            DispatcherPriority.Loaded);
    }

    private void Разбить(object? отправитель, RoutedEventArgs аргументы)
    {
        Ввод?.Разбить();
    }

    private void Свести(object? отправитель, RoutedEventArgs аргументы)
    {
        Ввод?.Свести();
    }

    private void РазвестиПроекты(object? отправитель, RoutedEventArgs аргументы)
    {
        (Ввод as ВводДохода)?.РазвестиПроекты();
    }

    private void ДобавитьЧасть(object? отправитель, RoutedEventArgs аргументы)
    {
        var новая = Ввод?.ДобавитьЧасть();
        if (новая is not null)
        {
            // Moves the cursor into the new part's Статья field so typing can continue there.
            ПолеВыбора.ПоставитьКурсор(this, новая.Статья);
        }
    }

    private void СтатьюВсем(object? отправитель, RoutedEventArgs аргументы)
    {
        Ввод?.СтатьюВсемПустым();
    }

    private void СделатьУмолчанием(object? отправитель, RoutedEventArgs аргументы)
    {
        Ввод?.СделатьУмолчанием();
    }

    private void ИзСтрок(object? отправитель, RoutedEventArgs аргументы)
    {
        // The clicked control is passed on as the anchor for ПримечаниеИзСтрок.Показать.
        if (отправитель is Control кнопка && Ввод is not null)
        {
            ПримечаниеИзСтрок.Показать(кнопка, Ввод);
        }
    }

    /// <summary>
    /// Выбор из списка по подписи: у части — по её подписи, у строки расхода —
    /// по подписи строки.
    /// </summary>
    private void ПодписьВыбрана(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not AutoCompleteBox поле)
        {
            return;
        }

        // ЧастьЧека is checked before ВводРасхода; a field bound to anything else is ignored.
        if (поле.DataContext is ЧастьЧека часть)
        {
            часть.ПодставитьПоПодписи();
        }
        else if (поле.DataContext is ВводРасхода расход)
        {
            расход.ПодставитьПоПодписиСтроки();
        }
    }

    private void ПереключитьКоличествоЧасти(object? отправитель, RoutedEventArgs аргументы)
    {
        // The part comes from the button's Tag; a button without a ЧастьЧека tag does nothing.
        if (отправитель is Button { Tag: ЧастьЧека часть })
        {
            часть.ПереключитьКоличество();
        }
    }

    private void УбратьЧасть(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: ЧастьЧека часть })
        {
            Ввод?.УбратьЧасть(часть);
        }
    }

    private void ОтдатьОстаток(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: ЧастьЧека часть })
        {
            Ввод?.ОтдатьОстаток(часть);
        }
    }

    private void ВремяСейчас(object? отправитель, RoutedEventArgs аргументы)
    {
        (DataContext as ВводОперации)?.ВремяСейчас();
    }

    private void ДатаСегодня(object? отправитель, RoutedEventArgs аргументы)
    {
        (DataContext as ВводОперации)?.ДатаСегодня();
    }

    private void РаскрытьНеДеньгами(object? отправитель, RoutedEventArgs аргументы)
    {
        (DataContext as ВводОперации)?.РаскрытьНеДеньгами();
    }

    private void РаскрытьВторойСчёт(object? отправитель, RoutedEventArgs аргументы)
    {
        (DataContext as ВводОперации)?.РаскрытьВторойСчёт();
    }

    private void УбратьВторойСчёт(object? отправитель, RoutedEventArgs аргументы)
    {
        (DataContext as ВводОперации)?.УбратьВторойСчёт();
    }

    private void ДобавитьОплату(object? отправитель, RoutedEventArgs аргументы)
    {
        (DataContext as ВводОперации)?.ДобавитьОплату();
    }

    private void УбратьОплату(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: ДопОплата строка }
            && DataContext is ВводОперации карточка)
        {
            карточка.УбратьОплату(строка);
        }
    }

    /// <inheritdoc />
    protected override void OnDataContextChanged(EventArgs аргументы)
    {
        base.OnDataContextChanged(аргументы);
        if (DataContext is not ВводОперации ввод)
        {
            return;
        }

        // Sets the row height to 31 in compact mode and 35 otherwise, so the resource is right
        // before any change event arrives.
        Resources["ВысотаСтрокиЧасти"] = ввод.Плотно ? 31d : 35d;

        // Keeps the row-height resource and the dependent layout in step with later changes to the
        // view model's properties.
        ввод.PropertyChanged += (_, с) =>
        {
            if (с.PropertyName == nameof(ВводОперации.Плотно))
            {
                Resources["ВысотаСтрокиЧасти"] = ввод.Плотно ? 31d : 35d;
            }

            if (с.PropertyName == nameof(ВводОперации.ШиринаКарточки))
            {
                // Loaded priority makes the resize run after layout has applied the new card
                // width.
                Dispatcher.UIThread.Post(
                    () => СлойКарточки.ПересчитатьРазмеры(this),
                    DispatcherPriority.Loaded);
            }

            // This reacts only when the flag turns on, not when it clears; Background priority
            // lets the banner be laid out before it is scrolled into view.
            if (с.PropertyName == nameof(ВводОперации.ЕстьБеда) && ввод.ЕстьБеда)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    if (this.FindControl<Border>("ПлашкаБеды") is { } плашка)
                    {
                        плашка.BringIntoView();
                    }
                }, DispatcherPriority.Background);
            }
        };
    }

    private void ПеревестиМеру(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: ЧастьЧека часть })
        {
            часть.ПеревестиВМеруТовара();
        }
    }
}
