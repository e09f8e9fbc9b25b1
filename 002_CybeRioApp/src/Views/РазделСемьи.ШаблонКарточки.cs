/*
 * Builds in code the visual card for one list item: a bordered plate with a face control on the
 * left and a column of name, summary, progress bar and due text on the right. The shared static
 * template creates a fresh card on each request, and all item-specific values come from bindings
 * resolved against the card's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views
{
    public partial class РазделСемьи : UserControl
    {
        /// <summary>
        /// Both template arguments are ignored; the bindings reach the item through the data
        /// context Avalonia gives the built control.
        /// </summary>
        internal static readonly FuncDataTemplate<object> ШаблонКарточки =
            new FuncDataTemplate<object>((_, _) => СоздатьКарточку());

        public РазделСемьи()
        {
            InitializeComponent();
        }

        private static Control СоздатьКарточку()
        {
            var плашка = new Border();
            плашка.Classes.Add("плашка");
            // The "архивная" class is present only while the bound Архивная value is true, so
            // styles can restyle the whole card.
            плашка.BindClass("архивная", new Binding("Архивная"), null);

            // The Auto column fits the face, and the star column takes the rest of the width,
            // which is what lets the name trim with an ellipsis.
            var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            плашка.Child = сетка;

            var лицо = new ЛицоЧеловека { Размер = 40 };
            Grid.SetColumn(лицо, 0);
            лицо.Bind(ЛицоЧеловека.ИмяProperty, new Binding("Имя"));
            лицо.Bind(ЛицоЧеловека.ЦветProperty, new Binding("Цвет"));
            лицо.Bind(ЛицоЧеловека.ЗначокProperty, new Binding("Значок"));
            лицо.Margin = new Thickness(0, 0, 10, 0);
            сетка.Children.Add(лицо);

            var столбец = new StackPanel { Spacing = 4 };
            Grid.SetColumn(столбец, 1);
            сетка.Children.Add(столбец);

            var имя = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            имя.Bind(TextBlock.TextProperty, new Binding("Имя"));
            столбец.Children.Add(имя);

            var сводка = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            сводка.Bind(TextBlock.TextProperty, new Binding("Сводка"));
            сводка.Classes.Add("тускло");
            сводка.Classes.Add("сумма");
            столбец.Children.Add(сводка);

            // With a range of 0 to 1, Доля is read as a fraction: 0.25 fills a quarter of the bar.
            var доля = new ProgressBar
            {
                Minimum = 0,
                Maximum = 1,
                Height = 6,
                MinHeight = 6,
                Margin = new Thickness(0, 2, 0, 2)
            };
            доля.Bind(ProgressBar.ValueProperty, new Binding("Доля"));
            столбец.Children.Add(доля);

            var срок = new TextBlock { TextWrapping = TextWrapping.Wrap };
            срок.Bind(TextBlock.TextProperty, new Binding("Срок"));
            // When ЕстьСрок is false the line is hidden and takes no space in the column.
            срок.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСрок"));
            срок.Classes.Add("когда");
            // The "пора" class toggles with the bound Пора value.
            срок.BindClass("пора", new Binding("Пора"), null);
            столбец.Children.Add(срок);

            return плашка;
        }
    }
}
