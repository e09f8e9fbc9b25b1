/*
 * Supplies the static data templates for the calendar section, each a FuncDataTemplate that builds
 * a fresh control tree whenever an item needs displaying. The templates are typed to object, so
 * they accept any item and read its members only through Avalonia bindings that resolve the named
 * properties (Текст, Отступ, Значок and others) on the item set as DataContext. Because every
 * field is static readonly, one template instance is shared across all instances of the class,
 * while each item still gets its own controls. The day toggle and the labelled field use two-way
 * bindings, so the user's clicks and edits are written back to the item rather than only shown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделКалендаря
{
    /// <summary>
    /// Строка текста с отступом, заданным элементом.
    /// </summary>
    private static readonly IDataTemplate ШаблонТекстаСОтступом = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Текст"),
            [!Layoutable.MarginProperty] = new Binding("Отступ"),
        });

    /// <summary>
    /// Строка с круглым значком и подписью.
    /// </summary>
    private static readonly IDataTemplate ШаблонСтрокиСоЗначком = new FuncDataTemplate<object>((_, _) =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            [!Layoutable.MarginProperty] = new Binding("Отступ"),
            Children =
            {
                new Border
                {
                    // A CornerRadius of 9 is half the 18-pixel side, which turns the square Border
                    // into a circle; ClipToBounds then crops the image's corners to that circle,
                    // and UniformToFill scales the picture to cover the whole circle, cutting off
                    // the overflow instead of leaving empty bands. Binding IsVisible to ЕстьЗначок
                    // hides the border and its image together, so items without an icon show only
                    // their text.
                    Width = 18,
                    Height = 18,
                    CornerRadius = new CornerRadius(9),
                    ClipToBounds = true,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!Visual.IsVisibleProperty] = new Binding("ЕстьЗначок"),
                    Child = new Image
                    {
                        [!Image.SourceProperty] = new Binding("Значок"),
                        Stretch = Stretch.UniformToFill,
                    },
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Текст"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
            },
        });

    /// <summary>
    /// Простой текст элемента.
    /// </summary>
    private static readonly IDataTemplate ШаблонТекста = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Текст"),
        });

    /// <summary>
    /// Простой текст элемента для второго списка.
    /// </summary>
    private static readonly IDataTemplate ШаблонТекстаВторого = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Текст"),
        });

    /// <summary>
    /// Строка «подпись — редактируемое значение».
    /// </summary>
    private static readonly IDataTemplate ШаблонПоляСПодписью = new FuncDataTemplate<object>((_, _) =>
        new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,150"),
            Margin = new Thickness(0, 2, 0, 2),
            ColumnSpacing = 8,
            Children =
            {
                new TextBlock
                {
                    // The column string "*,150" gives the label all the width left after a fixed
                    // 150-pixel editor and the 8-pixel gap, so a 400-pixel row leaves 400 − 150 −
                    // 8 = 242 pixels for the label. The "поле" class lets styles target this
                    // TextBox, and the font list falls back in order, ending with the generic
                    // monospace family.
                    [Grid.ColumnProperty] = 0,
                    [!TextBlock.TextProperty] = new Binding("Подпись"),
                    FontSize = 12.5,
                    VerticalAlignment = VerticalAlignment.Center,
                },
                new TextBox
                {
                    [Grid.ColumnProperty] = 1,
                    Classes = { "поле" },
                    [!TextBox.TextProperty] = new Binding("Значение") { Mode = BindingMode.TwoWay },
                    FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"),
                },
            },
        });

    /// <summary>
    /// Заголовок элемента.
    /// </summary>
    private static readonly IDataTemplate ШаблонЗаголовка = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Заголовок"),
        });

    /// <summary>
    /// Горизонтальная панель для кнопок дней.
    /// </summary>
    private static readonly ITemplate<Panel?> ПанельКнопокДней = new FuncTemplate<Panel?>(() =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
        });

    /// <summary>
    /// Кнопка-переключатель отдельного дня.
    /// </summary>
    private static readonly IDataTemplate ШаблонКнопкиДня = new FuncDataTemplate<object>((_, _) =>
        new ToggleButton
        {
            Classes = { "день" },
            [!ContentControl.ContentProperty] = new Binding("Число"),
            [!ToggleButton.IsCheckedProperty] = new Binding("Выбран") { Mode = BindingMode.TwoWay },
        });

    /// <summary>
    /// Описание элемента.
    /// </summary>
    private static readonly IDataTemplate ШаблонОписания = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Описание"),
        });

    /// <summary>
    /// Сумма элемента.
    /// </summary>
    private static readonly IDataTemplate ШаблонСуммы = new FuncDataTemplate<object>((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Сумма"),
        });
}
