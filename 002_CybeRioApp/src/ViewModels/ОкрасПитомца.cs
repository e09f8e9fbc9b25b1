/*
 * Pet colour entry: a name plus a brush parsed from its code.
 */
using Avalonia.Media;

namespace CybeRio.App.ViewModels;

public sealed record ОкрасПитомца(string Код, string Название)
{
    public IBrush Кисть { get; } = new SolidColorBrush(Color.Parse(Код));
}
