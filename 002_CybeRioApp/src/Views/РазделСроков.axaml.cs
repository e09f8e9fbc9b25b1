/*
 * Code-behind for a view whose DataContext is a СрокиМодель. Its handlers act on the selected row:
 * they open the card dialog for a new or existing row, mark it, undo the last mark, archive it or
 * delete it. Each write opens its own КонтекстБазы and СлужбаСроков, and only after a successful
 * write asks the model to reread. The static helpers are internal so other views can reuse them to
 * build forms: confirmation and message dialogs, labelled rows, bound fields and combo boxes, and
 * save dialogs that stay open when saving fails. A failed ИтогЗаписи is shown as one message with
 * its objection texts joined together.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделСроков : UserControl
{
    public РазделСроков() => InitializeComponent();

    /// <summary>
    /// Модель is null whenever DataContext is not a СрокиМодель, so every handler checks it before
    /// acting.
    /// </summary>
    private СрокиМодель? Модель => DataContext as СрокиМодель;

    /// <summary>
    /// The returned task is not awaited. Карточка rereads the model by itself after a successful
    /// save.
    /// </summary>
    private void Добавить(object? о, RoutedEventArgs а) =>
        Карточка(Модель, null, null, this);

    private void Изменить(object? о, RoutedEventArgs а)
    {
        if (Модель?.Выбранный is { } строка)
        {
            Карточка(Модель, строка.Ид, null, this);
        }
    }

    /// <summary>
    /// A double tap reuses the current selection. With no row selected it does nothing.
    /// </summary>
    private void СписокДвойнойЩелчок(object? о, Avalonia.Input.TappedEventArgs а)
    {
        if (Модель?.Выбранный is { } строка)
        {
            Карточка(Модель, строка.Ид, null, this);
        }
    }

    private void Отметить(object? о, RoutedEventArgs а)
    {
        if (Модель is { } модель && модель.Выбранный is { } строка)
        {
            // The model's reread is handed to Отметка as a callback rather than being run here.
            Отметка(модель.СоздатьКонтекст, строка.Ид, () => модель.Перечитать());
        }
    }

    /// <summary>Кнопка на плашке строки: отмечает срок этой строки, заодно делая её выбранной.</summary>
    private void ОтметитьСПлашки(object? о, RoutedEventArgs а)
    {
        if ((о as Button)?.Tag is not Guid ид || Модель is not { } модель)
        {
            return;
        }
        // If no row carries that id, the previous selection is kept instead of being set to null.
        модель.Выбранный = модель.Строки.FirstOrDefault(с => с.Ид == ид) ?? модель.Выбранный;
        Отметка(модель.СоздатьКонтекст, ид, () => модель.Перечитать());
    }

    private void ВКалендарь(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель)
        {
            return;
        }
        // The dialog gets the context factory, not an open context, so it opens its own.
        ДиалогВыгрузкиКалендаря.Показать(this, модель.СоздатьКонтекст,
            модель.ИмяБазы, изСроков: true);
    }

    /// <summary>Карточка срока по ид или новая; возвращает ид записанного срока или null при отмене.</summary>
    internal static async Task<Guid?> Карточка(СрокиМодель? модель, Guid? ид, Guid? машина,
        Control откуда, Func<КонтекстБазы>? контекст = null,
        Guid? питомец = null, Guid? человек = null, DateOnly? до = null)
    {
        // An explicit factory takes precedence over the model's. With neither, there is no way to
        // open the database, and null is returned just as on cancel.
        Func<КонтекстБазы>? c = контекст ?? (модель is null ? null : модель.СоздатьКонтекст);
        if (c is null)
        {
            return null;
        }
        // Контекст живёт все время сеанса диалога.
        using КонтекстБазы база = c();
        // With an id the card edits that record. Without one it starts a new record tied to
        // whichever owner ids were passed.
        ViewModels.КарточкаСрока карточка = ид.HasValue
            ? ViewModels.КарточкаСрока.Правка(база, ид.Value)
            : ViewModels.КарточкаСрока.Новый(база, машина, питомец, человек);
        // The date is preset only for new cards. A DateOnly becomes that day at midnight, because
        // TimeOnly.MinValue supplies the time.
        if (!ид.HasValue && до is { } день)
        {
            карточка.ДействуетДо = день.ToDateTime(TimeOnly.MinValue);
        }

        var диалог = new FAContentDialog
        {
            Title = карточка.Заголовок,
            Content = new КарточкаСрока { DataContext = карточка },
            PrimaryButtonText = "Сохранить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary
        };
        // Неудавшееся сохранение оставляет диалог открытым.
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            // Saving runs synchronously inside the deferral. Setting Cancel to true when Сохранить
            // returns false keeps the dialog open so the user can correct the card.
            var отлож = событие.GetDeferral();
            событие.Cancel = !карточка.Сохранить();
            отлож.Complete();
        };
        // Раскрытый выбор убирается при любом закрытии диалога, в том числе по Esc.
        диалог.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        // Any result other than Primary, such as Отмена or Esc, returns null and leaves the model
        // unread.
        if (await диалог.ShowAsync() != FAContentDialogResult.Primary)
        {
            return null;
        }
        // Passing Записан lets the reread refer to the record just written. The same id is
        // returned to the caller.
        модель?.Перечитать(карточка.Записан);
        return карточка.Записан;
    }

    private async void ОтменитьОтметку(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранный is not { } строка)
        {
            return;
        }
        if (!await Спросить("Отменить последнюю отметку?",
            $"Срок «{строка.Название}» вернётся к тому, каким был до неё.", "Отменить отметку"))
        {
            return;
        }
        // The context is disposed before the model rereads. On failure the method shows the
        // objections and returns without rereading.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаСроков(база).ОтменитьПоследнюю(строка.Ид);
            if (!итог.Удалось)
            {
                await Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    private async void Архив(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранный is not { } строка)
        {
            return;
        }
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            // The flag passed is the inverse of the current one, so the same button archives an
            // active row and restores an archived one.
            ИтогЗаписи итог = new СлужбаСроков(база).Архивировать(строка.Ид, !строка.Архивный);
            if (!итог.Удалось)
            {
                await Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    private async void Удалить(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранный is not { } строка)
        {
            return;
        }
        // Deletion needs confirmation because the mark history is removed along with the row.
        if (!await Спросить("Удалить срок?",
            $"«{строка.Название}» уйдёт вместе с историей отметок. Ненужный, но с историей, лучше отправить в архив.",
            "Удалить"))
        {
            return;
        }
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаСроков(база).Удалить(строка.Ид);
            if (!итог.Удалось)
            {
                await Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    internal static async Task<bool> Спросить(string заголовок, string вопрос, string действие)
    {
        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = вопрос, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            PrimaryButtonText = действие,
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Close
        };
        // Close is the default button here, unlike in the save dialogs, so pressing Enter declines
        // the action.
        return await диалог.ShowAsync() == FAContentDialogResult.Primary;
    }

    /// <summary>
    /// The title is left as passed; the handlers pass an empty string. Objection texts are joined
    /// with single spaces into one paragraph.
    /// </summary>
    internal static Task Сказать(string заголовок, ИтогЗаписи итог) =>
        Сказать(заголовок, string.Join(" ", итог.Возражения.Select(в => в.Текст)));

    internal static async Task Сказать(string заголовок, string текст)
    {
        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            CloseButtonText = "Понятно"
        };
        await диалог.ShowAsync();
    }

    /// <summary>Строка формы: подпись слева, поле во втором столбце.</summary>
    internal static Control ПодписанноеПоле(string подпись, Control поле)
    {
        // The first column is a fixed 170 wide and the field takes the rest. The label stays in
        // column 0 because no column is set on it.
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("170,*") };
        сетка.Children.Add(new TextBlock { Text = подпись, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        сетка.Children.Add(ВоВторойСтолбец(поле));
        return сетка;
    }

    internal static Control ВоВторойСтолбец(Control поле)
    {
        // This sets the attached column on the control it is given and returns that same control,
        // so a call can be nested inside Children.Add.
        Grid.SetColumn(поле, 1);
        return поле;
    }

    /// <summary>Поле формы, связанное с путём модели в обе стороны.</summary>
    internal static TextBox Поле(string путь) => new() { [!TextBox.TextProperty] = new Binding(путь) { Mode = BindingMode.TwoWay } };

    /// <summary>Список формы: пункты и выбранный пункт — пути модели, показ по «Название».</summary>
    internal static ComboBox Выбор(string список, string выбор) => new()
    {
        [!ItemsControl.ItemsSourceProperty] = new Binding(список),
        [!ComboBox.SelectedItemProperty] = new Binding(выбор) { Mode = BindingMode.TwoWay },
        DisplayMemberBinding = new Binding("Название"),
    };

    /// <summary>Диалог карточки: поля формы и Беда карточки; неудавшееся сохранение держит диалог открытым.</summary>
    internal static async Task<bool> ДиалогКарточки(string заголовок, object карточка, Func<bool> сохранить, params Control[] поля)
    {
        var форма = new StackPanel { Spacing = 6, MinWidth = 460, DataContext = карточка };
        // The red text shows the card's Беда and is visible through ЕстьБеда. Its FallbackValue of
        // true keeps it visible if ЕстьБеда cannot be resolved on the card.
        форма.Children.Add(new TextBlock { Foreground = Brushes.IndianRed, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Беда"), [!TextBlock.IsVisibleProperty] = new Binding("ЕстьБеда") { FallbackValue = true } });
        форма.Children.AddRange(поля);
        // ВыборВДереве.ЗакрытьРаскрытый is passed as the close hook so an expanded picker is
        // dismissed however the dialog closes.
        return await ДиалогПредставления(заголовок, форма, сохранить, ВыборВДереве.ЗакрытьРаскрытый);
    }

    /// <summary>Диалог карточки со своим представлением: неудавшееся сохранение держит диалог открытым.</summary>
    internal static async Task<bool> ДиалогПредставления(string заголовок, Control представление, Func<bool> сохранить, Action? приЗакрытии = null)
    {
        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = представление,
            PrimaryButtonText = "Сохранить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary
        };
        // Unlike Карточка, no deferral is taken. A false result from сохранить still cancels the
        // primary click and keeps the dialog open.
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = !сохранить();
        // The close hook is optional, and without one Closing gets no handler.
        if (приЗакрытии is not null) диалог.Closing += (_, _) => приЗакрытии();
        // True means the save succeeded and the dialog closed through Сохранить; any other way of
        // closing gives false.
        return await диалог.ShowAsync() == FAContentDialogResult.Primary;
    }
}
