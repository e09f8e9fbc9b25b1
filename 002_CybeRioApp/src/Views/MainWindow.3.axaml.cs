using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using FluentAvalonia.Core;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;

using CybeRio.Data;
using CybeRio.Data.Обмен;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>Главное окно: рельса разделов и тело раздела.</summary>
public partial class MainWindow : Window
{
    /// <summary>Принять пакет обмена. Берётся он из одного файла.</summary>
    private async Task ПринятьПакетОбмена()
    {
        if (Модель is null) return;
        IReadOnlyList<IStorageFile> файлы = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Пакет обмена",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Пакет обмена «Домашних финансов»") { Patterns = new[] { "*.дфп" } },
            },
        });
        string? путь = файлы.FirstOrDefault()?.TryGetLocalPath();
        if (путь is null) return;
        await ПринятьПакетИзФайла(путь);
    }

    /// <summary>Прочесть пакет по пути, спросить, принять ли, и принять: снять копию, внести, перечитать.
    /// <c>false</c> — пакет не принят.</summary>
    private async Task<bool> ПринятьПакетИзФайла(string путь)
    {
        CybeRio.App.ViewModels.ГлавнаяМодель? модель = Модель;
        if (модель is null) return false;

        ИтогРаботы<string> описание = await Занятость.ПокаИдёт(this, "Читаю пакет…", _ =>
        {
            using FileStream путь_к_файлу = File.OpenRead(путь);
            return СлужбаОбмена.Описать(путь_к_файлу);
        });
        if (описание.Отказано) return false;
        Exception? беда = описание.Беда;
        if (беда is not null)
        {
            await new FAContentDialog { Title = "Не пакет", Content = беда.Message, CloseButtonText = "Закрыть" }.ShowAsync();
            return false;
        }

        var спросить = new FAContentDialog { Title = "Принять пакет?" };
        спросить.Content = new TextBlock
        {
            Text = описание.Значение + "\n\nНовые записи добавятся, изменённые обновятся, если в пакете они"
                + " свежее; удалённые там удалятся и у нас, если мы их после того не правили; справочники,"
                + " которых у нас нет, заведутся. Перед приёмом снимется копия базы.",
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = ВысотаБезШапкиРаздела,
        };
        спросить.PrimaryButtonText = "Принять";
        спросить.CloseButtonText = "Отмена";
        спросить.DefaultButton = FAContentDialogButton.Primary;
        if (await спросить.ShowAsync() != FAContentDialogResult.Primary) return false;

        ИтогРаботы<ОтчётОбмена> внесли = await Занятость.ПокаИдёт(this, "Принимаю пакет…", ход =>
        {
            ход.Сказать("Снимаю копию базы…");
            модель.Сессия.СнятьКопию();
            ход.Сказать("Принимаю записи и справочники…");
            using CybeRio.Data.КонтекстБазы контекст = модель.СоздатьКонтекст();
            using FileStream путь_к_файлу = File.OpenRead(путь);
            return СлужбаОбмена.Принять(контекст, путь_к_файлу);
        }, итог => ОбновитьПосле(модель, ""),
            сессия: модель.Сессия,
            потомТекст: "Пакет принят — перечитываю записи…");
        if (внесли.Отказано) return false;
        Exception? unhandled = внесли.Беда;
        if (unhandled is not null)
        {
            await new FAContentDialog
            {
                Title = "Не принялось",
                Content = $"Ничего не изменилось: {unhandled.Message}",
                CloseButtonText = "Закрыть",
            }.ShowAsync();
            return false;
        }

        CybeRio.Data.Обмен.ОтчётОбмена отчёт = внесли.Значение;
        var сказать = new FAContentDialog { Title = "Пакет принят" };
        сказать.Content = new ScrollViewer
        {
            MaxHeight = 400,
            Content = new SelectableTextBlock
            {
                Text = отчёт.Текстом(),
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 520,
                FontSize = 12.5,
            },
        };
        сказать.CloseButtonText = "Закрыть";
        await сказать.ShowAsync();
        return true;
    }

    /// <summary>Поставить окну новую модель над сессией и открыть в ней прежний раздел. Модель не собралась —
    /// сессия закрывается, окно говорит об этом и закрывается само.</summary>
    private async Task<bool> ПоставитьМодель(CybeRio.Data.Открытие.СессияБазы сессия,
        CybeRio.App.ViewModels.Раздел раздел)
    {
        ИтогРаботы<CybeRio.App.ViewModels.ГлавнаяМодель> собрана = await Занятость.ВОкне(this, "Открываю базу…",
            () =>
            {
                var новая = new CybeRio.App.ViewModels.ГлавнаяМодель(сессия);
                if (новая.РазделЕсть(раздел)) новая.Открыт = раздел;
                return новая;
            }, false);
        CybeRio.App.ViewModels.ГлавнаяМодель? модель = собрана.Значение;
        if (модель is not null) { DataContext = модель; return true; }
        сессия.Dispose();
        var сказать = new FAContentDialog { Title = "База не открылась заново" };
        сказать.Content = new TextBlock
        {
            Text = $"{собрана.Беда?.Message ?? собрана.Слова ?? "Причина неизвестна."}"
                + " Файл базы на месте — откройте её заново из списка баз.",
            TextWrapping = TextWrapping.Wrap, MaxWidth = 460,
        };
        сказать.CloseButtonText = "Понятно";
        await сказать.ShowAsync(this);
        Close();
        return false;
    }

    /// <summary>Перечитать всё в модели. Сбой перечитывания записывается, а не роняет окно.</summary>
    private static void ОбновитьПосле(CybeRio.App.ViewModels.ГлавнаяМодель модель, string после)
    {
        try { модель.ОбновитьВсё(); }
        catch (Exception перечитывание) when (перечитывание is not OutOfMemoryException)
        {
            Сбой.Записать(перечитывание, $"перечитывание после: {после}");
        }
    }

    private void ПроверитьБазу(object? отправитель, RoutedEventArgs аргументы) => _ = Проверить();

    /// <summary>Поставить базе пароль, сменить или снять.</summary>
    private async Task ПоставитьПароль()
    {
        if (Модель is null) return;
        var панель = new ДиалогПароляБазы();
        панель.Настроить(Модель.Сессия);
        var окно = new FAContentDialog { Title = "Пароль на базу", Content = панель, PrimaryButtonText = "Применить", CloseButtonText = "Отмена", DefaultButton = FAContentDialogButton.Primary };
        окно.PrimaryButtonClick += (_, событие) => { FADeferral отсрочка = событие.GetDeferral(); событие.Cancel = !панель.Применить(); отсрочка.Complete(); };
        await окно.ShowAsync();
        if (панель.Задание is { } задание) await ПрименитьШифр(задание);
    }

    /// <summary>Проверить базу в диалоге. Пока проверка идёт, диалог не закрывается. После него —
    /// перечитать вернувшиеся записи или откатиться к выбранной копии.</summary>
    private async Task Проверить()
    {
        if (Модель is null) return;
        var панель = new ПанельПроверкиБазы();
        проверкаБазы = панель;
        панель.Проверить(Модель.Сессия);
        var окно = new FAContentDialog { Title = "Проверка базы", Content = панель, CloseButtonText = "Закрыть" };
        панель.ПораЗакрыться += () => окно.Hide();
        окно.Closing += (_, событие) =>
        {
            // Пока проверка идёт, закрыться нельзя: просим подождать.
            if (!панель.ИдётПроверка) return;
            событие.Cancel = true;
            панель.ПопроситьПодождать();
        };
        await окно.ShowAsync();
        проверкаБазы = null;
        if (панель.ВернулиЗаписи && Модель is { } возвращение) ОбновитьПосле(возвращение, "");
        if (панель.ОткатитьсяК is { } копия) await Откатиться(копия);
    }

    /// <summary>
    /// Шифр меняется у закрытого файла: снимается копия, окно закрывается (база — тоже, программа
    /// возвращается к выбору базы), затем файл шифруется, расшифровывается или меняет пароль.
    /// </summary>
    private async Task ПрименитьШифр(ЗаданиеШифра задание)
    {
        if (Модель is null) return;
        var сессия = Модель.Сессия;
        var путь = сессия.Путь;
        if (!ШифрБазы.СнятьКопиюПеред(сессия, out var сбой))
        {
            await Занятость.Сказать(this, "Пароль не применён", "Копия базы не снялась: " + сбой);
            return;
        }
        await ЗакрытьБазу();
        if (задание.Зашифровать is { } пароль) ШифрБазы.Зашифровать(путь, пароль);
        else if (задание.Расшифровать is { } прежний) ШифрБазы.Расшифровать(путь, прежний);
        else if (задание.СменитьПароль is var (старый, новый)) ШифрБазы.СменитьПароль(путь, старый, новый);
    }

    /// <summary>Откат к копии: окно и база закрываются, база заменяется копией, прежняя остаётся рядом с пометкой;
    /// затем выбор базы открывает её заново.</summary>
    private async Task Откатиться(string копия)
    {
        if (Модель is null) return;
        var путь = Модель.Сессия.Путь;
        await ЗакрытьБазу();
        string? беда = null;
        // Копия проверяется до подмены (ВрачБазы.ПроверитьКопию): негодная не трогает базу.
        try { ВрачБазы.ВосстановитьИзФайла(копия, путь, "до отката", проверить: true); }
        catch (InvalidDataException ошибка) { беда = ошибка.Message; }
        if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime { MainWindow: ОкноВыбораБазы выбор })
        {
            if (беда is not null) await Занятость.Сказать(выбор, "Откат не сделан", беда);
            await выбор.Открыть(путь);
        }
    }

    /// <summary>Закрыть окно и базу, как «Сменить базу…», и дождаться закрытия: первое закрытие ждёт копию базы.</summary>
    private Task ЗакрытьБазу()
    {
        var закрыто = new TaskCompletionSource();
        Closed += (_, _) => закрыто.TrySetResult();
        CybeRio.App.App.СменитьБазу();
        return закрыто.Task;
    }

    /// <summary>Масштаб окна: крупнее, мельче и как было.</summary>
    private void Крупнее(object? отправитель, RoutedEventArgs аргументы) => Модель?.Приблизить(1);
    private void Мельче(object? отправитель, RoutedEventArgs аргументы) => Модель?.Приблизить(-1);
    private void СброситьМасштаб(object? отправитель, RoutedEventArgs аргументы) => Модель?.СброситьМасштаб();

    private CybeRio.App.ViewModels.ГлавнаяМодель? Модель => DataContext as CybeRio.App.ViewModels.ГлавнаяМодель;

    /// <summary>Новая запись с клавиатуры: открыть реестр и завести в его ленте запись нужного вида.
    /// <c>false</c> — запись не заведена.</summary>
    private bool НоваяЗаписьКлавишей(CybeRio.Core.ВидОперации вид, object? откуда)
    {
        if (Модель is not CybeRio.App.ViewModels.ГлавнаяМодель модель) return false;
        if (вид != CybeRio.Core.ВидОперации.Расход && !модель.ПолныйВид) return false;
        if (ИзДиалога(откуда)) return false;
        РазделРеестра? лента = Лента();
        if (лента is null) return false;
        if (!модель.ЭтоРеестр) модель.Открыть(CybeRio.App.ViewModels.Раздел.Реестр);
        return лента.НоваяЗапись(вид);
    }

    /// <summary>Лента реестра в визуальном дереве окна.</summary>
    private РазделРеестра? Лента() => VisualExtensions.GetVisualDescendants(this).OfType<РазделРеестра>().FirstOrDefault();

    private void Открыть(CybeRio.App.ViewModels.Раздел раздел) => Модель?.Открыть(раздел);

    /// <summary>Колесо мыши с клавишей команды меняет масштаб; без неё — обычная прокрутка. Занятое окно
    /// колесо глотает.</summary>
    private void Колесо(object? отправитель, PointerWheelEventArgs событие)
    {
        if (Занятость.ЗанятоОкно)
        {
            if (КлавишаКоманды.Среди(событие.KeyModifiers)) Занятость.Отказать();
            событие.Handled = true;
            return;
        }
        if (!КлавишаКоманды.Среди(событие.KeyModifiers) || Модель is not { } модель) return;
        модель.Приблизить(событие.Delta.Y > 0 ? 1 : -1);
        событие.Handled = true;
    }

    /// <summary>Клавиши окна: справка, отмена и повтор, новая запись, масштаб. Занятое окно клавиши глотает.</summary>
    private void Клавиша(object? отправитель, KeyEventArgs событие)
    {
        if (Занятость.ЗанятоОкно)
        {
            событие.Handled = true;
            if (!Занятость.ЖдётПонятно && событие.Key is not (Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt)) Занятость.Отказать();
            return;
        }
        if (событие.Key == Key.F1 && событие.KeyModifiers == KeyModifiers.None && Модель is { })
        {
            // F1 — справка; из диалога её не показываем.
            if (!ИзДиалога(событие.Source)) ПоказатьСправку();
            событие.Handled = true;
            return;
        }

        if (событие.Key == Key.Z && КлавишаКоманды.Ровно(событие.KeyModifiers) && Модель is { МожноОтменить: true })
        {
            if (!ИзДиалога(событие.Source) && !ИзПоляВвода(событие.Source))
            { событие.Handled = true; ОтменаВОкне.Отменить(this, ОткудаОтмена.Клавиша); return; }
        }
        if (КлавишаКоманды.Повтор(событие.Key, событие.KeyModifiers) && Модель is { МожноПовторить: true })
        {
            if (!ИзДиалога(событие.Source) && !ИзПоляВвода(событие.Source))
            { событие.Handled = true; ОтменаВОкне.Повторить(this, ОткудаОтмена.Клавиша); return; }
        }

        if (!КлавишаКоманды.Среди(событие.KeyModifiers) || Модель is not { } модель) return;
        bool голый = КлавишаКоманды.Ровно(событие.KeyModifiers);
        ВидОперации? вид = голый ? событие.Key switch
        {
            Key.D1 or Key.NumPad1 => ВидОперации.Расход,
            Key.D2 or Key.NumPad2 => ВидОперации.Перевод,
            Key.D3 or Key.NumPad3 => ВидОперации.Обмен,
            _ => null,
        } : null;
        if (вид is { } новая)
        {
            if (НоваяЗаписьКлавишей(новая, событие.Source)) событие.Handled = true;
            return;
        }
        switch (событие.Key)
        {
            case Key.OemPlus or Key.Add:
                модель.Приблизить(1);
                break;
            case Key.OemMinus or Key.Subtract:
                модель.Приблизить(-1);
                break;
            case Key.D0 or Key.NumPad0:
                модель.СброситьМасштаб();
                break;
            default:
                return;
        }

        событие.Handled = true;
    }

