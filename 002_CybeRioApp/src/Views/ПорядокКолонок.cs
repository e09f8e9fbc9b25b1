/*
 * Builds and shows a modal dialog for reordering, hiding or showing and resizing the feed's
 * columns, and writes every change to the main model at the moment it is made. The list box shows
 * a local observable copy of the model's column order. The move and reset actions update both that
 * copy and the model, so the list stays in step without being re-read. The width buttons read the
 * current width from the model's layout, and the shrink-all button only invokes the optional
 * callback. Nothing is applied after the dialog closes, because every change has already been
 * written.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data.Настройки;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог, в котором задаются порядок, видимость и ширина колонок ленты — те же настройки,
/// что правит меню «Столбцы».
/// </summary>
public static class ПорядокКолонок
{
    /// <param name="ужатьДоЗаголовков">Сжимает текстовые колонки до ширины заголовков, чтобы на
    /// узком окне дотянуться до сумм; без него кнопка «Ужать всё» скрыта.</param>
    public static async Task Показать(Control якорь, ГлавнаяМодель модель, Action? ужатьДоЗаголовков = null)
    {
        // Without a top-level window there is nothing to show the dialog over, so the method
        // returns without doing anything.
        if (TopLevel.GetTopLevel(якорь) is not { } окно) return;

        // This is a one-time copy of the order and is not bound to the model, so every later
        // reorder or reset must update both this collection and the model.
        var строки = new System.Collections.ObjectModel.ObservableCollection<КолонкаЛенты>(
            модель.РаскладкаКолонок.Select(м => м.Колонка));

        var список = new ListBox
        {
            ItemsSource = строки,
            SelectedIndex = 0,
            Height = 210,
            ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<КолонкаЛенты?>((колонкаИлиПусто, _) =>
            {
                // The template can be asked to build a row for a null item, and an empty text
                // block covers that case.
                if (колонкаИлиПусто is not { } колонка) return new TextBlock();
                var подпись = new TextBlock
                {
                    Text = РаскладкаЛенты.Имя(колонка),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                var пояснение = ГлавнаяМодель.ПоясненияКолонки(колонка);

                var строка = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    VerticalAlignment = VerticalAlignment.Center,
                };

                // Only columns the model reports as switchable get a check box; the other rows get
                // a 26-point spacer so their captions line up with the checked rows.
                if (ГлавнаяМодель.ПереключаемаяКолонка(колонка))
                {
                    var галка = new CheckBox
                    {
                        IsChecked = модель.ВиднаКолонка(колонка),
                        Content = подпись,
                        VerticalAlignment = VerticalAlignment.Center,
                        MinHeight = 0,
                        Padding = new Avalonia.Thickness(6, 0, 0, 0),
                    };
                    // Hidden columns are dimmed to 0.45 opacity, which makes the state readable at
                    // a glance alongside the check box.
                    подпись.Opacity = модель.ВиднаКолонка(колонка) ? 1 : 0.45;
                    галка.IsCheckedChanged += (_, _) =>
                    {
                        // ПереключитьКолонку takes no target state, so it is called only when the
                        // wanted state differs from the model's current one, and a repeated change
                        // event cannot flip the column back.
                        var хочу = галка.IsChecked;
                        var есть = модель.ВиднаКолонка(колонка);
                        if (хочу == есть) return;
                        модель.ПереключитьКолонку(колонка);
                        подпись.Opacity = модель.ВиднаКолонка(колонка) ? 1 : 0.45;
                    };
                    строка.Children.Add(галка);
                }
                else
                {
                    // Выравним подпись с соседними строками, у которых перед ней галка.
                    строка.Children.Add(new Border { Width = 26 });
                    строка.Children.Add(подпись);
                }

                // A column with an empty explanation gets no trailing hint text.
                if (пояснение.Length > 0)
                    строка.Children.Add(new TextBlock
                    {
                        Text = "— " + пояснение,
                        FontSize = 11.5,
                        Opacity = 0.6,
                        VerticalAlignment = VerticalAlignment.Center,
                    });

                return строка;
            }),
        };

        var вверх = new Button { Content = "Выше", Width = 96 };
        var вниз = new Button { Content = "Ниже", Width = 96 };
        var уже = new Button { Content = "Уже", Width = 96 };
        var шире = new Button { Content = "Шире", Width = 96 };
        var ужать = new Button { Content = "Ужать всё", Width = 96 };
        var сброс = new Button { Content = "Как из коробки", MinWidth = 96 };
        ToolTip.SetTip(уже, "Выбранную колонку на 20 точек уже (не уже 60)");
        ToolTip.SetTip(шире, "Выбранную колонку на 20 точек шире");
        ToolTip.SetTip(ужать, "Текстовые колонки — до ширины заголовков: на узком экране так дотянуться до сумм. Суммы и остаток не трогаются");

        // Example: a width of 70 with a step of -20 gives Math.Max(60, 50) = 60, and further
        // clicks on «Уже» keep it at 60; widening has no upper limit.
        void ИзменитьШирину(double шаг)
        {
            if (список.SelectedItem is not КолонкаЛенты колонка) return;
            // If the column is missing from the model's layout, its default width is used as the
            // starting point.
            var текущая = модель.РаскладкаКолонок.FirstOrDefault(м => м.Колонка == колонка)?.Ширина
                ?? РаскладкаЛенты.ШиринаИзКоробки(колонка);
            // A width of zero or less is left as it is and cannot be changed with these buttons.
            if (текущая <= 0) return;
            модель.ЗадатьШиринуКолонки(колонка, Math.Max(60, текущая + шаг), сразу: true);
        }
        уже.Click += (_, _) => ИзменитьШирину(-20);
        шире.Click += (_, _) => ИзменитьШирину(+20);
        ужать.Click += (_, _) => ужатьДоЗаголовков?.Invoke();
        // Without a callback the «Ужать всё» button would do nothing, so it is hidden.
        ужать.IsVisible = ужатьДоЗаголовков != null;

        // Example with five rows: moving up from index 0 gives -1 and moving down from index 4
        // gives 5, and both are ignored; moving down from index 2 goes to index 3. The selection
        // follows the moved column, so repeated clicks keep moving the same one.
        void Подвинуть(bool наверх)
        {
            if (список.SelectedItem is not КолонкаЛенты колонка) return;
            var было = строки.IndexOf(колонка);
            var стало = было + (наверх ? -1 : 1);
            if (стало < 0 || стало >= строки.Count) return;
            строки.Move(было, стало);
            список.SelectedIndex = стало;
            модель.ПодвинутьКолонку(колонка, наверх);
        }
        вверх.Click += (_, _) => Подвинуть(true);
        вниз.Click += (_, _) => Подвинуть(false);

        // After the model resets its layout, the local copy no longer matches it, so the copy is
        // refilled from the model and the selection returns to the first row.
        сброс.Click += (_, _) =>
        {
            модель.СброситьРаскладкуКолонок();
            строки.Clear();
            foreach (var м in модель.РаскладкаКолонок) строки.Add(м.Колонка);
            список.SelectedIndex = 0;
        };

        var диалог = new FAContentDialog
        {
            Title = "Порядок и ширина колонок",
            Content = new StackPanel
            {
                Spacing = 10,
                MinWidth = 420,
                Children =
                {
                    new TextBlock
                    {
                        Text = "Колонки идут слева направо в этом порядке. Первой всегда дата — лента живёт по дням; остальное вольно, включая «Расход», «Доход» и «Остаток». Галка слева говорит, показана ли колонка, — это та же галка, что в меню «Столбцы». Ширину тяните за границу в шапке ленты или меняйте кнопками «Уже» и «Шире»; «Ужать всё» сожмёт текстовые колонки до заголовков, чтобы на узком экране дотянуться до сумм. «Как из коробки» вернёт и порядок, и ширины к обычным.",
                        TextWrapping = TextWrapping.Wrap,
                        Opacity = 0.8,
                        FontSize = 12.5,
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            список,
                            new StackPanel
                            {
                                Spacing = 8,
                                Margin = new Avalonia.Thickness(12, 0, 0, 0),
                                Children =
                                {
                                    вверх, вниз,
                                    new Border { Height = 6 },
                                    уже, шире, ужать,
                                    new Border { Height = 6 },
                                    сброс,
                                },
                                [Grid.ColumnProperty] = 1,
                            },
                        },
                    },
                },
            },
            CloseButtonText = "Готово",
        };

        // Waits until the dialog is closed with «Готово»; all edits were already written to the
        // model while the dialog was open.
        await диалог.ShowAsync(окно);
    }
}
