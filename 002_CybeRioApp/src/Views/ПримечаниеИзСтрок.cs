using Avalonia.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Выбор примечания из встречавшихся раньше. Под каждым вариантом сказано, как он встречался:
/// одинаковые с виду могут быть разными видами расходов, и подставлять вслепую — накликать
/// не тот вид.
/// </summary>
public static class ПримечаниеИзСтрок
{
    /// <summary>Длиннее — полный текст в подсказке при наведении.</summary>
    private const int ДлинаБезПодсказки = 70;

    public static MenuFlyout? Меню(ВводОперации ввод)
    {
        var варианты = ввод.ВариантыПримечания();
        // With one option or none there is nothing to choose. A single option is filled in at
        // once, and null tells the caller there is no menu to show.
        if (варианты.Count <= 1)
        {
            if (варианты.Count == 1) ввод.Примечание = варианты[0].Текст;
            return null;
        }

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        foreach (var вариант in варианты)
        {
            var пункт = new MenuItem
            {
                Header = new StackPanel
                {
                    Spacing = 1,
                    MaxWidth = 460,
                    Children =
                    {
                        new TextBlock { Text = вариант.Текст, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis },
                        new TextBlock { Text = вариант.Как, FontSize = 11, Classes = { "тускло" } },
                    },
                },
            };
            var строка = пункт;
            // Headers are trimmed with an ellipsis inside 460 points, so only long texts get the
            // full text as a tooltip.
            if (вариант.Текст.Length > ДлинаБезПодсказки) ToolTip.SetTip(строка, вариант.Текст);
            // Each item captures its own option, so clicking it fills in exactly that text.
            строка.Click += (_, _) => ввод.Примечание = вариант.Текст;
            меню.Items.Add(строка);
        }
        return меню;
    }

    public static void Показать(Control кнопка, ВводОперации ввод)
        => Меню(ввод)?.ShowAt(кнопка);
}
