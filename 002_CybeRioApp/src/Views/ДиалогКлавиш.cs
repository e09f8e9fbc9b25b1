/*
 * Builds a hot-key reference from the groups that ГорячиеКлавиши.Для returns for the open section
 * and shows it in a FluentAvalonia content dialog. Показать wraps the control made by Содержимое,
 * which can also be used on its own. Each group gives an uppercase heading, accented and tagged
 * when Здесь is set, followed by one two-column row per key.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;

using Avalonia.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Справка по горячим клавишам: то, что открыто сейчас, — отмечено «здесь».
/// Список не живёт отдельной правдой — он из ГорячиеКлавиши.Для.
/// </summary>
public static class ДиалогКлавиш
{
    /// <summary>
    /// Returns the dialog's task, which finishes when the user closes it.
    /// </summary>
    public static Task Показать(Раздел открыт, Window? где = null)
    {
        var диалог = new FAContentDialog
        {
            Title = "Горячие клавиши",
            Content = Содержимое(открыт),
            CloseButtonText = "Понятно",
        };

        // Raises the dialog's width cap so the 620-wide scroll area built in Содержимое fits.
        диалог.Resources["ContentDialogMaxWidth"] = 720d;
        // Without an owner window the dialog picks its own host; otherwise it opens over the given
        // window.
        return где is null ? диалог.ShowAsync() : диалог.ShowAsync(где);
    }

    public static Control Содержимое(Раздел открыт)
    {
        // The right margin keeps the vertical scrollbar from covering the text.
        var список = new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 12, 0) };
        foreach (var группа in ГорячиеКлавиши.Для(открыт))
        {
            var заголовок = new TextBlock
            {
                Text = группа.Название.ToUpperInvariant()
                       + (группа.Здесь ? "  ·  ЗДЕСЬ" : string.Empty),
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0, 8, 0, 4),
            };
            // Binding to the resource observable rather than reading the brush once lets a theme
            // change recolor the heading without rebuilding.
            заголовок.Bind(TextBlock.ForegroundProperty,
                заголовок.GetResourceObservable(группа.Здесь ? "Акцент" : "ТекстСлабый"));
            список.Children.Add(заголовок);

            foreach (var клавиша in группа.Клавиши)
            {
                // The first column is fixed at 220 for the key badge, and the rest goes to the
                // description.
                var строка = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("220,*"),
                    Margin = new Thickness(0, 1),
                };
                var плашка = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    CornerRadius = new CornerRadius(4),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(6, 1),
                    Child = new TextBlock
                    {
                        Text = КлавишаКоманды.Подпись(клавиша.Клавиши),
                        FontSize = 12,
                        FontWeight = FontWeight.SemiBold,
                    },
                };
                плашка.Bind(Border.BackgroundProperty, плашка.GetResourceObservable("ФонГруппы"));
                плашка.Bind(Border.BorderBrushProperty, плашка.GetResourceObservable("Черта"));

                var описание = new TextBlock
                {
                    Text = клавиша.Что,
                    FontSize = 13,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                // The badge stays in column 0 by default, so only the description has to be moved.
                Grid.SetColumn(описание, 1);

                строка.Children.Add(плашка);
                строка.Children.Add(описание);
                список.Children.Add(строка);
            }
        }

        // Long lists scroll past a height of 560. Horizontal scrolling is off so that descriptions
        // wrap within the width.
        return new ScrollViewer
        {
            MaxHeight = 560,
            Width = 620,
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            Content = список,
        };
    }
}
