/*
 * Shows a modal dialog that searches already recorded expenses for purchases for pets or, when the
 * children flag is set, for children, and assigns the checked ones to a chosen target. The target
 * list is read once from the database. Each change of the date range reruns a search that rebuilds
 * the shared row list and the list control. The dialog reopens in a loop: each press of "Отнести"
 * makes a one-time backup, assigns the checked rows inside an undo-journal scope, optionally
 * stores word rules, and then searches again. The method returns whether any purchase was
 * assigned.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using FluentAvalonia.UI.Controls;
using Avalonia.VisualTree;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог ищет в уже внесённых расходах покупки для питомцев (или для детей) и относит
/// отмеченное на их ветку: питомцу или ребёнку — его проектом, общее — на всех.
/// </summary>
public static class ДиалогПокупокПитомцам
{
    /// <summary>
    /// Покажет покупки за выбранный отрезок и отнесёт отмеченное. <paramref name="сессия"/> —
    /// СессияБазы для копии перед изменением. <paramref name="дети"/> — тот же
    /// диалог о детских вещах и играх ({@code ПокупкиДетям}), не вторая копия.
    /// Вернуть — менялось ли что (чтобы обновить страницу под диалогом).
    /// </summary>
    public static async Task<bool> Показать(
        Func<КонтекстБазы> базы, TopLevel верх, СессияБазы? сессия = null, bool дети = false)
    {
        // Pairs a display name with a target project id; the combo box index is used directly into
        // this list, so the names shown and the entries here must keep the same order.
        List<(string Название, Guid? ПроектИд)> варианты;
        string символ;
        int знаков;
        using (КонтекстБазы бд = базы())
        {
            // Children qualify only when not archived, in the child role and with a project; pets
            // only when not departed and with a project. Rows are materialized first and then
            // turned into nullable-Guid tuples in memory.
            варианты = дети
                ? бд.ЛюдиСемьи.AsNoTracking()
                    .Where(ч => !ч.Архивный && ч.Роль == РольВСемье.Ребёнок && ч.ПроектИд != null)
                    .OrderBy(ч => ч.Порядок).ThenBy(ч => ч.Название)
                    .Select(ч => new { ч.Название, ч.ПроектИд })
                    .ToList().Select(ч => (ч.Название, (Guid?)ч.ПроектИд)).ToList()
                : бд.Питомцы.AsNoTracking()
                    .Where(п => п.Выбытие == ВыбытиеПитомца.Нет && п.ПроектИд != null)
                    .OrderBy(п => п.Порядок).ThenBy(п => п.Название)
                    .Select(п => new { п.Название, п.ПроектИд })
                    .ToList().Select(п => (п.Название, (Guid?)п.ПроектИд)).ToList();
            if (дети)
            {
                // The children's role folder is looked up with создать: false, so the "on all
                // children" entry is appended last only if that folder already exists.
                Guid? папка = new СлужбаСемьи(бд).ПапкаРоли(СлужбаСемьи.Папка(РольВСемье.Ребёнок), создать: false);
                if (папка != null) варианты.Add(("Общее на всех детей", папка));
            }
            var валюта = new СлужбаКурсов(бд).Базовая;
            // Without a base currency, amounts use 2 decimals and no symbol; a symbol is kept with
            // a leading space so it can be appended right after a number.
            знаков = валюта?.ЗнаковПослеЗапятой ?? 2;
            string? символВал = валюта?.Символ;
            символ = (символВал?.Length > 0 ? " " + символВал : string.Empty);
        }
        // For pets the shared entry carries a null project, so assigning to it passes null to
        // Отнести.
        if (!дети) варианты.Add(("Общее на всех", null));
        string для = дети ? "детей" : "питомцев";

        DateTime сегодня = DateTime.Today;
        var с = new CalendarDatePicker { SelectedDate = сегодня.AddYears(-1), Width = 150, Height = 34 };
        var по = new CalendarDatePicker { SelectedDate = сегодня, Width = 150, Height = 34 };
        // With exactly two entries the first is preselected, otherwise the last; for pets the last
        // is always the shared entry, e.g. three pets plus shared gives index 3.
        var выбор = new ComboBox
        {
            ItemsSource = варианты.Select(к => к.Название).ToList(),
            SelectedIndex = варианты.Count == 2 ? 0 : варианты.Count - 1,
            MinWidth = 200,
            Height = 34,
        };
        // Shared by the search, the check-all buttons, the primary-button check and the loop; the
        // list control only ever receives copies of it.
        var строки = new List<ГалкаПокупки>();
        var список = Список();
        var сводка = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12.5 };
        var сказано = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12.5, FontWeight = Avalonia.Media.FontWeight.SemiBold, IsVisible = false };

        var отметитьВсе = new Button { Content = "Отметить все", Padding = new(8, 2) };
        var снятьВсе = new Button { Content = "Снять все", Padding = new(8, 2) };
        // Stays null during the first search, which runs before any dialog exists.
        FAContentDialog? окно = null;

        void Поиск()
        {
            строки.Clear();
            список.ItemsSource = null;
            // A missing date or a start later than the end clears the rows and stops with a hint,
            // so nothing can be assigned from a stale list.
            if (с.SelectedDate is not { } c || по.SelectedDate is not { } п || c > п)
            {
                сводка.Text = "Выберите отрезок: «с» не позже «по».";
                return;
            }
            List<НайденнаяПокупка> покупки;
            // Each search opens its own short-lived context, so results always reflect assignments
            // made by earlier passes.
            using (КонтекстБазы бд = базы())
                покупки = дети
                    ? ПокупкиДетям.Найти(бд, DateOnly.FromDateTime(c), DateOnly.FromDateTime(п))
                    : ПокупкиПитомцам.Найти(бд, DateOnly.FromDateTime(c), DateOnly.FromDateTime(п));
            сводка.Text = покупки.Count == 0
                ? "За этот отрезок покупок для " + для + " не нашлось (или всё уже отнесено). Попробуйте отрезок длиннее."
                : $"Нашлось покупок: {покупки.Count} на {Деньги.Показать(покупки.Sum(н => н.Сумма), знаков, знак: false)}{символ}. Снимите галку с того, " +
                  $"что не для {для}, выберите, кому, — «Отнести». Остальное можно отнести следующим заходом " +
                  (дети ? "другому ребёнку или «на всех детей»." : "другому питомцу или «на всех».");
            строки.AddRange(покупки.Select(н => new ГалкаПокупки(н, знаков)));
            // Above 150 rows the list switches to a virtualizing panel. A fresh copy is assigned
            // so the control sees a new collection rather than the mutated shared list.
            список.ItemsPanel = строки.Count > 150 ? ВиртуальнаяПанель : ОбычнаяПанель;
            список.ItemsSource = строки.ToList();
            // Enables "Отнести" only when the search found something.
            if (окно != null) окно.IsPrimaryButtonEnabled = строки.Count > 0;
        }

        с.SelectedDateChanged += (_, _) => Поиск();
        по.SelectedDateChanged += (_, _) => Поиск();
        // The check-all buttons update both the row models and the checkboxes already on screen.
        отметитьВсе.Click += (_, _) => Отметить(список, строки, true);
        снятьВсе.Click += (_, _) => Отметить(список, строки, false);

        var отрезок = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8 };
        отрезок.Children.Add(new TextBlock { Text = "с", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
        отрезок.Children.Add(с);
        отрезок.Children.Add(new TextBlock { Text = "по", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
        отрезок.Children.Add(по);
        отрезок.Children.Add(new Border { Width = 12 });
        отрезок.Children.Add(отметитьВсе);
        отрезок.Children.Add(снятьВсе);

        var отнести = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8 };
        отнести.Children.Add(new TextBlock { Text = "Отнести отмеченное:", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center });
        отнести.Children.Add(выбор);
        var запомнить = new CheckBox
        {
            IsChecked = true,
            Content = new TextBlock
            {
                TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12.5,
                Text = "Запомнить правилом: такие покупки в следующих чеках сразу лягут туда же (" +
                       "«Статьи» → «Правила по словам…»). " +
                       (дети
                           ? "Детей несколько — общие слова лучше запоминать «на всех детей»."
                           : "Питомцев несколько — питомцу запоминаются марки («felix», «pedigree»), а не общее «корм».")
            }
        };

        var содержимое = new StackPanel { Spacing = 10, Width = 760 };
        содержимое.Children.Add(new TextBlock
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Text = дети
                ? "Программа ищет в уже внесённых расходах подгузники и детское питание, школьную форму и " +
                  "канцелярию, игрушки — в чеках по покупкам, в выписках по описанию, а в «Детском мире» и " +
                  "«Кораблике» — весь чек. Отмеченное ляжет на ветку «Дети» (детские вещи, сад и школа, игрушки): " +
                  "ребёнку — его проектом, «на всех детей» — проектом «Дети», поровну оно не делится. " +
                  "Уже отнесённое (на ветке «Дети» или с проектом) не ищется."
                : "Программа ищет в уже внесённых расходах корм и марки кормов, наполнитель, когтеточки, " +
                  "капли от блох, «для кошек», «д/собак» — в чеках по покупкам, в выписках по описанию, " +
                  "а в зоомагазинах и ветклиниках — весь чек. Отмеченное ляжет на ветку «Животные» " +
                  "(корм, ветеринар, уход, снаряжение): питомцу — его проектом, «общее на всех» — без проекта, " +
                  "поровну оно не делится. Уже отнесённое (на ветке «Животные» или с проектом) не ищется."
        });
        содержимое.Children.Add(отрезок);
        содержимое.Children.Add(сводка);
        // Horizontal scrolling is disabled so long purchase lines wrap inside the fixed width
        // instead of widening the list.
        содержимое.Children.Add(new ScrollViewer { MaxHeight = 340, Content = список, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled });
        содержимое.Children.Add(отнести);
        содержимое.Children.Add(запомнить);
        содержимое.Children.Add(сказано);

        // Fills the list before the first dialog is built, so its primary button state and default
        // button match the results.
        Поиск();
        bool изменилось = false;
        bool скопировано = false;
        // A new dialog is built on every pass but reuses the same content panel, so dates, checks
        // and the status line survive between passes.
        while (true)
        {
            окно = new FAContentDialog
            {
                Title = "Покупки для " + для + " в прошлых записях",
                Content = содержимое,
                PrimaryButtonText = "Отнести",
                IsPrimaryButtonEnabled = строки.Count > 0,
                DefaultButton = строки.Count > 0 ? FAContentDialogButton.Primary : FAContentDialogButton.Close,
                CloseButtonText = "Готово",
                Resources = { ["ContentDialogMaxWidth"] = 860.0 },
            };
            // Cancels closing when nothing is checked or no target is selected, leaving the dialog
            // open with a hint.
            окно.PrimaryButtonClick += (_, событие) =>
            {
                if (строки.Any(г => г.Отмечено) && выбор.SelectedIndex >= 0) return;
                событие.Cancel = true;
                Сказать(дети ? "Отметьте покупки, которые относятся к детям." : "Отметьте покупки, которые относятся к питомцам.");
            };
            FAContentDialogResult результат = await окно.ShowAsync(верх);
            // Detaches the shared content so it can be placed into the next dialog instance.
            окно.Content = null;
            if (результат != FAContentDialogResult.Primary) break;
            var отмеченные = строки.Where(г => г.Отмечено).Select(г => г.Покупка).ToList();
            // Rechecks after closing, since the rows or the selection may differ from what the
            // click handler saw.
            if (отмеченные.Count == 0 || выбор.SelectedIndex < 0)
            {
                Сказать(дети ? "Отметьте покупки, которые относятся к детям." : "Отметьте покупки, которые относятся к питомцам.");
                continue;
            }
            var (куда, проект) = варианты[выбор.SelectedIndex];
            // The backup is requested only once per dialog session; if it returns false the loop
            // ends and nothing is assigned on this pass.
            if (!скопировано)
                скопировано = await Занятость.КопияПеред(
                    верх, дети ? "отнесением покупок детям" : "отнесением покупок питомцам",
                    база: сессия);
            if (!скопировано) break;
            List<string> запомнено = new();
            int число;
            // The inner database context is disposed before the undo-journal scope ends, so the
            // assignment and the rule writes run inside that scope.
            using (CybeRio.Data.Отмена.ЖурналОтмены.Начать(дети ? "отнесение покупок детям" : "отнесение покупок питомцам"))
            using (КонтекстБазы бд = базы())
            {
                // The same ПокупкиПитомцам.Отнести call is used in both modes; число is the count
                // it reports as assigned.
                число = ПокупкиПитомцам.Отнести(бд, отмеченные, проект);
                if (запомнить.IsChecked == true)
                    запомнено = ПокупкиПитомцам.Запомнить(бд, отмеченные, проект);
            }
            // Accumulates over passes, so one successful pass is enough for the caller to refresh
            // the page.
            изменилось |= число > 0;
            // Searches again so the list reflects the database after the assignment.
            Поиск();
            // A null project is reported as "общее на всех". For children the last index is
            // reported as "на всех детей" and any other index by its name, e.g. 3 assigned to a
            // named child reads "Отнесено покупок: 3 — <name>.". Rule words are quoted, and a
            // follow-up hint is added only if rows remain.
            Сказать($"Отнесено покупок: {число} — {(проект == null ? "общее на всех" : дети && выбор.SelectedIndex == варианты.Count - 1 ? "на всех детей" : куда)}." +
                (запомнено.Count > 0 ? " Запомнено правилом: " + string.Join(", ", запомнено.Select(с => "«" + с + "»")) + "." : string.Empty) +
                (строки.Count == 0 ? string.Empty
                    : дети
                        ? " Остальное — отметьте и отнесите другому ребёнку или «на всех детей»; не про детей — просто «Готово»."
                        : " Остальное — отметьте и отнесите другому питомцу или «на всех»; не про питомцев — просто «Готово»."));
        }
        return изменилось;

        // Writes the status line below the assignment controls and makes it visible; it keeps the
        // last message until replaced.
        void Сказать(string текст)
        {
            сказано.Text = текст;
            сказано.IsVisible = true;
        }
    }

    /// <summary>
    /// Static panel templates shared by every list instance; Поиск switches between them depending
    /// on the row count.
    /// </summary>
    private static readonly FuncTemplate<Panel?> ОбычнаяПанель = new(() => new StackPanel());
    private static readonly FuncTemplate<Panel?> ВиртуальнаяПанель = new(() => new VirtualizingStackPanel());

    /// <summary>
    /// Builds a list whose rows are reusable checkboxes bound to ГалкаПокупки by hand rather than
    /// through bindings.
    /// </summary>
    private static ItemsControl Список() => new()
    {
        ItemsPanel = ОбычнаяПанель,
        ItemTemplate = new FuncDataTemplate<ГалкаПокупки>((_, _) =>
        {
            var текст = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12.5 };
            var галка = new CheckBox { Content = текст, Margin = new(0, 0, 0, 4) };
            // Set while a reused checkbox is loaded with its new row, so the checked-changed
            // handler does not write back into the row during that load.
            bool раскладываю = false;
            галка.DataContextChanged += (_, _) =>
            {
                // Ignores a cleared or foreign DataContext, which a recycled container can have.
                if (галка.DataContext is not ГалкаПокупки г) return;
                раскладываю = true;
                галка.IsChecked = г.Отмечено;
                текст.Text = г.Текст;
                раскладываю = false;
            };
            галка.IsCheckedChanged += (_, _) =>
            {
                // Copies the user's click into the row model, which the dialog later reads to
                // collect the checked purchases.
                if (!раскладываю && галка.DataContext is ГалкаПокупки г) г.Отмечено = галка.IsChecked == true;
            };
            return галка;
        }, supportsRecycling: true),
    };

    /// <summary>
    /// Строка списка с галкой: {@code ItemsControl} живёт на обычном
    /// {@code List} — без {@code ObservableCollection}.
    /// </summary>
    private sealed class ГалкаПокупки
    {
        /// <summary>
        /// Every found purchase starts checked. The line text shows the date, the place only when
        /// non-empty, the amount with the chosen decimals, the item, the current and target
        /// category, and the matching word.
        /// </summary>
        public ГалкаПокупки(НайденнаяПокупка покупка, int знаков)
        {
            Покупка = покупка;
            Отмечено = true;
            Текст = $"{покупка.Дата:dd.MM.yyyy} · {(покупка.Где.Length > 0 ? покупка.Где + " · " : string.Empty)}{Деньги.Показать(покупка.Сумма, знаков, знак: false)} — «{покупка.Что}»: {покупка.СтатьяСейчас} → {покупка.КудаСтатья} (по слову «{покупка.Слово}»)";
        }

        public НайденнаяПокупка Покупка { get; }
        /// <summary>
        /// The source of truth for what gets assigned; the checkbox only mirrors it.
        /// </summary>
        public bool Отмечено { get; set; }
        public string Текст { get; }
    }

    /// <summary>
    /// Sets every row model first, then every checkbox currently in the visual tree. Rows without a
    /// realized checkbox pick up the value when a container is bound to them.
    /// </summary>
    private static void Отметить(ItemsControl список, List<ГалкаПокупки> строки, bool отметить)
    {
        foreach (var г in строки) г.Отмечено = отметить;
        foreach (var галка in список.GetVisualDescendants().OfType<CheckBox>()) галка.IsChecked = отметить;
    }
}
