using Avalonia.Controls;
using Avalonia.Data;

namespace CybeRio.App.Views;

public partial class РазделБюджета : UserControl
{
    /// <summary>
    /// Содержимое первого шаблона: текст, привязанный к свойству строки бюджета.
    /// </summary>
    private static Control СоздатьТекстПервогоШаблона()
    {
        var текст = new TextBlock();
        // The binding has no source, so it reads Название from the DataContext, which is the
        // budget row this template is built for.
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        return текст;
    }

    /// <summary>
    /// Содержимое второго шаблона: текст, привязанный к свойству строки бюджета.
    /// </summary>
    private static Control СоздатьТекстВторогоШаблона()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        return текст;
    }
}
