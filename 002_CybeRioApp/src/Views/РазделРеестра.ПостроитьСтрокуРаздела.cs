/*
 * Builds one section row in code as a four-column grid whose controls get their values,
 * visibility, indentation and background by binding to property names on the row's data context.
 * The method only creates and wires controls and returns the grid. Later changes to the bound
 * object show up in the row. The expander button carries its data context in Tag for the
 * ПереключитьВетвьСтатьи click handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Одна строка раздела в дереве: раскрывалка (если у раздела есть подразделы), цветной
/// кружок или значок, признак архива, название раздела и количество записей.
/// </summary>
public partial class РазделРеестра : UserControl
{
    private Grid ПостроитьСтрокуРаздела()
    {
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto")
        };
        строка.Classes.Add("строкаПанели");
        строка.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        строка.Bind(Panel.BackgroundProperty, new Binding("Фон"));

        // Раскрывалка
        var ячейкаРаскрывалки = new Panel { Width = 18d };
        Grid.SetColumn(ячейкаРаскрывалки, 0);
        строка.Children.Add(ячейкаРаскрывалки);

        var раскрывалка = new Button();
        ячейкаРаскрывалки.Children.Add(раскрывалка);
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.Click += ПереключитьВетвьСтатьи;
        раскрывалка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПодразделы"));
        // A Binding with no path binds Tag to the whole data context, so the click handler can
        // tell from the sender which section was clicked.
        раскрывалка.Bind(Control.TagProperty, new Binding());

        var уголок = new Значок { Размер = 10d };
        раскрывалка.Content = уголок;
        // The brush follows the ТекстТусклый resource through an observable, so it updates if that
        // resource changes.
        уголок.Bind(Значок.КистьProperty, уголок.GetResourceObservable("ТекстТусклый"));
        // The converter turns the Раскрыт value into the glyph the chevron shows.
        уголок.Bind(Значок.ЧтоProperty, new Binding("Раскрыт") { Converter = ViewModels.Уголок.Значок });

        // Кружок или значок раздела
        var ячейкаЗначка = new Panel { Width = 22d };
        Grid.SetColumn(ячейкаЗначка, 1);
        строка.Children.Add(ячейкаЗначка);

        var кружок = new Border
        {
            Width = 9d,
            Height = 9d,
            CornerRadius = new CornerRadius(5d),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        ячейкаЗначка.Children.Add(кружок);
        кружок.Bind(Border.BackgroundProperty, new Binding("Цвет"));
        // The circle and the icon share one cell and colour; ПоказатьКружок and ПоказатьЗначок
        // decide which of them is visible.
        кружок.Bind(Visual.IsVisibleProperty, new Binding("ПоказатьКружок"));

        var значокРаздела = new Значок
        {
            Размер = 14d,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        ячейкаЗначка.Children.Add(значокРаздела);
        значокРаздела.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        значокРаздела.Bind(Значок.КистьProperty, new Binding("Цвет"));
        значокРаздела.Bind(Visual.IsVisibleProperty, new Binding("ПоказатьЗначок"));

        // Название
        var ячейкаНазвания = new DockPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(ячейкаНазвания, 2);
        строка.Children.Add(ячейкаНазвания);

        var значокАрхива = new Значок
        {
            Размер = 12d,
            Margin = new Thickness(0d, 0d, 5d, 0d),
            Что = ViewModels.Значки.Действия.Архив,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Docked left, the archive icon comes before the name, which as the last child fills the
        // rest of the DockPanel.
        DockPanel.SetDock(значокАрхива, Dock.Left);
        ячейкаНазвания.Children.Add(значокАрхива);
        значокАрхива.Bind(Значок.КистьProperty, значокАрхива.GetResourceObservable("ТекстТусклый"));
        значокАрхива.Bind(Visual.IsVisibleProperty, new Binding("Архивный"));

        var название = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        ячейкаНазвания.Children.Add(название);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        // BindClass adds the тускло class while Архивный is true and removes it otherwise; null is
        // passed as the anchor.
        название.BindClass("тускло", new Binding("Архивный"), null);

        // Количество записей
        var количество = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10d, 0d, 12d, 0d),
            FontSize = 12d
        };
        Grid.SetColumn(количество, 3);
        строка.Children.Add(количество);
        количество.Bind(TextBlock.TextProperty, new Binding("Количество"));
        количество.Classes.Add("тускло");
        // The count is visible only while ЕстьРеестр is true.
        количество.Bind(Visual.IsVisibleProperty, new Binding("ЕстьРеестр"));

        return строка;
    }
}
