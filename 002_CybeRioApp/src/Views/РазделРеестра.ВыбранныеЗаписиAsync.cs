using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.App.ViewModels;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CybeRio.Data.Сценарии;

namespace CybeRio.App.Views;

/// <summary>Раздел реестра: лента записей, проведение сценариев и переход к записям с наступившим сроком</summary>
public partial class РазделРеестра : UserControl
{
    /// <summary>Отмеченные в ленте записи, в порядке ленты. Если ничего не отмечено — говорит об этом
    /// и возвращает пустой список</summary>
    private async System.Threading.Tasks.Task<List<СтрокаРеестра>> ВыбранныеЗаписиAsync()
    {
        var список = this.FindControl<ListBox>("СписокРеестра");
        // A null list or selection gives an empty list; only rows that are entries (ЭтоЗапись)
        // count, so selected group headers or other rows are dropped.
        var отобранные = (список?.SelectedItems?.OfType<СтрокаРеестра>().Where(с => с.ЭтоЗапись)
                          .ToList()) ?? [];
        var модель0 = DataContext as ГлавнаяМодель;
        // Without a ГлавнаяМодель the marked rows are returned as they stand; otherwise the model
        // maps them to entries.
        var записи = модель0 is not null ? модель0.ЗаписиОтмеченных(отобранные) : отобранные;
        // An empty result still comes back after the message, so callers must check Count
        // themselves.
        if (записи.Count == 0)
        {
            await Сказать("Нет отмеченных записей", "Отметьте записи в ленте щелчками "
                          + "(групповой подсчёт уже включён) — и правьте их разом.");
            return записи;
        }

        return записи;
    }

    /// <summary>Проводит сценарий через диалог проведения; после проведения перечитывает реестр
    /// и справочник и выделяет первую проведённую запись</summary>
    private async System.Threading.Tasks.Task СценарийAsync(Guid сценарий)
    {
        if (DataContext is not ГлавнаяМодель модель)
            return;
        var к = модель.Сценарии.НачатьПроведение(сценарий);
        // A null from НачатьПроведение means there is nothing to post, so no dialog is shown.
        if (к is null)
            return;
        if (await ДиалогПроведения.Показать(к))
        {
            // The register is reloaded before the search below; looking up the first posted entry
            // in the old register could miss it.
            модель.Перечитать();
            модель.Справочник.Перечитать();
            // Выбранной встаёт первая проведённая запись
            var первая = к.Итог?.Записи.FirstOrDefault();
            if (первая is not null)
                модель.Выбранная = модель.Реестр.FirstOrDefault(с => с.ОперацияИд == первая);
        }
    }

    /// <summary>«Показать» у строки о наступивших сроках на полосе отбора.</summary>
    private void ПоказатьНаступившиеНажато(object? отправитель, RoutedEventArgs аргументы) => ПоказатьНаступившую();

    /// <summary>Выделяет в ленте первую запись с наступившим сроком; если её скрывает отбор —
    /// предлагает показать все записи</summary>
    private async void ПоказатьНаступившую()
    {
        if (DataContext is not ГлавнаяМодель модель)
            return;
        var строка = модель.ПерваяНаступившая();
        if (строка is null && модель.ЕстьОтбор)
        {
            var подпись = модель.ПодписьОтбора;
            // Declining leaves the filter in place and selects nothing.
            if (!await Спросить("Эти записи сейчас не видны",
                    "Лента показывает не всё: включён отбор"
                    + (подпись.Length > 0 ? " (" + подпись + ")" : string.Empty)
                    + ", и записи с наступившим сроком под него не подходят. Показать все записи? "
                    + "Сами записи от этого не меняются — меняется только то, что видно в ленте.",
                    "Показать все записи", "Оставить как есть"))
                return;
            модель.СнятьОтбор();
            // The search is repeated because removing the filter changes which rows are in the
            // register.
            строка = модель.ПерваяНаступившая();
        }

        if (строка is null)
            return;
        var список = this.FindControl<ListBox>("СписокРеестра");
        if (список is null)
            return;
        модель.Выбранная = строка;
        список.ScrollIntoView(строка);
        список.Focus();
        // The second scroll is posted at Background priority so it runs after layout has caught up
        // with the new selection and focus.
        Dispatcher.UIThread.Post(() => список.ScrollIntoView(строка), DispatcherPriority.Background);
    }
}
