/*
 * Event handlers for the pets section, covering lessons and payments for a selected pupil, produce
 * and headcount for a farm group, donations, collections and a donor report, and the cubs of a
 * litter. Most handlers share one pattern. They read what the form needs from the view model's
 * Модель through a short-lived context, build a Форма, and write in a fresh context inside the
 * form's confirm callback. After a write they reload the model, usually keeping the selected item.
 * Most handlers stop at once when there is no model or no selected item. A callback that returns a
 * non-null hint string, for example from Сумма, skips the write.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Мессенджер;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел «Домашние питомцы».
///
/// Домашние звери — <b>занятия</b> с хозяином: занятия копятся долгом, а
/// <b>оплата</b> гасит долг или даёт абонемент вперёд (8 занятий за 12 000).
/// Занятие = договорённость: деньги от хозяина — «Оплата…».
///
/// Звери хозяйства — <b>продукция по рыночной цене</b> (яйца, молоко, мёд,
/// мясо): видно, окупается ли хозяйство и во сколько обходится десяток яиц.
/// Деньги от продажи — доходом в реестре. Группе — <b>поголовье</b>: прибыло
/// и убыло, количество поправится само.
///
/// Подопечные — пожертвования и сборы с проектом подопечного (папка
/// «Подопечные» — на всех сразу) и отчёт для жертвователей.
///
/// Детёныши выводка: добавить, оставить, освободить или отметить, что
/// малыша нет с нами.
/// </summary>
public partial class РазделПитомцев : UserControl
{
    /// <summary>Пожертвование подопечным: с кем — выбором, и «от кого».</summary>
    private async void Пожертвование(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // Without a view model there is nothing to read or write, so the click is ignored.
        if (Модель is not { } модель) return;
        List<(Guid? Ид, string Метка)> наКого;
        List<СчётДляБота> счета;
        int знаков;
        // Everything the form needs is read here, and the context is disposed before the dialog
        // opens; the callback creates its own context when the user confirms.
        using (var контекст = модель.СоздатьКонтекст())
        {
            наКого = НаКого(контекст);
            счета = ПодборДляБота.ХодовыеСчета(контекст, 30);
            знаков = Знаков(контекст);
        }
        // The account choice below is later indexed as счета[...], so an empty list would fail
        // there; the user is told to create an account instead.
        if (счета.Count == 0)
        {
            await РазделСроков.Сказать("Нет счетов",
                "Заведите счёт, на который приходят деньги, — в панели счетов реестра.");
            return;
        }
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        var сумма = форма.Число("Сумма", null, подсказка: "1000");
        var счёт = форма.Выбор("На счёт", счета.Select(с => с.Название).ToList());
        // FindIndex gives -1 when the selected item is not among the recipients, and Math.Max
        // turns that into 0, so the first entry is preselected.
        var на = форма.Выбор("На кого", наКого.Select(н => н.Метка).ToList(),
            Math.Max(0, наКого.FindIndex(н => н.Ид == модель.Выбранная?.Ид)));
        var от = форма.Текст("От кого", подсказка: "по желанию — в отчёте имена скрыты");
        форма.Пояснение("Ляжет доходом «Пожертвования» с проектом подопечного "
            + "(или папки «Подопечные» — на всех); от кого — в «Кому / От кого».");
        if (await форма.Показать("Пожертвование", "Записать", () =>
            {
                // Zero is refused here (разрешитьНоль false), unlike a lesson price; a non-null
                // hint from Сумма is shown in the form and nothing is written.
                var подсказка = Сумма(сумма, знаков, out var всего, разрешитьНоль: false);
                if (подсказка is not null) return подсказка;
                using var к = модель.СоздатьКонтекст();
                // SelectedIndex is -1 when nothing is chosen; clamping to 0 falls back to the
                // first account and the first recipient, which the early checks keep in range.
                return Беда(new СлужбаЗанятийПитомцев(к).Пожертвование(
                    День(дата), счета[Math.Max(0, счёт.SelectedIndex)].Ид, всего,
                    наКого[Math.Max(0, на.SelectedIndex)].Ид, от.Text));
            }))
            ПослеЗаписи();
    }

    /// <summary>Сбор на подопечного: сколько собрать и до какого дня;
    /// собранное — «собрано 18 400 из 25 000» с полоской.</summary>
    private async void Сбор(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Модель is not { } модель) return;
        List<(Guid? Ид, string Метка)> наКого;
        int знаков;
        using (var контекст = модель.СоздатьКонтекст())
        {
            наКого = НаКого(контекст);
            знаков = Знаков(контекст);
        }
        var форма = new Форма();
        // The recipient is preselected the same way as in Пожертвование, with -1 clamped to the
        // first entry.
        var на = форма.Выбор("На кого", наКого.Select(н => н.Метка).ToList(),
            Math.Max(0, наКого.FindIndex(н => н.Ид == модель.Выбранная?.Ид)));
        var сколько = форма.Число("Собрать", null, подсказка: "25000");
        var до = форма.Дата("До", null);
        форма.Пояснение("Собранное — пожертвования с проектом подопечного: "
            + "«собрано 18 400 из 25 000» с полоской. Пустая сумма или 0 — сбор снят.");
        if (await форма.Показать("Сбор", "Записать", () =>
        {
            using var контекст = модель.СоздатьКонтекст();
            // Blank or unparsable text is sent as a target of 0, which the form's own note
            // describes as removing the collection; no parse error is shown. An unset date is sent
            // as null.
            return Беда(new СлужбаЗанятийПитомцев(контекст).Сбор(
                наКого[Math.Max(0, на.SelectedIndex)].Ид,
                string.IsNullOrWhiteSpace(сколько.Text) || !CybeRio.Core.Деньги.Разобрать(сколько.Text, знаков, out var цель) ? 0 : цель,
                до.SelectedDate is { } д ? DateOnly.FromDateTime(д) : null));
        }))
            модель.Перечитать();
    }

    /// <summary>Отчёт для жертвователей за выбранный отрезок — с именами
    /// жертвователей или без них.</summary>
    private async void Отчёт(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Модель is not { } модель) return;
        // The dialog is given month ranges based on today; for the chosen range, the callback
        // builds the breakdown and turns it into text, with or without donor names.
        await ДиалогОтчёта.Показать(this, "Отчёт для жертвователей", "С именами жертвователей",
            "Отчёт для жертвователей", ДиалогОтчёта.Месяцы(DateOnly.FromDateTime(DateTime.Today)),
            (отрезок, сИменами) =>
            {
                using var контекст = модель.СоздатьКонтекст();
                var раскладка = new СлужбаЗанятийПитомцев(контекст).Отчёт(отрезок.С, отрезок.По);
                return СлужбаЗанятийПитомцев.ОтчётТекстом(раскладка, сИменами,
                    ПитомцыМодель.Рубли(контекст), отрезок.Заголовок);
            });
    }

    /// <summary>Ещё малыш в выводке.</summary>
    private async void ДобавитьДетёныша(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // A litter must be selected, because its Ид is where the new cub is attached.
        if (Модель is not { Выбранная: { } помёт } модель) return;
        int был;
        using (var контекст = модель.СоздатьКонтекст())
            был = new СлужбаЗанятийПитомцев(контекст).Детёныши(помёт.Ид).Count;
        var форма = new Форма();
        var имя = форма.Текст("Имя", $"Малыш {был + 1}");
        var пол = форма.Выбор("Пол", new[] { "не указан", "мальчик", "девочка" });
        if (await форма.Показать("Ещё малыш — " + помёт.Название, "Добавить", () =>
        {
            using var контекст = модель.СоздатьКонтекст();
            // The list position is cast straight to ПолПитомца, so the order "не указан",
            // "мальчик", "девочка" must match the enum's numeric values; -1 becomes 0.
            var пол1 = (ПолПитомца)Math.Max(0, пол.SelectedIndex);
            return Беда(new СлужбаЗанятийПитомцев(контекст).Детёныш(помёт.Ид,
                new ДанныеПитомца(имя.Text ?? string.Empty, Пол: пол1)));
        }))
            модель.Перечитать(помёт.Ид);
    }

    /// <summary>Двойной щелчок по малышу — открыть карточку.</summary>
    private void ДетёнышДвойнойЩелчок(object? о, TappedEventArgs а)
    {
        // The task is discarded so that the synchronous event handler can start the card and
        // return.
        if (Ид(о) is { } ид) _ = КарточкаДетёныша(ид);
    }

    /// <summary>
    /// Does the same thing as the double-click, opening the card for the cub whose Ид the sender
    /// carries.
    /// </summary>
    private void ИзменитьДетёныша(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Ид(о) is { } ид) _ = КарточкаДетёныша(ид);
    }

    private async Task КарточкаДетёныша(Guid ид)
    {
        // The litter Ид is captured before the await, so the reload after the card closes returns
        // to the litter that was selected when it opened.
        var помёт = Модель?.Выбранная?.Ид;
        await Карточка(ид);
        Модель?.Перечитать(помёт); // возраст, пол и кличка могли замениться
    }

    /// <summary>Детёныша — оставить.</summary>
    private void Оставить(object? о, Avalonia.Interactivity.RoutedEventArgs а) =>
        ДетёнышСразу(о, (с, ид) => с.Оставить(ид));

    /// <summary>Детёныша — освободить.</summary>
    private void Освободить(object? о, Avalonia.Interactivity.RoutedEventArgs а) =>
        ДетёнышСразу(о, (с, ид) => с.Освободить(ид));

    /// <summary>Малыша нет с нами: выбыл сегодня, выводок пересчитывается.</summary>
    private void ДетёнышНетСНами(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // Both the cub's Ид from the sender and a selected litter are required; either one missing
        // means nothing happens.
        if (Ид(о) is not { } ид || Модель is not { Выбранная: { } помёт } модель) return;
        using (var контекст = модель.СоздатьКонтекст())
        {
            // The cub is marked as gone first, and the litter is recounted afterwards in the same
            // context, so the recount can include today's departure.
            new СлужбаПитомцев(контекст).Выбыть(ид, ВыбытиеПитомца.НетСНами, DateOnly.FromDateTime(DateTime.Today));
            new СлужбаЗанятийПитомцев(контекст).ПересчитатьПомёт(помёт.Ид);
        }
        модель.Перечитать(помёт.Ид);
    }

    /// <summary>Общая начинка двух кнопок «Оставить» и «Освободить».</summary>
    private void ДетёнышСразу(object? о, Func<СлужбаЗанятийПитомцев, Guid, ИтогЗаписи> что)
    {
        // Acts immediately, with no form or confirmation; the service call gets a new context, and
        // the selected litter is reloaded afterwards.
        if (Ид(о) is not { } ид || Модель is not { Выбранная: { } помёт } модель) return;
        using (var контекст = модель.СоздатьКонтекст())
            что(new СлужбаЗанятийПитомцев(контекст), ид);
        модель.Перечитать(помёт.Ид);
    }

    /// <summary>Занятие: когда, что было (подсказки — прежние занятия) и цена.</summary>
    private async void Занятие(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // The selected item is treated as the pupil whose lesson is recorded.
        if (Модель is not { Выбранная: { } ученик } модель) return;
        long? цена;
        List<string> прежние;
        int знаков;
        using (var контекст = модель.СоздатьКонтекст())
        {
            // Casting to long? makes FirstOrDefault return null, not 0, when no row matches, so
            // the price field then starts empty.
            цена = контекст.Питомцы.Where(п => п.Ид == ученик.Ид).Select(п => (long?)п.ЦенаЗанятия).FirstOrDefault();
            // Past lessons are ordered newest first, so the latest one becomes the default text
            // and leads the suggestions, ahead of the fixed examples.
            прежние = контекст.ЗанятияПитомцев.Where(з => з.ПитомецИд == ученик.Ид)
                .OrderByDescending(з => з.Дата).Select(з => з.Что).ToList();
            знаков = Знаков(контекст);
        }
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        var что = форма.Подсказки("Что было",
            прежние.Concat(new[] { "ОКД", "Послушание", "Стрижка", "Сутки передержки", "Консультация" }),
            прежние.FirstOrDefault(), "ОКД, стрижка");
        // The price field is prefilled with the pet's lesson price, formatted with the currency's
        // number of decimal places.
        var сумма = форма.Число("Цена", Показать(цена, знаков), подсказка: "1500");
        форма.Пояснение("Занятие — договорённость: деньги от хозяина — «Оплата…». "
            + "Кто не заплатил — цены занятий минус оплаты.");
        if (await форма.Показать($"Занятие — {ученик.Название}", "Записать", () =>
        {
            // Zero is allowed, so a free lesson can be recorded; it still counts in the list.
            var подсказка = Сумма(сумма, знаков, out var копейки, разрешитьНоль: true);
            if (подсказка is not null) return подсказка;
            using var контекст = модель.СоздатьКонтекст();
            return Беда(new СлужбаЗанятийПитомцев(контекст).Занятие(
                ученик.Ид, День(дата), что.Text ?? string.Empty, копейки));
        }))
            модель.Перечитать(ученик.Ид);
    }

    /// <summary>Оплата: сколько и на какой счёт; сумма заранее — долг или
    /// цена занятия.</summary>
    private async void Оплата(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Модель is not { Выбранная: { } ученик } модель) return;
        РасчётУченика расчёт;
        List<СчётДляБота> счета;
        int знаков;
        using (var контекст = модель.СоздатьКонтекст())
        {
            // The calculation supplies the current debt and the lesson price, which are used to
            // prefill the amount and to choose the note text.
            расчёт = new СлужбаЗанятийПитомцев(контекст).Расчёт(ученик.Ид);
            счета = ПодборДляБота.ХодовыеСчета(контекст, 30);
            знаков = Знаков(контекст);
        }
        // Guards the later индекс into счета, as in Пожертвование.
        if (счета.Count == 0)
        {
            await РазделСроков.Сказать("Нет счетов",
                "Заведите счёт, на который приходят деньги, — в панели счетов реестра.");
            return;
        }
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        // The prefill is the debt if it is positive, otherwise the lesson price if that is
        // positive, otherwise empty. For example, debt 3000 gives 3000; debt 0 with price 1500
        // gives 1500.
        var сумма = форма.Число("Сумма", Показать(расчёт.Долг > 0 ? расчёт.Долг
            : расчёт.ЦенаЗанятия > 0 ? расчёт.ЦенаЗанятия : (long?)null, знаков), подсказка: "1500");
        var счёт = форма.Выбор("На счёт", счета.Select(с => с.Название).ToList());
        // When there is a debt, the note also shows how much is unpaid; otherwise it only explains
        // prepaid passes.
        форма.Пояснение(расчёт.Долг > 0
            ? "Сейчас не заплачено " + Показать(расчёт.Долг, знаков) + ". "
                + "Абонемент — та же оплата вперёд: «8 занятий за 12 000»."
            : "Абонемент — та же оплата вперёд: «8 занятий за 12 000»; программа "
                + "покажет, сколько занятий осталось.");
        if (await форма.Показать($"Оплата — {ученик.Название}", "Записать", () =>
        {
            var подсказка = Сумма(сумма, знаков, out var копейки, разрешитьНоль: false);
            if (подсказка is not null) return подсказка;
            using var контекст = модель.СоздатьКонтекст();
            return Беда(new СлужбаЗанятийПитомцев(контекст).Оплата(
                ученик.Ид, День(дата), счета[Math.Max(0, счёт.SelectedIndex)].Ид, копейки));
        }))
            ПослеЗаписи(ученик.Ид);
    }

    /// <summary>
    /// Removes a lesson named by the sender's Ид only after the user confirms, then reloads without
    /// an Ид.
    /// </summary>
    private async void УбратьЗанятие(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель) return;
        if (!await РазделСроков.Спросить("Убрать занятие?",
            "Занятие уйдёт из списка и из расчёта с хозяином.", "Убрать"))
            return;
        using (var контекст = модель.СоздатьКонтекст())
            new СлужбаЗанятийПитомцев(контекст).УдалитьЗанятие(ид);
        модель.Перечитать();
    }

    private async void Продукция(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // A group must be selected; its species decides the default product and unit.
        if (Модель is not { Выбранная: { } группа } модель) return;
        IReadOnlyList<(string Что, string Мера, long ЦенаЗаВес)> прежние;
        string вид;
        int знаков;
        using (var контекст = модель.СоздатьКонтекст())
        {
            прежние = new СлужбаЗанятийПитомцев(контекст).ПрежняяПродукция(группа.Ид);
            вид = контекст.Питомцы.Where(п => п.Ид == группа.Ид).Select(п => п.Вид).FirstOrDefault()!;
            знаков = Знаков(контекст);
        }
        // The species code picks a default product and unit, and anything unmatched falls back to
        // eggs counted in pieces. For example, "пчёлы" gives Мёд in kg, and "корова" gives Молоко
        // in litres.
        var (оПриросте, мераВеса) = ВидыПитомцев.Найти(вид).Код switch
        {
            "корова" or "коза" or "овцы" => ("Молоко", "л"),
            "пчёлы"                      => ("Мёд", "кг"),
            "свинья" or "нутрии" or "олени" or "кролики" or "бык" => ("Мясо", "кг"),
            "рыба-пруд"                  => ("Рыба", "кг"),
            "раки"                       => ("Раки", "кг"),
            "креветки-ферма"             => ("Креветки", "кг"),
            _                            => ("Яйца", "шт"),
        };
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        // The suggestions list earlier products first, then the default for this species, then the
        // common products.
        var что = форма.Подсказки("Что",
            прежние.Select(п => п.Что).Concat(new[] { оПриросте, "Яйца", "Молоко", "Мёд", "Мясо", "Шерсть" }),
            прежние.FirstOrDefault().Что ?? оПриросте, null);
        var сколько = форма.Число("Сколько", null, подсказка: "30");
        var мера = форма.Текст("В чём", прежние.FirstOrDefault().Мера ?? мераВеса, подсказка: "шт, л, кг");
        // A null Что means there is no earlier produce, so prices are only read from прежние[0]
        // when that entry exists.
        var цена = форма.Число("Цена рынка за 1", прежние.FirstOrDefault().Что is null ? null : Показать(прежние[0].ЦенаЗаВес, знаков), подсказка: "15");
        форма.Пояснение("По цене рынка — и проданное, и съеденное самими: так видно, окупается ли хозяйство "
            + "и во сколько обходится десяток яиц. Деньги от продажи — доходом в реестре, как обычно.");
        // Выбрали прежнюю продукцию — подставить её меру и цену.
        что.TextChanged += (_, _) =>
        {
            // A name that matches earlier produce fills in its unit and last price; new text that
            // matches nothing leaves both fields as they are.
            var выбран = прежние.FirstOrDefault(п => п.Что == что.Text);
            if (выбран.Что is not null)
            {
                мера.Text = выбран.Мера;
                цена.Text = Показать(выбран.ЦенаЗаВес, знаков);
            }
        };
        if (await форма.Показать($"Продукция — {группа.Название}", "Записать", () =>
        {
            // The comma is turned into a point and parsed with invariant culture, so "2,5" becomes
            // 2.5 and "30" becomes 30.
            var текст = (сколько.Text ?? string.Empty).Trim().Replace(',', '.');
            if (!decimal.TryParse(текст, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var число))
                return "Сколько — числом: «30» или «2,5».";
            // A market price of zero is allowed, so the quantity can be recorded without a value.
            var подсказка = Сумма(цена, знаков, out var копейки, разрешитьНоль: true);
            if (подсказка is not null) return подсказка;
            using var контекст = модель.СоздатьКонтекст();
            return Беда(new СлужбаЗанятийПитомцев(контекст).Продукция(
                группа.Ид, День(дата), что.Text ?? string.Empty, число, мера.Text ?? string.Empty, копейки));
        }))
            модель.Перечитать(группа.Ид);
    }

    private async void Поголовье(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Модель is not { Выбранная: { } группа } модель) return;
        var форма = new Форма();
        var дата = форма.Дата("Когда", DateTime.Today);
        // The number is signed: a positive value adds animals to the group, a negative one removes
        // them.
        var сколько = форма.Число("Прибыло / убыло", null, подсказка: "+5 или −2");
        var почему = форма.Подсказки("Почему",
            new[] { "вывели цыплят", "купили", "продали", "забили", "пали", "отдали" }, null, "по желанию");
        форма.Пояснение("Плюс — прибыло, минус — убыло; количество группы поправится само.");
        if (await форма.Показать($"Поголовье — {группа.Название}", "Записать", () =>
        {
            // Typographic minus and en dash become ASCII '-', and spaces are removed, so "− 2"
            // becomes "-2" and parses to -2; "+5" is accepted through AllowLeadingSign.
            var текст = (сколько.Text ?? string.Empty).Trim().Replace('−', '-').Replace('–', '-').Replace(" ", string.Empty);
            if (!int.TryParse(текст, System.Globalization.NumberStyles.AllowLeadingSign,
                System.Globalization.CultureInfo.InvariantCulture, out var число))
                return "Сколько — числом со знаком: «+5» или «−2».";
            using var контекст = модель.СоздатьКонтекст();
            // The reason is optional and is passed as typed, which may be null.
            return Беда(new СлужбаЗанятийПитомцев(контекст).Поголовье(
                группа.Ид, День(дата), число, почему.Text));
        }))
            модель.Перечитать(группа.Ид);
    }

    /// <summary>
    /// Deletes a produce record named by the sender's Ид after confirmation, then reloads without
    /// an Ид, like УбратьЗанятие.
    /// </summary>
    private async void УбратьПродукцию(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель) return;
        if (!await РазделСроков.Спросить("Убрать запись продукции?",
            "Запись уйдёт из списка и из расчёта «окупается ли».", "Убрать"))
            return;
        using (var контекст = модель.СоздатьКонтекст())
            new СлужбаЗанятийПитомцев(контекст).УдалитьПродукцию(ид);
        модель.Перечитать();
    }
}
