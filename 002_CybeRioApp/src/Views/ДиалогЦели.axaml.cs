using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Окно цели накопления на главной: название, сумма, счёт-копилка, срок и картинка.</summary>
public partial class ДиалогЦели : UserControl
{
    public ДиалогЦели() => InitializeComponent();

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    private ЦельМодель? Модель => DataContext as ЦельМодель;

    /// <summary>Ставит курсор в поле названия.</summary>
    public void ЗабратьФокус() => this.FindControl<TextBox>("ПолеНазвания")?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

    /// <summary>Заводит счёт-копилку с предложенным именем; отказ службы показывается бедой.</summary>
    private void ЗавестиСчёт(object? о, RoutedEventArgs а)
    {
        if (Модель is { } м && м.ЗавестиСчёт(м.ПредложениеИмениСчёта) is { Length: > 0 } беда) м.СказатьБеду(беда);
    }

    /// <summary>Картинка цели с диска; не картинку модель не примет и скажет почему.</summary>
    private async void ВыбратьКартинку(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } м || TopLevel.GetTopLevel(this) is not { } верх) return;
        var файлы = await верх.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Картинка цели",
            FileTypeFilter = [FilePickerFileTypes.ImageAll],
        });
        if (файлы.Count == 0) return;
        await using var поток = await файлы[0].OpenReadAsync();
        using var память = new MemoryStream();
        await поток.CopyToAsync(память);
        м.ПоставитьКартинку(память.ToArray());
    }

    private void УбратьКартинку(object? о, RoutedEventArgs а) => Модель?.УбратьКартинку();
}
