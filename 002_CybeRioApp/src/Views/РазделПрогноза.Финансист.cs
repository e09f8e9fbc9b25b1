/*
 * Shows the forecast section and its breakdown rows. The static templates build rows that bind to
 * an item's Название, СуммаТекст, Подсказка, ШиринаПолосы and ДоляТекст. ЗаполнитьИзФинансиста
 * writes the reserve and training texts and rebuilds полоска from an analysis. The two button
 * handlers use the Финансист passed to УстановитьФинансист, so they do nothing until it is set.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using CybeRio.Core.Прогноз;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел «Прогноз» в разделе «Перспектива».
///
/// Все числа берутся с Финансиста. Кнопки раздела — «Пересчитать»
/// и «Обучить прогноз на своих операциях».
/// </summary>
public partial class РазделПрогноза : UserControl
{
    /// <summary>
    /// Stays null until УстановитьФинансист is called; both button handlers return early while it
    /// is null.
    /// </summary>
    private Финансист? _финансист;
    /// <summary>
    /// Created once in the constructor; the null-conditional calls below still return safely if it
    /// is null.
    /// </summary>
    private readonly ПолосатаяКласс? _полосатаяКласс;

    /// <summary>Строка разбивки: название, сумма и полоса доли.</summary>
    internal static readonly FuncDataTemplate<object> ШаблонСтроки = new((_, _) => СтрокаРазбивки(new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Название"),
        FontSize = 12.5,
        TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
    }));

    /// <summary>Строка разбивки, в названии которой теги — ссылки.</summary>
    internal static readonly FuncDataTemplate<object> ШаблонСтрокиСТегами = new((_, _) => СтрокаРазбивки(new ТекстСПоиском
    {
        [!ТекстСПоиском.ЧтоProperty] = new Binding("Название"),
        ТегиСсылками = true,
        FontSize = 12.5,
        TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
    }));

    /// <summary>
    /// Builds a two-row grid: row 0 has the name in the star column and the amount in the Auto
    /// column, and row 1 has the bar and share text. The tooltip binds to Подсказка on the row's
    /// data context.
    /// </summary>
    private static Grid СтрокаРазбивки(Control название)
    {
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Avalonia.Thickness(0, 3, 0, 3),
            [!ToolTip.TipProperty] = new Binding("Подсказка"),
        };

        // The name control comes from the caller, so its row and column are set here rather than
        // in an initializer.
        Grid.SetRow(название, 0);
        Grid.SetColumn(название, 0);
        сетка.Children.Add(название);

        сетка.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 0,
            [Grid.ColumnProperty] = 1,
            [!TextBlock.TextProperty] = new Binding("СуммаТекст"),
            Classes = { "число", "сумма" },
            FontSize = 12,
        });

        // Spans both columns so the bar's width is not capped by the name column.
        var доля = new StackPanel
        {
            [Grid.RowProperty] = 1,
            [Grid.ColumnProperty] = 0,
            [Grid.ColumnSpanProperty] = 2,
            Orientation = Avalonia.Layout.Orientation.Horizontal,
            Spacing = 6,
            Margin = new Avalonia.Thickness(0, 2, 0, 0),
        };
        доля.Children.Add(new Border
        {
            Classes = { "полоса" },
            [!Border.WidthProperty] = new Binding("ШиринаПолосы"),
        });
        доля.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("ДоляТекст"),
            FontSize = 10.5,
            Classes = { "тускло" },
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
        });
        сетка.Children.Add(доля);

        return сетка;
    }

    public РазделПрогноза()
    {
        InitializeComponent();
        // Handles tag requests raised by ТекстСПоиском controls inside this section, such as rows
        // built with ШаблонСтрокиСТегами.
        AddHandler(ТекстСПоиском.ТегПоПоискуЗапрошенEvent, ТегПоПоискуЗапрошен);

        _полосатаяКласс = new ПолосатаяКласс(this);
    }

    /// <summary>Раскрасить полосы категорий по их цветам.</summary>
    public void ЗадатьКатегории(IEnumerable<(string Название, Цвет Цвет)> категории) =>
        _полосатаяКласс?.ЗадатьКатегории(категории);

    /// <summary>Все полосы раздела.</summary>
    public IReadOnlyList<Border> НайтиПолосы() => _полосатаяКласс?.НайтиПолосыВсех() ?? [];

    /// <summary>Финансист, с которым работают кнопки раздела.</summary>
    internal void УстановитьФинансист(Финансист? значение) => _финансист = значение;

    /// <summary>Показать то, что дал Финансист, — или собственные заготовки.</summary>
    public void ЗаполнитьИзФинансиста(АнализПерспективы? анализ)
    {
        // A null analysis resets both texts to placeholders and removes every breakdown row.
        if (анализ is null)
        {
            СуммаПропущу.Text = "не считали ещё";
            ОбучениеПропущу.Text = "не обучались";
            полоска.Children.Clear();
            return;
        }

        СуммаПропущу.Text = ПЧисла.НатуральныйРубль(анализ.Запас);
        // A trained forecast shows its median error; otherwise it shows how many more own
        // operations are needed.
        ОбучениеПропущу.Text = анализ.Обучен
            ? $"{ПЧисла.Рубли(анализ.Ошибка)} в медиане"
            : $"нужно {анализ.ТребуетсяСобственных} ещё";
        // Uses the ПустойТекст brush if the resource exists and is a brush; otherwise the current
        // foreground is kept.
        ОбучениеПропущу.Foreground = this.TryFindResource("ПустойТекст", out var кисть) && кисть is Avalonia.Media.IBrush б
            ? б : ОбучениеПропущу.Foreground;

        // Clears the old rows so repeated calls do not add duplicates.
        полоска.Children.Clear();
        foreach (var строка in анализ.Разбивка)
        {
            полоска.Children.Add(new TextBlock { Text = строка.Название });
            var сумма = new TextBlock
            {
                Text = ПЧисла.Рубли(строка.Сумма),
                Classes = { "число", "сумма" },
                FontSize = 12,
            };
            полоска.Children.Add(сумма);

            var доля = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                Spacing = 6,
                Margin = new Avalonia.Thickness(0, 2, 0, 0),
                [Grid.RowProperty] = 1,
                [Grid.ColumnProperty] = 0,
                [Grid.ColumnSpanProperty] = 2,
            };
            доля.Children.Add(new Border
            {
                Classes = { "полоса" },
                Width = 240.0 * строка.Доля,
            });
            доля.Children.Add(new TextBlock
            {
                Classes = { "тускло" },
                FontSize = 10.5,
                Text = $"{строка.Доля * 100:0}% запаса",
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            });
            полоска.Children.Add(доля);
        }
    }

    private void КзП_НажатоРасчитать(object? отправитель, RoutedEventArgs е)
    {
        if (_финансист is null) return;
        // The recalculated analysis goes through the same fill path, so a null result also resets
        // the view.
        ЗаполнитьИзФинансиста(_финансист.ПересчитатьПерспективу());
    }

    private void КзП_НажатоОбучить(object? отправитель, RoutedEventArgs е)
    {
        if (_финансист is null) return;
        // Only the training text is updated here; the amounts and rows keep their previous values.
        var анализ = _финансист.ОбучитьПрогноз();

        // If the result is null, the comparison is false, so the else branch runs and the count
        // appears as empty text.
        ОбучениеПропущу.Text = анализ?.Обучен == true
            ? $"обучен на {анализ.СобственныхОпераций}: {ПЧисла.Рубли(анализ.Ошибка)} в медиане"
            : $"всё ещё нужно {анализ?.ТребуетсяСобственных}";
    }

    /// <summary>Тег в тексте ведёт туда, где накопилось по нему.</summary>
    private void ТегПоПоискуЗапрошен(object? отправитель, ТегПоПоискуЗапрошенДанные данные)
        => LegacyTag<object, object?>.Invoke(this, отправитель, данные.Тег);
}
