/*
 * Code-behind for the articles section: the constructor sets the tree row template, the level
 * buttons and tree drag-and-drop, and the click handlers and drop callbacks then call the view
 * model taken from DataContext. When no СтатьиМодель is set, the handlers do nothing. Model
 * operations return a result, and a failed one is shown through РазделСроков.Сказать. Edits that
 * open a database context dispose of it and then ask the model to reread, passing the affected id
 * where one is known.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Раздел «Статьи»: дерево статей расходов и доходов, карточка статьи, правила разбора.</summary>
public partial class РазделСтатей : UserControl
{
    public РазделСтатей()
    {
        InitializeComponent();
        Дерево.ItemTemplate = new FuncDataTemplate<УзелСтатьи>((_, _) => ПостроитьСтроку());
        Уровни.ItemsPanel = ПанельУровней();
        Уровни.ItemTemplate = ШаблонУровня();
        SizeChanged += ПриИзмененииРазмера;
        // Rows are read through a lambda so the drag helper always sees the model's current
        // Строки, or an empty list when no model is set; finished drops go to Бросили.
        new ПеретаскиваниеДерева(Дерево, () => Модель?.Строки ?? [], Бросили);
    }

    /// <summary>
    /// Evaluated on every access, so a replaced DataContext is picked up immediately.
    /// </summary>
    private СтатьиМодель? Модель => DataContext as СтатьиМодель;

    /// <summary>Поле поиска занимает четверть ширины раздела, но не уже 160 и не шире 320.</summary>
    private void ПодогнатьПоиск() => ПолеПоиска.Width = Math.Clamp(Bounds.Width / 4, 160, 320);

    private void Переключить(object? о, RoutedEventArgs а)
    {
        if ((о as Control)?.Tag is УзелСтатьи узел) Модель?.Переключить(узел);
    }

    private void Звезда(object? о, RoutedEventArgs а)
    {
        if ((о as Control)?.Tag is not УзелСтатьи узел || Модель is not { } модель) return;
        // The favourite toggle runs on a short-lived context that is disposed before the model
        // rereads around the toggled id.
        using (var база = модель.СоздатьКонтекст())
            new СлужбаСтатей(база).ПереключитьИзбранное(узел.Ид);
        модель.Перечитать(узел.Ид);
    }

    private void КУровню(object? о, RoutedEventArgs а)
    {
        if ((о as Control)?.Tag is int уровень) Модель?.РаскрытьДоУровня(уровень);
    }

    /// <summary>
    /// The task is discarded; with a null id the card is created as new under the current
    /// selection.
    /// </summary>
    private void Добавить(object? о, RoutedEventArgs а) => _ = Карточка(Модель, null);

    private void Изменить(object? о, RoutedEventArgs а)
    {
        if (Модель?.Выбранная is { } узел) _ = Карточка(Модель, узел.Ид);
    }

    /// <summary>Карточка статьи: новая (под выбранной) или правка; ид записанной или null при отмене.</summary>
    internal static async Task<Guid?> Карточка(СтатьиМодель? модель, Guid? ид)
    {
        if (модель is null) return null;
        using КонтекстБазы база = модель.СоздатьКонтекст();
        // A given id opens an edit card; otherwise a new card gets the model's Тип and the
        // selected node as parent, or null when nothing is selected.
        var карточка = ид is { } есть
            ? ViewModels.КарточкаСтатьи.Правка(база, есть)
            : ViewModels.КарточкаСтатьи.Новая(база, модель.Тип, модель.Выбранная?.Ид);
        // The using declaration keeps the context open while the dialog is shown; a false result
        // (cancel) skips the reread and returns null.
        if (!await РазделСроков.ДиалогПредставления(карточка.Заголовок, new КарточкаСтатьи { DataContext = карточка }, карточка.Сохранить))
            return null;
        модель.Перечитать(карточка.Записана);
        return карточка.Записана;
    }

    private async void Архив(object? о, RoutedEventArgs а)
    {
        if (Модель?.Архивировать() is { Удалось: false } итог)
            await РазделСроков.Сказать("", итог);
    }

    /// <summary>Удаление после проверки службы: отказ — сказать; вложенные из архива уходят вместе, если о них спросили.</summary>
    private async void Удалить(object? о, RoutedEventArgs а)
    {
        // A null check result ends the handler silently.
        if (Модель is not { Выбранная: { } узел } модель || модель.ПроверитьУдаление() is not { } проверка) return;
        if (проверка.Отказ is { } отказ) { await РазделСроков.Сказать("", отказ); return; }
        // Archived nested names are listed in the question only when САрхивнымиМожно is true.
        if (!await РазделСроков.Спросить("Удалить статью?", $"«{узел.Название}» уйдёт из списка статей."
                + (проверка.САрхивнымиМожно ? $" С ней уйдут вложенные из архива: {string.Join(", ", проверка.АрхивныеВнутри)}." : ""), "Удалить"))
            return;
        if (модель.Удалить(проверка.САрхивнымиМожно) is { Удалось: false } итог)
            await РазделСроков.Сказать("", итог);
    }

    private void Объединить(object? о, RoutedEventArgs а)
    {
        if (Модель is { Выбранная: { } узел } м)
            _ = ДиалогОбъединения.Провести($"Записи, правила и бюджет «{узел.Название}» перейдут в выбранную статью, а сама она уйдёт из списка.",
                м.КудаМожноОбъединить(), м.ПредпросмотрОбъединения, ид => (м.Объединить(ид), ""));
    }

    private async void Сдвинуть(int направление)
    {
        if (Модель?.Сдвинуть(направление) is { Удалось: false } итог) await РазделСроков.Сказать("", итог);
    }

    private void Поднять(object? о, RoutedEventArgs а) => Сдвинуть(-1);
    private void Опустить(object? о, RoutedEventArgs а) => Сдвинуть(1);
    private void ПоАлфавиту(object? о, RoutedEventArgs а) => Модель?.ПоАлфавиту();

    /// <summary>Брошенная статья ложится перед, после или внутрь той, над которой её отпустили.</summary>
    private async void Бросили(IУзелДерева что, IУзелДерева куда, ЦельБроска место)
    {
        if (Модель is not { } м || куда is not УзелСтатьи цель) return;
        // The dragged node is excluded so it does not shift the index of the target among its
        // siblings.
        var соседи = м.Строки.Where(с => с.РодительИд == цель.РодительИд && с.Ид != что.Ид).ToList();
        // Inside takes the target's last child other than the dragged node as anchor, or null when
        // none remains. After anchors on the target itself. Before anchors on the preceding
        // sibling: with siblings A, B, C, dropping before B gives A, and before A gives index -1,
        // so the anchor is null.
        var итог = место == ЦельБроска.Внутрь ? м.Переместить(что.Ид, цель.Ид, цель.Дети.LastOrDefault(д => д.Ид != что.Ид)?.Ид)
            : м.Переместить(что.Ид, цель.РодительИд, место == ЦельБроска.После ? цель.Ид : соседи.ElementAtOrDefault(соседи.IndexOf(цель) - 1)?.Ид);
        if (!итог.Удалось) await РазделСроков.Сказать("", итог);
    }

    private async void Правила(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель) return;
        // The dialog gets the factory instead of a context so it can open its own; the model
        // always rereads after the dialog closes.
        await ДиалогПравилСтатей.Показать(модель.СоздатьКонтекст, TopLevel.GetTopLevel(this));
        модель.Перечитать();
    }

    private async void ПрименитьПравила(object? о, RoutedEventArgs а)
    {
        // The model rereads only when the dialog reports true.
        if (Модель is { } модель && await ДиалогПрименитьПравила.Показать(модель.СоздатьКонтекст, TopLevel.GetTopLevel(this)))
            модель.Перечитать();
    }
}
