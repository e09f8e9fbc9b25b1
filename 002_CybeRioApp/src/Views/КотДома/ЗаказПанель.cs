/*
 * Builds a parchment-style list panel from a title and a list of items, redrawing all of its
 * content on each change. Показать stores a copy of the title and items, then calls Перестроить.
 * Перекрасить calls Перестроить again on the stored data. Перестроить fetches the palette fresh,
 * clears the stack and adds one block per item. An item without a riddle shows its whole word,
 * struck through with a check when done. An item with a riddle shows the riddle text plus one
 * letter cell per part.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// «Мяу‑заказ» — пергаментная панелька с просьбами кота: слова рукописным
/// шрифтом, загадки с ячейками букв. Пустые ячейки — ожидание, сданные —
/// зелёные; сданное слово зачёркнуто и отмечено галочкой.
/// </summary>
public sealed class ЗаказПанель : Border
{
    /// <summary>
    /// Built positionally. Whenever Загадка is non-null, Части is dereferenced with !, so any item
    /// that has a riddle must also carry its parts.
    /// </summary>
    public readonly record struct Пункт(string Слово, string? Загадка, string[]? Части, bool Готов)
    {
        public string Слово { get; init; } = Слово;
        /// <summary>Загадка шага; null — слово показывается целиком.</summary>
        public string? Загадка { get; init; } = Загадка;
        /// <summary>Буквы шага для ячеек под загадкой.</summary>
        public string[]? Части { get; init; } = Части;
        public bool Готов { get; init; } = Готов;
    }

    /// <summary>
    /// Kept as a factory rather than a palette value, so every rebuild reads whichever palette is
    /// current at that moment.
    /// </summary>
    private readonly Func<Палитра> _палитра;
    private readonly StackPanel _стек = new() { Spacing = 2 };
    private string _заголовок = "";
    private List<Пункт> _пункты = [];

    public ЗаказПанель(Func<Палитра> палитра)
    {
        _палитра = палитра;
        MinWidth = 240;
        MaxWidth = 300;
        Padding = new Thickness(14, 12, 14, 12);
        CornerRadius = new CornerRadius(4);
        BorderThickness = new Thickness(1);
        VerticalAlignment = VerticalAlignment.Top;
        BoxShadow = BoxShadows.Parse("0 2 6 0 #12000000");
        Child = _стек;
    }

    /// <summary>Показать заказ кота: загаданные слова и где их искать.</summary>
    public void Показать(string заголовок, IEnumerable<Пункт> пункты)
    {
        _заголовок = заголовок;
        // Copies the sequence into a new list. This enumerates the caller's sequence once, and
        // later changes to that source do not show up on a recolor.
        _пункты = [.. пункты];
        Перестроить();
    }

    /// <summary>
    /// Brushes are assigned only while building, so a recolor must rebuild every child.
    /// </summary>
    public void Перекрасить() => Перестроить();

    private void Перестроить()
    {
        var п = _палитра();
        Background = п.Кисть("paper");
        BorderBrush = п.Кисть("line");
        // Clearing first stops repeated calls from stacking duplicate rows.
        _стек.Children.Clear();

        // The heading row is added even before Показать runs; _заголовок then starts as "" and the
        // row is empty.
        _стек.Children.Add(new TextBlock
        {
            Text = _заголовок.ToUpperInvariant(),
            FontSize = 12, LetterSpacing = 1,
            Foreground = п.Кисть("text2"),
            Margin = new Thickness(0, 0, 0, 4)
        });

        foreach (var пунк in _пункты)
        {
            var блок = new StackPanel { Spacing = 4, Margin = new Thickness(0, 2, 0, 2) };
            if (пунк.Загадка is null)
            {
                // загадки нет — слово целиком
                var строка = new DockPanel();
                var слово = new TextBlock
                {
                    Text = пунк.Слово,
                    FontFamily = Облик.Рукописный, FontWeight = FontWeight.Bold,
                    FontSize = 24, LetterSpacing = 3,
                    Foreground = пунк.Готов ? п.Кисть("text2") : п.Кисть("ink"),
                    TextDecorations = пунк.Готов ? TextDecorations.Strikethrough : null
                };
                // The check mark is docked right and added before the word. The word, added last,
                // then takes the remaining width as the DockPanel's last child.
                if (пунк.Готов)
                {
                    var галочка = new TextBlock
                    {
                        Text = "✓", FontSize = 18,
                        Foreground = п.Кисть("pass"),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    DockPanel.SetDock(галочка, Dock.Right);
                    строка.Children.Add(галочка);
                }
                строка.Children.Add(слово);
                блок.Children.Add(строка);
            }
            else
            {
                блок.Children.Add(new TextBlock
                {
                    Text = пунк.Загадка, FontSize = 14,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = п.Кисть("text")
                });
                // буквы шага: пустые — ждут, сданные — зелёные
                var ячейки = new WrapPanel { Orientation = Orientation.Horizontal };
                // An empty array produces no cells. Each cell shows its letter only when the whole
                // item is done. For example, parts ["КО","Т"] give two blank, transparent cells
                // with the btn-line border while pending. Once done, the same two cells are tinted
                // with pass at 0.12 opacity and show КО and Т.
                foreach (var буква in пунк.Части!)
                    ячейки.Children.Add(new Border
                    {
                        MinWidth = 30, Height = 28, Padding = new Thickness(4, 0),
                        Margin = new Thickness(0, 0, 4, 4),
                        CornerRadius = new CornerRadius(5),
                        BorderThickness = new Thickness(1.5),
                        BorderBrush = пунк.Готов ? п.Кисть("pass") : п.Кисть("btn-line"),
                        Background = пунк.Готов
                            ? new SolidColorBrush(п.Цвет("pass"), 0.12)
                            : Brushes.Transparent,
                        Child = new TextBlock
                        {
                            Text = пунк.Готов ? буква : "",
                            FontFamily = Облик.Рукописный, FontWeight = FontWeight.Bold,
                            FontSize = 20, Foreground = п.Кисть("ink"),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    });
                блок.Children.Add(ячейки);
            }
            // Every block, including the last, ends with a faint divider line.
            блок.Children.Add(new Border
            {
                Height = 1,
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = п.Кисть("line"), Opacity = 0.6,
                Margin = new Thickness(0, 2, 0, 0)
            });
            _стек.Children.Add(блок);
        }
    }
}
