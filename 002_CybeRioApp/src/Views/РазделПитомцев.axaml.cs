/*
 * Handles the pets tab: button, menu and double-click handlers read the selected row or a row's
 * Tag id, ask for confirmation or show a card or form, then write through a service. Each write
 * opens its own context from the model's СоздатьКонтекст and disposes it, so no context is held
 * between user actions. After a successful write, Перечитать reloads the tab, sometimes
 * re-selecting a given record, and ПослеЗаписи also refreshes the main window. Failed writes show
 * the service's objections, and the tab is not reloaded.
 */
namespace CybeRio.App.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;

using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

/// <summary>
/// Раздел питомцев: список, карточка выбранного, сроки, документы и статусы.
/// </summary>
public partial class РазделПитомцев : UserControl
{
    /// <summary>
    /// The item templates are assigned here, after InitializeComponent, because the named lists
    /// exist only once the markup has been loaded.
    /// </summary>
    public РазделПитомцев()
    {
        InitializeComponent();
        СписокДетёнышей.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<СтрокаДетёныша>((_, _) => СтрокаДетёныша());
        ИсторияВеса.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<СтрокаВеса>((_, _) => СоздатьСтрокуВеса());
    }

    /// <summary>Модель этой вкладки.</summary>
    private ПитомцыМодель? Модель => DataContext as ПитомцыМодель;

    /// <summary>
    /// The handler stays synchronous and discards the task; ДобавитьНаВкладке chooses between a new
    /// litter and a new card.
    /// </summary>
    private void Добавить(object о, RoutedEventArgs а)
    {
        _ = ДобавитьНаВкладке();
    }

    private void Изменить(object о, RoutedEventArgs а)
    {
        // Without a selected row nothing happens; otherwise the card opens in edit mode for that
        // pet's id.
        if (Модель?.Выбранная is { } строка)
        {
            _ = Карточка(строка.Ид);
        }
    }

    /// <summary>
    /// Acts on the model's current selection, not on the tapped item, exactly like Изменить.
    /// </summary>
    private void СписокДвойнойЩелчок(object? о, Avalonia.Input.TappedEventArgs а)
    {
        if (Модель?.Выбранная is { } строка)
        {
            _ = Карточка(строка.Ид);
        }
    }

    private void ВнестиВес(object о, RoutedEventArgs а)
    {
        if (Модель?.Выбранная is { } строка)
        {
            _ = ВесЗаднимЧислом(строка.Ид, строка.Название);
        }
    }

    private async void НайтиПокупки(object о, RoutedEventArgs а)
    {
        ПитомцыМодель? модель = Модель;
        if (модель is null)
        {
            return;
        }

        TopLevel? верх = TopLevel.GetTopLevel(this);
        // A false result from the purchases dialog ends the handler, so nothing is reloaded unless
        // the dialog reports a change.
        if (!await ДиалогПокупокПитомцам.Показать(модель.СоздатьКонтекст, верх, Занятость.СессияОкна(this), false))
        {
            return;
        }

        // The tab reloads keeping the current pet selected, and the main window model is refreshed
        // as well, if it is visible.
        модель.Перечитать(модель.Выбранная?.Ид);
        (верх?.DataContext as ГлавнаяМодель)?.ПеречитатьЕслиВидна();
    }

    private async void ДобавитьСрок(object о, RoutedEventArgs а)
    {
        // Both a model and a selected pet are needed; the pet's id is passed as the last argument
        // so the new deadline belongs to it.
        if (Модель is not { } модель || Модель.Выбранная is not { } строка)
        {
            return;
        }

        // A null result from the card means nothing was written, so the list is reloaded only for
        // a non-null result.
        if (await РазделСроков.Карточка(null, null, null, this, модель.СоздатьКонтекст, строка.Ид) is not null)
        {
            модель.Перечитать();
        }
    }

    /// <summary>
    /// Reads the Guid that the row builders bind to Tag; a sender that is not a control, or a tag
    /// that is not a Guid, yields null, and callers then do nothing.
    /// </summary>
    private static Guid? ИдИз(object? о) =>
        (о as Control)?.Tag is Guid ид ? ид : null;

