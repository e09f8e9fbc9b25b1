/*
 * Opens the edit dialogs for the class cash box and family section: a collection, a pupil, a
 * lesson payment, archiving a cash box, and bulk entry of a group of payers. Each method reads
 * what it needs through a short-lived context taken from the cash box or family view model and
 * disposes it before any dialog is awaited. It then builds a form, and on confirmation hands the
 * raw field texts to a view-model write method. Afterwards it refreshes through ПослеКассы or
 * ПослеЗаписи, passing the saved id when the write returns one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Мессенджер;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl
{
    /// <summary>
    /// A null id opens an empty form for a new collection; a known id preloads it. An id with no
    /// matching row also yields a new-collection form, because FirstOrDefault returns null.
    /// </summary>
    private async Task ПравитьСбор(Guid? ид)
    {
        var касса = Касса;
        // Returns silently when there is no cash box view model or its current box is not a
        // КассаКласса; the matched box supplies the dialog title for a new collection.
        if (касса?.Касса is not КассаКласса своя) return;

        СборКассы? сбор;
        int знаков;
        using (var база = касса.СоздатьКонтекст())
        {
            // Read without tracking: the entity only seeds the fields, and the actual write goes
            // through ЗаписатьСбор with the collection's id.
            сбор = ид is Guid и
                ? база.СборыКассы.AsNoTracking().FirstOrDefault(с => с.Ид == и)
                : null;
            знаков = Знаков(база);
        }

        string? знак;
        using (var база = касса.СоздатьКонтекст())
        {
            // The icon is looked up only for an existing collection; a new one passes null to the
            // icon editor.
            знак = сбор is null ? null : new СлужбаКассы(база).ЗначокСбораИз(сбор);
        }

        var ф = new Форма();
        var название = ф.Текст("На что собираем", сбор?.Название, "Новый год, День рождения Ольги");
        var значок = ф.Своё("Значок",
            new РедакторЗначка(название, СлужбаКассы.ЗначокСбора, знак, касса.ЦветКассы, false, null,
                () => TopLevel.GetTopLevel(this)!));
        var поСколько = ф.Число("По сколько с каждого",
            сбор is null ? null : Деньги.ДляПравки(сбор.СНаСемью, знаков),
            "500 — или пусто: кто сколько может");
        var когда = ф.Дата("Объявили",
            (сбор?.Дата ?? DateOnly.FromDateTime(DateTime.Today)).ToDateTime(TimeOnly.MinValue));
        var срок = ф.Дата("Сдать до", сбор?.Срок?.ToDateTime(TimeOnly.MinValue));
        var заметка = ф.Текст("Заметка", сбор?.Примечание, "по желанию");

        // The confirm lambda runs the write and fills записан through its out parameter; the
        // refresh runs only when the dialog reports success.
        Guid? записан = null;
        if (await ф.Показать(сбор is null ? "Новый сбор — " + своя.Название : сбор.Название, "Записать",
                () => касса.ЗаписатьСбор(сбор?.Ид, название.Text, значок.Значок, поСколько.Text, знаков,
                    когда.Date, срок.Date, заметка.Text, out записан)))
            ПослеКассы(записан);
    }

    private async Task ЗаписатьУченика(СемьяМодель модель, ЧеловекСемьи? ч, string? цвет, byte[]? фото,
        List<string> места, string? место, List<string> люди, string? платит,
        IReadOnlyList<ПроектНаВыбор> проекты)
    {
        // The only form here given an explicit owner window before it is shown.
        var ф = new Форма { Над = TopLevel.GetTopLevel(this) };
        var имя = ф.Текст("Имя", ч?.Название, "Артём Смирнов");
        var лицо = ф.Своё("Кружок",
            new РедакторЛица(имя, цвет, фото,
                () => TopLevel.GetTopLevel(this)!));
        var рождение = ф.Дата("День рождения",
            ч?.ДатаРождения?.ToDateTime(TimeOnly.MinValue));
        var класс = ф.Число("Класс",
            ч?.Класс?.ToString(), "по желанию");
        var школа = ф.Подсказки("Школа", места,
            место, "по желанию");
        var родитель = ф.Подсказки("Кто платит",
            люди,
            платит, "мама, папа — Ольга Смирнова");
        var телефон = ф.Текст("Телефон", ч?.Телефон,
            "+7 900 000-00-00 — по желанию");
        ф.Пояснение("Оплаты занятий запишутся доходом — от того, кто платит," +
            " с проектом ученика.");
        // The project field is tied to the name field and to the parent-role folder, so the
        // pupil's payments can carry that project.
        var проект = ПолеПроекта(ф, имя, ч, проекты,
            СлужбаСемьи.Папка(РольВСемье.Родитель), "оплаты");

        Guid? записан = null;
        if (await ф.Показать(ч is null ? "Ученик" : ч.Название, "Записать",
                () => модель.ЗаписатьУченика(ч?.Ид, имя.Text,
                    класс.Text, родитель.Text, школа.Text,
                    телефон.Text, рождение.Date,
                    проект.Проект?.Ид, проект.Папка,
                    лицо.Цвет, лицо.Фото, out записан)))
            ПослеЗаписи(записан);
    }

    /// <summary>
    /// Archives through the cash box service with false as the second argument.
    /// </summary>
    private async Task АрхивироватьКассу(КассаКласса своя)
    {
        var касса = Касса;
        if (касса is null) return;

        using (var база = касса.СоздатьКонтекст())
        {
            var итог = new СлужбаКассы(база).ВАрхив(своя.Ид, false);
            // On failure the result is shown and the method returns early, so neither model is
            // reloaded.
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }

        // Both models are reloaded after the context is disposed; the cash box reload receives the
        // archived box's id.
        Модель?.Перечитать(null);
        Касса?.Перечитать(null, своя.Ид);
    }

    /// <summary>
    /// Takes the clicked item, extracts the lesson id, and returns quietly if there is none or no
    /// family model is present.
    /// </summary>
    private async void ОтметитьОплачено(object? о)
    {
        if (Ид(о) is not Guid ид) return;
        var модель = Модель;
        if (модель is null) return;

        ЗанятиеСемьи занятие;
        List<СчётДляБота> счета;
        int знаков;
        using (var база = модель.СоздатьКонтекст())
        {
            занятие = база.ЗанятияСемьи.AsNoTracking().First(x => x.Ид == ид);
            счета = ПодборДляБота.ХодовыеСчета(база, 30);
            знаков = Знаков(база);
        }

        // Without any account there is nothing to pick in the form, so the user is told to create
        // one and the dialog never opens.
        if (счета.Count == 0)
        {
            await РазделСроков.Сказать("Нет счетов",
                "Заведите счёт, с которого платите, — в «Счетах».");
            return;
        }

        var ф = new Форма();
        var дата = ф.Дата("Когда", DateTime.Today);
        // Starts from the lesson price. For a closed lesson it switches to the debt calculated as
        // of today, but only when that debt is positive. Example: price 1500 and debt 3000 shows
        // 3000; debt 0 keeps 1500.
        var сумма = занятие.Цена;
        if (занятие.Закрыто)
        {
            using var база = модель.СоздатьКонтекст();
            var доСписания = new СлужбаСемьи(база)
                .Расчёт(ид, DateOnly.FromDateTime(DateTime.Today));
            if (доСписания.Долг > 0L) сумма = доСписания.Долг;
        }
        var суммаПоле = ф.Число("Сколько",
            Деньги.Показать(сумма, знаков, false), "1500");
        // This flag flips the account label and the explanation between income into an account and
        // an expense from it.
        var наУчениках = модель.НаУчениках;
        var счёт = ф.Выбор(наУчениках ? "На счёт" : "Со счёта",
            счета.Select(с => с.Название).ToList(), 0);
        var примечание = ф.Текст("Примечание", null,
            занятие.Название + " — по желанию");
        ф.Пояснение(наУчениках
            ? "Запишется доходом в ленту — от того, кто платит, со статьёй и"
                + " проектом занятия. Уже пришло выпиской или через бота —"
                + " «Из ленты…»: второй раз не вводить."
            : "Запишется расходом в ленту — со статьёй и проектом занятия."
                + " Уже оплачено и есть в ленте (выписка) — «Из ленты…».");

        if (await ф.Показать("Оплата — " + занятие.Название, "Записать",
                () => модель.ЗаписатьОплату(ид, дата.Date,
                    счета[счёт.SelectedIndex].Ид, суммаПоле.Text, знаков,
                    примечание.Text)))
            ПослеЗаписи(null);
    }

    /// <summary>
    /// Builds its own dialog instead of Форма: a scrolling list of group rows, a running total, and
    /// a paste box that appends rows. Closing it triggers a cash box refresh.
    /// </summary>
    private async void ВводГруппы()
    {
        var касса = Касса;
        if (касса?.Касса is not КассаКласса своя) return;

        var список = new StackPanel { Spacing = 4 };
        var счёт = new TextBlock { FontSize = 12, Opacity = 0.75 };
        // Recomputes the shown total as the sum of Сбор across every row now in the list.
        void обновить() => счёт.Text =
            $"Сейчас по группам: {Деньги.Показать(список.Children.OfType<СтрокаГруппы>().Sum(с => с.Сбор))} ₽";
        обновить();
        var вставка = new TextBox
        {
            AcceptsReturn = true, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Height = 110, PlaceholderText = "Иванов Петя — Иванова Мария\nСидорова Аня\nОльга Смирнова",
        };
        var итогВставки = new TextBlock { FontSize = 12, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        var добавить = new Button { Content = "Добавить", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left };
        добавить.Click += (_, _) =>
        {
            var ученики = касса.Ученики;
            var родители = касса.Родители;
            var входят = 0; var уже = 0; var без = 0;
            foreach (var группа in ГруппыИзТекста(вставка.Text ?? ""))
            {
                // A pupil already present by fuzzy name match is counted as a duplicate and
                // skipped.
                if (список.Children.OfType<СтрокаГруппы>().Any(с =>
                        Нечёткая.ЕстьЛи(с.Ученик?.Название, группа.Ученик)))
                { уже++; continue; }
                // An exact id match comes first. Otherwise up to three fuzzy candidates are
                // fetched, and the pupil is accepted only when exactly one comes back; ambiguous
                // or unknown names are counted as without a pupil.
                ЧеловекСемьи? ученик = ученики.FirstOrDefault(c => c.Ид == группа.Ид);
                if (ученик is null)
                {
                    var варианты = Нечёткая.Варианты(ученики, группа.Ученик, 3);
                    ученик = варианты.Count == 1 ? варианты[0] : null;
                }
                if (ученик is null) { без++; continue; }
                // A parent named in the line is fuzzy-matched among parents; otherwise the pupil's
                // linked parent is used. If nothing is found, the row keeps the raw name from the
                // text.
                var родитель = группа.Родитель is not null
                    ? родители.FirstOrDefault(р => Нечёткая.ЕстьЛи(р.Название, группа.Родитель))
                    : родители.FirstOrDefault(р => р.Ид == ученик.Родитель);
                список.Children.Add(new СтрокаГруппы(ученик,
                    родитель?.Название ?? группа.Родитель,
                    группа.Сбор));
                входят++;
            }
            обновить();
            // Example summary after two new rows and one duplicate: "2 добавлено, 1 уже."
            итогВставки.Text = входят.ToString() + " добавлено" + (уже > 0 ? ", " + уже + " уже" : "")
                + (без > 0 ? ", " + без + " без ученика — впишите строкой" : "") + ".";
        };

        var ф = new FAContentDialog
        {
            Title = "Кто сдаёт — касса «" + своя.Название + "»",
        };
        var стек = new StackPanel { Spacing = 8, Width = 560 };
        стек.Children.Add(счёт);
        стек.Children.Add(new ScrollViewer
        {
            MaxHeight = 300, Content = список,
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
        });
        стек.Children.Add(new TextBlock
        {
            Text = "Добавить — вставьте список из общего чата, по одному в строке." +
                " Через тире или «;» — родитель: он станет «От кого» в записи взноса." +
                " Номера «1.» в начале строк не мешают.",
            TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12,
        });
        стек.Children.Add(вставка);
        стек.Children.Add(добавить);
        стек.Children.Add(итогВставки);
        ф.Content = стек;
        ф.CloseButtonText = "Готово";
        // Raises the dialog's maximum width to 640 so the 560-wide content fits.
        ф.Resources["ContentDialogMaxWidth"] = 640d;

        await ф.ShowAsync();
        ПослеКассы(null);
    }
}
