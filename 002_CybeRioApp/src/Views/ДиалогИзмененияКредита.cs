/*
 * Opens a modal dialog for one loan account in one of three modes: rate change, prepayment
 * (optionally an early regular payment), or rebuilding the schedule from the debt on a date. Every
 * input edit goes through собрать, which parses the fields into an ИзменениеКредита or an error
 * text, and then through пересчитать, which runs a dry preview on a fresh database context and
 * writes the before/after summary. The local последний holds the last successful preview and gates
 * the primary button. After confirmation the input is parsed again, Занятость.КопияПеред must
 * agree, and ПрименитьИзменение runs under Занятость.ПокаИдёт; any failure is shown in a second
 * dialog and the method returns false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Настройки;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог смены ставки, досрочного погашения или пересчёта графика кредита. Разницу между старым графиком
/// и новым показывает ещё до подтверждения, на сухую через <see cref="СлужбаКредитов.ПредпросмотрИзменения"/>.
/// </summary>
public static class ДиалогИзмененияКредита
{
    /// <summary>Не даёт подтвердить, пока ввод не разобран и предпросмотр не прошёл.</summary>
    /// <param name="ставка"><c>true</c> — сменить ставку, <c>false</c> — сумму досрочно.</param>
    /// <param name="пересчёт"><c>true</c> — не запись, а пересчёт графика от долга на эту дату без записей по карте.
    /// Взаимно исключает <paramref name="ставка"/>.</param>
    public static async Task<bool> Показать(
        Func<КонтекстБазы> базы, Guid счётИд, bool ставка,
        DateOnly сегодня, TopLevel? верх = null, bool пересчёт = false)
    {
        // Forcing ставка off matters for the layout: without it, both flags true would make the
        // `if (!ставка)` block skip the radio buttons that recalculation mode needs.
        if (пересчёт)
            ставка = false;
        // Сколько знаков после запятой вводить и показывать — из единицы счёта кредита;
        // галка «Платёж раньше срока» — как запомнена для этого кредита.
        int знаков;
        // Read once, before any control exists, so the checkbox starts in its stored state and
        // every later parse uses the same decimal count.
        bool раньшеСрока;
        // The context is disposed right after these two reads; every preview and the final apply
        // open their own context through базы.
        using (var б = базы())
        {
            // The nullable projection makes a missing account give null instead of 0, so the
            // fallback of 2 decimals applies only when the account is not found.
            знаков = б.Счета.Where(с => с.Ид == счётИд).Select(с => (int?)с.Единица.ЗнаковПослеЗапятой).FirstOrDefault() ?? 2;
            // No stored parameters for this loan means the checkbox starts unchecked.
            раньшеСрока = ПараметрыКредитов.Прочитать(б, счётИд)?.РаньшеСрока ?? false;
        }

        var дата = new CalendarDatePicker
        {
            SelectedDate = сегодня.ToDateTime(TimeOnly.MinValue),
            Width = 160, Height = 36,
        };
        // Shown only in recalculation mode; while empty, its placeholder is filled by пересчитать
        // with the debt by records.
        var долгБанка = new TextBox
        {
            Width = 180, Height = 36, HorizontalContentAlignment = HorizontalAlignment.Right,
            [ToolTip.TipProperty] = "«Остаток задолженности» из выписки или приложения банка на эту дату. Пусто — долг по записям программы, " +
                      "график просто перестроится от него. Другой — разница ляжет поправкой по сверке на счёт кредита, карта не изменится.",
        };
        var сумма = new TextBox
        {
            Width = 180, Height = 36, PlaceholderText = "сумма", HorizontalContentAlignment = HorizontalAlignment.Right,
        };
        var новаяСтавка = new TextBox
        {
            Width = 120, Height = 36, PlaceholderText = "% годовых", HorizontalContentAlignment = HorizontalAlignment.Right,
        };
        // Shared between recalculation mode and prepayment mode, placed in a different row in
        // each; not shown for a rate change.
        var платёжБанка = new TextBox
        {
            Width = 150, Height = 36, HorizontalContentAlignment = HorizontalAlignment.Right,
            PlaceholderText = "необязательно",
            [ToolTip.TipProperty] = "Ежемесячный платёж из графика банка. Впишите — платежи впереди будут ровно такими, а их число программа посчитает сама " +
                      "(банк, уменьшая платёж, мог оставить срок длиннее). У дифференцированного кредита — ближайший платёж целиком, с процентами: " +
                      "тело в нём программа найдёт сама, дальше платежи убывают. Пусто — срок прежний или платёж прежний, как выбрано ниже.",
        };

        // Что уменьшить после изменения — платёж или срок.
        var уменьшитьПлатёж = new RadioButton { Content = "уменьшить платёж — срок прежний", GroupName = "чтоУменьшить", IsChecked = true };
        // Both buttons share GroupName, so checking one unchecks the other; собрать reads only
        // корочеСрок, and an unchecked корочеСрок means reduce the payment.
        var корочеСрок = new RadioButton { Content = "сократить срок — платёж прежний", GroupName = "чтоУменьшить" };

        // The only output area of the preview: it shows either a parse error, a refusal from the
        // service, or the before/after summary.
        var итог = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 13, MaxWidth = 520, LineHeight = 20 };

        // Visible and read only when the «Платёж раньше срока» box is checked; unlike the payment
        // field it accepts zero.
        var процентыБанка = new TextBox
        {
            Width = 150, Height = 36, HorizontalContentAlignment = HorizontalAlignment.Right,
            [ToolTip.TipProperty] = "Сколько из суммы банк взял процентами — из выписки или приложения банка. " +
                      "Пусто — программа посчитает сама по ставке и дням.",
        };

        // Платёж раньше срока: проценты до этой даты входят в платёж, остальное — в тело.
        var раньше = new CheckBox
        {
            Content = new TextBlock { Text = "Платёж раньше срока — банк берёт из суммы проценты по этот день, а ближайший платёж считает внесённым", TextWrapping = TextWrapping.Wrap, MaxWidth = 560 },
            IsChecked = раньшеСрока,
        };
        ToolTip.SetTip(раньше, "Так многие банки проводят платёж, внесённый за несколько дней до даты по графику: сначала проценты " +
                      "с прошлого платежа по день оплаты, остальное — в тело; платёж этого месяца закрыт, следующий — через месяц, " +
                      "его проценты — с дня оплаты. Без галки вся сумма идёт в тело, а проценты по этот день — в ближайший платёж.");

        // Null whenever the current input did not parse or the preview refused; the primary button
        // handler cancels on null.
        var последний = (ПересчётКредита?)null;

        // Rebuilds the preview on every input change, taking one of three text branches:
        // recalculation, an early payment that closes a scheduled one (п.Закрыт set), or a plain
        // rate change or prepayment.
        void пересчитать()
        {
            // Cleared first so that any early return below leaves the dialog unconfirmable.
            последний = null;
            var изменение = собрать(out var беда);
            if (изменение is null)
            {
                итог.Text = беда;
                return;
            }

            // A new context for each preview, so nothing from an earlier keystroke stays tracked
            // between calls.
            using var с = базы();
            var п = new СлужбаКредитов(с).ПредпросмотрИзменения(счётИд, изменение);
            // A refusal is shown as is and последний stays null.
            if (п.Отказ is { } отказ)
            {
                итог.Text = отказ;
                return;
            }

            последний = п;
            // Amounts are formatted with the preview's own decimal count and currency symbol; the
            // space and symbol are added only when the symbol is non-empty.
            string Показать(long деньги) =>
                Деньги.Показать(деньги, п.Знаков, false) + (п.Символ.Length > 0 ? " " + п.Символ : string.Empty);
            // Строки внутри одного TextBlock разделяются '\n' — одинаково на всех системах.
            const string nl = "\n";
            // The service warning, if any, always ends the text after a blank line.
            var предупреждение = п.Предупреждение is { } пп ? nl + nl + пп : string.Empty;

            if (пересчёт)
            {
                // The hint shows the debt by records without a symbol, so an empty field tells the
                // user which figure the schedule will start from.
                долгБанка.PlaceholderText = Деньги.Показать(п.ДолгПоЗаписям, п.Знаков, false);
                итог.Text =
                        (п.Поправка != 0
                            ? $"Долг на {п.Дата:dd.MM.yyyy}: по записям {Показать(п.ДолгПоЗаписям)}, " +
                              $"по банку {Показать(п.ДолгНаДату)} — разница {Показать(Math.Abs(п.Поправка))} " +
                              "ляжет поправкой по сверке на счёт кредита (карта не изменится), и график пойдёт от банковского долга." + nl
                            : $"Долг на {п.Дата:dd.MM.yyyy}: {Показать(п.ДолгНаДату)} — по записям программы." + nl) +
                        $"Платёж: {Показать(п.ПлатёжБыл)} → {Показать(п.ПлатёжСтал)}" + nl +
                        $"Платежей впереди: {п.ПлатежейБыло} → {п.ПлатежейСтало}" + nl +
                        $"Процентов впереди: {Показать(п.ПроцентовБыло)} → {Показать(п.ПроцентовСтало)}" + nl + nl +
                        "Проценты с прошлого платежа до этой даты войдут в ближайший платёж. " +
                        "Плановые платежи после даты заменятся пересчитанными: если вы правили их суммы руками, правки уйдут." +
                        предупреждение;
                return;
            }

            // Early-payment branch: the sum is split into interest up to the date and principal,
            // and the scheduled payment on закрыт counts as paid.
            if (п.Закрыт is { } закрыт)
            {
                // Проценты не вписаны — подсказкой показываются посчитанные программой.
                if ((процентыБанка.Text ?? string.Empty).Trim().Length == 0)
                    процентыБанка.PlaceholderText = Деньги.Показать(п.ПроцентыРаньше, п.Знаков, false);

                // A null next payment simply drops that line from the summary.
                var следующий = п.Следующий;
                var свои = new List<string>();
                // Warns about a possible double count when the same day already has another
                // transfer to the loan account.
                if (п.УжеДосрочноВЭтотДень)
                    свои.Add("В этот день уже есть другая запись на счёт кредита (досрочное погашение или простой перевод). " +
                             "Если это тот же платёж — сначала удалите её в ленте (и «Поправку по сверке» того же дня, если была), иначе он посчитается дважды.");
                // The interest hint is shown only when the user has not typed the bank's figure; a
                // typed figure replaces the program's calculation.
                if ((процентыБанка.Text ?? string.Empty).Trim().Length == 0)
                {
                    // Day count is the DayNumber difference: a date on the 15th after a previous
                    // payment on the 10th gives «за 5 дн.»; the same day gives 0 and a separate
                    // message.
                    if (п.ПроцентыС is { } от)
                        свои.Add(п.Дата == от
                            ? $"Процентов программа не насчитала: прошлый платёж — в тот же день, {от:dd.MM.yyyy}. " +
                              "Если банк их взял — впишите в «Из них проценты» из выписки."
                            : $"Проценты посчитаны программой — за {п.Дата.DayNumber - от.DayNumber} дн. " +
                              $"после {от:dd.MM.yyyy}. Сверьте с выпиской: банк считает от дня своего последнего платежа; " +
                              "если у него другие — впишите в «Из них проценты».");
                }
                // When the debt is paid off fully there is no future payment to compare, so the
                // hint is skipped.
                if ((платёжБанка.Text ?? string.Empty).Trim().Length == 0 && п.ДолгПосле > 0)
                    свои.Add(корочеСрок.IsChecked == true
                        ? $"«Платёж по банку» не вписан — платёж впереди оставлен прежним: {Показать(п.ПлатёжСтал)}, сократится срок. " +
                          "Если банк назвал другой — впишите его из графика банка."
                        : $"«Платёж по банку» не вписан — платёж впереди посчитан программой: {Показать(п.ПлатёжСтал)}. " +
                          "После платежа раньше срока банк называет свой — впишите его из графика банка, иначе следующие платежи разойдутся с банком.");

                // When the transfer already exists in the ledger, the preview tells the user it
                // will be split rather than written a second time.
                var вЛенте = п.ВЛенте is not null
                    ? $"Этот платёж уже в ленте — перевод {Показать(п.ПроцентыРаньше + п.ТелоРаньше)} от {п.Дата:dd.MM.yyyy} (из выписки или записан руками): " +
                      "программа разложит его на проценты и тело, второй раз не запишет." + nl + nl
                    : string.Empty;
                // The «after it» count subtracts one because the closed payment was among the
                // planned ones: ПлатежейБыло of 12 is shown as 11.
                итог.Text = вЛенте +
                    (свои.Count > 0 ? "Проверьте: " + string.Join(" ", свои) + nl + nl : string.Empty) +
                    $"Из {Показать(п.ПроцентыРаньше + п.ТелоРаньше)}: " +
                    $"проценты с прошлого платежа по {п.Дата:dd.MM.yyyy} — {Показать(п.ПроцентыРаньше)}, " +
                    $"в тело — {Показать(п.ТелоРаньше)}." + nl +
                    (п.ДолгПосле == 0
                        ? $"Долг {Показать(п.ДолгНаДату)} погашается полностью; плановые платежи после даты ({п.ПлатежейБыло}) уберутся."
                        : $"Долг: {Показать(п.ДолгНаДату)} → {Показать(п.ДолгПосле)}" + nl +
                          $"Платёж {закрыт:dd.MM.yyyy} закрыт этим платежом." + nl +
                          (следующий is null ? string.Empty
                              : $"Следующий — {следующий.Дата:dd.MM.yyyy}: {Показать(следующий.Платёж)} " +
                                $"(проценты {Показать(следующий.Проценты)}, тело {Показать(следующий.Тело)})" +
                                (п.НеУместилось > 0 ? $"; не уместилось процентов {Показать(п.НеУместилось)} — перейдут в следующий платёж" : string.Empty) + nl) +
                        "Платёж: " + $"{Показать(п.ПлатёжБыл)} → {Показать(п.ПлатёжСтал)}" + nl +
                        $"Платежей впереди после него: {п.ПлатежейБыло - 1} → {п.ПлатежейСтало}" + nl +
                        $"Процентов впереди: {Показать(п.ПроцентовБыло)} → {Показать(п.ПроцентовСтало)}") +
                    nl + nl + "Проценты банк мог насчитать на день-два иначе — впишите их из выписки. " +
                              "Плановые платежи после даты заменятся пересчитанными: если вы правили их суммы руками, правки уйдут." +
                    предупреждение;
                // This early-payment text replaces the generic one below entirely.
                return;
            }
            // Rate change or plain prepayment. The sign of Экономия picks the wording: 1500 shows
            // «экономия 1500», −1500 shows «больше на 1500», zero adds nothing.
            итог.Text = п.ДолгПосле == 0
                ? $"Долг на {п.Дата:dd.MM.yyyy}: {Показать(п.ДолгНаДату)} — погашается полностью. " +
                  $"Плановые платежи после даты ({п.ПлатежейБыло}) уберутся; " +
                  $"процентов впереди было {Показать(п.ПроцентовБыло)}."
                : $"Долг на {п.Дата:dd.MM.yyyy}: {Показать(п.ДолгНаДату)}" +
                  (п.ДолгПосле != п.ДолгНаДату ? $" → после досрочного {Показать(п.ДолгПосле)}" : string.Empty) + nl +
                  (п.СтавкаСтала != п.СтавкаБыла ? $"Ставка: {п.СтавкаБыла:0.###} % → {п.СтавкаСтала:0.###} %" + nl : string.Empty) +
                  $"Платёж: {Показать(п.ПлатёжБыл)} → {Показать(п.ПлатёжСтал)}" + nl +
                  $"Платежей впереди: {п.ПлатежейБыло} → {п.ПлатежейСтало}" + nl +
                  $"Процентов впереди: {Показать(п.ПроцентовБыло)} → {Показать(п.ПроцентовСтало)}" +
                  (п.Экономия > 0 ? $" — экономия {Показать(п.Экономия)}" : п.Экономия < 0 ? $" — больше на {Показать(-п.Экономия)}" : string.Empty) +
                  nl + nl + "Проценты с прошлого платежа до этой даты — по прежнему долгу и ставке — войдут в ближайший платёж. " +
                            "Плановые платежи после даты заменятся пересчитанными: если вы правили их суммы руками, правки уйдут." +
                  предупреждение;
        }

        // Банковский платёж необязателен: пусто — посчитается как раньше, ставкой.
        bool банковский(TextBox поле, string что, bool можноНоль, out long? значение, out string? беда)
        {
            // Empty input is valid and leaves значение null, meaning «use the program's
            // calculation».
            значение = null;
            беда = null;
            if ((поле.Text ?? string.Empty).Trim().Length == 0)
                return true;
            // Negative values are always rejected; zero passes only when можноНоль is true, so «0»
            // is accepted as interest but not as a payment.
            if (!Деньги.Разобрать(поле.Text, знаков, out var сей) || сей < 0 || (сей == 0 && !можноНоль))
            {
                беда = что;
                return false;
            }
            значение = сей;
            return true;
        }

        // Returns the change to preview or apply, or null with a message in беда; used both for
        // live previews and once more after confirmation.
        ИзменениеКредита? собрать(out string? беда)
        {
            беда = null;
            // Without a selected date nothing else is checked.
            if (дата.SelectedDate is not { } выбрана)
            {
                беда = "Выберите дату.";
                return null;
            }
            var день = DateOnly.FromDateTime(выбрана);

            if (пересчёт)
            {
                // Долг по банку пуст — банковского нет, так и передаётся: график пойдёт от долга по записям.
                long? долг = null;
                // A null Text makes the comparison false, so it is treated like an empty field.
                if (долгБанка.Text?.Trim().Length > 0)
                {
                    // Unlike банковский, zero is rejected here: the debt and payment in
                    // recalculation mode must be strictly positive when given.
                    if (!Деньги.Разобрать(долгБанка.Text, знаков, out var сей) || сей <= 0)
                    {
                        беда = "Долг по банку — число больше нуля, например 692297,40 (или оставьте поле пустым — от долга по записям).";
                        return null;
                    }
                    долг = сей;
                }

                // Новый платёж тоже необязателен.
                long? новыйПлатёж = null;
                if (платёжБанка.Text?.Trim().Length > 0)
                {
                    if (!Деньги.Разобрать(платёжБанка.Text, знаков, out var сей) || сей <= 0)
                    {
                        беда = "Платёж по банку — число больше нуля, например 48090 (или оставьте поле пустым).";
                        return null;
                    }
                    новыйПлатёж = сей;
                }

                // Recalculation carries a zero amount and no rate; only the reduce choice and the
                // two optional bank figures travel with it.
                return new ИзменениеКредита(день, 0, null, корочеСрок.IsChecked == true, null,
                    ТолькоПересчитать: true, ДолгПоБанку: долг, ПлатёжПоБанку: новыйПлатёж);
            }

            // A rate change ignores the amount, the bank fields, the checkbox and the radio
            // buttons.
            if (ставка)
            {
                if (!КредитМодель.РазобратьСтавку(новаяСтавка.Text ?? string.Empty, out var процент))
                {
                    беда = "Новая ставка — процент годовых от 0 до 100, например 9,5.";
                    return null;
                }
                // Ставка меняется при прежнем сроке.
                return new ИзменениеКредита(день, 0, процент, false);
            }

            // The error message depends on the checkbox only to name the field as the user sees
            // it.
            if (!Деньги.Разобрать(сумма.Text, знаков, out var досрочно) || досрочно <= 0)
            {
                беда = раньше.IsChecked == true ? "Сумма платежа — число больше нуля, например 50000." : "Сумма досрочного погашения — число больше нуля, например 200000.";
                return null;
            }
            // The bank payment is checked before the interest, so when both are wrong the payment
            // error is the one shown.
            if (!банковский(платёжБанка, "Платёж по банку — число больше нуля, например 48010 (или оставьте поле пустым).", false, out var банковскийПлатёж, out беда))
                return null;
            long? банковскиеПроценты = null;
            // Interest typed while the box is unchecked stays hidden and is not passed on.
            if (раньше.IsChecked == true)
            {
                if (!банковский(процентыБанка, "Проценты — число, например 38518,58 (или оставьте поле пустым — посчитаются сами).", true, out банковскиеПроценты, out беда))
                    return null;
            }

            // ЗапомнитьРаньшеСрока is set on every prepayment change, whether the box is checked
            // or not.
            return new ИзменениеКредита(день, досрочно, null, корочеСрок.IsChecked == true,
                ПлатёжПоБанку: банковскийПлатёж, РаньшеСрока: раньше.IsChecked == true, ПроцентыПоБанку: банковскиеПроценты)
            { ЗапомнитьРаньшеСрока = true };
        }

        // Every input change reruns the preview, and each run opens one database context.
        дата.SelectedDateChanged += (_, _) => пересчитать();
        сумма.TextChanged += (_, _) => пересчитать();
        новаяСтавка.TextChanged += (_, _) => пересчитать();
        долгБанка.TextChanged += (_, _) => пересчитать();
        платёжБанка.TextChanged += (_, _) => пересчитать();
        уменьшитьПлатёж.IsCheckedChanged += (_, _) => пересчитать();
        процентыБанка.TextChanged += (_, _) => пересчитать();
        корочеСрок.IsCheckedChanged += (_, _) => пересчитать();

        // The second field of the first row depends on the mode; recalculation also adds the bank
        // payment here.
        var строка = new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 12, Children =
            {
                Подпись("Дата", дата),
                пересчёт ? Подпись("Долг по банку на эту дату", долгБанка)
                : ставка ? Подпись("Новая ставка", новаяСтавка)
                         : Подпись("Сумма", сумма),
            },
        };
        if (пересчёт)
            строка.Children.Add(Подпись("Платёж по банку", платёжБанка));

        var тело = new StackPanel { Spacing = 10, Width = 600, Children =
        {
            new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, FontSize = 12.5,
                Text = пересчёт
                    ? "Плановые платежи после даты построятся заново от долга на эту дату — без записей по карте. " +
                      "Когда нужно: график разошёлся с банком, или «пробное» досрочное удалили из ленты и платежи надо вернуть. " +
                      "Долг по банку другой — впишите его."
                    : ставка
                    ? "С какой даты действует новая ставка. Плановые платежи после неё пересчитаются при прежнем сроке."
                    : "Когда и сколько внесено сверх графика. Программа запишет перевод на счёт кредита и пересчитает плановые платежи после этой даты. " +
                      "Платите каждый месяц за несколько дней до даты по графику, и банк проводит это досрочным — поставьте галку «Платёж раньше срока».",
            },
            строка,
        }};

        // Prepayment-only controls: the checkbox, then a row with the interest field and the bank
        // payment.
        if (!пересчёт && !ставка)
        {
            тело.Children.Add(раньше);
            var проценты = Подпись("Из них проценты", процентыБанка);
            проценты.IsVisible = раньше.IsChecked == true;
            тело.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal, Spacing = 12,
                Children = { проценты, Подпись("Платёж по банку", платёжБанка) },
            });
            // Toggling the box both shows or hides the interest field and reruns the preview,
            // because собрать reads the interest only while it is checked.
            раньше.IsCheckedChanged += (_, _) =>
            {
                проценты.IsVisible = раньше.IsChecked == true;
                пересчитать();
            };
        }

        // In recalculation mode the same two buttons get wording that names what will be
        // recalculated.
        if (пересчёт)
        {
            уменьшитьПлатёж.Content = "срок прежний — пересчитать платёж";
            корочеСрок.Content = "платёж прежний — пересчитать срок";
        }
        // For a rate change the term stays the same, so the choice is not offered.
        if (!ставка)
        {
            тело.Children.Add(уменьшитьПлатёж);
            тело.Children.Add(корочеСрок);
        }
        // The background is bound as a dynamic resource, so it follows changes of the «ФонГруппы»
        // resource.
        тело.Children.Add(new Border
        {
            Padding = new Thickness(12, 10), CornerRadius = new CornerRadius(6),
            Child = итог,
            [!Border.BackgroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ФонГруппы"),
        });

        // First preview before showing the dialog, so the summary area starts with either a result
        // or the first missing-input message.
        пересчитать();

        var диалог = new FAContentDialog
        {
            Title = пересчёт ? "Пересчитать график" : ставка ? "Сменить ставку" : "Досрочное погашение",
            Content = тело,
            PrimaryButtonText = "Пересчитать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Raises the dialog width limit so the 600-wide body fits.
        диалог.Resources["ContentDialogMaxWidth"] = 700d;
        // Cancelling keeps the dialog open with the current message visible.
        диалог.PrimaryButtonClick += (_, е) =>
        {
            // Ввод не разобран или предпросмотр на этой дате не прошёл — не подтверждать.
            if (последний is null)
                е.Cancel = true;
        };

        // Closing or cancelling returns false without touching the data.
        if (FAContentDialogResult.Primary != await диалог.ShowAsync(верх))
            return false;
        // The input is parsed again from the current fields rather than taken from последний.
        var изменение = собрать(out var что);
        if (изменение is null)
            return false;

        // When КопияПеред returns false, nothing is applied.
        if (!await Занятость.КопияПеред(верх, "пересчётом графика"))
            return false;

        // The change is applied on a fresh context inside ПокаИдёт, with сегодня passed on as the
        // current day.
        var работа = await Занятость.ПокаИдёт(верх, "Пересчитываю график…",
            _ =>
            {
                using var с = базы();
                return new СлужбаКредитов(с).ПрименитьИзменение(счётИд, изменение, сегодня);
            },
            сессия: Занятость.СессияОкна(верх));
        // Three outcomes fold into one ИтогЗаписи: an exception becomes its message, a run that
        // did not succeed or gave no value becomes Слова or a default text, otherwise the service
        // result is used.
        var исход = работа.Беда is { } беда1
            ? ИтогЗаписи.Плохо(new[] { new Возражение(string.Empty, $"Пересчитать не удалось: {беда1.Message}") })
            : !работа.Удалось || работа.Значение is null
                ? ИтогЗаписи.Плохо(new[] { new Возражение(string.Empty, работа.Слова ?? "Пересчёт не начался.") })
                : работа.Значение;
        // Success is the only path that returns true.
        if (исход.Удалось)
            return true;

        // All objection texts are joined with spaces into one wrapped message, and the method
        // returns false after the user closes it.
        await new FAContentDialog
            {
                Title = "Не получилось",
                Content = new TextBlock { Text = string.Join(" ", исход.Возражения.Select(в => в.Текст)), TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
                CloseButtonText = "Понятно",
            }.ShowAsync(верх);
        return false;
    }

    // Подпись над полем.
    private static Control Подпись(string подпись, Control поле) => new StackPanel
    {
        Spacing = 2,
        Children =
        {
            new TextBlock { Text = подпись, Classes = { "подпись" } },
            поле,
        },
    };
}
