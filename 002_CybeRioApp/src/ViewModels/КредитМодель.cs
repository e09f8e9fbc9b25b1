/*
 * A view model for a loan-entry form. It keeps the text and date fields the user edits, parses
 * them into ПараметрыКредита, builds a schedule with РасчётКредита and publishes table rows, a
 * summary, totals and a preview of what will be created. Every input setter that really changes a
 * value calls Пересчитать, which clears the error, settles the default treatment of past payments,
 * and then either blanks the outputs or fills them. The date fields are chained: issue date, first
 * payment, payment day and term recompute the last payment, and the last payment recomputes the
 * term, with _сверяем stopping the loop. Собрать validates everything into ДанныеКредита, Завести
 * hands that to СлужбаКредитов, and КнигаГрафика exports the last schedule that was built.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Кредиты;
using CybeRio.Data.Выгрузка;
using CybeRio.Data.Повторения;
using CybeRio.Core;

namespace CybeRio.App.ViewModels;

/// <summary>Завести кредит: сумма, срок, тип, ставка — и счета зачисления и оплаты
/// со статьёй процентов. Показывает график и то, что заведётся.</summary>
public sealed class КредитМодель : ObservableObject
{
    /// <summary>
    /// ru-RU culture, used to parse the rate with a comma decimal separator and to format dates and
    /// numbers in the preview.
    /// </summary>
    private static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Fixed when the model is created; every past-versus-ahead split compares against this day,
    /// not the current clock.
    /// </summary>
    private readonly DateOnly _сегодня;
    private string _название;
    private DateTimeOffset _выдан;
    private DateTimeOffset _первый;
    private DateTimeOffset _последний;
    private bool _дифференцированный;
    /// <summary>
    /// Becomes true once the user picks one of the three past-payment options, so
    /// ПрошлоеПоУмолчанию stops overriding that choice.
    /// </summary>
    private bool _прошлоеВыбрано;
    /// <summary>
    /// Becomes true when the payment account changes without the model moving it, which ends
    /// automatic copying from the credit account.
    /// </summary>
    private bool _оплатаВыбрана;
    /// <summary>
    /// True only while the model itself moves Оплата, so Оплата's handler does not treat that move
    /// as the user's choice.
    /// </summary>
    private bool _ставимОплату;
    /// <summary>
    /// True while УстановитьПоследний writes the last payment, so the ПоследнийПлатёж setter does
    /// not recompute the term from it.
    /// </summary>
    private bool _сверяем;
    private string? _беда;
    /// <summary>
    /// Last built schedule. It is null whenever the fields fail validation, and then КнигаГрафика
    /// has nothing to export.
    /// </summary>
    private ГрафикКредита? _график;

    public КредитМодель(КонтекстБазы база, DateOnly? сегодня = null)
    {
        _база = база;
        // Callers can pin "today"; by default it is the local date at construction.
        _сегодня = сегодня ?? DateOnly.FromDateTime(DateTime.Today);
        _выдан = Отметка(_сегодня);
        _первый = Отметка(_сегодня.AddMonths(1));
        // The default last payment is 12 payments on from a first payment one month ahead, which
        // matches the default term of "12".
        _последний = Отметка(РасчётКредита.ДатаПлатежа(
            _сегодня.AddMonths(1), 12, РасчётКредита.ДеньПлатежа(_сегодня, _сегодня.AddMonths(1))));
        _название = СвободноеИмя(база);

        Статья = new ВыборСтатьи(база, ТипСтатьи.Расход);
        // If the service finds an interest category it is preselected; otherwise the preview says
        // such a category will be created.
        if (new СлужбаКредитов(база).СтатьяПроцентов() is { } проценты)
        {
            Статья.ВстатьНа(проценты, true);
        }
        Зачисление = new ВыборСчёта(база) { СвоёПриглашение = "куда пришли деньги" };
        Оплата = new ВыборСчёта(база) { СвоёПриглашение = "с какого счёта платить" };
        // Человек по умолчанию кладёт получение и платит с одного счёта: когда
        // выбирает зачисление, оплата встаёт на тот же — пока сам её не выбрал.
        Зачисление.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(ВыборСчёта.Выбранная))
            {
                return;
            }
            // Example: the user picks credit account A, and Оплата has not been chosen by hand and
            // is not already A, so Оплата moves to A. After the user chooses Оплата once, this
            // branch is never taken again.
            if (!_оплатаВыбрана && Зачисление.Счёт is { } вСчёта
                && Оплата.Счёт?.Ид != вСчёта.Ид)
            {
                _ставимОплату = true;
                // The finally block resets the flag even if ВстатьНа throws, so later user choices
                // are still recognised.
                try { Оплата.ВстатьНа(вСчёта.Ид); }
                finally { _ставимОплату = false; }
            }
            // The currency symbol comes from the credit account, so it is re-announced on every
            // change of that account.
            OnPropertyChanged(nameof(Символ));
            Пересчитать();
        };
        Оплата.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(ВыборСчёта.Выбранная))
            {
                return;
            }
            if (!_ставимОплату)
            {
                _оплатаВыбрана = true;
            }
            Пересчитать();
        };
        // Both handlers are already attached here, so an account preselected in Зачисление is
        // copied into Оплата without counting as the user's own pick.
        if (Зачисление.Счёт is { } сСчет)
        {
            _ставимОплату = true;
            try { Оплата.ВстатьНа(сСчет.Ид); }
            finally { _ставимОплату = false; }
        }
        Статья.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ВыборСтатьи.Выбранная))
                Пересчитать();
        };
        // With an empty amount this first pass fails validation, so the error text and the prompt
        // fill the summary and preview.
        Пересчитать();
    }

    /// <summary>Счёт, на который заведётся долг, не повторяет названия в группе долгов.</summary>
    private static string СвободноеИмя(КонтекстБазы база)
    {
        // Only names of accounts under the debt group count, compared case-insensitively by the
        // current culture.
        var группа = new СлужбаКредитов(база).ГруппаДолгов();
        var занятые = база.Счета.AsNoTracking().Where(с => с.РодительИд == группа)
            .Select(с => с.Название).ToList().ToHashSet(StringComparer.CurrentCultureIgnoreCase);
        var имя = "Кредит";
        var н = 2;
        // Example: if "Кредит" and "кредит 2" are taken, the loop returns "Кредит 3".
        while (занятые.Contains(имя))
        {
            имя = $"Кредит {н}";
            н++;
        }
        return имя;
    }

    /// <summary>
    /// Midnight of the date. The DateTime has no kind, so the offset is the local one, and День
    /// reads back the same calendar day.
    /// </summary>
    private static DateTimeOffset Отметка(DateOnly дата) =>
        new(дата.ToDateTime(TimeOnly.MinValue));

    private static DateOnly День(DateTimeOffset отметка) =>
        DateOnly.FromDateTime(отметка.Date);

    /// <summary>Счёт, куда пришли деньги кредита.</summary>
    public ВыборСчёта Зачисление { get; }
    /// <summary>С какого счёта идут платежи.</summary>
    public ВыборСчёта Оплата { get; }
    /// <summary>Статья процентов.</summary>
    public ВыборСтатьи Статья { get; }

    public string Символ => Зачисление.Счёт?.Символ ?? string.Empty;

    /// <summary>
    /// Minor-unit digits of the credit account's currency, 2 when no account is chosen. Parsing and
    /// display both use it, so the same text can mean a different amount after the account changes.
    /// </summary>
    private int Знаков => Зачисление.Счёт?.Знаков ?? 2;

    public string Название
    {
        get => _название;
        // SetProperty returns false for an unchanged value, so an identical assignment does not
        // trigger a recalculation.
        set { if (SetProperty(ref _название, value)) Пересчитать(); }
    }

    private string _сумма = string.Empty;
    public string Сумма
    {
        get => _сумма;
        set { if (SetProperty(ref _сумма, value)) Пересчитать(); }
    }

    private string _ставка = string.Empty;
    public string Ставка
    {
        get => _ставка;
        set { if (SetProperty(ref _ставка, value)) Пересчитать(); }
    }

    /// <summary>Дата выдачи. Если первый платёж стоял ровно через месяц после
    /// прежней выдачи, он едет вслед за новой; иначе при известном сроке
    /// пересчитывается последний платёж.</summary>
    public DateTimeOffset Выдан
    {
        get => _выдан;
        set
        {
            // The previous issue date is captured before SetProperty overwrites it, because the
            // rule below compares against it.
            var прежнийВыдан = _выдан;
            if (!SetProperty(ref _выдан, value))
            {
                return;
            }
            var первый = День(_первый);
            var прежняя = День(прежнийВыдан);
            // Example: issued 15 Mar with first payment 15 Apr; moving issue to 20 Mar sets the
            // first payment to 20 Apr. That setter already recomputes the last payment and
            // recalculates, so this branch returns early.
            if (первый == прежняя.AddMonths(1))
            {
                ПервыйПлатёж = value.AddMonths(1);
                return;
            }
            // Otherwise the first payment stays put and only the last one moves, because a derived
            // payment day can depend on the issue date.
            if (ЧислоМесяцев is { } месяцев)
            {
                УстановитьПоследний(РасчётКредита.ДатаПлатежа(
                    День(_первый), месяцев, ДеньДляДат(День(value), День(_первый))));
            }
            Пересчитать();
        }
    }

    /// <summary>Первый платёж; при известном сроке от него пересчитывается последний.</summary>
    public DateTimeOffset ПервыйПлатёж
    {
        get => _первый;
        set
        {
            if (!SetProperty(ref _первый, value))
            {
                return;
            }
            // If the term is not a valid month count, the last payment is left where it was.
            if (ЧислоМесяцев is { } месяцев)
            {
                УстановитьПоследний(РасчётКредита.ДатаПлатежа(
                    День(value), месяцев, ДеньДляДат(День(_выдан), День(value))));
            }
            Пересчитать();
        }
    }

    private string _деньПлатежа = string.Empty;

    /// <summary>День платежа — явный день месяца (1–31) или «последний».
    /// Пусто — день берётся по датам выдачи и первого платежа.</summary>
    public string ДеньПлатежа
    {
        get => _деньПлатежа;
        set
        {
            if (!SetProperty(ref _деньПлатежа, value))
            {
                return;
            }
            if (ЧислоМесяцев is { } месяцев)
            {
                УстановитьПоследний(РасчётКредита.ДатаПлатежа(
                    День(_первый), месяцев, ДеньДляДат(День(_выдан), День(_первый))));
            }
            Пересчитать();
        }
    }

    /// <summary>День платежа, выведенный из дат выдачи и первого платежа.</summary>
    public string ДеньСам => РасчётКредита.ДеньПлатежа(День(_выдан), День(_первый)).ToString();

    /// <summary>Явный день 1…31, «последний» — 31; пусто — null, нечитаемое — 0.</summary>
    private int? ЯвныйДень
    {
        get
        {
            // Examples: " 5 " gives 5, any text starting with "посл" gives 31, and "32" or "abc"
            // give 0, which Параметры reports as an error.
            var с = (_деньПлатежа ?? string.Empty).Trim().ToLowerInvariant();
            if (с.Length == 0)
            {
                return null;
            }
            if (с.StartsWith("посл"))
            {
                return 31;
            }
            return int.TryParse(с, out var д) && д is >= 1 and <= 31 ? д : 0;
        }
    }

    /// <summary>День месяца для дат: явный, если назван.</summary>
    private int ДеньДляДат(DateOnly выдан, DateOnly первый) =>
        ЯвныйДень is > 0 and var д ? д : РасчётКредита.ДеньПлатежа(выдан, первый);

    /// <summary>
    /// The default of 12 matches the last payment set in the constructor.
    /// </summary>
    private string _месяцев = "12";

    /// <summary>Срок в месяцах — дата последнего платежа идёт за ним и наоборот.</summary>
    public string Месяцев
    {
        get => _месяцев;
        set
        {
            if (!SetProperty(ref _месяцев, value))
            {
                return;
            }
            if (ЧислоМесяцев is { } месяцев)
            {
                УстановитьПоследний(РасчётКредита.ДатаПлатежа(
                    День(_первый), месяцев, ДеньДляДат(День(_выдан), День(_первый))));
            }
            Пересчитать();
        }
    }

    /// <summary>Последний платёж — другой способ указать срок: по нему
    /// пересчитывается число месяцев.</summary>
    public DateTimeOffset ПоследнийПлатёж
    {
        get => _последний;
        set
        {
            if (!SetProperty(ref _последний, value))
            {
                return;
            }
            if (!_сверяем)
            {
                // The field is written directly, not through Месяцев, so the last payment is not
                // pushed back. A count of zero or less empties the term, and Параметры then
                // reports the term error.
                var обычных = РасчётКредита.ЧислоПлатежей(День(_первый), День(value));
                _месяцев = обычных > 0 ? обычных.ToString(CultureInfo.InvariantCulture) : string.Empty;
                OnPropertyChanged(nameof(Месяцев));
            }
            Пересчитать();
        }
    }

    /// <summary>Ставит последний платёж, не пересчитывая по нему срок.</summary>
    private void УстановитьПоследний(DateOnly дата)
    {
        // The setter still calls Пересчитать, and each caller calls it again after this returns.
        _сверяем = true;
        try { ПоследнийПлатёж = Отметка(дата); }
        finally { _сверяем = false; }
    }

    /// <summary>
    /// Invariant culture keeps integer parsing independent of locale; anything outside 1 to 600
    /// counts as no term.
    /// </summary>
    private int? ЧислоМесяцев =>
        int.TryParse(_месяцев.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var м)
            && м is >= 1 and <= 600 ? м : null;

    /// <summary>Аннуитетный или дифференцированный — один флажок на два поля.</summary>
    public bool Дифференцированный
    {
        get => _дифференцированный;
        set
        {
            if (SetProperty(ref _дифференцированный, value))
            {
                // Аннуитетный is only the negation of this flag, so it is re-announced here.
                OnPropertyChanged(nameof(Аннуитетный));
                Пересчитать();
            }
        }
    }

    public bool Аннуитетный
    {
        get => !_дифференцированный;
        set => Дифференцированный = !value;
    }

    /// <summary>Долг по данным банка. Пусто — по графику договора.</summary>
    private string _долгПоБанку = string.Empty;
    public string ДолгПоБанку
    {
        get => _долгПоБанку;
        set { if (SetProperty(ref _долгПоБанку, value)) Пересчитать(); }
    }

    /// <summary>Долг по графику договора на сегодня.</summary>
    private string _долгПоГрафику = string.Empty;
    public string ДолгПоГрафику
    {
        get => _долгПоГрафику;
        private set => SetProperty(ref _долгПоГрафику, value);
    }

    /// <summary>Поле «Долг по банку» в копейках; пусто — null, не понять или
    /// не больше нуля — 0.</summary>
    private long? ДолгБанка
    {
        // Three states: null when empty, 0 when unreadable or not positive, otherwise the amount.
        // Собрать rejects 0 only in today-debt mode.
        get => _долгПоБанку.Trim().Length == 0
            ? null
            : ПонятьДеньги(_долгПоБанку, out var с) && с > 0 ? с : 0;
    }

    /// <summary>За какой день долг по банку — поле «Долг на».</summary>
    private DateTimeOffset? _долгНа;

    /// <summary>Дату вписал человек, а не расчёт.</summary>
    private bool _долгНаСвоя;
    /// <summary>
    /// True while Пересчитать writes a calculated date into ДолгНаДату, so that write is not taken
    /// as the user's.
    /// </summary>
    private bool _ставимДолгНа;

    public DateTimeOffset? ДолгНаДату
    {
        get => _долгНа;
        set
        {
            // A calculated write only stores and notifies: _долгНаСвоя stays false and no
            // recalculation starts, so the next pass can refresh the date again.
            if (_ставимДолгНа)
            {
                SetProperty(ref _долгНа, value);
                return;
            }
            if (SetProperty(ref _долгНа, value))
            {
                // Clearing the date returns it to calculated mode.
                _долгНаСвоя = value is not null;
                Пересчитать();
            }
        }
    }

    /// <summary>
    /// Only a date the user entered reaches the service; a calculated date is only displayed.
    /// </summary>
    private DateOnly? ДолгНа => _долгНаСвоя && _долгНа is { } д ? DateOnly.FromDateTime(д.Date) : null;

    private string _платёжПоБанку = string.Empty;

    /// <summary>Платёж по данным банка; пусто — срок по договору.</summary>
    public string ПлатёжПоБанку
    {
        get => _платёжПоБанку;
        set { if (SetProperty(ref _платёжПоБанку, value)) Пересчитать(); }
    }

    /// <summary>
    /// Same three states as ДолгБанка: null when empty, 0 when unreadable or not positive.
    /// </summary>
    private long? ПлатёжБанка => _платёжПоБанку.Trim().Length == 0
        ? null
        : ПонятьДеньги(_платёжПоБанку, out var с) && с > 0 ? с : 0;

    private bool _прошедшиеПроведены = true;
    public bool ПрошедшиеПроведены
    {
        get => _прошедшиеПроведены;
        set { if (SetProperty(ref _прошедшиеПроведены, value)) Пересчитать(); }
    }

    /// <summary>Прошлое в книге уже внесено: кредит заводится с сегодняшним долгом.</summary>
    private bool _учётССегодня = true;

    /// <summary>Выдан ли кредит раньше сегодняшнего дня.</summary>
    public bool ЕстьПрошлое => День(_выдан) < _сегодня;

    /// <summary>Прошлое в книге уже есть — ставится сегодняшней суммой долга.</summary>
    public bool ПрошлоеССегодня
    {
        // Three radio properties share two flags. Assigning false is ignored and only true
        // selects. This option also reads false while the loan is not issued before today, even
        // though the flag keeps its value.
        get => ЕстьПрошлое && _учётССегодня;
        set { if (value) ВыбратьПрошлое(сСегодня: true, проведены: true); }
    }

    /// <summary>Прошлое заводится историей: прошедшие платежи проводятся.</summary>
    public bool ПрошлоеИстория
    {
        get => !_учётССегодня && _прошедшиеПроведены;
        set { if (value) ВыбратьПрошлое(сСегодня: false, проведены: true); }
    }

    /// <summary>Прошлое заводится планом: прошедшие платежи не проводятся.</summary>
    public bool ПрошлоеПланом
    {
        get => !_учётССегодня && !_прошедшиеПроведены;
        set { if (value) ВыбратьПрошлое(сСегодня: false, проведены: false); }
    }

    private void ВыбратьПрошлое(bool сСегодня, bool проведены)
    {
        _прошлоеВыбрано = true;
        _учётССегодня = сСегодня;
        _прошедшиеПроведены = проведены;
        // ПрошедшиеПроведены is raised here because its field was written directly; Пересчитать
        // raises the three radio properties.
        OnPropertyChanged(nameof(ПрошедшиеПроведены));
        Пересчитать();
    }

    /// <summary>Пока человек не выбрал сам: есть движения по счёту зачисления до
    /// выдачи — прошлое историей, нет — с сегодняшним долгом.</summary>
    private void ПрошлоеПоУмолчанию()
    {
        if (_прошлоеВыбрано)
        {
            return;
        }
        var выдан = День(_выдан);
        // Joins movements to operations to find any movement on the credit account dated before
        // the issue date. This runs on every recalculation until the user chooses. Such a movement
        // selects history mode with past payments posted; none selects today-debt mode.
        var существует = Зачисление.Счёт is { } счёт && _база.Движения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Any(x => x.д.СчётИд == счёт.Ид && x.о.Дата < выдан);
        _учётССегодня = !существует;
        _прошедшиеПроведены = true;
    }

    /// <summary>Строки графика для показа; прошедшие приглушены.</summary>
    public IReadOnlyList<СтрокаГрафикаВида> Строки
    {
        get => _строки;
        private set
        {
            SetProperty(ref _строки, value);
            OnPropertyChanged(nameof(ЕстьГрафик));
        }
    }
    private IReadOnlyList<СтрокаГрафикаВида> _строки = [];

    public bool ЕстьГрафик => _строки.Count > 0;

    public string Сводка
    {
        get => _сводка;
        private set => SetProperty(ref _сводка, value);
    }
    private string _сводка = string.Empty;

    public string Итоги
    {
        get => _итоги;
        private set => SetProperty(ref _итоги, value);
    }
    private string _итоги = string.Empty;

    public string Предпросмотр
    {
        get => _предпросмотр;
        private set => SetProperty(ref _предпросмотр, value);
    }
    private string _предпросмотр = string.Empty;

    public string? Беда
    {
        get => _беда;
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    public bool ЕстьБеда => _беда is not null;

    /// <summary>Почему проценты ближайшего платежа — за столько дней, когда дата
    /// долга не совпадает с датой платежа по графику.</summary>
    private string _подсказкаДаты = string.Empty;

    public string ПодсказкаДаты
    {
        get => _подсказкаДаты;
        private set { if (SetProperty(ref _подсказкаДаты, value)) OnPropertyChanged(nameof(ЕстьПодсказкаДаты)); }
    }

    public bool ЕстьПодсказкаДаты => _подсказкаДаты.Length > 0;

    private string _проКнигу = string.Empty;

    /// <summary>Итог выгрузки книги — строкой внизу.</summary>
    public string ПроКнигу
    {
        get => _проКнигу;
        set { if (SetProperty(ref _проКнигу, value)) OnPropertyChanged(nameof(ЕстьПроКнигу)); }
    }

    public bool ЕстьПроКнигу => _проКнигу.Length > 0;

    private string? _путьКниги;

    /// <summary>Путь выгруженной книги — открыть её кнопкой.</summary>
    public string? ПутьКниги
    {
        get => _путьКниги;
        private set { if (SetProperty(ref _путьКниги, value)) OnPropertyChanged(nameof(МожноОткрытьКнигу)); }
    }

    public bool МожноОткрытьКнигу => _путьКниги is not null;

    public void ПроКнигуИтог(string текст, string путь)
    {
        ПроКнигу = текст;
        ПутьКниги = путь;
    }

    /// <summary>Имя файла графика.</summary>
    public string ИмяФайла => Название.Trim() + " — график платежей";

    /// <summary>
    /// Text that Калькулятор recognises as an expression is evaluated, anything else is parsed as
    /// money, both with Знаков digits. Empty text gives false and 0.
    /// </summary>
    private bool ПонятьДеньги(string текст, out long сумма)
    {
        текст = текст.Trim();
        сумма = 0;
        return текст.Length > 0 && (Калькулятор.ЭтоВыражение(текст)
            ? Калькулятор.Вычислить(текст, Знаков, out сумма)
            : Деньги.Разобрать(текст, Знаков, out сумма));
    }

    /// <summary>Годовая ставка в процентах из поля, от 0 до 100.</summary>
    public static bool РазобратьСтавку(string текст, out decimal ставка)
    {
        // Example: "15.9%" becomes "15,9" and parses under ru-RU as 15.9. The range is inclusive,
        // so a 0 % rate is accepted.
        var с = текст.Trim().Replace('.', ',').Replace("%", string.Empty).Trim();
        return decimal.TryParse(с, NumberStyles.Number, Ру, out ставка)
            && ставка is >= 0 and <= 100 && с.Length > 0;
    }

    private string Показать(long сумма) =>
        Деньги.Показать(сумма, Знаков) + (Символ.Length > 0 ? " " + Символ : string.Empty);

    /// <summary>Параметры расчёта из полей; беда — о первом неверном поле.</summary>
    private ПараметрыКредита? Параметры(out string? беда)
    {
        // Checks run in order and only the first failing field is reported.
        беда = null;
        if (!ПонятьДеньги(Сумма, out var сумма) || сумма <= 0)
        {
            беда = "Сумма кредита — число больше нуля, например 1000000.";
        }
        else if (!РазобратьСтавку(Ставка, out var ставка))
        {
            беда = "Ставка — процент годовых от 0 до 100, например 12 или 15,9.";
        }
        else if (ЧислоМесяцев is null)
        {
            беда = "Срок — число месяцев от 1 до 600 или дата последнего платежа не раньше первого.";
        }
        else if (День(ПервыйПлатёж) <= День(Выдан))
        {
            беда = "Первый платёж — позже дня выдачи.";
        }
        else if (ЯвныйДень == 0)
        {
            беда = "День платежа — число месяца от 1 до 31, «последний» или пусто (тогда — по первому платежу).";
        }
        if (беда is not null)
        {
            return null;
        }
        // The ставка from the else-if is not in scope here, so the rate is parsed again;
        // validation above guarantees success.
        _ = РазобратьСтавку(Ставка, out var повторно);
        return new ПараметрыКредита(
            сумма, повторно, День(Выдан), День(ПервыйПлатёж), ЧислоМесяцев.Value,
            Дифференцированный ? ВидПлатежа.Дифференцированный : ВидПлатежа.Аннуитетный,
            ЯвныйДень);
    }

    public ДанныеКредита? Собрать()
    {
        string? беда;
        ПараметрыКредита? параметры = null;
        // Name and account checks come before the field checks; as in Параметры, only one message
        // reaches Беда.
        if (Название.Trim().Length == 0)
        {
            беда = "Назовите кредит — например, по банку: «Кредит Сбер».";
        }
        else if (Зачисление.Счёт is null)
        {
            беда = "Выберите счёт, куда пришли деньги кредита.";
        }
        else if (Оплата.Счёт is null)
        {
            беда = "Выберите счёт, с которого платите по кредиту.";
        }
        else
        {
            параметры = Параметры(out беда);
        }
        if (параметры is null)
        {
            Беда = беда;
            return null;
        }
        // The bank figures matter only in today-debt mode; in the other modes they are ignored and
        // passed as null.
        if (ПрошлоеССегодня && ДолгБанка is 0)
        {
            Беда = "Долг по банку — число больше нуля, например 692297,40 (или оставьте поле пустым — тогда по графику договора).";
            return null;
        }
        if (ПрошлоеССегодня && ПлатёжБанка is 0)
        {
            Беда = "Платёж по банку — число больше нуля, например 48090 (или оставьте поле пустым — тогда срок по договору).";
            return null;
        }
        Беда = null;
        return new ДанныеКредита(
            Название.Trim(),
            параметры!,
            Зачисление.Счёт!.Ид,
            Оплата.Счёт!.Ид,
            Статья.Статья?.Ид,
            ПрошедшиеПроведены,
            null,
            ПрошлоеССегодня,
            ПрошлоеССегодня ? ДолгБанка : null,
            ПрошлоеССегодня ? ДолгНа : null,
            ПрошлоеССегодня && ПлатёжБанка is > 0 and var п ? п : null);
    }

    /// <summary>Заводит кредит; возражения службы кредитов уходят в беду.</summary>
    public ОткрытыйКредит? Завести()
    {
        var данные = Собрать();
        if (данные is null)
        {
            return null;
        }
        // On failure the service's objections are joined with spaces into Беда; the caller gets
        // null.
        var (открытый, возражения) = new СлужбаКредитов(_база).Открыть(данные, _сегодня);
        if (открытый is null)
        {
            Беда = string.Join(" ", возражения.Select(в => в.Текст));
        }
        return открытый;
    }

    /// <summary>График заводимого кредита — книгой XLSX.</summary>
    public КнигаXlsx? КнигаГрафика()
    {
        // Export reflects the last recalculation that passed validation.
        if (_график is null)
        {
            return null;
        }
        var книга = new КнигаXlsx();
        ВыгрузкаКредита.График(книга, Название.Trim(), _график, Знаков, Символ);
        return книга;
    }

    private void Пересчитать()
    {
        // Any edit clears an error left by Собрать or Завести.
        Беда = null;
        ПодсказкаДаты = string.Empty;
        // The default past option is settled before the radio properties are re-announced, so they
        // show it.
        ПрошлоеПоУмолчанию();
        OnPropertyChanged(nameof(ДеньСам));
        OnPropertyChanged(nameof(ЕстьПрошлое));
        OnPropertyChanged(nameof(ПрошлоеССегодня));
        OnPropertyChanged(nameof(ПрошлоеИстория));
        OnPropertyChanged(nameof(ПрошлоеПланом));
        // When validation fails, its message goes to Сводка rather than Беда.
        var параметры = Параметры(out var беда);
        if (параметры is null)
        {
            _график = null;
            Строки = [];
            Сводка = беда ?? string.Empty;
            Итоги = string.Empty;
            Предпросмотр = "Укажите сумму, ставку и срок — здесь появится, что именно заведётся.";
            return;
        }
        var график = РасчётКредита.Построить(параметры);
        // Keeps the contract schedule, since _график may be replaced below; the date hint compares
        // against these contract rows.
        var историческийГрафик = график;
        _график = график;
        ВпередиКредита? виде = null;
        if (ПрошлоеССегодня)
        {
            // An unreadable bank figure (0) is treated as absent in the preview; Собрать rejects
            // it separately.
            var долгБанка = ДолгБанка is > 0 and var д ? д : (long?)null;
            var долгНа = ДолгНа;
            var платёжБанка = ПлатёжБанка is > 0 and var п ? п : (long?)null;
            виде = СлужбаКредитов.ВпередиССегодня(параметры, _сегодня,
                долгБанка, долгНа, платёжБанка);
        }
        ДолгПоГрафику = виде is null ? string.Empty : Деньги.Показать(виде.ДолгПоДоговору, Знаков);
        // Fills the debt date from the calculation unless the user has entered one.
        if (виде is not null && !_долгНаСвоя)
        {
            _ставимДолгНа = true;
            try { ДолгНаДату = new DateTimeOffset(виде.ДолгНа.ToDateTime(TimeOnly.MinValue)); }
            finally { _ставимДолгНа = false; }
        }
        // When the service recomputed the future, contract rows before today are followed by its
        // rows ahead; otherwise the contract rows are used as they are.
        IReadOnlyList<СтрокаГрафика> таблица = виде?.Пересчитан is not null
            ? график.Строки.Where(с => с.Дата < _сегодня).Concat(виде.Впереди).ToList()
            : график.Строки;
        var обычныйПлатёж = график.ОбычныйПлатёж;
        // Number of contract payments dated today or later, shown beside the count ahead when the
        // two differ.
        var сУстановленныхДняПлатежаПотребовалось = график.Строки.Count(с => с.Дата >= _сегодня);
        if (виде?.Пересчитан is { } сверённый)
        {
            // The merged table with the bank's regular payment replaces the schedule, so totals
            // and export use it.
            график = new ГрафикКредита(параметры, таблица) { ОбычныйПлатёж = сверённый.ОбычныйПлатёж };
            _график = график;
        }
        Строки = таблица.Select(с => new СтрокаГрафикаВида(
            с.Номер.ToString(CultureInfo.InvariantCulture),
            с.Дата.ToString("dd.MM.yyyy", Ру),
            Деньги.Показать(с.Платёж, Знаков),
            Деньги.Показать(с.Проценты, Знаков),
            Деньги.Показать(с.Тело, Знаков),
            Деньги.Показать(с.Остаток, Знаков),
            (ПрошлоеССегодня ? с.Дата < _сегодня : ПрошедшиеПроведены && с.Дата <= _сегодня) ? 0.6 : 1)).ToList();
        var ставка = параметры.Ставка.ToString("0.###", Ру);
        Сводка =
            $"Сумма кредита {Показать(параметры.Сумма)} · срок {параметры.Платежей} мес. · ставка {ставка} % · {РасчётКредита.Название(параметры.Вид)}" +
            (параметры.Вид == ВидПлатежа.Аннуитетный ? " · платёж " + Показать(график.ОбычныйПлатёж) : string.Empty);
        Итоги = $"Всего выплатить {Показать(график.ВсегоВыплатить)} · переплата (проценты) {Показать(график.Переплата)}";
        // Example: 12 payments planned but the schedule ends after 11 rows, so the totals line
        // explains the shorter payoff.
        if (график.Строки.Count < параметры.Платежей)
        {
            Итоги += $" · долг гасится за {график.Строки.Count} платежей, а не {параметры.Платежей}: проценты длинных месяцев больше платежа, " +
                "их лишек переходит в следующий платёж. Сверьте с графиком банка";
        }
        // Counts payments dated up to and including today, and only when past payments are posted.
        var проведенные = ПрошедшиеПроведены ? график.Строки.Count(с => с.Дата <= _сегодня) : 0;
        var счётЗачисления = Зачисление.Счёт?.Название ?? "счёт";
        var счётОплаты = Оплата.Счёт?.Название ?? "счёт";
        // The interest category is not mentioned when the overpayment is zero, for example at a 0
        // % rate.
        var статья = график.Переплата == 0 ? string.Empty :
            Статья.Статья is { } ст ? " Проценты — по статье «" + ст.Название + "»." : " Проценты — по статье «Проценты по кредиту» (заведётся).";
        if (ПрошлоеССегодня && виде is not null)
        {
            // Last contract payment before today, used to describe where the schedule stands.
            var последний = график.Строки.LastOrDefault(с => с.Дата < _сегодня);
            var прошло = последний is null
                ? "кредит выдан, платежей ещё не было"
                : $"по графику после {последний.Номер}-го платежа, {последний.Дата.ToString("d MMMM yyyy", Ру)}";
            string долг;
            if (виде.Пересчитан is not { } пересчитанный)
            {
                долг = $"с долгом {Показать(виде.Долг)} ({прошло}) — сверьте с банком: это его «остаток задолженности»; разошёлся — впишите " +
                    "его в поле «Долг по банку» (и день последнего платежа — «после платежа»), и платежи впереди пересчитаются от него.";
            }
            else
            {
                // Example: a bank debt of 692297,40 against a contract debt of 700000,00 reads
                // "меньше на 7702,60".
                var расхождение = виде.Долг == виде.ДолгПоДоговору
                    ? string.Empty
                    : $" — по графику договора было бы {Показать(виде.ДолгПоДоговору)} ({(виде.Долг < виде.ДолгПоДоговору ? "меньше" : "больше")} на {Показать(Math.Abs(виде.ДолгПоДоговору - виде.Долг))})";
                // With a bank payment the text differs for differentiated and annuity loans.
                // Without one it quotes the recomputed regular payment, adding the contract
                // payment only for annuities with a positive payment.
                var впереди = ПлатёжБанка is > 0 and var платёж
                    ? (параметры.Вид == ВидПлатежа.Дифференцированный
                        ? $"Платежи впереди — от платежа по банку {Показать(платёж)} (ближайший, тело {Показать(виде.Впереди.FirstOrDefault()?.Тело ?? 0)}), дальше убывают: их {виде.Впереди.Count}"
                        : $"Платежи впереди — платежом по банку {Показать(платёж)}: их {виде.Впереди.Count}")
                        + (виде.Впереди.Count != сУстановленныхДняПлатежаПотребовалось ? $" (по договору — {сУстановленныхДняПлатежаПотребовалось})" : string.Empty)
                        + "; проценты первого — от дня последнего платежа."
                    : "Платежи впереди — от долга по банку, как у банка: срок прежний, платёж " + Показать(пересчитанный.ОбычныйПлатёж) +
                        (обычныйПлатёж > 0 && параметры.Вид == ВидПлатежа.Аннуитетный ? " вместо " + Показать(обычныйПлатёж) : string.Empty) +
                        "; проценты первого — от дня последнего платежа.";
                долг = "с долгом по банку " + Показать(виде.Долг) + " после платежа " + виде.ДолгНа.ToString("dd.MM.yyyy", Ру) +
                    расхождение + ". " + впереди;
            }
            // The nearest payment is shown only when the service gave no refusal and debt remains.
            var ближайшаяСтрока = виде.Отказ is null && виде.Долг > 0
                ? виде.Впереди.FirstOrDefault()
                : null;
            var следующий = ближайшаяСтрока is null ? string.Empty : $" Ближайший платёж {ближайшаяСтрока.Дата.ToString("dd.MM.yyyy", Ру)} — {Показать(ближайшаяСтрока.Платёж)}: проценты {Показать(ближайшаяСтрока.Проценты)}, " +
                $"тело {Показать(ближайшаяСтрока.Тело)}; сверьте со «Следующим платежом» в приложении банка.";
            // The hint appears only for a user-entered date that matches no contract payment date.
            // Example: debt dated 10.03 and next payment 15.04 gives 36 days of interest.
            if (ближайшаяСтрока is not null && _долгНаСвоя && ДолгНа is { } на && !историческийГрафик.Строки.Any(с => с.Дата == на))
            {
                var дней = ближайшаяСтрока.Дата.DayNumber - на.DayNumber;
                var прошлаяСтрока = историческийГрафик.Строки.LastOrDefault(с => с.Дата < на);
                ПодсказкаДаты = $"Проценты ближайшего платежа — за {дней} {Расписание.Склонить(дней, "день", "дня", "дней")}, " +
                    $"с {на.ToString("dd.MM.yyyy", Ру)}: дата у долга — день, когда вы платили в последний раз. Если в этот день вы " +
                    "смотрели остаток, а платили раньше, поставьте день платежа" + (прошлаяСтрока is null ? "." : " (по графику — " + прошлаяСтрока.Дата.ToString("dd.MM.yyyy", Ру) + ").");
            }
            // A refusal text from the service takes precedence; otherwise either a paid-off notice
            // or the full preview is shown.
            Предпросмотр = виде.Отказ ?? (виде.Долг <= 0
                ? "По графику кредит к сегодняшнему дню уже погашен — заводить нечего."
                : $"Заведётся счёт долга «{Название.Trim()}» в «Долгах» {долг}{следующий} Полученные деньги и прошедшие платежи не записываются — " +
                    $"они уже в остатке «{счётЗачисления}», и «{счётЗачисления}» не изменится. {виде.Впереди.Count} платежей с «{счётОплаты}» — в «Запланировано». " +
                    $"Каждый платёж — одна запись: перевод тела на счёт кредита, проценты — его комиссией.{статья}");
        }
        else
        {
            // An issue date after today makes the receipt planned; otherwise it is posted on the
            // issue date.
            var при = параметры.Выдан > _сегодня
                ? $"получение {Показать(параметры.Сумма)} на «{счётЗачисления}» {параметры.Выдан.ToString("d MMMM", Ру)} — планом"
                : $"получение {Показать(параметры.Сумма)} на «{счётЗачисления}» — проведено {параметры.Выдан.ToString("d MMMM", Ру)}";
            var платежи = проведенные > 0
                ? $"{график.Строки.Count} платежей с «{счётОплаты}»: {проведенные} уже прошли (проведутся), остальные — в «Запланировано»"
                : $"{график.Строки.Count} платежей с «{счётОплаты}» — в «Запланировано»";
            Предпросмотр =
                $"Заведётся счёт долга «{Название.Trim()}» в «Долгах», {при}; {платежи}. Каждый платёж — одна запись: " +
                $"перевод тела на счёт кредита, проценты — его комиссией.{статья}";
            if (ЕстьПрошлое && проведенные > 0)
            {
                // Example: an amount of 100000 with three past payments of 9000 gives 73000, so
                // the preview says the balance will grow by that much.
                var дельта = параметры.Сумма - график.Строки.Where(с => с.Дата <= _сегодня)
                    .Sum(с => с.Платёж);
                Предпросмотр += $" Остаток «{счётЗачисления}» на сегодня {(дельта >= 0 ? "вырастет" : "уменьшится")} на {Показать(Math.Abs(дельта))} " +
                    $"(получение минус прошедшие платежи) — верно, только если «{счётЗачисления}» ведётся в программе с дня выдачи.";
            }
        }
    }
}
