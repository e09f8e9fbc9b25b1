/*
 * Code-behind for the scripts section: it builds the list row and the question row in code and
 * routes their events to the ScriptsViewModel in DataContext. Each row binds to its own item's
 * properties: Название, Описание, Избранное and Фон for scripts; Переменная, Вопрос and
 * ПоУмолчанию for questions. Every handler first checks that DataContext is a ScriptsViewModel and
 * otherwise does nothing, so events raised before the view model is attached are ignored.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Scripting;

namespace CybeRio.App.Views;

/// <summary>Раздел «Сценарии»: список с поиском и избранным, правка вопросов сценария.</summary>
public partial class РазделСценариев : UserControl
{
    public РазделСценариев() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Runs on each text change of the search box and has the view model rebuild the filtered list.
    /// </summary>
    private void ОбновитьСписок(object? sender, TextChangedEventArgs e)
    {
        if (DataContext is ScriptsViewModel vm) vm.ОбновитьСписок();
    }

    private void Уведомления_Проверка(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ScriptsViewModel vm) return;
        // Only results whose Ложно flag is false are checked; either way the notification shows
        // the text that Проверить returns through its out parameter.
        if (ТестовоеУведомление.Проверить(vm.Результат.Where(f => !f.Ложно), out var текст))
            Уведомления.Показать("Проверка срабатывает", текст, Значки.Колокольчик);
        else
            Уведомления.Показать("Проверка не сработает", текст, Значки.Колокольчик);
    }

    // --- строка списка: название, пояснение и звезда избранного -----------

    internal Control СтрокаСценария()
    {
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        // The row background follows the item's Фон property, so the view model decides the
        // highlighting.
        сетка.Bind(Panel.BackgroundProperty, new Binding("Фон"));

        var подписи = new StackPanel();
        Grid.SetColumn(подписи, 0);
        сетка.Children.Add(подписи);

        var название = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        подписи.Children.Add(название);

        var пояснение = new TextBlock { FontSize = 10.5 };
        пояснение.Bind(TextBlock.TextProperty, new Binding("Описание"));
        пояснение.Classes.Add("тускло");
        подписи.Children.Add(пояснение);

        var звезда = new Button();
        Grid.SetColumn(звезда, 1);
        звезда.Classes.Add("звезда");
        // The "вкл" class is on exactly while Избранное is true, which lets styles change how the
        // star looks without code here.
        звезда.BindClass("вкл", new Binding("Избранное"), null);
        звезда.Click += Звезда;
        // A binding with no path makes Tag the row's own data item.
        звезда.Bind(TagProperty, new Binding());
        ToolTip.SetTip(звезда, "Избранное: сценарий появится в полосе быстрых действий реестра");
        var значок = new Значок { Размер = 13, Что = Значки.Звезда };
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("Акцент"));
        звезда.Content = значок;
        сетка.Children.Add(звезда);

        return сетка;
    }

    // --- строка вопроса: три поля и «×» для «убрать вопрос» ----------------

    internal Control СтрокаВопроса()
    {
        var сетка = new Grid { Margin = new Thickness(0, 2, 0, 2), ColumnSpacing = 6 };
        // The first and third columns share space equally with the middle one, but stop growing at
        // 160 and 260 pixels.
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 160 });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 260 });
        // A fixed 34-pixel column keeps the remove button the same width in every row.
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Pixel) });

        var моно = new FontFamily("Cascadia Mono, Consolas, monospace");

        var имя = new TextBox { FontFamily = моно };
        Grid.SetColumn(имя, 0);
        имя.Classes.Add("поле");
        // Two-way bindings write edits straight back to the question item, so no save step is
        // needed here.
        имя.Bind(TextBox.TextProperty, new Binding("Переменная", BindingMode.TwoWay));
        сетка.Children.Add(имя);

        var вопрос = new TextBox();
        Grid.SetColumn(вопрос, 1);
        вопрос.Classes.Add("поле");
        вопрос.Bind(TextBox.TextProperty, new Binding("Вопрос", BindingMode.TwoWay));
        сетка.Children.Add(вопрос);

        var поУмолчанию = new TextBox { FontFamily = моно };
        Grid.SetColumn(поУмолчанию, 2);
        поУмолчанию.Classes.Add("поле");
        поУмолчанию.Bind(TextBox.TextProperty, new Binding("ПоУмолчанию", BindingMode.TwoWay));
        сетка.Children.Add(поУмолчанию);

        var убрать = new Button { HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(убрать, 3);
        убрать.Classes.Add("мини");
        убрать.Click += УбратьВопрос;
        // Tag carries the question's variable name, the string УбратьВопрос passes to the view model.
        убрать.Bind(TagProperty, new Binding("Переменная"));
        ToolTip.SetTip(убрать, "Убрать вопрос");
        var крестик = new Значок { Размер = 11, Что = Значки.Крестик };
        крестик.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        убрать.Content = крестик;
        сетка.Children.Add(убрать);

        return сетка;
    }

    private void УбратьВопрос(object? sender, RoutedEventArgs e)
    {
        // If Tag is not a string, for example when the variable name is null, nothing is removed.
        if (DataContext is ScriptsViewModel vm && sender is Control c && c.Tag is string под)
            vm.УбратьВопросИзПоля(под);
    }

    private void Звезда(object? sender, RoutedEventArgs e)
    {
        // The toggle is handled entirely by the view model and takes no argument from the clicked
        // button.
        if (DataContext is ScriptsViewModel vm) vm.ИзменитьИзбранное();
    }
}
