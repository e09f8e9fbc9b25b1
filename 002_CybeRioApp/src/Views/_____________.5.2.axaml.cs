using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using UserControl = Avalonia.Controls.UserControl;

namespace CybeRio.App.Views;

public partial class МастерВыписки : UserControl
{
    public МастерВыписки()
    {
        AvaloniaXamlLoader.Load(this);
        this.FindControl<ItemsControl>("СписокСчетов")!.ItemTemplate = ШаблонСчёта;
        this.FindControl<ItemsControl>("СписокСверок")!.ItemTemplate = ШаблонСверки;
        this.FindControl<ItemsControl>("СписокЗамечаний")!.ItemTemplate = ШаблонЗамечания;
    }

    /// <summary>Курсор — в поле счёта, куда грузить.</summary>
    public void ЗабратьФокус() => this.FindControl<ПолеВыбора>("ПолеСчёта")?.Focus();

    private void ЗавестиНедостающие(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (м.ЗавестиНедостающиеСчета() is { Length: > 0 } беда) м.СказатьБеду(беда);
        else м.УбратьБеду();
    }
}
