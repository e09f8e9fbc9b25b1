/*
 * Builds two families of modal FluentAvalonia dialogs. The week calendar computes this week's
 * Monday and keeps a mutable Monday cursor that the three navigation buttons share. Each move
 * rebuilds the header and seven day cells from a freshly opened database context. The merge
 * helpers chain together: pick a target, optionally preview and confirm, run the merge callback,
 * then report a refusal, failure or story through the shared message dialog.
 */
using CybeRio.Data;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System.Globalization;
using FluentAvalonia.UI.Controls;
using CybeRio.Core.Сущности;

namespace CybeRio.App.Views;

/// <summary>Недельный календарь занятий конкретного человека с переходом по неделям.</summary>
public static class ДиалогНедели
{
    /// <summary>
    /// Indexed by (int)DayOfWeek, so Sunday sits at 0, following the .NET enum rather than the
    /// Monday-first order of the calendar.
    /// </summary>
    private static readonly string[] Дни = { "Вс", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб" };

    /// <summary>откуда — элемент, от которого берутся ресурсы темы (цвета отметок) и окно для показа диалога.</summary>
    public static async Task Показать(Control откуда, Func<КонтекстБазы> контекст, РольВСемье роль, string кто)
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // (DayOfWeek + 6) % 7 counts the days since Monday. For Wednesday (3) that is 9 % 7 = 2
        // days back; for Sunday (0) it is 6 days back to the previous Monday.
        var эта = сегодня.AddDays(-(((int)сегодня.DayOfWeek + 6) % 7));
        // эта stays fixed as this week's Monday, while понедельник is the cursor that the click
        // handlers capture and shift.
        var понедельник = эта;

        var заголовок = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold, VerticalAlignment = VerticalAlignment.Center,
                                        MinWidth = 190, TextAlignment = TextAlignment.Center };
        var список = new StackPanel { Spacing = 10 };

        // ‹ и › — «на неделю назад/вперёд»; у заголовка постоянная минимальная ширина, чтобы кнопки не сдвигались при смене недели
        var назад = new Button { Content = "‹", Padding = new Avalonia.Thickness(10, 2), MinHeight = 0 };
        var вперёд = new Button { Content = "›", Padding = new Avalonia.Thickness(10, 2), MinHeight = 0 };
        var сейчас = new Button { Content = "Эта неделя", Padding = new Avalonia.Thickness(10, 2), MinHeight = 0, Margin = new Avalonia.Thickness(10, 0, 0, 0) };

        // Binds Foreground to a resource observable taken from откуда, so colours follow theme
        // changes; the same block is returned for inline use.
        TextBlock ресурс(TextBlock т, string ключ)
        {
            т.Bind(TextBlock.ForegroundProperty, откуда.GetResourceObservable(ключ));
            return т;
        }

