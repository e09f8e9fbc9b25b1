/*
 * Shows this panel in a modal FluentAvalonia dialog, bound to a МастерВида built from the main
 * model, and calls Применить only when the user confirms.
 */
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Вид программы: уровень подробности, разделы слева и с чего начинать.</summary>
public partial class ПанельВида : UserControl
{
    public ПанельВида()
    {
        InitializeComponent();
    }

    public static async System.Threading.Tasks.Task<bool> Показать(ГлавнаяМодель модель, TopLevel? над = null)
    {
        var мастер = new МастерВида(модель, false, true);
        var диалог = new FAContentDialog { Title = "Вид программы" };
        диалог.Content = new ScrollViewer
        {
            Content = new ПанельВида { DataContext = мастер },
            MaxHeight = 620
        };
        диалог.PrimaryButtonText = "Применить";
        диалог.CloseButtonText = "Отмена";
        диалог.DefaultButton = FAContentDialogButton.Primary;
        // Overrides the dialog's width limit for this instance only, so the panel can be up to 720
        // wide.
        диалог.Resources["ContentDialogMaxWidth"] = 720.0;
        // With no owner given, the parameterless ShowAsync chooses where the dialog appears.
        var но = над == null
            ? await диалог.ShowAsync()
            : await диалог.ShowAsync(над);
        // Any result other than Primary, such as Cancel, returns false without calling Применить.
        if (но != FAContentDialogResult.Primary) return false;
        мастер.Применить();
        return true;
    }
}
