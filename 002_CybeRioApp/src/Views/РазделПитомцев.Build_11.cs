/*
 * Builds, in code, the visual tree of one deadline row in the pet section's list: an icon, the
 * pet's name, the due text, a "done" button and a "⋯" button with a menu. Build_11 gets the root
 * РазделПитомцев from the service provider and attaches every click and double-tap to handler
 * methods on that one instance, so all rows share the same handlers. ПунктМеню makes each menu
 * item the same way. All shown data comes from bindings to the item's properties, so the row keeps
 * no state of its own and simply follows whatever item it is bound to.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CybeRio.App.Views
{
    public partial class РазделПитомцев : UserControl
    {
        private partial class XamlClosure_57
        {
            /// <summary>
            /// Builds one deadline row. The row, the "done" button and each menu item carry the
            /// deadline's Ид in Tag, so the shared handlers on the root control can tell which
            /// deadline was acted on.
            /// </summary>
            public static object Build_11(IServiceProvider провайдер)
            {
                // The direct cast means this template only works when the root object is a
                // РазделПитомцев; the handlers attached below are all instance methods of that
                // root.
                var корень = (РазделПитомцев)((IRootObjectProvider)провайдер.GetService(typeof(IRootObjectProvider))!).RootObject;

                // Columns are a fixed 26 px icon slot, a star column for the text, and two auto
                // columns for the buttons. The fully transparent but non-null background makes the
                // empty areas of the row hit-testable, so a double tap between children still
                // reaches the row.
                var строка = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(26d, GridUnitType.Pixel),
                        new ColumnDefinition(1d, GridUnitType.Star),
                        new ColumnDefinition(0d, GridUnitType.Auto),
                        new ColumnDefinition(0d, GridUnitType.Auto),
                    },
                    Margin = new Thickness(0d, 3d, 0d, 3d),
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                };
                // Binding to "Ид" copies the item's deadline id (the Guid the handlers read) into
                // Tag and keeps it in step when the row is reused for another item.
                строка.Bind(Control.TagProperty, new Binding("Ид"));
                // Registering for Bubble as well as Direct lets double taps on the icon or text
                // blocks bubble up and reach this handler.
                строка.AddHandler(InputElement.DoubleTappedEvent, корень.СрокДвойнойЩелчок,
                    RoutingStrategies.Direct | RoutingStrategies.Bubble);
                ToolTip.SetTip(строка, "Двойной щелчок — карточка срока");

                var значок = new Значок
                {
                    Размер = 14d,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0d, 2d, 0d, 0d),
                };
                значок.Bind(Значок.ЧтоProperty, new Binding("Что"));
                // The brush comes from the "Акцент" resource as an observable, so it follows
                // resource changes instead of being read once.
                значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Акцент"));
                строка.Children.Add(значок);

                var текст = new StackPanel();
                Grid.SetColumn(текст, 1);

                var кличка = new TextBlock { FontSize = 12.5d };
                кличка.Bind(TextBlock.TextProperty, new Binding("Кличка"));
                текст.Children.Add(кличка);

                var когда = new TextBlock { TextWrapping = TextWrapping.Wrap };
                когда.Bind(TextBlock.TextProperty, new Binding("СрокТекст"));
                когда.Classes.Add("когда");
                // Each class is present only while its bound flag is true; "скоро" and "пора" are
                // independent, so both can be set at once.
                когда.BindClass("скоро", new Binding("Скоро"), null);
                когда.BindClass("пора", new Binding("ПораПроверить"), null);
                текст.Children.Add(когда);

                строка.Children.Add(текст);

                var сделано = new Button
                {
                    Content = "Сделано…",
                    Padding = new Thickness(8d, 2d, 8d, 2d),
                    FontSize = 11.5d,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(сделано, 2);
                // The handler is attached to the button itself, so the sender is the button, which
                // is why the button gets its own Tag binding instead of relying on the row's.
                сделано.AddHandler(Button.ClickEvent, корень.ОтметитьСрок,
                    RoutingStrategies.Direct | RoutingStrategies.Bubble);
                сделано.Bind(Control.TagProperty, new Binding("Ид"));
                ToolTip.SetTip(сделано, "Сделали прививку, обработку, подмену воды — срок сдвинется на следующий");
                строка.Children.Add(сделано);

                var ещё = new Button
                {
                    Content = "⋯",
                    Padding = new Thickness(6d, 0d, 6d, 0d),
                    Margin = new Thickness(4d, 0d, 0d, 0d),
                    FontSize = 13d,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(ещё, 3);
                ToolTip.SetTip(ещё, "Изменить, в архив, удалить");

                // The menu opens below the "⋯" button, with its right edge aligned to it, which
                // suits the button's place in the rightmost column.
                var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
                меню.Items.Add(ПунктМеню("Изменить…", корень.ИзменитьСрок,
                    CybeRio.App.ViewModels.Значки.Действия.Правка, "Текст"));
                // The archive item is kept in a variable so it can get a tooltip before it is
                // added to the menu.
                var вАрхив = ПунктМеню("В архив", корень.СрокВАрхив,
                    CybeRio.App.ViewModels.Значки.Действия.Архив, "Текст");
                ToolTip.SetTip(вАрхив, "Больше не нужен — срок уходит из списков, история остаётся");
                меню.Items.Add(вАрхив);
                меню.Items.Add(ПунктМеню("Удалить…", корень.УдалитьСрок,
                    CybeRio.App.ViewModels.Значки.Действия.Удаление, "Минус"));
                ещё.Flyout = меню;

                строка.Children.Add(ещё);

                return строка;
            }

            /// <summary>
            /// The кисть argument is a resource key, not a brush: "Текст" for edit and archive,
            /// "Минус" for delete.
            /// </summary>
            private static MenuItem ПунктМеню(string заголовок, EventHandler<RoutedEventArgs> обработчик,
                CybeRio.App.ViewModels.Значок что, string кисть)
            {
                var пункт = new MenuItem { Header = заголовок };
                пункт.AddHandler(MenuItem.ClickEvent, обработчик,
                    RoutingStrategies.Direct | RoutingStrategies.Bubble);
                пункт.Bind(Control.TagProperty, new Binding("Ид"));

                var значок = new Значок
                {
                    Размер = 14d,
                    Что = что,
                };
                // As with the row icon, the brush is taken from the resource as an observable, so
                // it tracks changes to that resource.
                значок.Bind(Значок.КистьProperty, значок.GetResourceObservable(кисть));
                пункт.Icon = значок;

                return пункт;
            }
        }
    }
}
