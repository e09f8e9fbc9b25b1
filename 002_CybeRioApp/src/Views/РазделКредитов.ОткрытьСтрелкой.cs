/*
 * Builds the credits section's payment-schedule rows in code rather than in markup. Each row binds
 * its cells to properties of whatever item becomes its data context. The arrow in the last column
 * does not call the row's data. Its click goes to the section's own view model and runs that view
 * model's open-payment command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.Models;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел «Кредиты»: сводка по активным кредитам, таблица ближайших платежей и плановый
/// график выбранного кредита. Данные — <see cref="КредитыВью"/>.
/// </summary>
public partial class РазделКредитов : UserControl
{
    public РазделКредитов()
    {
        // Loads the section's markup, so it must run before anything uses the controls declared
        // there.
        InitializeComponent();
    }

    /// <summary>Открывает карточку операции заявленного платежа по кредиту.</summary>
    private void ОткрытьСтрелкой(object? sender, RoutedEventArgs e)
    {
        // Uses the section's DataContext, not the clicked row's, and passes a null parameter. The
        // row's data therefore never reaches the command. Checking CanExecute first means a
        // disabled command is silently skipped instead of executed.
        if (DataContext is КредитыВью vm && vm.ОткрытьЗаявленныйПлатежСтрелкой.CanExecute(null))
            vm.ОткрытьЗаявленныйПлатежСтрелкой.Execute(null);
    }

    /// <summary>Строка графика платежей: номер, дата, суммы, остаток, статус и переход к записи платежа.</summary>
    private Control СоздатьСтрокуПлатежа()
    {
        var строка = new Border();
        строка.Classes.Add("строка");
        // The row gains the "служебная" class while the bound Служебная value is true and loses it
        // when false.
        строка.BindClass("служебная", new Binding("Служебная"), null);
        строка.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        // Fixed widths: 44 px for the number, 100 px for the date, 158 px for status and 28 px for
        // the arrow. The four star columns (2–5) split the remaining width equally among payment,
        // principal, interest and balance.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(44, GridUnitType.Pixel),
                new ColumnDefinition(100, GridUnitType.Pixel),
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(158, GridUnitType.Pixel),
                new ColumnDefinition(28, GridUnitType.Pixel),
            }
        };
        строка.Child = сетка;

        var номер = new TextBlock { FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(номер, 0);
        номер.Bind(TextBlock.TextProperty, new Binding("Номер"));
        номер.Classes.Add("тускло");
        сетка.Children.Add(номер);

        var дата = new TextBlock { FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(дата, 1);
        дата.Bind(TextBlock.TextProperty, new Binding("Дата"));
        сетка.Children.Add(дата);

        // Local factory for the three amount cells. Each is shown only while ОбычнаяСтрока is
        // true.
        TextBlock Сумма(int колонка, string путь)
        {
            var текст = new TextBlock();
            Grid.SetColumn(текст, колонка);
            текст.Bind(TextBlock.TextProperty, new Binding(путь));
            текст.Classes.Add("сумма");
            текст.Classes.Add("число");
            текст.Bind(Visual.IsVisibleProperty, new Binding("ОбычнаяСтрока"));
            return текст;
        }

        сетка.Children.Add(Сумма(2, "Платёж"));
        сетка.Children.Add(Сумма(3, "ОсновнойДолг"));
        сетка.Children.Add(Сумма(4, "Проценты"));

        var пояснение = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // Spans columns 2–4, the same cells as the three amounts, so a service row shows this text
        // where an ordinary row shows sums.
        Grid.SetColumn(пояснение, 2);
        Grid.SetColumnSpan(пояснение, 3);
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.Classes.Add("тускло");
        пояснение.Classes.Add("сумма");
        пояснение.Bind(Visual.IsVisibleProperty, new Binding("Служебная"));
        сетка.Children.Add(пояснение);

        // The balance has no visibility binding and appears on every row type.
        var остаток = new TextBlock();
        Grid.SetColumn(остаток, 5);
        остаток.Bind(TextBlock.TextProperty, new Binding("Остаток"));
        остаток.Classes.Add("сумма");
        остаток.Classes.Add("число");
        сетка.Children.Add(остаток);

        var капсула = new Border();
        Grid.SetColumn(капсула, 6);
        капсула.Classes.Add("капсула");
        // Each status flag toggles its own class independently, so several can be set at once if
        // the data says so.
        капсула.BindClass("оплачен", new Binding("Оплачен"), null);
        капсула.BindClass("просрочен", new Binding("Просрочен"), null);
        капсула.BindClass("следующий", new Binding("Следующий"), null);
        var статус = new TextBlock();
        статус.Bind(TextBlock.TextProperty, new Binding("Статус"));
        капсула.Child = статус;
        сетка.Children.Add(капсула);

        var переход = new Panel();
        Grid.SetColumn(переход, 7);
        // The whole arrow cell collapses when МожноОткрыть is false, leaving the 28 px column
        // empty.
        переход.Bind(Visual.IsVisibleProperty, new Binding("МожноОткрыть"));
        var стрелка = new КнопкаПерехода();
        // Listening on both Direct and Bubble catches the click whether it is raised directly on
        // the button or bubbles up from inside it.
        стрелка.AddHandler(КнопкаПерехода.ClickEvent, ОткрытьСтрелкой, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        ToolTip.SetTip(стрелка, "Открыть запись платежа");
        переход.Children.Add(стрелка);
        сетка.Children.Add(переход);

        return строка;
    }
}
