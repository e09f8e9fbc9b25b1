/*
 * Handles three actions in the pet section: opening a pet's document, creating a whole litter, and
 * recording a weight for a chosen date. Each one first reads what it needs through a short-lived
 * context from the view model and closes it, then shows a dialog. Writes go through the pet
 * services. After a confirmed dialog the model is reloaded so the list shows the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделПитомцев : UserControl
{
    // Документ открывается и сохраняется так же, как квитанция или чек.
    private async void Документ_Click(object? о, RoutedEventArgs а)
    {
        // The clicked control carries the document in its Tag. A sender that is not a control, a
        // tag of another type, or no model makes the click do nothing.
        if (о is not Control документ || документ.Tag is not ДокументПитомца д
            || Модель is not { } модель)
            return;
        byte[] байты;
        // The context is disposed before the await, so it is not held open while the file dialog
        // waits for the user.
        using (var контекст = модель.СоздатьКонтекст())
            байты = new СлужбаВложений(контекст).Прочитать(д.Ид);
        await ВыборФайловВложения.Показать(this, д.ИмяФайла, байты,
            "Документ", "документа");
    }

    // Добавить сразу помёт: мать и отец из своих или чужой производитель,
    // вид, дата рождения, сколько малышей и название.
    private async Task НовыйПомёт()
    {
        if (Модель is not { } модель) return;
        List<(Guid Ид, string Название, string Вид, ПолПитомца Пол)> взрослые;
        // Only own, living, single-animal cards are offered as parents, in their list order.
        // Properties are projected to an anonymous type inside the query, and tuples are built
        // only after ToList.
        using (var контекст = модель.СоздатьКонтекст())
        {
            // Помёты в список матерей и отцов не попадают.
            взрослые = контекст.Питомцы
                .Where(п => п.Роль == РольПитомца.Свой && п.Выбытие == ВыбытиеПитомца.Жив
                            && п.Количество == 1)
                .OrderBy(п => п.Порядок)
                .Select(п => new { п.Ид, п.Название, п.Вид, п.Пол })
                .ToList()
                .Select(п => (п.Ид, п.Название, п.Вид, п.Пол))
                .ToList();
        }
        // Only males are kept out of the mothers and only females out of the fathers, so a pet of
        // any other sex appears in both lists.
        var матери = взрослые.Where(с => с.Пол != ПолПитомца.Кобель).ToList();
        var отцы = взрослые.Where(с => с.Пол != ПолПитомца.Сука).ToList();

        var форма = new Форма();
        // Entry 0 is the placeholder, so list index i maps to матери[i - 1]. For example, with two
        // mothers, index 2 picks матери[1]. When any mothers exist, the first one is preselected.
        var мать = форма.Выбор("Мать", new List<string> { "не из своих" }
                .Concat(матери.Select(м => м.Название)).ToList(),
            матери.Count > 0 ? 1 : 0);
        var отец = форма.Выбор("Отец", new List<string> { "чужой производитель" }
            .Concat(отцы.Select(м => м.Название)).ToList(), 0);
        var чужой = форма.Текст("Чужой — кто", подсказка: "кличка и чей");
        var вид = форма.Выбор("Кто", new List<string> { "щенки", "котята", "другие малыши" }, 0);
        var дата = форма.Дата("Родились", DateTime.Today);
        var сколько = форма.Число("Сколько", подсказка: "5");
        var название = форма.Текст("Название",
            подсказка: "из коробки — «Помёт Найды, 10.2026»");
        форма.Пояснение("Щенки и котята заведутся маленькими карточками " +
                        "(«Щенок 1»…) — имена, пол и окрас правятся потом. " +
                        "Помёт ещё не родился — поставьте ожидаемую дату.");
        // Runs on each mother change and once now, so the preselected mother already sets the
        // kind.
        мать.SelectionChanged += (_, _) => ПересчитатьВидыПомёта();
        ПересчитатьВидыПомёта();
        Guid? записан = null;
        if (await форма.Показать("Новый помёт", "Завести", Снимок))
            модель.Перечитать(записан);

        // Кто — по виду выбранной матери: собака → щенки, кошка → котята.
        void ПересчитатьВидыПомёта()
        {
            // With the placeholder chosen, the kind stays as the user set it. Otherwise the
            // mother's kind code maps собака to 0, кошка to 1 and anything else to 2.
            if (мать.SelectedIndex > 0)
                вид.SelectedIndex = ВидыПитомцев.Найти(матери[мать.SelectedIndex - 1].Вид).Код switch
                    { "собака" => 0, "кошка" => 1, _ => 2 };
        }

        // Запись помёта из формы; пустое название — «Помёт Найда, 10.2026».
        string? Снимок()
        {
            // A count that does not parse returns a message instead of saving anything.
            if (!int.TryParse(сколько.Text?.Trim(), out var малышей))
                return "Сколько — числом: «5».";
            var день = DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today);
            // The default tuple has a null Название, and that null stands for "no own mother"
            // below. For example, with no mother and an empty name, the name becomes "Помёт, "
            // plus month and year.
            var м = мать.SelectedIndex > 0 ? матери[мать.SelectedIndex - 1] : default;
            var имя = string.IsNullOrWhiteSpace(название.Text)
                ? $"Помёт{(м.Название is null ? string.Empty : " " + м.Название)}, {день:MM.yyyy}" : название.Text;
            using var контекст = модель.СоздатьКонтекст();
            // Index 2 of the kind list passes a null kind. The mother and father ids are passed
            // only when an own animal is chosen. The outside-sire text is always passed.
            return Беда(new СлужбаЗанятийПитомцев(контекст).НовыйПомёт(имя,
                вид.SelectedIndex switch { 0 => "собака", 1 => "кошка", _ => null }, день,
                м.Название is null ? null : м.Ид, отец.SelectedIndex > 0 ? отцы[отец.SelectedIndex - 1].Ид : null,
                чужой.Text, малышей));
        }
    }

    // Вес на выбранную дату: окно подстраивается под то, в граммах ведётся
    // вид питомца или в килограммах.
    private async Task ВесЗаднимЧислом(Guid питомец, string имя)
    {
        if (Модель is not { } модель) return;
        bool вГраммах;
        string указания;
        using (var контекст = модель.СоздатьКонтекст())
        {
            // First throws if no card has this id.
            var карточка = контекст.Питомцы.First(п => п.Ид == питомец);
            вГраммах = ВидыПитомцев.Найти(карточка.Вид).ВГраммах;
            // The latest weight up to today, if any, fills the hint about the last weighing.
            var до = new СлужбаПитомцев(контекст)
                .ПоследнийВес(питомец, DateOnly.FromDateTime(DateTime.Today));
            указания = до == null
                ? "Вес ещё не вписывали."
                : $"Прошлый раз — {СлужбаПитомцев.ВесСловами(до.Граммы, вГраммах)} на {до.Дата:dd.MM.yyyy}.";
        }

        var дата = new CalendarDatePicker { SelectedDate = DateTime.Today, Width = 170 };
        // The placeholder shows grams-style input only for kinds kept in grams.
        var вес = new TextBox
        {
            Width = 170,
            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Right,
            PlaceholderText = вГраммах ? "38 г или 1,2 кг" : "4,8"
        };
        var подсказка = new TextBlock
        {
            Text = указания, FontSize = 12,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        };
        // Binding to the resource rather than copying it lets the colour follow theme changes.
        подсказка.Bind(TextBlock.ForegroundProperty,
            подсказка.GetResourceObservable("ТекстТусклый"));
        // Stays hidden until a parse fails.
        var беда = new TextBlock
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Foreground = Avalonia.Media.Brushes.Firebrick,
            IsVisible = false, MaxWidth = 380
        };

        var диалог = new FAContentDialog
        {
            Title = $"Вес — {имя}",
            Content = new StackPanel
            {
                Spacing = 10, Width = 380,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 10,
                        Children =
                        {
                            new TextBlock { Text = "На дату", Width = 70,
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                            дата
                        }
                    },
                    подсказка,
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 10,
                        Children =
                        {
                            new TextBlock { Text = "Вес", Width = 70,
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                            вес
                        }
                    },
                    new TextBlock
                    {
                        Text = вГраммах
                            ? "Число без единицы — граммы (больше 50) или килограммы; можно и явно: «38 г», «1,2 кг»."
                            : "Килограммы с десятыми: «4,8». На ту же дату вес поправляется.",
                        FontSize = 11, Opacity = 0.7,
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap
                    },
                    беда
                }
            },
            PrimaryButtonText = "Записать", CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary
        };
        // Puts the cursor in the weight box as soon as the dialog opens.
        диалог.Opened += (_, _) => вес.Focus();
        // Ошибка разбора не закрывает окно.
        диалог.PrimaryButtonClick += (_, а) =>
        {
            // Parsing depends on the kind's unit. A failure leaves граммы null.
            long? граммы = СлужбаПитомцев.РазобратьВес(вес.Text ?? "", вГраммах, out var г) ? г : null;
            if (граммы == null)
            {
                беда.Text = "Вес не разобран: «38 г», «1,2 кг», «38» (граммы) или «4,8».";
                беда.IsVisible = true;
                // Cancelling the click keeps the dialog open, so the user can correct the text.
                а.Cancel = true;
                return;
            }
            // The write runs through Выполнить together with its status message, on a fresh
            // context.
            модель.Выполнить($"Записан вес «{имя}».",
                () => new СлужбаПитомцев(модель.СоздатьКонтекст()).ЗаписатьВес(питомец,
                    DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today), граммы.Value));
        };
        // A primary result comes only after a successful parse, so the reload happens only once a
        // weight was handed to Выполнить.
        var результат = await диалог.ShowAsync();
        if (результат == FAContentDialogResult.Primary)
            модель.Перечитать(null);
    }
}
