/*
 * Adds a MenuItem flag that rewrites "Return" as "Enter" in the item's shown shortcut text.
 * Setting the flag to true attaches handlers once, and a private marker records that this has
 * happened. The rewrite then runs after the template is applied, when the item joins the visual
 * tree, and at once if it is already there.
 */
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace CybeRio.App.Views;

/// <summary>
/// Подпись сочетания клавиш у пункта меню: «Return» показывается как «Enter».
/// </summary>
public static class ПодписьКлавиши
{
    public static readonly AttachedProperty<bool> ЕслиProperty = AvaloniaProperty.RegisterAttached<MenuItem, bool>(
        "Если", typeof(ПодписьКлавиши), false, inherits: false, BindingMode.OneWay);

    /// <summary>Отмечает пункт, к которому обработчики уже подключены.</summary>
    private static readonly AttachedProperty<bool> ПодписанProperty = AvaloniaProperty.RegisterAttached<MenuItem, bool>(
        "Подписан", typeof(ПодписьКлавиши), false, inherits: false, BindingMode.OneWay);

    public static bool GetЕсли(MenuItem пункт) => пункт.GetValue(ЕслиProperty);

    public static void SetЕсли(MenuItem пункт, bool значение) => пункт.SetValue(ЕслиProperty, значение);

    static ПодписьКлавиши()
        => ЕслиProperty.Changed.AddClassHandler<MenuItem>((пункт, _) =>
        {
            // Setting true again adds no duplicate handlers, and setting false later leaves the
            // existing handlers in place.
            if (!GetЕсли(пункт) || пункт.GetValue(ПодписанProperty))
            {
                return;
            }
            пункт.SetValue(ПодписанProperty, true);

            // Текст сочетания появляется только внутри шаблона пункта — правим его после применения шаблона и при появлении в визуальном дереве.
            пункт.TemplateApplied += (_, _) => Поправить(пункт);
            пункт.AttachedToVisualTree += (_, _) => Поправить(пункт);
            if (пункт.IsAttachedToVisualTree())
            {
                Поправить(пункт);
            }
        });

    internal static void Поправить(MenuItem пункт)
    {
        // Items without a gesture are left untouched.
        if (пункт.InputGesture is null)
        {
            return;
        }
        // Every TextBlock in the item is scanned, so any text containing "Return" changes, e.g.
        // "Ctrl+Return" becomes "Ctrl+Enter".
        foreach (TextBlock кусок in пункт.GetVisualDescendants().OfType<TextBlock>())
        {
            if (кусок.Text is { } текст && текст.Contains("Return"))
            {
                кусок.Text = текст.Replace("Return", "Enter");
            }
        }
    }
}
