using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог настройки одной плитки-аналитики.
///
/// Пользователь отвечает на вопросы «За какое время», «Что считаем» и «Вид плитки»,
/// выбирает первое и при необходимости второе число, а внизу сразу видит,
/// что получится.
/// </summary>
public partial class ДиалогВиджета : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; until it runs, ЗабратьФокус cannot find ПолеНазвания
    /// by name, and its null check quietly skips the focus.
    /// </summary>
    public ДиалогВиджета() => InitializeComponent();

    /// <summary>
    /// Ставит курсор в поле названия, чтобы можно было печатать сразу, без клика.
    /// </summary>
    public void ЗабратьФокус() => this.FindControl<TextBox>("ПолеНазвания")
        ?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
}
