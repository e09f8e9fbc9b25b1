/*
 * Builds and shows a form for one "what if" trial: a spending or income (one-off or monthly), a
 * loan, or a percentage change to income or spending. When an id is given, the form is filled from
 * the stored trial instead. Показать creates only the fields the chosen kind needs, and for a loan
 * it recalculates the payment line as the user types. It then passes the form a save callback that
 * returns a message text for bad input, or else the result of the model's ЗаписатьПримерку.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Примерка «что если»: трата или доход (разово или каждый месяц), кредит,
/// изменение доходов или трат на сколько-то процентов. В учёт не записывается.
/// </summary>
public static class ДиалогПримерки
{
    /// <summary>
    /// Russian formatting uses a comma as the decimal separator, so Дробь turns dots into commas
    /// before parsing. It also strips spaces and "%": "1 250.5 %" becomes "1250,5" and parses to
    /// 1250.5.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Название вида примерки одним-двумя словами.</summary>
    public static string Подпись(ВидПримерки вид) => вид switch
    {
        ВидПримерки.Трата => "Трата",
        ВидПримерки.Доход => "Доход",
        ВидПримерки.Кредит => "Кредит",
        ВидПримерки.Доходы => "Доходы изменятся",
        _ => "Траты изменятся",
    };

    /// <summary>«1250.5», «1250,5», «1250».</summary>
    private static bool Дробь(string текст, out decimal число) =>
        decimal.TryParse(
            (текст ?? string.Empty).Trim().Replace('.', ',').Replace("%", string.Empty).Replace(" ", string.Empty),
            NumberStyles.Number, Русская, out число);

    /// <summary>«−20», «20-», «+15», «15» — проценты; знак «−» бывает и тире, и дефисом.</summary>
    private static bool Проценты(string текст, out int число) =>
        int.TryParse(
            (текст ?? string.Empty)
            .Replace('−', '-').Replace('–', '-')
            .Replace("%", string.Empty).Replace(" ", string.Empty)
            .Replace("+", string.Empty),
            NumberStyles.AllowLeadingSign, Русская, out число);

    /// <summary>День поля или, если поле пусто, запасной.</summary>
    private static DateOnly День(CalendarDatePicker поле, DateOnly запасной) =>
        поле.SelectedDate is { } дата ? DateOnly.FromDateTime(дата) : запасной;

    /// <summary>
    /// CalendarDatePicker works with DateTime, so a DateOnly becomes midnight of that day.
    /// </summary>
    private static DateTime ВДату(DateOnly д) => д.ToDateTime(TimeOnly.MinValue);

    /// <summary>Показывает или прячет строку формы, в которой стоит поле.</summary>
    private static void Показывать(Control поле, bool видно)
    {
        // The parent container is hidden, not the field, so the whole row, label included,
        // disappears. A field without a Control parent is left as is.
        if (поле.Parent is Control над)
        {
            над.IsVisible = видно;
        }
    }

    /// <summary>
    /// Показывает форму новой примерки или, по <paramref name="ид"/>, правки записанной.
    /// Запись — через <see cref="ПрогнозМодель.ЗаписатьПримерку"/>.
    /// </summary>
    public static async Task<bool> Показать(ПрогнозМодель модель, ВидПримерки вид, Guid? ид = null, TopLevel? над = null)
    {
        // When editing, the stored trial's kind wins over the kind passed in.
        Примерка? была = ид is { } ш ? модель.Примерку(ш) : null;
        вид = была?.Вид ?? вид;
        // Amounts are long values, turned into and out of text with the main currency's decimal
        // digit count; Суммой shows them that way.
        var (символ, знаков) = модель.ОсновнаяВалюта;
        string Суммой(long с) => Деньги.Показать(с, знаков, false);
        DateOnly сегодня = DateOnly.FromDateTime(DateTime.Today);
        // The first day of the month after today is the default start date. AddMonths moves a
        // December date into January of the next year.
        DateOnly апрель = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(1);
        Форма форма = new()
        {
            Над = над,
        };
        // The name is prefilled only when editing; the hint text depends on the kind.
        TextBox название = форма.Текст(
            "",
            ид == null ? null : была?.Название,
            вид switch
            {
                ВидПримерки.Трата => "Ремонт ванной, отпуск",
                ВидПримерки.Доход => "Премия, подработка",
                ВидПримерки.Кредит => "Машина в кредит",
                ВидПримерки.Доходы => "Без работы, прибавка",
                _ => "Переезд, ребёнок в садик",
            });
        // Only the fields of the chosen kind get created; the rest stay null, and the save
        // callback uses null-forgiving access only in the branch that created them.
        TextBox? сумма = null;
        TextBox? ставка = null;
        TextBox? срок = null;
        TextBox? процент = null;
        CheckBox? ежемесячно = null;
        RadioButton? наВещь = null;
        RadioButton? наСчёт = null;
        // Every branch assigns когда and по, so both are definitely assigned before the callback
        // captures them.
        CalendarDatePicker когда;
        CalendarDatePicker по;
        switch (вид)
        {
            case ВидПримерки.Трата or ВидПримерки.Доход:
                сумма = форма.Число(
                    $"Сколько, {символ}",
                    была == null ? null : Суммой(была.Сумма),
                    вид == ВидПримерки.Трата ? "150 000" : "50 000");
                когда = форма.Дата("Когда", ВДату(была?.С ?? апрель));
                CheckBox галка = форма.Галка("Каждый месяц — тем же числом", была?.Ежемесячно ?? false);
                // The end date only makes sense for a repeating trial, so its row is shown only
                // while the monthly box is ticked and follows every toggle.
                CalendarDatePicker До =
                    форма.Дата("По", была?.По is { } д ? ВДату(д) : (DateTime?)null);
                До.PlaceholderText = "без конца";
                Показывать(До, галка.IsChecked.GetValueOrDefault());
                галка.IsCheckedChanged += (_, _) => Показывать(До, галка.IsChecked.GetValueOrDefault());
                ежемесячно = галка;
                по = До;
                форма.Пояснение(вид == ВидПримерки.Трата
                    ? "Разовая — к дню («ремонт в мае»), каждый месяц — новый постоянный платёж («аренда с марта»). В учёт не записывается."
                    : "Разовый — к дню («премия в декабре»), каждый месяц — прибавка или подработка. В учёт не записывается.");
                break;
            case ВидПримерки.Кредит:
                сумма = форма.Число(
                    $"Сколько берёте, {символ}",
                    была == null ? null : Суммой(была.Сумма),
                    "1 000 000");
                ставка = форма.Число(
                    "Ставка, % годовых",
                    была?.Ставка is { } с ? с.ToString("0.##", Русская) : null,
                    "18");
                срок = форма.Число(
                    "Срок, месяцев",
                    была?.Месяцев is { } м ? м.ToString() : null,
                    "60 — пять лет");
                когда = форма.Дата("Когда берёте", ВДату(была?.С ?? апрель));
                // A fresh group name per dialog keeps these three buttons a group of their own,
                // apart from radio buttons elsewhere.
                string наЧто = "наЧто" + Guid.NewGuid().ToString("N");
                // A new loan defaults to "the item stays". A stored one maps back as follows:
                // purchase with item kept, purchase with item not kept, or money to the account
                // when НаПокупку is false.
                RadioButton вещь = new()
                {
                    GroupName = наЧто,
                    Content = ДиалогПримерки.Надпись("на вещь — она остаётся (машина, квартира)"),
                    IsChecked = была == null || (была.НаПокупку && была.ВещьОстаётся),
                };
                RadioButton трата = new()
                {
                    GroupName = наЧто,
                    Content = ДиалогПримерки.Надпись("на покупку-трату (ремонт, отпуск)"),
                    IsChecked = была is { НаПокупку: true, ВещьОстаётся: false },
                };
                RadioButton наСчётКредита = new()
                {
                    GroupName = наЧто,
                    Content = ДиалогПримерки.Надпись("деньги — на счёт"),
                    IsChecked = была is { НаПокупку: false },
                };
                форма.Своё("На что", new StackPanel
                {
                    Spacing = 2,
                    Children = { вещь, трата, наСчётКредита },
                });
                наВещь = вещь;
                наСчёт = наСчётКредита;
                TextBlock платёж = форма.Своё("Платёж", new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Classes = { "сумма" },
                });
                // Shows the monthly payment and total interest only when amount > 0, rate is
                // within 0..100 and term is within 1..600 months. For example, a term of "601" or
                // an empty rate shows the prompt instead.
                void СчитатьКредит()
                {
                    if (CybeRio.Core.Деньги.Разобрать(сумма.Text?.Trim() ?? string.Empty, знаков, out long с)
                        && с > 0
                        && Дробь(ставка.Text, out var ст)
                        && ст >= 0
                        && ст <= 100
                        && int.TryParse(срок.Text?.Trim(), out int мес)
                        && мес is >= 1 and <= 600)
                    {
                        // A throwaway loan trial dated today, used only to get the payment
                        // schedule; it is never saved.
                        Примерка проба = new()
                        {
                            Вид = ВидПримерки.Кредит,
                            Сумма = с,
                            Ставка = ст,
                            Месяцев = мес,
                            С = сегодня,
                        };
                        // Overpayment is the sum of the interest parts of every scheduled payment.
                        long переплата = 0;
                        foreach (ПлатёжПримерки п in СлужбаПримерки.График(проба))
                        {
                            переплата += п.Проценты;
                        }

                        платёж.Text = $"≈ {Суммой(СлужбаПримерки.ПлатёжКредита(с, ст, мес))}\u00A0{символ} в месяц, " +
                            $"переплата ≈ {Суммой(переплата)}\u00A0{символ}";
                    }
                    else
                    {
                        платёж.Text = "впишите сумму, ставку и срок";
                    }
                }

                сумма.TextChanged += (_, _) => СчитатьКредит();
                ставка.TextChanged += (_, _) => СчитатьКредит();
                срок.TextChanged += (_, _) => СчитатьКредит();
                // One call up front fills the payment line for a loan opened for editing, before
                // any typing.
                СчитатьКредит();
                форма.Пояснение(
                    "Платёж — равными долями, как у банка, первый — через месяц. График года — по кошельку: " +
                    "в день покупки из кошелька ничего не уходит (платит банк), дальше каждый месяц — платёж целиком. " +
                    "Капитал: вещь остаётся — на покупке не падает, дальше только на проценты; покупка-трата — падает на всю сумму. " +
                    "В учёт не записывается.");
                // A loan has no end-date row; this picker is never added to the form and only
                // keeps по assigned.
                по = new CalendarDatePicker();
                break;
            default:
                // Stored percents are shown with a sign: positive gets "+", anything else the "−"
                // sign. Zero shows as "−0", which Проценты still reads back as 0 because it maps
                // "−" to "-".
                процент = форма.Число(
                    "На сколько, %",
                    была?.Процент is { } то ? $"{(то > 0 ? "+" : "−")}{Math.Abs(то)}" : null,
                    вид == ВидПримерки.Доходы ? "−20, −100 — без дохода" : "+15, −10");
                когда = форма.Дата("С", ВДату(была?.С ?? апрель));
                по = форма.Дата("По", была?.По is { } конец ? ВДату(конец) : (DateTime?)null);
                по.PlaceholderText = "без конца";
                форма.Пояснение(вид == ВидПримерки.Доходы
                    ? "От обычного дохода месяца по прогнозу: «−100» с января по март — три месяца без дохода. В учёт не записывается."
                    : "От обычных трат месяца по прогнозу: «+15» — жизнь станет дороже на 15 %. В учёт не записывается.");
                break;
        }

        // A new trial is titled by its kind in lower case; an edited one by its own name.
        string заголовок = была == null
            ? $"Что если — {Подпись(вид).ToLower(Русская)}"
            : была.Название;
        return await форма.Показать(заголовок, была == null ? "Примерить" : "Записать", () =>
        {
            // Editing keeps the id and the enabled flag. A new trial gets a time-ordered version-7
            // GUID and starts enabled. An empty start date falls back to today.
            Примерка новая = new()
            {
                Ид = была?.Ид ?? Guid.CreateVersion7(),
                Название = название.Text ?? string.Empty,
                Вид = вид,
                Включена = была?.Включена ?? true,
                С = День(когда, сегодня),
            };
            if (сумма != null)
            {
                string т = сумма.Text?.Trim() ?? string.Empty;
                // The amount must parse and be positive. Empty text and unreadable text get
                // different messages.
                if (!CybeRio.Core.Деньги.Разобрать(т, знаков, out long с) || с <= 0)
                {
                    return т.Length == 0 ? "Впишите сумму." : $"«{т}» — не сумма: «150 000» или «1 250,50».";
                }

                новая.Сумма = с;
            }

            if (вид == ВидПримерки.Кредит)
            {
                if (!Дробь(ставка!.Text, out decimal ст))
                {
                    return "Ставка — числом процентов годовых: «18», «0» — рассрочка.";
                }

                if (!int.TryParse(срок!.Text?.Trim(), out int мес))
                {
                    return "Срок — числом месяцев: «60».";
                }

                новая.Ставка = ст;
                новая.Месяцев = мес;
                // The two flags encode the three radio choices. Money to the account makes
                // НаПокупку false, and only "item stays" sets ВещьОстаётся.
                новая.НаПокупку = !наСчёт!.IsChecked.GetValueOrDefault();
                новая.ВещьОстаётся = наВещь!.IsChecked.GetValueOrDefault();
            }
            else if (вид is ВидПримерки.Трата or ВидПримерки.Доход)
            {
                новая.Ежемесячно = ежемесячно!.IsChecked.GetValueOrDefault();
                // A one-off trial never keeps an end date, even if the hidden picker still holds
                // one.
                новая.По = новая.Ежемесячно
                    ? по.SelectedDate is { } д ? DateOnly.FromDateTime(д) : null
                    : null;
            }
            else
            {
                // Проценты drops "+", "%" and spaces, so "+15 %" reads as 15 and "−20" as -20.
                if (!ДиалогПримерки.Проценты(процент!.Text, out int то))
                {
                    return "На сколько — числом процентов: «−20», «+15».";
                }

                новая.Процент = то;
                новая.По = по.SelectedDate is { } д ? DateOnly.FromDateTime(д) : null;
            }

            // The model's result becomes the callback's result for the form.
            return модель.ЗаписатьПримерку(новая);
        });
    }

    /// <summary>
    /// Wrapping text lets the long radio-button labels break over lines instead of widening the
    /// form.
    /// </summary>
    internal static TextBlock Надпись(string текст)
    {
        return new TextBlock
        {
            Text = текст,
            TextWrapping = TextWrapping.Wrap,
        };
    }
}
