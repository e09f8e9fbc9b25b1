using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;


using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Сценарии;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    private bool _карточкаОткрыта;
    private double _ширинаВида;

    private void ДобавитьРасход(object? отправитель, RoutedEventArgs аргументы)
    {
        Показать(база => new ВводРасхода(база), ввод => new ДиалогРасхода { DataContext = ввод });
    }

    private void ДвойнойЩелчокПоСтатье(object? отправитель, TappedEventArgs аргументы)
    {
        if ((аргументы.Source as Control)?.DataContext is СтрокаОтбораСтатьи строка)
            ОткрытьЗаписьПоСтатье(строка);
    }

    /// <summary>Открыть запись по статье: ветвь сворачивается или раскрывается на месте,
    /// лист берётся в отбор и открывает ввод дохода или расхода.</summary>
    public void ОткрытьЗаписьПоСтатье(СтрокаОтбораСтатьи строка)
    {
        // Rows without an identifier cannot be folded or filtered on, so they are ignored.
        if (DataContext is not ГлавнаяМодель модель || строка.Ид is null) return;
        if (строка.Ветвь)
        {
            // Called without a sender, so the list is found as the one bound to the model's
            // categories.
            var список = this.GetVisualDescendants().OfType<ListBox>()
                .FirstOrDefault(л => л.ItemsSource == модель.Статьи);
            СвёрткаНаМесте.Выполнить(список, строка,
                () => модель.ПереключитьВетвьСтатьи(строка),
                () => модель.Статьи.FirstOrDefault(с => с.Ид == строка.Ид));
            return;
        }
        // The leaf becomes the category filter before the dialog opens, so the new entry starts
        // from that category.
        модель.ОтборСтатьи = строка;
        // The current panel decides between expense and income, not the category itself.
        if (модель.ЭтоРасходыВПанели)
            Показать(база => new ВводРасхода(база), ввод => new ДиалогРасхода { DataContext = ввод });
        else
            Показать(база => new ВводДохода(база), ввод => new ДиалогДохода { DataContext = ввод });
    }

    /// <summary>Новая запись заданного вида: доход, перевод, иначе расход; при открытой карточке — нет.</summary>
    public bool НоваяЗапись(Core.ВидОперации вид)
    {
        // While a card is open nothing is created. The false result tells the caller the request
        // was ignored.
        if (_карточкаОткрыта) return false;
        switch (вид)
        {
            case Core.ВидОперации.Доход: ДобавитьДоход(null, new RoutedEventArgs()); break;
            case Core.ВидОперации.Перевод: ДобавитьПеревод(null, new RoutedEventArgs()); break;
            // Any kind other than income or transfer, including unknown values, opens an expense.
            default: ДобавитьРасход(null, new RoutedEventArgs()); break;
        }
        return true;
    }

    private void ДобавитьДоход(object? отправитель, RoutedEventArgs аргументы)
    {
        Показать(база => new ВводДохода(база), ввод => new ДиалогДохода { DataContext = ввод });
    }

    private void ДобавитьПеревод(object? отправитель, RoutedEventArgs аргументы)
    {
        Показать(база => new ВводПеревода(база), ввод => new ДиалогПеревода { DataContext = ввод });
    }

    private void СнятьОтборСчёта(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.СнятьОтборСчёта();
    }

    private void СнятьОтборСтатьи(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.СнятьОтборСтатьи();
    }

    private void ЗабытьПереход(object? отправитель, RoutedEventArgs аргументы) => (DataContext as ГлавнаяМодель)?.ЗабытьПереход();

    private void ПереключитьВетвьСчёта(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: СтрокаСчёта ветвь } && DataContext is ГлавнаяМодель модель)
            СвёрткаНаМесте.Выполнить(
                (отправитель as Control)?.FindAncestorOfType<ListBox>(),
                ветвь, () => модель.ПереключитьВетвьСчёта(ветвь),
                () => модель.Счета.FirstOrDefault(с => с.Ид == ветвь.Ид));
    }

    private void ПереключитьВетвьСтатьи(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: СтрокаОтбораСтатьи ветвь } && DataContext is ГлавнаяМодель модель)
            СвёрткаНаМесте.Выполнить(
                (отправитель as Control)?.FindAncestorOfType<ListBox>(),
                ветвь, () => модель.ПереключитьВетвьСтатьи(ветвь),
                () => модель.Статьи.FirstOrDefault(с => с.Ид == ветвь.Ид));
    }

    private void ПереключитьВетвьПроекта(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: СтрокаОтбораПроекта ветвь } && DataContext is ГлавнаяМодель модель)
            СвёрткаНаМесте.Выполнить(
                (отправитель as Control)?.FindAncestorOfType<ListBox>(),
                ветвь, () => модель.ПереключитьВетвьПроекта(ветвь),
                () => модель.Проекты.FirstOrDefault(п => п.Ид == ветвь.Ид));
    }

    /// <summary>Раскрыть панель до уровня, заданного в Tag кнопки.</summary>
    private void КУровнюПанели(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель &&
            отправитель is Button { Tag: int уровень })
            модель.РаскрытьПанельДоУровня(уровень);
    }

    private void СкрытьСкоро(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.СкрытьСкоро();
    }

    private void ВыгрузитьПакет(object? отправитель, RoutedEventArgs аргументы)
    {
        ВыгрузитьПакетОбмена();
    }

    /// <summary>«Отменить загрузку…»: выбранная загрузка выписки или чеков убирается целиком (ГлавнаяМодель.ОтменитьЗагрузку).</summary>
    private async void ОтменитьЗагрузку(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        var загрузки = модель.ЗагрузкиДляОтмены();
        if (загрузки.Count == 0) { await Сказать("Отменять нечего", "Загрузок выписок и чеков, которые можно отменить, нет."); return; }
        var список = new ListBox
        {
            ItemsSource = загрузки.Select(з => $"{з.Загрузка.КогдаUtc.ToLocalTime():dd.MM.yyyy HH:mm} · {з.Загрузка.Что} · {з.Загрузка.Откуда} · записей: {з.Осталось}"
                + (з.Правили > 0 ? $", из них правили: {з.Правили}" : string.Empty)).ToList(),
            SelectedIndex = 0,
            MaxHeight = 360,
        };
        var ответ = await new FAContentDialog
        {
            Title = "Отменить загрузку",
            Content = список,
            PrimaryButtonText = "Отменить загрузку",
            CloseButtonText = "Закрыть",
            DefaultButton = FAContentDialogButton.Close,
        }.ShowAsync(TopLevel.GetTopLevel(this));
        if (ответ != FAContentDialogResult.Primary || список.SelectedIndex < 0) return;
        var (итог, ошибка) = модель.ОтменитьЗагрузку(загрузки[список.SelectedIndex].Загрузка.Ид);
        await Сказать(ошибка is null ? "Загрузка отменена" : "Не получилось", ошибка ?? $"Убрано записей: {итог!.Записей}, счетов: {итог.Счетов}, сверок: {итог.Сверок}."
            + (итог.ОставленыСчета.Count > 0 ? " Оставлены счета с другими записями: " + string.Join(", ", итог.ОставленыСчета) + "." : string.Empty));
    }

    private void МенюЛентыОткрылось(object? отправитель, EventArgs аргументы)
    {
        if (отправитель is not MenuFlyout меню) return;
        // Posted at Loaded priority so the menu items already sit in the visual tree when this
        // runs. Right after the opening event they may have no ancestors yet.
        Dispatcher.UIThread.Post(() =>
        {
            var первый = меню.Items.OfType<Control>().FirstOrDefault();
            if (первый is null) return;
            // Every ancestor of the first item is re-measured, up to the popup root, so the open
            // menu resizes to fit its current items.
            foreach (var уровень in первый.GetVisualAncestors().OfType<Control>())
                уровень.InvalidateMeasure();
        }, DispatcherPriority.Loaded);
    }

    /// <summary>Меню сценариев перед показом: пункты сценариев пересобираются из базы.</summary>
    private void МенюСценариевОткрывается(object? отправитель, EventArgs аргументы)
    {
        if (отправитель is not MenuFlyout пакет || DataContext is not ГлавнаяМодель модель) return;
        using var контекст = модель.СоздатьКонтекст();
        var сценарии = new СлужбаСценариев(контекст).Список(false);
        while (пакет.Items.Count > 1) пакет.Items.RemoveAt(0);
        // After trimming, index 0 is the root entry, and its text changes with whether any
        // scenarios exist.
        if (пакет.Items[0] is MenuItem коренной)
            коренной.Header = сценарии.Count == 0 ? "Сценариев пока нет — завести…" : "Все сценарии…";
        var место = 0;
        foreach (var сценарий in сценарии)
        {
            var пункт = new MenuItem { Header = сценарий.Название, Tag = сценарий.Ид };
            // Each click handler captures its own loop variable, so every item runs its own
            // scenario. The returned task is not awaited.
            пункт.Click += (_, _) => СценарийAsync(сценарий.Ид);
            // Inserting at a growing index keeps the scenarios in list order above the root. With
            // three scenarios they land at 0, 1 and 2.
            пакет.Items.Insert(место++, пункт);
        }
        // The separator sits between the scenarios and the root, so it is added only when at least
        // one scenario exists.
        if (сценарии.Count > 0) пакет.Items.Insert(место, new Separator());
    }

    private void ВСценарии(object? отправитель, RoutedEventArgs аргументы)
    { if (DataContext is ГлавнаяМодель модель) модель.Открыть(Раздел.Сценарии); }

    /// <summary>Звезда у чипа избранного: снять отметку избранного и перечитать модель.</summary>
    private void СнятьЗвезду(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not Button { Tag: ЧипИзбранного ч }) return;
        if (DataContext is not ГлавнаяМодель модель) return;
        // Marked handled so the click on the star does not also reach the chip and trigger its own
        // action.
        аргументы.Handled = true;
        // The context is disposed before the reread, so the model sees the toggled favourite from
        // fresh data.
        using (var контекст = модель.СоздатьКонтекст())
        {
            switch (ч.Вид)
            {
                case ВидЧипа.Статья: new СлужбаСтатей(контекст).ПереключитьИзбранное(ч.Ид); break;
                case ВидЧипа.Сценарий: new СлужбаСценариев(контекст).ПереключитьИзбранное(ч.Ид); break;
                case ВидЧипа.Счёт: new CybeRio.Data.СлужбаСчетов(контекст).ПереключитьИзбранное(ч.Ид); break;
            }
        }
        // The reread rebuilds the chips, including the one whose star was clicked.
        модель.Перечитать();
    }

    /// <summary>Чип избранного: статья — быстрый ввод (доход или расход по типу статьи),
    /// сценарий — проведение, счёт — отбор.</summary>
    private void ЧипИзбранного(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not Button { Tag: ЧипИзбранного ч }) return;
        if (DataContext is not ГлавнаяМодель модель) return;
        switch (ч.Вид)
        {
            case ВидЧипа.Статья:
                // Income categories open income entry; every other category type opens expense
                // entry.
                _ = ОткрытьБыструюЗапись(ч.ТипСтатьи == ТипСтатьи.Доход ? ВидОперации.Доход : ВидОперации.Расход, ч.Ид, модель);
                return;
            case ВидЧипа.Сценарий:
                _ = СценарийAsync(ч.Ид);
                return;
            case ВидЧипа.Счёт:
                модель.ОтборСчёта = модель.СчётВПанели(ч.Ид) ?? модель.ОтборСчёта;   // не в панели — отбор не меняем
                return;
        }
    }