        // Clears and recreates every row, so it must run after each change to понедельник.
        void обновить()
        {
            var кин = CultureInfo.GetCultureInfo("ru-RU");
            заголовок.Text = $"{понедельник.ToString("d MMM", кин)} — {понедельник.AddDays(6).ToString("d MMM", кин)}";
            // The "this week" button is disabled only while the current week is on screen.
            сейчас.IsEnabled = понедельник != эта;
            список.Children.Clear();
            IReadOnlyList<УрокНедели> дел;
            // A new context comes from the factory on every refresh and is disposed once the list
            // is fetched. Today's date is passed along with the Monday.
            using (var база = контекст()) дел = new СлужбаСемьи(база).Неделя(роль, понедельник, сегодня);

            for (int d = 0; d < 7; d++)
            {
                var день = понедельник.AddDays(d);
                var ячейка = new StackPanel { Spacing = 2 };
                ячейка.Children.Add(ресурс(new TextBlock {
                    Text = (день == сегодня ? "Сегодня, " : "") + $"{Дни[(int)день.DayOfWeek]} {день:dd.MM}",
                    FontWeight = FontWeight.SemiBold, FontSize = 12.5 }, день == сегодня ? "Акцент" : "Текст"));
                // Lessons are matched to a cell by exact Дата; a day with no match gets the "no
                // lessons" placeholder instead.
                var уроки = дел.Where(у => у.Дата == день).ToList();
                if (уроки.Count == 0) ячейка.Children.Add(new TextBlock { Text = "занятий нет", FontSize = 12, Opacity = 0.55, Margin = new Avalonia.Thickness(12, 0, 0, 0) });
                foreach (var у in уроки)
                {
                    // Picks the wording for marks: feminine forms when the person is the student,
                    // masculine forms for any other role.
                    var р = роль == РольВСемье.Ученик;  // человек — сам ученик
                    // Every status not listed explicitly, Впереди included, falls through to
                    // "впереди".
                    var что = у.Что switch
                    {
                        ДеньЗанятия.Отмечено => р ? "✓ пришла" : "✓ был",
                        ДеньЗанятия.Пропуск  => р ? "✗ не пришла" : "✗ пропустил",
                        ДеньЗанятия.Состоялось => "✓ по расписанию",
                        _             => "впереди",
                    };
                    // Misses use the "Минус" brush and upcoming lessons plain text. Every other
                    // status, marked or held by schedule, uses "Приход".
                    var цвет = у.Что switch { ДеньЗанятия.Пропуск => "Минус", ДеньЗанятия.Впереди => "Текст", _ => "Приход" };
                    // Columns are a fixed 52 px for the time, a stretching name column that trims
                    // with an ellipsis, and a mark column sized to its content.
                    var строка = new Grid { ColumnDefinitions = new ColumnDefinitions("52,*,Auto"), Margin = new Avalonia.Thickness(12, 0, 0, 0) };
                    // A lesson without a time shows a dash.
                    строка.Children.Add(new TextBlock { Text = у.Время?.ToString("HH:mm") ?? "—", FontSize = 12, Opacity = 0.75 });
                    var имя = new TextBlock { Text = $"{у.Человек} — {у.Занятие}", FontSize = 12.5, TextTrimming = TextTrimming.CharacterEllipsis };
                    Grid.SetColumn(имя, 1);
                    строка.Children.Add(имя);
                    var отметка = ресурс(new TextBlock { Text = что, FontSize = 12, Margin = new Avalonia.Thickness(10, 0, 0, 0) }, цвет);
                    Grid.SetColumn(отметка, 2);
                    строка.Children.Add(отметка);
                    ячейка.Children.Add(строка);
                }
                список.Children.Add(ячейка);
            }
        }

        ToolTip.SetTip(назад, "Неделя раньше");
        ToolTip.SetTip(вперёд, "Неделя позже");
        // Each step is exactly seven days, so the cursor always stays on a Monday.
        назад.Click += (_, _) => { понедельник = понедельник.AddDays(-7); обновить(); };
        вперёд.Click += (_, _) => { понедельник = понедельник.AddDays(7); обновить(); };
        сейчас.Click += (_, _) => { понедельник = эта; обновить(); };
        // Fills the view once before the dialog opens.
        обновить();

        var диалог = new FAContentDialog { Title = $"Неделя — {кто}" };
        диалог.Content = new StackPanel { Spacing = 12, Width = 520, Children =
        {
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { назад, заголовок, вперёд, сейчас } },
            new ScrollViewer { Content = список, MaxHeight = 520 },
            new TextBlock { Text = "По расписанию занятие считается состоявшимся, пока не отмечен пропуск. " +
                                    "Отметить пропуск — щелчком по дню у занятия под лупой.", FontSize = 11.5, Opacity = 0.75, TextWrapping = TextWrapping.Wrap },
        } };
        диалог.CloseButtonText = "Закрыть";

        // Shown over the top level that contains откуда; the merge dialogs below call ShowAsync
        // with no owner.
        await диалог.ShowAsync(TopLevel.GetTopLevel(откуда));
    }
}

