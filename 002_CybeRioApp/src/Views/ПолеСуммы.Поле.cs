using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Поле ввода суммы. Умеет считать выражения прямо в поле: «340+128*2»
/// — по Enter, по кнопке «=» справа или при уходе фокуса.
/// </summary>
public partial class ПолеСуммы : UserControl
{
    private TextBox? _поле;

    public ПолеСуммы()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Any other DataContext gives null, and every action does nothing.
    /// </summary>
    private IПолеСуммы? Ввод => DataContext as IПолеСуммы;

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        _поле = this.FindControl<TextBox>("Поле");
        if (_поле is null)
        {
            return;
        }

        // Сумма выбирается целиком — можно сразу напечатать новую.
        if (Ввод?.ФокусСюда == true)
        {
            _поле.Focus();
            if (Ввод.ВыделитьСумму)
            {
                _поле.SelectAll();
            }
            else
            {
                // Caret at the end; a null text puts it at 0.
                _поле.CaretIndex = _поле.Text?.Length ?? 0;
            }
        }

        var подсказка = this.FindControl<TextBlock>("ПодсказкаСчёта");
        _поле.GotFocus += (_, _) =>
        {
            if (подсказка != null)
            {
                подсказка.Opacity = 1;
            }
        };
        // The field may already have focus before GotFocus is subscribed, so the hint is shown
        // now.
        if (подсказка != null && _поле.IsFocused)
        {
            подсказка.Opacity = 1;
        }

        _поле.LostFocus += (_, _) =>
        {
            if (подсказка != null)
            {
                подсказка.Opacity = 0;
            }

            // Focus is not taken back here, so Tab can move on.
            Посчитать(вернутьФокус: false);
        };

        // Registered for the tunnel phase so this runs before the TextBox handles Enter itself.
        _поле.AddHandler(InputElement.KeyDownEvent, (_, событие) =>
        {
            // Without an expression, Enter is left unhandled and passes on.
            if (событие.Key == Key.Enter && (Ввод?.ЕстьЧтоСчитать ?? false))
            {
                Посчитать(вернутьФокус: true);
                событие.Handled = true; // Enter не должен дойти до диалога
            }
        }, RoutingStrategies.Tunnel);

        // Кнопка «=» справа — считает то же самое по клику.
        var кнопка = this.FindControl<Button>("КнопкаСчёта");
        if (кнопка != null)
        {
            кнопка.Click += (_, _) => Посчитать(вернутьФокус: true);
        }
    }

    /// <summary>Вычисляет выражение из поля и вписывает результат.
    /// Фокус возвращаем только когда действие запустил сам пользователь
    /// (Enter, клик) — при уходе фокуса из-за Tab перехватывать его назад нельзя.</summary>
    private void Посчитать(bool вернутьФокус)
    {
        // If nothing was calculated, focus and caret stay as they are.
        if (Ввод?.ПосчитатьВПоле() != true || _поле is null)
        {
            return;
        }

        if (!вернутьФокус)
        {
            return;
        }

        _поле.Focus();
        _поле.CaretIndex = _поле.Text?.Length ?? 0;
    }
}
