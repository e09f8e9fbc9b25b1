/*
 * Event handlers for a family section control, each wired to a button, menu item or tap. Most
 * handlers follow the same path. They check the sender and the bound model, open a short-lived
 * database context from the model's factory, and call a family, deadline or cash-box service. A
 * failed result is shown through РазделСроков.Сказать; otherwise the view is reloaded with
 * Перечитать or ПослеЗаписи. Contexts are mostly disposed before a dialog is awaited, and each
 * confirm callback opens its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделСемьи: UserControl
{
    // Оплата занятия из ленты: записи за два месяца, ещё ни к чему не отнесённые. Выбранная
    // относится к занятию; сумма, день и счёт записи остаются.
    private async void ИзЛенты(object? о, RoutedEventArgs а)
    {
        // Nothing happens unless Ид(о) yields a value and a model is bound.
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        (string заголовок, IReadOnlyList<ЗаписьДляЗанятия> записи, int знаков) данные;
        // This context only gathers the title, the candidate records and the digit count. It is
        // disposed before any dialog is awaited, so it is not held while the user chooses.
        using (var база = модель.СоздатьКонтекст())
        {
            // First throws if no activity with this id exists; AsNoTracking keeps this a read-only
            // lookup.
            var имя = база.ЗанятияСемьи.AsNoTracking().Where(x => x.Ид == ид).Select(x => x.Название)
                                 .First();
            // Today's date is the reference point the service uses to pick candidate records.
            var записи = new СлужбаСемьи(база).ЗаписиДляОплаты(ид, DateOnly.FromDateTime(DateTime.Today));
            // The digit count is read while the context is open; the item template lambda captures
            // it later for formatting amounts.
            данные = (имя, записи, Знаков(база));
        }
        // НаУчениках switches all wording between money received from students and money paid out.
        var наУчениках = модель.НаУчениках;
        // With no candidates the user gets an explanation, and the list dialog never opens empty.
        if (данные.записи.Count == 0)
        {
            await РазделСроков.Сказать("Нечего выбрать",
                наУчениках
                    ? "За два месяца в ленте нет доходов, ещё ни к чему не отнесённых. Загрузите выписку банка — или запишите оплату кнопкой «Оплата…»."
                    : "За два месяца в ленте нет расходов, ещё ни к чему не отнесённых. Загрузите выписку банка — или запишите оплату кнопкой «Оплата…».");
            return;
        }
        // SelectedIndex 0 preselects the first record, which exists because the empty case
        // returned above.
        var список = new ListBox
        {
            ItemsSource = данные.записи,
            SelectedIndex = 0,
            MaxHeight = 340,
            ItemTemplate = new FuncDataTemplate<ЗаписьДляЗанятия>((з, _) =>
            {
                // The first line of each row holds the date, the bold amount with the "сумма"
                // class, the account, and " · похоже" when the record is marked similar.
                var панель = new StackPanel
                {
                    Spacing = 1,
                    Children =
                    {
                        new WrapPanel
                        {
                            Children =
                            {
                                new TextBlock { Text = $"{з.Дата:dd.MM.yyyy} · " },
                                new TextBlock
                                {
                                    Text = Деньги.Показать(з.Сумма, данные.знаков),
                                    FontWeight = FontWeight.SemiBold,
                                    Classes = { "сумма" },
                                },
                                new TextBlock { Text = " · " + з.Счёт + (з.Похожа ? " · похоже" : "") },
                            },
                        },
                    },
                };
                // Blank parts are dropped. With an empty Кто and a note, only the note shows; with
                // both present they read "Кто · Примечание".
                var кто = string.Join(" · ", new[] { з.Кто, з.Примечание }.Where(с => !string.IsNullOrWhiteSpace(с)));
                // The second, smaller line is added only when there is something to show.
                if (кто.Length > 0)
                {
                    панель.Children.Add(
                        new TextBlock { Text = кто, FontSize = 11.5, Opacity = 0.75, TextWrapping = TextWrapping.Wrap });
                }
                return панель;
            }),
        };
        var форма = new Форма
        {
            Над = TopLevel.GetTopLevel(this),
        };
        форма.Своё(наУчениках ? "Что пришло" : "Что ушло", список);
        форма.Пояснение("Записи за два месяца, ещё ни к чему не отнесённые; сначала похожие — сумма кратна цене или " +
                        (наУчениках ? "от того, кто платит" : "тому, кто ведёт") + ". " +
                        "Запись получит проект и статью оплат занятия" + (наУчениках ? ", пустое «от кого» — того, кто платит" : "") +
                        "; сумма, день и счёт не меняются.");
        // The callback runs on confirm and returns a message string for the form. ПослеЗаписи runs
        // only when Показать reports true.
        if (await форма.Показать(
                (наУчениках ? "Уже пришло — " : "Уже оплачено — ") + данные.заголовок,
                "Отнести к занятию", () =>
                {
                    // The selection can be cleared by the user, so an index of -1 is checked
                    // before indexing the list.
                    if (список.SelectedIndex < 0)
                    {
                        return "Выберите запись.";
                    }
                    // A fresh context is opened for the write. The ListBox shares ItemsSource with
                    // данные.записи, so the selected index maps straight to the record's Ид.
                    using var база = модель.СоздатьКонтекст();
                    return Беда(new СлужбаСемьи(база).ОтнестиКЗанятию(ид, данные.записи[список.SelectedIndex].Ид));
                }))
        {
            ПослеЗаписи();
        }
    }

    /// <summary>
    /// Both handlers share Закрыть and differ only in the flag passed to the service.
    /// </summary>
    private async void ЗакрытьЗанятие(object? о, RoutedEventArgs а) => await Закрыть(о, закрыто: true);
    private async void ОткрытьЗанятие(object? о, RoutedEventArgs а) => await Закрыть(о, закрыто: false);

    private async Task Закрыть(object? о, bool закрыто)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        // If the service fails, the message is shown and the method returns; leaving the using
        // block disposes the context, and no reload happens.
        using (var база = модель.СоздатьКонтекст())
        {
            var итог = new СлужбаСемьи(база).ЗакрытьЗанятие(ид, закрыто);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        // The reload runs after the context is disposed and only on success.
        модель.Перечитать();
    }

    private async void УдалитьЗанятие(object? о, RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        string название;
        // The name is read first for the confirmation text, and this context is closed before the
        // question is awaited.
        using (var база = модель.СоздатьКонтекст())
        {
            название = база.ЗанятияСемьи.AsNoTracking().First(x => x.Ид == ид).Название;
        }
        // Declining returns before the second context is opened, so nothing is written.
        if (!await РазделСроков.Спросить("Удалить занятие?",
                $"«{название}» уйдёт вместе с отметками. Оплаты останутся в ленте на его проекте. " +
                "Не ходите больше — лучше «Закончилось».", "Удалить"))
        {
            return;
        }
        // A separate context performs the deletion after confirmation.
        using (var база = модель.СоздатьКонтекст())
        {
            var итог = new СлужбаСемьи(база).УдалитьЗанятие(ид);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    // Покупки для детей — к ребёнку или «на всех детей»; нужен хотя бы один ребёнок не в архиве.
    private async void НайтиПокупки(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель)
        {
            return;
        }
        bool детиЕсть;
        using (var база = модель.СоздатьКонтекст())
        {
            // Only non-archived children count. A family with only archived children is treated as
            // having none.
            детиЕсть = база.ЛюдиСемьи.Any(ч => ч.Роль == РольВСемье.Ребёнок && !ч.Архивный);
        }
        if (!детиЕсть)
        {
            await РазделСроков.Сказать("Детей пока нет",
                "Сначала заведите ребёнка кнопкой «+ Ребёнок» — покупки относятся к нему или «на всех детей».");
            return;
        }
        // The factory method itself is passed, not a context, so the dialog opens contexts as it
        // needs them.
        if (await ДиалогПокупокПитомцам.Показать(модель.СоздатьКонтекст, TopLevel.GetTopLevel(this),
                Занятость.СессияОкна(this), true))
        {
            ПослеЗаписи();
        }
    }

    // Щелчок по дню на полоске: меню «был», «пропустил» и снятия отметки; дни впереди не отмечаются.
    private void ДеньЩелчок(object? о, RoutedEventArgs а)
    {
        // The sender must be a Control whose Tag is a ДеньНаПолоске; days still ahead get no menu.
        if (о is not Control { Tag: ДеньНаПолоске день } пилюля || Модель is not { } модель || день.Впереди)
        {
            return;
        }
        var меню = new MenuFlyout();
        // Items are filtered by the current state: "был" is hidden when the day is already Пришёл
        // or Доход, and "пропустил" when it is already Не. For example, a Пришёл day offers only
        // the skip item, plus clearing if Отмечен.
        if (день.Что != ДеньЗанятия.Пришёл && день.Что != ДеньЗанятия.Доход)
        {
            var пришёл = new MenuItem { Header = день.СловоБыл, Icon = Значок.ПунктаМеню(this, Значки.Галочка, "Приход") };
            // Отметить takes true for attended, false for skipped and null for clearing; each item
            // reloads afterwards through ПослеЗаписи.
            пришёл.Click += (_, _) => { Отметить(модель, день.ЗанятиеИд, день.Дата, true); ПослеЗаписи(); };
            меню.Items.Add(пришёл);
        }
        if (день.Что != ДеньЗанятия.Не)
        {
            var не = new MenuItem
            {
                Header = день.СловоПропуск,
                Icon = Значок.ПунктаМеню(this, Значки.Крестик, "Текст"),
                [ToolTip.TipProperty] = "За урок — не платится; у абонемента занятие сгорает",
            };
            не.Click += (_, _) => { Отметить(модель, день.ЗанятиеИд, день.Дата, false); ПослеЗаписи(); };
            меню.Items.Add(не);
        }
        if (день.Отмечен)
        {
            var снять = new MenuItem
            {
                Header = день.ВПлане ? "Снять отметку — считать по расписанию" : "Снять отметку — занятия не было",
                Icon = Значок.ПунктаМеню(this, Значки.Действия.Отменить, "Текст"),
            };
            снять.Click += (_, _) =>
            {
                Отметить(модель, день.ЗанятиеИд, день.Дата, null);
                ПослеЗаписи();
            };
            меню.Items.Add(снять);
        }
        // The flyout opens anchored to the clicked pill.
        меню.ShowAt(пилюля);
    }

    // Перерыв: дни по расписанию в перерыв не считаются — ни «был», ни «пропустил». Что было до
    // перерыва, остаётся отметками.
    private async void Перерыв(object? о, RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        var форма = new Форма();
        // The defaults span seven days inclusive: a start on the 10th gives an end on the 16th.
        var с = форма.Дата("С", DateTime.Today);
        var по = форма.Дата("По", DateTime.Today.AddDays(6));
        форма.Пояснение(
            "Дни по расписанию в перерыв не считаются — ни «был», ни «пропустил». " +
            "Что было до перерыва, останется отметками. Перерыв ставится, когда он начался: с сегодня или раньше.");
        if (await форма.Показать("Перерыв", "Записать", () =>
            {
                // Both dates are required; if either is missing, the prompt text is returned and
                // nothing is written.
                if (с.SelectedDate is not { } начало || по.SelectedDate is not { } конец)
                {
                    return "С какого и по какое число?";
                }
                using var база = модель.СоздатьКонтекст();
                // Today's date is passed alongside the range; the form's note says a break may
                // start today or earlier.
                return Беда(new СлужбаСемьи(база).Перерыв(
                    ид, DateOnly.FromDateTime(начало), DateOnly.FromDateTime(конец),
                    DateOnly.FromDateTime(DateTime.Today)));
            }))
        {
            ПослеЗаписи();
        }
    }

    // Отметки за неделю — одним окном.
    private async void Неделя(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель)
        {
            return;
        }
        // The tab caption titles the dialog, with "Семья" when there is no tab or caption.
        await ДиалогНедели.Показать(this, модель.СоздатьКонтекст, модель.Роль, модель.Вкладка?.Подпись ?? "Семья");
    }

    // Доход от занятий с учениками: последние три месяца и текущий год.
    private async void ДоходЗаМесяц(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель)
        {
            return;
        }
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var ru = CultureInfo.GetCultureInfo("ru-RU");
        var отрезки = new List<ДиалогОтчёта.Отрезок>();
        // Three month periods are built going back from the current month, then a year-to-date
        // period. AddMonths on the first of the month handles year rollover: in January, d = 1
        // gives December of the previous year.
        for (var d = 0; d < 3; d++)
        {
            var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-d);
            // The current month ends today. Earlier months end on the day before the first of the
            // following month, so lengths of 28 to 31 days need no table.
            var конец = d == 0 ? сегодня : месяц.AddMonths(1).AddDays(-1);
            // The ru-RU culture makes the month names Russian regardless of the system culture.
            var подпись = месяц.ToString("MMMM yyyy", ru);
            отрезки.Add(new ДиалогОтчёта.Отрезок(подпись, месяц, конец, "За " + подпись));
        }
        отрезки.Add(new ДиалогОтчёта.Отрезок(
            $"{сегодня.Year} год", new DateOnly(сегодня.Year, 1, 1), сегодня, $"За {сегодня.Year} год"));
        // The dialog calls back with the chosen period and the names flag. Each call opens its own
        // context and formats the students' payments for that range.
        await ДиалогОтчёта.Показать(this, "Доход от занятий",
            "С именами учеников и кто платил", "доход от занятий", отрезки,
            (отрезок, сИменами) =>
            {
                using var база = модель.СоздатьКонтекст();
                return СлужбаСемьи.ДоходТекстом(
                    отрезок.Заголовок, new СлужбаСемьи(база).ОплатыУчеников(отрезок.С, отрезок.По),
                    сИменами, ПитомцыМодель.Рубли(база));
            });
    }

    // Справка для вычета: детям — занятия «обучение» и «спорт», родителям — лечение; «Скопировать» — в буфер.
    private async void Справка(object? о, RoutedEventArgs а)
    {
        // A selected row is required; without one the handler does nothing.
        if (Модель is not { Выбранная: { } строка } модель) return;
        // The year selector offers only the current and the previous year.
        var год = DateTime.Today.Year;
        // НаРодителях picks the medical deduction text; otherwise the education and sport
        // deduction text is built. The local Итог function opens a fresh context on every call, so
        // switching years queries the data again.
        var родитель = модель.НаРодителях;
        string Итог(int г)
        {
            using var база = модель.СоздатьКонтекст();
            var служба = new СлужбаСемьи(база);
            return родитель
                ? СлужбаСемьи.ЛечениеТекстом(строка.Название, г, служба.ВычетЛечения(строка.Ид, г), ПитомцыМодель.Рубли(база))
                : СлужбаСемьи.ВычетТекстом(строка.Название, г, служба.Вычет(строка.Ид, г), ПитомцыМодель.Рубли(база));
        }
        // The dialog opens with the current year's text.
        var текст = new SelectableTextBlock { Text = Итог(год),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 460, FontSize = 13 };
        текст.Classes.Add("сумма");
        // Глазок закрыт сегодня — в справке тоже размытый слой: по умолчанию суммы
        // скрыты, «Скопировать» — с настоящими; по Закрыть ничего не уходит
        var скрыто = TopLevel.GetTopLevel(this)?.Classes.Contains("итогиСкрыты") == true;
        // The two entries are the current year and the previous year, in that order.
        var годы = new ComboBox
        {
            ItemsSource = new[] { $"{год} год", $"{год - 1} год" }, SelectedIndex = 0,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // Index 1 maps to the previous year; any other index, including -1, falls back to the
        // current year.
        годы.SelectionChanged += (_, _) => текст.Text = Итог(годы.SelectedIndex == 1 ? год - 1 : год);
        var диалог = new FluentAvalonia.UI.Controls.FAContentDialog
        {
            Title = "Справка для вычета — " + строка.Название,
            Content = new StackPanel { Children = { годы, текст,
                new TextBlock { Text = "Глазок закрыт — на экране справка размыта; «Скопировать» — с настоящими суммами.",
                    IsVisible = скрыто, FontSize = 11.5, Opacity = 0.75, MaxWidth = 460, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 10, 0, 0) } } },
            PrimaryButtonText = "Скопировать", CloseButtonText = "Закрыть", DefaultButton = FluentAvalonia.UI.Controls.FAContentDialogButton.Primary
        };
        // Only the primary button copies. Closing the dialog puts nothing on the clipboard,
        // even though the text was readable on screen.
        if (await диалог.ShowAsync() != FluentAvalonia.UI.Controls.FAContentDialogResult.Primary) return;
        // The text is copied from the block itself, which holds the real sums. Blurring is
        // done by the "сумма" class, not by the text content.
        if (TopLevel.GetTopLevel(this)?.Clipboard is { } буфер) await Avalonia.Input.Platform.ClipboardExtensions.SetTextAsync(буфер, текст.Text ?? "");
    }

    private async void ДобавитьСрок(object? о, RoutedEventArgs а)
    {
        if (Модель is not { Выбранная: { } строка } модель)
        {
            return;
        }
        // Only the selected row's id is passed, in the seventh position, while ИзменитьСрок passes
        // a deadline id second. A non-null result triggers the reload.
        if (await РазделСроков.Карточка(null, null, null, this, модель.СоздатьКонтекст, null, строка.Ид, null) is not null)
        {
            модель.Перечитать();
        }
    }

    private async void ИзменитьСрок(object? о, RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        if (await РазделСроков.Карточка(null, ид, null, this, модель.СоздатьКонтекст, null, null, null) is not null)
        {
            модель.Перечитать();
        }
    }

    private void СрокДвойнойЩелчок(object? о, TappedEventArgs а)
    {
        // Taps on a Button, or on anything inside one, are ignored so row buttons do not also open
        // the card.
        if (а.Source is Visual source && source.FindAncestorOfType<Button>(includeSelf: true) is not null)
        {
            return;
        }
        // TappedEventArgs derives from RoutedEventArgs, so the tap can be forwarded to the edit
        // handler directly.
        ИзменитьСрок(о, а);
    }

    private async void СрокВАрхив(object? о, RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        using var база = модель.СоздатьКонтекст();
        // This context stays open through the awaited failure message, because it is declared with
        // using var.
        var итог = new СлужбаСроков(база).Архивировать(ид, true);
        if (!итог.Удалось)
        {
            await РазделСроков.Сказать("", итог);
            return;
        }
        модель.Перечитать();
    }

    private async void УдалитьСрок(object? о, RoutedEventArgs а)
    {
        if (Ид(о) is not { } срок || Модель is not { } модель)
        {
            return;
        }
        string название;
        using (var база = модель.СоздатьКонтекст())
        {
            // First throws if the deadline no longer exists.
            название = база.Сроки.First(с => с.Ид == срок).Название;
        }
        if (!await РазделСроков.Спросить("Удалить срок?", $"«{название}» уйдёт вместе с историей отметок. " +
                                        "Ненужный, но с историей, лучше отправить в архив.", "Удалить"))
        {
            return;
        }
        using (var база = модель.СоздатьКонтекст())
        {
            var итог = new СлужбаСроков(база).Удалить(срок);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    private void ОтметитьСрок(object? о, RoutedEventArgs а)
    {
        if (Ид(о) is not { } ид || Модель is not { } модель)
        {
            return;
        }
        // A reload callback is passed instead of reloading here, so the refresh happens when the
        // marking flow calls it.
        РазделСроков.Отметка(модель.СоздатьКонтекст, ид, () => модель.Перечитать());
    }

    /// <summary>
    /// This is null when no model is bound or the model has no cash box.
    /// </summary>
    private КассаМодель? Касса => Модель?.Касса;

    // После правки кассы перечитать её и главное окно, если оно видно. встатьНа — запись, на
    // которую встать после перечитывания.
    private void ПослеКассы(Guid? встатьНа = null)
    {
        // встатьНа is forwarded so the reloaded list can return to that record. The main window
        // reloads only when the top-level's DataContext is a ГлавнаяМодель.
        Касса?.Перечитать(встатьНа);
        if (TopLevel.GetTopLevel(this)?.DataContext is ГлавнаяМодель главная)
        {
            главная.ПеречитатьЕслиВидна();
        }
    }

    // Новая касса — кнопкой; меню кассы: новая, изменить и в архив для текущей, а для архивных —
    // «Вернуть … из архива».
    private void НоваяКасса(object? о, RoutedEventArgs а)
    {
        // Passing null to the card means a new cash box is being created.
        КарточкаКассы(null);
    }

    private void МенюКассы(object? о, RoutedEventArgs а)
    {
        // An anchor control and a cash box model are both needed to build the menu.
        if (о is not Control { } якорь || Касса is not { } касса)
        {
            return;
        }
        var меню = new MenuFlyout();
        var новая = new MenuItem
        {
            Header = "Новая касса…",
            Icon = Значок.ПунктаМеню(this, Значки.Действия.Добавить, "Текст"),
        };
        новая.Click += (_, _) => КарточкаКассы(null);
        меню.Items.Add(новая);
        // Edit and archive appear only when there is a current cash box to act on.
        if (касса.Касса is { } своя)
        {
            var изменить = new MenuItem
            {
                Header = "Изменить «" + своя.Название + "»…",
                Icon = Значок.ПунктаМеню(this, Значки.Действия.Правка, "Текст"),
            };
            изменить[ToolTip.TipProperty] = "Название, значок, цвет кружка или своя картинка";
            изменить.Click += (_, _) => КарточкаКассы(своя);
            var вАрхив = new MenuItem
            {
                Header = "В архив",
                Icon = Значок.ПунктаМеню(this, Значки.Действия.Архив, "Текст"),
            };
            вАрхив[ToolTip.TipProperty] =
                "Касса больше не нужна (класс выпустился, сменили работу): касса и её счёт уходят в архив, история остаётся";
            вАрхив.Click += (_, _) => КассуВАрхив(своя);
            меню.Items.Add(изменить);
            меню.Items.Add(вАрхив);
        }
        List<КассаКласса> архивные;
        // Кассы(true) includes archived entries, which are then filtered. The context is disposed
        // before the menu is shown.
        using (var база = касса.СоздатьКонтекст())
        {
            архивные = new СлужбаКассы(база).Кассы(true).Where(к => к.Архивная).ToList();
        }
        // The separator appears only when at least one "return from archive" item will follow.
        if (архивные.Count > 0)
        {
            меню.Items.Add(new Separator());
        }
        foreach (var к in архивные)
        {
            var вернуть = new MenuItem
            {
                Header = "Вернуть «" + к.Название + "» из архива",
                Icon = Значок.ПунктаМеню(this, Значки.Действия.Архив, "Текст"),
            };
            вернуть[ToolTip.TipProperty] = "Касса снова в шапке, со своими сборами, списком и счётом";
            // Each iteration's lambda captures its own к, so each item restores its own cash box.
            вернуть.Click += (_, _) => КассуИзАрхива(к);
            меню.Items.Add(вернуть);
        }
        // The menu opens at the button that was clicked.
        меню.ShowAt(якорь);
    }
}
