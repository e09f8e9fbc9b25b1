using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
    /// <summary>Показать короткое сообщение в диалоговом окне.</summary>
    private static Task Сказать(string заголовок, string текст)
    {
        // MaxWidth keeps long objection text wrapping within a narrow dialog.
        FAContentDialog окно = new()
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 420 },
            CloseButtonText = "Понятно",
        };
        return окно.ShowAsync();
    }

    /// <summary>Показать возражения, если запись не удалась.</summary>
    private void Пожаловаться(ИтогЗаписи итог)
    {
        // A successful record shows nothing.
        if (итог.Удалось) return;
        // The returned task is not awaited, so the dialog opens and this method returns at once;
        // all objection texts are joined with single spaces into one message.
        Сказать("Не получилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
    }

    private Task ПерейтиКПравилу(ПравилоПоказ куда)
    {
        return СпроситьИПерейти(куда);
    }
}
