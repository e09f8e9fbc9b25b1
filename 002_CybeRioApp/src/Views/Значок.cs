using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Значок на экране: квадрат со стороной <see cref="Размер"/>, знак значка — кистью <see cref="Кисть"/>.
/// «Что» принимает сам значок, его имя строкой (из разметки) или значение перечисления по имени.
/// </summary>
public sealed class Значок : Control
{
    public static readonly StyledProperty<object?> ЧтоProperty =
        AvaloniaProperty.Register<Значок, object?>(nameof(Что));

    public static readonly StyledProperty<IBrush?> КистьProperty =
        AvaloniaProperty.Register<Значок, IBrush?>(nameof(Кисть), Brushes.Gray);

    public static readonly StyledProperty<double> РазмерProperty =
        AvaloniaProperty.Register<Значок, double>(nameof(Размер), 16d);

    static Значок()
    {
        AffectsRender<Значок>(ЧтоProperty, КистьProperty);
        AffectsMeasure<Значок>(РазмерProperty);
    }

    public object? Что { get => GetValue(ЧтоProperty); set => SetValue(ЧтоProperty, value); }
    public IBrush? Кисть { get => GetValue(КистьProperty); set => SetValue(КистьProperty, value); }
    public double Размер { get => GetValue(РазмерProperty); set => SetValue(РазмерProperty, value); }

    /// <summary>Значок того, что задано в «Что»: сам значок или найденный по имени.</summary>
    public ViewModels.Значок? Показ => Что as ViewModels.Значок ?? (Что is null ? null : Значки.ПоИмени(Что.ToString()!));

    /// <summary>Значок для пункта меню: 14 точек, кисть — ресурс <paramref name="кисть"/> в окружении владельца.</summary>
    public static Значок ПунктаМеню(Control владелец, object что, string кисть)
    {
        var значок = new Значок { Что = что, Размер = 14 };
        значок.Bind(КистьProperty, владелец.GetResourceObservable(кисть));
        return значок;
    }

    protected override Size MeasureOverride(Size availableSize) => new(Размер, Размер);

    public override void Render(DrawingContext context)
    {
        if (Показ is not { Знак.Length: > 0 } значок) return;
        var текст = new FormattedText(значок.Знак, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            Typeface.Default, Размер * 0.9, Кисть);
        context.DrawText(текст, new Point((Bounds.Width - текст.Width) / 2, (Bounds.Height - текст.Height) / 2));
    }
}
