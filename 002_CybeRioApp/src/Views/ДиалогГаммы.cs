/*
 * Builds a modal dialog for a custom colour scheme made from three seed colours: accent,
 * background and expense. Each seed is a Семя editor that keeps a swatch, three HSL sliders and a
 * hex box in step, and calls back into Обновить on every user change. Обновить derives a full
 * palette through ВыводГаммы, passes it through СтражГаммы and redraws the preview built by the
 * static Образец for the window's current light or dark variant. File and preset buttons replace
 * all three seeds at once. The seeds are stored through Оформление only when the dialog closes
 * with the primary button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data.Настройки;

namespace CybeRio.App.Views;

/// <summary>
/// Своя гамма из трёх цветов — акцент, фон, расход: под каждым готовые оттенки в два ряда (сдержанные и яркие), ползунки оттенка, насыщенности и светлоты и поле hex;
/// ниже — предпросмотр ленты и список правок, которые программа внесла ради читаемости; гамму можно открыть из файла и сохранить в файл.
/// </summary>
public static class ДиалогГаммы
{
    /// <summary>
    /// Returns true only when the user presses «Применить». The window is used three ways: as the
    /// dialog owner, as the source of the storage provider for the file pickers, and as the source
    /// of the theme variant that picks which half of the palette is previewed.
    /// </summary>
    public static async Task<bool> Показать(Window окно, СеменаГаммы? стартовые = null)
    {
        // When no starting seeds are passed in, the stored ones are read through Оформление, so
        // the editors open on the current scheme.
        var семена = стартовые ?? Оформление.ПрочитатьСемена(null);
        var акцент = new Семя("Акцент — кнопки, выбранная строка, ссылки, галочки, полосы прогресса и плитки главной", семена.Акцент);
        var фон = new Семя("Фон — окно, панели и лента: оттенок задаёт характер (тёплый, холодный), светлота — насколько светлая программа", семена.Фон);
        var расход = new Семя("Расход — суммы и отметки расходов и минусов; приход программа подберёт сама, заметно другим", семена.Расход);

        var предпросмотр = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10),
            BorderThickness = new Thickness(1),
        };
        var правки = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), Opacity = 0.8 };
        // Rebuilds the whole palette from the current Hex of all three seeds, not just the one
        // that changed. It is the only place the preview and the correction text are refreshed.
        void Обновить()
        {
            // Предпросмотр показывает палитру уже после правок стража читаемости.
            var итог = СтражГаммы.Выправить(ВыводГаммы.ИзСемянБезСтража(new СеменаГаммы(акцент.Hex, фон.Hex, расход.Hex)));
            // The light or dark half is chosen by the window's theme at the moment of the call. A
            // later theme switch shows up in the preview only after the next change.
            var п = окно.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark ? итог.Палитра.Тёмная : итог.Палитра.Светлая;
            предпросмотр.Child = Образец(п);
            предпросмотр.Background = new SolidColorBrush(п["ФонОкна"]);
            предпросмотр.BorderBrush = new SolidColorBrush(п["Черта"]);
            // At most four corrections are listed. For example, with six corrections the first
            // four are joined with "; " and an ellipsis follows instead of the final full stop.
            правки.Text = итог.Правки.Count == 0
                ? "Читаемость: всё сходится."
                : "Чтобы текст читался, программа подправила: " + string.Join("; ", итог.Правки.Take(4)) + (итог.Правки.Count > 4 ? "…" : ".");
        }

        // Изменилось is a single-handler property, not an event, so this assignment replaces any
        // earlier callback on each seed.
        foreach (var р in new[] { акцент, фон, расход })
        {
            р.Изменилось = Обновить;
        }

        var файл = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(0, 6, 0, 0) };
        var открыть = new Button { Content = "Из файла…", Padding = new Thickness(10, 4) };
        var сохранить = new Button { Content = "В файл…", Padding = new Thickness(10, 4) };
        var вТёплую = new Button { Content = "Как тёплая", Padding = new Thickness(10, 4), [ToolTip.TipProperty] = "Вернуть три цвета тёплой гаммы — как было изначально" };
        var вЯркую = new Button { Content = "Как яркая", Padding = new Thickness(10, 4), [ToolTip.TipProperty] = "Взять три цвета яркой гаммы — синий, светлый фон, сочный красный — и подправить под себя" };
        файл.Children.Add(открыть);
        файл.Children.Add(сохранить);
        файл.Children.Add(вТёплую);
        файл.Children.Add(вЯркую);

        открыть.Click += async (_, _) =>
        {
            var хранилище = окно.StorageProvider;
            var выбор = await хранилище.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Открыть файл гаммы",
                AllowMultiple = false,
                FileTypeFilter = new[] { new FilePickerFileType("Гамма") { Patterns = new[] { "*.гамма.json", "*.json" } } },
            });
            // A cancelled picker yields an empty list, so the path is null. A file with no local
            // path is skipped in the same way.
            var путь = выбор.FirstOrDefault()?.TryGetLocalPath();
            if (путь != null && ФайлГаммы.Прочитать(путь) is var (_, с))
            {
                // Assigning Hex does not raise Изменилось, which is why Обновить is called
                // explicitly after the three assignments.
                акцент.Hex = с.Акцент;
                фон.Hex = с.Фон;
                расход.Hex = с.Расход;
                Обновить();
            }
        };
        сохранить.Click += async (_, _) =>
        {
            var хранилище = окно.StorageProvider;
            var выбранный = await хранилище.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Сохранить гамму в файл",
                SuggestedFileName = "моя.гамма.json",
                FileTypeChoices = new[] { new FilePickerFileType("Гамма") { Patterns = new[] { "*.гамма.json" } } },
            });
            var путь = выбранный?.TryGetLocalPath();
            if (путь != null)
            {
                // The scheme name is the file name with every case-sensitive occurrence of
                // ".гамма.json" removed, so "моя.гамма.json" becomes "моя". A name without that
                // suffix is kept whole, extension included.
                ФайлГаммы.Записать(путь, System.IO.Path.GetFileName(путь).Replace(".гамма.json", ""), new СеменаГаммы(акцент.Hex, фон.Hex, расход.Hex));
            }
        };
        // Both preset buttons overwrite all three seeds. Like the file load, they must call
        // Обновить themselves because the Hex setter stays silent.
        вТёплую.Click += (_, _) =>
        {
            акцент.Hex = СеменаГаммы.Тёплые.Акцент;
            фон.Hex = СеменаГаммы.Тёплые.Фон;
            расход.Hex = СеменаГаммы.Тёплые.Расход;
            Обновить();
        };
        вЯркую.Click += (_, _) =>
        {
            акцент.Hex = СеменаГаммы.Яркие.Акцент;
            фон.Hex = СеменаГаммы.Яркие.Фон;
            расход.Hex = СеменаГаммы.Яркие.Расход;
            Обновить();
        };
        // Initial render, so the preview and the correction text are filled before the dialog
        // first appears.
        Обновить();

        var панель = new StackPanel { Spacing = 8, Width = 620 };
        панель.Children.Add(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 590,
            FontSize = 12.5,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            Text = "Три цвета — остальные программа выведет из них сама: светлое и тёмное оформление, фоны строк, рамки, подсказки, — и проследит, чтобы текст читался. "
                 + "Под каждым цветом — готовые оттенки, второй ряд — яркие; ниже — как будет выглядеть лента. "
                 + "«Применить» включает гамму «Своя»; вернуться к другой — той же кнопкой оформления внизу левой полосы.",
        });
        панель.Children.Add(акцент.Вид);
        панель.Children.Add(фон.Вид);
        панель.Children.Add(расход.Вид);
        панель.Children.Add(new TextBlock { Text = "Предпросмотр", FontSize = 11.5, Opacity = 0.7, Margin = new Thickness(0, 4, 0, 0) });
        панель.Children.Add(предпросмотр);
        панель.Children.Add(правки);
        панель.Children.Add(файл);

        var диалог = new FAContentDialog
        {
            Title = "Своя гамма",
            Content = new ScrollViewer { Content = панель, MaxHeight = 640, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled },
            PrimaryButtonText = "Применить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Raises the content dialog's width limit so the 620-pixel panel fits without clipping.
        диалог.Resources["ContentDialogMaxWidth"] = 760.0;
        // Any result other than Primary, including Отмена, returns false. All edits are discarded
        // and nothing is written.
        if (await диалог.ShowAsync(окно) != FAContentDialogResult.Primary)
        {
            return false;
        }

        // The seeds come from each swatch colour, not from the hex box text. Unfinished or invalid
        // typing that never reached the swatch is therefore not saved.
        var готово = new СеменаГаммы(акцент.Hex, фон.Hex, расход.Hex);
        Оформление.ЗаписатьСемена(готово, null);
        return true;
    }

    /// <summary>
    /// Editor for one seed colour. The swatch background is the source of truth: Hex reads it,
    /// while the sliders and the text box mirror it. _ставимСами is raised around every assignment
    /// the code itself makes to a slider or the text. Without it, those assignments would re-enter
    /// the change handlers, re-derive the colour and fire Изменилось in a loop.
    /// </summary>
    public sealed class Семя
    {
        private readonly Border _образец;
        private readonly Slider _h, _s, _l;
        private readonly TextBox _hex;
        private bool _ставимСами;

        public Семя(string подпись, string hex)
        {
            _образец = new Border { Width = 34, Height = 34, CornerRadius = new CornerRadius(6), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 2, 0, 0) };
            // Hue runs 0–360 degrees. Saturation and lightness sliders run 0–100 and are divided
            // by 100 before use, because ВыводГаммы works with fractions.
            _h = new Slider { Minimum = 0, Maximum = 360, Width = 150, [ToolTip.TipProperty] = "Оттенок" };
            _s = new Slider { Minimum = 0, Maximum = 100, Width = 110, [ToolTip.TipProperty] = "Насыщенность" };
            _l = new Slider { Minimum = 0, Maximum = 100, Width = 110, [ToolTip.TipProperty] = "Светлота" };
            _hex = new TextBox { Width = 84, FontSize = 12, MinHeight = 0, Height = 28 };

            var ось = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
            ось.Children.Add(_образец);
            var столбец = new StackPanel { Spacing = 2 };
            столбец.Children.Add(new TextBlock { Text = подпись, FontSize = 12, TextWrapping = TextWrapping.Wrap, MaxWidth = 560 });
            var строкаОсей = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            строкаОсей.Children.Add(_h);
            строкаОсей.Children.Add(_s);
            строкаОсей.Children.Add(_l);
            строкаОсей.Children.Add(_hex);
            столбец.Children.Add(строкаОсей);
            var готовые = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            foreach (var цвет in new[] { "#2C5F4F", "#1F5C8F", "#3E5C76", "#6A4F8F", "#8A3B5A", "#9E3B2A", "#B0612B", "#6B6B2A", "#2E7D6B", "#3A3A3A" })
            {
                // Each preset dot sets Hex and then notifies explicitly, since the setter itself
                // does not raise Изменилось.
                var кнопка = new Button { Width = 18, Height = 18, Padding = new Thickness(0), CornerRadius = new CornerRadius(9), Background = new SolidColorBrush(Color.Parse(цвет)), BorderThickness = new Thickness(0), [ToolTip.TipProperty] = цвет };
                кнопка.Click += (_, _) =>
                {
                    Hex = цвет;
                    Изменилось?.Invoke();
                };
                готовые.Children.Add(кнопка);
            }
            столбец.Children.Add(готовые);

            var яркие = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            foreach (var цвет in new[] { "#0063B1", "#0A84FF", "#00A2ED", "#00897B", "#2E9E44", "#7CB342", "#F9A825", "#EF6C00", "#E53935", "#D81B60", "#8E24AA", "#5E35B1" })
            {
                var кнопка = new Button { Width = 18, Height = 18, Padding = new Thickness(0), CornerRadius = new CornerRadius(9), Background = new SolidColorBrush(Color.Parse(цвет)), BorderThickness = new Thickness(0), [ToolTip.TipProperty] = цвет };
                кнопка.Click += (_, _) =>
                {
                    Hex = цвет;
                    Изменилось?.Invoke();
                };
                яркие.Children.Add(кнопка);
            }
            столбец.Children.Add(яркие);

            ось.Children.Add(столбец);
            Вид = ось;
            // The initial colour is applied before the slider and text handlers are attached, so
            // construction never fires Изменилось. An unparsable hex would throw from Color.Parse
            // here.
            Hex = hex;
            foreach (var р in new[] { _h, _s, _l })
            {
                // A slider moved by the user recomputes the colour from all three sliders and then
                // notifies. Slider moves made by the code pass under the _ставимСами guard.
                р.PropertyChanged += (_, e) =>
                {
                    if (e.Property == RangeBase.ValueProperty && !_ставимСами)
                    {
                        ИзПолзунков();
                        Изменилось?.Invoke();
                    }
                };
            }

            _hex.PropertyChanged += (_, e) =>
            {
                // Ignores other properties, text set by the code, and partial input such as "#2C5"
                // while the user is still typing a colour.
                if (e.Property != TextBox.TextProperty || _ставимСами || !СеменаГаммы.ЭтоЦвет(_hex.Text))
                {
                    return;
                }
                // If the typed text names the colour already on the swatch (case-insensitive),
                // nothing is redrawn or reported.
                if (_hex.Text.Equals(Hex, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // A valid typed colour updates the swatch and sliders but leaves the text as
                // typed. Upper-casing happens only on losing focus.
                Образец(Color.Parse(_hex.Text));
                Изменилось?.Invoke();
            };
            // On losing focus, valid text goes through the Hex setter, which upper-cases it. This
            // notifies even when the colour is unchanged.
            _hex.LostFocus += (_, _) =>
            {
                if (СеменаГаммы.ЭтоЦвет(_hex.Text))
                {
                    Hex = _hex.Text;
                    Изменилось?.Invoke();
                }
            };
        }

        public Action? Изменилось { get; set; }

        public Control Вид { get; }

        public string Hex
        {
            // The cast assumes the swatch background is always a SolidColorBrush. Every assignment
            // in this class sets one, and the constructor sets it before Hex can be read.
            get => ВыводГаммы.Hex(((SolidColorBrush)_образец.Background!).Color);
            set
            {
                // The value must be a colour Color.Parse accepts. The text is stored upper-cased,
                // so "#2c5f4f" shows as "#2C5F4F".
                Образец(Color.Parse(value));
                _ставимСами = true;
                _hex.Text = value.ToUpperInvariant();
                _ставимСами = false;
            }
        }

        /// <summary>
        /// Sets the swatch and moves the sliders to match. Saturation and lightness fractions are
        /// scaled to the slider range, so a lightness of 0.35 puts the slider at 35. The hex box is
        /// left for the caller to update.
        /// </summary>
        private void Образец(Color цвет)
        {
            _образец.Background = new SolidColorBrush(цвет);
            var (h, s, l) = ВыводГаммы.Hsl(цвет);
            _ставимСами = true;
            _h.Value = h;
            _s.Value = s * 100;
            _l.Value = l * 100;
            _ставимСами = false;
        }

        /// <summary>
        /// The reverse path: the colour is built from the slider positions and written to the
        /// swatch and the hex box. The sliders are not reset from the resulting colour, so they
        /// stay exactly where the user left them.
        /// </summary>
        private void ИзПолзунков()
        {
            var цвет = ВыводГаммы.Из(_h.Value, _s.Value / 100.0, _l.Value / 100.0);
            _образец.Background = new SolidColorBrush(цвет);
            _ставимСами = true;
            _hex.Text = ВыводГаммы.Hex(цвет);
            _ставимСами = false;
        }
    }

    /// <summary>Образец ленты для предпросмотра: заголовок дня, строки расходов, прихода, перевода и запланированной операции и три плашки — кнопка, выбранная строка, найденное.</summary>
    public static Control Образец(IReadOnlyDictionary<string, Color> п)
    {
        // "РасходМягкий" is not read as a palette key but computed by Схемы.РасходМягкий. Every
        // other name is looked up directly, so a key missing from the palette throws
        // KeyNotFoundException.
        Brush Кисть(string к) => new SolidColorBrush(к == "РасходМягкий" ? Схемы.РасходМягкий(п) : п[к]);

        var карта = new Border { Background = Кисть("ФонЛенты"), CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 4) };
        var полос = new StackPanel { Spacing = 2 };
        полос.Children.Add(new Border
        {
            Background = Кисть("ФонГруппы"),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(6, 3),
            Child = new TextBlock { Text = "Суббота, 5 сентября   −1 234,00", FontSize = 12, FontWeight = FontWeight.SemiBold, Foreground = Кисть("Текст") },
        });
        // The two expense rows use the softened and the full expense colours, and they are marked
        // as weekend so the date pill is shown.
        полос.Children.Add(строка("05.09", "Продукты домой · Пятёрочка", "768,00", "РасходМягкий", выходной: true));
        полос.Children.Add(строка("05.09", "Кафе и рестораны", "466,00", "Минус", выходной: true));
        полос.Children.Add(строка("04.09", "Оклад", "+95 000,00", "Приход"));
        полос.Children.Add(строка("04.09", "Перевод между счетами", "5 000,00", "ТекстТусклый"));
        // The planned-operation row takes its background from Схемы.ФонПоры rather than from a
        // palette key.
        полос.Children.Add(строка("08.09", "Интернет — запланировано", "700,00", "Текст", фон: new SolidColorBrush(Схемы.ФонПоры(п))));
        var делá = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(0, 6, 0, 0) };
        // The button sample puts the ribbon background colour on the accent fill, and the
        // selected-row sample reverses it onto АкцентФон, so both contrasts appear in the preview.
        делá.Children.Add(new Border { Background = Кисть("Акцент"), CornerRadius = new CornerRadius(4), Padding = new Thickness(10, 4), Child = new TextBlock { Text = "Записать", Foreground = Кисть("ФонЛенты"), FontSize = 12 } });
        делá.Children.Add(new Border { Background = Кисть("АкцентФон"), CornerRadius = new CornerRadius(4), Padding = new Thickness(10, 4), Child = new TextBlock { Text = "Выбранная строка", Foreground = Кисть("Акцент"), FontSize = 12 } });
        делá.Children.Add(new Border { Background = Кисть("Найдено"), CornerRadius = new CornerRadius(4), Padding = new Thickness(10, 4), Child = new TextBlock { Text = "найдено", Foreground = Кисть("Текст"), FontSize = 12 } });
        полос.Children.Add(делá);
        карта.Child = полос;
        return карта;

        // Builds one ribbon row: a 56-pixel date column, a flexible item column and a 90-pixel
        // right-aligned amount column. The amount is coloured by the palette name passed in кисть.
        Control строка(string дата, string статья, string сумма, string кисть, Brush? фон = null, bool выходной = false)
        {
            var ряд = new Grid { ColumnDefinitions = new ColumnDefinitions("56,*,90"), Height = 24 };
            // A weekend date gets a rounded pill background from Схемы.ПилюляВыходного. Other
            // dates stay transparent.
            ряд.Children.Add(new Border { Child = new TextBlock { Text = дата, FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Foreground = Кисть("ТекстТусклый"), Margin = new Thickness(4, 0) }, CornerRadius = new CornerRadius(4), Background = выходной ? new SolidColorBrush(Схемы.ПилюляВыходного(п)) : Brushes.Transparent, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(ряд.Children[0], 0);
            var ст = new TextBlock { Text = статья, FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center, Foreground = Кисть("Текст"), Margin = new Thickness(6, 0) };
            Grid.SetColumn(ст, 1);
            ряд.Children.Add(ст);
            var с = new TextBlock { Text = сумма, FontSize = 12.5, FontWeight = FontWeight.SemiBold, Foreground = Кисть(кисть), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(с, 2);
            ряд.Children.Add(с);
            // A one-pixel bottom border draws the separator between rows. The cast to IBrush?
            // gives the ?? operator a common type for the optional Brush and the transparent
            // brush.
            var линии = new Border { Child = ряд, Background = (IBrush?)фон ?? Brushes.Transparent, CornerRadius = new CornerRadius(3), Padding = new Thickness(2, 0), BorderBrush = Кисть("ЧертаЛенты"), BorderThickness = new Thickness(0, 0, 0, 1) };
            return линии;
        }
    }
}
