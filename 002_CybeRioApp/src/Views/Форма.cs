/*
 * Builds a popup form one row at a time and shows it as a dialog that stays open until the save
 * callback reports no error. Each builder adds its control to one shared panel and returns the
 * control, so the caller keeps it and reads its value inside the callback. The first field added
 * through a labelled row gets keyboard focus when the dialog opens. Add all rows before calling
 * Показать, because Показать appends the error line after whatever is in the panel at that moment.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>Форма во всплывающем окне: рядами «подпись — поле».
/// Кнопка «Отмена» закрывает окно, данные не пишутся.</summary>
internal sealed class Форма
{
    /// <summary>
    /// Holds every row in the order the builders were called; its width is fixed, so rows wrap
    /// inside it.
    /// </summary>
    private readonly StackPanel _поля = new() { Spacing = 10, Width = 420 };
    /// <summary>
    /// Stays hidden until the callback returns error text; it sits under the fields, just above the
    /// dialog buttons.
    /// </summary>
    private readonly TextBlock _беда = new() { IsVisible = false, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Firebrick, MaxWidth = 420 };
    /// <summary>
    /// Field that is focused on open; it stays null if the form has only checkboxes and notes.
    /// </summary>
    private Control? _первое;

    /// <summary>
    /// The label is docked left at 120 wide, and LastChildFill gives the field the rest of the row.
    /// </summary>
    private T Ряд<T>(string подпись, T поле) where T : Control
    {
        var ряд = new DockPanel { LastChildFill = true };
        ряд.Children.Add(new TextBlock { Text = подпись, Width = 120, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, [DockPanel.DockProperty] = Dock.Left });
        ряд.Children.Add(поле);
        _поля.Children.Add(ряд);
        // `??=` keeps only the first field ever added, so later rows never take focus from it.
        _первое ??= поле;
        return поле;
    }

    /// <summary>Своя строка (например подпись над полем) — фокус при этом не уходит, он на главном поле.</summary>
    public T Своё<T>(string подпись, T поле) where T : Control
    {
        // Saves and restores the focus target so this row never claims it. For example, if Своё is
        // called first, _первое goes null → field → null, and the next Текст row becomes the focus
        // target.
        var первое = _первое;
        Ряд(подпись, поле);
        _первое = первое;
        return поле;
    }

    public TextBox Текст(string подпись, string? значение = null, string? подсказка = null) =>
        Ряд(подпись, new TextBox { Text = значение ?? string.Empty, PlaceholderText = подсказка ?? string.Empty });

    public TextBox Число(string подпись, string? значение = null, string? подсказка = null) =>
        Ряд(подпись, new TextBox { Text = значение ?? string.Empty, PlaceholderText = подсказка ?? string.Empty, Width = 170, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Right });

    public CalendarDatePicker Дата(string подпись, DateTime? значение) =>
        Ряд(подпись, new CalendarDatePicker { SelectedDate = значение, Width = 170, HorizontalAlignment = HorizontalAlignment.Left });

    /// <summary>
    /// The index is clamped into range: with 3 options, 5 becomes 2 and -1 becomes 0. An empty list
    /// gives -1, meaning nothing is selected.
    /// </summary>
    public ComboBox Выбор(string подпись, IReadOnlyList<string> варианты, int выбран = 0) =>
        Ряд(подпись, new ComboBox
        {
            ItemsSource = варианты,
            SelectedIndex = варианты.Count == 0 ? -1 : Math.Clamp(выбран, 0, варианты.Count - 1),
            MinWidth = 220,
        });

    /// <summary>
    /// Duplicate options are dropped; a zero prefix length lets the list open on empty text, and
    /// options match anywhere in their text.
    /// </summary>
    public AutoCompleteBox Подсказки(string подпись, IEnumerable<string> варианты, string? значение = null, string? подсказка = null) =>
        Ряд(подпись, new AutoCompleteBox
        {
            ItemsSource = варианты.Distinct().ToList(),
            Text = значение ?? string.Empty,
            PlaceholderText = подсказка ?? string.Empty,
            FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
            MinimumPrefixLength = 0,
        });

    /// <summary>
    /// A checkbox takes the full width with no label column and never becomes the focus target.
    /// </summary>
    public CheckBox Галка(string текст, bool значение = false)
    {
        var галка = new CheckBox { Content = текст, IsChecked = значение };
        _поля.Children.Add(галка);
        return галка;
    }

    /// <summary>Мелкая подпись под полями — что будет записано в заметку и почему.</summary>
    public void Пояснение(string текст) =>
        _поля.Children.Add(new TextBlock { Text = текст, Opacity = 0.75, FontSize = 11.5, TextWrapping = TextWrapping.Wrap });

    /// <summary>
    /// Owner window for the dialog; when it is null, the dialog is shown without one.
    /// </summary>
    public TopLevel? Над { get; init; }

    /// <summary>Показать форму; <b>да</b> — кнопка нажата и <paramref name="записать"/> ничего не вернула.
    /// Если <paramref name="записать"/> вернула текст — это беда формы (не тот формат в поле и т. п.), она показана
    /// рядом с кнопками, окно не закрывается.</summary>
    public async Task<bool> Показать(string заголовок, string кнопка, Func<string?> записать)
    {
        _поля.Children.Add(_беда);
        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = _поля,
            PrimaryButtonText = кнопка,
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Focus is set only after opening, once the field is actually in the visual tree.
        диалог.Opened += (_, _) => _первое?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            // The deferral holds the dialog's close decision until Cancel has been set below.
            var сдвиг = событие.GetDeferral();
            string? беда;
            try { беда = записать(); }
            catch (Exception ex) when (ex is not OutOfMemoryException) { беда = ex.Message; }
            _беда.Text = беда ?? string.Empty;
            _беда.IsVisible = беда is not null;
            // On success the error line is cleared and hidden and the dialog closes; on an error
            // the dialog stays open for another try.
            событие.Cancel = беда is not null;
            сдвиг.Complete();
        };
        // True only when the dialog closed through the primary button; «Отмена» or Escape gives
        // false.
        return await (Над is null ? диалог.ShowAsync() : диалог.ShowAsync(Над))
               == FAContentDialogResult.Primary;
    }
}