    private async void ИзменитьСрок(object о, RoutedEventArgs а)
    {
        if (ИдИз(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }

        if (await РазделСроков.Карточка(null, ид, null, this, модель.СоздатьКонтекст) is not null)
        {
            модель.Перечитать();
        }
    }

    /// <summary>
    /// Двойной щелчок по строке срока карточки → изменить её; те же правила,
    /// что у других списков: по кнопке внутри — не считается.
    /// </summary>
    private void СрокДвойнойЩелчок(object? о, Avalonia.Input.TappedEventArgs а)
    {
        // With includeSelf true, the source and its ancestors are checked, so a double tap on or
        // inside the "Сделано…" or "⋯" button does not also open the card.
        if ((а.Source as Avalonia.Visual)?.FindAncestorOfType<Button>(true) is not null)
        {
            return;
        }

        // The sender is the row whose Tag holds the deadline id, so ИзменитьСрок finds the
        // deadline exactly as it does from the menu item.
        ИзменитьСрок(о!, а);
    }

    private async void СрокВАрхив(object о, RoutedEventArgs а)
    {
        if (ИдИз(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }

        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаСроков(база).Архивировать(ид, true);
            // On failure the objections are shown and the method returns before Перечитать, so the
            // list keeps its state.
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }

        модель.Перечитать();
    }

    private async void УдалитьСрок(object о, RoutedEventArgs а)
    {
        if (ИдИз(о) is not { } срок || Модель is not { } модель)
        {
            return;
        }

        string название;
        // The name for the question is read in a separate short context that closes before the
        // confirmation is shown.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            название = база.Сроки.First(с => с.Ид == срок).Название;
        }

        if (!await РазделСроков.Спросить(
                "Удалить срок?", $"«{название}» уйдёт вместе с историей отметок. Ненужный, но с историей, лучше отправить в архив.", "Удалить"))
        {
            return;
        }

        // The delete uses a fresh context opened only after the user has agreed.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаСроков(база).Удалить(срок);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }

        модель.Перечитать();
    }

    /// <summary>«Готово» на строке срока — отметка, как в «Сроках», только в модели подопечного.</summary>
    private void ОтметитьСрок(object о, RoutedEventArgs а)
    {
        // Only a Button sender is accepted here, unlike ИдИз, which takes any control.
        if ((о as Button)?.Tag is not Guid срок || Модель is not { } модель)
        {
            return;
        }

        // The marking flow is handed to РазделСроков.Отметка with the context factory and a
        // callback that reloads this tab afterwards.
        РазделСроков.Отметка(модель.СоздатьКонтекст, срок, () => модель.Перечитать());
    }

    private async Task Карточка(Guid? ид)
    {
        if (Модель is not { } модель)
        {
            return;
        }

        // The context stays open for the whole dialog because the card reads through it and saves
        // through it; finally disposes it even if the dialog throws.
        КонтекстБазы база = модель.СоздатьКонтекст();
        try
        {
            // A null id creates a new card using the model's role; any other id opens the existing
            // pet for editing.
            ViewModels.КарточкаПитомца карточка = ид is { } готов ? ViewModels.КарточкаПитомца.Правка(база, готов)
                : ViewModels.КарточкаПитомца.Новая(база, модель.Роль);

            FAContentDialog диалог = new()
            {
                Title = карточка.Заголовок,
                Content = new КарточкаПитомца { DataContext = карточка },
                PrimaryButtonText = "Сохранить",
                CloseButtonText = "Отмена",
                DefaultButton = FAContentDialogButton.Primary,
            };
            // Raises the dialog's maximum width to 640 so the card fits.
            диалог.Resources["ContentDialogMaxWidth"] = 640d;
            // The deferral holds the dialog while Сохранить runs; a false result sets Cancel, so
            // the dialog stays open with the user's input intact.
            диалог.PrimaryButtonClick += (_, событие) =>
            {
                FluentAvalonia.Core.FADeferral отсрочка = событие.GetDeferral();
                событие.Cancel = !карточка.Сохранить();
                отсрочка.Complete();
            };

            if (await диалог.ShowAsync() == FAContentDialogResult.Primary)
            {
                // After a save, the selection moves to the record the card wrote.
                модель.Перечитать(карточка.Записан);
            }
        }
        finally
        {
            база.Dispose();
        }
    }