#if ПОВТОР // повтор: быструю запись по статье с перечитыванием ленты делает ОткрытьБыструюЗапись (РазделРеестра.КлавишаЛенты.cs), её и зовёт ЧипИзбранного
    /// <summary>Быстрая запись по статье чипа.</summary>
    private async Task ЗаписатьЧипом(ГлавнаяМодель модель, Core.ВидОперации вид, Guid статьяИд)
    {
        using var контекст = модель.СоздатьКонтекст();
        // If the category is gone, the dialog still opens, just without a preset category.
        var статья = await контекст.Статьи.FindAsync(статьяИд);
        var ввод = вид == Core.ВидОперации.Доход ? new ВводДохода(контекст) : (ВводОперации)new ВводРасхода(контекст);
        // Blanking the account name and setting it back makes the setter see two real changes, so
        // the logic tied to the account name runs again for this fresh input. Assigning the same
        // value once would not count as a change. This happens only for a fact-layer entry that is
        // not a plan edit and already has an account name.
        if (ввод.Слой == СлойЗаписи.Факт && !ввод.РедактируетсяПлан && !string.IsNullOrWhiteSpace(ввод.СчётИмя))
        {
            var имя = ввод.СчётИмя;
            ввод.СчётИмя = string.Empty;
            ввод.СчётИмя = имя;
        }
        // The participants and per-entry amount are cleared so a chip entry starts without them.
        ввод.УчастникиСтруктура.Clear();
        ввод.СуммаПоЗаписи = null;
        if (статья is not null) ввод.Статья = статья;
        var диалог = вид == Core.ВидОперации.Доход ? (Window)new ДиалогДохода { DataContext = ввод } : new ДиалогРасхода { DataContext = ввод };
        // After an income entry is confirmed, the due scheduled items are shown. Other outcomes
        // show nothing.
        if (await диалог.ShowDialog<bool?>((Window)TopLevel.GetTopLevel(this)!) == true && вид == Core.ВидОперации.Доход)
            ПоказатьНаступившие(null, new RoutedEventArgs());
    }
