/*
 * Builds the content of a modal dialog for editing a base's list of meanings: each row lets the
 * user recolour, change the icon, rename, move up or down, or remove one, and a bottom line adds a
 * new one while fewer than six exist. Every edit goes through модель.ПравитьСмыслы, whose returned
 * text is shown as the error line. Each edit then queues a full rebuild of the panel from
 * модель.СписокСмыслов() rather than patching the controls in place. The local functions share the
 * captured state: the pending-removal id, the unsaved new-name text, the focus flag and the
 * rebuild guards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using static CybeRio.App.ViewModels.Значки;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Смыслы базы — справочник, которым помечают решения (<see cref="Смысл"/>): название, цвет, значок, место в порядке и убрать.
/// Смыслов — не больше шести.
/// </summary>
public static class ДиалогСмыслов
{
    /// <summary>
    /// The brush is bound to the resource observable rather than read once, so the icon follows
    /// theme changes while the dialog is open.
    /// </summary>
    private static Значок ЗначокТемы(ViewModels.Значок что, string ресурс)
    {
        var значок = new Значок
        {
            Размер = 14,
            Что = что,
        };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable(ресурс));
        return значок;
    }

    /// <summary>
    /// When удержание is true, keyboard focus starts in the new-meaning box once the dialog opens.
    /// With над null, the dialog is shown without an explicit owner.
    /// </summary>
    public static async Task Показать(ГлубинаМодель модель, TopLevel? над, bool удержание = false)
    {
        var беда = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brushes.Firebrick,
            IsVisible = false,
        };
        TextBox? новое = null;
        var набрано = string.Empty;
        var фокусВНовое = false;
        var собирается = false;
        var ждёт = false;
        Guid? убрать = null;
        // Assigned before the first Собрать call; every local function reads it through the
        // closure, so it must exist before any rebuild runs.
        StackPanel тело = null!;

        // A null text hides the error line and any other text shows it; later code uses
        // беда.IsVisible as the "last edit failed" flag.
        void Сообщить(string? текст)
        {
            беда.Text = текст ?? string.Empty;
            беда.IsVisible = текст != null;
        }

        // Looks the meaning up afresh by id, because the Смысл captured when a row was built may
        // be outdated after other edits.
        Смысл? Нынешний(Guid ид) => модель.СписокСмыслов().FirstOrDefault(х => х.Ид == ид);

        // Пересборка списка — не сразу, а в очереди диспетчера: несколько правок подряд дают одну пересборку.
        void Запросить()
        {
            // While a rebuild is already queued, further requests are dropped, so a click that
            // both edits and requests produces one rebuild.
            if (ждёт) return;
            ждёт = true;
            Dispatcher.UIThread.Post(() => { ждёт = false; Собрать(); });
        }

        void Собрать()
        {
            // The flag stays set for the whole rebuild, even if it throws, so handlers fired by
            // controls being torn down can tell they should not save.
            собирается = true;
            try { СобратьЗаново(); } finally { собирается = false; }
        }

        void СобратьЗаново()
        {
            // The new-meaning TextBox is recreated on each rebuild, so its current text is carried
            // over; before the first build новое is null and the stored value is kept.
            набрано = новое?.Text ?? набрано;  // набранное, но ещё не сохранённое, не теряем
            тело.Children.Clear();
            тело.Children.Add(new TextBlock
            {
                Text = "Порядок — это ступени снизу вверх и вершины ромба по часовой стрелке, от верхней. Смыслов — до шести.",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12.5,
                Opacity = 0.75,
                Margin = new Thickness(0, 0, 0, 6),
            });
            var смыслы = модель.СписокСмыслов();
            for (var i = 0; i < смыслы.Count; i++) тело.Children.Add(Строка(смыслы, i));
            if (смыслы.Count == 0)
                тело.Children.Add(new TextBlock
                {
                    Text = "Смыслов пока нет — назовите первый ниже.",
                    FontSize = 13,
                    Opacity = 0.75,
                });

            // At six meanings both the input and the Добавить button are disabled.
            var можно = смыслы.Count < 6;

            var добавить = new Button
            {
                Content = "Добавить",
                Margin = new Thickness(8, 0, 0, 0),
                IsEnabled = можно,
            };
            новое = new TextBox
            {
                PlaceholderText = "Новый смысл: «Здоровье», «Дело», «Мечта»",
                MaxLength = 80,
                Text = набрано,
                IsEnabled = можно,
            };
            новое.KeyDown += (_, к) =>
            {
                if (к.Key != Key.Enter) return;
                Добавить();
                к.Handled = true;
            };
            добавить.Click += (_, _) => Добавить();

            тело.Children.Add(new DockPanel
            {
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    new TextBlock
                    {
                        Text = $"{смыслы.Count} из {6}",
                        Opacity = 0.7,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(10, 0, 0, 0),
                        [DockPanel.DockProperty] = Dock.Right,
                    },
                    new Panel { [DockPanel.DockProperty] = Dock.Right, Children = { добавить } },
                    новое,
                },
            });
            тело.Children.Add(беда);

            // Set by Добавить so that the freshly built input gets focus back after adding.
            if (фокусВНовое) { фокусВНовое = false; новое.Focus(); }
        }

        // Одна строка — цвет, значок, название, «выше», «ниже» и «убрать»; под ними — подтверждение удаления.
        Control Строка(IReadOnlyList<Смысл> смыслы, int i)
        {
            var с = смыслы[i];

            // A null or unparseable colour string falls back to the default Color, which is fully
            // transparent.
            static Avalonia.Media.Color Из(string? цвет) => Avalonia.Media.Color.TryParse(цвет ?? string.Empty, out var к) ? к : default;

            var кисть = new SolidColorBrush(Из(с.Цвет));

            Button Кнопка(ViewModels.Значок значок, string подсказка, bool можно, int куда)
            {
                var кнопка = new Button
                {
                    Width = 30, Height = 30, Padding = new(0),
                    IsEnabled = можно,
                    [ToolTip.TipProperty] = подсказка,
                    Content = ЗначокТемы(значок, ""),
                };
                кнопка.Click += (_, _) =>
                {
                    // Swaps the meaning with its neighbour in a fresh id list; for ids [A,B,C],
                    // moving B with куда = -1 gives т = 1 and другой = 0, so the result is
                    // [B,A,C].
                    var идшники = модель.СписокСмыслов().Select(х => х.Ид).ToList();
                    var т = идшники.IndexOf(с.Ид);
                    var другой = т + куда;
                    // If the row is out of date (the meaning is gone or would move past an end),
                    // the click does nothing.
                    if (т < 0 || другой < 0 || другой >= идшники.Count) return;
                    (идшники[т], идшники[другой]) = (идшники[другой], идшники[т]);
                    Сообщить(модель.ПравитьСмыслы("порядок смыслов",
                        сл => сл.Переставить(идшники), с.Ид, Нынешний(с.Ид)?.Название ?? с.Название));
                    Запросить();
                };
                return кнопка;
            }

            // Цвет и значок меняются по кругу: каждый щелчок — следующий из палитры.
            var кнопкаЦвета = new Button
            {
                Width = 26, Height = 26, Padding = new(0), CornerRadius = new(13),
                Background = кисть, BorderThickness = new(0),
                [ToolTip.TipProperty] = "Другой цвет",
            };
            кнопкаЦвета.Click += (_, _) =>
            {
                // If the meaning no longer exists, the click is ignored.
                var сейчас = Нынешний(с.Ид);
                if (сейчас == null) return;
                var к = СлужбаСмыслов.Палитра;
                // Moves to the next palette entry and wraps round; a colour not in the palette
                // gives IndexOf −1, so it becomes the first entry. With eight entries, index 7
                // goes to (7 + 1) % 8 = 0.
                var новый = к[(к.ToList().IndexOf(сейчас.Цвет ?? string.Empty) + 1) % к.Count];
                Сообщить(модель.ПравитьСмыслы("цвет смысла",
                    сл => сл.Изменить(с.Ид, сейчас.Название, новый, сейчас.Значок), с.Ид, сейчас.Название));
                Запросить();
            };
            var кнопкаЗначка = new Button
            {
                Width = 34, Height = 30, Padding = new(0),
                [ToolTip.TipProperty] = "Другой значок",
                Content = new Значок { Размер = 16, Что = ГлубинаЗначки.Смысла(с.Значок), Кисть = кисть },
            };
            кнопкаЗначка.Click += (_, _) =>
            {
                var сейчас = Нынешний(с.Ид);
                if (сейчас == null) return;
                var к = ГлубинаЗначки.ДляСмыслов;
                // Same wrap-round stepping as the colour, over the icon list; an unknown or null
                // icon starts again at the first one.
                var новый = к[(к.ToList().IndexOf(сейчас.Значок ?? string.Empty) + 1) % к.Count];
                Сообщить(модель.ПравитьСмыслы("значок смысла",
                    сл => сл.Изменить(с.Ид, сейчас.Название, сейчас.Цвет, новый), с.Ид, сейчас.Название));
                Запросить();
            };

            var имя = new TextBox { Text = с.Название, MaxLength = 80, VerticalAlignment = VerticalAlignment.Center };

            // On focus loss the name is saved without a rebuild.
            void Имя(object? _, FocusChangedEventArgs _2) => ИмяТронули(false);
            void ИмяТронули(bool пересобрать)
            {
                // Ignores focus loss raised while the panel is being cleared and rebuilt;
                // otherwise the rebuild itself would trigger a save.
                if (собирается) return;
                var сейчас = Нынешний(с.Ид);
                if (сейчас == null) return;
                var новоеИмя = имя.Text?.Trim() ?? string.Empty;
                // A name that is unchanged after trimming causes no edit, so tabbing through a
                // field does nothing.
                if (новоеИмя == сейчас.Название) return;
                Сообщить(модель.ПравитьСмыслы("имя смысла",
                    сл => сл.Изменить(с.Ид, новоеИмя, сейчас.Цвет, сейчас.Значок), с.Ид, сейчас.Название));
                // Список пересобирается по Enter или когда правка не прошла; иначе поле остаётся под пальцами.
                if (пересобрать || беда.IsVisible) Запросить();
            }
            имя.LostFocus += Имя;
            имя.KeyDown += (_, к) =>
            {
                if (к.Key != Key.Enter) return;
                ИмяТронули(true);
                к.Handled = true;
            };

            // The up button is disabled on the first row and the down button on the last; куда is
            // the step added to the row's index.
            var вверх = Кнопка(new("chevron-up", "Выше", "▴"), "Ниже по ступеням — выше в списке", можно: i > 0, -1);
            var вниз = Кнопка(new("chevron-down", "Ниже", "▾"), "Выше по ступеням — ниже в списке", можно: i < смыслы.Count - 1, 1);

            var удалить = new Button
            {
                Width = 30, Height = 30, Padding = new(0),
                [ToolTip.TipProperty] = "Убрать смысл",
                Content = ЗначокТемы(Действия.Удаление, "Минус"),
            };
            // A second click on the same row's remove button cancels the pending removal; a click
            // on another row moves the confirmation to that row.
            удалить.Click += (_, _) => { убрать = убрать == с.Ид ? null : с.Ид; Запросить(); };

            // The six column widths match the indices passed to Ячейка below; the second row holds
            // the removal confirmation.
            var строка = new Grid
            {
                ColumnDefinitions = new("32,40,*,34,34,34"),
                RowDefinitions = new("Auto,Auto"),
            };
            void Ячейка(Control контрол, int столбец)
            {
                Grid.SetColumn(контрол, столбец);
                контрол.Margin = new Thickness(0, 0, 4, 0);
                строка.Children.Add(контрол);
            }

            Ячейка(кнопкаЦвета, 0);
            Ячейка(кнопкаЗначка, 1);
            Ячейка(имя, 2);
            Ячейка(вверх, 3);
            Ячейка(вниз, 4);
            Ячейка(удалить, 5);

            if (убрать == с.Ид)
            {
                // The number of decisions carrying this meaning picks which warning text is shown.
                var решений = модель.РешенийСо(с.Ид);
                var подтвердить = new Button { Content = "Убрать", Margin = new(8, 0, 6, 0), Padding = new(10, 2) };
                var не = new Button { Content = "Нет", Padding = new(10, 2) };
                подтвердить.Click += (_, _) =>
                {
                    // The pending removal is cleared before the edit, so the rebuild shows no
                    // confirmation whether the removal succeeds or fails.
                    убрать = null;
                    var имяСмысла = Нынешний(с.Ид)?.Название ?? с.Название;
                    Сообщить(модель.ПравитьСмыслы("удаление смысла", сл => сл.Удалить(с.Ид), с.Ид, имяСмысла));
                    Запросить();
                };
                не.Click += (_, _) => { убрать = null; Запросить(); };
                var блок = new WrapPanel
                {
                    Margin = new(72, 4, 0, 6),
                    Children =
                    {
                        new TextBlock
                        {
                            Text = решений > 0
                                ? $"Убрать «{с.Название}»? Решений с этим смыслом: {решений} — статьи, счета и строки записей с ним станут неразнесёнными."
                                : $"Убрать «{с.Название}»? Ни статьи, ни счета, ни строки записей его не носят.",
                            TextWrapping = TextWrapping.Wrap,
                            Foreground = Brushes.Firebrick,
                            MaxWidth = 330,
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                        подтвердить, не,
                    },
                };
                Grid.SetRow(блок, 1);
                // The confirmation sits in the grid's second row and spans all six columns, under
                // the controls.
                Grid.SetColumnSpan(блок, 6);
                строка.Children.Add(блок);
            }

            return строка;
        }

        void Добавить()
        {
            var имя = новое?.Text?.Trim() ?? string.Empty;
            var цвет = модель.СвободныйЦвет();
            // The icon is chosen by the current count; with three meanings and eight icons, the
            // new one gets icon index 3 % 8 = 3.
            var значок = ГлубинаЗначки.ДляСмыслов[модель.СписокСмыслов().Count % ГлубинаЗначки.ДляСмыслов.Count];
            Сообщить(модель.ПравитьСмыслы("новый смысл", с => с.Создать(имя, цвет, значок), null, имя));
            // The input is cleared only when the edit succeeded, so a rejected name stays in place
            // for correction; the rebuild then carries this text over through набрано.
            if (!беда.IsVisible) новое!.Text = string.Empty;
            фокусВНовое = true;
            Запросить();
        }

        тело = new StackPanel { Spacing = 6, Width = 520 };
        Собрать();

        var диалог = new FAContentDialog
        {
            Title = "Смыслы базы",
            Content = тело,
            CloseButtonText = "Готово",
            DefaultButton = FAContentDialogButton.Close,
        };
        if (удержание)
            диалог.Opened += (_, _) => новое!.Focus();
        if (над != null) await диалог.ShowAsync(над);
        else          await диалог.ShowAsync();
    }
}
