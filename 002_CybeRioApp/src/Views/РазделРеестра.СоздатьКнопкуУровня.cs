/*
 * Builds a level button whose content, tag, tooltip and "текущий" style class come from bindings
 * to its data context, with clicks routed to КУровнюПанели.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    private Button СоздатьКнопкуУровня()
    {
        var кнопка = new Button();
        кнопка.Classes.Add("уровень");
        // The "текущий" class is present only while the bound Текущий value is true.
        кнопка.BindClass("текущий", new Binding("Текущий"), null);
        кнопка[!ContentControl.ContentProperty] = new Binding("Номер");
        кнопка[!Control.TagProperty] = new Binding("Номер");
        // The handler is registered for both direct and bubbling routes of Click.
        кнопка.AddHandler(Button.ClickEvent, КУровнюПанели, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        кнопка[!ToolTip.TipProperty] = new Binding("Подсказка");
        return кнопка;
    }
}
