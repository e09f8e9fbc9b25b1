/*
 * Handles the mileage part of the garage section. A row's remove button asks for confirmation,
 * deletes the record through a short-lived database context and reloads the model. The mileage
 * dialog helper holds its controls and data in fields that must be filled before its handlers
 * fire. On every date or text change it shows the neighbouring readings and the computed distance.
 * On save it checks the number and writes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделГаража : UserControl
{
    // Панель элементов: строки идут в ряд с переносом.
    private static readonly FuncTemplate<Panel?> ПанельРяда =
        new(() => new WrapPanel { Orientation = Orientation.Horizontal });

    /// <summary>
    /// The row comes from the button's Tag, and the handler does nothing without both the row and a
    /// model.
    /// </summary>
    private async void УбратьПробег(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if ((о as Button)?.Tag is not СтрокаПробега строка || Модель is not { } модель)
        {
            return;
        }

        // A declined confirmation leaves the history untouched.
        if (!await РазделСроков.Спросить("Убрать запись пробега?", $"{строка.Км} на {строка.Дата} уйдёт из истории.", "Убрать"))
        {
            return;
        }

        // The context is disposed before the reload, so the model never reads through it.
        using (КонтекстБазы контекст = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаГаража(контекст).УдалитьПробег(строка.Ид);

            if (!итог.Удалось)
            {
                // On failure the result is shown and the reload is skipped.
                await РазделСроков.Сказать("", итог);
                return;
            }
        }

        модель.Перечитать(null);
    }

    // Окно записи пробега: подсказка о соседних показаниях и проверка введённого числа.
    private sealed class ОкноПробега
    {
        public CalendarDatePicker дата = null!;
        public List<(DateOnly День, long Км)> пробег = [];
        public TextBlock прошлое = null!;
        public TextBox км = null!;
        public TextBlock проехали = null!;
        public ГаражМодель модель = null!;
        public Guid машина;
        public TextBlock беда = null!;

        public void Обновить()
        {
            // With no date picked, today is used. Save uses the same rule, so the hint and the
            // stored record agree.
            DateOnly день = DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today);
            (DateOnly День, long Км) до = пробег.LastOrDefault(п => п.День < день);
            (DateOnly День, long Км) после = пробег.FirstOrDefault(п => п.День > день);
            (DateOnly День, long Км) тот = пробег.FirstOrDefault(п => п.День == день);

            // A default tuple means no match, so a default day means there is no neighbouring
            // reading. The nearest earlier or later reading is picked only if the list is ordered
            // by date ascending.
            ПодсказкаПоказания.Отсчёт? прежний = до.День == default
                ? null
                : new ПодсказкаПоказания.Отсчёт(до.Км, до.День);
            ПодсказкаПоказания.Отсчёт? следующий = после.День == default
                ? null
                : new ПодсказкаПоказания.Отсчёт(после.Км, после.День);

            // An existing reading on the same day is mentioned, because saving replaces it.
            прошлое.Text = ПодсказкаПоказания.Прошлое(прежний, 0, "км", true, true)
                + (тот.День == default ? string.Empty : " · на эту дату записано " + СлужбаСроков.Км(тот.Км) + " — поправится");

            ПодсказкаПоказания.Итог? итог = ПодсказкаПоказания.Расход(км.Text, прежний, следующий, false, 0, "км", true);
            проехали.IsVisible = итог.HasValue;
            проехали.Text = итог?.Текст ?? string.Empty;

            // A flagged result is shown in red at full opacity. Otherwise the inherited colour is
            // restored and the line is dimmed.
            if (итог is { Беда: true })
            {
                проехали.Foreground = Brushes.Firebrick;
                проехали.Opacity = 1;
                return;
            }

            проехали.ClearValue(TextBlock.ForegroundProperty);
            проехали.Opacity = 0.8;
        }

        public void ПриВводе(object? о, TextChangedEventArgs е) => Обновить();

        public void ПриСменеДаты(object? о, SelectionChangedEventArgs е) => Обновить();

        public void ПриОткрытии(FAContentDialog о, EventArgs е) => км.Focus();

        public void ПриЗаписи(FAContentDialog о, FAContentDialogButtonClickEventArgs событие)
        {
            // The deferral keeps the dialog waiting until the check and write finish, and Complete
            // releases it.
            var отсрочка = событие.GetDeferral();
            string? ошибка = null;
            // Whitespace is stripped, so "123 456" parses as 123456.
            string цифры = new((км.Text ?? string.Empty).Where(з => !char.IsWhiteSpace(з)).ToArray());

            if (!long.TryParse(цифры, out long значение))
            {
                // Empty input and non-numeric input get different messages.
                ошибка = цифры.Length == 0 ? "Впишите пробег — число с одометра." : "«" + км.Text + "» — не число.";
            }
            else
            {
                using КонтекстБазы контекст = модель.СоздатьКонтекст();
                ИтогЗаписи итог = new СлужбаГаража(контекст).ЗаписатьПробег(
                    машина, DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today), значение, null);

                if (!итог.Удалось)
                {
                    ошибка = string.Join(" ", итог.Возражения.Select(в => в.Текст));
                }
            }

            беда.Text = ошибка ?? string.Empty;
            беда.IsVisible = ошибка != null;
            // Cancelling keeps the dialog open with the error visible.
            событие.Cancel = ошибка != null;
            отсрочка.Complete();
        }
    }
}
