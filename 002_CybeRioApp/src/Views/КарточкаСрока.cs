/*
 * Builds the term card form in code, without markup. Every control binds by property name to the
 * DataContext, so the view keeps no state of its own. Selections and the date write back through
 * TwoWay bindings, and the text fields come from the РазделСроков.Поле helper.
 * РазделСроков.ПодписанноеПоле puts a caption on each field.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Форма карточки срока (DataContext — <see cref="ViewModels.КарточкаСрока"/>): название, вид, чей,
/// до какого числа, повтор, пробег (у машины), за сколько дней напомнить, примечание и беда.
/// Статья срока здесь не правится: выбор остаётся тем, что записан.
/// </summary>
public sealed class КарточкаСрока : UserControl
{
    public КарточкаСрока()
    {
        // Local helper for a ComboBox that takes its items from one bound property and writes the
        // chosen item back, two-way, to another. Each entry shows its Название property, so every
        // list bound through it needs items that have that property.
        static ComboBox Список(string список, string выбор) => new()
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding(список),
            [!ComboBox.SelectedItemProperty] = new Binding(выбор) { Mode = BindingMode.TwoWay },
            ItemTemplate = new FuncDataTemplate<object>((п, _) => new TextBlock { [!TextBlock.TextProperty] = new Binding("Название") }),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
        };
        // The column spec "*,6,120" lets the number field stretch in column 0, leaves a 6-pixel
        // gap in column 1 and gives the unit picker a fixed 120 pixels in column 2.
        var повтор = new Grid { ColumnDefinitions = new ColumnDefinitions("*,6,120") };
        повтор.Children.Add(РазделСроков.Поле(nameof(ViewModels.КарточкаСрока.КаждыеМесяцев)));
        // This binds SelectedIndex, not the item, so ЕдиницаПовтора holds a position in
        // ЕдиницыПовтора: a value of 1 selects the second unit in that list.
        var единица = new ComboBox
        {
            ItemsSource = ViewModels.КарточкаСрока.ЕдиницыПовтора,
            [!ComboBox.SelectedIndexProperty] = new Binding(nameof(ViewModels.КарточкаСрока.ЕдиницаПовтора)) { Mode = BindingMode.TwoWay },
        };
        Grid.SetColumn(единица, 2);
        повтор.Children.Add(единица);
        // Both mileage fields show only while ЕстьМашина is true. When hidden, they stay bound to
        // their properties.
        var пробег = new StackPanel
        {
            Spacing = 6,
            [!IsVisibleProperty] = new Binding(nameof(ViewModels.КарточкаСрока.ЕстьМашина)),
            Children =
            {
                РазделСроков.ПодписанноеПоле("Повтор по пробегу, км", РазделСроков.Поле(nameof(ViewModels.КарточкаСрока.КаждыеКм))),
                РазделСроков.ПодписанноеПоле("Пора на пробеге, км", РазделСроков.Поле(nameof(ViewModels.КарточкаСрока.СледующийКм))),
            },
        };
        // The order of the children is the top-down order of the form. The red error text at the
        // end is visible only while ЕстьБеда is true.
        Content = new StackPanel
        {
            Spacing = 6,
            MinWidth = 460,
            Children =
            {
                РазделСроков.ПодписанноеПоле("Название", РазделСроков.Поле(nameof(ViewModels.КарточкаСрока.Название))),
                РазделСроков.ПодписанноеПоле("Вид", Список(nameof(ViewModels.КарточкаСрока.Виды), nameof(ViewModels.КарточкаСрока.ВидВыбор))),
                РазделСроков.ПодписанноеПоле("Чей", Список(nameof(ViewModels.КарточкаСрока.Машины), nameof(ViewModels.КарточкаСрока.МашинаВыбор))),
                РазделСроков.ПодписанноеПоле("Действует до", new CalendarDatePicker
                {
                    [!CalendarDatePicker.SelectedDateProperty] = new Binding(nameof(ViewModels.КарточкаСрока.ДействуетДо)) { Mode = BindingMode.TwoWay },
                }),
                РазделСроков.ПодписанноеПоле("Повторять каждые", повтор),
                пробег,
                РазделСроков.ПодписанноеПоле("Напоминать за, дней", РазделСроков.Поле(nameof(ViewModels.КарточкаСрока.ЗаДней))),
                РазделСроков.ПодписанноеПоле("Примечание", РазделСроков.Поле(nameof(ViewModels.КарточкаСрока.Примечание))),
                new TextBlock
                {
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    Foreground = Avalonia.Media.Brushes.IndianRed,
                    [!TextBlock.TextProperty] = new Binding(nameof(ViewModels.КарточкаСрока.Беда)),
                    [!IsVisibleProperty] = new Binding(nameof(ViewModels.КарточкаСрока.ЕстьБеда)),
                },
            },
        };
    }
}
