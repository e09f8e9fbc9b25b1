/*
 * Defines the forecast tab's per-item helpers and its list templates. ДействияПримерки keeps one
 * Примерка together with its model, owning section and decimal count, so it can delete the item,
 * prefill a КредитМодель or open the quick-record dialog with preset values. The row template
 * shows a name and an amount, and gets its search highlight from the enclosing UserControl. The
 * month template shows a name, a total, a bar and a share, and hands a tapped month to
 * ПрогнозМодель.Провалиться.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.App.Views;

public partial class РазделПрогноза : UserControl
{
    /// <summary>
    /// All four fields must be set before any method is called; each method reads at least one of
    /// them.
    /// </summary>
    private sealed class ДействияПримерки
    {
        public int знаков;
        public ПрогнозМодель модель;
        public CybeRio.Core.Сущности.Примерка п;
        public РазделПрогноза раздел;

        /// <summary>
        /// Formats a stored long amount using знаков decimal places, so every amount this helper
        /// shows or prefills is formatted the same way.
        /// </summary>
        internal string ПоказатьСумму(long с) => Деньги.Показать(с, знаков, false);

        internal void Удалить() => модель.УдалитьПримерку(п.Ид);

        internal void ЗаполнитьКредит(КредитМодель мастер)
        {
            // The "Кредит: " prefix is added only when НаПокупку and ВещьОстаётся are both true,
            // so "Car" becomes "Кредит: Car"; otherwise the name is copied unchanged.
            мастер.Название = п.НаПокупку && п.ВещьОстаётся ? "Кредит: " + п.Название : п.Название;
            мастер.Сумма = ПоказатьСумму(п.Сумма);
            // A null Ставка becomes 0 and shows as "0". The ru-RU culture uses a comma, and
            // "0.###" drops trailing zeros, so 12.50 shows as "12,5".
            мастер.Ставка = (п.Ставка ?? 0).ToString("0.###", CultureInfo.GetCultureInfo("ru-RU"));
            // A null Месяцев leaves the field empty rather than showing "0".
            мастер.Месяцев = п.Месяцев?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            // The start date is placed at midnight; the resulting DateTime has an unspecified
            // kind, so DateTimeOffset applies the local offset.
            мастер.Выдан = new DateTimeOffset(п.С.ToDateTime(TimeOnly.MinValue));
        }

        /// <summary>
        /// Opens the quick-record dialog owned by this section and prefills the date, amount and
        /// note through the callback. It returns true only when the dialog yields a non-null
        /// result.
        /// </summary>
        internal async Task<bool> ЗаписатьОперацию(ВидОперации какой, DateOnly когда, long сколько, string что)
        {
            return await БыстраяЗапись.Открыть(раздел, какой, null, null, ввод =>
            {
                ввод.Когда = new DateTimeOffset(когда.ToDateTime(TimeOnly.MinValue));
                ввод.Сколько = ПоказатьСумму(сколько);
                ввод.Примечание = что;
            }) is not null;
        }
    }

    private static FuncDataTemplate ШаблонСтроки() => new FuncDataTemplate<object>((_, _) => new Grid
    {
        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        Margin = new Thickness(4, 2, 4, 2),
        Children =
        {
            new ТекстСПоиском
            {
                // The row's DataContext is the list item, so the search text is read from the
                // nearest ancestor UserControl's DataContext instead.
                [Grid.ColumnProperty] = 0,
                [!ТекстСПоиском.ЧтоProperty] = new Binding("Название"),
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                [!ТекстСПоиском.ИскомоеProperty] = new Binding("DataContext.Поиск")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                },
            },
            new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                [!TextBlock.TextProperty] = new Binding("Сумма"),
                Classes = { "число", "сумма", "тускло" },
                FontSize = 11.5,
                Margin = new Thickness(8, 0, 0, 0),
            },
        },
    });

    /// <summary>
    /// This is an instance method, unlike ШаблонСтроки, because each row it creates subscribes this
    /// instance's Провалиться handler.
    /// </summary>
    private FuncDataTemplate ШаблонМесяца() => new FuncDataTemplate<object>((_, _) =>
    {
        // The fully transparent background makes the whole row area hit-testable for taps. Tag is
        // bound to the item itself so the tap handler can read it.
        var строка = new Border
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            [!Control.TagProperty] = new Binding(),
            Padding = new Thickness(0, 3, 0, 3),
            [!ToolTip.TipProperty] = new Binding("Подсказка"),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                Children =
                {
                    new TextBlock
                    {
                        [Grid.RowProperty] = 0,
                        [Grid.ColumnProperty] = 0,
                        [!TextBlock.TextProperty] = new Binding("Название"),
                        FontSize = 12.5,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                    },
                    new TextBlock
                    {
                        [Grid.RowProperty] = 0,
                        [Grid.ColumnProperty] = 1,
                        [!TextBlock.TextProperty] = new Binding("Итог"),
                        Classes = { "число", "сумма" },
                        FontSize = 12,
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 1,
                        [Grid.ColumnProperty] = 0,
                        [Grid.ColumnSpanProperty] = 2,
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Margin = new Thickness(0, 2, 0, 0),
                        Children =
                        {
                            new Border
                            {
                                // The bar's length comes from ШиринаПолосы on the month item.
                                Classes = { "полоса" },
                                [!Layoutable.WidthProperty] = new Binding("ШиринаПолосы"),
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Доля"),
                                FontSize = 10.5,
                                Classes = { "тускло" },
                                VerticalAlignment = VerticalAlignment.Center,
                            },
                        },
                    },
                },
            },
        };
        строка.Tapped += Провалиться;
        return строка;
    });

    /// <summary>Щелчок по строке месяца — записи этого месяца в реестре.</summary>
    private void Провалиться(object? отправитель, TappedEventArgs e)
    {
        // A tap does nothing unless the sender's Tag holds a СтрокаМесяцаГода and this control's
        // DataContext is a ПрогнозМодель.
        if (отправитель is Control { Tag: СтрокаМесяцаГода месяц } && DataContext is ПрогнозМодель модель)
            модель.Провалиться(месяц);
    }
}
