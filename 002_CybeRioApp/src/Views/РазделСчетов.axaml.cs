/*
 * Code-behind for the accounts section. It passes tree and toolbar events to the СчетаМодель taken
 * from DataContext, and it shows any refusal as the single text line Беда above the tree. It also
 * builds the account or group card form in code. Actions that return an ИтогЗаписи go through
 * Показать, so a failure fills the line and a success or a null result hides it. Dialogs that
 * create, save or tidy records end with Перечитать, passing the new id where there is one. Dialogs
 * get the СоздатьКонтекст factory rather than a live context, and the card opens its own context
 * for as long as it is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Раздел «Счета»: дерево счетов с остатками и панель выбранного счёта (фокус и удаление — в РазделСчетов.5).</summary>
public partial class РазделСчетов : UserControl
{
    /// <summary>
    /// Wires the tree and group-filter events once per view instance; the handlers read Модель on
    /// each call, so they keep working when DataContext changes later.
    /// </summary>
    public РазделСчетов()
    {
        // Must run before the subscriptions below, because Дерево and Группы are created by the
        // loaded markup.
        InitializeComponent();
        // A double tap edits the selected node by its Ид; with nothing selected the id is null, so
        // a new account card opens instead. The returned task is discarded so the event handler
        // does not wait for the dialog.
        Дерево.DoubleTapped += (_, _) => _ = ОткрытьКарточку(Модель?.Выбранный is { } у ? у.Ид : null, false);
        // Строка отказа — о последнем действии: другой выбор (и перечитанное дерево) её прячет.
        Дерево.SelectionChanged += (_, _) => Показать(null);
        // Отбор по группе: пункты с отступом по уровню (СоздатьПодпись в РазделСчетов.5).
        Группы.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<ПунктГруппы>((_, _) => СоздатьПодпись());
    }

    /// <summary>
    /// Null whenever DataContext is missing or is another type; every handler checks this, and most
    /// then do nothing.
    /// </summary>
    private СчетаМодель? Модель => DataContext as СчетаМодель;

    /// <summary>Возражение службы счетов — строкой над деревом; удача строку прячет.</summary>
    private void Показать(ИтогЗаписи? итог)
    {
        // Joins the texts of all objections with single spaces: objections "A" and "B" give "A B".
        // A null result or a successful one clears the text.
        Беда.Text = итог is { Удалось: false } ? string.Join(" ", итог.Возражения.Select(в => в.Текст)) : null;
        // Uses the same test as the text, so the line is never shown empty for a success and never
        // left visible after one.
        Беда.IsVisible = итог is { Удалось: false };
    }

    private void Переключить(object? о, RoutedEventArgs а)
    {
        // Acts only when the sender is a Control whose Tag holds a УзелСчёта, which is how each
        // tree row identifies its node; any other sender is ignored.
        if (о is Control { Tag: УзелСчёта узел }) Модель?.Переключить(узел);
    }

    /// <summary>
    /// A null id means create; the flag chooses an account card here and a group card in
    /// НоваяГруппа.
    /// </summary>
    private void НовыйСчёт(object? о, RoutedEventArgs а) => _ = ОткрытьКарточку(null, false);
    private void НоваяГруппа(object? о, RoutedEventArgs а) => _ = ОткрытьКарточку(null, true);
    /// <summary>Счёт с записями — после вопроса, что уйдёт с ним; удаление снимает копию базы и пишет шаг отмены (СчетаМодель.УдалитьСЗаписями).</summary>
    private async void УдалитьСчёт(object? о, RoutedEventArgs а)
    {
        // Without a model, or when deletion with records is not allowed, control falls back to the
        // plain Удалить() path and the question below is skipped.
        if (Модель is not { МожноУдалитьСЗаписями: true } м) { Удалить(); return; }
        // A null preview stops silently, with no question and no message.
        if (м.ПредпросмотрУдаленияСЗаписями() is not { } что) return;
        // A refusal from the preview is wrapped as one objection with an empty first argument, so
        // it appears in the error line instead of in a dialog.
        if (что.Отказ is not null) { Показать(ИтогЗаписи.Плохо(new Возражение(string.Empty, что.Отказ))); return; }
        // Builds the question from the preview counts. For example, Записей 5 and Плановых 2 give
        // "(5, из них плановых 2)", and with Плановых 0 it is just "(5)". The linked-records, loan
        // and other-balances clauses are added only when they apply. Any answer other than
        // "Удалить" cancels.
        if (!await РазделСроков.Спросить("Удалить счёт с записями?", $"«{что.Название}» уйдёт вместе со своими записями ({что.Записей}"
                + (что.Плановых > 0 ? $", из них плановых {что.Плановых})" : ")") + (что.Связанных > 0 ? $" и связанными с ними ({что.Связанных})" : "") + (что.ЕстьДоговорКредита ? " и условиями кредита" : "") + "."
                + (что.ДругиеСчета.Count > 0 ? " Остатки других счетов изменятся: " + string.Join(", ", что.ДругиеСчета) + "." : "")
                + " Перед удалением снимется копия базы; вернуть — «Отменить».", "Удалить")) return;
        // Deletion runs only after confirmation; its result either shows the objections or hides
        // the line.
        Показать(м.УдалитьСЗаписями());
    }

    /// <summary>«Вклад, кредит» → «Вклад…» / «Кредит…»: мастера заводят счёт с плановыми записями; дерево встаёт на него.</summary>
    private async void НовыйВклад(object? о, RoutedEventArgs а)
    {
        // The deposit wizard returns null when cancelled, and then nothing is reread. Otherwise
        // the tree is reread with the new account id so that it lands on that account.
        if (Модель is { } м && await ДиалогВклада.Показать(м.СоздатьКонтекст) is { } вклад) м.Перечитать(вклад.СчётИд);
    }

    private async void НовыйКредит(object? о, RoutedEventArgs а)
    {
        // Same flow as the deposit: a null result from the loan wizard means cancelled, and a
        // non-null one rereads the tree onto the new account.
        if (Модель is { } м && await ДиалогКредита.Показать(м.СоздатьКонтекст) is { } кредит) м.Перечитать(кредит.СчётИд);
    }
    private void Объединить(object? о, RoutedEventArgs а)
    {
        // Runs only with a node selected. The merge dialog gets the message, the candidate
        // targets, the preview function and a callback that pairs the model's merge result with an
        // empty string.
        if (Модель is { Выбранный: { } узел } м)
            _ = ДиалогОбъединения.Провести($"Записи «{узел.Название}» перейдут на выбранный счёт, а сам он уйдёт из списка.",
                м.КудаМожноОбъединить(), м.ПредпросмотрОбъединения, ид => (м.Объединить(ид), ""));
    }

    /// <summary>
    /// -1 moves the node up and +1 moves it down. With no model Показать gets null and the error
    /// line is hidden.
    /// </summary>
    private void Поднять(object? о, RoutedEventArgs а) => Показать(Модель?.Сдвинуть(-1));
    private void Опустить(object? о, RoutedEventArgs а) => Показать(Модель?.Сдвинуть(1));

    /// <summary>В архив (или из архива) — после вопроса, где сказано про деньги на счёте.</summary>
    private async void Архив(object? о, RoutedEventArgs а)
    {
        // Both archiving and unarchiving need a selected node.
        if (Модель is not { Выбранный: { } узел } м) return;
        // The question is asked only when archiving; unarchiving an archived node goes straight
        // through. Any result other than Primary, including closing the dialog, cancels. The title
        // and the confirm button share the ПодписьАрхива text.
        if (!узел.Архивный && await new ContentDialog
            {
                Title = м.ПодписьАрхива,
                Content = new TextBlock { Text = СчетаМодель.ВопросАрхива(узел), TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 460 },
                PrimaryButtonText = м.ПодписьАрхива, CloseButtonText = "Отмена",
            }.ShowAsync() != ContentDialogResult.Primary) return;
        // The model call toggles the archive state; a refusal appears in the error line.
        Показать(м.Архивировать());
    }

    /// <summary>Уборка: тихие счета за выбранный срок — отмеченные уходят в архив; отказ — строкой над деревом.</summary>
    private async void Уборка(object? о, RoutedEventArgs а)
    {
        // Nothing to tidy without a model.
        if (Модель is not { } м) return;
        // The cleanup model gets the context factory, so it opens its own contexts instead of
        // sharing one with the section.
        var уборка = new УборкаСчетовМодель(м.СоздатьКонтекст);
        var диалог = new ContentDialog
        {
            Title = "Уборка счетов", Content = new ДиалогУборкиСчетов { DataContext = уборка },
            PrimaryButtonText = "В архив", CloseButtonText = "Закрыть",
            Resources = { ["ContentDialogMaxWidth"] = 700.0 },
        };
        // Captured by the click handler below; it stays null unless the archive step reports a
        // reason.
        string? беда = null;
        // The archive step runs inside the primary button's click, and its out value is written to
        // the captured local.
        диалог.PrimaryButtonClick += (_, _) => уборка.ВАрхив(out беда);
        // The outcome of ShowAsync is ignored; what matters is whether the primary click ran and
        // what it reported.
        await диалог.ShowAsync();
        // The tree is reread after any close, including "Закрыть", because accounts may already
        // have been archived.
        м.Перечитать();
        // Set directly rather than through Показать, because the cleanup reports a plain string
        // instead of an ИтогЗаписи; null hides the line.
        Беда.Text = беда;
        Беда.IsVisible = беда is not null;
    }

    /// <summary>
    /// Карточка счёта или группы: новая (<paramref name="ид"/> пуст — внутри выбранной группы) или правка.
    /// «Сохранить» не закрывает окно, пока карточка не записана: причина отказа видна в ней.
    /// </summary>
    private async Task ОткрытьКарточку(Guid? ид, bool группа)
    {
        // The card needs the model both for its context and for the reread after saving.
        if (Модель is not { } м) return;
        // The context lives until the method returns, so the card works against it for the whole
        // time the dialog is open and through saving.
        using var база = м.СоздатьКонтекст();
        // A new record goes into the selected group itself, or into the parent of a selected
        // account. For example, an account selected inside group G gives G; with no selection the
        // parent is null.
        Guid? родитель = м.Выбранный is { } в ? (в.Группа ? в.Ид : в.РодительИд) : null;
        // A known id opens the existing record for editing; otherwise a new account or group is
        // prepared under the parent worked out above.
        var карточка = ид is { } есть ? КарточкаСчёта.Правка(база, есть) : КарточкаСчёта.Новый(база, родитель, группа);
        var остаток = РазделСроков.ПодписанноеПоле("Сколько сейчас", РазделСроков.Поле(nameof(КарточкаСчёта.Сколько)));
        // These bindings name КарточкаСчёта properties with no explicit source, so they rely on
        // the card being the data context of the dialog content; the field hides whenever
        // ПоказатьОстаток is false.
        остаток.Bind(IsVisibleProperty, new Binding(nameof(КарточкаСчёта.ПоказатьОстаток)));
        var вид = РазделСроков.ПодписанноеПоле("Вид", РазделСроков.Выбор(nameof(КарточкаСчёта.Виды), nameof(КарточкаСчёта.Вид)));
        вид.Bind(IsVisibleProperty, new Binding(nameof(КарточкаСчёта.ПоказатьВид)));
        // Портфель — у счёта вида «Вложение» (КарточкаСчёта.ПоказатьПортфель): сохранение ставит его на портфель (ОформитьПортфель).
        var портфель = new CheckBox { Content = "Портфель", [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.Портфель)) { Mode = BindingMode.TwoWay },
            [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьПортфель)) };
        // Ставка и начисления, срок вклада — у счёта вида «Деньги» или «Вложение» (КарточкаСчёта.ПоказатьСтавку).
        var ставка = new StackPanel { Spacing = 6, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьСтавку)), Children =
        {
            РазделСроков.ПодписанноеПоле("Ставка, % годовых", РазделСроков.Поле(nameof(КарточкаСчёта.Ставка))),
            РазделСроков.ПодписанноеПоле("Начисляют", РазделСроков.Выбор(nameof(КарточкаСчёта.КакЧастоНачисляют), nameof(КарточкаСчёта.КакЧастоНачисляютВыбор))),
            new CheckBox { Content = "и выплачивают каждый день", [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ВыплатаКаждыйДень)), [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьВыплатуКаждыйДень)) },
            РазделСроков.ПодписанноеПоле("День начисления", new TextBox { PlaceholderText = "пусто — последний день", [!TextBox.TextProperty] = new Binding(nameof(КарточкаСчёта.ДеньНачисления)) { Mode = BindingMode.TwoWay }, [!IsEnabledProperty] = new Binding(nameof(КарточкаСчёта.МожноДеньНачисления)) }),
            new CheckBox { Content = "Проценты приходят на другой счёт", [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ПроцентыНаДругой)) },
            new Border { Child = new ПолеВыбора { [!DataContextProperty] = new Binding(nameof(КарточкаСчёта.СчётПроцентов)) }, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПроцентыНаДругой)) },
            РазделСроков.ПодписанноеПоле("Срок вклада до", new CalendarDatePicker { [!CalendarDatePicker.SelectedDateProperty] = new Binding(nameof(КарточкаСчёта.ДатаОкончания)) { Mode = BindingMode.TwoWay } }),
            new TextBlock { Text = "Ставка задана, а денег на счёте нет.", Opacity = 0.7, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПустоПриСтавке)) },
        } };
        // Кредитный лимит и день платежа — у денежного счёта (КарточкаСчёта.ПоказатьКредитку); день и «вычесть» — при лимите.
        var кредитка = new StackPanel { Spacing = 6, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьКредитку)), Children =
        {
            РазделСроков.ПодписанноеПоле("Кредитный лимит", РазделСроков.Поле(nameof(КарточкаСчёта.КредитныйЛимит))),
            РазделСроков.ПодписанноеПоле("День платежа", new TextBox { [!TextBox.TextProperty] = new Binding(nameof(КарточкаСчёта.ДеньПлатежа)) { Mode = BindingMode.TwoWay }, [!IsEnabledProperty] = new Binding(nameof(КарточкаСчёта.ЕстьЛимит)) }),
            new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding(nameof(КарточкаСчёта.ЛимитПоверхОстатка)), [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЕстьЛимитПоверхОстатка)) },
            new CheckBox { [!ContentProperty] = new Binding(nameof(КарточкаСчёта.ПодписьВычесть)), [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ВычестьЛимит)), [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЕстьЛимитПоверхОстатка)) },
        } };
        // «Чей счёт» / «Чьи счета группы» и пояснение к нему (КарточкаСчёта.ЕстьЗонаЧей).
        var хозяин = РазделСроков.Выбор(nameof(КарточкаСчёта.Хозяева), nameof(КарточкаСчёта.Чей));
        // The owner selector stays inside the zone but is disabled unless ПоказатьЧей is true; the
        // whole zone hides on ЕстьЗонаЧей.
        хозяин.Bind(IsEnabledProperty, new Binding(nameof(КарточкаСчёта.ПоказатьЧей)));
        var чей = new Grid { ColumnDefinitions = new ColumnDefinitions("170,*"), [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЕстьЗонаЧей)), [!ToolTip.TipProperty] = new Binding(nameof(КарточкаСчёта.ПояснениеЧей)),
            Children = { new TextBlock { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding(nameof(КарточкаСчёта.ПодписьЧей)) }, РазделСроков.ВоВторойСтолбец(хозяин) } };
        // «Цвет и значок»: «Изменить» раскрывает выбор, «Свернуть» прячет (КарточкаСчёта.ПодписьОформления); значка у группы нет.
        var цвет = new ComboBox { MinWidth = 120, [!ItemsControl.ItemsSourceProperty] = new Binding(nameof(КарточкаСчёта.Палитра)), [!ComboBox.SelectedItemProperty] = new Binding(nameof(КарточкаСчёта.ВыбранныйЦвет)) { Mode = BindingMode.TwoWay },
            ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<ЦветМетки>((_, _) => new Border { Width = 60, Height = 14, CornerRadius = new Avalonia.CornerRadius(3), [!Border.BackgroundProperty] = new Binding(nameof(ЦветМетки.Кисть)) }) };
        // Visible only for accounts, so a group offers a colour but no icon.
        var значок = new ComboBox { MinWidth = 160, [!ItemsControl.ItemsSourceProperty] = new Binding(nameof(КарточкаСчёта.Значки)), [!ComboBox.SelectedItemProperty] = new Binding(nameof(КарточкаСчёта.ВыбранныйЗначок)) { Mode = BindingMode.TwoWay }, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЭтоСчёт)) };
        var безЦвета = new Button { Content = "Без цвета", [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЕстьЦвет)) };
        // The clear buttons call the card directly; their own visibility follows ЕстьЦвет and
        // ЕстьЗначок, so each one disappears once its value is cleared.
        безЦвета.Click += (_, _) => карточка.СнятьЦвет();
        var безЗначка = new Button { Content = "Без значка", [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЕстьЗначок)) };
        безЗначка.Click += (_, _) => карточка.СнятьЗначок();
        var оформление = РазделСроков.ПодписанноеПоле("Цвет и значок", new StackPanel { Spacing = 6, Children =
        {
            new Avalonia.Controls.Primitives.ToggleButton { [!ContentProperty] = new Binding(nameof(КарточкаСчёта.ПодписьОформления)), [!Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьОформление)) { Mode = BindingMode.TwoWay } },
            new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьОформление)), Children = { цвет, значок } },
            new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьОформление)), Children = { безЦвета, безЗначка } },
        } });
        // Проект — у вложения и имущества; «завести» — пока выбрано «— без проекта —» (КарточкаСчёта.МожноЗавестиПроект).
        var проект = new StackPanel { Spacing = 6, [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ПоказатьПроект)), Children =
        {
            РазделСроков.ПодписанноеПоле("Проект", РазделСроков.Выбор(nameof(КарточкаСчёта.Проекты), nameof(КарточкаСчёта.Проект))),
            new CheckBox { Content = "Завести проект с именем счёта", [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ЗавестиПроект)), [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.МожноЗавестиПроект)) },
        } };
        var единица = РазделСроков.Выбор(nameof(КарточкаСчёта.Единицы), nameof(КарточкаСчёта.Единица));
        // The unit can be changed only while the card allows it through МожноМенятьЕдиницу;
        // otherwise the current unit stays shown but locked.
        единица.Bind(IsEnabledProperty, new Binding(nameof(КарточкаСчёта.МожноМенятьЕдиницу)));
        var банк = РазделСроков.ПодписанноеПоле("Банк", new AutoCompleteBox { [!AutoCompleteBox.TextProperty] = new Binding(nameof(КарточкаСчёта.Банк)) { Mode = BindingMode.TwoWay },
            [!AutoCompleteBox.ItemsSourceProperty] = new Binding(nameof(КарточкаСчёта.ИзвестныеБанки)) });
        банк.Bind(IsVisibleProperty, new Binding(nameof(КарточкаСчёта.ЭтоСчёт)));
        var внеИтогов = new CheckBox { Content = "Вне итогов", [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ВнеИтогов)) { Mode = BindingMode.TwoWay },
            [!IsEnabledProperty] = new Binding(nameof(КарточкаСчёта.ВнеИтоговМеняется)), [!ToolTip.TipProperty] = new Binding(nameof(КарточкаСчёта.ПояснениеВнеИтогов)) };
        var справка = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding(nameof(КарточкаСчёта.НачальныйОстатокСправка)),
            [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.ЕстьНачальныйОстатокСправка)) };
        // Переключатель «Группа»: у новой записи или у пустой — без движений и вложенных (КарточкаСчёта.МожноПереключать).
        var вГруппу = new CheckBox { Content = "Группа", [!CheckBox.IsCheckedProperty] = new Binding(nameof(КарточкаСчёта.ЭтоГруппа)) { Mode = BindingMode.TwoWay },
            [!IsEnabledProperty] = new Binding(nameof(КарточкаСчёта.МожноПереключать)), [!ToolTip.TipProperty] = new Binding(nameof(КарточкаСчёта.Пояснение)) };
        // Название занято архивным счётом — галка «переименовать архивный» и «Сохранить» ещё раз.
        var освободить = new CheckBox { [!ContentProperty] = new Binding(nameof(КарточкаСчёта.ПодписьОсвобождения)), [!IsVisibleProperty] = new Binding(nameof(КарточкаСчёта.МожноОсвободитьИмя)) };
        // The save callback checks the release checkbox at click time: when it is ticked, the
        // archived namesake is renamed before saving, and otherwise a plain save runs. The
        // controls are passed in the order the form shows them. The tree is reread onto the saved
        // id only when the dialog reports success and the card has a Записан id.
        if (await РазделСроков.ДиалогКарточки(карточка.Заголовок, карточка, () => освободить.IsChecked == true ? карточка.ОсвободитьИмяИСохранить() : карточка.Сохранить(),
                РазделСроков.ПодписанноеПоле("Название", РазделСроков.Поле(nameof(КарточкаСчёта.Название))),
                вГруппу,
                РазделСроков.ПодписанноеПоле("В группе", РазделСроков.Выбор(nameof(КарточкаСчёта.Группы), nameof(КарточкаСчёта.Родитель))),
                РазделСроков.ПодписанноеПоле("Единица", единица),
                вид,
                портфель,
                банк,
                остаток,
                справка,
                внеИтогов,
                ставка,
                кредитка,
                чей,
                проект,
                оформление,
                освободить)
            && карточка.Записан is { } записан)
            м.Перечитать(записан);
    }

    /// <summary>«Excel…»: счета с остатками книгой Excel (СлужбаВыгрузки.Счета).</summary>
    private void ВExcel(object? о, RoutedEventArgs а) => _ = ГотоваяКнига.ВыгрузитьИзБазы(this, "Счета " + DateTime.Today.ToString("yyyy-MM-dd"),
        (база, книга) => new CybeRio.Data.Выгрузка.СлужбаВыгрузки(база).Счета(книга, DateOnly.FromDateTime(DateTime.Today)));
}
