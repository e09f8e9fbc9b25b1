using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using CybeRio.Data.Настройки;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    /// <summary>
    /// Шапка планов растягивается по ширине вида: при заметном изменении ширины
    /// пролёт шапки пересчитывается у всех её строк.
    /// </summary>
    private void ОбновитьШириныШапкиПланов(double ширинаВида)
    {
        // Changes of less than half a pixel are ignored, so small layout jitter does not rewalk
        // every row grid.
        if (Math.Abs(ширинаВида - _ширинаВида) < 0.5)
            return;
        // The width is stored before the DataContext check. Without a model, the same width will
        // not trigger another pass later.
        _ширинаВида = ширинаВида;
        if (DataContext is not ГлавнаяМодель модель)
            return;

        foreach (var имя in new[] { "СписокРеестра", "ЗакреплённыеПланы" })
            if (this.FindControl<ListBox>(имя) is { } список)
                foreach (var сетка in список.GetVisualDescendants().OfType<Grid>()
                             .Where(г => г.Classes.Contains("сеткаСтроки") && г.DataContext is СтрокаРеестра { ШапкаПланов: true }))
                    ПоставитьПролётШапки(сетка, модель);
    }

    /// <summary>
    /// Сколько столбцов занимает надпись шапки: до первой видимой колонки прихода,
    /// расхода или остатка, иначе до конца раскладки.
    /// </summary>
    public static int ПролётШапки(System.Collections.Generic.IReadOnlyList<МестоКолонки> места,
                                  System.Func<КолонкаЛенты, bool> видно)
    {
        for (var i = 0; i < места.Count; i++)
        {
            var колонка = места[i].Колонка;
            if ((колонка == КолонкаЛенты.Доход || колонка == КолонкаЛенты.Расход || колонка == КолонкаЛенты.Остаток) && видно(колонка))
                return Math.Max(1, 1 + i);
        }
        return 1 + места.Count;
    }

    /// <summary>
    /// Ширина колонки даты: не меньше принятой и растёт под число знаков даты
    /// (или даты со временем).
    /// </summary>
    public static double ШиринаКолонкиДаты(ГлавнаяМодель модель) =>
        Math.Max(ШиринаДаты, 40 + 6.5 * Math.Max(модель.СтолбецВремя ? 11 : 5, модель.ЗнаковДаты));

    /// <summary>
    /// Полотно ленты не уже вида, не уже 900 и не уже, чем требуют видимые колонки.
    /// </summary>
    private void ОбновитьШиринуПолотна()
    {
        if (this.FindControl<ScrollViewer>("ПрокруткаЛенты") is not { } прокрутка ||
            this.FindControl<DockPanel>("ПолотноЛенты") is not { } полотно ||
            DataContext is not ГлавнаяМодель модель)
            return;

        // The canvas width is the largest of 900, the viewport width and the width the columns
        // request. The columns never get squeezed below that floor, and wider content scrolls.
        полотно.Width = Math.Max(Math.Max(900, прокрутка.Viewport.Width), ЗапрошеннаяШирина(модель));
    }

    /// <summary>Вид сменил размер — полотно ленты и шапка планов встают по новой ширине.</summary>
    private void ПрокруткаСменилась(object? отправитель, SizeChangedEventArgs аргументы)
    {
        ОбновитьШиринуПолотна();
        ОбновитьШириныШапкиПланов(аргументы.NewSize.Width);
    }

    private static double ЗапрошеннаяШирина(ГлавнаяМодель модель)
    {
        const double границаДаты = 30;
        const double граница = 20;
        // The date column and its two margins are always counted. Only visible columns add to the
        // total, and a colonka with no saved width uses the same defaults as the star columns
        // here: 200 for Статья and 140 for Примечание.
        var ширина = ШиринаКолонкиДаты(модель) + границаДаты + граница;
        foreach (var место in модель.РаскладкаКолонок)
        {
            if (Видно(модель, место.Колонка))
                ширина += место.Ширина ?? (место.Колонка == КолонкаЛенты.Статья ? 200 :
                                           место.Колонка == КолонкаЛенты.Примечание ? 140 :
                                           РаскладкаЛенты.ШиринаИзКоробки(место.Колонка));
        }
        return ширина;
    }

    private static GridLength Ширина(МестоКолонки место, КолонкаЛенты колонка)
    {
        // A saved width always wins. Otherwise Статья and Примечание share the free space 3:2,
        // and the other columns take their default pixel width.
        if (место.Ширина is { } ширина)
            return new GridLength(ширина);
        return колонка switch
        {
            КолонкаЛенты.Статья => new GridLength(3, GridUnitType.Star),
            КолонкаЛенты.Примечание => new GridLength(2, GridUnitType.Star),
            _ => new GridLength(РаскладкаЛенты.ШиринаИзКоробки(колонка)),
        };
    }

    private static bool Видно(ГлавнаяМодель модель, КолонкаЛенты колонка) => колонка switch
    {
        КолонкаЛенты.Проект => модель.СтолбецПроект,
        КолонкаЛенты.Где => модель.СтолбецГде,
        КолонкаЛенты.Счёт => модель.СтолбецСчёт,
        КолонкаЛенты.Кто => модель.СтолбецКто,
        КолонкаЛенты.Кому => модель.СтолбецКому,
        КолонкаЛенты.Примечание => модель.СтолбецПримечание,
        КолонкаЛенты.Остаток => модель.ЕстьКолонкаОстатка,
        _ => true,
    };

    /// <summary>Колонка ячейки по её исходному столбцу, запомненному до перестановки.</summary>
    private static КолонкаЛенты? ЛогическаяКолонка(Control ребёнок)
    {
        var столбец = ребёнок.GetValue(ИсходнаяКолонкаProperty);
        // A negative value means no column has been stored yet. The first call saves the column
        // from the markup, so later rearranging of Grid.Column cannot change which logical column
        // the cell belongs to.
        if (столбец < 0)
            ребёнок.SetValue(ИсходнаяКолонкаProperty, столбец = Grid.GetColumn(ребёнок));
        return столбец switch
        {
            1 => КолонкаЛенты.Статья,
            2 => КолонкаЛенты.Проект,
            3 => КолонкаЛенты.Где,
            4 => КолонкаЛенты.Счёт,
            5 => КолонкаЛенты.Кто,
            6 => КолонкаЛенты.Кому,
            7 => КолонкаЛенты.Примечание,
            8 => КолонкаЛенты.Доход,
            9 => КолонкаЛенты.Расход,
            10 => КолонкаЛенты.Остаток,
            _ => null,
        };
    }

    /// <summary>
    /// Ручки перекладываются, только когда сдвинулись фактические границы столбцов
    /// шапки, и не во время перетаскивания.
    /// </summary>
    private void РазложитьРучкиЕслиГраницыСдвинулись(Grid шапка)
    {
        if (_тянем is not null)
            return;
        // Each column width is rounded to a whole pixel and joined into a string key. Relayouts
        // that change nothing visible then skip rebuilding the handles.
        var границы = string.Join(",", шапка.ColumnDefinitions.Select(к => Math.Round(к.ActualWidth)));
        if (границы == _границыРучек)
            return;
        _границыРучек = границы;
        РазложитьРучки();
    }

    private void РазложитьРучки()
    {
        if (DataContext is not ГлавнаяМодель модель ||
            this.FindControl<Grid>("СеткаШапки") is not { } шапка ||
            this.FindControl<Canvas>("РучкиШирины") is not { } канва)
            return;

        // During a drag the existing handles are only moved. Rebuilding them would drop the Border
        // that holds pointer capture.
        if (_тянем is { } тянемая)
        {
            foreach (var ручка in канва.Children.OfType<Border>())
                if (ручка.Tag is КолонкаЛенты колонка && ПравыйКрай(шапка, модель, колонка) is { } края)
                    Canvas.SetLeft(ручка, края - ШиринаРучки / 2);
            return;
        }

        канва.Children.Clear();
        var места = модель.РаскладкаКолонок;
        for (var i = 0; i < места.Count; i++)
        {
            var колонка = места[i].Колонка;
            // Grid column 1 + i is indexed directly, so the header grid must have at least one
            // more column than the layout. Zero-width columns get no handle.
            if (!Видно(модель, колонка) || шапка.ColumnDefinitions[1 + i].ActualWidth <= 0)
                continue;
            if (ПравыйКрай(шапка, модель, колонка) is not { } край)
                continue;

            var черта = new Border { Width = 1, HorizontalAlignment = HorizontalAlignment.Center };
            черта[!Border.BackgroundProperty] = new DynamicResourceExtension("Черта");

            var ручка = new Border
            {
                Width = ШиринаРучки,
                Height = шапка.Bounds.Height > 0 ? шапка.Bounds.Height : 30,
                Background = Brushes.Transparent,
                Cursor = new Cursor(StandardCursorType.SizeWestEast),
                Tag = колонка,
                Child = черта,
                [ToolTip.TipProperty] = $"Потяните, чтобы изменить ширину колонки «{РаскладкаЛенты.Имя(колонка)}»",
            };
            Canvas.SetLeft(ручка, край - ШиринаРучки / 2);
            ручка.PointerEntered += (_, _) => { черта.Width = 3; черта[!Border.BackgroundProperty] = new DynamicResourceExtension("Акцент"); };
            ручка.PointerExited += (_, _) =>
            {
                if (_тянем is not null)
                    return;
                черта.Width = 1;
                черта[!Border.BackgroundProperty] = new DynamicResourceExtension("Черта");
            };
            ручка.PointerPressed += РучкаВзята;
            ручка.PointerMoved += РучкуТянут;
            ручка.PointerReleased += РучкуОтпустили;
            // If capture is lost without a release, for example when focus is taken, the drag is
            // still ended and the layout is saved.
            ручка.PointerCaptureLost += (_, _) => { if (_тянем is not null) ОтпуститьГраницу(); };
            канва.Children.Add(ручка);
        }
    }

    /// <summary>Правый край колонки в пикселях шапки по фактическим ширинам её сетки.</summary>
    private static double? ПравыйКрай(Grid шапка, ГлавнаяМодель модель, КолонкаЛенты колонка)
    {
        var нарастающий = шапка.ColumnDefinitions[0].ActualWidth;
        var места = модель.РаскладкаКолонок;
        for (var i = 0; i < места.Count; i++)
        {
            нарастающий += шапка.ColumnDefinitions[1 + i].ActualWidth;
            if (места[i].Колонка == колонка)
                return нарастающий;
        }
        return null;
    }

    private void РучкаВзята(object? отправитель, PointerPressedEventArgs аргументы)
    {
        if (отправитель is not Border { Tag: КолонкаЛенты границаКолонка } ||
            this.FindControl<Grid>("СеткаШапки") is not { } шапка ||
            DataContext is not ГлавнаяМодель модель)
            return;

        var места = модель.РаскладкаКолонок.ToList();
        var индекс = места.FindIndex(м => м.Колонка == границаКолонка);
        if (индекс < 0)
            return;

        _тянем = границаКолонка;
        // The drag is relative. The new width is the captured width plus the pointer's shift from
        // where it was pressed.
        _ширинаПриЗахвате = шапка.ColumnDefinitions[1 + индекс].ActualWidth;
        _откудаТянем = аргументы.GetPosition(шапка).X;

        // Растягиваемые колонки левее тянутой, ещё без заданной ширины, встают на свою
        // фактическую ширину как фиксированные, чтобы граница следовала за курсором.
        for (var i = 0; i < индекс; i++)
            if (места[i].Ширина is null && Растягивается(места[i].Колонка) &&
                шапка.ColumnDefinitions[1 + i].ActualWidth is var широта && широта > 0)
                модель.ЗадатьШиринуКолонки(места[i].Колонка, широта, false);

        аргументы.Pointer.Capture((IInputElement)отправитель);
        аргументы.Handled = true;
    }

    private static bool Растягивается(КолонкаЛенты колонка) =>
        колонка == КолонкаЛенты.Статья || колонка == КолонкаЛенты.Примечание;

    private void РучкуТянут(object? отправитель, PointerEventArgs аргументы)
    {
        if (_тянем is null || DataContext is not ГлавнаяМодель ||
            this.FindControl<Grid>("СеткаШапки") is not { } шапка)
            return;

        // Кнопку отпустили за окном — отпускания не будет, границу отпускаем при первом движении без кнопки.
        if (!аргументы.GetCurrentPoint(шапка).Properties.IsLeftButtonPressed &&
            !Equals(аргументы.Pointer.Captured, отправитель))
        {
            ОтпуститьГраницу();
            return;
        }

        ТянутьДо(аргументы.GetPosition(шапка).X);
    }

    private void ОтпуститьГраницу()
    {
        _тянем = null;
        (DataContext as ГлавнаяМодель)?.ЗаписатьРаскладкуКолонок();
        РазложитьРучки();
    }

    private void ТянутьДо(double x)
    {
        if (_тянем is not { } колонка || DataContext is not ГлавнаяМодель модель)
            return;
        // The width never drops below 60. The saving flag is false on every move, and the layout
        // is written once on release.
        модель.ЗадатьШиринуКолонки(колонка, Math.Max(60, _ширинаПриЗахвате + x - _откудаТянем), false);
    }

    private void РучкуОтпустили(object? отправитель, PointerReleasedEventArgs аргументы)
    {
        // _тянем is cleared before capture is released, so the PointerCaptureLost handler sees no
        // drag and does not release the border a second time.
        _тянем = null;
        аргументы.Pointer.Capture(null);
        ОтпуститьГраницу();
    }

    /// <summary>
    /// Шапка и закреплённые планы получают справа отступ на ширину полосы прокрутки
    /// списка, чтобы их столбцы совпадали со строками реестра.
    /// </summary>
    private void ВыровнятьШапкуПоСписку()
    {
        if (this.FindControl<Border>("ПолосаШапки") is not { } полоса ||
            this.FindControl<ListBox>("СписокРеестра") is not { } список)
            return;
        // The padding equals the list's vertical scrollbar width: outer bounds minus viewport
        // width. It is 0 until the viewport has been measured.
        var подвал = список.Scroll is ScrollViewer { Viewport.Width: > 0 } полотно ? полотно.Bounds.Width - полотно.Viewport.Width : 0;
        if (this.FindControl<ListBox>("ЗакреплённыеПланы") is { } закреплённые)
        {
            var внутренние = new Thickness(0, 0, Math.Max(0, подвал), 0);
            // Padding is assigned only when it differs. This method runs on every LayoutUpdated of
            // the list, and setting the same value would start another layout pass.
            if (закреплённые.Padding != внутренние)
                закреплённые.Padding = внутренние;
        }
        var поля = new Thickness(12, 0, 12 + Math.Max(0, подвал), 0);
        if (полоса.Padding == поля)
            return;
        полоса.Padding = поля;
        // The handles are laid out after the new padding has passed through layout, so their
        // positions come from the updated column widths.
        Avalonia.Threading.Dispatcher.UIThread.Post(РазложитьРучки, Avalonia.Threading.DispatcherPriority.Background);
    }

    /// <summary>Прячет строки панели, чьи записи не входят в список, и возвращает число спрятанных.</summary>
    public static int СпрятатьЧужие(Panel? панель, IEnumerable<object?> записи)
    {
        if (панель is null)
            return 0;
        // Rows are compared by reference, so equal but distinct records still count as foreign.
        var свои = new HashSet<object?>(записи, ReferenceEqualityComparer.Instance);
        var снято = 0;
        foreach (var строка in панель.Children.OfType<ListBoxItem>())
        {
            if (!строка.IsVisible || строка.DataContext is not { } запись || свои.Contains(запись))
                continue;
            строка.IsVisible = false;
            // The row is shown again as soon as it gets a new record. This lets a recycled
            // container come back visible.
            строка.DataContextChanged += ПоказатьПослеСменыКонтекста;
            снято++;
        }
        return снято;
    }

    /// <summary>
    /// Перед заменой ленты фокус со строки списка переводится на сам список,
    /// чтобы он не потерялся вместе с убранной строкой.
    /// </summary>
    private void ЛентаЗаменяется()
    {
        if (TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() is not Visual фокус ||
            this.FindControl<ListBox>("СписокРеестра") is not { } список ||
            ReferenceEquals(фокус, список) ||
            !список.IsVisualAncestorOf(фокус))
            return;
        список.Focus();
    }

    /// <summary>
    /// После сброса ленты пересчёт откладывается на фоновый проход и заказывается
    /// не больше одного раза.
    /// </summary>
    private void ЛентаПересобрана(object? отправитель, NotifyCollectionChangedEventArgs е)
    {
        // Only Reset is handled. The flag merges several resets in one dispatcher turn into a
        // single recount.
        if (е.Action != NotifyCollectionChangedAction.Reset || _раскладкаЗаказана)
            return;
        _раскладкаЗаказана = true;
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            РазложитьСписки();
        }, Avalonia.Threading.DispatcherPriority.Background);
    }

    /// <summary>Новая строка сразу получает текущую раскладку столбцов.</summary>
    private void СеткаСтрокиГотова(object? отправитель, VisualTreeAttachmentEventArgs аргументы)
    {
        if (отправитель is Grid сетка)
            ПрименитьСтолбцы(сетка);
    }

    /// <summary>Когда у сетки строки уже есть все столбцы, ей ставится пролёт шапки.</summary>
    private void СтрокаСеткиСменилась(object? отправитель, EventArgs аргументы)
    {
        if (отправитель is not Grid сетка ||
            DataContext is not ГлавнаяМодель модель ||
            сетка.ColumnDefinitions.Count < 7)
            return;
        ПоставитьПролётШапки(сетка, модель);
    }

    private void ПрименитьСтолбцыВезде()
    {
        ВыровнятьШапкуПоСписку();
        if (this.FindControl<Grid>("СеткаШапки") is { } шапка)
        {
            ПрименитьСтолбцы(шапка);
            ОбновитьШиринуПолотна();
            Avalonia.Threading.Dispatcher.UIThread.Post(РазложитьРучки, Avalonia.Threading.DispatcherPriority.Background);
        }
        foreach (var имя in new[] { "СписокРеестра", "ЗакреплённыеПланы" })
            if (this.FindControl<ListBox>(имя) is { } список)
                foreach (var сетка in список.GetVisualDescendants().OfType<Grid>().Where(г => г.Classes.Contains("сеткаСтроки")))
                    ПрименитьСтолбцы(сетка);
    }

