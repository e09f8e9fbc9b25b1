/*
 * Handles the code-behind for the statement-import wizard view. The constructor loads the markup
 * and assigns item templates to three lists. The button and selection handlers read the current
 * selection from the `СписокСтрок` list box and delegate the work to the
 * `ViewModels.МастерВыписки` data context. Nearly every handler exits silently when the data
 * context is not that view model. Otherwise it reports the returned error text through
 * `СказатьБеду` or clears it with `УбратьБеду`. The selection handler keeps `Выделено` and
 * `ВыделеныДоходы` in sync, and the "assign category" button relies on the latter.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using UserControl = Avalonia.Controls.UserControl;

namespace CybeRio.App.Views;

public partial class МастерВыписки : UserControl
{
    public МастерВыписки()
    {
        // The markup must be loaded before the lookups below. The `!` means a missing list throws
        // here rather than failing later.
        AvaloniaXamlLoader.Load(this);
        this.FindControl<ItemsControl>("СписокСчетов")!.ItemTemplate = ШаблонСчёта;
        this.FindControl<ItemsControl>("СписокСверок")!.ItemTemplate = ШаблонСверки;
        this.FindControl<ItemsControl>("СписокЗамечаний")!.ItemTemplate = ШаблонЗамечания;
    }

    /// <summary>Курсор — в поле счёта, куда грузить.</summary>
    public void ЗабратьФокус() => this.FindControl<ПолеВыбора>("ПолеСчёта")?.Focus();

    /// <summary>
    /// A non-empty string from the view model is an error to show; an empty or null result clears
    /// any earlier error.
    /// </summary>
    private void ЗавестиНедостающие(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (м.ЗавестиНедостающиеСчета() is { Length: > 0 } беда) м.СказатьБеду(беда);
        else м.УбратьБеду();
    }

    private void ЗавестиСчёт(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (м.ЗавестиСчёт(м.ПредложениеИмениСчёта) is { Length: > 0 } беда) м.СказатьБеду(беда);
        else м.УбратьБеду();
    }

    /// <summary>Выделенные щелчком строки таблицы — на них действуют кнопки под ней.</summary>
    private List<ViewModels.СтрокаВыписки> Выделенные =>
        this.FindControl<ListBox>("СписокСтрок")?.SelectedItems?.OfType<ViewModels.СтрокаВыписки>().ToList() ?? [];

    /// <summary>
    /// `ВыделеныДоходы` is true only for a non-empty selection made entirely of non-expense rows.
    /// For example, two income rows give true, while one income row and one expense row give false.
    /// </summary>
    private void ВыделениеСменилось(object? о, SelectionChangedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        var строки = Выделенные;
        м.Выделено = строки.Count;
        м.ВыделеныДоходы = строки.Count > 0 && строки.All(с => !с.РасходнаяСтатья);
    }

    /// <summary>
    /// The category field is chosen from `ВыделеныДоходы`: the income field when every selected row
    /// is income, otherwise the expense field. A mixed selection therefore takes an expense
    /// category, and the income rows come back counted in `неПодошло`.
    /// </summary>
    private void НазначитьСтатью(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (Выделенные is not { Count: > 0 } строки) { м.СказатьБеду(ViewModels.МастерВыписки.НичегоНеВыделено("Назначить статью")); return; }
        if ((м.ВыделеныДоходы ? м.СтатьяДохода : м.СтатьяРасхода).Выбранная is not { } статья) { м.СказатьБеду("Сначала выберите статью в поле слева."); return; }
        var (_, неПодошло) = м.Назначить(строки, статья.Ид, статья.Название, false);
        if (неПодошло > 0) м.СказатьБеду($"Не подошло строк: {неПодошло} — «{статья.Название}» другого вида: расход не ляжет на поступление, доход — на трату.");
        else м.УбратьБеду();
    }

    /// <summary>
    /// The new category is named after and created from the first selected row, then assigned to
    /// every selected row. If creation fails (`ид` is null), its error is shown and nothing is
    /// assigned.
    /// </summary>
    private void НоваяСтатья(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (Выделенные is not { Count: > 0 } строки) { м.СказатьБеду(ViewModels.МастерВыписки.НичегоНеВыделено("Новая статья по строке")); return; }
        var (ид, название, беда) = м.НоваяСтатья(строки[0], ViewModels.МастерВыписки.ИмяНовойСтатьи(строки[0]));
        if (ид is null) { м.СказатьБеду(беда); return; }
        м.Назначить(строки, ид.Value, название, false);
        м.УбратьБеду();
    }

    /// <summary>
    /// Needs both a selection and a second account chosen in the transfer field; each missing piece
    /// is reported separately before anything changes.
    /// </summary>
    private void ЭтоПеревод(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (Выделенные is not { Count: > 0 } строки) { м.СказатьБеду(ViewModels.МастерВыписки.НичегоНеВыделено("Это перевод")); return; }
        if (м.СчётПеревода.Выбранная is not { } счёт) { м.СказатьБеду("Сначала выберите второй счёт перевода в поле слева."); return; }
        м.НазначитьПеревод(строки, счёт.Ид, счёт.Название);
        м.УбратьБеду();
    }

    private void НазначитьПроект(object? о, Avalonia.Interactivity.RoutedEventArgs а) => ПроектВыделенным("Назначить проект", false);

    private void БезПроекта(object? о, Avalonia.Interactivity.RoutedEventArgs а) => ПроектВыделенным("Без проекта", true);

    /// <summary>Проект из поля слева — выделенным строкам; «Без проекта» снимает его.</summary>
    private void ПроектВыделенным(string кнопка, bool убрать)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (Выделенные is not { Count: > 0 } строки) { м.СказатьБеду(ViewModels.МастерВыписки.НичегоНеВыделено(кнопка)); return; }
        м.НазначитьПроект(строки, убрать);
    }

    /// <summary>
    /// The selection is passed on even when empty, and the view model decides. A non-null result is
    /// the error to show.
    /// </summary>
    private void СчётПозже(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (м.НазначитьВПуть(Выделенные) is { } беда) м.СказатьБеду(беда);
        else м.УбратьБеду();
    }

    /// <summary>
    /// Applies to all rows rather than the selection. The error is cleared only when at least one
    /// row was marked; with zero rows the current message stays.
    /// </summary>
    private void ПереводыОтСебя(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (DataContext is not ViewModels.МастерВыписки м) return;
        if (м.СчётПеревода.Выбранная is not { } счёт) { м.СказатьБеду("Сначала выберите второй счёт перевода в поле слева."); return; }
        if (м.НазначитьПереводВсемОтСебя(счёт.Ид, счёт.Название) > 0) м.УбратьБеду();
    }
}
