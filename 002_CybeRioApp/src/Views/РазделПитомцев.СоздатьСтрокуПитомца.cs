/*
 * Builds the visual for one row of the pets list in code. The row is a Border holding a
 * two-column, two-row Grid: an icon tile on the left spans both rows, a name-and-kind header sits
 * on top, and an upcoming-event line sits below. Every text, visibility and state class comes from
 * a binding against the row's DataContext. The same tree therefore fits any item and follows that
 * item's property changes without being rebuilt.
 */
namespace CybeRio.App.Views
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using static global::CybeRio.App.ViewModels.Значки;

    public partial class РазделПитомцев : global::Avalonia.Controls.UserControl
    {
        private static Border СоздатьСтрокуПитомца()
        {
            var строка = new Border();
            строка.Classes.Add("строка");
            // BindClass switches the "архивная" class on and off as the item's Архивный value
            // changes, so styles can mark the row without recreating it.
            строка.BindClass("архивная", new Binding("Архивный"), null);

            // Column 0 is fixed at 34 px, wide enough for the 26 px tile, and column 1 takes the
            // rest. Both rows are Auto, so the second row takes no height when its only child is
            // hidden.
            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(34, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                },
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                    new RowDefinition(new GridLength(0, GridUnitType.Auto))
                }
            };
            строка.Child = сетка;

            var подложка = new Border
            {
                Width = 26,
                Height = 26,
                CornerRadius = new CornerRadius(7, 7, 7, 7),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetRowSpan(подложка, 2);
            // Binding to the resource observable, rather than reading the resource once, keeps the
            // tile background in step whenever the ФонГруппы resource resolved for this control
            // changes.
            подложка.Bind(Border.BackgroundProperty, подложка.GetResourceObservable("ФонГруппы"));
            сетка.Children.Add(подложка);

            var значок = new Значок
            {
                Размер = 15,
                Что = Рельса.Питомцы
            };
            // The icon brush follows the Акцент resource in the same live way as the tile
            // background.
            значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Акцент"));
            подложка.Child = значок;

            var заголовок = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            Grid.SetColumn(заголовок, 1);
            сетка.Children.Add(заголовок);

            // The name trims with an ellipsis instead of wrapping, so a long name cannot push the
            // kind word out of the one-line header.
            var имя = new TextBlock
            {
                FontSize = 13.5,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            имя.Bind(TextBlock.TextProperty, new Binding("ИмяКакМножественное"));
            заголовок.Children.Add(имя);

            var вид = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            вид.Bind(TextBlock.TextProperty, new Binding("ВидЛоукостСлово"));
            вид.Classes.Add("тускло");
            заголовок.Children.Add(вид);

            var когда = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetRow(когда, 1);
            Grid.SetColumn(когда, 1);
            когда.Bind(TextBlock.TextProperty, new Binding("ПредстоящееСобытие"));
            // When ЕстьПредстоящееСобытие is false the line is hidden, and the Auto second row
            // then collapses to nothing.
            когда.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПредстоящееСобытие"));
            когда.Classes.Add("когда");
            // The two state classes "скоро" and "пора" are bound independently to КогдаСкоро and
            // ПораСкоро. Both can be present at the same time.
            когда.BindClass("скоро", new Binding("КогдаСкоро"), null);
            когда.BindClass("пора", new Binding("ПораСкоро"), null);
            сетка.Children.Add(когда);

            return строка;
        }
    }
}
