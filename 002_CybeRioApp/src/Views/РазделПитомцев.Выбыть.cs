/*
 * Handles three pet actions: retiring or returning a pet, booking it with a deposit, and recording
 * its sale. Each handler reads what it needs in one short-lived КонтекстБазы and closes it before
 * any dialog appears. It opens a new context only for the write, so no context stays open while
 * the user types. Service results come back as ИтогЗаписи: they are shown through
 * РазделСроков.Сказать, or turned into form error text by Беда. The list is refreshed only after a
 * successful write.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Мессенджер;

namespace CybeRio.App.Views;

public partial class РазделПитомцев : UserControl
{
    /// <summary>Выбывшего питомца возвращает, иначе спрашивает, как и с какого дня он выбыл.</summary>
    private async void Выбыть(object? отправитель, RoutedEventArgs _)
    {
        ПитомцыМодель? м = Модель;
        СтрокаПитомца? питомец = м?.Выбранная;
        if (м == null || питомец == null) return;
        // An already retired pet is returned at once, with no dialog and no confirmation.
        if (питомец.Выбыл)
        {
            using (КонтекстБазы контекст = м.СоздатьКонтекст())
            {
                ИтогЗаписи итог = new СлужбаПитомцев(контекст).Вернуть(питомец.Ид);
                if (!итог.Удалось)
                {
                    await РазделСроков.Сказать("", итог);
                    return;
                }
                м.Перечитать(null);
            }
            return;
        }
        // Both radio buttons share one GroupName, so only one stays checked; the first is checked
        // by default.
        RadioButton нетСНами = new() { Content = "Нет с нами", IsChecked = true, GroupName = "выбытие" };
        RadioButton отдали = new() { Content = "Отдали в добрые руки", GroupName = "выбытие" };
        CalendarDatePicker дата = new() { SelectedDate = DateTime.Today, Width = 170 };
        FAContentDialog окно = new()
        {
            Title = питомец.Название,
            Content = new StackPanel
            {
                Spacing = 10,
                Width = 400,
                Children =
                {
                    нетСНами,
                    отдали,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Children =
                        {
                            new TextBlock { Text = "С какого дня", Width = 100, VerticalAlignment = VerticalAlignment.Center },
                            дата,
                        },
                    },
                    new TextBlock
                    {
                        Text = "Карточка, вес, траты и история останутся — их видно с галкой «Показывать архив». Сроки уйдут в архив вместе с ним; вернуть — кнопкой «Вернуть».",
                        FontSize = 12,
                        Opacity = 0.8,
                        TextWrapping = TextWrapping.Wrap,
                    },
                },
            },
            PrimaryButtonText = "Записать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Cancelling returns before any context is opened.
        if (await окно.ShowAsync() != FAContentDialogResult.Primary) return;
        using (КонтекстБазы контекст = м.СоздатьКонтекст())
        {
            // Anything but the second option, including neither being checked, records Умер.
            ВыбытиеПитомца как = отдали.IsChecked == true ? ВыбытиеПитомца.Отдан : ВыбытиеПитомца.Умер;
            // If the picker was cleared, today's date is used.
            ИтогЗаписи итог = new СлужбаПитомцев(контекст).Выбыть(питомец.Ид, как, DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today));
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        м.Перечитать(null);
    }

    /// <summary>Бронь питомца: покупатель, телефон, задаток и, по галке, запись задатка доходом на выбранный счёт.</summary>
    private async void Забронировать(object? о, RoutedEventArgs _)
    {
        // Ид(о) must yield a Guid, otherwise nothing happens.
        if (Ид(о) is not Guid ид) return;
        ПитомцыМодель? м = Модель;
        СтрокаПитомца? выбранная = м?.Выбранная;
        if (м == null || выбранная == null) return;
        Питомец питомец;
        List<СчётДляБота> счета;
        int знаков;
        bool задатокЗаписан;
        // The pet, the accounts, the decimals and whether a deposit was already recorded are all
        // read before the form opens, in one context that is then closed.
        using (КонтекстБазы контекст = м.СоздатьКонтекст())
        {
            питомец = контекст.Питомцы.First(п => п.Ид == ид);
            счета = ПодборДляБота.ХодовыеСчета(контекст, 30);
            знаков = Знаков(контекст);
            задатокЗаписан = new СлужбаЗанятийПитомцев(контекст).ЗадатокЗаписан(ид);
        }
        Форма ф = new();
        // An already recorded deposit adds a note above the fields.
        if (задатокЗаписан)
            ф.Пояснение($"Задаток {Показать(питомец.Задаток, знаков)} уже записан доходом. Галку ниже ставьте, только если получили ещё.");
        TextBox кому = ф.Текст("За кем", питомец.Кому, "имя покупателя");
        TextBox телефон = ф.Текст("Телефон", питомец.Телефон, "по желанию");
        TextBox задаток = ф.Число("Задаток", Показать(питомец.Задаток, знаков), "10000");
        CalendarDatePicker дата = ф.Дата("Когда", DateTime.Today);
        // Checked by default only when at least one account exists and no deposit was recorded
        // yet.
        ToggleButton записать = ф.Галка("Задаток получен — записать доходом «Задатки»", счета.Count > 0 && !задатокЗаписан);
        ComboBox счёт = ф.Выбор("На счёт", счета.Select(с => с.Название).ToList(), 0);
        // The callback runs on confirm and returns error text or null; ПослеЗаписи runs only when
        // Показать returns true.
        if (await ф.Показать($"Бронь — {питомец.Название}", "Записать", () =>
            {
                // Сумма parses the field into сумма using знаков; a non-null result is returned
                // before any context is opened.
                string? беда = Сумма(задаток, знаков, out long сумма, true);
                if (беда != null) return беда;
                using КонтекстБазы контекст = м.СоздатьКонтекст();
                // An account is passed only when the box is ticked and accounts exist; Math.Max
                // turns a SelectedIndex of -1 into the first account.
                Guid? наСчёт = записать.IsChecked == true && счета.Count > 0 ? счета[Math.Max(0, счёт.SelectedIndex)].Ид : null;
                return Беда(new СлужбаЗанятийПитомцев(контекст).Бронь(ид, кому.Text ?? string.Empty, телефон.Text, сумма, День(дата), наСчёт));
            }))
            ПослеЗаписи(выбранная.Ид);
    }

    /// <summary>Продан: покупатель, телефон, цена и счёт, куда легла выручка.</summary>
    private async void Продан(object? о, RoutedEventArgs _)
    {
        // The selected row is bound as помёт, and ПослеЗаписи receives that row's Ид, not the
        // pet's ид.
        if (Ид(о) is not Guid ид || Модель is not { Выбранная: { } помёт } м) return;
        Питомец питомец;
        List<СчётДляБота> счета;
        int знаков;
        bool задатокЗаписан;
        using (КонтекстБазы контекст = м.СоздатьКонтекст())
        {
            питомец = контекст.Питомцы.First(п => п.Ид == ид);
            счета = ПодборДляБота.ХодовыеСчета(контекст, 30);
            знаков = Знаков(контекст);
            задатокЗаписан = new СлужбаЗанятийПитомцев(контекст).ЗадатокЗаписан(ид);
        }
        Форма ф = new();
        CalendarDatePicker дата = ф.Дата("Когда", DateTime.Today);
        TextBox кому = ф.Текст("Кому", питомец.Кому, "имя покупателя");
        TextBox телефон = ф.Текст("Телефон", питомец.Телефон, "по желанию");
        // The price starts empty, while the booking form prefills the deposit.
        TextBox цена = ф.Число("Цена", null, "30000");
        ComboBox счёт = ф.Выбор("На счёт", счета.Select(с => с.Название).ToList(), 0);
        if (await ф.Показать($"Продан — {питомец.Название}", "Записать", () =>
            {
                string? беда = Сумма(цена, знаков, out long сумма, true);
                if (беда != null) return беда;
                using КонтекстБазы контекст = м.СоздатьКонтекст();
                // A zero price passes no account.
                Guid? наСчёт = сумма > 0 && счета.Count > 0 ? счета[Math.Max(0, счёт.SelectedIndex)].Ид : null;
                // задатокЗаписан, read before the form opened, is passed on to Продан.
                return Беда(new СлужбаЗанятийПитомцев(контекст).Продан(ид, День(дата), кому.Text, телефон.Text, сумма, наСчёт, задатокЗаписан));
            }))
            ПослеЗаписи(помёт.Ид);
    }
}
