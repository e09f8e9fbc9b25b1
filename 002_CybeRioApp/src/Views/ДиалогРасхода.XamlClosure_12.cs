/*
 * Builds, in code, the visual tree for one part row of the expense dialog and returns it as a
 * bordered grid. The row's own data context supplies most bindings, while the `СДиалога` helper
 * reaches up to the enclosing `UserControl` for dialog-wide settings such as digit counts and
 * which columns are visible. Click, selection and focus events from every row go to handlers on
 * the single `ДиалогРасхода` instance taken from the root object provider, and each button's `Tag`
 * carries the row item so those handlers can tell which part fired them. Row 1 holds both a
 * collapsed summary and the expanded details, and visibility bindings pick which one shows.
 */
#pragma warning disable CS0105
using System;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;

namespace CybeRio.App.Views
{
    public partial class ДиалогРасхода : UserControl
    {
        private partial class XamlClosure_12
        {
            /// <summary>
            /// Called with a service provider that must offer an `IRootObjectProvider` whose root
            /// is a `ДиалогРасхода`; otherwise the cast on the next lines throws. The same provider
            /// is passed on to `Build_3` for the unit combo's items.
            /// </summary>
            public static object Build_2(IServiceProvider serviceProvider)
            {
                var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
                // The dialog instance is captured once, and every row built here attaches its
                // handlers to this one object.
                var диалог = (ДиалогРасхода)rootProvider.RootObject;

                // Plain `Binding` paths resolve against the row item; this helper instead finds
                // the nearest `UserControl` ancestor and reads a property of its `DataContext`.
                // For example, `СДиалога("ЗнаковЦены")` becomes the path `DataContext.ЗнаковЦены`
                // on that ancestor.
                Binding СДиалога(string путь) => new Binding("DataContext." + путь)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                };

                // Only the bottom edge is drawn, one pixel thick, so stacked rows are separated by
                // a single line.
                var рамка = new Border
                {
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(0, 0, 0, 6),
                    Margin = new Thickness(0, 0, 0, 4)
                };
                // Bound through a resource observable rather than set once, so the line colour
                // follows later changes to the `Черта` resource.
                рамка.Bind(Border.BorderBrushProperty, рамка.GetResourceObservable("Черта"));

                // Nine columns: the star column 0 holds the item picker, column 2 is the 120-wide
                // sum, columns 4, 6 and 8 are the three 30-wide buttons, and the odd columns are
                // gaps. Full-width children below therefore use `ColumnSpan` 9.
                var сетка = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,8,120,4,30,4,30,4,30"),
                    RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
                };
                рамка.Child = сетка;

                var выборСтатьи = new ПолеВыбора();
                Grid.SetColumn(выборСтатьи, 0);
                // The picker gets the row's `ВыборСтатьи` object as its own data context, so its
                // inner bindings work on that object rather than on the row.
                выборСтатьи.Bind(StyledElement.DataContextProperty, new Binding("ВыборСтатьи"));
                ПереходСтрелкой.SetВЦену(выборСтатьи, true);
                сетка.Children.Add(выборСтатьи);

                // The sum box takes its text, preselection flag and per-row data from the row
                // item, but its digit count from the dialog.
                var сумма = new TextBox
                {
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    PlaceholderText = "сумма"
                };
                Grid.SetColumn(сумма, 2);
                // Two-way, so edits write back into the row's `Сумма` and changes made in code
                // show up here.
                сумма.Bind(TextBox.TextProperty, new Binding("Сумма") { Mode = BindingMode.TwoWay });
                сумма.Bind(Layoutable.HeightProperty, сумма.GetResourceObservable("ВысотаСтрокиЧасти"));
                // The mask and the Enter handling on the sum both read the same dialog-level
                // `ЗнаковСуммы`, which keeps the digits allowed while typing and after evaluation
                // in step.
                сумма.Bind(МаскаДенег.ЗнаковProperty, СДиалога("ЗнаковСуммы"));
                НоваяСтрокаПоEnter.SetСуммаСтроки(сумма, true);
                // Unlike the click-selection flag set just below, this one is bound per row to
                // `ВыделитьСразу`.
                сумма.Bind(ВыделениеПриОткрытии.ЕслиProperty, new Binding("ВыделитьСразу"));
                ВыделениеПоЩелчку.SetЕсли(сумма, true);
                СчётПоEnter.SetВключён(сумма, true);
                сумма.Bind(СчётПоEnter.ЗнаковProperty, СДиалога("ЗнаковСуммы"));
                сетка.Children.Add(сумма);