#endif

#if ПОВТОР // повтор: сценарий по идентификатору проводит СценарийAsync (РазделРеестра.ВыбранныеЗаписиAsync.cs), его зовут меню сценариев и ЧипИзбранного
    /// <summary>Провести сценарий по его идентификатору.</summary>
    private async Task ПровестиСценарий(Guid ид)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        using var контекст = модель.СоздатьКонтекст();
        var служба = new СлужбаСценариев(контекст);
        var сценарий = await служба.ПолучитьАсинх(ид);
        if (сценарий is null) return;
        var главноеОкно = TopLevel.GetTopLevel(this);
        // Without a top-level window the scenario is not run.
        if (главноеОкно != null) await Сценарии.ВыполнитьСценарий(сценарий, контекст, главноеОкно);
    }
#endif

    private const int ПерваяСередина = 1;
    private const double ШиринаДаты = 76;
    private const double ШиринаДатыСоВременем = 112;
    private const double ШиринаПоследней = 340;

    private КолонкаЛенты? _тянем;
    private double _ширинаПриЗахвате;
    private double _откудаТянем;
    private string? _границыРучек;
    private bool _шапкаСледитЗаСписком = true;

    private ГлавнаяМодель? _модельЛенты;
    private bool _раскладкаЗаказана;

    /// <summary>Раздел реестра: лента записей с шапкой, поиском и кнопками записи.</summary>
    public РазделРеестра()
    {
        InitializeComponent();
        // Tunnel: the mode switches before the row takes the click, so Ctrl or Shift marks it at once.
        this.FindControl<ListBox>("СписокРеестра")?.AddHandler(PointerPressedEvent, КлавишаВыделения, RoutingStrategies.Tunnel);
        this.FindControl<ItemsControl>("КнопкиУровней")!.ItemTemplate = new FuncDataTemplate<УровеньДерева>((_, _) => СоздатьКнопкуУровня());
    }

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    private void ВКалендарь(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) модель.Открыть(Раздел.Календарь);
    }

