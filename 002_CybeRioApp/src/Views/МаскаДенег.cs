using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// Маска ввода суммы: после разделителя цифры набираются поверх имеющихся,
/// а когда дробная часть заполнена, лишние цифры не принимаются.
/// Включается у поля свойством маски, целая часть суммы не трогается.
/// </summary>
public static class МаскаДенег
{
    /// <summary>Сколько знаков оставлять после разделителя; 0 — маска выключена.</summary>
    public static readonly AttachedProperty<int> ЗнаковProperty =
        AvaloniaProperty.RegisterAttached<TextBox, int>("Знаков", typeof(МаскаДенег));

    private static readonly AttachedProperty<bool> ПодписанProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("Подписан", typeof(МаскаДенег));

    public static int GetЗнаков(TextBox кто) => кто.GetValue(ЗнаковProperty);
    public static void SetЗнаков(TextBox кто, int значение) => кто.SetValue(ЗнаковProperty, значение);

    static МаскаДенег()
    {
        // За одно поле события набора навешиваем лишь раз, когда маска включается.
        ЗнаковProperty.Changed.AddClassHandler<TextBox>((поле, _) =>
        {
            // The flag keeps later changes of Знаков from adding a second handler to the same
            // field.
            if (поле.GetValue(ПодписанProperty))
                return;

            поле.SetValue(ПодписанProperty, true);
            // Tunnel routing runs this before the TextBox inserts the character itself, so setting
            // Handled at the end suppresses the default insertion.
            поле.AddHandler(InputElement.TextInputEvent, Набор, RoutingStrategies.Tunnel);
        });
    }

    private static void Набор(object? отправитель, TextInputEventArgs событие)
    {
        // Multi-character input such as a paste is left to the TextBox.
        if (отправитель is not TextBox поле || событие.Text is not { Length: 1 })
            return;

        int знаков = GetЗнаков(поле);
        bool естьВыделение = поле.SelectionStart != поле.SelectionEnd;
        var результат = Применить(поле.Text ?? string.Empty, поле.CaretIndex, естьВыделение,
            событие.Text[0], знаков);
        if (результат is null)
            return;

        (string текст, int курсор) = результат.Value;
        поле.Text = текст;
        поле.CaretIndex = курсор;
        поле.ClearSelection();
        событие.Handled = true;
    }

    /// <summary>
    /// Правит текст после ввода знака; null — ввод идёт обычным путём. Выражения,
    /// выделение, выключенную маску и текст без разделителя не трогаем. Введённый
    /// разделитель лишь переносит курсор за уже имеющийся. Цифра внутри дробной части
    /// заменяет знак за курсором; в конце заполненной дробной части она не принимается.
    /// </summary>
    public static (string Текст, int Курсор)? Применить(string текст, int курсор,
        bool естьВыделение, char знак, int знаков)
    {
        if (естьВыделение || знаков <= 0 || Калькулятор.ЭтоВыражение(текст))
            return null;

        курсор = Math.Clamp(курсор, 0, текст.Length);
        // The last ',' or '.' counts as the separator.
        int разделитель = текст.LastIndexOfAny(new[] { ',', '.' });

        bool этоРазделитель = знак == ',' || знак == '.';
        if (разделитель < 0)
            return null;
        if (этоРазделитель)
            return (курсор <= разделитель) ? (текст, разделитель + 1) : (текст, курсор);
        // Digits in the integer part are typed normally.
        if (!char.IsDigit(знак) || курсор <= разделитель)
            return null;

        int заполнено = текст.Length - разделитель - 1;
        // A digit inside the fraction overwrites the next one, e.g. "12,34" with the caret at 3
        // and '5' gives "12,54" with the caret at 4.
        if (курсор - разделитель - 1 < заполнено)
            return (текст[..курсор] + знак + текст[(курсор + 1)..], курсор + 1);

        // Caret at the end of the fraction: if it already has знаков or more digits, the digit is
        // swallowed with the text unchanged; otherwise null lets it be appended normally.
        return (заполнено >= знаков) ? (текст, курсор) : null;
    }
}
