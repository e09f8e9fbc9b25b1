/*
 * The main calendar section view. It arranges the rule list, the rule card and the upcoming
 * schedule for the available width, subscribes to the КалендарьМодель in DataContext, and forwards
 * the card's buttons to that model. Разложить alone decides the layout; size changes, model
 * changes and the place switch all end in it, and it reads and updates Узко and КарточкаНаМесте.
 * When DataContext changes, the page installs the model's unsaved-edit callbacks, so navigation
 * waits for the user's answer. Model operations that return a result go to Пожаловаться, and
 * questions use the local Спросить.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Календарь: правила автоматических сроков — список правил и карточка правила.
/// Правка сохраняется только по кнопке; несохранённую карточку не бросают молча.</summary>
public partial class РазделКалендаря : UserControl
{
    /// <summary>
    /// The model this page is subscribed to, kept so the handler can be removed from it when
    /// DataContext changes.
    /// </summary>
    private КалендарьМодель? _подписана;

    public РазделКалендаря()
    {
        InitializeComponent();
        // The page width and the list width both enter the width test, so a change in either
        // re-runs the layout.
        SizeChanged += (_, _) => Разложить();
        this.FindControl<Border>("СписокПравил")!.SizeChanged += (_, _) => Разложить();
    }

    private void ОтменитьПоследнее(object? отправитель, RoutedEventArgs аргументы)
        => ОтменаВОкне.Отменить(this, ОткудаОтмена.Меню);

    private void ПовторитьОтменённое(object? отправитель, RoutedEventArgs аргументы)
        => ОтменаВОкне.Повторить(this, ОткудаОтмена.Меню);

    /// <summary>Наименьшая ширина ряда, при которой расписание ещё читается рядом с карточкой.</summary>
    public const double НаименьшееПредстоящее = 540;

    /// <summary>
    /// True when the card and the schedule do not fit side by side; recomputed on every Разложить.
    /// </summary>
    public bool Узко { get; private set; }
    /// <summary>
    /// In narrow layout, whether the card (true) or the schedule (false) holds the shared place.
    /// </summary>
    public bool КарточкаНаМесте { get; private set; }

    /// <summary>Ширина карточки, запомненная на то время, пока она разложена в узком окне;
    /// в широком окне она возвращается карточке.</summary>
    private double _ширинаКарточки = double.NaN;

    private void Разложить()
    {
        var список = this.FindControl<Border>("СписокПравил")!;
        var карточка = this.FindControl<Border>("Карточка")!;
        var место = this.FindControl<Panel>("МестоКарточки")!;
        var местоРучки = this.FindControl<Panel>("МестоРучкиКарточки")!;
        var предстоящее = this.FindControl<DockPanel>("Предстоящее")!;
        var выборМеста = this.FindControl<Border>("ВыборМеста")!;
        // Before the first layout the width is 0; returning here avoids choosing narrow mode from
        // it.
        if (Bounds.Width <= 0)
            return;

        // Ширина карточки: запомненная, пока она разложена в узком окне, иначе заданная вёрсткой.
        var ширина = double.IsNaN(_ширинаКарточки)
            ? (double.IsNaN(карточка.Width) ? 440 : карточка.Width)
            : _ширинаКарточки;
        // Example: width 1300, list 300, card 440 leave 1300 − 300 − 12 − 440 = 548, which is not
        // below 540, so the layout is wide; at 1290 the remainder is 538 and the layout is narrow.
        Узко = Bounds.Width - список.Bounds.Width - 12 - ширина < НаименьшееПредстоящее;
        // Narrow width alone is not enough; the card moves into the shared place only while the
        // model has a card.
        var положить = Узко && Модель?.ЕстьКарточка == true;
        if (положить)
        {
            // On entering folded mode, the width is saved and the card's Width is cleared to NaN
            // so it can stretch over columns 2 to 4.
            if (double.IsNaN(_ширинаКарточки))
            {
                _ширинаКарточки = ширина;
                карточка.Width = double.NaN;
            }
            Grid.SetColumn(место, 2);
            Grid.SetColumnSpan(место, 3);
        }
        else
        {
            // Leaving folded mode restores the saved width and clears it, so the next fold saves a
            // fresh one.
            if (!double.IsNaN(_ширинаКарточки))
            {
                карточка.Width = _ширинаКарточки;
                _ширинаКарточки = double.NaN;
            }
            Grid.SetColumn(место, 4);
            Grid.SetColumnSpan(место, 1);
            // The wide layout always resets КарточкаНаМесте, so a later fold starts with the
            // schedule unless something sets the flag.
            КарточкаНаМесте = false;
        }

        // The place selector appears only when folded, and the card's handle only when not folded.
        выборМеста.IsVisible = положить;
        местоРучки.IsVisible = !положить;
        место.IsVisible = !положить || КарточкаНаМесте;
        // В узком окне расписание скрыто, когда карточка занимает его место.
        предстоящее.IsVisible = !положить || !КарточкаНаМесте;
        // In the wide layout both radio buttons end up unchecked.
        this.FindControl<RadioButton>("МестоКарточка")!.IsChecked = положить && КарточкаНаМесте;
        this.FindControl<RadioButton>("МестоПредстоящее")!.IsChecked = положить && !КарточкаНаМесте;
    }

    /// <summary>Поставить карточку в основное место.</summary>
    public void ВыставитьКарточку()
    {
        // Set before Разложить, which reads the flag.
        КарточкаНаМесте = true;
        Разложить();
    }

    private void ПоказатьПредстоящее(object? о, RoutedEventArgs а)
    {
        КарточкаНаМесте = false;
        Разложить();
    }

    private void ПоказатьКарточку(object? о, RoutedEventArgs а) => ВыставитьКарточку();

    /// <summary>Щелчок по правилу в списке выставляет карточку.</summary>
    private void ПравилоЩёлкнуто(object? о, TappedEventArgs а)
    {
        // Only taps inside a ListBoxItem (the source itself included) count, so taps on empty list
        // space leave the place as it is.
        if (а.Source is Visual v && v.FindAncestorOfType<ListBoxItem>(true) is not null)
            ВыставитьКарточку();
    }

    private void МодельСменилась(object? о, PropertyChangedEventArgs а)
    {
        // Only these two properties can change whether there is a card to place.
        if (а.PropertyName is not ("ЕстьКарточка" or "Выбранное"))
            return;
        // Новое правило сразу выставляет карточку.
        if (Модель?.ЭтоНовое == true)
            КарточкаНаМесте = true;
        Разложить();
    }

    private void ВКалендарь(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м)
            _ = ДиалогВыгрузкиКалендаря.Показать(this, м.СоздатьКонтекст, м.ИмяБазы, платная: false);
    }

    protected override void OnDataContextChanged(EventArgs аргументы)
    {
        base.OnDataContextChanged(аргументы);
        // The handler is removed from the old model before the new one is subscribed, so a
        // replaced model no longer calls МодельСменилась.
        if (_подписана is not null)
            _подписана.PropertyChanged -= МодельСменилась;
        _подписана = Модель;
        if (_подписана is not null)
            _подписана.PropertyChanged += МодельСменилась;
        // Re-lays out for the new model's ЕстьКарточка.
        Разложить();

        // Несохранённую карточку не бросают молча: модель не навигирует сама, а эта страница
        // спрашивает, сохранить ли, и переходит уже после ответа.
        if (Модель is { } м)
        {
            // Both callbacks are replaced for every new model, so questions always go through this
            // page.
            м.СпроситьОНесохранённом = куда => СпроситьИПерейти(куда);
            м.ОтпуститьНесохранённое = ОтпуститьКарточку;
        }
    }

    private async Task СпроситьИПерейти(ПравилоПоказ куда)
    {
        var м = Модель;
        if (м is null)
            return;
        // The move happens only when ОтпуститьКарточку returns true; otherwise the current card
        // stays.
        if (await ОтпуститьКарточку())
            м.ПерейтиК(куда);
    }

    // ---------------------------------------------------------------- расписание сеткой

    private void ПоказатьСписок(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м)
            м.Сеткой = false;
    }

    private void ПоказатьСетку(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м)
            м.Сеткой = true;
    }

    /// <summary>
    /// -1 and 1 page the grid by a month; 0 is passed for the today button.
    /// </summary>
    private void МесяцНазад(object? о, RoutedEventArgs а) => Модель?.МесяцСетки(-1);
    private void МесяцВперёд(object? о, RoutedEventArgs а) => Модель?.МесяцСетки(1);
    private void СеткаСегодня(object? о, RoutedEventArgs а) => Модель?.МесяцСетки(0);

    private void Сохранить(object? о, RoutedEventArgs а)
    {
        // Only a failed save that names a ПолеБеды schedules the scroll.
        if (Модель is { } м && !м.Сохранить() && м.ПолеБеды is not null)
            // Поле с ошибкой может оказаться за краем прокрутки — доводим его до виду после раскладки.
            Dispatcher.UIThread.Post(КПолюБеды, DispatcherPriority.Background);
    }

    /// <summary>Прокрутить карточку так, чтобы рамка с ошибкой оказалась на виду.</summary>
    private void КПолюБеды()
    {
        var прокрутка = this.FindControl<ScrollViewer>("ПрокруткаКарточки");
        if (прокрутка?.Content is not Visual тело)
            return;
        // Takes the first visible Border, in visual-tree order, that has both classes рамка and
        // беда.
        var рамка = тело.GetVisualDescendants().OfType<Border>().FirstOrDefault(
            б => б.Classes.Contains("рамка") && б.Classes.Contains("беда")
                 && б.IsEffectivelyVisible);
        // The frame's top-left corner in the content's coordinates; if it cannot be mapped,
        // nothing scrolls.
        if (рамка?.TranslatePoint(default, тело) is not { } в)
            return;
        var верх = прокрутка.Offset.Y;
        var низ = верх + прокрутка.Viewport.Height;
        // Scrolls when the frame comes within 8 px of either viewport edge or past it; for
        // example, a frame at Y 900 with offset 0 and viewport 600 moves the offset to 840,
        // leaving 60 px above it.
        if (в.Y < верх + 8 || в.Y + рамка.Bounds.Height > низ - 8)
            прокрутка.Offset = new Vector(прокрутка.Offset.X, Math.Max(0, в.Y - 60));
    }

    // ---------------------------------------------------------------- свойства правила

    /// <summary>Раскрыть или свернуть подробности правила.</summary>
    private void ПереключитьПодробности(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м)
            м.ПодробноПравило = !м.ПодробноПравило;
    }

    // ---------------------------------------------------------------- день сеткой

    private void РазбитьНаЧасти(object? о, RoutedEventArgs а) => Модель?.РазбитьНаЧасти();

    private void ДобавитьСтроку(object? о, RoutedEventArgs а) => Модель?.ДобавитьСтроку();

    private void УбратьСтроку(object? о, RoutedEventArgs а)
    {
        // Acts only for a Button whose Tag is a СтрокаСоставаПоказ.
        if (о is Button { Tag: СтрокаСоставаПоказ строка }
            && Модель is { } м)
            м.УбратьСтроку(строка);
    }

    private void Отменить(object? о, RoutedEventArgs а) => Модель?.Отменить();

    private async void Удалить(object? о, RoutedEventArgs а)
    {
        if (Модель is null)
            return;
        // Rules with ОтСтавкиСчёта are deleted without the confirmation.
        if (Модель.ОтСтавкиСчёта)
        {
            Пожаловаться(Модель.Удалить());
            return;
        }
        if (!await Спросить("Удалить правило",
                $"Удалить правило «{Модель.Название}»? Незаведённые сроки уйдут, проведённые записи останутся в ленте.",
                "Удалить"))
            return;
        Пожаловаться(Модель.Удалить());
    }

    private void ПропуститьБлижайшую(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м)
            Пожаловаться(м.ПропуститьБлижайшую());
    }

    private void СкрытьПодсказку(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м)
            м.ПодсказкаВидна = false;
    }

    private void ПоказыватьДольше(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } м)
            return;
        // ПоказыватьДольше is an optional callback; the list reloads whether or not it is set.
        м.ПоказыватьДольше?.Invoke();
        м.Перечитать();
    }

    /// <summary>Новое напоминание о платеже; после сохранения список перечитывается.</summary>
    private async void НовоеНапоминание(object? о, RoutedEventArgs а)
    {
        var м = Модель;
        if (м is not null
            && await ДиалогНапоминанияПлатежа.Показать(м.СоздатьКонтекст))
            м.Перечитать();
    }

    /// <summary>Щелчок по сроку в дне сетки: один срок открывается сразу, из нескольких
    /// выбирают в меню.</summary>
    private void ОткрытьСрокДня(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: ДеньСетки день })
            return;
        // Marked handled so the click does not also reach the day cell's containers.
        а.Handled = true;
        if (день.Сроки.Count == 1)
        {
            _ = ОткрытьСрок(день.Сроки[0]);
            return;
        }
        var меню = new MenuFlyout();
        foreach (var срок in день.Сроки)
        {
            var пункт = new MenuItem
            {
                Header = срок.Подсказка,
                Icon = new Значок
                {
                    Размер = 15, Что = срок.Вид == ВидСрока.Платёж ? Значки.Сроки.Платёж : Значки.Рельса.Сроки,
                },
            };
            // Each menu item's handler captures its own срок, because the foreach variable is
            // fresh on each pass.
            пункт.Click += (_, _) => _ = ОткрытьСрок(срок);
            меню.Items.Add(пункт);
        }
        меню.ShowAt(о as Control);
    }

    private async Task ОткрытьСрок(СрокДня срок)
    {
        if (Модель is not { } м)
            return;
        if (срок.Вид == ВидСрока.Платёж)
        {
            // Платёж открывают диалогом напоминания, остальные сроки — карточкой срока.
            if (await ДиалогНапоминанияПлатежа.Показать(м.СоздатьКонтекст, срок.Ид))
                м.Перечитать();
        }
        else if (TopLevel.GetTopLevel(this)?.DataContext is ГлавнаяМодель гл)
        {
            // The list reloads after the card closes, whatever the card returned.
            await РазделСроков.Карточка(гл.Сроки, срок.Ид, null, this, м.СоздатьКонтекст, null, null);
            м.Перечитать();
        }
    }

    private void Остановить(object? о, RoutedEventArgs а)
    { if (Модель is { } м) Пожаловаться(м.Остановить()); }

    private void Возобновить(object? о, RoutedEventArgs а)
    { if (Модель is { } м) Пожаловаться(м.Возобновить()); }

    /// <summary>Снять паузу.</summary>
    private void СнятьПаузу(object? о, RoutedEventArgs а)
    { if (Модель is { } м) Пожаловаться(м.Пауза(null)); }

    /// <summary>Сроки до даты не заводятся, с неё правило продолжает само.</summary>
    private async void ПаузаДо(object? о, RoutedEventArgs а)
    {
        if (Модель is null)
            return;
        // The picker starts one month from today.
        var выбор = new CalendarDatePicker
        {
            SelectedDate = DateTime.Today.AddMonths(1),
            Width = 200, HorizontalAlignment = HorizontalAlignment.Left,
        };
        var диалог = new FAContentDialog
        {
            Title = "Приостановить до…",
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Text = "Сроки до этой даты не заводятся; с неё правило продолжит работать само.",
                        TextWrapping = TextWrapping.Wrap, MaxWidth = 380 },
                    выбор,
                },
            },
            PrimaryButtonText = "Приостановить",
            CloseButtonText = "Отмена",
        };
        // Cancel, or a cleared date, leaves the rule unchanged.
        if (await диалог.ShowAsync() != FAContentDialogResult.Primary || выбор.SelectedDate is not { } дата)
            return;
        // DateOnly.FromDateTime drops the time part of the picked date.
        Пожаловаться(Модель.Пауза(DateOnly.FromDateTime(дата)));
    }

    private void ПропуститьСрок(object? о, RoutedEventArgs а)
    {
        // The row comes from the button's Tag, so each row's button skips its own deadline.
        if (о is Button { Tag: СтрокаКалендаря строка } && Модель is { } м)
            Пожаловаться(м.Пропустить(строка));
    }

    private void ВернутьСрок(object? о, RoutedEventArgs а)
    {
        if (о is Button { Tag: СтрокаКалендаря строка } && Модель is { } м)
            Пожаловаться(м.Вернуть(строка));
    }

    // ---------------------------------------------------------------- прочее

    private async Task<bool> Спросить(string заголовок, string вопрос, string действие)
    {
        // A plain confirmation dialog; it returns true only when the action button is pressed.
        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = вопрос, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            PrimaryButtonText = действие,
            CloseButtonText = "Отмена",
        };
        return await диалог.ShowAsync() == FAContentDialogResult.Primary;
    }

}
