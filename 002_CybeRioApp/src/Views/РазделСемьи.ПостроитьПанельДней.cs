/*
 * Builds, in code, the controls for one view: a horizontal wrapping panel for days, a button for
 * one day and a three-column row for a sum. The button and the row take their text, style classes,
 * tooltip and clickability from bindings to whatever item becomes their data context, so each
 * serves as a per-item template.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views
{
    public partial class РазделСемьи : UserControl
    {
        private static Control ПостроитьПанельДней()
        {
            var панель = new WrapPanel();
            панель.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return панель;
        }

        private Control ПостроитьКнопкуДня()
        {
            var кнопка = new Button();
            кнопка.Classes.Add("день");
            // Each BindClass adds the class while the bound value is true and removes it
            // otherwise, so styles can mark a day by its state.
            кнопка.BindClass("был", new Binding("Был"), null);
            кнопка.BindClass("пропуск", new Binding("Пропуск"), null);
            кнопка.BindClass("сам", new Binding("Сам"), null);
            кнопка.BindClass("впереди", new Binding("Впереди"), null);
            кнопка.Bind(ContentControl.ContentProperty, new Binding("Подпись"));
            // An empty-path binding puts the whole bound item into Tag.
            кнопка.Bind(Control.TagProperty, new Binding());
            кнопка.Click += ДеньЩелчок;
            кнопка.Bind(InputElement.IsHitTestVisibleProperty, new Binding("Доступен"));
            кнопка.Bind(ToolTip.TipProperty, new Binding("Подсказка"));
            return кнопка;
        }

        private static Control ПостроитьСтрокуСуммы()
        {
            // The name column takes whatever width is left: in a 300-wide row with a 60-wide sum,
            // it gets 198 and is trimmed with an ellipsis beyond that.
            var строка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,42"),
                Margin = new Thickness(0, 1, 0, 1)
            };

            var название = new TextBlock
            {
                FontSize = 12.5,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            название.Bind(TextBlock.TextProperty, new Binding("Название"));
            строка.Children.Add(название);

            var сумма = new TextBlock();
            Grid.SetColumn(сумма, 1);
            сумма.Classes.Add("число");
            сумма.Classes.Add("сумма");
            сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
            строка.Children.Add(сумма);

            var доля = new TextBlock();
            Grid.SetColumn(доля, 2);
            доля.Classes.Add("число");
            доля.Classes.Add("тускло");
            доля.Bind(TextBlock.TextProperty, new Binding("Доля"));
            строка.Children.Add(доля);

            return строка;
        }
    }
}
