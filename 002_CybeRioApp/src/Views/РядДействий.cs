using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Collections;

namespace CybeRio.App.Views;

/// <summary>
/// РядДействий — ряд кнопок панели. Узлы с <c>Прятать</c> = 0 видны всегда, остальные
/// прячутся по категориям, начиная с наибольшей, когда места не хватает; спрятанное
/// предлагается в меню кнопки «⋯» в конце ряда.
///
/// <c>Тянуть</c> — отдельная ось: такие узлы делят между собой свободное место ряда.
///
/// Спрятанный узел остаётся в дереве, меняется только его вид; пункт меню выполняет
/// то же действие, что и сама кнопка.
/// </summary>
public sealed partial class РядДействий : Panel
{
    /// <summary>По какой категории узел прячется, когда места мало. 0 — основной, не прячется.</summary>
    public static readonly AttachedProperty<int> ПрятатьProperty =
        AvaloniaProperty.RegisterAttached<РядДействий, Control, int>("Прятать", 0);

    /// <summary>Получает ли узел долю свободного места ряда.</summary>
    public static readonly AttachedProperty<bool> ТянутьProperty =
        AvaloniaProperty.RegisterAttached<РядДействий, Control, bool>("Тянуть", false);

    public static readonly StyledProperty<double> ПромежутокProperty =
        AvaloniaProperty.Register<РядДействий, double>(nameof(Промежуток), 7);

    /// <summary>Шапка меню «⋯».</summary>
    public const string ПочемуМеню = "Не уместилось по ширине окна";

    private const string КлассСпрятанного = "спрятанВРяду";
    private readonly MenuFlyout _меню;
    private readonly Button _ещё;
    // Спрятанные по категориям узлы.
    private readonly HashSet<Control> _спрятаны = new();
    // Лишние черты — не рисуемые, хотя и видимые.
    private readonly HashSet<Control> _лишниеЧерты = new();
    private double _занято;

    public static int GetПрятать(Control к) => к.GetValue(ПрятатьProperty);
    public static void SetПрятать(Control к, int значение) => к.SetValue(ПрятатьProperty, значение);

    public static bool GetТянуть(Control к) => к.GetValue(ТянутьProperty);
    public static void SetТянуть(Control к, bool значение) => к.SetValue(ТянутьProperty, значение);

    public double Промежуток
    {
        get => GetValue(ПромежутокProperty);
        set => SetValue(ПромежутокProperty, value);
    }

    static РядДействий()
    {
        AffectsMeasure<РядДействий>(ПромежутокProperty);
    }

    public РядДействий()
    {
        // Спрятанный узел остаётся в дереве, но не виден, не ловит мышь и не берёт фокус.
        Styles.Add(new Style(x => x.Is<Control>().Class(КлассСпрятанного))
        {
            Setters =
            {
                new Setter(OpacityProperty, 0.0),
                new Setter(InputElement.IsHitTestVisibleProperty, false),
                new Setter(InputElement.FocusableProperty, false)
            }
        });

        _меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

        // Первый пункт — неактивная шапка; СобратьМеню оставляет её на месте.
        _меню.Items.Add(new MenuItem
        {
            Header      = ПочемуМеню + ":",
            IsEnabled   = false,
            FontSize    = 11.5
        });

        _меню.Opening += (_, _) => СобратьМеню();

        // «⋯» — конец ряда; кнопка видна, только когда что-то спрятано.
        _ещё = new Button
        {
            Content                   = "⋯",
            Height                    = 30,
            MinWidth                  = 32,
            Padding                   = new Thickness(8, 0),
            FontSize                  = 15,
            FontWeight                = Avalonia.Media.FontWeight.SemiBold,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment   = VerticalAlignment.Center,
            Flyout                    = _меню
        };
        ToolTip.SetTip(_ещё, ПочемуМеню + " — остальные действия здесь");
        Children.Add(_ещё);
    }

