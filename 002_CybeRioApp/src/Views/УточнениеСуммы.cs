/*
 * Asks the user for this time's amounts of a stored operation's split lines and returns them as
 * long values, or null when nothing is confirmed. It reads the operation with its split and
 * movements, the unit of its first movement, and the category names, all without tracking. With at
 * most one split line it asks for a single value through РазделКалендаря.СпроситьСумму. Otherwise
 * it builds a grid with one text box per line and a total that every edit recomputes. The dialog's
 * confirm handler validates the boxes and stores the result in a captured variable, which is
 * returned only when the dialog closes with Primary.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

/// <summary>Уточнение сумм разбивки: у регулярного платежа суммы по строкам каждый раз приходят разными и вводятся
/// заново. Если в разбиении не больше одной строки, спрашивается одна сумма. Подставлены прошлые суммы строк как есть.
/// На выходе — суммы строк в порядке разбиения; null, если диалог закрыт без подтверждения.</summary>
public static class УточнениеСуммы
{
    /// <summary>
    /// Returns null when the operation is not found, when the single-amount prompt is closed, or
    /// when its input does not parse or is not positive.
    /// </summary>
    public static async Task<IReadOnlyList<long>?> Спросить(КонтекстБазы база, Guid операцияИд, string название)
    {
        var op = база.Операции
            .AsNoTracking()
            .Include(x => x.Разбиение)
            .Include(x => x.Движения)
            .FirstOrDefault(x => x.Ид == операцияИд);
        if (op == null)
        {
            return null;
        }
        // The cast to Guid? makes an operation with no movements give null here instead of
        // Guid.Empty, so no unit lookup is attempted.
        var валюта = op.Движения.Select(д => (Guid?)д.ЕдиницаИд).FirstOrDefault();
        ЕдиницаУчёта? единица = null;
        if (валюта is Guid ид)
        {
            единица = база.Единицы.AsNoTracking().FirstOrDefault(x => x.Ид == ид);
        }
        // Without a unit, amounts are parsed and shown with 2 decimal places.
        var знаков = единица?.ЗнаковПослеЗапятой ?? 2;
        // An empty Символ falls back to Код; with no unit the suffix is an empty string.
        string единицаСимвол = единица == null ? string.Empty : (единица.Символ.Length > 0 ? единица.Символ : единица.Код);
        // ThenBy on Ид keeps rows with equal Порядок in a fixed order, and the returned list
        // follows this order index by index.
        var строки = op.Разбиение.OrderBy(с => с.Порядок).ThenBy(с => с.Ид).ToList();
        // The suggested value is the single line's previous amount or, with no lines, the largest
        // absolute movement amount. DefaultIfEmpty gives 0 when there are no movements. For
        // example, movements of -500 and 500 suggest 500.
        if (строки.Count <= 1)
        {
            // Одна строка или ни одной: спрашивается одна сумма. Закрытие диалога без ввода даёт null.
            var текст = await РазделКалендаря.СпроситьСумму(
                строки.Count == 1 ? строки[0].Сумма : Math.Abs(op.Движения.Select(д => д.Сумма).DefaultIfEmpty().Max(сумма => Math.Abs(сумма))),
                знаков, единицаСимвол, название);
            if (текст == null)
            {
                return null;
            }
            // Zero and negative input are rejected as well as unparsable text; the raw text is
            // shown in an untitled dialog.
            if (!Калькулятор.РазобратьИлиПосчитать(текст, знаков, out var целая) || целая <= 0)
            {
                await Сказать("", текст);
                return null;
            }
            return new[] { целая };
        }

        // All category names are loaded to label the rows; an unknown СтатьяИд is shown as "—".
        var статьи = база.Статьи.AsNoTracking().ToDictionary(с => с.Ид, с => с.Название);
        var поля = new List<TextBox>();
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,150,Auto"), RowSpacing = 8, ColumnSpacing = 8 };
        TextBlock? итог = null;
        TextBlock? беда = null;
        // Sums only the fields that parse and marks the label when any field does not. It does
        // nothing until итог exists.
        void ПересчитатьИТог()
        {
            if (итог == null)
            {
                return;
            }
            long сумма = 0;
            bool всеРазобраны = true;
            foreach (var поле in поля)
            {
                if (Калькулятор.РазобратьИлиПосчитать(поле.Text ?? string.Empty, знаков, out var целая))
                {
                    сумма += целая;
                }
                else
                {
                    всеРазобраны = false;
                }
            }
            // For example, fields "10" and "abc" with 2 decimals show a total of 10 with the "not
            // all parsed" wording.
            итог.Text = (всеРазобраны ? "Итого " : "Итого (не все числа разобраны) ") + Деньги.Показать(сумма, знаков, false) + " " + единицаСимвол;
        }
        итог = new TextBlock { FontWeight = Avalonia.Media.FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Right };
        беда = new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, IsVisible = false, MaxWidth = 440 };

        for (var n = 0; n < строки.Count; n++)
        {
            var строка = строки[n];
            сетка.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var категория = статьи.GetValueOrDefault(строка.СтатьяИд, "—");
            var подпись = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            подпись.Children.Add(new TextBlock { Text = категория, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
            if (!string.IsNullOrWhiteSpace(строка.Примечание))
            {
                подпись.Children.Add(new TextBlock { Text = строка.Примечание, FontSize = 11, Opacity = 0.7, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
            }
            var поле = new TextBox
            {
                Text = Деньги.ДляПравки(строка.Сумма, знаков),
                FontFamily = new Avalonia.Media.FontFamily("Cascadia Mono, Consolas, monospace"),
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The handler is attached after Text is set in the initializer, so it does not run
            // during setup. The call after the loop sets the first total.
            поле.TextChanged += (_, _) => ПересчитатьИТог();
            var единицаПодпись = new TextBlock { Text = единицаСимвол, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(подпись, n);
            Grid.SetRow(поле, n);
            Grid.SetRow(единицаПодпись, n);
            // The label stays in the default column 0.
            Grid.SetColumn(поле, 1);
            Grid.SetColumn(единицаПодпись, 2);
            сетка.Children.Add(подпись);
            сетка.Children.Add(поле);
            сетка.Children.Add(единицаПодпись);
            поля.Add(поле);
        }
        ПересчитатьИТог();

        IReadOnlyList<long>? ответ = null;
        var диалог = new FAContentDialog
        {
            Title = "Сколько на этот раз?",
            Content = new StackPanel
            {
                Spacing = 12,
                Width = 460,
                Children =
                {
                    new TextBlock { Text = "«" + название + "»: суммы уточняются каждый раз. Подставлены прошлые — поправьте те строки, что пришли иначе.", TextWrapping = TextWrapping.Wrap },
                    сетка,
                    итог,
                    беда,
                },
            },
            PrimaryButtonText = "Подтвердить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // There are at least two fields here, so поля[0] exists.
        диалог.Opened += (_, _) => { поля[0].Focus(); поля[0].SelectAll(); };
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            var разобранные = new List<long>();
            foreach (var (поле, n) in поля.Select((п, i) => (п, i)))
            {
                // A zero line is accepted but a negative or unparsable one is not. The first bad
                // line is named by its category, and cancelling keeps the dialog open.
                if (!Калькулятор.РазобратьИлиПосчитать(поле.Text ?? string.Empty, знаков, out var целая) || целая < 0)
                {
                    беда!.Text = "Сумма строки «" + статьи.GetValueOrDefault(строки[n].СтатьяИд, "—") + "» не разбирается: " + поле.Text;
                    беда.IsVisible = true;
                    событие.Cancel = true;
                    return;
                }
                разобранные.Add(целая);
            }
            if (разобранные.Sum() <= 0)
            {
                беда!.Text = "Итог должен быть больше нуля.";
                беда.IsVisible = true;
                событие.Cancel = true;
                return;
            }
            ответ = разобранные;
        };
        var результат = await диалог.ShowAsync();
        // ответ is set only by a successful confirm, and closing with Отмена returns null.
        return результат == FAContentDialogResult.Primary ? ответ : null;
    }

    /// <summary>
    /// Shows a message with a single close button and completes when it is dismissed.
    /// </summary>
    private static Task Сказать(string заголовок, string текст) => new FAContentDialog
    {
        Title = заголовок,
        Content = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
        CloseButtonText = "Понятно",
    }.ShowAsync();
}