#if ПОВТОР // повтор: построен OnDataContextChanged ниже (лента, модель, подвод, ПрименитьСтолбцыВезде); Реестр.Заменяется и ПослеОтмены есть только у этой версии
    protected override void OnDataContextChanged(EventArgs аргументы)
    {
        base.OnDataContextChanged(аргументы);

        // Every handler is removed from the old model before the new one is attached, so a
        // replaced model does not keep calling into this view.
        if (_модельЛенты is { } прежняя)
        {
            прежняя.Реестр.CollectionChanged -= ЛентаПересобрана;
            прежняя.Реестр.Заменяется -= ЛентаЗаменяется;
            прежняя.ЗакреплённаяШапка.CollectionChanged -= ЛентаПересобрана;
            прежняя.PropertyChanged -= МодельИзменилась;
            прежняя.Отменено -= ПослеОтмены;
            прежняя.ПросьбаПодвести -= ПодвестиПоПросьбе;
            _модельЛенты = null;
        }

        if (DataContext is not ГлавнаяМодель модель)
            return;

        _модельЛенты = модель;
        модель.Реестр.CollectionChanged += ЛентаПересобрана;
        модель.Реестр.Заменяется += ЛентаЗаменяется;
        модель.ЗакреплённаяШапка.CollectionChanged += ЛентаПересобрана;
        модель.PropertyChanged += МодельИзменилась;
        модель.Отменено += ПослеОтмены;
        модель.ПросьбаПодвести += ПодвестиПоПросьбе;
        ПрименитьСтолбцыВезде();

        // LayoutUpdated is subscribed to only once for the lifetime of the view, because the
        // lambda cannot be removed on a later DataContext change.
        if (!_шапкаСледитЗаСписком && this.FindControl<ListBox>("СписокРеестра") is { } список)
        {
            _шапкаСледитЗаСписком = true;
            список.LayoutUpdated += (_, _) => ВыровнятьШапкуПоСписку();
        }
    }