#if ПОВТОР // построено: та же подписка лямбдами в конструкторе MainWindow (MainWindow.axaml.cs); у каждого — его лямбда
    // построено: AddHandler(ТекстСПоиском.ТегНажатEvent, …) в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ТегНажат(object? отправитель, ТегНажатАргументы е) => Модель?.ОткрытьТег(е.Тег);

    // построено: SizeChanged += … в конструкторе MainWindow (MainWindow.axaml.cs)
    /// <summary>Низкому окну шапка раздела не нужна.</summary>
    private void РазмерСменился(object? отправитель, SizeChangedEventArgs е)
    {
        Border? шапка = this.FindControl<Border>("ШапкаРаздела");
        if (шапка is not null) шапка.IsVisible = е.NewSize.Height >= ВысотаБезШапкиРаздела;
    }

    // построено: Рельса.LayoutUpdated += … в конструкторе MainWindow (MainWindow.axaml.cs)
    private void РельсаСменилась(object? отправитель, EventArgs аргументы) => УложитьРельсу();

    // построено: ПрокруткаРельсы.ScrollChanged += … в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ПрокруткаРельсыСменилась(object? отправитель, ScrollChangedEventArgs аргументы) => ПоказатьСтрелкиРельсы();

    // построено: первая DataContextChanged += … в конструкторе MainWindow (MainWindow.axaml.cs) (там же и ПоказатьРазделыВида)
    /// <summary>Следить за сменой раздела у текущей модели окна.</summary>
    private void КонтекстСменился(object? отправитель, EventArgs аргументы)
    {
        if (_модельРельсы is not null) _модельРельсы.PropertyChanged -= РазделСменился;
        _модельРельсы = DataContext as CybeRio.App.ViewModels.ГлавнаяМодель;
        if (_модельРельсы is not null) _модельРельсы.PropertyChanged += РазделСменился;
    }

    // построено: Closing += (_, _) => ЗапомнитьСостояниеОкна() в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ЗапомнитьПриЗакрытии(object? отправитель, WindowClosingEventArgs аргументы) => ЗапомнитьСостояниеОкна();

    // построено: DataContextChanged += (_, _) => ПодключитьСпутник() в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ПодключитьСпутникПриОткрытии(object? отправитель, EventArgs аргументы) => ПодключитьСпутник();

    // построено: DataContextChanged += (_, _) => ПодключитьЗамок() в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ПодключитьЗамокПриОткрытии(object? отправитель, EventArgs аргументы) => ПодключитьЗамок();

    // построено: DataContextChanged += … КнопкаГлаза.Подключить в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ПодключитьГлаз(object? отправитель, EventArgs аргументы)
    {
        if (DataContext is CybeRio.App.ViewModels.ГлавнаяМодель модель) КнопкаГлаза.Подключить(this, модель.ИтогиСкрыты);
    }

    // построено: Closed += … (Спутник.Выключить, ОстановитьБота) в конструкторе MainWindow (MainWindow.axaml.cs)
    private void ВыключитьПриЗакрытии(object? отправитель, EventArgs аргументы)
    {
        if (DataContext is CybeRio.App.ViewModels.ГлавнаяМодель модель)
        {
            модель.Спутник.Выключить();
            модель.ОстановитьБота(null);
        }
    }

    // построено: Closing += … ОтказатьВЗакрытии() в конструкторе MainWindow (MainWindow.axaml.cs)
    private void НеЗакрыватьЕслиНельзя(object? отправитель, WindowClosingEventArgs аргументы)
    {
        if (ОтказатьВЗакрытии()) аргументы.Cancel = true;
    }

    // построено: Closing += async … СнятьКопиюРазВДень в конструкторе MainWindow (MainWindow.axaml.cs)
    /// <summary>Перед первым закрытием снять дневную копию базы, пока окно ждёт, и закрыть окно снова.</summary>
    private async void ВСамомЗакрытии(object? отправитель, WindowClosingEventArgs аргументы)
    {
        if (аргументы.Cancel || _копияПриЗакрытииСнята || DataContext is not CybeRio.App.ViewModels.ГлавнаяМодель модель) return;
        _копияПриЗакрытииСнята = true;
        if (модель.Сессия.Закрыта || модель.Сессия.ТолькоЧтение) return;
        аргументы.Cancel = true;
        _копияПриЗакрытииИдёт = true;
        try
        {
            await Занятость.ПокаИдёт(this, "Снимаю копию базы перед закрытием…", _ => модель.Сессия.СнятьКопиюРазВДень(),
                счётчик: модель.Сессия);
        }
        finally { _копияПриЗакрытииИдёт = false; }
        Close();
    }
#endif
}
