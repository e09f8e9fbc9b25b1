/*
 * Draws a calendar heat map as a custom control and turns pointer and keyboard input into day
 * events. Layout starts from Первый, the Monday of the first cell's week. Each date sits in a
 * column counted in whole weeks from that Monday and in a row by weekday, and hit testing inverts
 * the same grid. Selection state lives in private dates: a drag selects a range on release, and
 * selecting the same single day again raises Открыт. НарисоватьКлетку is shared with
 * КлеткаЛегенды, so the legend matches the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Карта дней отчёта «Ритм»: неделя — столбик, день недели — строка (пн сверху), оттенок клетки — ступень
/// суммы дня. Наведение сообщает день, щелчок выделяет день (протяжка — несколько), повторный щелчок по
/// выделенному дню открывает его. Клавиши: ← → — на неделю, ↑ ↓ — на день, Enter/пробел — выделить,
/// ещё раз — открыть, Esc — снять выделение.
/// </summary>
public sealed class КартаДней : Control
{
    public static readonly StyledProperty<IReadOnlyList<КлеткаРитма>?> КлеткиProperty =
        AvaloniaProperty.Register<КартаДней, IReadOnlyList<КлеткаРитма>?>(nameof(Клетки));

    public static readonly StyledProperty<ЧтоВРитме> ЧтоProperty =
        AvaloniaProperty.Register<КартаДней, ЧтоВРитме>(nameof(Что));

    /// <summary>Сторона клетки и промежуток между клетками.</summary>
    private const double Сторона = 14, Шаг = 17;

    /// <summary>
    /// _начатоС is the day under the press, the selection pair holds the current range, and _курсор
    /// is the keyboard position.
    /// </summary>
    private DateOnly? _начатоС, _выделеноС, _выделеноПо, _курсор;

    static КартаДней()
    {
        AffectsMeasure<КартаДней>(КлеткиProperty);
        AffectsRender<КартаДней>(КлеткиProperty, ЧтоProperty);
        // Focusable by default, so arrow keys reach OnKeyDown after a click.
        FocusableProperty.OverrideDefaultValue<КартаДней>(true);
    }

    public IReadOnlyList<КлеткаРитма>? Клетки { get => GetValue(КлеткиProperty); set => SetValue(КлеткиProperty, value); }
    public ЧтоВРитме Что { get => GetValue(ЧтоProperty); set => SetValue(ЧтоProperty, value); }

    /// <summary>День под указателем; null — указатель ушёл с карты.</summary>
    public event Action<DateOnly?>? Наведён;
    /// <summary>Повторный выбор выделенного дня: открыть его записи.</summary>
    public event Action<DateOnly>? Открыт;
    /// <summary>Выделены дни с … по …; null — выделение снято.</summary>
    public event Action<(DateOnly, DateOnly)?>? Выделено;

    /// <summary>Снять выделение карты, не сообщая модели.</summary>
    public void СнятьВыделение() => _выделеноС = _выделеноПо = _начатоС = null;

    /// <summary>
    /// Shifts back to Monday; for example, a Wednesday (3) gives -(9 % 7) = -2 days. Null when
    /// there are no cells.
    /// </summary>
    private DateOnly? Первый => Клетки is { Count: > 0 } к ? к[0].Дата.AddDays(-((int)к[0].Дата.DayOfWeek + 6) % 7) : null;

    /// <summary>
    /// Example: a date 10 days after the first Monday lands in column 1 and row 3 (Thursday), at
    /// (17, 51).
    /// </summary>
    private Point Место(DateOnly дата) => new((дата.DayNumber - Первый!.Value.DayNumber) / 7 * Шаг, ((int)дата.DayOfWeek + 6) % 7 * Шаг);

    private DateOnly? ДеньВТочке(Point т)
    {
        if (Первый is not { } первый || т.X < 0 || т.Y < 0 || т.Y >= 7 * Шаг) return null;
        // Each step includes the gap, so a point in a gap counts as the cell before it; a date
        // without a cell gives null.
        var дата = первый.AddDays((int)(т.X / Шаг) * 7 + (int)(т.Y / Шаг));
        return Клетки!.Any(к => к.Дата == дата) ? дата : null;
    }

    protected override Size MeasureOverride(Size доступно)
    {
        var клетки = Клетки;
        if (клетки is not { Count: > 0 }) return default;
        // Width reaches one step past the last cell's column; height is always seven rows.
        return new Size(Место(клетки[^1].Дата).X + Шаг, 7 * Шаг);
    }

    public override void Render(DrawingContext рисунок)
    {
        // The "today" frame also marks the keyboard cursor, but only while the control has focus.
        foreach (var к in Клетки ?? [])
            НарисоватьКлетку(this, рисунок, new Rect(Место(к.Дата), new Size(Сторона, Сторона)),
                к.Состояние, к.Ступень, к.Крупный, к.ВОтрезке, к.Сегодня || к.Дата == _курсор && IsFocused);
    }

    /// <summary>Одна клетка карты или легенды: заливка по состоянию и ступени, рамки — крупный день, выделение, сегодня.</summary>
    internal static void НарисоватьКлетку(Control где, DrawingContext рисунок, Rect место,
        СостояниеКлетки состояние, int ступень, bool крупный, bool выделен, bool сегодня)
    {
        // Looks up a theme resource by key for the current variant, or falls back to the given
        // brush.
        IBrush Кисть(string ключ, IBrush запас) => где.TryFindResource(ключ, где.ActualThemeVariant, out var р) && р is IBrush к ? к : запас;
        var акцент = Кисть("Акцент", Brushes.SeaGreen);
        var черта = Кисть("Черта", Brushes.LightGray);
        // Ступень is clamped to 0–4 and mapped to opacity 0.2–1.0; for example, ступень 2 gives
        // 0.6.
        var доля = 0.2 + 0.8 * Math.Clamp(ступень, 0, 4) / 4;
        var (заливка, рамка) = состояние switch
        {
            СостояниеКлетки.СоЗначением => ((IBrush?)new SolidColorBrush(Цвет(акцент), доля), (IPen?)null),
            СостояниеКлетки.БезЗначения => (Кисть("ФонГруппы", Brushes.WhiteSmoke), new Pen(черта)),
            СостояниеКлетки.БезЗаписей => (null, new Pen(черта, 1, new DashStyle([2, 2], 0))),
            СостояниеКлетки.План => (null, new Pen(new SolidColorBrush(Цвет(акцент), доля), 1.5)),
            _ => (new SolidColorBrush(Цвет(черта), 0.35), null),
        };
        рисунок.DrawRectangle(заливка, рамка, место.Deflate(0.5), 2, 2);
        if (крупный) рисунок.DrawRectangle(null, new Pen(Кисть("Текст", Brushes.Black), 1.5), место.Deflate(1), 2, 2);
        if (выделен) рисунок.DrawRectangle(null, new Pen(акцент, 2), место.Inflate(1), 3, 3);
        if (сегодня) рисунок.DrawRectangle(null, new Pen(Кисть("ТекстТусклый", Brushes.Gray), 1), место.Inflate(2), 3, 3);
    }

    /// <summary>
    /// Any brush that is not solid falls back to gray, because only a solid colour can be
    /// re-tinted.
    /// </summary>
    private static Color Цвет(IBrush кисть) => кисть is ISolidColorBrush с ? с.Color : Colors.Gray;

    protected override void OnPointerMoved(PointerEventArgs е)
    {
        base.OnPointerMoved(е);
        Наведён?.Invoke(ДеньВТочке(е.GetPosition(this)));
    }

    protected override void OnPointerExited(PointerEventArgs е)
    {
        base.OnPointerExited(е);
        Наведён?.Invoke(null);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs е)
    {
        base.OnPointerPressed(е);
        // Null when the press is outside any cell, and then the release does nothing.
        _начатоС = ДеньВТочке(е.GetPosition(this));
        Focus();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs е)
    {
        base.OnPointerReleased(е);
        // The release must also land on a cell; the range is put in order, so dragging backwards
        // works.
        if (_начатоС is not { } с || ДеньВТочке(е.GetPosition(this)) is not { } по) return;
        _начатоС = null;
        _курсор = по;
        Выбрать(с < по ? с : по, с < по ? по : с);
    }

    /// <summary>Выделить дни; тот же единственный день второй раз — открыть его.</summary>
    private void Выбрать(DateOnly с, DateOnly по)
    {
        // Only an identical single-day selection opens the day; clicking one day of a range
        // reselects just that day.
        if (с == по && _выделеноС == с && _выделеноПо == по) { Открыт?.Invoke(с); return; }
        (_выделеноС, _выделеноПо) = (с, по);
        Выделено?.Invoke((с, по));
    }

    protected override void OnKeyDown(KeyEventArgs е)
    {
        base.OnKeyDown(е);
        if (Клетки is not { Count: > 0 } клетки) return;
        // Without a cursor, keyboard movement starts from the last cell.
        var курсор = _курсор ?? клетки[^1].Дата;
        int? сдвиг = е.Key switch { Key.Left => -7, Key.Right => 7, Key.Up => -1, Key.Down => 1, _ => null };
        if (сдвиг is { } д)
        {
            var новый = курсор.AddDays(д);
            // A move that would leave the range of cells is ignored and the key is not marked
            // handled.
            if (новый < клетки[0].Дата || новый > клетки[^1].Дата) return;
            _курсор = новый;
            Наведён?.Invoke(новый);
            InvalidateVisual();
        }
        else if (е.Key is Key.Enter or Key.Space) Выбрать(курсор, курсор);
        else if (е.Key == Key.Escape) { СнятьВыделение(); Выделено?.Invoke(null); }
        else return;
        // Only arrows, Enter, Space and Escape are marked handled; other keys keep bubbling.
        е.Handled = true;
    }
}

/// <summary>Клетка легенды «Ритма»: рисуется так же, как клетка карты дней.</summary>
public sealed class КлеткаЛегенды : Control
{
    public static readonly StyledProperty<СтрокаЛегенды?> СтрокаProperty =
        AvaloniaProperty.Register<КлеткаЛегенды, СтрокаЛегенды?>(nameof(Строка));

    static КлеткаЛегенды() => AffectsRender<КлеткаЛегенды>(СтрокаProperty);

    public СтрокаЛегенды? Строка { get => GetValue(СтрокаProperty); set => SetValue(СтрокаProperty, value); }

    /// <summary>
    /// A fixed 14 by 14, the same as the side of a map cell.
    /// </summary>
    protected override Size MeasureOverride(Size доступно) => new(14, 14);

    public override void Render(DrawingContext рисунок)
    {
        if (Строка is { } с)
            КартаДней.НарисоватьКлетку(this, рисунок, new Rect(0, 0, 14, 14), с.Состояние, с.Ступень, с.Крупный, false, false);
    }
}
