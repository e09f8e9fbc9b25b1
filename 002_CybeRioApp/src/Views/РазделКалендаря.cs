/*
 * Handles the calendar section's clicks and menus, taking the calendar model from DataContext and
 * passing the user's choices to it through dialogs. When a day's context menu opens, the clicked
 * day is stored in _деньМеню, and the menu item handler later reads it, so the opening handler has
 * to run before any item is chosen. Starting a new rule first settles unsaved card edits with a
 * save, discard or stay dialog. After most dialogs the model is re-read so the grid shows the
 * change. A failed posting shows its objections in a message dialog.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
    /// <summary>
    /// Day of the last opened context menu. It is set in МенюДняОткрывается and never cleared, so
    /// it keeps pointing at that day until another menu opens.
    /// </summary>
    private ДеньСетки? _деньМеню;
    /// <summary>
    /// Null whenever DataContext is not a КалендарьМодель; every handler then returns without doing
    /// anything.
    /// </summary>
    private КалендарьМодель? Модель => DataContext as КалендарьМодель;

    /// <summary>
    /// Runs the chosen day-menu item by its string Tag. A tag that matches no case does nothing.
    /// </summary>
    private async void ЗаписатьДеньКлик(object? отправитель, RoutedEventArgs e)
    {
        // Needs all three at once: a MenuItem with a string Tag, a remembered day and a model.
        if (отправитель is not MenuItem { Tag: string вид } || _деньМеню is not { } день || Модель is not { } модель)
            return;
        // Дата — тот самый день ячейки.
        var дата = день.Дата;
        switch (вид)
        {
            case "правило":
                await модель.НовоеСДня(дата);
                break;
            case "срок":
                // The deadline card belongs to the main window's model. If the top level's
                // DataContext is anything else, this item does nothing.
                if (TopLevel.GetTopLevel(this)?.DataContext is ГлавнаяМодель главная)
                {
                    // Only the date is passed; the other arguments are null, so the card opens
                    // empty for that day. The calendar is re-read after it closes, whatever the
                    // answer was.
                    await РазделСроков.Карточка(главная.Сроки, null, null, this, null, null, null, дата);
                    модель.Перечитать();
                }
                break;
            case "напоминание":
                // Re-reads only when the dialog returns true.
                if (await ДиалогНапоминанияПлатежа.Показать(модель.СоздатьКонтекст, null, дата))
                    модель.Перечитать();
                break;
            case "лента":
                модель.ОткрытьДень(день);
                break;
            case "расход":
            case "доход":
                // The quick entry is prefilled with the cell's date at midnight. A DateTime built
                // this way has Unspecified kind, so the DateTimeOffset takes the local offset; a
                // cell for the 5th becomes 00:00 on the 5th, local time.
                var вводАрендыИлиСнятия = await БыстраяЗапись.Открыть(
                    this,
                    вид == "доход" ? ВидОперации.Доход : ВидОперации.Расход,
                    null,
                    null,
                    в => в.Когда = new DateTimeOffset(дата.ToDateTime(TimeOnly.MinValue)));
                // Null means the entry was closed without writing, so there is nothing to re-read.
                if (вводАрендыИлиСнятия is not null)
                    модель.Перечитать();
                break;
        }
    }

    private async void КарточкаПоля_Открыта(object? отправитель, RoutedEventArgs e)
    {
        if (Модель is null)
            return;
        // If the user stays on the unsaved card or closes the dialog, no new rule is started.
        if (!await ОтпуститьКарточку())
            return;
        var поле = new TextBox
        {
            Text = string.Empty,
            PlaceholderText = "Аренда, Подписка, Зарплата",
            Width = 320,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
        };
        var диалог = new FAContentDialog
        {
            Title = "Новое правило",
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Text = "Как назвать? Потом в карточке справа — что заводить и когда.", TextWrapping = TextWrapping.Wrap, MaxWidth = 400 },
                    поле,
                },
            },
            PrimaryButtonText = "Дальше",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Focus is set once the dialog has opened, so typing goes straight into the name field.
        диалог.Opened += (_, _) => поле.Focus();
        if ((await диалог.ShowAsync()) != FAContentDialogResult.Primary)
            return;
        // An empty field is passed as an empty string, never as null. The model gets the name
        // exactly as typed.
        Модель.НовоеПослеОтвета(поле.Text ?? string.Empty);
        // The card is scrolled into view first and then flashed, so the flash is visible.
        ВыставитьКарточку();
        Вспыхнуть();
    }

    /// <summary>
    /// Only rows that carry a Срок are posted; a click on any other row is ignored.
    /// </summary>
    private async void ИсполнитьСтроку_Нажато(object? отправитель, RoutedEventArgs e)
    {
        if (отправитель is not Button { Tag: СтрокаКалендаря строка } || Модель is not { } модель)
            return;
        if (строка.Срок is not null)
        {
            // The answer has three values: null cancels, true posts with today's date, and false
            // passes a null date to the model.
            var сегодня = await ПроведениеБудущей.Спросить(this, строка.Срок.Дата, строка.Название);
            if (сегодня is null)
                return;
            var дата = сегодня == true ? (DateOnly?)DateOnly.FromDateTime(DateTime.Today) : null;
            // Уточняющие привычки сначала просят фактическую сумму.
            IReadOnlyList<long>? суммы = null;
            // An amount is asked only for refined rows that are not scenarios and have an
            // operation id. The context is disposed when this block ends, before Провести runs.
            // Cancelling the amount cancels the whole posting.
            if (строка.Уточняется && !строка.Сценарий && строка.Срок?.ОперацияИд is { } опИд)
            {
                using var контекст = модель.СоздатьКонтекст();
                суммы = await УточнениеСуммы.Спросить(контекст, опИд, строка.Название);
                if (суммы is null)
                    return;
            }
            Пожаловаться(модель.Провести(строка, суммы, дата));
        }
    }

    private async void ДеньЛента_Нажато(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: ДеньСетки день } || Модель is not { } модель)
            return;
        // The date is always formatted with the Russian culture, whatever the system culture is,
        // for example day, month name and four-digit year.
        var когда = день.Дата.ToString("d MMMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
        if (!await РазделСроков.Спросить("Записи дня", $"Перейти в реестр и показать записи за {когда}? Вернуться — «Календарь» на рельсе слева.", "Перейти"))
            return;
        // Switches to the register only after the user confirms.
        модель.ОткрытьДень(день);
    }

    private async void СрокДня_Нажато(object? отправитель, RoutedEventArgs e)
    {
        if (отправитель is not Button { Tag: Guid id } || Модель is not { } модель)
            return;
        // Строка напоминания лежит в кнопке дня: щелчок по ней не идёт дальше, в реестр.
        e.Handled = true;
        // The reminder is opened by its id, and the calendar is re-read only when the dialog
        // returns true.
        if (await ДиалогНапоминанияПлатежа.Показать(модель.СоздатьКонтекст, id))
            модель.Перечитать();
    }

    private void МенюДняОткрывается(object? о, EventArgs а)
    {
        // Works only when the menu's target control carries a ДеньСетки in its Tag.
        if (о is not MenuFlyout { Target: { Tag: ДеньСетки день } } меню)
            return;
        _деньМеню = день;
        // Пункты сроков видны только в режиме сроков главного окна.
        var редактор = TopLevel.GetTopLevel(this)?.DataContext as ГлавнаяМодель;
        // False when there is no main window model, so the deadline items are hidden then.
        var режим = редактор?.РежимСроков == true;
        // Visibility is set again on every opening, so a change of mode shows up the next time the
        // menu opens.
        foreach (var пункт in меню.Items.OfType<MenuItem>())
            if (пункт.Tag is "срок")
                пункт.IsVisible = режим;
    }

    /// <summary>Несохранённую карточку не бросают молча: вопрос «сохранить, не сохранять или
    /// остаться?». Возвращает, можно ли уйти с карточки.</summary>
    private async Task<bool> ОтпуститьКарточку()
    {
        var м = Модель;
        // With no model or nothing unsaved, leaving is allowed without a question.
        if (м is null || !м.ЕстьНесохранённое)
            return true;
        var диалог = new FAContentDialog
        {
            Title = "Правка не сохранена",
            Content = new TextBlock
            {
                Text = "В карточке правила есть несохранённые изменения. Сохранить их перед переходом?",
                TextWrapping = TextWrapping.Wrap, MaxWidth = 420,
            },
            PrimaryButtonText = "Сохранить и перейти",
            SecondaryButtonText = "Не сохранять",
            CloseButtonText = "Остаться",
            DefaultButton = FAContentDialogButton.Primary,
        };
        var ответ = await диалог.ShowAsync();
        // Primary saves and then allows leaving, Secondary allows leaving without saving, and
        // closing returns false, so the user stays on the card.
        if (ответ == FAContentDialogResult.Primary)
        {
            м.Сохранить();
            return true;
        }
        return ответ == FAContentDialogResult.Secondary;
    }

    /// <summary>Поставить карточку на виду: в этой вёрстке она всегда на месте, над сеткой.</summary>
    private void ВыставитьКарточку() => this.FindControl<TextBox>("ПолеНазвания")?.BringIntoView();

    /// <summary>Коротко подсветить карточку.</summary>
    private void Вспыхнуть()
    {
        var карточка = this.FindControl<Border>("Карточка");
        if (карточка is null)
            return;
        // The class is added now and removed by the timer after 350 ms. The tick stops the timer
        // first, so it fires only once.
        карточка.Classes.Add("вспышка");
        var таймер = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        таймер.Tick += (_, _) =>
        {
            таймер.Stop();
            карточка.Classes.Remove("вспышка");
        };
        таймер.Start();
    }

    /// <summary>Показать короткое сообщение в диалоговом окне.</summary>
    private static Task Сказать(string заголовок, string текст)
    {
        FAContentDialog окно = new()
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 420 },
            CloseButtonText = "Понятно",
        };
        // The task ends when the single close button is pressed.
        return окно.ShowAsync();
    }

    /// <summary>Показать возражения, если запись не удалась.</summary>
    private void Пожаловаться(ИтогЗаписи итог)
    {
        // On failure, the texts of all objections are joined with spaces into one message.
        if (итог.Удалось) return;
        Сказать("Не получилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
    }

    /// <summary>Одна сумма уточняющегося платежа: подставлена прошлая; null — закрыто без подтверждения.</summary>
    internal static async Task<string?> СпроситьСумму(long прошлая, int знаков, string единица, string название)
    {
        // Prefilled with the previous amount, formatted by Деньги.ДляПравки with the given number
        // of decimal places.
        var поле = new TextBox
        {
            Text = Деньги.ДляПравки(прошлая, знаков),
            Width = 200,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"),
        };
        var диалог = new FAContentDialog
        {
            Title = "Сколько на этот раз?",
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Text = "«" + название + "»: сумма уточняется каждый раз. Подставлена прошлая — поправьте, если пришло иначе.", TextWrapping = TextWrapping.Wrap, MaxWidth = 400 },
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            поле,
                            new TextBlock { Text = единица, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                        },
                    },
                },
            },
            PrimaryButtonText = "Подтвердить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.Opened += (_, _) =>
        {
            поле.Focus();
            // The whole prefilled amount is selected, so a new number replaces it as it is typed.
            поле.SelectAll();
        };
        // Returns the raw text without parsing it; any result other than Primary gives null.
        return (await диалог.ShowAsync()) == FAContentDialogResult.Primary ? поле.Text : null;
    }
}
