/*
 * Builds code-only Avalonia templates for a registry section: a checkbox per switch item, a status
 * icon per item, and an indented text row, plus horizontal StackPanels that lay out the switches
 * and the status icons in a line. Each template ignores its arguments and builds a fresh control
 * tree on every call, so the static instances can be shared across all controls. Bindings are
 * resolved by property name against each item's DataContext, so item objects must expose
 * "Включён", "Выключен", "Доступен", "Значок", "Название", "Подробности", "Текст" and "Отступ".
 * Switch checkboxes and status icons are hidden whenever "Доступен" is false. Brushes come from
 * dynamic resources, so they follow theme changes without rebuilding anything.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Реестр раздела — шаблоны переключателей, значков состояния и строк.
/// </summary>
public partial class РазделРеестра : UserControl
{
    /// <summary>Переключатель: значок, название и тусклая подпись.</summary>
    private static readonly FuncDataTemplate<object> ШаблонПереключателя = new((_, _) => new CheckBox
    {
        [!CheckBox.IsCheckedProperty] = new Binding("Включён") { Mode = BindingMode.TwoWay },
        MinHeight = 0,
        Padding = new Thickness(8, 3, 8, 3),
        [!Visual.IsVisibleProperty] = new Binding("Доступен"),
        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new Значок
                {
                    // The icon is 16 px, and the checkbox has MinHeight 0 and 3 px of vertical
                    // padding, so each switch is only about as tall as the icon or the text line.
                    // Because "Включён" is bound two-way, clicking the checkbox writes straight
                    // back to the item.
                    Размер = 16,
                    [!Значок.ЧтоProperty] = new Binding("Значок"),
                    [!Значок.КистьProperty] = new DynamicResourceExtension("Текст"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Название"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Подробности"),
                    Classes = { "тускло" },
                    VerticalAlignment = VerticalAlignment.Center,
                },
            },
        },
    });

    /// <summary>Панель переключателей — в строку.</summary>
    private static readonly FuncTemplate<Panel?> ПанельПереключателей = new(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Spacing = 2,
    });

    /// <summary>
    /// Значок состояния: включённый — тусклый значок; выключенный — слабый значок,
    /// перечёркнутый линией.
    /// </summary>
    private static readonly FuncDataTemplate<object> ШаблонЗначкаСостояния = new((_, _) => new Panel
    {
        Width = 18,
        Height = 18,
        [!Visual.IsVisibleProperty] = new Binding("Доступен"),
        Children =
        {
            new Значок
            {
                // A Panel overlays its children, so both icons and the slash share the 18×18 box;
                // a centred 16 px icon leaves 1 px on each side. Visibility is driven by two
                // separate properties: the dim icon shows when "Включён" is true, the faint icon
                // and the line from (2,16) to (16,2) when "Выключен" is true. The item must keep
                // these two properties opposite, or both icons or neither will show.
                Размер = 16,
                [!Значок.ЧтоProperty] = new Binding("Значок"),
                [!Значок.КистьProperty] = new DynamicResourceExtension("ТекстТусклый"),
                [!Visual.IsVisibleProperty] = new Binding("Включён"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
            new Значок
            {
                Размер = 16,
                [!Значок.ЧтоProperty] = new Binding("Значок"),
                [!Значок.КистьProperty] = new DynamicResourceExtension("ТекстСлабый"),
                [!Visual.IsVisibleProperty] = new Binding("Выключен"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
            new Line
            {
                StartPoint = new Point(2, 16),
                EndPoint = new Point(16, 2),
                [!Shape.StrokeProperty] = new DynamicResourceExtension("ТекстТусклый"),
                StrokeThickness = 1.6,
                [!Visual.IsVisibleProperty] = new Binding("Выключен"),
            },
        },
    });

    /// <summary>Строка текста с отступом; не влезающее — многоточием.</summary>
    private static readonly FuncDataTemplate<object> ШаблонТекстаСтроки = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Текст"),
        [!Layoutable.MarginProperty] = new Binding("Отступ"),
        TextTrimming = TextTrimming.CharacterEllipsis,
    });

    /// <summary>Панель значков состояния — в строку.</summary>
    private static readonly FuncTemplate<Panel?> ПанельЗначков = new(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Spacing = 2,
    });
}