    /// <summary>Ширина ряда, если ничего не прятать.</summary>
    public double ПолнаяШирина { get; private set; }
    /// <summary>Ширина ряда, когда спрятано всё, что может прятаться.</summary>
    public double НаименьшаяШирина { get; private set; }

    /// <summary>Спрятанные узлы в порядке ряда.</summary>
    public IReadOnlyList<Control> Спрятанные => Дети().Where(_спрятаны.Contains).ToList();

    public Button КнопкаЕщё => _ещё;

    public bool Спрятан(Control к) => _спрятаны.Contains(к) || _лишниеЧерты.Contains(к);

    private IEnumerable<Control> Дети() => Children.Where(к => к != _ещё);

    private static bool ЭтоЧерта(Control к) =>
        (к is Border { Child: null }) || к is Separator;

    private double Ширина(Control к)
    {
        // Collapsed items count as zero width. Ширина must stay in step with Есть, which treats
        // width 0 as absent unless the item stretches.
        if (!к.IsVisible) return 0;
        // Тянущийся узел считается по своей наименьшей ширине.
        return GetТянуть(к) ? Наименьшая(к) : к.DesiredSize.Width;
    }

    private static double Наименьшая(Control к) =>
        к.MinWidth + к.Margin.Left + к.Margin.Right;

    /// <summary>Есть ли узел в раскладке. Так же решает и ArrangeOverride.</summary>
    private bool Есть(Control к) => к.IsVisible && (GetТянуть(к) || Ширина(к) > 0);

    /// <summary>Ширина узлов вместе с промежутками между ними.</summary>
    private double Сумма(IEnumerable<Control> дети)
    {
        var всего = 0.0;
        var счёт = 0;
        foreach (var к in дети)
        {
            if (!Есть(к)) continue;
            всего += Ширина(к);
            счёт++;
        }
        // Gaps sit only between present items. For example, three items 30, 40 and 50 wide with a
        // gap of 7 give 120 + 14 = 134.
        return всего + Промежуток * Math.Max(0, счёт - 1);
    }

