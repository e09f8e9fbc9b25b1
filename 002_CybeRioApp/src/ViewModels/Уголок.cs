using Avalonia.Data.Converters;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Единый конвертер для уголка-раскрывателя: в развёрнутом состоянии у
/// секции уголок смотрит вниз, в свёрнутом — вправо. Вьюмодель держит
/// только логическое "раскрыта", а направление уголка описано здесь.
/// </summary>
public static class Уголок
{
    /// <summary>
    /// One shared converter serves every section; bind it only to the section's bool "expanded"
    /// flag.
    /// </summary>
    public static IValueConverter Значок { get; } = new FuncValueConverter<bool, Значок>(
        развёрнут => развёрнут ? Значки.УголокВниз : Значки.УголокВправо);
}