#if ПОВТОР // повтор: к записям с наступившим сроком ведёт ПоказатьНаступившую (РазделРеестра.ВыбранныеЗаписиAsync.cs), её зовёт «Показать» на полосе отбора
    private async void ПоказатьНаступившие(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        using var контекст = модель.СоздатьКонтекст();
        var очередь = await new СлужбаКалендаря(контекст).ПлановыеОчередьюАсинхр(DateTime.Today);
        if (!очередь.Any()) return;
        // Only the head of today's due queue is offered for applying.
        await ДиалогНаступивших.ПоказатьПрименение(this, очередь[0], контекст, модель);
    }
#endif

    private static void Моргнуть(ListBox список, object строка)
    {
        // The highlight goes on the row's Border with class "строка". If the row has no container,
        // for example when it is scrolled out of a virtualized list, nothing happens.
        var рамка = список.ContainerFromItem(строка)?.GetVisualDescendants().OfType<Border>()
            .FirstOrDefault(б => б.Classes.Contains("строка"));
        if (рамка is null) return;
        рамка.Classes.Add("моргает");
        // Each call starts its own one-shot timer, which removes the highlight class after 1.3
        // seconds.
        var таймер = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1300) };
        таймер.Tick += (_, _) =>
        {
            таймер.Stop();
            рамка.Classes.Remove("моргает");
        };
        таймер.Start();
    }
}
