using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>Проведение сценария (<see cref="ПроведениеСценария"/>): ответить на вопросы, посмотреть, что запишется, провести.</summary>
public partial class ДиалогПроведения : UserControl
{
    public ДиалогПроведения() => AvaloniaXamlLoader.Load(this);

    /// <summary>Показать диалог; истина — сценарий проведён, записи легли в базу.</summary>
    public static async Task<bool> Показать(ПроведениеСценария проведение)
    {
        var диалог = new FAContentDialog { Title = "Провести: " + проведение.Название,
            Content = new ДиалогПроведения { DataContext = проведение },
            PrimaryButtonText = "Провести", CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary };
        // Не закрывать, если провести не вышло: беда видна в диалоге.
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = !проведение.Провести();
        return await диалог.ShowAsync() == FAContentDialogResult.Primary;
    }
}
