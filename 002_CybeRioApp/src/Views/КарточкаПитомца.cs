/*
 * Code-behind for the pet card view that handles removing and picking a photo. Both handlers act
 * only when the DataContext is the view-model card. Picking opens a single-file image picker,
 * reads the chosen file into memory and passes the bytes to the view-model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class КарточкаПитомца : UserControl
{
    public КарточкаПитомца()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void УбратьФото(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.КарточкаПитомца карточка)
            карточка.УбратьФото();
    }

    private void ВыбратьФото(object? sender, RoutedEventArgs e)
    {
        // The task is discarded, so the handler returns at once while the picker runs.
        _ = ВыбратьФайл();
    }

    private async Task ВыбратьФайл()
    {
        if (DataContext is not ViewModels.КарточкаПитомца карточка)
            return;
        // The picker comes from the control's top-level; if there is none, nothing happens.
        var верх = TopLevel.GetTopLevel(this);
        if (верх == null)
            return;
        var поставщик = верх.StorageProvider;
        IReadOnlyList<IStorageFile> файлы = await поставщик.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Фото питомца",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Фото")
                {
                    Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.webp", "*.bmp", "*.gif" }
                }
            }
        });
        // A cancelled picker gives an empty list, which leaves the photo unchanged.
        if (файлы.Count == 0)
            return;
        await using var поток = await файлы[0].OpenReadAsync();
        // The file is buffered whole so the view-model gets a byte array that outlives the stream
        // closed at method end.
        using var память = new MemoryStream();
        await поток.CopyToAsync(память);
        карточка.ПоставитьФото(память.ToArray());
    }
}