#endif

    /// <summary>Модель ленты просит подвести к показанной записи (переходы из других разделов).</summary>
    protected override void OnDataContextChanged(EventArgs аргументы)
    {
        base.OnDataContextChanged(аргументы);
        if (_модельЛенты is { } прежняя)
        {
            прежняя.ПросьбаПодвести -= ПодвестиПоПросьбе;
            прежняя.Реестр.CollectionChanged -= ЛентаПересобрана;
            прежняя.ЗакреплённаяШапка.CollectionChanged -= ЛентаПересобрана;
            прежняя.PropertyChanged -= МодельИзменилась;
        }
        _модельЛенты = DataContext as ГлавнаяМодель;
        if (_модельЛенты is not { } модель) return;
        модель.ПросьбаПодвести += ПодвестиПоПросьбе;
        модель.Реестр.CollectionChanged += ЛентаПересобрана;
        модель.ЗакреплённаяШапка.CollectionChanged += ЛентаПересобрана;
        модель.PropertyChanged += МодельИзменилась;
        ПрименитьСтолбцыВезде();
    }

    /// <summary>Сменились раскладка или видимость колонок — столбцы шапки и строк встают заново.</summary>
    private void МодельИзменилась(object? отправитель, System.ComponentModel.PropertyChangedEventArgs аргументы)
    {
        if (аргументы.PropertyName is nameof(ГлавнаяМодель.РаскладкаКолонок) or nameof(ГлавнаяМодель.ЕстьКолонкаОстатка)
            or nameof(ГлавнаяМодель.ЗнаковДаты) or nameof(ГлавнаяМодель.СтолбецВремя) or nameof(ГлавнаяМодель.СтолбецПроект)
            or nameof(ГлавнаяМодель.СтолбецГде) or nameof(ГлавнаяМодель.СтолбецСчёт) or nameof(ГлавнаяМодель.СтолбецКто)
            or nameof(ГлавнаяМодель.СтолбецКому) or nameof(ГлавнаяМодель.СтолбецПримечание))
            ПрименитьСтолбцыВезде();
    }
}
