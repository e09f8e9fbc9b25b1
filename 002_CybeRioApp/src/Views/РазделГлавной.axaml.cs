using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FluentAvalonia.Core;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Главная доска. Плитки можно перетаскивать, расширять и выключать.
/// Обычный щелчок по плитке открывает её раздел.
/// </summary>
public partial class РазделГлавной : UserControl
{
    private ПеретаскиваниеПлиток? _перетаскивание;
    private DateTime _последнееДействие;

    /// <summary>Создаёт раздел из разметки и ресурсов Avalonia.</summary>
    public РазделГлавной() => InitializeComponent();

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    /// <inheritdoc />
    protected override void OnLoaded(RoutedEventArgs е)
    {
        base.OnLoaded(е);
        if (this.FindControl<ItemsControl>("Доска") is not { } доска || _перетаскивание != null) return;
        доска.AddHandler(Button.ClickEvent, ЩелчокПоДоске);
        _перетаскивание = new ПеретаскиваниеПлиток(
            доска,
            () => Модель?.Плитки ?? [],
            (откуда, куда) => Модель?.ПереставитьПлитку(откуда, куда));
    }

    private ДоскаМодель? Модель => DataContext as ДоскаМодель;

    // ---- напоминания ----

    /// <summary>
    /// Щелчок по напоминанию. Если у него есть отчёт, открывается отчёт. Напоминание о записях открывает первую
    /// запись (<see cref="ДоскаМодель.ПоказатьЗапись"/>). Иначе доска переходит в раздел напоминания.
    /// </summary>
    private void КНапоминанию(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: НапоминаниеДоски н } || Модель is not { } м) return;
        if (н.Отчёт is { } вид && м.ОткрытьОтчёт is { } открыть) { открыть(вид); return; }
        if (н.Куда == 0 && н.Записи is { Count: > 0 } записи && м.ПоказатьЗапись is { } показать)
        {
            if (!показать(записи[0].Ид)) РазделСроков.Сказать("Записи больше нет", "Эту запись уже удалили.");
            return;
        }
        м.Перейти?.Invoke(н.Куда);
    }

    /// <summary>
    /// «ещё» под списком записей показывает их все. Второй щелчок сворачивает список обратно.
    /// </summary>
    private void ПереключитьСписок(object? о, RoutedEventArgs а)
    {
        if (о is Button { Tag: НапоминаниеДоски н } && Модель is { } м) м.ПереключитьСписок(н);
    }

    /// <summary>
    /// Защищает от повторного нажатия. Второй щелчок в течение 600 мс после первого не учитывается.
    /// </summary>
    private bool ТолькоЧтоБыло()
    {
        var сейчас = DateTime.UtcNow;
        if (сейчас - _последнееДействие < TimeSpan.FromMilliseconds(600)) return true;
        _последнееДействие = сейчас;
        return false;
    }

    /// <summary>
    /// Меню переноса записи. В нём готовые даты из <see cref="ДоскаМодель.КудаПеренести"/> и пункт «Другая дата…»
    /// с выбором в календаре. Платёж переносится через <see cref="ДоскаМодель.ПеренестиПлатёж"/>, остальные записи
    /// через <see cref="ДоскаМодель.Перенести"/>.
    /// </summary>
    private void ПеренестиИзПлашки(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: ЗаписьНапоминания н } || Модель is not { } м) return;
        MenuFlyout меню = new() { Placement = PlacementMode.BottomEdgeAlignedRight };
        foreach (var (метка, дата) in ДоскаМодель.КудаПеренести(н.Дата, DateOnly.FromDateTime(DateTime.Today)))
        {
            MenuItem элемент = new() { Header = метка };
            элемент.Click += (_, _) => Сообщить(н.ЭтоПлатёж ? м.ПеренестиПлатёж(н.Ид, дата) : м.Перенести(н.Ид, дата));
            меню.Items.Add(элемент);
        }
        меню.Items.Add(new Separator());
        MenuItem другаяДата = new() { Header = "Другая дата…" };
        другаяДата.Click += async (_, _) =>
        {
            CalendarDatePicker выбор = new() { SelectedDate = н.Дата.ToDateTime(TimeOnly.MinValue), Width = 200, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left };
            FAContentDialog диалог = new()
            {
                Title = "Перенести на…",
                Content = new StackPanel
                {
                    Spacing = 10,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = н.ЭтоПлатёж ? $"Напоминание «{н.Что}» сработает в новый день."
                                : $"«{н.Что}» останется запланированной — уже на новый день.",
                            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                            MaxWidth = 380,
                        },
                        выбор,
                    },
                },
                PrimaryButtonText = "Перенести",
                CloseButtonText = "Отмена",
                DefaultButton = FAContentDialogButton.Primary,
            };
            if (await диалог.ShowAsync() == FAContentDialogResult.Primary && выбор.SelectedDate is { } дата)
                Сообщить(н.ЭтоПлатёж ? м.ПеренестиПлатёж(н.Ид, DateOnly.FromDateTime(дата)) : м.Перенести(н.Ид, DateOnly.FromDateTime(дата)));
        };
        меню.Items.Add(другаяДата);
        меню.ShowAt((Control)о);
    }

    /// <summary>
    /// Отмечает платёж оплаченным сегодня. Повторный щелчок сразу после первого не учитывается.
    /// </summary>
    private void ОплаченоИзПлашки(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: ЗаписьНапоминания н } || Модель is not { } м || ТолькоЧтоБыло()) return;
        Сообщить(м.ОтметитьПлатёж(н.Ид, DateOnly.FromDateTime(DateTime.Today)));
    }

    /// <summary>
    /// «Записать…» у платежа: расход со статьёй, суммой и счётом напоминания; записан — платёж отмечен оплаченным.
    /// </summary>
    private async void ЗаписатьИзПлашки(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: ЗаписьНапоминания н } || Модель is not { } м) return;
        CybeRio.Core.Сущности.Срок? срок;
        using (var база = м.СоздатьКонтекст()) срок = база.Сроки.Find(н.Ид);
        if (срок is null) return;
        if (await БыстраяЗапись.Открыть(this, CybeRio.Core.ВидОперации.Расход, срок.СчётИд, срок.СтатьяИд, в =>
            {
                if (срок.Сумма is > 0) в.Сколько = CybeRio.Core.Деньги.Показать(срок.Сумма.Value, в.Знаков);
                в.Примечание = срок.Название;
            }) is not null)
            Сообщить(м.ОтметитьПлатёж(н.Ид, DateOnly.FromDateTime(DateTime.Today)));
    }

    private void ПоказатьИзПлашки(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: ЗаписьНапоминания н } || Модель is not { } м) return;
        // Запись могли удалить, пока плашка была на экране.
        if (!(м.ПоказатьЗапись?.Invoke(н.Ид) ?? true)) РазделСроков.Сказать("Записи больше нет", "Эту запись уже удалили.");
    }

    /// <summary>Сообщает об отказе, если запись изменить не удалось.</summary>
    private static void Сообщить(ИтогЗаписи итог)
    {
        if (!итог.Удалось) РазделСроков.Сказать("", итог);
    }

    /// <summary>Убирает напоминание с доски.</summary>
    private void СкрытьНапоминание(object? о, RoutedEventArgs а)
    {
        if (о is not Button { Tag: НапоминаниеДоски н }) return;
        Модель?.СкрытьНапоминание(н);
    }

    // ---- цели на доске ----

    /// <summary>Открывает окно новой цели.</summary>
    private void ДобавитьЦель(object? о, RoutedEventArgs а) => _ = ОткрытьЦель();

    /// <summary>
    /// Создание и правка цели идут в одном окне. «Готово» сохраняет цель, а «Убрать цель» её удаляет.
    /// Раскрытый выбор в дереве закрывается при открытии окна и при его закрытии.
    /// </summary>
    private async Task ОткрытьЦель(ОписаниеЦели? существующая = null)
    {
        if (Модель is not { } доска) return;
        using КонтекстБазы база = доска.СоздатьКонтекст();
        ЦельМодель карточка = new(база, существующая);
        ОписаниеЦели? собранная = null;
        ДиалогЦели вид = new() { DataContext = карточка };
        FAContentDialog окно = new()
        {
            Title = существующая == null ? "Цель накопления" : "Цель накопления — правка",
            Content = вид,
            PrimaryButtonText = "Готово",
            SecondaryButtonText = существующая == null ? null : "Убрать цель",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        окно.PrimaryButtonClick += (_, событие) =>
        {
            FADeferral перерыв = событие.GetDeferral();
            собранная = карточка.Собрать();
            событие.Cancel = собранная == null;
            перерыв.Complete();
        };
        окно.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        окно.Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(
            () =>
            {
                вид.ЗабратьФокус();
                ВыборВДереве.ЗакрытьРаскрытый();
            },
            Avalonia.Threading.DispatcherPriority.Background);
        FAContentDialogResult итог = await окно.ShowAsync();
        if (итог == FAContentDialogResult.Primary && собранная != null)
            доска.СохранитьЦель(собранная, карточка.БайтыКартинки, карточка.КартинкаМенялась);
        else if (итог == FAContentDialogResult.Secondary && существующая != null)
            доска.УбратьЦель(существующая.Ид);
    }

    // ---- свой виджет на доске ----

    private void ДобавитьВиджет(object? о, RoutedEventArgs а) => _ = ОткрытьКонструктор();

    /// <summary>
    /// Конструктор и правка своей плитки идут в одном окне шириной до 700. «Готово» сохраняет плитку, новую или
    /// изменённую, а «Убрать плитку» её удаляет.
    /// </summary>
    private async Task ОткрытьКонструктор(ОписаниеВиджета? существующий = null)
    {
        if (Модель is not { } доска) return;
        using КонтекстБазы база = доска.СоздатьКонтекст();
        ВиджетМодель карточка = new(база, существующий);
        ОписаниеВиджета? собранный = null;
        ДиалогВиджета вид = new() { DataContext = карточка };
        FAContentDialog окно = new()
        {
            Title = существующий == null ? "Своё число" : "Своё число — правка",
            Content = вид,
            PrimaryButtonText = "Готово",
            SecondaryButtonText = существующий == null ? null : "Убрать плитку",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
            Resources = { ["ContentDialogMaxWidth"] = 700.0 },
        };
        окно.PrimaryButtonClick += (_, событие) =>
        {
            FADeferral перерыв = событие.GetDeferral();
            собранный = карточка.Собрать();
            событие.Cancel = собранный == null;
            перерыв.Complete();
        };
        окно.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        окно.Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(
            () =>
            {
                вид.ЗабратьФокус();
                ВыборВДереве.ЗакрытьРаскрытый();
            },
            Avalonia.Threading.DispatcherPriority.Background);
        FAContentDialogResult итог = await окно.ShowAsync();
        if (итог == FAContentDialogResult.Primary && собранный != null)
            доска.СохранитьВиджет(собранный);
        else if (итог == FAContentDialogResult.Secondary && существующий != null)
            доска.УбратьВиджет(существующий.Ид);
    }

    /// <summary>
    /// Переключает ширину плитки. Широкая плитка занимает всю ширину ряда.
    /// </summary>
    private void ПереключитьШирину(object? отправитель, RoutedEventArgs аргументы)
    {
        if ((отправитель as Control)?.DataContext is ЭлементДоски элемент) Модель?.ПереключитьШирину(элемент);
    }

    // ---- выключение плиток ----

    /// <summary>
    /// Выключает плитку. Какую именно, говорит ключ в её Tag.
    /// </summary>
    private void СкрытьПлитку(object? отправитель, RoutedEventArgs аргументы)
    {
        if (Модель is not { } м || (отправитель as Control)?.Tag is not string ключ) return;
        switch (ключ)
        {
            case "капитал": м.ЕстьКапитал = false; break;
            case "осталось": м.ЕстьОсталось = false; break;
            case "бюджет": м.ЕстьБюджет = false; break;
            case "можно": м.ЕстьМожно = false; break;
            case "скорость": м.ЕстьСкорость = false; break;
            case "дни": м.ЕстьДни = false; break;
            case "доходрасход": м.ЕстьДоходРасход = false; break;
            case "динамика": м.ЕстьДинамика = false; break;
            case "записи": м.ЕстьЗаписи = false; break;
            case "платежи": м.ЕстьПлатежи = false; break;
            case "счета": м.ЕстьСчета = false; break;
            case "прочность": м.ЕстьПрочность = false; break;
            case "итоги": м.ЕстьИтоги = false; break;
            case "ритм": м.ЕстьРитм = false; break;
            case "товары": м.ЕстьТовары = false; break;
            case "сроки": м.ЕстьСроки = false; break;
        }
    }

    // ---- обычный щелчок по числу ----

    /// <summary>
    /// Каждая плитка открывает свой раздел. Итоги месяца показываются окном прямо на главной.
    /// </summary>
    private void ЩелчокПоДоске(object? отправитель, RoutedEventArgs аргументы)
    {
        if (аргументы.Source is not Button { Classes: var стили } плитка || !стили.Contains("плитка")) return; // элементы меню, иконки — не плитки

        switch (плитка.DataContext)
        {
            // остаток на счетах — страница счетов
            case ПлиткаКапитала:
                Модель?.Открыть(Раздел.Счета);
                break;
            // остаток — отчёты
            case ПлиткаОсталось:
                Модель?.Открыть(Раздел.Отчёты);
                break;
            // бюджет и «можно тратить» — раздел Бюджет
            case ПлиткаБюджета or ПлиткаМожно:
                Модель?.Открыть(Раздел.Бюджет);
                break;
            // скорость трат — отчёты
            case ПлиткаСкорости:
                Модель?.Открыть(Раздел.Отчёты);
                break;
            // дни недели и доходы/расходы — отчёты
            case ПлиткаДнейНедели or ПлиткаДоходРасход:
                Модель?.Открыть(Раздел.Отчёты);
                break;
            // динамика — остатки
            case ПлиткаДинамики:
                Модель?.ОткрытьОстатки();
                break;
            // записи по датам — реестр
            case ПлиткаЗаписей:
                Модель?.Открыть(Раздел.Реестр);
                break;
            // платежи — календарь
            case ПлиткаПлатежей:
                Модель?.Открыть(Раздел.Календарь);
                break;
            // счета — раздел Счета
            case ПлиткаСчетов:
                Модель?.Открыть(Раздел.Счета);
                break;
            // прочность — своё окно
            case ПлиткаПрочности:
                Модель?.ОткрытьПрочность();
                break;
            // итоги месяца — окно на главной
            case ПлиткаИтогов плитковая when Модель?.ИтогиМесяц is { } месяц:
                ДиалогИтоговМесяца.Показать(this, месяц);
                break;
            // ритм трат
            case ПлиткаРитма:
                Модель?.ОткрытьРитм();
                break;
            // товары
            case ПлиткаТоваров:
                Модель?.ОткрытьТовары();
                break;
            // сроки — раздел Сроки
            case ПлиткаСроков:
                Модель?.Открыть(Раздел.Сроки);
                break;
            // цель
            case ПлиткаЦели плитковая:
                _ = ОткрытьЦель(Модель?.НайтиЦель(плитковая.Ид));
                break;
            // свой — конструктор виджета
            case СвояПлитка плитковая:
                _ = ОткрытьКонструктор(Модель?.НайтиВиджет(плитковая.Ид));
                break;
        }
    }
}
