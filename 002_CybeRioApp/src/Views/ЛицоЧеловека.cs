/*
 * Draws a participant's round avatar as a Panel with four stacked children: a gradient circle, an
 * initials label, an icon and a photo circle. Any change to one of the five styled properties
 * reruns Обновить, which resizes the panel, rebuilds the brushes and decides what shows. A photo
 * hides both the icon and the letters, and an icon hides the letters. Инициалы and Градиент are
 * static and public, so they work without a control instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

// Лицо участника: круг с диагональным градиентом по цвету участника и двухбуквенными инициалами;
// вместо инициалов может быть значок, а поверх круга — фото.
public sealed class ЛицоЧеловека : Panel
{
    public static readonly StyledProperty<string?> ИмяProperty =
        AvaloniaProperty.Register<ЛицоЧеловека, string?>(nameof(Имя));

    public static readonly StyledProperty<string?> ЦветProperty =
        AvaloniaProperty.Register<ЛицоЧеловека, string?>(nameof(Цвет));

    public static readonly StyledProperty<Bitmap?> ФотоProperty =
        AvaloniaProperty.Register<ЛицоЧеловека, Bitmap?>(nameof(Фото));

    /// <summary>
    /// The default of 52 is used until Размер is set, and it drives both the panel size and the
    /// text and icon scaling.
    /// </summary>
    public static readonly StyledProperty<double> РазмерProperty =
        AvaloniaProperty.Register<ЛицоЧеловека, double>(nameof(Размер), 52d);

    // Если задан — вместо инициалов на круге рисуется этот значок.
    public static readonly StyledProperty<CybeRio.App.ViewModels.Значок?> ЗначокProperty =
        AvaloniaProperty.Register<ЛицоЧеловека, CybeRio.App.ViewModels.Значок?>(nameof(Значок));

    private readonly Ellipse _фон;
    private readonly TextBlock _буквы;
    private readonly Значок _значок;
    private readonly Ellipse _фото;

    public string? Имя
    {
        get => GetValue(ИмяProperty);
        set => SetValue(ИмяProperty, value);
    }

    public string? Цвет
    {
        get => GetValue(ЦветProperty);
        set => SetValue(ЦветProperty, value);
    }

    // Фото участника — рисуется кружком поверх круга.
    public Bitmap? Фото
    {
        get => GetValue(ФотоProperty);
        set => SetValue(ФотоProperty, value);
    }

    public double Размер
    {
        get => GetValue(РазмерProperty);
        set => SetValue(РазмерProperty, value);
    }

    public CybeRio.App.ViewModels.Значок? Значок
    {
        get => GetValue(ЗначокProperty);
        set => SetValue(ЗначокProperty, value);
    }

    public ЛицоЧеловека()
    {
        _фон = new Ellipse();
        _буквы = new TextBlock
        {
            Foreground = Brushes.White,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Effect = new DropShadowEffect { OffsetX = 0, OffsetY = 1, BlurRadius = 3, Color = Color.FromArgb(102, 0, 0, 0) }
        };
        _значок = new Значок
        {
            Кисть = Brushes.White,
            IsVisible = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Effect = new DropShadowEffect { OffsetX = 0, OffsetY = 1, BlurRadius = 3, Color = Color.FromArgb(85, 0, 0, 0) }
        };
        // Фото — кружком поверх круга, с тонкой тёмной обводкой.
        _фото = new Ellipse
        {
            IsVisible = false,
            StrokeThickness = 1,
            Stroke = new SolidColorBrush(Color.FromArgb(48, 0, 0, 0), 1)
        };
        // Children are painted in the order they are added, so the photo circle is added last to
        // cover the background, the letters and the icon.
        Children.Add(_фон);
        Children.Add(_буквы);
        Children.Add(_значок);
        Children.Add(_фото);
        VerticalAlignment = VerticalAlignment.Top;
        // This first call applies the default size and the "?" initials before any property is
        // set.
        Обновить();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        base.OnPropertyChanged(изменение);
        // Only these five properties trigger a rebuild, so the Width and Height set inside
        // Обновить do not re-enter it.
        if (изменение.Property == ИмяProperty || изменение.Property == ЦветProperty ||
            изменение.Property == ФотоProperty || изменение.Property == РазмерProperty ||
            изменение.Property == ЗначокProperty)
        {
            Обновить();
        }
    }

    private void Обновить()
    {
        Width = Height = Размер;
        // Круг по цвету участника остаётся основой, фото лежит поверх него круглой маской.
        _фон.Fill = Градиент(Цвет);
        _буквы.Text = Инициалы(Имя);
        // With Размер 52, two letters get Math.Round(18.72) = 19 and a single letter such as "?"
        // gets Math.Round(21.84) = 22.
        _буквы.FontSize = Math.Round(Размер * (_буквы.Text.Length > 1 ? 0.36 : 0.42));
        _фото.IsVisible = Фото is not null;
        // UniformToFill crops the bitmap so it covers the whole circle instead of leaving empty
        // bands.
        _фото.Fill = Фото is null ? null : new ImageBrush(Фото) { Stretch = Stretch.UniformToFill };
        _значок.Что = Значок;
        // The icon takes 56% of the circle, so a size of 52 gives Math.Round(29.12) = 29.
        _значок.Размер = Math.Round(Размер * 0.56);
        // Only one of photo, icon or letters is visible at a time, with the photo taking
        // precedence.
        _значок.IsVisible = Фото is null && Значок is not null;
        _буквы.IsVisible = Фото is null && Значок is null;
    }

    // Две буквы по первым осмысленным словам имени.
    public static string Инициалы(string? имя)
    {
        // Each word contributes its first letter. Words without letters yield '\0' and are
        // dropped, and at most two letters are kept. For example, "Анна-Мария (мама)" gives "АМ",
        // and "2024 год" gives "Г".
        var буквы = (имя ?? string.Empty)
            .Split([' ', ',', '.', '(', ')', '-', '«', '»', '"'], StringSplitOptions.RemoveEmptyEntries)
            .Select(с => с.FirstOrDefault(char.IsLetter))
            .Where(б => б != '\0')
            .Take(2)
            .ToArray();
        // Null, empty or letterless names produce "?".
        return буквы.Length == 0 ? "?" : new string(буквы).ToUpperInvariant();
    }

    // Диагональный градиент по цвету участника: светлее слева вверху, темнее справа внизу.
    public static IBrush Градиент(string? цвет)
    {
        // When the colour string cannot be parsed, the first entry of СлужбаСемьи.Цвета is used
        // instead.
        Color тон = Color.TryParse(цвет, out var разобран) ? разобран : Color.Parse(СлужбаСемьи.Цвета[0]);
        // The relative points make the gradient stretch with the circle at any size. It runs from
        // the tone blended 10% toward white to the tone blended 30% toward black.
        return new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
            GradientStops = new GradientStops
            {
                new GradientStop(Смешать(тон, Colors.White, 0.10), 0),
                new GradientStop(Смешать(тон, Colors.Black, 0.30), 1)
            }
        };
    }

    /// <summary>
    /// Each channel moves linearly toward the second colour, so R 200 toward black at 0.30 becomes
    /// 140. FromRgb returns an opaque colour, which drops the alpha of а.
    /// </summary>
    private static Color Смешать(Color а, Color б, double доля) => Color.FromRgb(
        (byte)Math.Round(а.R + (б.R - а.R) * доля),
        (byte)Math.Round(а.G + (б.G - а.G) * доля),
        (byte)Math.Round(а.B + (б.B - а.B) * доля));
}
