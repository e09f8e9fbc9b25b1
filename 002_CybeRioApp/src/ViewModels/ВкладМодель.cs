/*
 * A deposit-wizard view model: it holds the raw text of the amount, rate, interest sum and term,
 * plus the open and end dates and the return flag. Every setter calls Пересчитать, which rebuilds
 * the Предпросмотр preview and clears Беда. The term in months and the end date are kept in step:
 * changing the months or the opening date moves the end date, and a hand-edited end date that no
 * longer matches clears the months. Открыть runs Собрать to validate and build ДанныеВклада, then
 * hands that data to СлужбаВкладов and turns any objections into Беда.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Мастер вклада: на одном листе всё, что ведёт договор — перевод на вклад,
/// проценты, возврат. Модель только собирает и проверяет внесённое; куда
/// деньгам идти и какие записи заводить, решает СлужбаВкладов.
/// </summary>
public sealed class ВкладМодель : ObservableObject
{
    private readonly КонтекстБазы _база;
    private readonly DateOnly _сегодня;

    /// <summary>Счёт, с которого деньги уходят на вклад.</summary>
    public ВыборСчёта Источник { get; }

    /// <summary>Статья процентных начислений — из доходных; по умолчанию —
    /// статья процентов, если она уже есть.</summary>
    public ВыборСтатьи Статья { get; }

    /// <summary>Символ валюты счёта — рядом с полем «Открыт».</summary>
    public string Символ => Источник.Счёт?.Символ ?? string.Empty;

    /// <summary>
    /// Falls back to two decimal places while no account is chosen; parsing and display both use
    /// it, so choosing an account re-parses the amounts through the PropertyChanged handler.
    /// </summary>
    private int Знаков => Источник.Счёт?.Знаков ?? 2;

    public ВкладМодель(КонтекстБазы база, DateOnly? сегодня = null)
    {
        _база = база;
        // Without an explicit date the local current date is used. It decides whether the preview
        // calls the transfer planned or done, and it is passed to СлужбаВкладов.Открыть.
        _сегодня = сегодня ?? DateOnly.FromDateTime(DateTime.Today);
        // The backing fields are set directly rather than through the setters, because the setters
        // call Пересчитать, which reads Источник before it exists. The 12-month default end
        // matches the initial "12" in _месяцев.
        _открыт = new DateTimeOffset(_сегодня.ToDateTime(TimeOnly.MinValue));
        _окончание = _открыт.AddMonths(12);
        Источник = new ВыборСчёта(база)
        {
            СвоёПриглашение = "с какого счёта кладёте",
        };
        // A different account changes both the currency symbol and the decimal places, so the
        // amounts are re-parsed and the preview is rebuilt.
        Источник.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName == nameof(ВыборСчёта.Выбранная))
            {
                OnPropertyChanged(nameof(Символ));
                Пересчитать();
            }
        };
        Статья = new ВыборСтатьи(база, ТипСтатьи.Доход);
        // Preselects the interest category only when one already exists; otherwise the income
        // selector starts empty.
        var процент = new СлужбаНачислений(база).СтатьяПроцентов();
        if (процент is { } гид)
        {
            Статья.ВстатьНа(гид);
        }

        Пересчитать();
    }

    private string _название = "Вклад";
    public string Название
    {
        get => _название;
        set { if (SetProperty(ref _название, value)) Пересчитать(); }
    }

    private string _сумма = string.Empty;
    /// <summary>Строка «на что кладём» — свободный ввод с калькулятором
    /// (принцип 17): 300000, 300 000,50, 2400+2100.</summary>
    public string Сумма
    {
        get => _сумма;
        set { if (SetProperty(ref _сумма, value)) Пересчитать(); }
    }

    private DateTimeOffset _открыт;
    public DateTimeOffset Открыт
    {
        get => _открыт;
        set
        {
            if (!SetProperty(ref _открыт, value))
            {
                return;
            }
            // Срок задан в месяцах — окончание сдвигается вслед за открытием
            if (int.TryParse(_месяцев, out var м) && м > 0 && м <= 600)
            {
                УстановитьОкончание(value.AddMonths(м));
            }

            Пересчитать();
        }
    }

    private string _месяцев = "12";
    /// <summary>Срок в месяцах — второй источник окончания;
    /// пусто — брать дату из календаря.</summary>
    public string Месяцев
    {
        get => _месяцев;
        set
        {
            if (!SetProperty(ref _месяцев, value))
            {
                return;
            }
            // Text that is out of range or not a number is still stored, but it leaves the end
            // date unchanged. An empty value means the calendar date is used.
            if (int.TryParse(value.Trim(), out var м) && м > 0 && м <= 600)
            {
                УстановитьОкончание(_открыт.AddMonths(м));
            }

            Пересчитать();
        }
    }

    private DateTimeOffset _окончание;
    public DateTimeOffset Окончание
    {
        get => _окончание;
        set
        {
            if (!SetProperty(ref _окончание, value))
            {
                return;
            }
            // Правка даты руками сбрасывает месяцы, если срок больше не ложится
            // на эту дату, чтобы надпись не расходилась.
            // _сверяем подавляет сброс, когда дату выставили мы сами из месяцев.
            if (!_сверяем
                && (!int.TryParse(_месяцев, out var м) || м <= 0 || м > 600
                    || _открыт.AddMonths(м).Date != value.Date))
            {
                _месяцев = string.Empty;
                OnPropertyChanged(nameof(Месяцев));
            }

            Пересчитать();
        }
    }

    /// <summary>Окончание ставится из срока — месяцы не сбрасываются.</summary>
    private bool _сверяем;

    /// <summary>
    /// The flag is raised only around this assignment, so the Окончание setter knows the date came
    /// from the months and does not clear them.
    /// </summary>
    private void УстановитьОкончание(DateTimeOffset дата)
    {
        _сверяем = true;
        Окончание = дата;
        _сверяем = false;
    }

    private string _ставка = string.Empty;
    public string Ставка
    {
        get => _ставка;
        set { if (SetProperty(ref _ставка, value)) Пересчитать(); }
    }

    private string _проценты = string.Empty;
    /// <summary>Проценты суммой, как написано в договоре, — главнее ставки;
    /// пока пусто — предпросмотр считает простые проценты по ставке.</summary>
    public string Проценты
    {
        get => _проценты;
        set { if (SetProperty(ref _проценты, value)) Пересчитать(); }
    }

    private bool _вернуть = true;
    /// <summary>Возврат внесённого и процентов на счёт-источник в день окончания.</summary>
    public bool Вернуть
    {
        get => _вернуть;
        set { if (SetProperty(ref _вернуть, value)) Пересчитать(); }
    }

    private string _предпросмотр = string.Empty;
    /// <summary>Плашка снизу мастера — на пальцах, что заведётся: перевод,
    /// проценты, возврат; суммы — в знаках своей валюты.</summary>
    public string Предпросмотр
    {
        get => _предпросмотр;
        private set => SetProperty(ref _предпросмотр, value);
    }

    private string? _беда;
    public string? Беда
    {
        get => _беда;
        // ЕстьБеда is notified on every assignment, even when the text did not change.
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    public bool ЕстьБеда => _беда != null;

    private DateOnly ДатаОткрытия => DateOnly.FromDateTime(Открыт.Date);
    private DateOnly ДатаОкончания => DateOnly.FromDateTime(Окончание.Date);

    /// <summary>
    /// Empty or blank text fails with 0. Text with calculator operators goes to Калькулятор,
    /// anything else to Деньги.Разобрать, both with the current Знаков.
    /// </summary>
    private bool ПонятьДеньги(string текст, out long сумма)
    {
        текст = текст.Trim();
        сумма = 0;

        return текст.Length > 0
            && (Калькулятор.ЭтоВыражение(текст)
                ? Калькулятор.Вычислить(текст, Знаков, out сумма)
                : Деньги.Разобрать(текст, Знаков, out сумма));
    }

    /// <summary>Собрать и проверить внесённое; null и текст Беда, если нет.</summary>
    public ДанныеВклада? Собрать()
    {
        // The checks run in a fixed order, and only the first failure is reported.
        string? беда = null;
        int? ставка = null;
        long? процент = null;

        if (Источник.Счёт is null)
        {
            беда = "Выберите счёт, с которого кладёте деньги на вклад.";
        }
        else if (Название.Trim().Length == 0)
        {
            беда = "Назовите вклад — например, по банку: «Вклад Сбер 12 мес».";
        }
        else if (!ПонятьДеньги(Сумма, out var вносим) || вносим <= 0)
        {
            беда = "Сколько кладёте — число больше нуля, например 300000.";
        }
        else if (ДатаОкончания <= ДатаОткрытия)
        {
            беда = "Окончание — позже дня открытия: укажите срок в месяцах или дату.";
        }
        else if (Проценты.Trim().Length > 0 && (!ПонятьДеньги(Проценты, out var p) || p < 0))
        {
            беда = "Проценты суммой — число, например 24500. Или оставьте пустым и укажите ставку.";
        }
        else if (Ставка.Trim().Length > 0 && !КарточкаСчёта.РазобратьСтавку(Ставка, out var ст))
        {
            беда = "Ставка — процент годовых, например 16 или 15,5.";
        }

        if (беда is not null)
        {
            Беда = беда;
            return null;
        }

        // The parse is repeated because out variables from the else-if chain are not definitely
        // assigned here. An interest sum outranks the rate, so when both are filled ставка stays
        // null.
        if (Проценты.Trim().Length > 0 && ПонятьДеньги(Проценты, out var сумм))
        {
            процент = сумм;
        }
        else if (Ставка.Trim().Length > 0 && КарточкаСчёта.РазобратьСтавку(Ставка, out var с))
        {
            ставка = с;
        }

        // Already validated above, so this parse succeeds and only recovers the value.
        ПонятьДеньги(Сумма, out var внесли);

        Беда = null;
        return new ДанныеВклада(
            Название.Trim(),
            Источник.Счёт!.Ид,
            внесли,
            ДатаОткрытия,
            ДатаОкончания,
            ставка,
            процент,
            Статья.Статья?.Ид,
            Вернуть);
    }

    public ОткрытыйВклад? Открыть()
    {
        if (Собрать() is not { } данные)
        {
            return null;
        }

        // On failure the objection texts are joined with spaces into Беда. It stays visible until
        // the next field edit, because Пересчитать clears it.
        var (открытый, возражения) = new СлужбаВкладов(_база).Открыть(данные, _сегодня);
        if (открытый is null)
        {
            // причины разборные, не общее «вы указали неверно» (принцип 6)
            Беда = string.Join(" ", возражения.Select(в => в.Текст));
        }

        return открытый;
    }

    /// <summary>
    /// The symbol and its space are appended only when the account has a symbol.
    /// </summary>
    private string Показать(long сумма) =>
        Деньги.Показать(сумма, Знаков, true) + (Символ.Length > 0 ? " " + Символ : string.Empty);

    private void Пересчитать()
    {
        // Поле поправили — прежняя беда о нём больше не про то, что внесено.
        Беда = null;
        // Without an account or a positive amount there is nothing to describe, so only a hint is
        // shown.
        if (Источник.Счёт is null || !ПонятьДеньги(Сумма, out var вносим) || вносим <= 0)
        {
            Предпросмотр = "Укажите счёт и сумму — здесь появится, что именно заведётся.";
            return;
        }

        if (ДатаОкончания <= ДатаОткрытия)
        {
            Предпросмотр = "Окончание должно быть позже открытия.";
            return;
        }

        long проценты = 0;
        string пояснение = string.Empty;
        // Same priority as Собрать: an unparseable interest sum falls through to the rate instead
        // of showing an error.
        if (Проценты.Trim().Length > 0 && ПонятьДеньги(Проценты, out var список))
        {
            проценты = список;
        }
        else if (Ставка.Trim().Length > 0 && КарточкаСчёта.РазобратьСтавку(Ставка, out var ставка))
        {
            // This is an estimate; the day count is the DayNumber difference, so a 365-day term
            // shows "365 дн." alongside it.
            проценты = СлужбаВкладов.ПростыеПроценты(вносим, ставка, ДатаОткрытия, ДатаОкончания);
            пояснение = $" (оценка: {ДатаОкончания.DayNumber - ДатаОткрытия.DayNumber} дн. по ставке; точную сумму из договора можно вписать вместо ставки)";
        }

        var ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
        var конец = ДатаОкончания.ToString("d MMMM yyyy", ru);
        // Only an opening date after _сегодня counts as planned; today or earlier reads as already
        // carried out.
        var сейчас = ДатаОткрытия > _сегодня
            ? $"Перевод {Показать(вносим)} на вклад {ДатаОткрытия.ToString("d MMMM", ru)} — запланирован."
            : $"Перевод {Показать(вносим)} на вклад — проведён {ДатаОткрытия.ToString("d MMMM", ru)}.";
        var про = проценты > 0
            ? $" {конец} придут проценты {Показать(проценты)}{пояснение}."
            : " Проценты не заведутся — укажите ставку или сумму.";
        // Returns principal plus interest; with no interest it returns just the deposited amount.
        var обратно = Вернуть
            ? $" В тот же день {Показать(вносим + проценты)} вернутся на «{Источник.Счёт.Название}»."
            : " Деньги останутся на вкладе.";

        Предпросмотр = сейчас + про + обратно + " Плановые записи — в «Запланировано».";
    }
}
