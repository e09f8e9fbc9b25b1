using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Схематичный питомец из примитивов. Рисунок выбирается по полю Вид, тело
/// перекрашивается по полю Окрас, так что одна схема даёт разные цвета без растровых текстур.
/// </summary>
public sealed class СилуэтПитомца : Control
{
    /// <summary>Вид питомца, например «хомяк».</summary>
    public static readonly StyledProperty<string?> ВидProperty =
        AvaloniaProperty.Register<СилуэтПитомца, string?>(nameof(Вид));

    /// <summary>Цвет тела для перекраски (hex-код или имя цвета).</summary>
    public static readonly StyledProperty<string?> ОкрасProperty =
        AvaloniaProperty.Register<СилуэтПитомца, string?>(nameof(Окрас));

    /// <summary>«Видимый прямоугольник» на холсте 200×120, к которому подобран силуэт.</summary>
    private static readonly Rect Окно = new(0, 0, 200, 120);

    static СилуэтПитомца()
    {
        AffectsRender<СилуэтПитомца>(ВидProperty, ОкрасProperty);
    }

    /// <summary>Возвращает и задаёт вид, который будет нарисован.</summary>
    public string? Вид
    {
        get => GetValue(ВидProperty);
        set => SetValue(ВидProperty, value);
    }

    /// <summary>Возвращает и задаёт цвет, которым будет покрашен силуэт.</summary>
    public string? Окрас
    {
        get => GetValue(ОкрасProperty);
        set => SetValue(ОкрасProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var вKey = Вид?.Trim().ToLowerInvariant();
        var рисунок = РисункиПитомцев.Рисунок(вKey);
        var окрас = Цвет(Окрас);

        var b = Bounds;
        if (b.Width <= 0 || b.Height <= 0) return;

        var к = Math.Min(b.Width / Окно.Width, b.Height / Окно.Height);
        var dx = (b.Width - Окно.Width * к) / 2;
        var dy = (b.Height - Окно.Height * к) / 2;
        using (context.PushTransform(Matrix.CreateScale(к, к) * Matrix.CreateTranslation(dx, dy)))
            РисункиПитомцев.Нарисовать(context, рисунок, окрас);
    }

    /// <summary>Превращает имя цвета или hex-код в Color.</summary>
    private static Color Цвет(string? код)
    {
        var s = код?.Trim();
        if (string.IsNullOrEmpty(s)) return Color.Parse("#B98B5A");
        try { return Color.Parse(s); }
        catch { return Color.Parse("#B98B5A"); }
    }
}