    protected override Size MeasureOverride(Size доступно)
    {
        var дети = Дети().ToList();

        // Фиксированные замеряются свободно; тянущиеся — позже, когда известно свободное место.
        foreach (var к in дети.Where(к => !GetТянуть(к))) к.Measure(Size.Infinity);
        _ещё.Measure(Size.Infinity);

        ПолнаяШирина = Сумма(дети);
        _спрятаны.Clear();

        // Чем стал бы ряд, спрятанный до конца по категориям.
        var местоЕщё = _ещё.DesiredSize.Width + Промежуток;
        var естьЧто = дети.Any(к => GetПрятать(к) > 0 && Есть(к));
        // НаименьшаяШирина counts only category 0 items, with stray separators dropped, plus room
        // for "⋯" when any hideable item exists. For example, widths 40 and 60 with a gap of 7 and
        // a 32-wide "⋯" give 40 + 7 + 60 + 32 + 7 = 146.
        var наименьшаяШирина = Сумма(БезЛишнихЧерт(
            дети.Where(к => GetПрятать(к) == 0 && Есть(к)))) + (естьЧто ? местоЕщё : 0);
        НаименьшаяШирина = наименьшаяШирина;
        // With infinite width nothing is hidden, so _спрятаны stays empty and "⋯" is neither
        // counted nor shown.
        if (double.IsFinite(доступно.Width) && ПолнаяШирина > доступно.Width + 0.5)
        {
            // Прячем по категориям, начиная с наибольшей, пока ряд не уместится.
            foreach (var с in дети
                .Where(к => GetПрятать(к) > 0 && Есть(к))
                .GroupBy(GetПрятать)
                .OrderByDescending(с => с.Key))
            {
                foreach (var к in с) _спрятаны.Add(к);
                // Each category is hidden as a whole, highest number first, and the loop stops at
                // the first category after which the row plus the "⋯" width fits. Items with
                // Прятать = 0 never join _спрятаны, so the row can stay wider than the window. The
                // 0.5 tolerance keeps rounding from hiding a category when the row fits to within
                // half a pixel.
                if (Сумма(дети.Where(к => !_спрятаны.Contains(к))) + местоЕщё <= доступно.Width + 0.5)
                    break;
            }
        }

        // --- черты: черта в начале ряда или сразу после другой черты лишняя ---
        _лишниеЧерты.Clear();
        Control пред = null;
        foreach (var к in дети.Where(к => Есть(к) && !_спрятаны.Contains(к)))
        {
            // пред skips the separators it drops, so a run of separators keeps only its first one.
            // A separator at the start has no пред and is dropped.
            if (ЭтоЧерта(к) && (пред == null || ЭтоЧерта(пред)))
            {
                _лишниеЧерты.Add(к);
                continue;
            }
            пред = к;
        }

        // --- итоговая ширина: без черт, что стоят в самом конце ---
        var показаны = дети.Where(к => Есть(к) && !_спрятаны.Contains(к) && !_лишниеЧерты.Contains(к))
            .ToList();
        // A separator left at the end is also dropped, but it is kept out of _спрятаны so that it
        // does not reach the "⋯" menu or make "⋯" appear.
        while (показаны.Count > 0 && ЭтоЧерта(показаны[^1]))
        {
            _лишниеЧерты.Add(показаны[^1]);
            показаны.RemoveAt(показаны.Count - 1);
        }
        var итог = Сумма(показаны) + (_спрятаны.Count > 0 ? местоЕщё : 0);
        // ArrangeOverride shares out the leftover width against this value. That value already
        // includes stretching items at their smallest width and the "⋯" slot when something is
        // hidden.
        _занято = итог;

        // --- лишнее — тянущимся; фиксированные остаются как есть ---
        var тянущиеся = показаны.Where(GetТянуть).ToList();
        // When the width is infinite, each stretching item is measured with infinite width and
        // reports its own desired size. Its growth beyond the smallest width is then added to the
        // result.
        var лишнее = double.IsFinite(доступно.Width)
            ? Math.Max(0, доступно.Width - итог)
            : double.PositiveInfinity;
        foreach (var к in тянущиеся)
            к.Measure(new Size(Math.Max(0, Наименьшая(к) + лишнее / тянущиеся.Count), доступно.Height));
        // Непоказанные тянущиеся замеряются с нулевой шириной.
        foreach (var к in дети.Where(к => GetТянуть(к) && !показаны.Contains(к)))
            к.Measure(new Size(0, доступно.Height));
        // With any stretching item shown and a finite width, the row claims the whole available
        // width.
        var ширина = тянущиеся.Count > 0 && double.IsFinite(доступно.Width)
            ? доступно.Width
            : итог + тянущиеся.Sum(к => Math.Max(0, к.DesiredSize.Width - Наименьшая(к)));

        var высота = показаны.Select(к => к.DesiredSize.Height)
            .Append(_спрятаны.Count > 0 ? _ещё.DesiredSize.Height : 0).DefaultIfEmpty(0).Max();

        // Ширина — не больше доступного места.
        return new Size(
            double.IsFinite(доступно.Width) ? Math.Min(ширина, доступно.Width) : ширина,
            высота);
    }

    /// <summary>Черта в начале, в конце или сразу после другой черты не нужна.</summary>
    private static List<Control> БезЛишнихЧерт(IEnumerable<Control> дети)
    {
        var итог = new List<Control>();
        foreach (var к in дети)
            if (!ЭтоЧерта(к) || (итог.Count > 0 && !ЭтоЧерта(итог[^1])))
                итог.Add(к);
        while (итог.Count > 0 && ЭтоЧерта(итог[^1])) итог.RemoveAt(итог.Count - 1);
        return итог;
    }

