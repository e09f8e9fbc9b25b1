/*
 * Code-behind for the scenarios section. Item templates are built in code, and a converter stops
 * empty selections from being written back. The posting button asks the view model for a posting
 * context, shows the dialog and refreshes afterwards. The constructor puts the title template into
 * Resources before InitializeComponent, so the key already exists when the XAML loads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделСценариев : UserControl
{
    /// <summary>
    /// Each template ignores its arguments and returns a TextBlock bound by path to the shown item,
    /// here its "Имя" property.
    /// </summary>
    private static readonly IDataTemplate ШаблонИмени = new FuncDataTemplate<object>((_, _) => Текст("Имя"));

    private static readonly IDataTemplate ШаблонНазвания = new FuncDataTemplate<object>((_, _) => Текст("Название"));

    /// <summary>
    /// Builds a fresh three-column operation row for every item the list displays.
    /// </summary>
    private static readonly IDataTemplate ШаблонСтроки = new FuncDataTemplate<object>((_, _) => СтрокаОперации());

    /// <summary>
    /// Выбор счёта, статьи или проекта в строке: пустое назад в строку не пишется. Строка, которую
    /// переставили выше или ниже, уходит из дерева, теряет список пунктов и сбрасывает выбор —
    /// это не правка пользователя.
    /// </summary>
    public static IValueConverter БезПустого { get; } = new ПреобразовательВыбора();

    private sealed class ПреобразовательВыбора : IValueConverter
    {
        /// <summary>
        /// Values pass from the source to the view unchanged.
        /// </summary>
        public object? Convert(object? значение, System.Type тип, object? параметр, System.Globalization.CultureInfo культура) => значение;

        /// <summary>
        /// A null coming from the view becomes DoNothing, so the source property keeps its previous
        /// selection instead of being cleared.
        /// </summary>
        public object? ConvertBack(object? значение, System.Type тип, object? параметр, System.Globalization.CultureInfo культура) =>
            значение ?? BindingOperations.DoNothing;
    }

    public РазделСценариев()
    {
        // Списки вида, счёта, статьи и проекта в строках сценария показывают пункты этим шаблоном.
        Resources["ШаблонНазвания"] = ШаблонНазвания;
        InitializeComponent();
    }

    /// <summary>Провести открытый сценарий через диалог; после проведения встать на проведённый сценарий, перечитать запуски и ленту.</summary>
    private async void Провести(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Stops quietly when the data context is not the scenarios model or when НачатьПроведение
        // returns null.
        if (DataContext is not ViewModels.СценарииМодель модель || модель.НачатьПроведение() is not { } к)
        {
            return;
        }

        // Only a true result from the dialog triggers a refresh; otherwise nothing is reread.
        if (await ДиалогПроведения.Показать(к))
        {
            // Rereading with РедактируемыйИд keeps the selection on the posted scenario; the
            // optional callback lets the owner reload the feed.
            модель.Перечитать(модель.РедактируемыйИд);
            модель.ПослеПроведения?.Invoke();
        }
    }

    private static TextBlock Текст(string путь)
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding(путь));
        return текст;
    }

    private static Grid СтрокаОперации()
    {
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("80,*,160"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var дата = Текст("Дата");
        Grid.SetColumn(дата, 0);
        дата.FontSize = 12;
        дата.Classes.Add("тускло");
        дата.VerticalAlignment = VerticalAlignment.Center;
        строка.Children.Add(дата);

        var середина = new StackPanel();
        Grid.SetColumn(середина, 1);
        строка.Children.Add(середина);

        var описание = Текст("Описание");
        описание.FontSize = 12.5;
        описание.TextTrimming = TextTrimming.CharacterEllipsis;
        середина.Children.Add(описание);

        var ошибка = Текст("Ошибка");
        ошибка.FontSize = 11;
        // Foreground follows the "Минус" resource through an observable, so it updates if that
        // resource changes.
        ошибка.Bind(TextBlock.ForegroundProperty, ошибка.GetResourceObservable("Минус"));
        // The "!" negates Корректно, so the error text shows only for rows that are not correct.
        ошибка.Bind(Visual.IsVisibleProperty, new Binding("!Корректно"));
        ошибка.TextWrapping = TextWrapping.Wrap;
        середина.Children.Add(ошибка);

        var сумма = Текст("Сумма");
        Grid.SetColumn(сумма, 2);
        // A monospace font with fallbacks gives digits equal width, which keeps the right-aligned
        // amounts lined up.
        сумма.FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace");
        сумма.FontSize = 12.5;
        сумма.HorizontalAlignment = HorizontalAlignment.Right;
        сумма.VerticalAlignment = VerticalAlignment.Center;
        строка.Children.Add(сумма);

        return строка;
    }
}