/// <summary>Выбор цели для «объединить с…» и контрольный вопрос.</summary>
internal static class ДиалогОбъединения
{
    /// <summary>
    /// Returns null on cancel. The first item is preselected, so pressing "Next" on a non-empty
    /// list yields a target.
    /// </summary>
    public static async Task<ЦельОбъединения?> ВыбратьЦель(string пояснение, IReadOnlyList<ЦельОбъединения> цели,
        string заголовок = "Объединить с…", string подпись = "С чем объединить")
    {
        var выбор = new ComboBox { ItemsSource = цели, SelectedIndex = 0, IsTextSearchEnabled = true,
            HorizontalAlignment = HorizontalAlignment.Stretch, DisplayMemberBinding = new Avalonia.Data.Binding("Подпись") };
        var диалог = new FAContentDialog { Title = заголовок };
        var панель = new StackPanel { Spacing = 10, Width = 460 };
        панель.Children.Add(new TextBlock { Text = пояснение, TextWrapping = TextWrapping.Wrap });
        панель.Children.Add(new TextBlock { Text = подпись, FontSize = 12, Foreground = Brushes.Gray });
        панель.Children.Add(выбор);
        диалог.Content = панель;
        диалог.PrimaryButtonText = "Далее";
        диалог.CloseButtonText = "Отмена";
        диалог.DefaultButton = FAContentDialogButton.Primary;
        return await диалог.ShowAsync() == FAContentDialogResult.Primary
            ? выбор.SelectedItem as ЦельОбъединения
            : null;
    }

    public static async Task<bool> Подтвердить(ЧтоОбъединится что)
    {
        var диалог = new FAContentDialog { Title = "Объединить" };
        диалог.Content = new TextBlock { Text = что.Вопрос, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 };
        диалог.PrimaryButtonText = "Объединить";
        диалог.CloseButtonText = "Отмена";
        // Cancel is the default button, so pressing Enter does not start a merge.
        диалог.DefaultButton = FAContentDialogButton.Close;
        return await диалог.ShowAsync() == FAContentDialogResult.Primary;
    }

    /// <summary>«Объединить…» разделов: цель, вопрос по предпросмотру (если он есть), объединение; отказ или рассказ — сказать.</summary>
    public static async Task Провести(string пояснение, IReadOnlyList<ЦельОбъединения> цели,
        Func<Guid, ЧтоОбъединится?>? предпросмотр, Func<Guid, (ИтогЗаписи Итог, string Рассказ)> объединить)
    {
        // An empty target list ends early with a message and never opens the picker.
        if (цели.Count == 0) { await Сказать("Объединить", "Объединить не с чем."); return; }
        if (await ВыбратьЦель(пояснение, цели) is not { } цель) return;
        // The preview is optional. When the delegate is null or returns null, the merge runs with
        // no question asked.
        if (предпросмотр?.Invoke(цель.Ид) is { } что)
        {
            // A refused preview is expected to carry a non-null Отказ text.
            if (!что.Можно) { await Сказать("Объединить нельзя", что.Отказ!); return; }
            if (!await Подтвердить(что)) return;
        }
        var (итог, рассказ) = объединить(цель.Ид);
        // On failure, the objection texts are joined with spaces. On success, a message appears
        // only when the story is non-empty.
        if (!итог.Удалось) await Сказать("Не объединилось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
        else if (рассказ.Length > 0) await Сказать("Объединено", рассказ);
    }

    /// <summary>
    /// Returns the ShowAsync task itself, so callers can await the dialog closing while its result
    /// is ignored.
    /// </summary>
    public static Task Сказать(string заголовок, string текст)
    {
        var диалог = new FAContentDialog { Title = заголовок };
        диалог.Content = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 };
        диалог.CloseButtonText = "Понятно";
        return диалог.ShowAsync();
    }
}