    /// <summary>Документ питомца — в проект его карточки.</summary>
    private async void ДобавитьДокумент(object о, RoutedEventArgs а)
    {
        // The property pattern requires the pet's summary to carry a project id; without one, no
        // document can be attached.
        if (Модель is not { } модель || Модель.Справка is not { ПроектИд: { } проектИд })
        {
            return;
        }

        (List<(string Имя, byte[] Данные)> новые, List<string> обойдены) = await ВыборФайловВложения.Выбрать(
            this, "Документ питомца — фото или файл", "Документы — фото и PDF", "документ");
        // Files the picker skipped become the starting message, one name per line; with none
        // skipped it stays null.
        string? беда = обойдены.Count > 0 ? string.Join("\n", обойдены) : null;

        try
        {
            using (КонтекстБазы база = модель.СоздатьКонтекст())
            {
                СлужбаВложений присоединить = new(база);
                // Files are attached one at a time; the first failure replaces the message with
                // its objections and stops the loop, while files attached before it remain.
                foreach ((string имяФайла, byte[] данные) in новые)
                {
                    ИтогЗаписи? итог = присоединить.Приложить(КЧемуВложение.Проект, проектИд, имяФайла, данные);
                    if (итог is { Удалось: false })
                    {
                        беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
                        break;
                    }
                }
            }
        }
        catch (Exception exe) when (exe is InvalidOperationException
            or Microsoft.EntityFrameworkCore.DbUpdateException or Microsoft.Data.Sqlite.SqliteException)
        {
            // Database and SQLite errors are turned into a message for the user instead of leaving
            // the async handler.
            беда = "Не удалось записать документ: " + exe.Message;
        }

        if (беда is not null)
        {
            // The title depends on both lists: with 2 files chosen and 1 skipped it reads "Часть
            // документов не приложена"; with nothing chosen it reads "Документ не приложен".
            await РазделСроков.Сказать(
                новые.Count > 0 && обойдены.Count > 0 ? "Часть документов не приложена" : "Документ не приложен", беда);
        }

        // Reloads whenever any file was chosen, even after a failure, because files before the
        // failure may already be stored.
        if (новые.Count > 0)
        {
            модель.Перечитать();
        }
    }

    private async void Удалить(object о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || Модель.Выбранная is not { } строка)
        {
            return;
        }

        if (!await РазделСроков.Спросить(
                "Удалить питомца?", $"«{строка.Название}» уйдёт из списка насовсем.", "Удалить"))
        {
            return;
        }

