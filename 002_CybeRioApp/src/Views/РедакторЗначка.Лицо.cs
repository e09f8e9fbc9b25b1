/*
 * Builds a panel for choosing the icon, circle colour and optional picture of a record, and keeps
 * a ЛицоЧеловека preview in step with each choice. The constructor wires the name box so the
 * preview label and guessed icon follow typing, and it adds one button per icon and, when сЦветом
 * is set, per colour plus picture buttons. Clicks go through ПоставитьЗначок, ВыбратьЦвет and
 * ПоставитьКартинку, which update the public properties, the preview and the highlight rings
 * together. Callers read Значок, ЗначокРуками, Цвет, Картинка, ТипКартинки and КартинкаМенялась
 * afterwards to save the result.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Значок + цвет, общие для касс и ярлыков команд. Беру имя-угадчик
/// отдельным аргументом, чтобы касса и команда не подтягивали списки друг
/// у друга.
///
/// Вместо значка можно поставить свою картинку - она показывается на том же
/// месте, в том же круге.</summary>
public sealed partial class РедакторЗначка: StackPanel
{
    private readonly ЛицоЧеловека _лицо;
    private readonly WrapPanel _значки = new()
    {
        Orientation = Avalonia.Layout.Orientation.Horizontal,
        ItemSpacing = 3,
        LineSpacing = 3,
    };
    private readonly WrapPanel _цвета = new()
    {
        Orientation = Avalonia.Layout.Orientation.Horizontal,
        ItemSpacing = 5,
        LineSpacing = 5,
    };
    private readonly TextBlock _беда;
    /// <summary>
    /// Called lazily when the picture button is clicked, not at construction, so the window may be
    /// resolved later or be absent.
    /// </summary>
    private readonly Func<TopLevel?> _верх;

    /// <summary>Значок как он в итоге лёг - угаданный по названию или выбранный руками.</summary>
    public string Значок { get; private set; }
    /// <summary>Значок выбран руками - с этого момента угадчик по названию молчит.</summary>
    public bool ЗначокРуками { get; private set; }
    /// <summary>Цвет кружка, null - не выбран.</summary>
    public string? Цвет { get; private set; }
    /// <summary>true, только если картинку поставили или убрали.</summary>
    public bool КартинкаМенялась { get; private set; }
    /// <summary>Байты картинки, null - картинки нет.</summary>
    public byte[]? Картинка { get; private set; }
    /// <summary>Тип новой картинки.</summary>
    public string? ТипКартинки { get; private set; }

    /// <param name="имя">Поле "Название", к которому цепляется угадчик и подпись кружка.</param>
    /// <param name="угадать">Угадчик значка по названию.</param>
    /// <param name="значок">Значок записи.</param>
    /// <param name="цвет">Цвет кружка записи.</param>
    /// <param name="сЦветом">Показывать выбор цвета и картинки.</param>
    /// <param name="картинка">Картинка записи.</param>
    /// <param name="верх">Окно, из которого открывается выбор картинки.</param>
    public РедакторЗначка(TextBox имя, Func<string, string?> угадать,
                          string? значок, string? цвет, bool сЦветом, byte[]? картинка,
                          Func<TopLevel?> верх)
    {
        _верх = верх;
        Цвет = цвет;
        // An empty array is treated the same as no picture, so Картинка is either null or has at
        // least one byte.
        Картинка = картинка is { Length: > 0 } ? картинка : null;
        // A stored icon counts as hand-picked only if it differs from what the guesser gives for
        // the current name; if it equals the guess, renaming keeps re-guessing as before.
        ЗначокРуками = !string.IsNullOrEmpty(значок) && значок != угадать(имя.Text);
        // When not hand-picked, the current guess replaces whatever was stored, including a null
        // or empty stored value.
        Значок = ЗначокРуками ? значок! : угадать(имя.Text)!;
        Orientation = Avalonia.Layout.Orientation.Vertical;
        Spacing = 6;

        // The preview is larger when the colour and picture row is shown, 64 against 48.
        _лицо = new ЛицоЧеловека
        {
            Размер = сЦветом ? 64 : 48,
            Цвет = цвет,
            Имя = имя.Text,
        };

        _лицо.Фото = ФотоМашины.Открыть(Картинка, 128);

        // Renaming always updates the preview label, but re-guessing only happens while
        // ЗначокРуками is false, so a manual pick survives later edits of the name.
        имя.TextChanged += (_, _) =>
        {
            _лицо.Имя = имя.Text;
            if (!ЗначокРуками) ПоставитьЗначок(угадать(имя.Text), руками: false);
        };

        // The icon glyphs use the theme's "Текст" brush for the current theme variant, or DimGray
        // if that resource is missing or is not a brush.
        var блёклый = Avalonia.Application.Current?.TryGetResource(
            "Текст", Avalonia.Application.Current.ActualThemeVariant, out var ресурс) == true
            && ресурс is Avalonia.Media.IBrush кисть ? кисть
            : Avalonia.Media.Brushes.DimGray;

        foreach (var код in CybeRio.Data.СлужбаКассы.ЗначкиКассы)
        {
            // Codes the icon catalogue cannot resolve are skipped, so they get no button.
            var что = Значки.Найти(Значки.Статьи, код);
            if (что is null) continue;
            // Tag carries the code so ПоставитьЗначок can find and ring the matching button.
            var кнопка = new Button { Width = 34, Height = 34, Padding = new Avalonia.Thickness(0),
                CornerRadius = new Avalonia.CornerRadius(17), Background = Avalonia.Media.Brushes.Transparent,
                BorderThickness = new Avalonia.Thickness(2),
                BorderBrush = Avalonia.Media.Brushes.Transparent, Tag = код };
            кнопка.Content = new Значок { Что = что, Размер = 18, Кисть = блёклый };
            ToolTip.SetTip(кнопка, что.Название);
            кнопка.Click += (_, _) => ПоставитьЗначок(код, руками: true);
            _значки.Children.Add(кнопка);
        }

        var справа = new StackPanel { Spacing = 6,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        справа.Children.Add(_значки);

        // Without сЦветом the colour panel stays empty and picture buttons are not created, so
        // ОтметитьЦвет has nothing to mark.
        if (сЦветом)
        {
            foreach (var ц in CybeRio.Data.СлужбаСемьи.Цвета)
            {
                var кнопка = new Button
                {
                    Padding = new Avalonia.Thickness(0),
                    Background = Avalonia.Media.Brushes.Transparent,
                    BorderThickness = new Avalonia.Thickness(0),
                    Tag = ц,
                    Content = new Panel
                    {
                        Width = 26,
                        Height = 26,
                        Children =
                        {
                            new Avalonia.Controls.Shapes.Ellipse
                            {
                                // This outer ellipse must stay first in the panel: ОтметитьЦвет
                                // finds it as children[0] and uses its Stroke as the selection
                                // ring.
                                Width = 26,
                                Height = 26,
                                StrokeThickness = 2,
                                Stroke = Avalonia.Media.Brushes.Transparent,
                            },
                            new Avalonia.Controls.Shapes.Ellipse
                            {
                                Width = 20,
                                Height = 20,
                                Fill = ЛицоЧеловека.Градиент(ц),
                                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            },
                        },
                    },
                };
                ToolTip.SetTip(кнопка, "Цвет кружка");
                кнопка.Click += (_, _) => ВыбратьЦвет(ц);
                _цвета.Children.Add(кнопка);
            }
            справа.Children.Add(_цвета);

            var фото = new Button { Content = "Своя картинка…", Padding = new Avalonia.Thickness(10, 3) };
            ToolTip.SetTip(фото, "Фото класса или команды вместо значка. Хранится только в базе на этом компьютере.");
            фото.Click += (_, _) => ВыбратьКартинку();
            _убрать = new Button { Content = "Убрать картинку", Padding = new Avalonia.Thickness(10, 3) };
            _убрать.Click += (_, _) => ПоставитьКартинку(null, null);
            // The remove button starts visible only when a picture came in.
            _убрать.IsVisible = Картинка is not null;
            var картинки = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6 };
            картинки.Children.Add(фото);
            картинки.Children.Add(_убрать);
            справа.Children.Add(картинки);
        }

        // LastChildFill lets the right-hand column take the space left after the preview docked at
        // the left.
        var строка = new DockPanel { LastChildFill = true };
        строка.Children.Add(new Avalonia.Controls.Border
        {
            Child = _лицо, Margin = new Avalonia.Thickness(0, 0, 12, 0),
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
            [DockPanel.DockProperty] = Dock.Left,
        });
        строка.Children.Add(справа);
        Children.Add(строка);
        // Ошибка при чтении картинки.
        _беда = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Foreground = Avalonia.Media.Brushes.Firebrick, FontSize = 12, IsVisible = false };
        // The error line sits under everything and stays hidden until a picture read fails.
        Children.Add(_беда);

        // Runs once to light up the starting icon and colour; passing ЗначокРуками keeps its value
        // unchanged.
        ПоставитьЗначок(Значок, ЗначокРуками);
        ОтметитьЦвет();
    }

    public void ПоставитьЗначок(string код, bool руками)
    {
        Значок = код;
        // The OR makes the manual flag sticky: an automatic call with руками false can never clear
        // it.
        ЗначокРуками |= руками;
        _лицо.Значок = Значки.Найти(Значки.Статьи, код);
        var рамка = Кольцо();
        foreach (var кнопка in _значки.Children.OfType<Button>())
            кнопка.BorderBrush = Equals(кнопка.Tag, код) ? рамка : Avalonia.Media.Brushes.Transparent;
    }

    private void ВыбратьЦвет(string цвет)
    {
        Цвет = цвет;
        // The preview is updated together with the property so the circle shows the new gradient
        // at once.
        _лицо.Цвет = цвет;
        ОтметитьЦвет();
    }

    private void ОтметитьЦвет()
    {
        var рамка = Кольцо();
        foreach (var кнопка in _цвета.Children.OfType<Button>())
        {
            // Buttons whose content doesn't match the panel-with-ellipse shape are left untouched.
            if (кнопка.Content is Panel p && p.Children is { Count: >= 1 } children
                && children[0] is Ellipse кольцо)
                кольцо.Stroke = Equals(кнопка.Tag, Цвет) ? рамка : Avalonia.Media.Brushes.Transparent;
        }
    }

    /// <summary>
    /// Selection rings use the theme's "Акцент" brush, falling back to DimGray.
    /// </summary>
    private static Avalonia.Media.IBrush Кольцо()
        => Avalonia.Application.Current?.TryGetResource(
            "Акцент", Avalonia.Application.Current.ActualThemeVariant, out var ресурс) == true
            && ресурс is Avalonia.Media.IBrush кисть ? кисть
            : Avalonia.Media.Brushes.DimGray;

    /// <summary>Выбор картинки с диска; чтение и проверка - в ФотоМашины.</summary>
    private async Task ВыбратьКартинку()
    {
        var верх = _верх();
        // With no window there is no storage provider, so the click quietly does nothing.
        if (верх is null) return;
        var файлы = await верх.StorageProvider.OpenFilePickerAsync(
            new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Картинка кассы",
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new Avalonia.Platform.Storage.FilePickerFileType("Картинка")
                    {
                        Patterns = ["*.jpg", "*.jpeg", "*.png", "*.webp", "*.bmp", "*.gif"],
                    },
                ],
            });
        // Cancelling the dialog yields an empty list and leaves the current picture as it was.
        if (файлы.Count == 0) return;
        var (байты, тип, беда) = await ФотоМашины.Прочитать(файлы[0]);
        // On a failed read the reader's message is shown if it gave one, otherwise a generic text;
        // the current picture is kept.
        if (байты is null) { _беда.Text = беда ?? "Это не похоже на картинку."; _беда.IsVisible = true; return; }
        ПоставитьКартинку(байты, тип);
    }

    /// <summary>
    /// Also used with null to remove the picture from the remove button.
    /// </summary>
    public void ПоставитьКартинку(byte[]? байты, string? тип)
    {
        // Any previous read error is hidden once a picture is set or removed.
        _беда.IsVisible = false;
        Картинка = байты;
        // A picture with unknown type is recorded as JPEG; removing it clears the type too.
        ТипКартинки = байты is null ? null : тип ?? "image/jpeg";
        // Set even on removal, so callers can tell a cleared picture from one never touched.
        КартинкаМенялась = true;
        _лицо.Фото = ФотоМашины.Открыть(байты, 128);
        // The remove button exists only when the picture row was built, so the check avoids
        // touching it otherwise.
        if (_убрать is not null) _убрать.IsVisible = байты is not null;
    }
}
