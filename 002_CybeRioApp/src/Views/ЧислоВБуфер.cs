using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;

namespace CybeRio.App.Views;

/// <summary>Число с экрана — в буфер обмена окна, откуда нажали.</summary>
public static class ЧислоВБуфер
{
    public static async Task Скопировать(Visual откуда, string? число)
    {
        if (TopLevel.GetTopLevel(откуда)?.Clipboard is { } буфер && число is { Length: > 0 })
            await буфер.SetTextAsync(число);
    }
}
