/*
 * Builds a face editor panel with a 64-pixel avatar preview on the left, a row of colour swatches
 * and photo buttons beside it, and a hidden error line below. The caller's name TextBox drives the
 * preview's name, and swatch clicks update Цвет and move the highlight ring. Picking a photo goes
 * through the top-level window's file picker and ФотоМашины.Прочитать. Both a successful pick and
 * removal pass through ПоставитьФото, which keeps Фото, ТипФото, the preview and the remove button
 * in step. The caller reads Цвет, Фото, ТипФото and ФотоМенялось afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Редактор лица участника — общий для формы добавления и диалога правки.
/// Имя, цвет и фото: та же панель, что уже позволяет править состав, а не
/// выдуманные окошки. Фото берётся с этого компьютера.
/// </summary>
public sealed partial class РедакторЛица : StackPanel
{
    private readonly ЛицоЧеловека _лицо = new() { Размер = 64 };
    private readonly WrapPanel _цвета = new()
    { Orientation = Orientation.Horizontal, ItemSpacing = 5, LineSpacing = 5 };
    private readonly TextBlock _беда = new()
    { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Firebrick,
      FontSize = 12, IsVisible = false };
    /// <summary>
    /// Called only when the photo button is clicked, so the window needs to exist only by then; a
    /// null result makes the click do nothing.
    /// </summary>
    private readonly Func<TopLevel?> _верх;
    private readonly Button _убрать;
    public string Цвет { get; private set; }

    /// <summary>Меняли ли фото — иначе диалог мог бы стереть его ненароком.</summary>
    public bool ФотоМенялось { get; private set; }
    public byte[]? Фото { get; private set; }
    public string? ТипФото { get; private set; }

    public РедакторЛица(TextBox имя, string цвет, byte[]? фото, Func<TopLevel?> верх)
    {
        _верх = верх;
        Цвет = цвет;
        // An empty array counts as no photo, so the preview shows letters and the remove button
        // starts hidden.
        Фото = фото is { Length: > 0 } ? фото : null;
        Orientation = Orientation.Vertical;
        Spacing = 6;

        _лицо.Имя = имя.Text;
        _лицо.Цвет = цвет;
        _лицо.Фото = ФотоМашины.Открыть(Фото, 192);
        // Updates flow one way only: typing changes the preview, and the editor never writes back
        // to the TextBox.
        имя.TextChanged += (_, _) => _лицо.Имя = имя.Text;

        foreach (var ц in СлужбаСемьи.Цвета)
        {
            // The swatch keeps its colour in Tag for ОтметитьЦвет to compare with Цвет. The outer
            // 26-pixel ellipse must stay the first child because it is the selection ring; the
            // inner one shows the colour.
            var плашка = new Button
            {
                Padding = new Thickness(0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Tag = ц,
                Content = new Panel
                {
                    Width = 26, Height = 26,
                    Children =
                    {
                        new Ellipse { Width = 26, Height = 26, StrokeThickness = 2,
                                      Stroke = Brushes.Transparent },
                        new Ellipse { Width = 20, Height = 20, Fill = ЛицоЧеловека.Градиент(ц),
                                      HorizontalAlignment = HorizontalAlignment.Center,
                                      VerticalAlignment = VerticalAlignment.Center },
                    }
                },
            };
            ToolTip.SetTip(плашка, "Цвет кружка — когда нет фото");
            плашка.Click += (_, _) => ВыбратьЦвет(ц);
            _цвета.Children.Add(плашка);
        }
        // If the starting colour is not in СлужбаСемьи.Цвета, no swatch gets a ring, but Цвет
        // still keeps that value.
        ОтметитьЦвет();

        var фотография = new Button
        {
            Content = "Своё фото…",
            Padding = new Thickness(10, 3),
        };
        ToolTip.SetTip(фотография, "Фото вместо букв — в кружке на плашке и в панели. "
                                  + "Хранится только в базе на этом компьютере.");
        // The task is discarded, so the handler returns at once while the picker stays open.
        фотография.Click += (_, _) => _ = ВыбратьФото();

        _убрать = new Button
        {
            Content = "Убрать фото",
            Padding = new Thickness(10, 3),
            IsVisible = Фото != null,
        };
        // Removal uses the same path as setting a photo, so it also marks ФотоМенялось and hides
        // this button.
        _убрать.Click += (_, _) => ПоставитьФото(null, null);

        var цвета = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        цвета.Children.Add(_цвета);
        цвета.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { фотография, _убрать },
        });

        Children.Add(new DockPanel
        {
            LastChildFill = true,
            Children =
            {
                new Border { Child = _лицо, Margin = new Thickness(0, 0, 12, 0),
                              [DockPanel.DockProperty] = Dock.Left },
                цвета,
            },
        });
        Children.Add(_беда);
    }

    private void ВыбратьЦвет(string цвет)
    {
        Цвет = цвет;
        _лицо.Цвет = цвет;
        ОтметитьЦвет();
    }

    private void ОтметитьЦвет()
    {
        // Falls back to DimGray when there is no application, no "Акцент" resource for the current
        // theme variant, or the resource is not a brush.
        var акцент = Application.Current?.TryGetResource("Акцент", Application.Current.ActualThemeVariant,
                         out var значение) == true && значение is IBrush кисть
            ? кисть : Brushes.DimGray;

        // Only buttons whose Panel starts with an Ellipse are touched, and exactly the one whose
        // Tag equals Цвет gets the accent ring.
        foreach (var плашка in _цвета.Children.OfType<Button>())
            if (плашка.Content is Panel { Children: [Ellipse кольцо, ..] })
                кольцо.Stroke = Equals(плашка.Tag, Цвет) ? акцент : Brushes.Transparent;
    }

    private async Task ВыбратьФото()
    {
        if (_верх() is not { } верх) return;

        var файлы = await верх.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Фото",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Фото")
                {
                    Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.webp", "*.bmp", "*.gif" },
                },
            },
        });
        // A cancelled picker returns an empty list, which leaves everything as it was.
        if (файлы.Count == 0) return;

        var (байты, тип, ошибка) = await ФотоМашины.Прочитать(файлы[0]);
        // On failure the previous photo and ФотоМенялось stay unchanged; only the error text
        // appears, with a fallback message when Прочитать gives none.
        if (байты is null)
        {
            _беда.Text = ошибка ?? "Это не похоже на фото.";
            _беда.IsVisible = true;
            return;
        }

        ПоставитьФото(байты, тип);
    }

    /// <summary>Ставит фото или убирает его, если байтов нет.</summary>
    public void ПоставитьФото(byte[]? байты, string? тип)
    {
        // Clears any earlier error, since a new photo or a removal replaces the failed attempt.
        _беда.IsVisible = false;
        Фото = байты;
        // With bytes but no type the photo is labelled "image/jpeg"; with no bytes the type is
        // cleared as well.
        ТипФото = байты is not null ? тип ?? "image/jpeg" : null;
        // Never set back to false inside the editor, so one change and a later removal still count
        // as changed.
        ФотоМенялось = true;
        _лицо.Фото = ФотоМашины.Открыть(байты, 192);
        _убрать.IsVisible = байты != null;
    }
}
