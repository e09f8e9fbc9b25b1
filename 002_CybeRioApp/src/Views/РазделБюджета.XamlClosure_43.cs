/*
 * Builds one row of the budget section's UI in code and returns its root Border. Build_3 creates
 * every control, places it in a six-column Grid and binds its properties through Привязка.
 * Привязка turns each XamlIlHelpers property descriptor into a compiled binding, optionally
 * negated. The row has no data context of its own, so every binding resolves against whatever the
 * row inherits when it is placed in the tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;

namespace CybeRio.App.Views
{
partial class РазделБюджета
{
private partial class XamlClosure_43
{
/// <summary>
/// Builds a new, independent control tree on each call, and returns the outer Border as an object;
/// the service provider is not used.
/// </summary>
public static object Build_3(global::System.IServiceProvider param)
{
    var row = new Border();
    // The "строка" class lets styles elsewhere target this row; tooltip and background then follow
    // bound values.
    row.Classes.Add("строка");
    row.Bind(ToolTip.TipProperty, Привязка(XamlIlHelpers.afzx()));
    row.Bind(Border.BackgroundProperty, Привязка(XamlIlHelpers.agaa()));

    var grid = new Grid { VerticalAlignment = VerticalAlignment.Center };
    // Column 0 takes 3 star parts and column 1 is a fixed 150 px; the star columns after it share
    // the leftover width but stop at their MaxWidth caps of 150, 150, 200 and 120.
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3D, GridUnitType.Star) });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150D, GridUnitType.Pixel) });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star), MaxWidth = 150D });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star), MaxWidth = 150D });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2D, GridUnitType.Star), MaxWidth = 200D });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star), MaxWidth = 120D });
    row.Child = grid;

    var nameCell = new Grid
    {
        ColumnSpacing = 10D,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(0D, 0D, 8D, 0D)
    };
    // The Auto column sizes to the icon slot and the star column gives the title all remaining
    // width.
    nameCell.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0D, GridUnitType.Auto)));
    nameCell.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1D, GridUnitType.Star)));
    Grid.SetColumn(nameCell, 0);
    grid.Children.Add(nameCell);

    // The fixed 24 px width keeps titles lined up whichever of icon or dot is showing.
    var iconPanel = new Panel { Width = 24D };
    nameCell.Children.Add(iconPanel);

    var icon = new Значок { Размер = 16D };
    icon.Bind(Значок.ЧтоProperty, Привязка(XamlIlHelpers.agac()));
    icon.Bind(Значок.КистьProperty, Привязка(XamlIlHelpers.agae()));
    icon.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agag()));
    icon.VerticalAlignment = VerticalAlignment.Center;
    iconPanel.Children.Add(icon);

    var dot = new Ellipse { Width = 10D, Height = 10D };
    dot.Bind(Shape.FillProperty, Привязка(XamlIlHelpers.agae()));
    // The same agag value with invert set makes the dot the exact opposite of the icon, so only
    // one of the two shows, and both take their colour from agae.
    dot.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agag(), invert: true));
    dot.VerticalAlignment = VerticalAlignment.Center;
    iconPanel.Children.Add(dot);

    var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
    Grid.SetColumn(titleStack, 1);
    nameCell.Children.Add(titleStack);

    var title = new TextBlock();
    title.Bind(TextBlock.TextProperty, Привязка(XamlIlHelpers.agai()));
    title.TextTrimming = TextTrimming.CharacterEllipsis;
    // BindClass adds "тускло" while the bound value is true and removes it when false.
    title.BindClass("тускло", Привязка(XamlIlHelpers.agak()), null);
    titleStack.Children.Add(title);

    var tags = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6D };
    titleStack.Children.Add(tags);

    var projectTag = new TextBlock { Text = "проект", FontSize = 10.5D };
    projectTag.Bind(TextBlock.ForegroundProperty, projectTag.GetResourceObservable("Акцент"));
    projectTag.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agam()));
    tags.Children.Add(projectTag);

    var incomeTag = new TextBlock { Text = "доход", FontSize = 10.5D };
    incomeTag.Bind(TextBlock.ForegroundProperty, incomeTag.GetResourceObservable("Приход"));
    incomeTag.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agao()));
    tags.Children.Add(incomeTag);

    var count = new TextBlock();
    var countBinding = Привязка(XamlIlHelpers.agaq());
    // The count is shown through a format string, so a bound value of 5 renders as "записей: 5".
    countBinding.StringFormat = "записей: {0}";
    count.Bind(TextBlock.TextProperty, countBinding);
    count.FontSize = 10.5D;
    count.Classes.Add("тускло");
    tags.Children.Add(count);

    var planStack = new StackPanel
    {
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center
    };
    // The plan editor sits in column 1, the fixed 150 px column; its 130 px box is right-aligned
    // inside it.
    Grid.SetColumn(planStack, 1);
    grid.Children.Add(planStack);

    var plan = new TextBox { Width = 130D };
    plan.Classes.Add("план");
    var planBinding = Привязка(XamlIlHelpers.agat());
    planBinding.Mode = BindingMode.TwoWay;
    // TwoWay with LostFocus writes the typed text back to the source only when the box loses
    // focus, not on each keystroke.
    planBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
    plan.Bind(TextBox.TextProperty, planBinding);
    plan.Bind(InputElement.IsEnabledProperty, Привязка(XamlIlHelpers.agaw()));
    plan.PlaceholderText = "—";
    plan.Bind(ToolTip.TipProperty, Привязка(XamlIlHelpers.agay()));
    // The tooltip still appears while the bound IsEnabled value has disabled the box.
    ToolTip.SetShowOnDisabled(plan, true);
    planStack.Children.Add(plan);

    var planHint = new TextBlock();
    planHint.Bind(TextBlock.TextProperty, Привязка(XamlIlHelpers.agba()));
    planHint.FontSize = 10.5D;
    planHint.Classes.Add("тускло");
    planHint.HorizontalAlignment = HorizontalAlignment.Right;
    planHint.Margin = new Thickness(0D, 1D, 4D, 0D);
    planHint.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agbc()));
    planStack.Children.Add(planHint);

    var spent = new TextBlock();
    Grid.SetColumn(spent, 2);
    spent.Bind(TextBlock.TextProperty, Привязка(XamlIlHelpers.agbe()));
    spent.Classes.Add("число");
    grid.Children.Add(spent);

    var remaining = new TextBlock();
    Grid.SetColumn(remaining, 3);
    remaining.Bind(TextBlock.TextProperty, Привязка(XamlIlHelpers.agbg()));
    remaining.FontWeight = FontWeight.SemiBold;
    remaining.Classes.Add("число");
    // Both "минус" and "приход" can be toggled independently by their own bound values; the fill
    // bar below reuses agbi for "перерасход".
    remaining.BindClass("минус", Привязка(XamlIlHelpers.agbi()), null);
    remaining.BindClass("приход", Привязка(XamlIlHelpers.agbk()), null);
    grid.Children.Add(remaining);

    var progressBox = new Viewbox
    {
        Height = 16D,
        Margin = new Thickness(20D, 0D, 20D, 0D),
        VerticalAlignment = VerticalAlignment.Center
    };
    Grid.SetColumn(progressBox, 4);
    progressBox.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agbm()));
    // Fill with DownOnly shrinks the 160×16 panel to fit the column but never enlarges it, so
    // bound widths and margins stay in the panel's 160-unit space.
    progressBox.Stretch = Stretch.Fill;
    progressBox.StretchDirection = StretchDirection.DownOnly;
    grid.Children.Add(progressBox);

    var progressPanel = new Panel { Width = 160D, Height = 16D };
    progressBox.Child = progressPanel;

    // The track fills the whole panel width as the background of the bar.
    var track = new Border();
    track.Bind(Border.BackgroundProperty, track.GetResourceObservable("Черта"));
    track.CornerRadius = new CornerRadius(3D, 3D, 3D, 3D);
    track.Height = 8D;
    track.VerticalAlignment = VerticalAlignment.Center;
    progressPanel.Children.Add(track);

    var fill = new Border();
    fill.Bind(Border.BackgroundProperty, fill.GetResourceObservable("Акцент"));
    fill.CornerRadius = new CornerRadius(3D, 3D, 3D, 3D);
    fill.Height = 8D;
    fill.HorizontalAlignment = HorizontalAlignment.Left;
    fill.VerticalAlignment = VerticalAlignment.Center;
    // Because the fill is left-aligned, its bound width sets how far the bar reaches, for example
    // 80 covers half of the 160-unit track.
    fill.Bind(Layoutable.WidthProperty, Привязка(XamlIlHelpers.agbo()));
    fill.BindClass("перерасход", Привязка(XamlIlHelpers.agbi()), null);
    progressPanel.Children.Add(fill);

    var today = new Border
    {
        Width = 2D,
        Height = 16D,
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center
    };
    today.Bind(Border.BackgroundProperty, today.GetResourceObservable("ТекстТусклый"));
    // With left alignment in a plain Panel, the bound margin's left value alone positions this 2
    // px marker along the track.
    today.Bind(Layoutable.MarginProperty, Привязка(XamlIlHelpers.agbq()));
    today.Bind(Visual.IsVisibleProperty, Привязка(XamlIlHelpers.agbs()));
    ToolTip.SetTip(today, "Сегодня: столько отрезка уже прошло");
    progressPanel.Children.Add(today);

    var trailing = new TextBlock();
    Grid.SetColumn(trailing, 5);
    // Column 5 text is right-padded 10 px and carries a separate bound tooltip.
    trailing.Bind(TextBlock.TextProperty, Привязка(XamlIlHelpers.agbu()));
    trailing.Classes.Add("число");
    trailing.Classes.Add("тускло");
    trailing.Margin = new Thickness(0D, 0D, 10D, 0D);
    trailing.Bind(ToolTip.TipProperty, Привязка(XamlIlHelpers.agbw()));
    grid.Children.Add(trailing);

    return row;
}

/// <summary>
/// Builds a path with one property step read through an INotifyPropertyChanged accessor, so the
/// target updates when the source raises PropertyChanged; with invert set, Not() is added first and
/// the bound value is negated.
/// </summary>
private static CompiledBindingExtension Привязка(IPropertyInfo property, bool invert = false)
{
    var builder = new CompiledBindingPathBuilder();
    if (invert)
        builder = builder.Not();
    return new CompiledBindingExtension(builder
        .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
        .Build());
}
}
}
}
