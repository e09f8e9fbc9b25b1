/*
 * Builds the visual tree of one card (a Border with the "плашка" class) from a service provider
 * and returns it. Every part is bound by property name to the card's data context, so the content
 * and the visibility of each part follow that object. The tree is a DockPanel with a reading
 * button docked at the bottom and a column filling the rest: a header with a coloured circle icon,
 * title and subtitle, a counter display, a list of zones, a date and consumption summary with
 * small monthly bars, and a warning line. The button's click goes to a handler on the root view.
 * The zone list's panel and item visuals are created later, through Build_3 and Build_4.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКвартиры : UserControl
{
    private partial class XamlClosure_53
    {
        public static unsafe object Build_2(IServiceProvider P_0)
        {
            // The context supplies RootObject, which receives the button clicks. It is also handed
            // to the deferred zone factories below so they build with the same provider.
            var context = CreateContext(P_0);

            var плашка = new Border();
            плашка.Classes.Add("плашка");
            // Adds the "архивная" class while Архивный is true and removes it when false, so
            // styles can change how archived cards look.
            плашка.BindClass("архивная", new Binding("Архивный"), null);

            var док = new DockPanel();
            плашка.Child = док;

            var кнопка = new Button
            {
                Content = "Показание…",
                Padding = new Avalonia.Thickness(10, 3, 10, 3),
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Avalonia.Thickness(0, 9, 0, 0)
            };
            // The button is added before the column so that the DockPanel's last child, the
            // column, fills the space left above the bottom-docked button.
            DockPanel.SetDock(кнопка, Dock.Bottom);
            // Direct and Bubble both reach the handler. The handler is shared by all cards.
            кнопка.AddHandler(Button.ClickEvent, context.RootObject.ПоказаниеСПлашки, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // Tag carries the bound Счётчик object, which lets the shared handler tell which
            // card's button was pressed.
            кнопка.Bind(Control.TagProperty, new Binding("Счётчик"));
            ToolTip.SetTip(кнопка, "Внести показание этого счётчика");
            док.Children.Add(кнопка);

            var столбец = new StackPanel { Spacing = 9 };
            док.Children.Add(столбец);

            // The Auto column keeps the circle at its own width. The star column gives the title
            // the remaining width, so its ellipsis trimming takes effect.
            var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            столбец.Children.Add(шапка);

            // A corner radius of 16 on a 32 by 32 box, half the side, turns the border into a
            // circle.
            var кружок = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new Avalonia.CornerRadius(16),
                VerticalAlignment = VerticalAlignment.Center
            };
            кружок.Bind(Border.BackgroundProperty, new Binding("Кисть"));
            var значок = new Значок
            {
                Размер = 17,
                Кисть = new ImmutableSolidColorBrush(Colors.White)
            };
            значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
            кружок.Child = значок;
            шапка.Children.Add(кружок);

            var заголовок = new StackPanel
            {
                Margin = new Avalonia.Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(заголовок, 1);
            шапка.Children.Add(заголовок);

            var название = new TextBlock
            {
                FontSize = 14.5,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            название.Bind(TextBlock.TextProperty, new Binding("Название"));
            заголовок.Children.Add(название);

            var подпись = new TextBlock
            {
                FontSize = 11,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
            подпись.Classes.Add("тускло");
            // When ЕстьПодпись is false, the subtitle is hidden and takes no space, so the title
            // stays centred on its own.
            подпись.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("ЕстьПодпись"));
            заголовок.Children.Add(подпись);

            var табло = new ТаблоСчётчика
            {
                Height = 34,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            табло.Bind(ТаблоСчётчика.ЗначениеProperty, new Binding("Показание"));
            табло.Bind(ТаблоСчётчика.ЗнаковProperty, new Binding("Знаков"));
            табло.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("ЕстьТабло"));
            столбец.Children.Add(табло);

            // The items panel and the per-item visual for ЗонаТабло entries are produced on demand
            // by Build_3 and Build_4, not here.
            var зоны = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate
                {
                    Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                        (nint)(delegate*<IServiceProvider, object>)(&Build_3),
                        context)
                },
                ItemTemplate = new DataTemplate
                {
                    DataType = typeof(ЗонаТабло),
                    Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                        (nint)(delegate*<IServiceProvider, object>)(&Build_4),
                        context)
                }
            };
            зоны.Bind(ItemsControl.ItemsSourceProperty, new Binding("Зоны"));
            зоны.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("ЕстьЗоны"));
            столбец.Children.Add(зоны);

            // The star column holds the date and consumption text on the left. The Auto column
            // fits the bars on the right.
            var низ = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            столбец.Children.Add(низ);

            var сводка = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            низ.Children.Add(сводка);

            var дата = new TextBlock { FontSize = 11.5 };
            дата.Bind(TextBlock.TextProperty, new Binding("СтрокаДаты"));
            дата.Classes.Add("тускло");
            сводка.Children.Add(дата);

            var расход = new TextBlock { FontSize = 12 };
            расход.Bind(TextBlock.TextProperty, new Binding("СтрокаРасхода"));
            расход.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("ЕстьРасход"));
            сводка.Children.Add(расход);

            var столбики = new МиниСтолбики
            {
                Width = 64,
                Height = 28,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            Grid.SetColumn(столбики, 1);
            столбики.Bind(МиниСтолбики.ЗначенияProperty, new Binding("РасходПоМесяцам"));
            // The bars use the same Кисть binding as the header circle, so both show one colour
            // per card.
            столбики.Bind(МиниСтолбики.КистьProperty, new Binding("Кисть"));
            столбики.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("ЕстьИстория"));
            ToolTip.SetTip(столбики, "Расход за последние полгода по месяцам");
            низ.Children.Add(столбики);

            var предупреждение = new TextBlock
            {
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap
            };
            предупреждение.Bind(TextBlock.TextProperty, new Binding("Предупреждение"));
            предупреждение.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("ЕстьПредупреждение"));
            предупреждение.Classes.Add("внимание");
            // The warning always has the "внимание" class. It gains "минус" only while ВМинусе is
            // true.
            предупреждение.BindClass("минус", new Binding("ВМинусе"), null);
            столбец.Children.Add(предупреждение);

            // Only the outer border is returned. The caller places it, and its bindings resolve
            // once it has a data context.
            return плашка;
        }
    }
}