                // The `≈` button and the summary strip in row 1 both call
                // `ПереключитьКоличествоЧасти`, so either one expands or collapses the details.
                var кнопкаПодробностей = new Button
                {
                    Content = "≈",
                    Width = 30,
                    Padding = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(кнопкаПодробностей, 4);
                кнопкаПодробностей.Bind(Layoutable.HeightProperty, кнопкаПодробностей.GetResourceObservable("ВысотаСтрокиЧасти"));
                кнопкаПодробностей.Click += диалог.ПереключитьКоличествоЧасти;
                // An empty `Binding` sets `Tag` to the whole row item, so the sender of a click
                // carries the part it belongs to.
                кнопкаПодробностей.Bind(Control.TagProperty, new Binding());
                ToolTip.SetTip(кнопкаПодробностей, "Подробности строки: количество и мера — цена за единицу посчитается сама — и свой комментарий");
                сетка.Children.Add(кнопкаПодробностей);

                var кнопкаОстатка = new Button
                {
                    Content = "=",
                    Width = 30,
                    Padding = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(кнопкаОстатка, 6);
                кнопкаОстатка.Bind(Layoutable.HeightProperty, кнопкаОстатка.GetResourceObservable("ВысотаСтрокиЧасти"));
                // `ОтдатьОстаток` is a dialog-level handler; the row it applies to is reachable
                // only through the sender's `Tag` set just below.
                кнопкаОстатка.Click += диалог.ОтдатьОстаток;
                кнопкаОстатка.Bind(Control.TagProperty, new Binding());
                ToolTip.SetTip(кнопкаОстатка, "Отдать этой части всё, что осталось распределить");
                сетка.Children.Add(кнопкаОстатка);

                var кнопкаУбрать = new Button
                {
                    Width = 30,
                    Padding = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(кнопкаУбрать, 8);
                кнопкаУбрать.Bind(Layoutable.HeightProperty, кнопкаУбрать.GetResourceObservable("ВысотаСтрокиЧасти"));
                кнопкаУбрать.Click += диалог.УбратьЧасть;
                кнопкаУбрать.Bind(Control.TagProperty, new Binding());
                ToolTip.SetTip(кнопкаУбрать, "Убрать часть");
                // The remove button shows a 12-pixel cross icon instead of text; its brush comes
                // from the `ТекстТусклый` resource and follows changes to it.
                var крестик = new Значок
                {
                    Размер = 12,
                    Что = Значки.Крестик
                };
                крестик.Bind(Значок.КистьProperty, крестик.GetResourceObservable("ТекстТусклый"));
                кнопкаУбрать.Content = крестик;
                сетка.Children.Add(кнопкаУбрать);

                // The summary and the details panel further down share row 1 and all nine columns.
                // `СводкаВидна` and `Раскрыта` decide which one is visible.
                var сводка = new Button();
                Grid.SetRow(сводка, 1);
                Grid.SetColumn(сводка, 0);
                Grid.SetColumnSpan(сводка, 9);
                сводка.Classes.Add("сводка");
                сводка.Bind(Visual.IsVisibleProperty, new Binding("СводкаВидна"));
                сводка.Click += диалог.ПереключитьКоличествоЧасти;
                сводка.Bind(Control.TagProperty, new Binding());
                ToolTip.SetTip(сводка, "Подробности строки: количество, мера, цена и комментарий — щелчок раскрывает");
                // Long summaries are cut with an ellipsis instead of wrapping, which keeps the
                // collapsed row one line high.
                var текстСводки = new TextBlock
                {
                    FontSize = 11.5,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                текстСводки.Bind(TextBlock.TextProperty, new Binding("Сводка"));
                текстСводки.Classes.Add("тускло");
                сводка.Content = текстСводки;
                сетка.Children.Add(сводка);

                // Expanded details stack three to four lines: the price line, the goods line, the
                // unit hint and the conversion line.
                var подробности = new StackPanel
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    Spacing = 3
                };
                Grid.SetRow(подробности, 1);
                Grid.SetColumn(подробности, 0);
                Grid.SetColumnSpan(подробности, 9);
                подробности.Bind(Visual.IsVisibleProperty, new Binding("Раскрыта"));

                // Inner columns: price 96, a 16-wide `×` sign, quantity 96, the unit combo in the
                // star column, and discount 86, with the gap columns between them.
                var строкаЦены = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("96,4,16,4,96,8,*,8,86")
                };

                var цена = new TextBox
                {
                    Height = 30,
                    MinHeight = 30,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    FontSize = 12,
                    PlaceholderText = "цена"
                };
                ПереходСтрелкой.SetВКомментарий(цена, true);
                Grid.SetColumn(цена, 0);
                // The price and the quantity are both two-way bindings on the row, so the row item
                // receives each value as it is entered.
                цена.Bind(TextBox.TextProperty, new Binding("Цена") { Mode = BindingMode.TwoWay });
                ВыделениеПоЩелчку.SetЕсли(цена, true);
                СчётПоEnter.SetВключён(цена, true);
                // Price digits come from the dialog's `ЗнаковЦены`, separate from the sum's
                // setting; as the tooltip says, a rate can go finer than kopecks, for example
                // 13,353.
                цена.Bind(СчётПоEnter.ЗнаковProperty, СДиалога("ЗнаковЦены"));
                цена.Bind(МаскаДенег.ЗнаковProperty, СДиалога("ЗнаковЦены"));
                // Price and the `×` sign are hidden or shown together for the whole dialog through
                // `ЦенаВидна`, while quantity stays visible.
                цена.Bind(Visual.IsVisibleProperty, СДиалога("ЦенаВидна"));
                ToolTip.SetTip(цена, "Цена за единицу: наберите её и количество — сумма строки посчитается сама. Тариф можно набрать точнее копейки: 13,353 за куб");
                строкаЦены.Children.Add(цена);

                var знакУмножения = new TextBlock
                {
                    Text = "×",
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(знакУмножения, 2);
                знакУмножения.Classes.Add("тускло");
                знакУмножения.Bind(Visual.IsVisibleProperty, СДиалога("ЦенаВидна"));
                строкаЦены.Children.Add(знакУмножения);

                var сколько = new TextBox
                {
                    Height = 30,
                    MinHeight = 30,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    FontSize = 12,
                    PlaceholderText = "сколько"
                };
                ПереходСтрелкой.SetВКомментарий(сколько, true);
                Grid.SetColumn(сколько, 4);
                сколько.Bind(TextBox.TextProperty, new Binding("Количество") { Mode = BindingMode.TwoWay });
                ВыделениеПоЩелчку.SetЕсли(сколько, true);
                СчётПоEnter.SetВключён(сколько, true);
                // Unlike the price and sum, the quantity's digit count comes from the row item's
                // `ЗнаковКоличества`, so it can differ from row to row.
                сколько.Bind(СчётПоEnter.ЗнаковProperty, new Binding("ЗнаковКоличества"));
                строкаЦены.Children.Add(сколько);

                // Each item gets a new control from `Build_3`. The `пункт` argument is not used
                // there, so the item reaches that control only as its data context.
                var мера = new ComboBox
                {
                    Height = 30,
                    MinHeight = 30,
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    PlaceholderText = "мера",
                    ItemTemplate = new FuncDataTemplate<ПунктМеры>((пункт, scope) => (Control)Build_3(serviceProvider))
                };
                Grid.SetColumn(мера, 6);
                ПоискНабором.SetВключён(мера, true);
                мера.Bind(ItemsControl.ItemsSourceProperty, new Binding("Меры"));
                // The selected unit is written two-way into `Мера`, and `МераВыбрана` on the
                // dialog is also raised on each selection change.
                мера.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Мера") { Mode = BindingMode.TwoWay });
                мера.SelectionChanged += диалог.МераВыбрана;
                строкаЦены.Children.Add(мера);

                var скидка = new TextBox
                {
                    Height = 30,
                    MinHeight = 30,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    FontSize = 12,
                    PlaceholderText = "скидка"
                };
                ПереходСтрелкой.SetВКомментарий(скидка, true);
                Grid.SetColumn(скидка, 8);
                скидка.Bind(TextBox.TextProperty, new Binding("Скидка") { Mode = BindingMode.TwoWay });
                ВыделениеПоЩелчку.SetЕсли(скидка, true);
                ToolTip.SetTip(скидка, "Скидка в процентах — справочно, сумма строки уже с ней");
                var процент = new TextBlock
                {
                    Text = "%",
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                процент.Classes.Add("тускло");
                // The `%` label sits inside the text box on the right, with an 8-pixel right
                // margin.
                скидка.InnerRightContent = процент;
                // The discount box shows when the dialog shows discounts or when this row already
                // has one. For example, with `СкидкиВидны` false and `СкидкаЕсть` true, `Or` still
                // makes it visible.
                скидка.Bind(Visual.IsVisibleProperty, new MultiBinding
                {
                    Converter = BoolConverters.Or,
                    Bindings = { СДиалога("СкидкиВидны"), new Binding("СкидкаЕсть") }
                });
                строкаЦены.Children.Add(скидка);
                подробности.Children.Add(строкаЦены);

                var строкаТовара = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,8,*")
                };
                // The whole goods line, label and picker, hides together through the row's
                // `ТоварВиден`.
                строкаТовара.Bind(Visual.IsVisibleProperty, new Binding("ТоварВиден"));
                var подписьТовара = new TextBlock
                {
                    Text = "Товар",
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(подписьТовара, 0);
                подписьТовара.Classes.Add("тускло");
                строкаТовара.Children.Add(подписьТовара);
                var выборТовара = new ПолеВыбора();
                Grid.SetColumn(выборТовара, 2);
                выборТовара.Bind(StyledElement.DataContextProperty, new Binding("ВыборТовара"));
                // This text is set on the goods picker only; the item picker above keeps its own
                // default.
                выборТовара.ПустоТекст = "Такого товара нет. Наберите имя — и заведём его прямо отсюда.";
                строкаТовара.Children.Add(выборТовара);
                подробности.Children.Add(строкаТовара);

                var подсказка = new TextBlock
                {
                    FontSize = 11,
                    Margin = new Thickness(2, 0, 0, 0)
                };
                подсказка.Bind(TextBlock.TextProperty, new Binding("ПодсказкаМеры"));
                подсказка.Classes.Add("тускло");
                подробности.Children.Add(подсказка);

                var пересчёт = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Margin = new Thickness(2, 0, 0, 0)
                };
                // The conversion line appears only when the row reports `ПересчётВиден`. Its
                // button has a separate condition, `ПересчётМожно`, so the text can show without
                // the button.
                пересчёт.Bind(Visual.IsVisibleProperty, new Binding("ПересчётВиден"));
                var текстПересчёта = new TextBlock
                {
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
                текстПересчёта.Bind(TextBlock.TextProperty, new Binding("Пересчёт"));
                текстПересчёта.Classes.Add("тускло");
                // Adds the `минус` style class to the text while `ПересчётВМинус` is true and
                // removes it when it is false, letting styles colour a negative result.
                текстПересчёта.BindClass("минус", new Binding("ПересчётВМинус"), null);
                пересчёт.Children.Add(текстПересчёта);
                var кнопкаПересчёта = new Button
                {
                    FontSize = 11,
                    Padding = new Thickness(6, 1, 6, 1),
                    MinHeight = 0
                };
                кнопкаПересчёта.Bind(ContentControl.ContentProperty, new Binding("ПересчётКнопка"));
                // `ПеревестиМеру` reads which row to convert from the `Tag` bound just below, like
                // the other row buttons.
                кнопкаПересчёта.Click += диалог.ПеревестиМеру;
                кнопкаПересчёта.Bind(Control.TagProperty, new Binding());
                кнопкаПересчёта.Bind(Visual.IsVisibleProperty, new Binding("ПересчётМожно"));
                ToolTip.SetTip(кнопкаПересчёта, "Перевести набранное количество в меру товара");
                пересчёт.Children.Add(кнопкаПересчёта);
                подробности.Children.Add(пересчёт);
                сетка.Children.Add(подробности);

                var допПанель = new Panel
                {
                    Margin = new Thickness(0, 4, 0, 0)
                };
                Grid.SetRow(допПанель, 2);
                Grid.SetColumn(допПанель, 0);
                Grid.SetColumnSpan(допПанель, 9);
                // Visibility is a dialog-wide switch, but the picker inside binds to each row's
                // own `ДопВыбор`.
                допПанель.Bind(Visual.IsVisibleProperty, СДиалога("ДопВыборВиден"));
                var допВыбор = new ПолеВыбора();
                допВыбор.Bind(StyledElement.DataContextProperty, new Binding("ДопВыбор"));
                допПанель.Children.Add(допВыбор);
                сетка.Children.Add(допПанель);

                // Suggestions filter by substring rather than prefix and begin after one typed
                // character. The list is capped at 200 pixels high.
                var комментарий = new AutoCompleteBox
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    FilterMode = AutoCompleteFilterMode.Contains,
                    MinimumPrefixLength = 1,
                    MaxDropDownHeight = 200,
                    FontSize = 11.5,
                    MinHeight = 26,
                    Height = 26,
                    Padding = new Thickness(8, 4, 8, 4),
                    PlaceholderText = "комментарий к этой строке"
                };
                ПереходСтрелкой.SetКомментарий(комментарий, true);
                НоваяСтрокаПоEnter.SetВключён(комментарий, true);
                Grid.SetRow(комментарий, 3);
                Grid.SetColumn(комментарий, 0);
                Grid.SetColumnSpan(комментарий, 9);
                комментарий.Bind(AutoCompleteBox.TextProperty, new Binding("Комментарий") { Mode = BindingMode.TwoWay });
                комментарий.Bind(Visual.IsVisibleProperty, new Binding("КомментарийВиден"));
                // Suggestions come from the row's `Подписи` collection.
                комментарий.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("Подписи"));
                комментарий.Classes.Add("строка");
                // Both picking a suggestion and leaving the box run `ПодписьВыбрана`, so the
                // dialog also sees text that was typed in without choosing from the list. They are
                // added with `AddHandler` because they are routed events.
                комментарий.AddHandler(AutoCompleteBox.SelectionChangedEvent, new EventHandler<RoutedEventArgs>(диалог.ПодписьВыбрана));
                комментарий.AddHandler(InputElement.LostFocusEvent, new EventHandler<RoutedEventArgs>(диалог.ПодписьВыбрана));
                var выделятьКомментарий = СДиалога("ВыделятьКомментарий");
                // If the binding cannot resolve, for example when no `UserControl` ancestor is
                // found, select-on-click falls back to off.
                выделятьКомментарий.FallbackValue = "False";
                комментарий.Bind(ВыделениеПоЩелчку.ЕслиProperty, выделятьКомментарий);
                // The comment text uses the dim text brush from resources and tracks changes to
                // it.
                комментарий.Bind(TemplatedControl.ForegroundProperty, комментарий.GetResourceObservable("ТекстТусклый"));
                ToolTip.SetTip(комментарий, "Комментарий к строке: что именно куплено или оплачено. Прежние подписи подсказываются по буквам; выбрали прежнюю — подставятся мера и цена той покупки. У товара из чека по нему считается «Личная инфляция». Enter — следующая строка чека, курсор сразу в её статью");
                сетка.Children.Add(комментарий);

                // The border is the root of the row; every other control built above sits inside
                // its grid.
                return рамка;
            }
        }
    }
}
