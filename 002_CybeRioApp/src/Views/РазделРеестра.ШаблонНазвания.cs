/*
 * Builds the item templates and panels for the registry section's lists: a plain name line,
 * wrapping panels for the record and favourites lists, and a favourite chip. The chip is a button
 * holding an icon with a counter overlaid on it, the name and a small cross button. Both buttons
 * carry the bound item in Tag and pass clicks to the section's ЧипИзбранного and СнятьЗвезду
 * handlers. Colours come from resource lookups rather than fixed brushes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

// Шаблоны списков раздела реестра: строка-название, панели переноса
// и чип избранного со значком, счётчиком и крестиком.

public partial class РазделРеестра : UserControl
{
    // ── Строка списка — название ─────────────────────────────────────
    private static IDataTemplate ШаблонНазвания() =>
        new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Название"),
        });

    // ── Панель записей — перенос по строкам ──────────────────────────
    private static ITemplate<Panel?> ПанельЗаписей() =>
        new FuncTemplate<Panel?>(НоваяПанельПереноса);

    // ── Панель избранного — перенос по строкам ───────────────────────
    private static ITemplate<Panel?> ПанельИзбранного() =>
        new FuncTemplate<Panel?>(НоваяПанельПереноса);

    /// <summary>
    /// Each call returns a new panel, so the two lists never share one. Items flow left to right
    /// and wrap, with 6 px gaps between items and between rows.
    /// </summary>
    private static Panel? НоваяПанельПереноса() => new WrapPanel
    {
        Orientation = Orientation.Horizontal,
        ItemSpacing = 6,
        LineSpacing = 6,
    };

    // ── Чип избранного: значок со счётчиком, название, крестик ───────
    private IDataTemplate ШаблонЧипаИзбранного() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var Значок = new Значок
            {
                Размер = 12,
                [!Значок.ЧтоProperty] = new Binding("Значок"),
            };
            // Taking the brush from a resource observable lets the icon follow later changes to
            // the "Акцент" resource.
            Значок.Bind(Значок.КистьProperty, Значок.GetResourceObservable("Акцент"));

            // Negative top and right margins push the counter 7 px past the icon's top-right
            // corner, so it reads as a badge.
            var Счётчик = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Счётчик"),
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                [!Visual.IsVisibleProperty] = new Binding("ЕстьСчётчик"),
                Margin = new Thickness(0, -7, -7, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
            };
            Счётчик.Bind(TextBlock.ForegroundProperty, Счётчик.GetResourceObservable("Минус"));
            // The "приход" class is switched on while the item's Приход value is true, so styles
            // can restyle the counter.
            Счётчик.BindClass("приход", new Binding("Приход"), null!);

            // A plain Panel stacks its children in one cell, which places the counter over the
            // icon.
            var Знак = new Panel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Children = { Значок, Счётчик },
            };

            var Название = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Название"),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 0, 0),
            };

            var ЗначокКрестика = new Значок
            {
                Размер = 9,
                Что = ViewModels.Значки.Крестик,
            };
            ЗначокКрестика.Bind(Значок.КистьProperty, ЗначокКрестика.GetResourceObservable("ТекстТусклый"));

            // A path-less binding puts the whole item in Tag, so the remove handler can tell which
            // favourite was clicked.
            var Крестик = new Button
            {
                [!Control.TagProperty] = new Binding(),
                Margin = new Thickness(2, 0, -4, 0),
                Content = ЗначокКрестика,
            };
            Крестик.Classes.Add("крестик");
            Крестик.Click += СнятьЗвезду;
            ToolTip.SetTip(Крестик, "Убрать из избранного");

            // Tag also holds the item here, so ЧипИзбранного can read it from the sender.
            var Чип = new Button
            {
                [!Control.TagProperty] = new Binding(),
                [!ToolTip.TipProperty] = new Binding("Подсказка"),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 5,
                    Children = { Знак, Название, Крестик },
                },
            };
            // The "чип" and "крестик" classes are hooks for style selectors.
            Чип.Classes.Add("чип");
            Чип.Click += ЧипИзбранного;

            return Чип;
        });
}
