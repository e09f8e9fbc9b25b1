/*
 * Builds the settings dialog body: a left column with a search box and a grouped list of sections,
 * and a right pane showing the chosen section's controls above a hint panel. The constructor lays
 * group headers and section rows into one flat row list, and _строкиРазделов maps a section number
 * to its row, so every section index passes through that map before it reaches the list. Each edit
 * of the search text runs Отобрать, which hides sections whose lazily built text index lacks a
 * query stem and then picks a visible section. A selection change runs Показать, which fills the
 * right pane, scrolls to the first matching control and stores the section in a static field for
 * the next dialog. Controls registered through Пояснить write their hint into the panel on hover
 * or focus.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;

namespace CybeRio.App.Views;

/// <summary>
/// Настройки — все переключатели программы, разложенные по разделам, с поиском.
/// Показываются диалогом поверх окна.
/// </summary>
public sealed partial class НастройкиДиалог
{
    /// <summary>Раздел, на котором закрыли прошлый раз, — окно откроется там же.</summary>
    private static int _последнийРаздел;

    /// <summary>
    /// Hint panel text: Показать sets it to the section intro or a matching control's hint, and the
    /// Пояснить handlers overwrite it on hover or focus.
    /// </summary>
    private readonly TextBlock _пояснение = new() { FontSize = 12.5, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Opacity = 0.85 };
    private readonly TextBlock _заголовок = new() { FontSize = 15, FontWeight = Avalonia.Media.FontWeight.SemiBold };
    private readonly TextBlock _область = new()
    {
        FontSize = 11.5,
        Opacity = 0.6,
        Margin = new Avalonia.Thickness(0, 0, 0, 6),
    };
    private readonly ContentControl _содержимое = new() { HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
    private readonly ListBox _список;
    private readonly TextBox _поиск;
    private readonly TextBlock _найдено;
    /// <summary>
    /// Filled by Пояснить and read by Указатель, so a control's hint is searchable even when the
    /// control has no text of its own.
    /// </summary>
    private readonly Dictionary<Control, string> _пояснения = new();
    /// <summary>
    /// The flat ItemsSource of the list, with group headers interleaved among section rows, so a
    /// list index is a row index rather than a section number.
    /// </summary>
    private readonly List<ListBoxItem> _строки = new();
    /// Заголовки групп с номерами их разделов: прячутся, когда прячется всё внутри.
    private readonly List<(ListBoxItem Строка, int[] Разделы)> _группы = new();
    /// <summary>
    /// Cached search text per section, in the order of Разделы; null means the next Отобрать
    /// rebuilds it together with _элементы.
    /// </summary>
    private List<string>? _указатель;
    /// По разделу — его настройки с текстом для поиска и пояснением.
    private List<List<(Control Элемент, string Текст, string? Пояснение)>>? _элементы;
    /// <summary>
    /// Stems of the current query; empty while the search is blank, which shows every section and
    /// turns off matching inside sections.
    /// </summary>
    private string[] _основы = Array.Empty<string>();
    /// <summary>
    /// Set when an Escape key-down arrives while the field has text, so that the matching key-up
    /// clears the field.
    /// </summary>
    private bool _гаситьEsc;
    /// <summary>
    /// Sections shown at least once; the first showing of each drops the cached index.
    /// </summary>
    private readonly HashSet<int> _показанные = new();
    /// Где в списке стоит тот или иной раздел: между ними вшиты заголовки групп.
    private readonly List<int> _строкиРазделов = new();

    public НастройкиДиалог(ViewModels.ГлавнаяМодель модель, TopLevel окно)
    {
        // Разделы по группам, в том порядке, в каком они стоят в списке слева.
        var все = new[]
        {
            ("Каждый день", new[] { ПанельИОтбор(модель), Лента(модель), Отчёты(модель) }),
            ("Что ведёт база", new[] { ВидПрограммы(модель), Квартира(модель), Сроки(модель), Гараж(модель), Питомцы(модель), Семья(модель), СвоёДело(модель), Глубина(модель) }),
            ("Служебное", new[] { Копии(модель, окно), Спутник(модель), Мессенджер(модель), Картинка(модель, окно) }),
            ("Компьютер и все базы", new[] { СуммыНаЭкране(), ПолосыПрокрутки(), Украшения(), НесколькоОкон(), ВидДляВсехБаз(модель), Отрисовка() }),
        };
        // Section numbers run across all groups in display order: the first group gets 0–2, the
        // second 3–10, the third 11–14 and the fourth 15–20.
        Разделы = все.SelectMany(г => г.Item2).ToList();
        var индекс = 0;
        foreach (var (группа, разделы) in все)
        {
            // Headers are disabled and unfocusable, so they cannot be selected; only the very
            // first header, added while _строки is still empty, gets 2 instead of 12 above it.
            var заголовок = new ListBoxItem { IsEnabled = false, Focusable = false, MinHeight = 0, Padding = new Avalonia.Thickness(12, _строки.Count == 0 ? 2 : 12, 12, 2) };
            заголовок.Content = new TextBlock { Text = группа.ToUpperInvariant(), FontSize = 10.5, FontWeight = Avalonia.Media.FontWeight.SemiBold, Opacity = 0.55 };
            _строки.Add(заголовок);
            // Stores the section numbers of this group, for example 3..10 for the second group, so
            // Отобрать can hide the header once all of them are hidden.
            _группы.Add((заголовок, Enumerable.Range(индекс, разделы.Length).ToArray()));
            foreach (var раздел in разделы)
            {
                // Recorded before the Add, so it equals the row the section lands on: section 0
                // sits at row 1 after its header, and section 3 at row 5 after the second header.
                _строкиРазделов.Add(_строки.Count);
                _строки.Add(new ListBoxItem
                {
                    Tag = индекс++,
                    Content = new StackPanel
                    {
                        Spacing = 1,
                        Children =
                        {
                            new TextBlock { Text = раздел.Название, FontSize = 13 },
                            new TextBlock { Text = раздел.Область, FontSize = 10.5, Opacity = 0.6 },
                        },
                    },
                });
            }
        }
        _список = new ListBox { ItemsSource = _строки, ItemsPanel = new Avalonia.Controls.Templates.FuncTemplate<Panel>(() => new StackPanel()) };
        // Полоса прокрутки списка не прячется: иначе она разворачивается
        // при каждом проходе курсора вдоль списка.
        _список.SelectionChanged += (_, _) => Показать(Выбран);
        _список.TemplateApplied += (_, е) =>
        {
            // The scroll viewer exists only once the template is applied, so it is looked up by
            // its template part name here.
            if (е.NameScope.Find<ScrollViewer>("PART_ScrollViewer") is { } обзор)
            {
                обзор.AllowAutoHide = false;
            }
        };
        _поиск = new TextBox { PlaceholderText = "Найти настройку", FontSize = 12.5, Classes = { "clearButton" }, Margin = new Avalonia.Thickness(0, 0, 0, 4) };
        _найдено = new TextBlock { FontSize = 11, Opacity = 0.65, IsVisible = false, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Avalonia.Thickness(4, 0, 0, 4) };
        _поиск.PropertyChanged += (_, е) =>
        {
            if (е.Property == TextBox.TextProperty)
            {
                Отобрать(_поиск.Text);
                // Секрет «Мелких сюрпризов»: «кот дома» в поиске открывает головоломку поверх настроек.
                if (_поиск.Text?.Trim().ToLowerInvariant() == "кот дома" && CybeRio.Data.Настройки.Оформление.ПрочитатьМелкиеСюрпризы())
                    _ = КотДома.ГоловоломкаВид.Показать(окно);
            }
        };
        // Enter и стрелка вниз переводят из поля в список найденного. Пока в поле
        // что-то есть, Esc очищает его; без него Esc по-прежнему закрывает окно.
        _поиск.AddHandler(Avalonia.Input.InputElement.KeyDownEvent, (_, е) =>
        {
            // Tunnel routing lets this handler see the key before the TextBox does; marking Escape
            // handled keeps it from reaching the dialog and closing it.
            if (е.Key == Avalonia.Input.Key.Escape && !string.IsNullOrEmpty(_поиск.Text))
            {
                _гаситьEsc = true;
                е.Handled = true;
                return;
            }
            // SelectedIndex is a row index, so the focused item is taken from _строки directly;
            // with nothing selected the key passes through unchanged.
            if (е.Key is Avalonia.Input.Key.Enter or Avalonia.Input.Key.Down && _список.SelectedIndex >= 0)
            {
                _строки[_список.SelectedIndex].Focus();
                е.Handled = true;
            }
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        // Clears the text only when the key-down was swallowed; the cleared text refilters through
        // the PropertyChanged handler.
        _поиск.AddHandler(Avalonia.Input.InputElement.KeyUpEvent, (_, е) =>
        {
            if (е.Key == Avalonia.Input.Key.Escape && _гаситьEsc)
            {
                _гаситьEsc = false;
                _поиск.Text = string.Empty;
                е.Handled = true;
            }
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        var боковая = new Grid
        {
            Width = 210,
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Children = { _поиск, _найдено, _список },
        };
        Grid.SetRow(_найдено, 1);
        Grid.SetRow(_список, 2);
        var правая = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            Children =
            {
                _заголовок,
                _область,
                new ScrollViewer { Content = _содержимое, VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto },
                new Border
                {
                    Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Black, 0.05),
                    CornerRadius = new Avalonia.CornerRadius(6),
                    Padding = new Avalonia.Thickness(12, 8),
                    Margin = new Avalonia.Thickness(0, 10, 0, 0),
                    MinHeight = 96,
                    Child = _пояснение,
                },
            },
        };
        Grid.SetRow(_область, 1);
        // Children[2] and Children[3] are the ScrollViewer and the hint Border, taken by their
        // order in the initializer.
        Grid.SetRow(правая.Children[2], 2);
        Grid.SetRow(правая.Children[3], 3);

        // 900 by 520 is only the starting size; Показать(Window) replaces the height with ВысотаПо
        // of the owner.
        Содержимое = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,20,*"),
            Width = 900,
            Height = 520,
            Children = { боковая, правая },
        };
        Grid.SetColumn(правая, 2);

        // Clamping keeps a remembered section from an earlier dialog inside the current range.
        Выбран = Math.Clamp(_последнийРаздел, 0, Разделы.Count - 1);
        Показать(Выбран);
    }

    public IReadOnlyList<Раздел> Разделы { get; }
    public Control Содержимое { get; }
    public string Пояснение => _пояснение.Text ?? string.Empty;
    public string Поиск { get => _поиск.Text ?? string.Empty; set => _поиск.Text = value; }
    /// <summary>
    /// Empty while no search is active, because the label is hidden then even though its text keeps
    /// the last result.
    /// </summary>
    public string Найдено => _найдено.IsVisible ? _найдено.Text ?? string.Empty : string.Empty;
    /// <summary>
    /// Section numbers in ascending order whose rows are currently visible.
    /// </summary>
    public IReadOnlyList<int> ВидимыеРазделы =>
        Enumerable.Range(0, Разделы.Count).Where(i => _строки[_строкиРазделов[i]].IsVisible).ToList();
    public int Выбран
    {
        // Linear search for the selected row among section rows; a header row or no selection
        // yields -1.
        get => _строкиРазделов.IndexOf(_список.SelectedIndex);
        set
        {
            // Out-of-range values, -1 included, leave the selection untouched.
            if (value >= 0 && value < _строкиРазделов.Count)
            {
                _список.SelectedIndex = _строкиРазделов[value];
            }
        }
    }

    /// <summary>
    /// Fits the body to the owner's height and shows it as a modal dialog; the task completes when
    /// the dialog closes.
    /// </summary>
    public async Task Показать(Window хозяин)
    {
        var высота = ВысотаПо(хозяин.Bounds.Height);
        Содержимое.Height = высота;
        var диалог = new FluentAvalonia.UI.Controls.FAContentDialog { Title = "Настройки", Content = Содержимое, CloseButtonText = "Закрыть" };
        // Запас по ширине на полосу прокрутки списка страниц.
        диалог.Resources["ContentDialogMaxWidth"] = 980d;
        // Lets the dialog grow 200 beyond the content height.
        диалог.Resources["ContentDialogMaxHeight"] = высота + 200;
        await диалог.ShowAsync(хозяин);
    }

    /// <summary>
    /// Сколько настройкам дозволено занять по высоте при данной высоте окна.
    /// </summary>
    public static double ВысотаПо(double высотаОкна)
    {
        // An owner with no height yet falls back to the constructor's default 520.
        if (высотаОкна <= 0)
        {
            return 520;
        }

        // For example, a window 800 high gives 550; 600 gives 350, raised to 420; 1300 gives 1050,
        // cut to 900.
        return Math.Clamp(высотаОкна - 250, 420, 900);
    }

    private void Отобрать(string? запрос)
    {
        // Stems cut 2 letters from words of 6 or more and 1 from words of 5: "прокрутки" becomes
        // "прокрут", words under 5 letters stay whole, and duplicate stems are removed.
        _основы = Основы(запрос);
        var указатель = Указатель();
        for (var i = 0; i < Разделы.Count; i++)
        {
            // A section stays visible when every stem starts some word of its index; an empty
            // query shows all.
            _строки[_строкиРазделов[i]].IsVisible = _основы.Length == 0 || Подходит(указатель[i], _основы);
        }
        foreach (var (строка, разделы) in _группы)
        {
            строка.IsVisible = разделы.Any(i => _строки[_строкиРазделов[i]].IsVisible);
        }
        var видимые = ВидимыеРазделы;
        _найдено.IsVisible = _основы.Length != 0;
        _найдено.Text = видимые.Count == 0 ? "Ничего не нашлось — попробуйте другое слово" : $"Найдено {видимые.Count} из {Разделы.Count}";
        // May be -1 when no section was selected before the filter ran.
        var был = Выбран;
        // Раздел, у которого слово есть в самом названии, важнее того, где оно нашлось лишь внутри.
        var поНазванию = _основы.Length == 0
            ? new List<int>()
            : видимые.Where(i => Подходит(Норма(Разделы[i].Название + " " + СловаПоиска.GetValueOrDefault(Разделы[i].Название)), _основы)).ToList();
        // A section matching by name wins over one matching only inside, unless the current
        // section already matches by name or is still visible.
        if (поНазванию.Count > 0 && !поНазванию.Contains(был))
        {
            Выбран = поНазванию[0];
        }
        else if (видимые.Count > 0 && !видимые.Contains(был))
        {
            Выбран = видимые[0];
        }
        // With the selection unchanged, SelectionChanged does not fire, so the section is shown
        // again here to apply the new query's hint and scroll.
        if (Выбран == был)
        {
            Показать(был);
        }
    }

    /// Грубые основы слов запроса: у длинных слов срезается окончание.
    private static string[] Основы(string? запрос) =>
        Норма(запрос ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(с => с.Length >= 6 ? с[..^2] : с.Length == 5 ? с[..^1] : с)
            .Distinct()
            .ToArray();

    /// Строчные буквы и цифры, «ё» как «е», всё прочее — пробелы; впереди пробел.
    private static string Норма(string текст)
    {
        // The leading space lets Подходит find a stem at the very start: "Полосы прокрутки"
        // becomes " полосы прокрутки", where " прокрут" matches.
        var итог = new System.Text.StringBuilder(текст.Length + 1).Append(' ');
        foreach (var знак in текст.ToLowerInvariant())
        {
            // Punctuation turns into spaces so that words split cleanly, and "ё" is searched as
            // "е".
            итог.Append(знак == 'ё' ? 'е' : char.IsLetterOrDigit(знак) ? знак : ' ');
        }
        return итог.ToString();
    }

    /// <summary>
    /// Each stem must begin a word, in any order; an empty stem array always matches because All is
    /// vacuously true.
    /// </summary>
    private static bool Подходит(string текст, string[] основы) =>
        основы.All(о => текст.Contains(" " + о, StringComparison.Ordinal));

    private List<string> Указатель()
    {
        if (_указатель != null)
        {
            return _указатель;
        }

        // _элементы is rebuilt with the index so both stay aligned by section number.
        _указатель = new List<string>();
        _элементы = new List<List<(Control Элемент, string Текст, string? Пояснение)>>();
        foreach (var раздел in Разделы)
        {
            var элементы = new List<(Control Элемент, string Текст, string? Пояснение)>();
            // The section content itself is included with its logical descendants; only what is in
            // the logical tree at this moment gets indexed.
            foreach (var элемент in раздел.Содержимое.GetLogicalDescendants().OfType<Control>().Prepend(раздел.Содержимое))
            {
                // HeaderedContentControl is tested before ContentControl, which it derives from; a
                // non-string Header or Content yields null.
                var текст = элемент switch
                {
                    TextBlock блок => блок.Text,
                    TextBox поле => поле.PlaceholderText,
                    HeaderedContentControl сЗаголовком => сЗаголовком.Header as string,
                    ContentControl содержащий => содержащий.Content as string,
                    _ => null,
                };
                _пояснения.TryGetValue(элемент, out var пояснение);
                // A control with only a registered hint still qualifies; one with neither text nor
                // hint is skipped.
                if (!string.IsNullOrWhiteSpace(текст) || пояснение != null)
                {
                    // The stored text holds both the visible text and the hint, so either can
                    // match; the raw hint is kept for display.
                    элементы.Add((элемент, Норма(текст + " " + пояснение), пояснение));
                }
            }
            _элементы.Add(элементы);
            // Every piece from Норма begins with a space, so concatenating the section's fields
            // with the element texts keeps word boundaries intact.
            _указатель.Add(Норма(string.Join(" ", раздел.Название, раздел.Область, раздел.Вступление, СловаПоиска.GetValueOrDefault(раздел.Название) ?? string.Empty))
                + string.Concat(элементы.Select(э => э.Текст)));
        }
        return _указатель;
    }

    private void Показать(int место)
    {
        if (место < 0 || место >= Разделы.Count)
        {
            return;
        }

        // Static, so the next dialog instance opens on this section.
        _последнийРаздел = место;
        var раздел = Разделы[место];
        _заголовок.Text = раздел.Название;
        _область.Text = раздел.Область;
        _содержимое.Content = раздел.Содержимое;
        _пояснение.Text = раздел.Вступление;
        if (_основы.Length != 0 && _элементы is { } элементы)
        {
            // Takes the first element in tree order that matches all stems; with no match the
            // default tuple carries a null control.
            var (найден, _, пояснение) = элементы[место].FirstOrDefault(э => Подходит(э.Текст, _основы));
            if (найден != null)
            {
                if (пояснение != null)
                {
                    _пояснение.Text = пояснение;
                }
                // Posted so the scroll runs after the newly assigned content has been attached.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => найден.BringIntoView());
            }
        }
        // Впервые показанный раздел собирается в указатель заново.
        if (_показанные.Add(место))
        {
            _указатель = null;
        }
    }

    private void Пояснить(Control элемент, string текст)
    {
        _пояснения[элемент] = текст;
        // Пояснение не всплывает подсказкой, а встаёт в плашку под разделом —
        // при наведении мыши или при переходе фокуса.
        элемент.PointerEntered += (_, _) => _пояснение.Text = текст;
        элемент.GotFocus += (_, _) => _пояснение.Text = текст;
        Avalonia.Controls.ToolTip.SetTip(элемент, null);
    }

    private CheckBox Галка(string текст, string пояснение, Func<bool> прочитать, Action<bool> записать)
    {
        // MinHeight 0 lets the check box shrink below its default minimum height.
        var галка = new CheckBox { Content = текст, IsChecked = прочитать(), MinHeight = 0 };
        галка.IsCheckedChanged += (_, _) =>
        {
            // Writes first and reads back; setting IsChecked again re-enters this handler, which
            // then writes the value read back and finds it matching, so the loop stops.
            записать(галка.IsChecked == true);
            // Если настройка не приняла значение, галка возвращается к тому, что записалось.
            if (прочитать() != (галка.IsChecked == true))
            {
                галка.IsChecked = прочитать();
            }
        };
        // Each time the check box enters the visual tree, it is synced with the stored value,
        // which can have changed while its section was hidden.
        галка.AttachedToVisualTree += (_, _) => галка.IsChecked = прочитать();
        Пояснить(галка, пояснение);
        return галка;
    }
}
