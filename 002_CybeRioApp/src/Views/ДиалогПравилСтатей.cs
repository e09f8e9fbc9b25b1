/*
 * Shows a modal dialog for editing keyword rules that assign an expense or income category, and
 * optionally a project, then saves them back to the database. Показать reads the categories and
 * rules and splits the rules into those whose category is active and those whose category is
 * archived. It builds one card per active rule. Every edit reruns Проверить, which turns each card
 * into a rule through Строка.Правило and shows which rule the tester text would hit. On Сохранить,
 * the cards' rules in on-screen order plus the archived rules are written inside an undo-journal
 * scope. One database context stays open for the whole dialog and is shared by the pickers,
 * category creation and the save.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Правила по словам: слово в описании операции выписки, в названии товара или в магазине ставит
/// статью, а при желании и проект. Правила пробуются по порядку — первое подошедшее главнее.
/// </summary>
public static class ДиалогПравилСтатей
{
    /// <summary>
    /// These strings are both the combo box items and the values that Строка.Правило compares by
    /// string equality, so editing one changes both what is shown and how a card maps to ПоМагазину
    /// and ВсемПокупкам.
    /// </summary>
    private const string ВТовареИОписании = "в товаре и описании";
    private const string ВМагазине = "в магазине — статья записи";
    private const string ВМагазинеВсем = "в магазине — всем покупкам";
    private const string Расход = "расход";
    private const string Доход = "доход";
    public static async Task Показать(Func<КонтекстБазы> базы, TopLevel? верх = null)
    {
        // The context lives until Показать returns, after the dialog closes, because the pickers,
        // category creation and the final Записать all use this same instance.
        using var база = базы();
        // Categories are loaded untracked into a map keyed by id; ToDictionary throws if two
        // categories share an id. A rule whose category id is not in this map lands in neither
        // list below, so it is neither shown nor passed to Записать.
        var поИд = база.Статьи.AsNoTracking().ToList().ToDictionary(с => с.Ид);
        var правила = ПравилаСтатей.Прочитать(база);
        // Правила на статьях в архиве в строках не показываются (их статью больше не выбрать),
        // но при сохранении нельзя их потерять — они уходят рядом. Статья вернётся из архива,
        // и правило с ней — так архив не стирает настройку, а убирает её до времени.
        var существующие = правила.Where(п => поИд.TryGetValue(п.СтатьяИд, out var с) && !с.Архивная).ToList();
        var бывшие = правила.Where(п => !существующие.Contains(п) && поИд.TryGetValue(п.СтатьяИд, out var с) && с.Архивная).ToList();

        var список = new StackPanel { Spacing = 8 };
        var строки = new List<Строка>();
        var проверка = new TextBox { PlaceholderText = "например: YANDEX.GO*TAXI или Пятёрочка — какое правило сработает?" };
        var ответ = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12.5 };
        // The handler is attached before any card exists; Проверить reads строки and проверка at
        // call time, so it always sees the current cards.
        проверка.TextChanged += (_, _) => Проверить();

        foreach (var п in существующие)
            Добавить(п);
        // With no active rules, one blank card is added so the user has a row to fill. A blank
        // card produces a rule with Guid.Empty as its category, which the tester ignores.
        if (существующие.Count == 0)
            Добавить(null);
        // Fills the answer panel once at start; with an empty tester box it shows only the prompt.
        Проверить();

        var добавить = new Button { Content = "+ Правило", Margin = new Avalonia.Thickness(0, 4, 0, 0) };
        var прокрутка = new ScrollViewer { MaxHeight = 420, Content = список };
        var беда = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Foreground = Avalonia.Media.Brushes.Firebrick, IsVisible = false };
        добавить.Click += (_, _) => { Добавить(null); прокрутка.ScrollToEnd(); };

        var примечаниеОбАрхивных = new TextBlock
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12, Opacity = 0.75,
            IsVisible = бывшие.Count > 0,
            Text = $"Ещё правил на статьях в архиве: {бывшие.Count}. Они сохранятся как есть и снова "
                + "заработают, когда статья вернётся из архива.",
        };

        var проверкаСтрока = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,8,*") };
        проверкаСтрока.Children.Add(new TextBlock { Text = "Проверить:", VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(проверка, 2);
        проверкаСтрока.Children.Add(проверка);

        var диалог = new FAContentDialog
        {
            Title = "Правила по словам",
            Content = new StackPanel { Spacing = 10, Width = 760, Children =
            {
                new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    Text = "Слово в описании операции выписки, в названии товара или в магазине — и сразу нужная "
                    + "статья, ещё до всякой истории. Совпадение — по началу слова: «аренд» поймает и «аренда», "
                    + "и «арендная плата». Несколько слов — через запятую, достаточно любого. Правила пробуются "
                    + "по порядку — первое подошедшее главнее (стрелки ↑ ↓). Правило «в магазине» в чеке ставит "
                    + "статью записи (общую), а покупки остаются своими статьями; «всем покупкам» — одна статья "
                    + "на весь чек. Статья, которую вы сами выбрали при загрузке уже после правила, главнее него; "
                    + "поменяли правило — снова главнее оно. К записям, загруженным раньше, правила применяет "
                    + "«Правила» → «Применить к загруженным…». Проект — необязательно: его получит строка без "
                    + "своего проекта («felix» → «Корм» и проект Барсика: корм разных питомцев различает марка)." },
                проверкаСтрока,
                new Border { Padding = new Avalonia.Thickness(10, 6), CornerRadius = new Avalonia.CornerRadius(6),
                    Child = ответ, [!Border.BackgroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ФонПанели") },
                прокрутка, добавить, примечаниеОбАрхивных, беда,
            } },
            PrimaryButtonText = "Сохранить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Raises the dialog's width limit so the 760-wide content fits without being clipped.
        диалог.Resources["ContentDialogMaxWidth"] = 860d;
        // Runs on every close, whichever button was pressed, so an open tree dropdown from a
        // picker does not stay up after the dialog is gone.
        диалог.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        диалог.PrimaryButtonClick += (_, а) =>
        {
            // Правило со словами, но без статьи ничего бы не ставило: диалог не закрывается,
            // пока статью не выберут или правило не уберут.
            var безСтатьи = строки.FirstOrDefault(с => !string.IsNullOrWhiteSpace(с.Слова.Text) && с.Выбор.Статья == null);
            if (безСтатьи == null)
                return;
            // Cancelling the click keeps the dialog open. The error text stays visible until the
            // dialog finally closes.
            а.Cancel = true;
            беда.Text = $"У правила «{безСтатьи.Слова.Text.Trim()}» не выбрана статья — выберите её или уберите правило (×).";
            беда.IsVisible = true;
        };

        // Without an owner window, the dialog is shown on the default top level.
        var результат = await (верх != null ? диалог.ShowAsync(верх) : диалог.ShowAsync());
        if (результат != FAContentDialogResult.Primary)
            return;

        // Visible cards come first in their on-screen order, and the archived rules are appended
        // after them, so the archived rules rank below every visible rule.
        var сохранить = строки.Select(с => с.Правило).ToList();
        сохранить.AddRange(бывшие);
        using (ЖурналОтмены.Начать("изменение правил по словам"))
            ПравилаСтатей.Записать(база, сохранить, true, true);

        // Builds one card for an existing rule, or a blank card when правило is null, and wires
        // its controls to the tester. It appends the card to both строки and the panel, which must
        // stay in the same order because numbering and moving rely on matching indexes.
        void Добавить(ПравилоСтатьи? правило)
        {
            // Income is chosen only when the rule's category is found and is of income type. A new
            // card, or a rule whose category is unknown, starts as expense.
            bool тот = правило != null && поИд.TryGetValue(правило.СтатьяИд, out var с) && с.Тип == ТипСтатьи.Доход;
            // Each card gets two pickers, one per type. Вид decides which one is active, so
            // switching kind does not lose the choice made in the other.
            ВыборСтатьи статьи(ТипСтатьи тип)
            {
                var выбор = new ВыборСтатьи(база, тип) { ПодписьЗаведения = "Завести статью" };
                // After a category is created or revived in one picker, every other picker in
                // every card rereads the database so the new category can be chosen there too. The
                // creating picker is skipped, and nothing is reread when the result is null.
                выбор.ЗавестиНовую = имя =>
                {
                    var новая = ВыборСтатьи.ЗавестиИлиОживить(база, имя, тип, out _, out _);
                    if (новая != null)
                        foreach (var строка in строки)
                            foreach (var чей in new[] { строка.Расходная, строка.Доходная })
                                if (!ReferenceEquals(чей, выбор)) чей.Перечитать(база);
                    return новая;
                };
                // Changing the chosen category reruns the tester.
                выбор.PropertyChanged += (_, е) => { if (е.PropertyName == nameof(ВыборСтатьи.Выбранная)) Проверить(); };
                return выбор;
            }

            // Finds each card's number label by its "номер" class and writes its 1-based position.
            // This runs after every add, move and remove.
            void ПереставитьНомера()
            {
                for (int и = 0; и < строки.Count; и++)
                    if (строки[и].Карточка.Child is Grid строка
                        && строка.Children.OfType<TextBlock>().FirstOrDefault(т => т.Classes.Contains("номер")) is {} номер)
                        номер.Text = (и + 1).ToString();
            }
            void Передвинуть(Строка строка, int куда)
            {
                var и = строки.IndexOf(строка);
                // Clamp keeps the target in range. For example, moving the first card up gives
                // index 0 again and returns early. With three cards, moving index 1 down removes
                // it and reinserts it at 2, at the end.
                var новое = Math.Clamp(и + куда, 0, строки.Count - 1);
                if (новое == и) return;
                строки.RemoveAt(и);
                строки.Insert(новое, строка);
                список.Children.Remove(строка.Карточка);
                // Позиция в панели считается без неё, и куда это отображается, туда и вставляется.
                список.Children.Insert(новое, строка.Карточка);
                ПереставитьНомера();
                Проверить();
            }

            var карточка = new Строка
            {
                Карточка = new Border { Padding = new Avalonia.Thickness(10, 8), CornerRadius = new Avalonia.CornerRadius(6) },
                Слова = new TextBox { Text = правило?.Слова ?? string.Empty, PlaceholderText = "слова через запятую: такси, яндекс go" },
                Где = new ComboBox
                {
                    ItemsSource = new[] { ВТовареИОписании, ВМагазине, ВМагазинеВсем },
                    SelectedItem = правило is not { ПоМагазину: true } ? ВТовареИОписании : правило.ВсемПокупкам ? ВМагазинеВсем : ВМагазине,
                    Width = 240,
                },
                Вид = new ComboBox { ItemsSource = new[] { Расход, Доход }, SelectedItem = тот ? Доход : Расход, Width = 110 },
                Расходная = статьи(ТипСтатьи.Расход),
                Доходная = статьи(ТипСтатьи.Доход),
                Проект = new ВыборПроекта(база) { СвоёПриглашение = "необязательно" },
            };
            if (правило?.ПроектИд is {} ид)
            {
                карточка.Проект.ВстатьНа(ид, false);
                // Проекта может уже не быть (отменён, или правило от другой базы) — тогда ид остаётся,
                // чтобы сохранение правил не обнулило его молча, пока проект не выберут заново.
                if (карточка.Проект.Проект == null)
                    карточка.ПроектКакБыл = ид;
            }
            // Any new project choice drops the kept id, so the user's selection, including
            // choosing none, wins from then on.
            карточка.Проект.PropertyChanged += (_, е) => { if (е.PropertyName == nameof(ВыборПроекта.Выбранная)) карточка.ПроектКакБыл = null; };
            ToolTip.SetTip(карточка.Где, "«В товаре и описании» — слово ищется в названии товара из чека и в описании "
                + "операции выписки. «В магазине» — в магазине: в чеке — во «Где», вывеске и продавце; в выписке — в месте "
                + "покупки. «Статья записи» — общая статья чека (подпись в ленте), а покупки остаются со своими статьями; "
                + "«всем покупкам» — одна статья на все позиции чека. Пример: «магнол» → «Перекус на работе».");
            ToolTip.SetTip(карточка.Вид, "Расход — для покупок и списаний, доход — для поступлений: правило ставит статью "
                + "только своему виду.");
            // Выбор follows Вид, which was already set from тот, so the category is placed into
            // the picker of its own type.
            if (правило != null) карточка.Выбор.ВстатьНа(правило.СтатьяИд);
            карточка.Карточка[!Border.BackgroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ФонГруппы");

            var поле = new ПолеВыбора { DataContext = карточка.Выбор };
            // Switching kind points the field at the other picker. Only the active picker feeds
            // Правило and the tester.
            карточка.Вид.SelectionChanged += (_, _) => { поле.DataContext = карточка.Выбор; Проверить(); };
            карточка.Где.SelectionChanged += (_, _) => Проверить();
            карточка.Слова.TextChanged += (_, _) => Проверить();

            var строка = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            строка.Children.Add(Кнопка("↑", "Выше: первое по списку правило главнее", () => Передвинуть(карточка, -1)));
            строка.Children.Add(Кнопка("↓", "Ниже", () => Передвинуть(карточка, 1)));
            // Removing every card is allowed; the save then writes only the archived rules.
            строка.Children.Add(Кнопка("×", "Убрать правило", () =>
            {
                строки.Remove(карточка);
                список.Children.Remove(карточка.Карточка);
                ПереставитьНомера();
                Проверить();
            }));

            var внутри = new Grid { ColumnDefinitions = new ColumnDefinitions("24,*,8,Auto,8,Auto"), RowDefinitions = new RowDefinitions("Auto,6,Auto") };
            var номер = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 12, Opacity = 0.7 };
            номер.Classes.Add("номер");
            внутри.Children.Add(номер);
            Grid.SetColumn(карточка.Слова, 1);
            Grid.SetColumn(карточка.Где, 3);
            Grid.SetColumn(строка, 5);
            внутри.Children.Add(карточка.Слова);
            внутри.Children.Add(карточка.Где);
            внутри.Children.Add(строка);

            var снизу = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,8,*,12,Auto,6,*") };
            Grid.SetColumn(поле, 2);
            снизу.Children.Add(карточка.Вид);
            снизу.Children.Add(поле);
            // The project field appears only when there is something to choose. The card's
            // ВыборПроекта exists either way, so a kept project id is still saved.
            if (карточка.Проект.ЕстьЧтоВыбирать)
            {
                var поПроекту = new ПолеВыбора { DataContext = карточка.Проект };
                ToolTip.SetTip(поПроекту, "Необязательно: проект строки, если у неё и у записи своего нет. Например, "
                    + "«felix» → «Корм» и проект Барсика, «pedigree» → «Корм» и проект Найды — корм разных питомцев различает марка.");
                var наКого = new TextBlock { Text = "проект", VerticalAlignment = VerticalAlignment.Center, Opacity = 0.75 };
                Grid.SetColumn(наКого, 4);
                Grid.SetColumn(поПроекту, 6);
                снизу.Children.Add(наКого);
                снизу.Children.Add(поПроекту);
            }
            Grid.SetRow(снизу, 2);
            Grid.SetColumn(снизу, 1);
            // The second row starts after the number column and spans the words, place and buttons
            // columns below them.
            Grid.SetColumnSpan(снизу, 5);
            внутри.Children.Add(снизу);

            карточка.Карточка.Child = внутри;
            строки.Add(карточка);
            список.Children.Add(карточка.Карточка);
            ПереставитьНомера();
        }

        void Проверить()
        {
            var текст = проверка.Text?.Trim() ?? string.Empty;
            if (текст.Length == 0)
            {
                ответ.Text = "Наберите текст из выписки, название товара или магазина — здесь появится, "
                    + "какое правило сработает.";
                return;
            }
            // A snapshot of the cards' rules in order. A rule's index here plus one is its
            // displayed number, and the same index finds its card in строки.
            var текущие = строки.Select(с => с.Правило).ToList();
            string что(bool магазин)
            {
                // Only rules of the asked kind (store or text) that have a category are offered to
                // Подобрать. For example, if card 3 matches, номер is 3 and строки[2] supplies the
                // fallback category name and the project.
                var сработало = ПравилаСтатей.Подобрать(текущие.Where(п => п.ПоМагазину == магазин && п.СтатьяИд != Guid.Empty).ToList(), текст);
                if (сработало == null)
                    return "не сработает ни одно правило";
                var номер = текущие.IndexOf(сработало.Правило) + 1;
                // A category created during this dialog is not in поИд, so its name is taken from
                // the card's picker instead.
                var статья = поИд.TryGetValue(сработало.Правило.СтатьяИд, out var с) ? с.Название : строки[номер - 1].Выбор.Статья?.Название ?? "—";
                var куда = !магазин ? string.Empty : сработало.Правило.ВсемПокупкам ? " (в чеке — всем покупкам)" : " (в чеке — статья записи, покупки своими статьями)";
                var проект = строки[номер - 1].Проект.Проект is {} п ? ", проект «" + п.Название + "»" : string.Empty;
                return $"правило {номер} — слово «{сработало.Слово}» → «{статья}»{проект}{куда}";
            }
            // The same text is tested both ways, because it may come from a statement description
            // or a goods name, or from a shop.
            ответ.Text = $"Как товар или описание выписки: {что(false)}.\nКак магазин: {что(true)}.";
        }
    }

    /// <summary>Строка диалога: слова, где их искать, статья на каждый вид и проект.</summary>
    private sealed class Строка
    {
        /// <summary>
        /// The border that holds the card's grid. It is also the element added to, moved in and
        /// removed from the panel.
        /// </summary>
        public required Border Карточка;
        public required TextBox Слова;
        public required ComboBox Где;
        public required ComboBox Вид;
        public required ВыборСтатьи Расходная;
        public required ВыборСтатьи Доходная;
        public required ВыборПроекта Проект;
        /// <summary>Проект из правила, которого больше нет в списке — отменён или от другой базы. Сохраняется как был, пока проект в строке не выберут заново.</summary>
        public Guid? ПроектКакБыл;

        public bool ЭтоДоход => Вид.SelectedItem as string == Доход;
        public ВыборСтатьи Выбор => ЭтоДоход ? Доходная : Расходная;
        /// <summary>
        /// Builds a new rule from the controls' current state on every read. With no category
        /// chosen the id is Guid.Empty, and with no project chosen it falls back to ПроектКакБыл.
        /// </summary>
        public ПравилоСтатьи Правило => new(Слова.Text ?? string.Empty, Выбор.Статья?.Ид ?? Guid.Empty, ПоМагазину: Где.SelectedItem as string is ВМагазине or ВМагазинеВсем,
            ВсемПокупкам: Где.SelectedItem as string == ВМагазинеВсем, ПроектИд: Проект.Проект?.Ид ?? ПроектКакБыл);
    }

    /// <summary>
    /// A 30×30 button with a tooltip that runs the action on each click. It is internal, so other
    /// views in the assembly can reuse it.
    /// </summary>
    internal static Button Кнопка(string текст, string подсказка, Action действие)
    {
        var кнопка = new Button { Content = текст, Width = 30, Height = 30, Padding = new Avalonia.Thickness(0) };
        ToolTip.SetTip(кнопка, подсказка);
        кнопка.Click += (_, _) => действие();
        return кнопка;
    }
}
