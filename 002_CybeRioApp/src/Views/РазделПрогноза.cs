/*
 * Code-behind for the forecast section: it builds forecast table rows in code and routes taps,
 * selection changes and button clicks to the ПрогнозМодель held in DataContext. Each handler first
 * matches DataContext and the sender's Tag against the expected types and returns quietly on a
 * mismatch. Rows carry their own data item as Tag, which is how the tap handler finds the row. The
 * try-on handlers open dialogs asynchronously, and СделатьНастоящим deletes a try-on only after a
 * real operation or credit has been recorded.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;

namespace CybeRio.App.Views;

public partial class РазделПрогноза : UserControl
{
    public РазделПрогноза()
    {
        InitializeComponent();
        // Set after InitializeComponent, because the named МесяцыГода control exists only once the
        // markup has been loaded.
        МесяцыГода.ItemTemplate = ШаблонМесяца();
    }

    // Строка таблицы прогноза: название статьи с подписью и пять колонок сумм.
    private Control СоздатьСтрокуПрогноза()
    {
        var строка = new Border();
        строка.Classes.Add("строкаТаблицы");
        // Total rows (ЭтоИтог true) do not get the "живая" class, so they can be styled apart from
        // ordinary rows.
        строка.BindClass("живая", new Binding("!ЭтоИтог"), null);
        строка.Tapped += ВыбратьСтатью;
        // An empty Binding puts the row's whole data item into Tag, and ВыбратьСтатью reads it
        // back from there.
        строка.Bind(TagProperty, new Binding());

        // Column 0 takes the remaining width for the name, and columns 1–5 hold the five amounts
        // placed by the Ячейка calls below.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,130,190,120,120,130"),
            VerticalAlignment = VerticalAlignment.Center
        };
        строка.Child = сетка;

        var блокНазвания = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(блокНазвания, 0);
        сетка.Children.Add(блокНазвания);

        var название = new ТекстСПоиском { VerticalAlignment = VerticalAlignment.Center };
        название.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Название"));
        // The search text comes from the enclosing UserControl's DataContext, not from the row
        // item, so every row highlights the same query.
        название.Bind(ТекстСПоиском.ИскомоеProperty, new Binding("DataContext.ТекстПоиска")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        название.Bind(TextBlock.FontWeightProperty, new Binding("ЭтоИтог") { Converter = Жирность.Шрифта });
        блокНазвания.Children.Add(название);

        var подпись = new TextBlock
        {
            FontSize = 10.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        подпись.Classes.Add("тускло");
        подпись.Classes.Add("сумма");
        блокНазвания.Children.Add(подпись);

        // Each cell is added straight into сетка and also returned, so a caller can adjust it
        // further, as the details column does with its font size.
        TextBlock Ячейка(int колонка, string путь, bool жирная, bool тусклая)
        {
            var ячейка = new TextBlock();
            Grid.SetColumn(ячейка, колонка);
            ячейка.Bind(TextBlock.TextProperty, new Binding(путь));
            ячейка.Classes.Add("число");
            ячейка.Classes.Add("сумма");
            if (тусклая)
                ячейка.Classes.Add("тускло");
            if (жирная)
                ячейка.Bind(TextBlock.FontWeightProperty, new Binding("ЭтоИтог") { Converter = Жирность.Шрифта });
            сетка.Children.Add(ячейка);
            return ячейка;
        }

        Ячейка(1, "СуммаТекст", жирная: true, тусклая: false);
        Ячейка(2, "ДеталиТекст", жирная: false, тусклая: true).FontSize = 11.5;
        Ячейка(3, "ПрибавкаТекст", жирная: false, тусклая: false);
        Ячейка(4, "ЗаписиТекст", жирная: false, тусклая: true);
        Ячейка(5, "ОстатокТекст", жирная: true, тусклая: false);

        return строка;
    }

    private void ВыбратьСтатью(object? отправитель, TappedEventArgs ред)
    {
        // Taps on rows whose Tag is not a СтрокаПрогнозаПоказ fall through here and change nothing.
        if (DataContext is not ПрогнозМодель модель ||
            отправитель is not Control кнопка ||
            кнопка.Tag is not СтрокаПрогнозаПоказ строка)
        {
            return;
        }

        модель.Выбрать(строка);
    }

    // Статья «под лупу» из списка — после смены выбора: модель на разборе пересобирает этот список,
    // и выбор, отданный ей внутри записи в поле, поле не показало бы.
    private void ЛупаВыбрана(object? отправитель, SelectionChangedEventArgs аргументы)
    {
        // A cleared selection (null SelectedItem) or an item of another type matches no pattern
        // and is ignored.
        if (DataContext is ПрогнозМодель модель && отправитель is ComboBox { SelectedItem: СтрокаПрогнозаПоказ строка })
            Dispatcher.UIThread.Post(() => модель.ВыбраннаяДляЛупы = строка);
    }

    // Блок «Примерка»: кнопка вида открывает форму новой примерки, строка — правку, галку и удаление.
    private async void Примерить(object? отправитель, RoutedEventArgs e)
    {
        // Passing null instead of an id makes the dialog create a new try-on of the kind stored in
        // the button's Tag.
        if (DataContext is ПрогнозМодель модель && отправитель is Control { Tag: ВидПримерки вид })
            await ДиалогПримерки.Показать(модель, вид, null, TopLevel.GetTopLevel(this));
    }

    private async void ИзменитьПримерку(object? отправитель, RoutedEventArgs e)
    {
        // The row's own kind and id are passed, so the dialog edits that existing try-on.
        if (DataContext is ПрогнозМодель модель && отправитель is Control { Tag: СтрокаПримерки строка })
            await ДиалогПримерки.Показать(модель, строка.Вид, строка.Ид, TopLevel.GetTopLevel(this));
    }

    private void ГалкаПримерки(object? отправитель, RoutedEventArgs e)
    {
        // IsChecked == true turns an unset (null) check state into false.
        if (DataContext is ПрогнозМодель модель && отправитель is CheckBox { Tag: СтрокаПримерки строка } галка)
            модель.ВключитьПримерку(строка.Ид, галка.IsChecked == true);
    }

    // «Сделать настоящим…»: разовая трата или доход — в карточку ввода, кредит — в окно кредита; записали — примерка уходит.
    private async void СделатьНастоящим(object? отправитель, RoutedEventArgs e)
    {
        // Also returns when the model has no try-on with this id, or when the window's DataContext
        // is not a ГлавнаяМодель.
        if (DataContext is not ПрогнозМодель модель || отправитель is not Control { Tag: СтрокаПримерки строка }
            || модель.Примерку(строка.Ид) is not { } п || TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель главная)
            return;
        var д = new ДействияПримерки { знаков = модель.Знаков, модель = модель, п = п, раздел = this };
        // For a credit, a non-null result from the credit dialog counts as recorded; otherwise
        // ЕдиничныйДоход becomes a Доход and every other kind a Расход.
        bool записано = п.Вид == ВидПримерки.Кредит
            ? await ДиалогКредита.Показать(главная.СоздатьКонтекст, д.ЗаполнитьКредит) is not null
            : await д.ЗаписатьОперацию(п.Вид == ВидПримерки.ЕдиничныйДоход ? ВидОперации.Доход : ВидОперации.Расход, п.С, п.Сумма, п.Название);
        // When the dialog is cancelled or nothing is written, the try-on stays in the list.
        if (записано)
            д.Удалить();
    }

    private void УдалитьПримерку(object? отправитель, RoutedEventArgs e)
    {
        // Removal happens at once, with no confirmation step in this handler.
        if (DataContext is ПрогнозМодель модель && отправитель is Control { Tag: СтрокаПримерки строка })
            модель.УдалитьПримерку(строка.Ид);
    }
}
