/*
 * Builds in code the controls for this view: a stacked list panel, a meter row and a record row,
 * each bound by property name to its data context. The constructor loads the markup, and each
 * static factory returns a new control tree per call. Look comes from style classes and from
 * resources looked up at runtime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКвартиры : UserControl
{
    public РазделКвартиры() => AvaloniaXamlLoader.Load(this);

    private static Panel ПанельСписка()
    {
        var панель = new StackPanel();
        // Template priority keeps the 4-pixel gap as a default that a local value set later can
        // still override.
        панель.SetValue(StackPanel.SpacingProperty, 4d, BindingPriority.Template);
        return панель;
    }

    private static Control СтрокаСчётчика()
    {
        // The label column is a fixed 58 pixels wide, so the displays in stacked rows line up.
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("58,Auto") };

        var подпись = new TextBlock
        {
            FontSize = 11.5,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Название"),
        };
        подпись.Classes.Add("тускло");
        сетка.Children.Add(подпись);

        var табло = new ТаблоСчётчика
        {
            Height = 26,
            HorizontalAlignment = HorizontalAlignment.Left,
            [!ТаблоСчётчика.ЗначениеProperty] = new Binding("Значение"),
            [!ТаблоСчётчика.ЗнаковProperty] = new Binding("Знаков"),
        };
        Grid.SetColumn(табло, 1);
        сетка.Children.Add(табло);

        return сетка;
    }

    private static Control СтрокаЗаписи()
    {
        var строка = new Border();
        строка.Classes.Add("строка");
        // While Архивная is true, the row carries the "архивная" class.
        строка.BindClass("архивная", new Binding("Архивная"), null!);

        // The columns hold the icon, the name (which stretches) and the right-aligned figures. The
        // second row holds the note and the date.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("34,*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        строка.Child = сетка;

        var фонЗначка = new Border
        {
            Width = 26,
            Height = 26,
            CornerRadius = new CornerRadius(7),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // Spanning both rows centres the badge against the two text lines.
        Grid.SetRowSpan(фонЗначка, 2);
        // A resource observable follows resource changes instead of copying the value once.
        фонЗначка.Bind(Border.BackgroundProperty, фонЗначка.GetResourceObservable("ФонГруппы"));

        var значок = new Значок
        {
            Размер = 15,
            [!Значок.ЧтоProperty] = new Binding("Значок"),
        };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Акцент"));
        фонЗначка.Child = значок;
        сетка.Children.Add(фонЗначка);

        var название = new TextBlock
        {
            FontSize = 13.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("Название"),
        };
        Grid.SetColumn(название, 1);
        сетка.Children.Add(название);

        var сумма = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Сумма"),
        };
        сумма.Classes.Add("число");
        Grid.SetColumn(сумма, 2);
        сетка.Children.Add(сумма);

        var примечание = new TextBlock
        {
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("Примечание"),
            [!Visual.IsVisibleProperty] = new Binding("ЕстьПримечание"),
        };
        примечание.Classes.Add("внимание");
        // Adds the "минус" class while Минус is true, on top of the fixed "внимание" class.
        примечание.BindClass("минус", new Binding("Минус"), null!);
        Grid.SetRow(примечание, 1);
        Grid.SetColumn(примечание, 1);
        сетка.Children.Add(примечание);

        var дата = new TextBlock
        {
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!TextBlock.TextProperty] = new Binding("Дата"),
        };
        дата.Classes.Add("тускло");
        Grid.SetRow(дата, 1);
        Grid.SetColumn(дата, 2);
        сетка.Children.Add(дата);

        // The outer border is returned, so its style classes wrap the whole row.
        return строка;
    }
}
