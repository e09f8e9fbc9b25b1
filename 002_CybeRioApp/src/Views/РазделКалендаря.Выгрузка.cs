/*
 * Part of РазделКалендаря: the constructor gives each КалендарьМодель that becomes DataContext a
 * guard that asks before discarding unsaved card edits. The handlers for export, deleting or
 * choosing a rule, paging months and adding a payment reminder all act through that model.
 */
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКалендаря
{
    public РазделКалендаря()
    {
        InitializeComponent();
        // Новое правило поверх несохранённой карточки — только с согласия.
        DataContextChanged += (_, _) =>
        {
            // Страж is reassigned on every DataContext change; м.Название is read when the guard
            // runs, so the question quotes the name current at that moment.
            if (DataContext is КалендарьМодель м)
                м.Страж = () => РазделСроков.Спросить("Бросить правки?", $"В карточке «{м.Название}» есть несохранённые правки — они пропадут.", "Бросить");
        };
    }

    /// <summary>«В календарь (.ics)»: диалог выгрузки сроков раздела.</summary>
    private async void Выгрузить(object? отправитель, RoutedEventArgs аргументы)
    {
        // The dialog receives the context factory and the database name, not an open context.
        if (DataContext is КалендарьМодель м)
            await ДиалогВыгрузкиКалендаря.Показать(this, м.СоздатьКонтекст, м.ИмяБазы);
    }

    /// <summary>Удалить правило карточки: незаведённые сроки уходят, проведённые записи остаются.</summary>
    private async void Удалить(object? о, RoutedEventArgs а)
    {
        if (DataContext is not КалендарьМодель м || !await РазделСроков.Спросить("Удалить правило",
                $"Удалить правило «{м.Название}»? Незаведённые сроки уйдут, проведённые записи останутся в ленте.", "Удалить")) return;
        // Only a failed result is reported; a successful delete shows nothing here.
        if (м.Удалить() is { Удалось: false } итог) await РазделСроков.Сказать("Удалить правило", итог);
    }

    /// <summary>Правило, выбранное в списке, — в карточку.</summary>
    private void ПравилоВыбрано(object? о, Avalonia.Controls.SelectionChangedEventArgs а)
    {
        // The list pattern takes the first added item only when it is a Повторение; a pure
        // deselection adds nothing and does nothing.
        if (а.AddedItems is [CybeRio.Core.Сущности.Повторение правило, ..] && DataContext is КалендарьМодель м) _ = м.ОткрытьСоСтражем(правило);
    }

    /// <summary>
    /// -1 and 1 move one month back or forward.
    /// </summary>
    private void МесяцНазад(object? о, RoutedEventArgs а) => (DataContext as КалендарьМодель)?.Листать(-1);
    private void МесяцВперёд(object? о, RoutedEventArgs а) => (DataContext as КалендарьМодель)?.Листать(1);

    /// <summary>Новое напоминание о платеже; после сохранения список перечитывается.</summary>
    private async void НовоеНапоминание(object? о, RoutedEventArgs а)
    {
        // Reloads only when the reminder dialog returns true.
        if (DataContext is КалендарьМодель м && await ДиалогНапоминанияПлатежа.Показать(м.СоздатьКонтекст))
            м.Перечитать();
    }
}