    protected override Size ArrangeOverride(Size итог)
    {
        // --- общее лишнее — поровну между показанными тянущимися ---
        double х = 0;
        double остаток = 0;
        var тянущиеся = Дети().Where(к => GetТянуть(к) && Есть(к) && !Спрятан(к)).ToList();
        if (тянущиеся.Count > 0)
            остаток = Math.Max(0, итог.Width - _занято) / тянущиеся.Count;

        foreach (var к in Дети())
        {
            var спрятан = Спрятан(к);
            к.Classes.Set(КлассСпрятанного, спрятан);
            if (!к.IsVisible) continue;

            // Hidden, zero-width and stray items still get a zero-size Arrange. Without it they
            // would keep their old bounds from an earlier pass. The hidden class also makes them
            // transparent and unclickable.
            if (спрятан || !Есть(к)) { к.Arrange(new Rect(х, итог.Height / 2, 0, 0)); continue; }

            // Тянущийся узел получает наименьшую ширину и свою долю остатка.
            if (GetТянуть(к))
            {
                var ширина = Наименьшая(к) + остаток;
                к.Arrange(new Rect(х, 0, Math.Max(0, ширина), итог.Height));
                х += ширина + Промежуток;
                continue;
            }

            Поставить(к, ref х, итог.Height);
        }

        // «⋯» — у самого конца ряда, и только когда есть что переносить.
        var показать = _спрятаны.Count > 0;
        // "⋯" is always present as a child and is hidden through the same class rather than
        // removed.
        _ещё.Classes.Set(КлассСпрятанного, !показать);
        if (показать) Поставить(_ещё, ref х, итог.Height);
        else _ещё.Arrange(new Rect(х, итог.Height / 2, 0, 0));

        return итог;
    }

    private void Поставить(Control к, ref double х, double высота)
    {
        var размер = к.DesiredSize;
        к.Arrange(new Rect(х, Math.Max(0, (высота - размер.Height) / 2), размер.Width, размер.Height));
        х += размер.Width + Промежуток;
    }

    /// <summary>Спрятанное отдают в меню — тем же действием, которое оно делает само.</summary>
    private void СобратьМеню()
    {
        while (_меню.Items.Count > 1) _меню.Items.RemoveAt(1);
        foreach (var к in Спрятанные)
        {
            if (!к.IsVisible) continue;

            // Группа переключателей даёт по пункту на каждый и отделяется чертой.
            if (к is Panel групп && групп.Children.OfType<RadioButton>().Any())
            {
                foreach (var в in групп.Children.OfType<RadioButton>().Where(в => в.IsVisible))
                {
                    var п = Пункт(в);
                    if (п != null) _меню.Items.Add(п);
                }
                _меню.Items.Add(new Separator());
                continue;
            }

            var пункт = Пункт(к);
            if (пункт != null) _меню.Items.Add(пункт);
        }
        // Черта в самом конце меню не нужна.
        if (_меню.Items.Count > 1 && _меню.Items[^1] is Separator)
            _меню.Items.RemoveAt(_меню.Items.Count - 1);
    }

    private MenuItem Пункт(Control к)
    {
        if (!к.IsVisible) return null;
        var подпись = Подпись(к);
        if (подпись == null) return null;

        var пункт = new MenuItem { Header = подпись, IsEnabled = к.IsEnabled, Icon = Значок(к) };
        var подсказка = ToolTip.GetTip(к);
        if (подсказка != null) ToolTip.SetTip(пункт, подсказка);

        switch (к)
        {
            case ToggleButton переключатель:
                пункт.ToggleType = переключатель is RadioButton ? MenuItemToggleType.Radio : MenuItemToggleType.CheckBox;
                пункт.IsChecked = переключатель.IsChecked ?? false;
                пункт.Click += (_, _) => Переключить(переключатель);
                break;

            // Собственное меню кнопки показывается у «⋯» уже после обработки щелчка по пункту.
            case Button кнопка:
                if (кнопка.Flyout is FlyoutBase вложенное)
                    пункт.Click += (_, _) => Dispatcher.UIThread.Post(() => вложенное.ShowAt(_ещё), DispatcherPriority.Background);
                else пункт.Click += (_, _) => Нажать(кнопка);
                break;
            // Controls that are neither toggles nor buttons get no menu item even when they are
            // hidden.
            default: return null;
        }
        return пункт;
    }

