/*
 * Code-behind for the reference-book section control. It moves keyboard focus to the selected row
 * and turns the current selection into a new group through a dialog. The dialog hands the typed
 * name to the model and stays open, showing the model's objections, until creation succeeds or the
 * user cancels.
 */
using System.Linq;
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСправочников : UserControl
{
    internal void ФокусНаВыбранную()
    {
        // Focus moves only when both a selected item and its list container are found; if either
        // lookup yields null, nothing happens.
        if (Модель?.Выбрана is { } выбранная && список?.ContainerFromItem(выбранная) is { } контейнер)
        {
            контейнер.Focus();
        }
    }

    private async void ГруппировкаКлик(object? _sender, Avalonia.Interactivity.RoutedEventArgs _событие)
    {
        var модель = Модель;
        // No dialog is shown without a model, when grouping is disallowed, or when no rows are
        // selected.
        if (модель is null || !модель.МожноГруппы)
        {
            return;
        }
        var выбранные = модель.ВыбранныеСтроки;
        if (выбранные is null || выбранные.Count == 0)
        {
            return;
        }

        var поле = new TextBox { PlaceholderText = "название группы: «Семья», «Коллеги», «Пятёрочка»" };
        var ошибка = new TextBlock
        {
            IsVisible = false, TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12
        };
        // The error text takes the theme's "Минус" brush only when that resource resolves to a
        // brush; otherwise it keeps the default foreground.
        if (this.TryFindResource("Минус", ActualThemeVariant, out var минус) && минус is Avalonia.Media.IBrush кистьМинуса)
        {
            ошибка.Foreground = кистьМинуса;
        }
        var панель = new FAContentDialog
        {
            Title = "Группа из выбранных",
            Content = new StackPanel
            {
                Spacing = 10,
                Width = 420,
                Children =
                {
                    new TextBlock
                    {
                        // With one row named «Дом», the text names «Дом» and "она ляжет"; with
                        // three rows, it says "первой из выбранных" and "выбранные (3) лягут".
                        Text = "Новая группа встанет на место "
                               + (выбранные.Count == 1
                                      ? $"«{выбранные[0].Название}»"
                                      : "первой из выбранных")
                               + ", и " + (выбранные.Count == 1
                                               ? "она ляжет"
                                               : $"выбранные ({выбранные.Count}) лягут")
                               + " внутрь. Группа — тоже запись справочника: её можно выбрать в записи, а в отчётах и отборах она собирает всех вложенных.",
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap
                    },
                    поле,
                    ошибка
                }
            },
            PrimaryButtonText = "Создать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary
        };
        панель.Opened += (_fa, _ta) => поле.Focus();
        панель.PrimaryButtonClick += (_fa, ta) =>
        {
            // A null name is passed as an empty string, and the model decides whether it is
            // acceptable.
            var итог = модель.ГруппаИзВыбранных(поле.Text ?? string.Empty);
            if (итог.Удалось)
            {
                return;
            }
            // Cancelling keeps the dialog open so the name can be corrected; all objections are
            // joined by spaces into the single error line.
            ta.Cancel = true;
            ошибка.Text = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            ошибка.IsVisible = true;
        };
        await панель.ShowAsync();
    }
}
