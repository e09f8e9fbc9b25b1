using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделКредитов : UserControl
{
    public РазделКредитов()
    {
        InitializeComponent();
    }

    private КредитыМодель? Модель => DataContext as КредитыМодель;

    /// <summary>
    /// Ширина таблицы следует за шириной раздела, но не меньше 800 и не больше 1180.
    /// </summary>
    private void ПодогнатьТаблицу(object? о, SizeChangedEventArgs а)
    {
        var таблица = this.FindControl<DockPanel>("Таблица");
        if (таблица is not null)
            таблица.Width = Math.Clamp(а.NewSize.Width, 800, 1180);
    }

    /// <summary>
    /// Выбранный кредит выгружается в Excel-файл.
    /// </summary>
    private void ВExcel(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        var модель = Модель;
        var кредит = модель?.Выбранный;
        // Export needs both the model and a selected loan; without either the click is ignored.
        if (модель is null || кредит is null) return;
        КнигаКредита.Отчёт(this, модель.СоздатьКонтекст, кредит.Ид);
    }

    /// <summary>
    /// Клик по строке графика — открыть её платёж на правку; строки, которые открыть нельзя, пропускаются.
    /// </summary>
    private void ОткрытьСтроку(object? о, TappedEventArgs а) => _ = Открыть();

    /// <summary>
    /// Кнопка «Открыть платёж» в конце строки: строку графика берём от кнопки, делаем выбранной и открываем её платёж.
    /// </summary>
    private void ОткрытьСтрелкой(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // The row comes from the clicked button, not the current selection, so it is made the
        // selection before opening.
        if (ТаблицаОтчёта.СтрокаСтрелки<СтрокаГрафикаКредита>(о, а) is { } строка && Модель is { } модель)
        {
            модель.ВыбраннаяСтрока = строка;
            _ = Открыть();
        }
    }

    /// <summary>Enter в графике — открыть платёж выбранной строки, если его можно открыть.</summary>
    private void КлавишаГрафика(object? о, KeyEventArgs а)
    {
        if (а is not { Key: Key.Enter }) return;
        if (Модель?.ВыбраннаяСтрока is not { МожноОткрыть: true }) return;
        // The key is marked handled only when a payment will actually open, so Enter on other rows
        // still reaches the list.
        а.Handled = true;
        _ = Открыть();
    }

    /// <summary>Открыть платёж выбранной строки на правку, затем перечитать график и вернуть фокус.</summary>
    private async Task Открыть()
    {
        var модель = Модель;
        // The check is repeated because the tap, arrow and menu paths reach here without checking
        // МожноОткрыть first.
        if (модель?.ВыбраннаяСтрока is not { МожноОткрыть: true } строка) return;
        await БыстраяЗапись.Править(this, строка.ОперацияИд);
        // Reloading runs after the edit dialog closes whether or not anything was saved, so the
        // schedule always reflects the stored payment.
        модель.Перечитать();
        ВернутьФокус();
    }

    private void МенюГрафикаОткрывается(object? о, EventArgs а)
    {
        // Returning false from МожноОткрытьСтроку cancels the opening, so the row menu never
        // appears when no row can be acted on. Any other event args type is let through and the
        // menu opens.
        if (Модель is not { МожноОткрытьСтроку: true } && а is System.ComponentModel.CancelEventArgs отмена)
            отмена.Cancel = true;
    }

    /// <summary>
    /// Shift+F10 в графике — то же контекстное меню, что и по правой кнопке мыши.
    /// </summary>
    private void МенюСКлавиатуры(object? о, KeyEventArgs а)
    {
        // An already handled key is skipped, and only Shift exactly: Ctrl+Shift+F10 or plain F10
        // does nothing here.
        if (а.Handled || а.Key != Key.F10 || а.KeyModifiers != KeyModifiers.Shift) return;
        if (о is not ListBox график) return;
        а.Handled = true;
        ((а.Source as Control) ?? график).RaiseEvent(new ContextRequestedEventArgs());
    }

    /// <summary>«Открыть платёж…» в меню строки — то же, что по Enter и по щелчку.</summary>
    private void МенюОткрыть(object? о, RoutedEventArgs а) => _ = Открыть();

    /// <summary>
    /// «Провести» в меню строки — спросить, как провести платёж, и провести его.
    /// </summary>
    private void МенюПровести(object? о, RoutedEventArgs а) => _ = Провести();

    private async Task Провести()
    {
        if (Модель is not { } модель || модель.ВыбраннаяСтрока is not { } строка) return;
        // An empty loan name falls back to the plain title rather than showing empty quotes.
        var название = модель.Название.Length > 0 ? "Платёж по кредиту «" + модель.Название + "»" : "Платёж";
        // A null answer means the dialog was dismissed, and nothing is posted. Otherwise the
        // answer is passed on to the model as is.
        if (await ПроведениеБудущей.Спросить(this, строка.День, название) is not { } вывести)
            return;
        await Итог(модель.Провести(строка, вывести));
    }

    /// <summary>«Провести просроченные» — после подтверждения провести все просроченные платежи.</summary>
    private void МенюПровестиПросроченные(object? о, RoutedEventArgs а) => _ = ПровестиПросроченные();

    private async Task ПровестиПросроченные()
    {
        var модель = Модель;
        // With no overdue payments the command does nothing, not even asking.
        if (модель is null || модель.Просроченные.Count == 0) return;
        if (!await Спросить("Провести просроченные?", модель.ВопросПросроченных, "Провести", поУмолчанию: true))
            return;
        await Итог(модель.ПровестиПросроченные());
    }

    /// <summary>«Вернуть в план» в меню строки — после подтверждения отменить проведение платежа.</summary>
    private void МенюОтменить(object? о, RoutedEventArgs а) => _ = Отменить();

    private async Task Отменить()
    {
        var модель = Модель;
        var строка = модель?.ВыбраннаяСтрока;
        // Only paid rows can be returned to the plan.
        if (модель is null || строка is not { Оплачен: true }) return;
        // Unposting defaults to Cancel, unlike posting overdue payments, so Enter alone does not
        // move a paid payment back into the plan.
        if (!await Спросить("Отменить проведение?", КредитыМодель.ВопросОтмены(строка), "Вернуть в план", поУмолчанию: false))
            return;
        await Итог(модель.ОтменитьПроведение(строка));
    }

    private void МенюВЛенту(object? о, RoutedEventArgs а)
    {
        if (Модель is { } модель && модель.ВыбраннаяСтрока is { } строка)
            модель.ПоказатьВЛенте(строка);
    }

    /// <summary>
    /// Досрочное погашение по договору кредита.
    /// </summary>
    private void Досрочно(object? о, Avalonia.Interactivity.RoutedEventArgs а) => Изменить(ставка: false);

    /// <summary>
    /// Смена ставки по договору кредита.
    /// </summary>
    private void СменитьСтавку(object? о, Avalonia.Interactivity.RoutedEventArgs а) => Изменить(ставка: true);

    /// <summary>
    /// Пересчёт графика по договору кредита.
    /// </summary>
    private void ПересчитатьГрафик(object? о, Avalonia.Interactivity.RoutedEventArgs а) => Изменить(ставка: false, пересчёт: true);

    /// <summary>
    /// Досрочное погашение, смена ставки или пересчёт графика — диалогом изменения кредита. Без договора только объясняем, что можно сделать.
    /// </summary>
    private async Task Изменить(bool ставка, bool пересчёт = false)
    {
        if (Модель is not { СчётКредита: { } кредит } модель) return;
        // Without a contract the dialog only explains the alternatives, and nothing is changed.
        if (!модель.ЕстьДоговор)
        {
            await Сказать(
                пересчёт ? "Пересчитать график" : ставка ? "Сменить ставку" : "Досрочное погашение",
                "«" + модель.Название + "» заведён не мастером «Кредит…», и у программы нет его договора — ставки, дня платежа и счёта, с которого вы платите. Без них график не пересчитать.\n\nЧто можно сейчас: досрочный платёж записать переводом с карты на счёт кредита (кнопка «Перевод» в ленте), а плановые платежи поправить в ленте — сумму или дату. Пересчёт графика кнопкой — у кредитов, заведённых мастером: «Счета» → «Вклад, кредит» → «Кредит…».");
            return;
        }
        // The model is refreshed only when the dialog reports a change, and today's date is passed
        // as the change date.
        if (await ДиалогИзмененияКредита.Показать(модель.СоздатьКонтекст, кредит, ставка,
                                                  DateOnly.FromDateTime(DateTime.Today), TopLevel.GetTopLevel(this),
                                                  пересчёт))
            модель.ПослеПересчёта();
    }

    /// <summary>
    /// Итог записи: при неудаче показать возражения, при успехе вернуть фокус графику.
    /// </summary>
    private async Task Итог(ИтогЗаписи итог)
    {
        if (!итог.Удалось)
        {
            // All objections are joined into one message separated by spaces.
            await Сказать("Не получилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
            return;
        }
        ВернутьФокус();
    }

    /// <summary>
    /// После изменения строки графика пересобираются — вернуть фокус выбранной строке, а если не вышло, самому графику.
    /// </summary>
    private void ВернутьФокус() => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                                                                                {
                                                                                    if (this.FindControl<ListBox>("График") is not { } график) return;
                                                                                    if (график.SelectedItem is { } выбор)
                                                                                    {
                                                                                        график.ScrollIntoView(выбор);
                                                                                        // ContainerFromItem can be null for a row that is
                                                                                        // not realised yet, and Focus can refuse. In either
                                                                                        // case focus falls back to the list itself.
                                                                                        if (график.ContainerFromItem(выбор) is { } строка && строка.Focus())
                                                                                            return;
                                                                                    }
                                                                                    график.Focus();
                                                                                }, Avalonia.Threading.DispatcherPriority.Background);

    private async Task<bool> Спросить(string заголовок, string вопрос, string действие, bool поУмолчанию = true)
    {
        var окно = new FluentAvalonia.UI.Controls.FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = вопрос, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
            PrimaryButtonText = действие,
            CloseButtonText = "Отмена",
            DefaultButton = поУмолчанию
                                ? FluentAvalonia.UI.Controls.FAContentDialogButton.Primary
                                : FluentAvalonia.UI.Controls.FAContentDialogButton.Close,
        };
        // Closing the dialog any way other than the action button counts as a refusal.
        return await окно.ShowAsync(TopLevel.GetTopLevel(this)) == FluentAvalonia.UI.Controls.FAContentDialogResult.Primary;
    }

    private async Task Сказать(string заголовок, string текст)
    {
        var окно = new FluentAvalonia.UI.Controls.FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
            CloseButtonText = "Понятно",
        };
        await окно.ShowAsync(TopLevel.GetTopLevel(this));
    }
}
