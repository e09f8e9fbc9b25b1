using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace CybeRio.App.Views;

/// <summary>
/// Кнопка «Сегодня» под календарём выпадающего поля даты.
/// <para>
/// Включается присоединённым признаком <c>Если</c> на <see cref="CalendarDatePicker"/>.
/// Кнопка ставит в поле сегодняшнюю дату и закрывает календарь; если сегодня вне
/// допустимого диапазона дат, кнопка недоступна.
/// </para>
/// </summary>
public static class КнопкаСегодня
{
    /// <summary>Включает кнопку «Сегодня» у поля даты.</summary>
    public static readonly AttachedProperty<bool> ЕслиProperty =
        AvaloniaProperty.RegisterAttached<CalendarDatePicker, bool>("Если", typeof(КнопкаСегодня));

    /// <summary>Подписки на события поля уже поставлены.</summary>
    private static readonly AttachedProperty<bool> ПодписанProperty =
        AvaloniaProperty.RegisterAttached<CalendarDatePicker, bool>("Подписан", typeof(КнопкаСегодня));

    /// <summary>Добавленная к полю кнопка.</summary>
    private static readonly AttachedProperty<Button?> КнопкаProperty =
        AvaloniaProperty.RegisterAttached<CalendarDatePicker, Button?>("Кнопка", typeof(КнопкаСегодня));

    /// <summary>Достаёт признак <see cref="ЕслиProperty"/> поля.</summary>
    public static bool GetЕсли(CalendarDatePicker поле) => поле.GetValue(ЕслиProperty);

    /// <summary>Ставит признак <see cref="ЕслиProperty"/> поля.</summary>
    public static void SetЕсли(CalendarDatePicker поле, bool значение) => поле.SetValue(ЕслиProperty, значение);

    static КнопкаСегодня()
        => ЕслиProperty.Changed.AddClassHandler<CalendarDatePicker>((поле, _) =>
        {
            // The Подписан flag keeps subscriptions to one set per field even if Если is toggled
            // repeatedly; setting it false leaves them in place.
            if (!GetЕсли(поле) || поле.GetValue(ПодписанProperty)) return;
            поле.SetValue(ПодписанProperty, true);
            // Re-templating builds a fresh popup without the button, so it is attached again from
            // the new name scope.
            поле.TemplateApplied += (_, е) =>
            {
                var окно = е.NameScope.Find<Popup>("PART_Popup");
                if (окно is not null) Пристроить(поле, окно);
            };
            // Covers a field whose template is already applied when the flag is set, since
            // TemplateApplied will not fire for it.
            var готова = НайтиОкно(поле);
            if (готова is not null) Пристроить(поле, готова);
            /* При каждом открытии календаря кнопка пристраивается заново, если её ещё нет,
               и её доступность сверяется с диапазоном дат. */
            поле.PropertyChanged += (_, e) =>
            {
                if (e.Property != global::Avalonia.Controls.CalendarDatePicker.IsDropDownOpenProperty
                    || !поле.IsDropDownOpen) return;
                // Safe to repeat on every open: once the calendar sits in a panel, neither branch
                // in Пристроить matches and it returns.
                Пристроить(поле);
                var кнопка = поле.GetValue(КнопкаProperty);
                // Refreshed because the date range or the current day may have changed since the
                // button was built.
                if (кнопка is not null) кнопка.IsEnabled = Можно(поле);
            };
        });

    /// <summary>
    /// Ищет всплывающее окно календаря (PART_Popup) среди потомков поля.
    /// </summary>
    private static Popup? НайтиОкно(CalendarDatePicker поле)
        => поле.GetVisualDescendants().OfType<Popup>().FirstOrDefault(п => п.Name == "PART_Popup");

    /// <summary>
    /// Попадает ли сегодняшний день в диапазон дат поля.
    /// </summary>
    private static bool Можно(CalendarDatePicker поле)
    {
        var сегодня = DateTime.Today;
        // Bounds are compared by date only, so a start of today at any time of day still allows
        // today.
        return (поле.DisplayDateStart is not { } начало || сегодня >= начало.Date)
            && (поле.DisplayDateEnd is not { } конец || сегодня <= конец.Date);
    }

    /// <summary>
    /// Добавляет под календарь кнопку и подключает её нажатие к полю ввода.
    /// </summary>
    /// <param name="поле">Поле даты.</param>
    /// <param name="окно">Всплывающее окно календаря (PART_Popup); если не задано, ищется среди потомков поля.</param>
    /// <remarks>
    /// Календарь может лежать в окне прямо или внутри декоратора. Если в окне уже нет календаря
    /// на этих местах (например, кнопка уже добавлена), ничего не делается.
    /// </remarks>
    internal static void Пристроить(CalendarDatePicker поле, Popup? окно = null)
    {
        окно ??= НайтиОкно(поле);

        global::Avalonia.Controls.Calendar календарь;
        Action<global::Avalonia.Controls.Control?> положить;
        if (окно?.Child is global::Avalonia.Controls.Calendar прямо)
        {
            календарь = прямо;
            // Covers a popup whose child is the calendar itself; the second branch covers one
            // wrapped in a decorator.
            положить = (ч) => окно!.Child = ч;
        }
        else if (окно?.Child is global::Avalonia.Controls.Decorator { Child: global::Avalonia.Controls.Calendar вложен } рамкаШаблона)
        {
            календарь = вложен;
            положить = (ч) => рамкаШаблона.Child = ч;
        }
        else
            return;

        var кнопка = new Button
        {
            Content = "Сегодня",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 6),
            Padding = new Thickness(8, 4),
            IsEnabled = Можно(поле),
            [ToolTip.TipProperty] = "Поставить сегодняшнюю дату",
        };
        кнопка.Click += (_, _) =>
        {
            поле.SelectedDate = DateTime.Today;
            поле.IsDropDownOpen = false;
        };

        /* Кнопка запоминается на поле, чтобы при открытии обновлять её доступность. */
        поле.SetValue(КнопкаProperty, кнопка);

        /* Календарь вынимается из окна и кладётся вместе с кнопкой в общую панель. */
        bool откроется = поле.IsDropDownOpen;
        // The calendar must be detached from its parent before it can be added to the panel, or
        // adding it would fail.
        положить(null);

        var блок = new StackPanel();
        блок.Children.Add(календарь);
        блок.Children.Add(кнопка);
        положить(блок);

        // Swapping the popup content while it is open drops keyboard focus from the calendar, so
        // focus is restored after the swap.
        if (откроется)
            Avalonia.Threading.Dispatcher.UIThread.Post(() => календарь.Focus());
    }
}