        // История — вес, сроки, занятия — удаляется только с явным согласием
        (int веса, int сроки, int занятия) история;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            история = new СлужбаПитомцев(база).История(строка.Ид);
        }

        (int веса, int сроки, int занятия) = история;
        // Example: 3 weight records, 0 deadlines and 1 lesson give a second question listing only
        // "записей веса — 3" and the lessons entry.
        if (веса + сроки + занятия > 0)
        {
            List<string> чем = [];
            if (веса > 0)
            {
                чем.Add($"записей веса — {веса}");
            }

            if (сроки > 0)
            {
                чем.Add($"сроков (прививки, обработки и другие) — {сроки}");
            }

            if (занятия > 0)
            {
                чем.Add($"занятий, продукции, поголовья и малышей помёта — {занятия}");
            }

            if (!await РазделСроков.Спросить(
                "Удалить вместе с историей?",
                $"У «{строка.Название}» есть {string.Join(", ", чем)}. Они уйдут вместе с ним. "
                    + "Траты в записях и проект останутся. "
                    + "Перед удалением программа снимет копию базы. Если питомца нет с нами — лучше «Нет с нами…»: история сохранится.",
                "Удалить вместе с историей"))
            {
                return;
            }

            ИтогЗаписи? итогУдаления = null;
            // The delete runs inside КопияПеред's callback, which sets итогУдаления; a false
            // return or a still-null result ends the handler without reloading.
            if (!await Занятость.КопияПеред(
                this, "удалением", () => итогУдаления = модель.УдалитьСИсторией(строка.Ид),
                "Удаляю питомца с историей…") || итогУдаления is null)
            {
                return;
            }

            if (!итогУдаления.Удалось)
            {
                await РазделСроков.Сказать("", итогУдаления);
                return;
            }

            модель.Перечитать();
            return;
        }

        // With no history, the pet is removed by a plain delete, without the database copy.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаПитомцев(база).Удалить(строка.Ид);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }

        модель.Перечитать();
    }

    /// <summary>
    /// A failed result becomes its objections joined by spaces; success gives null, which the form
    /// callbacks pass back to Форма.Показать.
    /// </summary>
    private static string Беда(ИтогЗаписи итог) =>
        !итог.Удалось ? string.Join(" ", итог.Возражения.Select(в => в.Текст)) : null!;

    /// <summary>Дата из окна: ничего не выбрано → сегодня.</summary>
    private static DateOnly День(CalendarDatePicker поле) =>
        DateOnly.FromDateTime(поле.SelectedDate ?? DateTime.Today);

    /// <summary>
    /// Decimal places of the base currency, falling back to 2 when there is none.
    /// </summary>
    private static int Знаков(КонтекстБазы база) =>
        new СлужбаКурсов(база).Базовая?.ЗнаковПослеЗапятой ?? 2;

    /// <summary>
    /// A null amount gives empty text, so a prefilled field starts blank.
    /// </summary>
    private static string Показать(long? сумма, int знаков) =>
        сумма is { } знач ? Деньги.Показать(знач, знаков, false) : string.Empty;

    /// <summary>
    /// Сумма с поля: текст без валюты, как она введена, «1 250,50». Пусто — ошибка,
    /// кроме <paramref name="можноПусто"/>, когда сумма необязательна; ноль — ошибка без <paramref name="разрешитьНоль"/>.
    /// </summary>
    private static string? Сумма(Avalonia.Controls.TextBox поле, int знаков, out long сумма, bool можноПусто = false, bool разрешитьНоль = true)
    {
        // The out value is set first because every early return must leave it assigned.
        сумма = 0;
        string текст = поле.Text?.Trim() ?? string.Empty;
        if (текст.Length is 0)
        {
            return можноПусто ? null : "Впишите сумму.";
        }

        // Negative amounts are rejected like unparsable text; example, "-5" gets the "не сумма"
        // hint.
        if (!Деньги.Разобрать(текст, знаков, out сумма) || сумма < 0)
        {
            return $"«{текст}» — не сумма: «1500» или «1 250,50».";
        }

        // Example: "0" with разрешитьНоль false parses to 0 and returns "Сумма — больше нуля."; an
        // empty field with можноПусто returns null and leaves сумма at 0.
        if (!разрешитьНоль && сумма == 0)
        {
            return "Сумма — больше нуля.";
        }

        return null;
    }

    /// <summary>
    /// После любого внесённого — вкладка и главное окно перечитываются;
    /// выбор встаёт на указанную запись, иначе остаётся на выбранной.
    /// </summary>
    private void ПослеЗаписи(Guid? встатьНа = null)
    {
        // With no target id, the currently selected record is kept selected after the reload.
        Модель?.Перечитать(встатьНа ?? Модель.Выбранная?.Ид);
        (TopLevel.GetTopLevel(this)?.DataContext as ГлавнаяМодель)?.ПеречитатьЕслиВидна();
    }

    private static Guid? Ид(object? о) =>
        (о as Control)?.Tag is Guid ид ? ид : null;

    /// <summary>
    /// «Добавить» для подопечных: у посева это новый помёт, у остальных — новая карточка.
    /// </summary>
    private async Task ДобавитьНаВкладке()
    {
        if (Модель is not { } модель)
        {
            return;
        }

        // For the Посев role, "Добавить" starts a new litter instead of a pet card.
        if (модель.Роль == РольПитомца.Посев)
        {
            await НовыйПомёт();
            return;
        }

        await Карточка(null);
    }

    /// <summary>
    /// The null second argument means these statuses are stored without a keeper name.
    /// </summary>
    private void СтатусЛечение(object о, RoutedEventArgs а) =>
        ЗадатьСтатус(СтатусПитомца.ВЛечении, null);

    private void СтатусИщетДом(object о, RoutedEventArgs а) =>
        ЗадатьСтатус(СтатусПитомца.ИщетДом, null);

    private async void СтатусПередержка(object о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || Модель.Выбранная is not { } строка)
        {
            return;
        }

        string? текущий;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            // The current keeper is read before the form opens so it can prefill the field; a
            // missing pet gives null, leaving it empty.
            текущий = база.Питомцы.Where(п => п.Ид == строка.Ид).Select(п => п.УКого).FirstOrDefault();
        }

        Форма форма = new();
        Avalonia.Controls.TextBox кто = форма.Текст("У кого", текущий, "имя передержки");
        // The result of Показать is not checked, so the tab reloads with the pet kept selected
        // whether or not the form was confirmed.
        await форма.Показать(
            "На передержке — " + строка.Название, "Записать",
            () =>
            {
                using КонтекстБазы база = модель.СоздатьКонтекст();
                return Беда(new СлужбаЗанятийПитомцев(база)
                    .Статус(строка.Ид, СтатусПитомца.Передержка, кто.Text));
            });

        модель.Перечитать(строка.Ид);
    }

    /// <summary>Лечение / ищет дом — статус без собеседника (передержка задаёт его).</summary>
    private void ЗадатьСтатус(СтатусПитомца статус, string? уКого)
    {
        if (Модель is not { } модель || Модель.Выбранная is not { } строка)
        {
            return;
        }

        // The status write uses a short-lived context, then the tab reloads with the same pet
        // selected.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            new СлужбаЗанятийПитомцев(база).Статус(строка.Ид, статус, уКого);
        }

        модель.Перечитать(строка.Ид);
    }

    /// <summary>Пристроен в дом — архивация с историей (договор — документ проекта).</summary>
    private async void Пристроить(object о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || Модель.Выбранная is not { } строка)
        {
            return;
        }

        Форма форма = new();
        CalendarDatePicker дата = форма.Дата("Когда", DateTime.Today);
        Avalonia.Controls.TextBox кому = форма.Текст("Кому", null, "имя нового хозяина");
        Avalonia.Controls.TextBox телефон = форма.Текст("Телефон", null, "по желанию");
        форма.Пояснение("Подопечный уйдёт в архив с историей — карточка, траты и сборы останутся. Договор — фото в документы его проекта.");
        if (await форма.Показать(
                "Пристроен — " + строка.Название, "Записать",
                () =>
                {
                    using КонтекстБазы база = модель.СоздатьКонтекст();
                    // An empty recipient name becomes an empty string, the phone is passed as
                    // entered, and an unset date becomes today through День.
                    return Беда(new СлужбаЗанятийПитомцев(база).Пристроить(
                        строка.Ид, День(дата), кому.Text ?? string.Empty, телефон.Text));
                }))
        {
            // Reloads without an id only when the form reports success, so the selection is not
            // pinned to the placed pet.
            модель.Перечитать();
        }
    }

    /// <summary>Берущие буклет на приём: «на всех» и подопечные по порядку карточки.</summary>
    private static List<(Guid? Ид, string Название)> НаКого(КонтекстБазы база)
    {
        // The null-id "на всех" entry is always first, so position 0 in the picker means all
        // wards.
        List<(Guid? Ид, string Название)> берущие = [(null, "на всех")];
        // Only active wards (role Подопечный, not departed) are listed, ordered by Порядок then
        // Название; the tuples are built in memory after ToList.
        берущие.AddRange(база.Питомцы
            .Where(п => п.Роль == РольПитомца.Подопечный && п.Выбытие == ВыбытиеПитомца.Нет)
            .OrderBy(п => п.Порядок).ThenBy(п => п.Название)
            .Select(п => new { п.Ид, п.Название })
            .ToList()
            .Select(п => ((Guid?)п.Ид, п.Название)));
        return берущие;
    }
}
