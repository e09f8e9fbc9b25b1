/*
 * Builds, in code, the visual for one scenario row: an outer border in the group colour, an inner
 * border tinted by the row's own Фон, and a СеткаСтрокиСценария holding selectors, a sum field,
 * move and remove buttons, and a note field. Each editor binds two-way to a property of the row
 * item. The lists of accounts, articles and projects instead come from the enclosing UserControl's
 * DataContext through ИзМодели. Visibility flags on the row decide which selectors appear. Each
 * mini button's Tag carries the row item its button sits in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСценариев : UserControl
{
    /// <summary>Строка сценария: вид, счёт, куда или статья, проект, сумма, кнопки и примечание.</summary>
    private Control СтрокаСценария()
    {
        var внешняя = new Border { Margin = new Thickness(0, 3, 0, 3), CornerRadius = new CornerRadius(6) };
        // GetResourceObservable keeps the colour tied to the ФонГруппы resource, so it follows
        // later changes to that resource instead of reading it once.
        внешняя.Bind(Border.BackgroundProperty, внешняя.GetResourceObservable("ФонГруппы"));

        var внутренняя = new Border { Padding = new Thickness(10, 8, 10, 8), CornerRadius = new CornerRadius(6) };
        // The inner background comes from the row item's Фон and is drawn on top of the outer
        // group colour.
        внутренняя[!Border.BackgroundProperty] = new Binding("Фон");
        внешняя.Child = внутренняя;

        // Only вид, счёт, куда and статья get explicit columns; the controls added after them
        // carry место-... classes instead of a Grid column.
        var сетка = new СеткаСтрокиСценария { ColumnSpacing = 6 };
        внутренняя.Child = сетка;

        var вид = new ComboBox { ItemsSource = СценарииМодель.Виды };
        Grid.SetColumn(вид, 0);
        вид.Classes.Add("поле");
        вид[!ComboBox.SelectedItemProperty] = new Binding("Вид") { Mode = BindingMode.TwoWay };
        // The template ignores the item argument; the controls from ШаблонВида bind to the item
        // through their DataContext, and a fresh set is built for each item.
        вид.ItemTemplate = new FuncDataTemplate<ПунктВидаСтроки>((_, _) => ШаблонВида());
        сетка.Children.Add(вид);

        var счёт = new ComboBox { PlaceholderText = "счёт" };
        Grid.SetColumn(счёт, 1);
        счёт.Classes.Add("поле");
        // Inside the row, DataContext is the row item, so the shared account list is fetched from
        // the ancestor view's model, e.g. the path becomes DataContext.Счета.
        счёт[!ComboBox.ItemsSourceProperty] = ИзМодели("Счета");
        счёт[!ComboBox.SelectedItemProperty] = new Binding("Счёт") { Mode = BindingMode.TwoWay };
        счёт.ItemTemplate = new FuncDataTemplate<ПунктСправочника>((_, _) => ШаблонСчёта());
        сетка.Children.Add(счёт);

        var куда = new ComboBox { PlaceholderText = "куда" };
        Grid.SetColumn(куда, 2);
        куда.Classes.Add("поле");
        куда[!ComboBox.ItemsSourceProperty] = ИзМодели("Счета");
        куда[!ComboBox.SelectedItemProperty] = new Binding("Куда") { Mode = BindingMode.TwoWay };
        // куда and статья both sit in column 2; НуженКуда and НужнаСтатья decide which of them is
        // visible.
        куда[!Visual.IsVisibleProperty] = new Binding("НуженКуда");
        куда.ItemTemplate = new FuncDataTemplate<ПунктСправочника>((_, _) => ШаблонКуда());
        сетка.Children.Add(куда);

        var статья = new ComboBox { PlaceholderText = "статья" };
        Grid.SetColumn(статья, 2);
        статья.Classes.Add("поле");
        статья[!ComboBox.ItemsSourceProperty] = ИзМодели("Статьи");
        статья[!ComboBox.SelectedItemProperty] = new Binding("Статья") { Mode = BindingMode.TwoWay };
        статья[!Visual.IsVisibleProperty] = new Binding("НужнаСтатья");
        статья.ItemTemplate = new FuncDataTemplate<ПунктСправочника>((_, _) => ШаблонСтатьи());
        сетка.Children.Add(статья);

        var проект = new ComboBox();
        проект.Classes.Add("поле");
        проект.Classes.Add("место-проект");
        проект[!ComboBox.ItemsSourceProperty] = ИзМодели("Проекты");
        проект[!ComboBox.SelectedItemProperty] = new Binding("Проект") { Mode = BindingMode.TwoWay };
        // The project selector shows and hides with the same НужнаСтатья flag as the article
        // selector.
        проект[!Visual.IsVisibleProperty] = new Binding("НужнаСтатья");
        проект.ItemTemplate = new FuncDataTemplate<ПунктСправочника>((_, _) => ШаблонПроекта());
        сетка.Children.Add(проект);

        var сумма = new TextBox
        {
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"),
            PlaceholderText = "сумма или формула",
        };
        сумма.Classes.Add("поле");
        сумма.Classes.Add("место-сумма");
        // The text is stored as typed, whether a plain number or a formula built from question
        // names.
        сумма[!TextBox.TextProperty] = new Binding("Сумма") { Mode = BindingMode.TwoWay };
        ToolTip.SetTip(сумма, "Число или формула из имён вопросов");
        сетка.Children.Add(сумма);

        var кнопки = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        кнопки.Classes.Add("место-кнопки");

        // The up button reuses the down chevron and flips it vertically with scale(1,-1).
        var выше = МиниКнопка("Выше", Значки.УголокВниз);
        ((Control)выше.Content!).RenderTransform = TransformOperations.Parse("scale(1,-1)");
        выше.Click += СтрокуВыше;
        кнопки.Children.Add(выше);

        var ниже = МиниКнопка("Ниже", Значки.УголокВниз);
        ниже.Click += СтрокуНиже;
        кнопки.Children.Add(ниже);

        var убрать = МиниКнопка("Убрать строку", Значки.Крестик);
        убрать.Click += УбратьСтроку;
        кнопки.Children.Add(убрать);

        сетка.Children.Add(кнопки);

        var примечание = new TextBox
        {
            PlaceholderText = "примечание к записи — необязательно",
            FontSize = 12,
            Height = 28,
            MinHeight = 28,
        };
        примечание.Classes.Add("поле");
        примечание.Classes.Add("место-примечание");
        примечание[!TextBox.TextProperty] = new Binding("Примечание") { Mode = BindingMode.TwoWay };
        сетка.Children.Add(примечание);

        // The outer border is the root of the row.
        return внешняя;
    }

    /// <summary>
    /// Resolves путь against the DataContext of the nearest UserControl ancestor, not against the
    /// row item.
    /// </summary>
    private static Binding ИзМодели(string путь) =>
        new("DataContext." + путь)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        };

    private static Button МиниКнопка(string подсказка, object что)
    {
        var кнопка = new Button();
        кнопка.Classes.Add("мини");
        // A Binding with no path binds Tag to the button's own DataContext, which is the row item.
        кнопка[!Control.TagProperty] = new Binding();
        ToolTip.SetTip(кнопка, подсказка);

        // The icon is drawn at size 11, and its brush follows the ТекстТусклый resource.
        var значок = new Значок { Размер = 11, Что = что };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        кнопка.Content = значок;
        return кнопка;
    }
}