    /// <summary>Радиокнопка из меню только включается; прочие переключатели меняют состояние.</summary>
    private static void Переключить(ToggleButton переключатель)
    {
        // A radio button chosen from the menu is always set to checked and never cleared. Other
        // toggles flip, and a null state counts as unchecked.
        var включить = переключатель is RadioButton || !(переключатель.IsChecked ?? false);
        переключатель.SetCurrentValue<bool?>(ToggleButton.IsCheckedProperty, включить);
        Нажать(переключатель);
    }

    /// <summary>Нажатие из меню: событие Click и команда кнопки, если она выполнима.</summary>
    private static void Нажать(Button кнопка)
    {
        // Both Click and the command are triggered. A handler on Click and a command bound to the
        // same button would both run.
        кнопка.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, кнопка));
        var команда = кнопка.Command;
        if (команда != null && команда.CanExecute(кнопка.CommandParameter))
            команда.Execute(кнопка.CommandParameter);
    }

    /// <summary>Подпись пункта: текст кнопки, а если в нём нет букв — начало подсказки.</summary>
    private static string Подпись(Control к)
    {
        string текст;
        if (к is ContentControl cc) switch (cc.Content)
        {
            case string с:               текст = с; break;
            case TextBlock т:            текст = т.Text; break;
            case Control c:              текст = c.GetLogicalDescendants().OfType<TextBlock>().Select(т => т.Text).FirstOrDefault(т => !string.IsNullOrWhiteSpace(т)); break;
            default:                     текст = null; break;
        } else текст = null;
        var словами = текст;
        // Text counts as a label only if it has at least one letter. A glyph-only button falls
        // back to its tooltip. If there is no tooltip either, the glyph text is returned as it
        // stands.
        if (словами != null && словами.Any(char.IsLetter)) return словами.Trim();

        // Название берётся из подсказки, только до первого уточнения.
        var подсказка = ToolTip.GetTip(к) as string;
        return string.IsNullOrWhiteSpace(подсказка) ? словами : Коротко(подсказка);
    }

    private static string Коротко(string подсказка)
    {
        int конец = подсказка.Length;
        foreach (var граница in new[] { ": ", " (", " — ", "; ", ". " })
        {
            var i = подсказка.IndexOf(граница, StringComparison.Ordinal);
            // The cut is made at the earliest marker found at a position after 0. A marker at
            // index 0 is ignored, so a tooltip is never cut to an empty string.
            if (i > 0 && i < конец) конец = i;
        }
        return подсказка[..конец].Trim();
    }

    private static Control Значок(Control к)
    {
        if (к is not ContentControl { Content: Control содержимое }) return null;
        var внутри = содержимое.GetLogicalDescendants().Prepend(содержимое);

        // Значок в меню — того же вида, но одного размера для всех пунктов.
        if (внутри.OfType<Значок>().FirstOrDefault() is { } значок)
            return new Значок { Что = значок.Что, Кисть = значок.Кисть, Размер = 14,
                                RenderTransform = значок.RenderTransform };

        // Рисунок копируется и вписывается в 13×13.
        if (внутри.OfType<Avalonia.Controls.Shapes.Path>().FirstOrDefault() is { } рисунок)
            return new Avalonia.Controls.Shapes.Path
            {
                Data             = рисунок.Data,
                Stroke           = рисунок.Stroke,
                StrokeThickness  = рисунок.StrokeThickness,
                Fill             = рисунок.Fill,
                StrokeLineCap    = рисунок.StrokeLineCap,
                StrokeJoin       = рисунок.StrokeJoin,
                Stretch          = Stretch.Uniform,
                Width            = 13,
                Height           = 13
            };
        return null;
    }
}
