/*
 * Builds and runs a modal dialog that previews which stored statement and receipt records the word
 * rules would change within a date range, lets the user untick any change, and applies only the
 * ticked ones. The outer Показать wires two date pickers to the local Обновить. Обновить reads the
 * database through the supplied factory, gets changes from ПрименениеПравилСтатей.Найти and
 * refills the shared строки list. Список builds the checkbox list, and the second Показать picks
 * its panel by row count. Tick state lives in ГалкаПравки objects: the checkbox template writes
 * back to them, and Отметить updates both them and the checkboxes on screen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог «Правила по словам → применить к загруженным»: выбранные правила проигрываются по
/// уже лежащим в базе записям выписок и чеков. Что поменяется, видно до записи: запись за
/// запись, с галкой; применится только отмеченное. Перед применением делается копия базы.
/// </summary>
public static class ДиалогПрименитьПравила
{
    /// <summary>
    /// Pairs one proposed change with its tick. The tick starts true, so every found change is
    /// applied unless the user unticks it; Текст is built once, in the constructor.
    /// </summary>
    public sealed class ГалкаПравки
    {
        public ГалкаПравки(ПравкаПоПравилу правка)
        {
            Правка = правка;
            Отмечено = true;
            // When Где is empty, it is dropped together with its separator, so the line reads as
            // date · amount — what.
            Текст = $"{правка.Дата:dd.MM.yyyy} · {(правка.Где.Length > 0 ? правка.Где + " · " : string.Empty)}{Деньги.Показать(правка.Сумма, 2, false)} — {правка.Что}";
        }

        public ПравкаПоПравилу Правка { get; }

        public bool Отмечено { get; set; }

        public string Текст { get; }
    }

    /// <summary>
    /// Both templates are created once and reused, which lets Показать compare them by reference
    /// and leave ItemsPanel alone when it would not change.
    /// </summary>
    private static readonly FuncTemplate<Panel> ОбычнаяПанель = new(() => new StackPanel());
    private static readonly FuncTemplate<Panel> ВиртуальнаяПанель = new(() => new VirtualizingStackPanel());

    /// <summary>
    /// С какого числа строк список работает виртуализированно: виртуализация меряет и рисует
    /// только видимое.
    /// </summary>
    public const int ПорогВиртуализации = 150;

    public static async Task<bool> Показать(Func<КонтекстБазы> базы, TopLevel? верх = null,
        СессияБазы? сессия = null)
    {
        // The range defaults to the last three months, ending today.
        var с = new CalendarDatePicker { SelectedDate = DateTime.Today.AddMonths(-3), Width = 150, Height = 34 };
        var по = new CalendarDatePicker { SelectedDate = DateTime.Today, Width = 150, Height = 34 };
        var строки = new List<ГалкаПравки>();
        var список = Список();
        var сводка = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 };

        // Clearing and showing the empty list first means that on an invalid range, or when there
        // are no rules, each early return leaves строки empty. Stale changes therefore can never
        // be ticked and applied.
        void Обновить()
        {
            строки.Clear();
            Показать(список, строки);
            var a = с.SelectedDate;
            var b = по.SelectedDate;
            if (a == null || b == null || a > b)
            {
                сводка.Text = "Выберите отрезок: «с» не позже «по».";
                return;
            }
            List<ПравкаПоПравилу> правки;
            // The context lives only for this lookup and is disposed before the list is filled.
            using (var c = базы())
            {
                // Without any rules there is nothing to look for, so Найти is not called.
                if (ПравилаСтатей.Прочитать(c).Count == 0)
                {
                    сводка.Text = "Правил пока нет — заведите их: «Правила» → «Правила по словам…».";
                    return;
                }
                правки = ПрименениеПравилСтатей.Найти(c, DateOnly.FromDateTime(a.Value), DateOnly.FromDateTime(b.Value));
            }
            сводка.Text = правки.Count == 0
                ? "За этот отрезок правила ничего не меняют: записи из выписок и чеков уже стоят там, куда их отнесли бы правила."
                : $"Правила поменяют записей: {правки.Count}. Снимите галку с тех, что правили сами и хотите оставить как есть.";
            строки.AddRange(правки.Select(правка => new ГалкаПравки(правка)));
            Показать(список, строки);
        }

        // Any date change recomputes the list from scratch, so unticks made for the previous range
        // are lost.
        с.SelectedDateChanged += (_, _) => Обновить();
        по.SelectedDateChanged += (_, _) => Обновить();

        var отметить = new Button { Content = "Отметить все", Padding = new Thickness(8, 2) };
        var снять = new Button { Content = "Снять все", Padding = new Thickness(8, 2) };
        отметить.Click += (_, _) => Отметить(список, строки, true);
        снять.Click += (_, _) => Отметить(список, строки, false);
        // Fills the list once before the dialog is shown, for the default range.
        Обновить();

        var отрезок = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new TextBlock { Text = "с", VerticalAlignment = VerticalAlignment.Center },
                с,
                new TextBlock { Text = "по", VerticalAlignment = VerticalAlignment.Center },
                по,
                new Border { Width = 12 },
                отметить,
                снять,
            },
        };

        var тело = new StackPanel
        {
            Spacing = 10,
            Width = 760,
            Children =
            {
                new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Text = "Правила по словам — к записям, уже загруженным из выписок и чеков: так же, как при загрузке. "
                         + "Запись из одной строки — по описанию, товару и магазину; составной чек — правило магазина (статья записи "
                         + "или всем покупкам), потом правила товаров по покупкам. Товары, для которых вы сами выбирали статью "
                         + "(кроме правила «всем покупкам»), записи, внесённые или разбитые на части руками, и возвраты покупок не "
                         + "трогаются. Ниже — что поменяется; применится только отмеченное.",
                },
                отрезок,
                сводка,
                new ScrollViewer { MaxHeight = 380, Content = список, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled },
            },
        };

        var диалог = new FAContentDialog
        {
            Title = "Применить правила к загруженным",
            Content = тело,
            PrimaryButtonText = "Применить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Raises the dialog's maximum width so the 760-wide body fits.
        диалог.Resources["ContentDialogMaxWidth"] = 860d;

        if (!(await (верх == null ? диалог.ShowAsync() : диалог.ShowAsync(верх))
                  is FAContentDialogResult.Primary))
        {
            return false;
        }
        // Ticks are read from the ГалкаПравки objects, not from the checkboxes, so rows that
        // virtualization never created still count.
        var отмеченное = строки.Where(с => с.Отмечено).Select(с => с.Правка).ToList();
        if (отмеченное.Count == 0)
        {
            // Checked before the copy, so cancelling or unticking everything leaves the database
            // untouched.
            return false;   // применять нечего — и копию делать незачем
        }
        // Without a given session, the one belonging to the window is used for both the copy and
        // the work.
        сессия ??= Занятость.СессияОкна(верх);
        // If the copy does not succeed, nothing is applied.
        if (!await Занятость.КопияПеред(верх, "применением правил", база: сессия))
        {
            return false;
        }
        var итог = await Занятость.ПокаИдёт(верх, "Применяю правила к записям (" + отмеченное.Count + ")…",
            _ =>
            {
                // A fresh context is opened inside the background work, because the one from
                // Обновить has already been disposed.
                using var c = базы();
                return ПрименениеПравилСтатей.Применить(c, отмеченное);
            }, сессия: сессия);
        return итог.Удалось;
    }

    /// <summary>
    /// Пустой список под правки; начинает с обычной панели.
    /// </summary>
    public static ItemsControl Список() => new()
    {
        ItemsPanel = ОбычнаяПанель,
        ItemTemplate = new FuncDataTemplate<ГалкаПравки>((a, _) =>
        {
            var текст = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 };
            var галка = new CheckBox
            {
                Content = текст,
                Margin = new Thickness(0, 0, 0, 4),
            };
            // Raised while the checkbox is being filled from its item, so the IsCheckedChanged
            // handler does not write back during that fill.
            var раскладываю = false;
            // The template supports recycling, so one checkbox can be handed a different item.
            // Refilling from DataContext keeps the tick and text matching the current item.
            галка.DataContextChanged += (_, _) =>
            {
                if (галка.DataContext is not ГалкаПравки с)
                {
                    return;
                }
                раскладываю = true;
                галка.IsChecked = с.Отмечено;
                текст.Text = с.Текст;
                раскладываю = false;
            };
            галка.IsCheckedChanged += (_, _) =>
            {
                if (!раскладываю && галка.DataContext is ГалкаПравки с)
                {
                    // An indeterminate or cleared state counts as unticked.
                    с.Отмечено = галка.IsChecked == true;
                }
            };
            // The true argument marks the template as recyclable, which is why the checkbox relies
            // on DataContextChanged rather than only on the item passed in.
            return галка;
        }, true),
    };

    /// <summary>
    /// Один и тот же список под правки — и в первом показе, и когда его перестраивают:
    /// меньше <see cref="ПорогВиртуализации"/> строк — обычная панель, больше — виртуализированная.
    /// </summary>
    public static void Показать(ItemsControl список, List<ГалкаПравки> строки)
    {
        // Clearing the source first makes the control rebuild its items under the new panel.
        список.ItemsSource = null;   // иначе перестройку панели может не заметить
        // The comparison is strict: 150 rows keep the ordinary panel, and 151 switch to the
        // virtualizing one.
        var панель = строки.Count > ПорогВиртуализации ? ВиртуальнаяПанель : ОбычнаяПанель;
        if (!ReferenceEquals(список.ItemsPanel, панель))
        {
            список.ItemsPanel = панель;
        }
        // A copy is handed over, so later Clear and AddRange calls on строки inside Обновить do
        // not change what the control holds.
        список.ItemsSource = строки.ToList();
    }

    /// <summary>
    /// Все строки — в одном действии, в том числе те, которых виртуализация ещё не подняла.
    /// </summary>
    public static void Отметить(ItemsControl список, List<ГалкаПравки> строки, bool отметить)
    {
        foreach (var с in строки)
        {
            с.Отмечено = отметить;
        }
        // Only checkboxes that have been created are in the visual tree. Rows created later take
        // their tick from Отмечено through DataContextChanged.
        foreach (var галка in список.GetVisualDescendants().OfType<CheckBox>())
        {
            галка.IsChecked = отметить;
        }
    }
}
