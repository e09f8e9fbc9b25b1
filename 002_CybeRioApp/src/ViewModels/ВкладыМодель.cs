/*
 * Builds the deposits tab by reading a deposit summary and a 12-month yield from the database on
 * each refresh, then turning them into display rows and Russian sentences exposed as observable
 * properties. Перечитать is the central path: it opens a context and loads the base currency's
 * symbol and decimal places, which Показать, ПоказатьЦелую and Множитель all depend on. It then
 * fills the bank and deposit rows and the hints, and passes the yield to ПоказатьДоходность. A
 * re-read is triggered when Активен becomes true, after a valid threshold is saved, and after
 * Подставить applies suggestions inside an undo action. Click handlers only forward account ids
 * through ПоказатьСчёт.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Вкладка «Вклады»: суммы по банкам рядом с порогом страхования, сроки вкладов, доходность за
/// 12 месяцев бок о бок с инфляцией и ключевой ставкой, оценка налога на проценты и предложения
/// банка и срока из названий счетов.
/// </summary>
public sealed class ВкладыМодель : ObservableObject
{
    /// <summary>Открывает карточку счёта по его идентификатору.</summary>
    public Action<Guid>? ПоказатьСчёт { get; set; }

    /// <summary>Вызывается после того, как подставлены банк и срок.</summary>
    public Action? ПослеИзменения { get; set; }

    /// <summary>
    /// Every operation opens its own short-lived context from this session and disposes it before
    /// returning.
    /// </summary>
    private readonly СессияБазы _сессия;
    /// <summary>
    /// Each re-read takes its "today" only from this delegate, so the deadlines and the yield
    /// window follow whatever date it returns.
    /// </summary>
    private readonly Func<DateOnly> _сегодня;
    /// <summary>
    /// Only a change of value matters: setting true again while already active does not re-read.
    /// </summary>
    private bool _активен;
    /// <summary>
    /// Suggestion count from the last re-read; ЕстьПредложения is computed from it and is raised by
    /// hand because it has no setter.
    /// </summary>
    private int _предложений;
    private bool _естьСтавкиДоходности;

    private List<СтрокаБанка> _банки = [];
    private List<СтрокаВклада> _вклады = [];
    private string _итог = string.Empty;
    private string _порог = string.Empty;
    private string _безБанка = string.Empty;
    private string _брокерские = string.Empty;
    private string _предложения = string.Empty;
    /// <summary>
    /// Empty until the first re-read, and stays empty when there is no base currency, so amounts
    /// then appear without a unit.
    /// </summary>
    private string _символ = string.Empty;
    /// <summary>
    /// Defaults to 2 until Перечитать reads the base currency; a threshold typed before any re-read
    /// is therefore scaled as if there were two decimals.
    /// </summary>
    private int _знаков = 2;

    private List<СтрокаМесяцаДоходности> _месяцыДоходности = [];
    private List<СтрокаВкладаДоходности> _вкладыДоходности = [];
    private string _итогДоходности = string.Empty;
    private string _сравнениеДоходности = string.Empty;
    private string _пояснениеДоходности = string.Empty;
    private string _налогДоходности = string.Empty;

    public ВкладыМодель(СессияБазы сессия, Func<DateOnly>? сегодня = null)
    {
        _сессия = сессия;
        _сегодня = сегодня ?? (() => DateOnly.FromDateTime(DateTime.Today));
    }

    /// <summary>Видна ли вкладка: при включении данные перечитываются.</summary>
    public bool Активен { get => _активен; set { if (_активен != value) { _активен = value; if (value) Перечитать(); } } }

    /// <summary>
    /// The Есть/Нет flags derive from the list, so they are raised after every assignment, even
    /// when SetProperty saw the same reference.
    /// </summary>
    public List<СтрокаБанка> Банки { get => _банки; private set { SetProperty(ref _банки, value); OnPropertyChanged(nameof(ЕстьБанки)); OnPropertyChanged(nameof(НетБанков)); } }
    public List<СтрокаВклада> Вклады { get => _вклады; private set { SetProperty(ref _вклады, value); OnPropertyChanged(nameof(ЕстьВклады)); OnPropertyChanged(nameof(НетВкладов)); } }

    public bool ЕстьБанки => _банки.Count > 0;
    public bool НетБанков => _банки.Count == 0;
    public bool ЕстьВклады => _вклады.Count > 0;
    public bool НетВкладов => _вклады.Count == 0;

    public string Итог { get => _итог; private set => SetProperty(ref _итог, value); }

    /// <summary>Порог страхования в целых единицах базовой валюты: верное значение сразу сохраняется.</summary>
    public string ПорогТекст
    {
        get => _порог;
        set
        {
            if (value == _порог) return;
            // Accepts whole units from 1 up to 999 999 999 999. With 2 decimals, "1 400 000" is
            // stored as 1 400 000 × 100 = 140 000 000 minor units. Invalid input leaves the
            // setting untouched; raising the property makes the bound field show the stored text
            // again.
            if (long.TryParse(ПорогИзТекста(value), out long целые) && целые > 0 && целые < 1_000_000_000_000)
            {
                using (var к = _сессия.СоздатьКонтекст())
                    Настройки.ПорогСтрахования.Записать(к, целые * Множитель);
                // The re-read recomputes the bank notes against the new threshold and rewrites
                // _порог from the stored value.
                Перечитать();
            }
            else
                OnPropertyChanged(nameof(ПорогТекст));
        }
    }

    public string ПодсказкаБезБанка { get => _безБанка; private set { SetProperty(ref _безБанка, value); OnPropertyChanged(nameof(ЕстьБезБанка)); } }
    public bool ЕстьБезБанка => _безБанка.Length > 0;
    public string ПодсказкаБрокерских { get => _брокерские; private set { SetProperty(ref _брокерские, value); OnPropertyChanged(nameof(ЕстьБрокерские)); } }
    public bool ЕстьБрокерские => _брокерские.Length > 0;
    public string ПодписьПредложений { get => _предложения; private set => SetProperty(ref _предложения, value); }
    public bool ЕстьПредложения => _предложений > 0;

    public string НалогДоходности { get => _налогДоходности; private set => SetProperty(ref _налогДоходности, value); }
    public List<СтрокаМесяцаДоходности> МесяцыДоходности { get => _месяцыДоходности; private set => SetProperty(ref _месяцыДоходности, value); }
    public List<СтрокаВкладаДоходности> ВкладыДоходности { get => _вкладыДоходности; private set { SetProperty(ref _вкладыДоходности, value); OnPropertyChanged(nameof(ЕстьДоходность)); OnPropertyChanged(nameof(НетДоходности)); } }
    public bool ЕстьДоходность => _вкладыДоходности.Count > 0;

    public bool ЕстьСтавкиДоходности { get => _естьСтавкиДоходности; private set => SetProperty(ref _естьСтавкиДоходности, value); }

    public bool НетДоходности => _вкладыДоходности.Count == 0;
    public string ИтогДоходности { get => _итогДоходности; private set => SetProperty(ref _итогДоходности, value); }
    public string СравнениеДоходности { get => _сравнениеДоходности; private set => SetProperty(ref _сравнениеДоходности, value); }
    public string ПояснениеДоходности { get => _пояснениеДоходности; private set => SetProperty(ref _пояснениеДоходности, value); }

    /// <summary>Оставляет в тексте порога только цифры целой части: одна-две цифры после последней
    /// запятой или точки считаются копейками и отбрасываются.</summary>
    public static string ПорогИзТекста(string текст)
    {
        // Null is treated as empty, which yields an empty string and fails the parse in the
        // setter.
        var остаток = (текст ?? string.Empty).Trim();
        // Only the last separator is examined. "1 400 000,50" has the two digits "50" after it, so
        // they are cut, giving "1400000". "1.400.000" has three digits after the last dot, so it
        // is kept whole.
        var хвост = остаток.LastIndexOfAny([',', '.']);
        if (хвост >= 0)
        {
            var копейки = остаток[(хвост + 1)..].Trim();
            if (копейки.Length is 1 or 2 && копейки.All(char.IsDigit))
                остаток = остаток[..хвост];
        }
        // Every non-digit is dropped, including spaces and a minus sign, so "-5" becomes "5".
        return new string(остаток.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Converts whole units to minor units, for example 10² = 100 for two decimals.
    /// </summary>
    private long Множитель => (long)Math.Pow(10, _знаков);

    /// <summary>Перечитывает сводку вкладов и доходность на сегодня.</summary>
    public void Перечитать()
    {
        using var к = _сессия.СоздатьКонтекст();
        var сегодня = _сегодня();
        var валюты = new СлужбаКурсов(к);
        // Prefers the currency symbol; falls back to the code when the symbol is empty.
        _символ = валюты.Базовая is { } б ? (б.Символ.Length > 0 ? б.Символ : б.Код) : string.Empty;
        _знаков = валюты.Базовая?.ЗнаковПослеЗапятой ?? 2;

        var с = new ОбзорВкладов(к).Собрать(сегодня);

        Банки = [.. с.Банки.Select(банк => Строка(банк, с.Порог))];
        // Only banks strictly above the threshold count; a bank exactly at it is "within".
        var сверхПорога = с.Банки.Count(банк => банк.Сумма > с.Порог);
        // Example: three banks with one above the threshold give "В 3 банках — … ; сверх порога —
        // в одном."
        Итог = с.Банки.Count == 0
            ? string.Empty
            : (с.Банки.Count == 1 ? "В одном банке" : $"В {с.Банки.Count} {Склонить(с.Банки.Count, "банке", "банках", "банках")}")
              + " — " + Показать(с.Банки.Sum(банк => банк.Сумма))
              + (сверхПорога == 0 ? "; везде в пределах порога." : "; сверх порога — в " + (сверхПорога == 1 ? "одном" : сверхПорога.ToString()) + ".");

        Вклады = [.. с.Вклады.Select(вклад => Строка(вклад, сегодня))];
        // Writes the field directly rather than through ПорогТекст, which would save the setting
        // again and start another re-read.
        _порог = Деньги.ПоказатьЦелую(с.Порог, _знаков);
        OnPropertyChanged(nameof(ПорогТекст));

        // At most five names are quoted; with seven accounts the text ends "и ещё 2".
        var имена = string.Join(", ", с.БезБанка.Take(5).Select(х => "«" + х.Название + "»"))
                    + (с.БезБанка.Count > 5 ? $" и ещё {с.БезБанка.Count - 5}" : string.Empty);
        // The fill-from-names button is mentioned only when at least one suggestion exists.
        var почему = " ставится в карточке счёта («Изменить…»)"
                     + (с.Предложений > 0 ? " или кнопкой «Заполнить из названий…»." : ".");
        ПодсказкаБезБанка = с.БезБанка.Count switch
        {
            0 => string.Empty,
            1 => "Без банка — счёт с деньгами, похожий на банковский: " + имена + ". В суммы банков он не вошёл: банк" + почему,
            _ => $"Без банка — {с.БезБанка.Count} {Склонить(с.БезБанка.Count, "счёт", "счёта", "счетов")} с деньгами, похожих на банковские: {имена}. "
                 + "В суммы банков они не вошли: банк" + почему,
        };

        // Brokerage balances with no base-currency value add 0 to the shown sum.
        ПодсказкаБрокерских = с.Брокерские.Count == 0 ? string.Empty
            : $"Брокерские счета и ИИС не застрахованы — в суммы банков не входят: {с.Брокерские.Count} {Склонить(с.Брокерские.Count, "счёт", "счёта", "счетов")}, {Показать(с.Брокерские.Sum(х => х.ВБазовой ?? 0))}.";

        _предложений = с.Предложений;
        ПодписьПредложений = _предложений == 0
            ? string.Empty
            : $"В названиях {_предложений} {Склонить(_предложений, "счёта", "счетов", "счетов")} найдены банк или дата окончания — их можно подставить разом, просмотрев список.";
        OnPropertyChanged(nameof(ЕстьПредложения));

        // Passes Показать so yield amounts use the base currency's symbol and decimals.
        ПоказатьДоходность(new ДоходностьВкладов(к).Посчитать(сегодня), Показать);
    }

    private void ПоказатьДоходность(ДоходностьЗаГод д, Func<long, string> б)
    {
        // A missing percentage is shown as a dash rather than 0.
        string П(double? процент) => процент is { } п ? п.ToString("0.0", Русская) + " %" : "—";
        string ПодписьМесяца(int год, int месяц) => $"{Русская.DateTimeFormat.MonthNames[месяц - 1]} {год}";

        // True when any deposit has its own rate, or when the key rate is known and there is at
        // least one deposit; with no deposits Any returns false.
        var ставки = д.Вклады.Any(в => в.СтавкаСотых != null || д.Ключевая != null);
        ЕстьСтавкиДоходности = ставки;
        // An incomplete month is labelled with the day of the period end, for example "(по 15-е)".
        // A month with zero interest shows a dash and "0 %" instead of a computed yield.
        МесяцыДоходности = [.. д.Месяцы.Select(м => new СтрокаМесяцаДоходности(
            ПодписьМесяца(м.Год, м.Месяц) + (м.Неполный ? $" (по {д.По.Day}-е)" : string.Empty),
            б(м.СреднийОстаток), м.Проценты == 0 ? "—" : б(м.Проценты),
            м.Проценты == 0 ? "0 %" : П(м.Доходность),
            П(м.Ставка),
            П(м.Ключевая),
            м.Неполный, м.Проценты == 0, ставки))];
        ВкладыДоходности = [.. д.Вклады.Select(в =>
        {
            // Per-deposit amounts use that deposit's own unit and decimals, not the base currency;
            // TrimEnd removes the space when the unit is empty.
            string Сумма(long к) => (Деньги.Показать(к, в.Знаков) + " " + в.Единица).TrimEnd();
            var части = new List<string> { string.IsNullOrEmpty(в.Банк) ? "банк не указан" : в.Банк };
            // The maturity date is added only when it falls after the end of the measured period.
            if (в.ОжидаетсяПозже > 0)
                части.Add("ещё ожидается " + Сумма(в.ОжидаетсяПозже)
                          + (в.Окончание is { } конец && конец > д.По ? " к " + конец.ToString("dd.MM.yyyy", Русская) : string.Empty));
            else if (в.Проценты == 0)
                части.Add("подтверждённых процентов за 12 месяцев нет");
            // The rate is kept in hundredths of a percent: 1250 becomes "12,5 %".
            string ставкаВклада = в.СтавкаСотых is { } сотых ? ((decimal)сотых / 100).ToString("0.##", Русская) + " %"
                                  + (в.СтавкаИзНазвания ? " (из названия)" : string.Empty) : "—";
            return new СтрокаВкладаДоходности(
                в.Ид, в.Название, string.Join(" · ", части), Сумма(в.СреднийОстаток),
                в.Проценты == 0 ? "—" : Сумма(в.Проценты),
                в.Проценты == 0 ? "0 %" : П(в.Доходность),
                ставкаВклада, ставки);
        })];

        // The row lists are already set, possibly empty; with no deposits every summary text is
        // cleared and nothing more is built.
        if (д.Вклады.Count == 0)
        {
            ИтогДоходности = СравнениеДоходности = НалогДоходности = ПояснениеДоходности = string.Empty;
            return;
        }

        var год = $"{Русская.DateTimeFormat.MonthNames[д.С.Month - 1]} {д.С.Year} – {д.По.ToString("d MMMM yyyy", Русская)}";
        ИтогДоходности = д.Проценты > 0
            ? $"За 12 месяцев ({год}) вклады принесли {б(д.Проценты)} — {(д.Доходность == null ? "—" : д.Доходность.Value.ToString("0.0", Русская) + " %")} годовых от среднего остатка {б(д.СреднийОстаток)}."
            : $"За 12 месяцев ({год}) подтверждённых процентов по вкладам нет; средний остаток — {б(д.СреднийОстаток)}.";

        var сравнение = new List<string>();
        if (д.Ставка is { } ставка) сравнение.Add("средняя ставка по карточкам вкладов — " + ставка.ToString("0.0", Русская) + " %");
        if (д.Ключевая is { } ключ) сравнение.Add("ключевая ставка ЦБ за это время — в среднем " + ключ.ToString("0.0", Русская) + " %");
        // Inflation is shown only when its value and both ends of its period are known.
        if (д.Инфляция is { } инф && д.ИнфляцияС != null && д.ИнфляцияПо is { } ифп)
        {
            var строка = $"цены за 12 месяцев по {Русская.DateTimeFormat.MonthNames[ифп.Month - 1]} {ифп.Year} выросли на {инф.ToString("0.0", Русская)} % (Росстат)";
            // Real yield by the ratio formula: a 16 % yield and 9 % inflation give (1,16 / 1,09 −
            // 1) × 100 ≈ 6,4 %.
            if (д.Проценты > 0 && д.Доходность is { } нетто)
                строка += " — за вычетом роста цен доходность около " + (((1 + нетто / 100) / (1 + инф / 100) - 1) * 100).ToString("0.0", Русская) + " %";
            сравнение.Add(строка);
        }
        // Only the first letter of the first fragment is capitalised; fragments are joined with
        // semicolons and a full stop is added.
        СравнениеДоходности = сравнение.Count == 0
            ? string.Empty
            : char.ToUpper(сравнение[0][0], Русская) + string.Join("; ", сравнение)[1..] + ".";

        НалогДоходности = НалогСловами(д, б);

        var пояснение = new List<string>
        {
            "Доходность — пришедшие проценты к среднему дневному остатку, в годовых: так её можно сравнить со ставкой. Учтены только подтверждённые проценты: записи начисления по ставке из карточки счёта и доходы статьёй процентов.",
        };
        // Explains why a term deposit shows zero yield until maturity and a spike in the month it
        // ends.
        if (д.ВкладовПозже > 0)
            пояснение.Add($"У {д.ВкладовПозже} {Склонить(д.ВкладовПозже, "вклада", "вкладов", "вкладов")} проценты ещё впереди — {б(д.ОжидаетсяПозже)}: срочный вклад получает их в конце срока, до него его доходность здесь ноль, а месяц окончания выглядит всплеском — смотрите итог за год.");
        if (д.БезКурса.Count > 0)
            пояснение.Add("Без курса на сегодня в общие суммы не вошли: " + string.Join(", ", д.БезКурса.Select(и => $"«{и}»")) + ".");
        // The tax explanation is added only when there are tax estimates to explain.
        if (д.Налоги.Count > 0)
            пояснение.Add("Налог — оценка по правилам для налоговых резидентов РФ: проценты по вкладам и счетам "
                          + "в российских банках за год сверх необлагаемой суммы (1 млн ₽ × наибольшая ключевая "
                          + "ставка на 1-е число месяцев года) облагаются по 13 %, с части сверх 2,4 млн ₽ — по "
                          + "15 %; валютные — в рублях по курсу ЦБ на день прихода; счета со ставкой не выше 1 % "
                          + "годовых не облагаются. Необлагаемая сумма — на одного человека, а программа "
                          + "складывает проценты всех вкладов базы: если вклады у двоих, налог каждого считается "
                          + "отдельно и выйдет меньше. Банк налог не удерживает: ФНС присылает уведомление, "
                          + "заплатить — до 1 декабря следующего года. Уплату записывайте расходом на свою "
                          + "статью налогов с примечанием «налог на проценты по вкладам» (или на отдельную "
                          + "статью «Налог на проценты по вкладам») — здесь она встанет рядом с оценкой.");
        // All sentences form a single paragraph separated by spaces.
        ПояснениеДоходности = string.Join(" ", пояснение);
    }

    /// <summary>Оценка налога словами, с правилами и датой уплаты.</summary>
    private static string НалогСловами(ДоходностьЗаГод д, Func<long, string> б)
    {
        string П(double процент) => процент.ToString("0.0", Русская) + " %";
        // With no tax years the whole tax block is empty, including the after-tax yield sentence.
        if (д.Налоги.Count == 0) return string.Empty;
        var части = new List<string>();
        // The after-tax line needs both received interest and a known after-tax yield.
        if (д.Проценты > 0 && д.ДоходностьПослеНалога is { } нетто)
            части.Add(д.НалогЗаОтрезок > 0
                ? $"После налога на проценты — около {П(нетто)} годовых: из процентов этих 12 месяцев налог возьмёт примерно {б(д.НалогЗаОтрезок)}."
                : "Налога с процентов этих 12 месяцев по пришедшим на сегодня нет — они в пределах необлагаемой суммы, доходность та же.");
        // Newest year first; each year becomes one line of the result.
        foreach (var н in д.Налоги.OrderByDescending(н => н.Год))
        {
            var ставкаСлово = н.СтавкаЦБ.ToString("0.##", Русская);
            var расчёт = $"не облагается {б(н.НеОблагается)} (1 млн ₽ × {ставкаСлово} % — наибольшая ключевая ставка на 1-е число месяца"
                         + (н.СтавкаОкончательная ? ")" : ", пока по известным ставкам)");
            // A year still in progress says "пока пришло", because its amount can still grow.
            var часть = (н.ГодИдёт
                ? $"Налог за {н.Год} год: пока пришло {б(н.Проценты)} процентов, "
                : $"Налог за {н.Год} год: пришло {б(н.Проценты)} процентов, ") + расчёт;
            // The rate wording comes from НалогНаПроценты.СверхПорога. The due date counts as
            // passed only when the period end is strictly after it.
            часть += н.Налог <= 0
                ? (н.ГодИдёт ? " — налога пока нет." : " — налога нет.")
                : $" — налог {(НалогНаПроценты.СверхПорога(н.Год, н.Проценты, н.НеОблагается) ? "13 % и 15 % сверх порога" : "13 %")} ≈ {б(н.Налог)}, "
                  + (д.По > н.Срок ? $"срок уплаты — {н.Срок.ToString("d MMMM yyyy", Русская)} года — прошёл; заплатили — запишите уплату расходом" : $"ФНС пришлёт уведомление, заплатить до {н.Срок.ToString("d MMMM yyyy", Русская)} года")
                  + (н.ГодИдёт ? "; проценты до конца года оценку поднимут." : ".");
            // Added only when tax payments were found in the records for that year.
            if (н.УплаченоПоЗаписям is { } уплачено)
                часть += " В записях этого года уплачено " + б(уплачено) + ".";
            части.Add(часть);
        }
        return string.Join("\n", части);
    }

    /// <summary>По щелчку на строку доходности: карточка счёта.</summary>
    public void Открыть(СтрокаВкладаДоходности строка) => ПоказатьСчёт?.Invoke(строка.Ид);

    /// <summary>
    /// Builds the suggestions from account names in a fresh context on each call.
    /// </summary>
    public IReadOnlyList<ПредложениеВклада> Предложения()
    {
        using var к = _сессия.СоздатьКонтекст();
        return new ОбзорВкладов(к).ИзНазваний();
    }

    /// <summary>Подставляет отмеченные предложения одним действием журнала отмены; возвращает, сколько подставлено.</summary>
    public int Подставить(IReadOnlyCollection<ПредложениеВклада> выбранные)
    {
        // An empty selection opens no undo action and triggers no re-read.
        if (выбранные.Count == 0) return 0;
        int сделано;
        // The changes are applied while the undo action is open, under a label naming the count,
        // for example "3 счёта". Both the context and the action are disposed before the re-read.
        using (var к = _сессия.СоздатьКонтекст())
        using (var действие = ЖурналОтмены.Начать("банк и срок из названий")
                   .Предмет<Счёт>(null, $"{выбранные.Count} {Склонить(выбранные.Count, "счёт", "счёта", "счетов")}"))
            сделано = new ОбзорВкладов(к).Применить(выбранные);
        // Re-reads first so the tab reflects the new banks and dates before ПослеИзменения is
        // called.
        Перечитать();
        ПослеИзменения?.Invoke();
        return сделано;
    }

    /// <summary>Подпись предложения для списка — что именно подставится.</summary>
    public static string Подпись(ПредложениеВклада п)
    {
        // The label lists only what changes; when МеняетСрок is set, Окончание is expected to hold
        // a value.
        var части = new List<string>();
        if (п.МеняетБанк) части.Add("банк «" + п.Банк + "»");
        if (п.МеняетСрок) части.Add("до " + п.Окончание!.Value.ToString("dd.MM.yyyy", Русская));
        return п.Название + " → " + string.Join(" · ", части);
    }

    /// <summary>По щелчку на строку списка вкладов: карточка счёта.</summary>
    public void Открыть(СтрокаВклада строка) => ПоказатьСчёт?.Invoke(строка.Ид);

    /// <summary>По щелчку на банк: его первый счёт.</summary>
    public void Открыть(СтрокаБанка строка) { if (строка.СчетаИд.Count > 0) ПоказатьСчёт?.Invoke(строка.СчетаИд[0]); }

    /// <summary>
    /// Russian plural choice. 1, 21 and 101 take "один"; 2–4 and 22 take "два"; 0, 5–20 and 111
    /// take "пять", because 11–14 within each hundred are checked before the last digit.
    /// </summary>
    private static string Склонить(int n, string один, string два, string пять)
    {
        var остаток = Math.Abs(n) % 100;
        if (остаток is >= 11 and <= 14) return пять;
        return (остаток % 10) switch
        {
            1 => один,
            2 or 3 or 4 => два,
            _ => пять,
        };
    }

    /// <summary>
    /// Month names and number formats are fixed to Russian regardless of the system culture.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Shows the amount with its fractional part; ПоказатьЦелую below shows whole units for
    /// threshold distances.
    /// </summary>
    private string Показать(long к) => Деньги.Показать(к, _знаков) + (_символ.Length > 0 ? " " + _символ : string.Empty);
    private string ПоказатьЦелую(long к) => Деньги.ПоказатьЦелую(к, _знаков) + (_символ.Length > 0 ? " " + _символ : string.Empty);

    private СтрокаБанка Строка(БанкВкладов банк, long порог)
    {
        // "Over" means strictly above the threshold, the same rule as in the summary count.
        bool over = банк.Сумма > порог;
        string примечание = over
            ? "сверх порога " + ПоказатьЦелую(банк.Сумма - порог)
            : "до порога ещё " + ПоказатьЦелую(порог - банк.Сумма);
        if (банк.БезКурса.Count > 0) примечание += " · без курса: " + string.Join(", ", банк.БезКурса);
        // A single account is named directly; otherwise the first four names are listed plus a
        // count of the rest.
        string счета = банк.Счета.Count == 1
            ? банк.Счета[0].Название
            : $"{банк.Счета.Count} {Склонить(банк.Счета.Count, "счёт", "счёта", "счетов")}: "
              + string.Join(", ", банк.Счета.Take(4).Select(х => х.Название))
              + (банк.Счета.Count > 4 ? " и ещё " + (банк.Счета.Count - 4) : string.Empty);
        // Fill ratio is capped at 1 and is 0 when the threshold is 0. "Near" means at least 90 %
        // of the threshold using integer division: for 1 400 000 the mark is 1 260 000.
        return new СтрокаБанка(
            банк.Банк, (банк.Приблизительно ? "≈ " : string.Empty) + Показать(банк.Сумма), счета,
            порог > 0 ? Math.Min(1, (double)банк.Сумма / порог) : 0,
            примечание, over, !over && банк.Сумма >= порог * 9 / 10,
            [.. банк.Счета.Select(х => х.Ид)]);
    }

    private static СтрокаВклада Строка(СчётВклада в, DateOnly сегодня)
    {
        // Assumes every deposit passed here has an end date.
        var окончание = в.Окончание!.Value;
        // Difference in whole days; negative means the term has ended.
        var осталось = окончание.DayNumber - сегодня.DayNumber;
        bool прошёл = осталось < 0;
        // 45 days gives "через 45 дней", 59 is still shown in days, and 75 gives 75 / 30 = 2,
        // "через 2 месяца". Months are counted as 30 days, truncated.
        string срок = прошёл ? "срок прошёл" + (в.Остаток != 0 ? ", деньги на вкладе" : string.Empty)
                      : осталось == 0 ? "сегодня"
                      : осталось < 60 ? $"через {осталось} {Склонить(осталось, "день", "дня", "дней")}"
                      : $"через {осталось / 30} {Склонить(осталось / 30, "месяц", "месяца", "месяцев")}";
        string ставка = в.СтавкаСотых is { } с ? ((decimal)с / 100).ToString("0.##", Русская) + " %"
                        + (в.СтавкаИзНазвания ? " (из названия)" : string.Empty) : string.Empty;
        // Flags an ended deposit that still holds money, and a live one due within 30 days, today
        // included.
        return new СтрокаВклада(
            в.Ид, окончание.ToString("dd.MM.yyyy", Русская),
            срок, прошёл && в.Остаток != 0,
            !прошёл && осталось <= 30,
            в.Название + (в.Архивный ? " (в архиве)" : string.Empty),
            в.Банк ?? "банк не указан", ставка,
            (Деньги.Показать(в.Остаток, в.Знаков) + " " + в.Единица).TrimEnd());
    }
}
