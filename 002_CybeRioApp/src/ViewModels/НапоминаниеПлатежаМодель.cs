using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;
using Срока = CybeRio.Core.Сущности.Срок;

namespace CybeRio.App.ViewModels;

/// <summary>Напоминание о платеже: что оплатить, когда, как часто повторять, за сколько дней напомнить, статья, счёт и сумма.
/// Записывается как срок вида «напоминание» через <see cref="СлужбаСроков"/>.</summary>
public sealed class НапоминаниеПлатежаМодель : ObservableObject
{
    public static IReadOnlyList<ПунктПовтораПлатежа> Повторы { get; } =
    [
        new ПунктПовтораПлатежа(1, "каждый месяц"),
        new ПунктПовтораПлатежа(2, "раз в два месяца"),
        new ПунктПовтораПлатежа(3, "раз в квартал"),
        new ПунктПовтораПлатежа(6, "раз в полгода"),
        new ПунктПовтораПлатежа(12, "раз в год"),
        new ПунктПовтораПлатежа(null, "один раз"),
    ];

    public static IReadOnlyList<ПунктЗаранееПлатежа> Заранее { get; } =
    [
        new ПунктЗаранееПлатежа(0, "в тот же день"),
        new ПунктЗаранееПлатежа(1, "за день"),
        new ПунктЗаранееПлатежа(3, "за три дня"),
        new ПунктЗаранееПлатежа(7, "за неделю"),
        new ПунктЗаранееПлатежа(14, "за две недели"),
        new ПунктЗаранееПлатежа(30, "за месяц"),
    ];

    /// <summary>
    /// A positive day count takes precedence over months. Months not in the list fall back to a
    /// number, e.g. (4, null) gives "раз в 4 мес." and (null, 10) gives "каждые 10 дн.".
    /// </summary>
    public static string ПовторСловами(int? месяцев, int? дней) =>
        дней is > 0 ? $"каждые {дней} дн."
        : Повторы.FirstOrDefault(п => п.Месяцев == месяцев)?.Название ?? $"раз в {месяцев} мес.";

    private readonly КонтекстБазы _база;
    private readonly Срока? _срок;
    private readonly int _знаковОсновной;
    private string _название = string.Empty;
    private DateTime? _когда;
    /// <summary>
    /// A new reminder starts as monthly, reminded three days ahead.
    /// </summary>
    private ПунктПовтораПлатежа _повтор = Повторы[0];
    private ПунктЗаранееПлатежа _заранее = Заранее[2];
    private string _сумма = string.Empty;
    private string? _беда;

    public НапоминаниеПлатежаМодель(КонтекстБазы база, Guid? правим = null, DateOnly? день = null)
    {
        _база = база;
        // Decimal places of the base unit, or 2 if no base unit exists. Used for the amount when
        // no account is chosen.
        _знаковОсновной = база.Единицы
            .AsNoTracking()
            .Where(е => е.Базовая)
            .Select(е => (int?)е.ЗнаковПослеЗапятой)
            .FirstOrDefault() ?? 2;
        Статья = new ВыборСтатьи(база, ТипСтатьи.Расход);
        Счёт = new ВыборСчёта(база, true, false, null);
        Счёт.ОчиститьМолча();
        _когда = (день ?? DateOnly.FromDateTime(DateTime.Today)).ToDateTime(TimeOnly.MinValue);
        // Copies of the shared static lists, so inserting a saved value that is not listed changes
        // only this instance's lists.
        var повторы = Повторы.ToList();
        var заранее = Заранее.ToList();
        if (правим is { } ид && база.Сроки.AsNoTracking().FirstOrDefault(с => с.Ид == ид) is { } срок)
        {
            _срок = срок;
            _название = срок.Название;
            // When editing, the date comes from ДействуетДо and may be null. Сохранить then
            // refuses until a date is picked.
            _когда = срок.ДействуетДо?.ToDateTime(TimeOnly.MinValue);
            // A day-based repeat never matches the month list, so it always gets its own item.
            ПунктПовтораПлатежа? найденный = срок.КаждыеДней is > 0
                ? null
                : повторы.FirstOrDefault(п => п.Месяцев == срок.КаждыеМесяцев);
            if (найденный is null)
            {
                // Days are kept only when positive, and months only when there are no days, so the
                // new item carries one of the two.
                var (месяцы, дни) = (срок.КаждыеДней is > 0 ? null : срок.КаждыеМесяцев, срок.КаждыеДней > 0 ? срок.КаждыеДней : null);
                найденный = new ПунктПовтораПлатежа(месяцы, ПовторСловами(срок.КаждыеМесяцев, срок.КаждыеДней), дни);
                // Inserted first, so the list shows the saved value instead of falling back to a
                // default.
                повторы.Insert(0, найденный);
            }
            _повтор = найденный;
            var найденныйЗаранее = заранее.FirstOrDefault(з => з.Дней == срок.ЗаДней);
            if (найденныйЗаранее is null)
            {
                // For example, 5 gives "за 5 дн.".
                найденныйЗаранее = new ПунктЗаранееПлатежа(срок.ЗаДней, $"за {срок.ЗаДней} дн.");
                заранее.Insert(0, найденныйЗаранее);
            }
            _заранее = найденныйЗаранее;
            if (срок.СтатьяИд is { } статья) Статья.ВстатьНа(статья, false);
            if (срок.СчётИд is { } счёт) Счёт.ВстатьНа(счёт, false);
            // Runs after the account is set above, because ЗнаковСуммы depends on the chosen
            // account.
            if (срок.Сумма is { } было) _сумма = Деньги.ДляПравки(было, ЗнаковСуммы);
        }
        ПунктыПовтора = повторы;
        ПунктыЗаранее = заранее;
    }

    /// <summary>«Напоминание о платеже» для нового либо «Напоминание: …» с названием при правке.</summary>
    public string Заголовок => _срок is null ? "Напоминание о платеже" : "Напоминание: " + _срок.Название;

    public bool ЭтоПравка => _срок is not null;

    public IReadOnlyList<ПунктПовтораПлатежа> ПунктыПовтора { get; }

    public IReadOnlyList<ПунктЗаранееПлатежа> ПунктыЗаранее { get; }

    public string Название
    {
        get => _название;
        set => SetProperty(ref _название, value);
    }

    public DateTime? Когда
    {
        get => _когда;
        set => SetProperty(ref _когда, value);
    }

    public ПунктПовтораПлатежа Повтор
    {
        get => _повтор;
        set
        {
            // A null from the binding is ignored, so Сохранить can always read Месяцев and Дней.
            if (value is not null) SetProperty(ref _повтор, value);
        }
    }

    public ПунктЗаранееПлатежа ЗаДней
    {
        get => _заранее;
        set
        {
            if (value is not null) SetProperty(ref _заранее, value);
        }
    }

    public ВыборСтатьи Статья { get; }

    public ВыборСчёта Счёт { get; }

    public string Сумма
    {
        get => _сумма;
        set => SetProperty(ref _сумма, value);
    }

    public string? Беда
    {
        get => _беда;
        private set
        {
            // ЕстьБеда is computed, so it is raised only when the message actually changes.
            if (SetProperty(ref _беда, value)) OnPropertyChanged(nameof(ЕстьБеда));
        }
    }

    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    public Guid? Записано { get; private set; }

    private int ЗнаковСуммы => Счёт.Счёт?.Знаков ?? _знаковОсновной;

    public bool Сохранить()
    {
        Беда = null;
        if (string.IsNullOrWhiteSpace(Название))
        {
            Беда = "Напишите, что оплатить: «Свет», «Интернет», «Кружок».";
            return false;
        }
        if (_когда is not { } когда)
        {
            Беда = "Выберите, когда платить: в этот день появится напоминание.";
            return false;
        }
        long? сумма = null;
        // A blank amount is stored as null. Negative or unparsable input is rejected.
        if (Сумма.Trim().Length > 0)
        {
            if (!Калькулятор.РазобратьИлиПосчитать(Сумма.Trim(), ЗнаковСуммы, out var стало) || стало < 0)
            {
                Беда = "Сумма — число: «1200» или «1 200,50». Не знаете — оставьте пустой.";
                return false;
            }
            сумма = стало;
        }
        // Fields this form does not edit are taken from the existing record so saving does not
        // clear them. For a new reminder they are null.
        var данные = new ДанныеСрока(
            Название, ВидСрока.Напоминание, DateOnly.FromDateTime(когда),
            Повтор.Месяцев, _срок?.МашинаИд, _срок?.КаждыеКм, _срок?.СледующийКм,
            ЗаДней.Дней, Статья.Статья?.Ид, _срок?.Примечание, _срок?.ПитомецИд, Повтор.Дней, _срок?.ЧеловекИд,
            сумма, Счёт.Счёт?.Ид);
        // The undo scope covers the service call and is disposed when the method returns.
        using var отмена = ЖурналОтмены.Начать(_срок is null ? "новое напоминание о платеже" : "изменение напоминания о платеже");
        var делоСроков = new СлужбаСроков(_база);
        var итог = _срок is { } правим
            ? делоСроков.Изменить(правим.Ид, данные)
            : делоСроков.Создать(данные);
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }
        Записано = итог.Запись;
        return true;
    }

    public ИтогЗаписи Удалить()
    {
        // Nothing saved yet: reports success with an empty Guid and does not touch the database.
        if (_срок is not { } срок) return ИтогЗаписи.Хорошо(Guid.Empty);
        using var отмена = ЖурналОтмены.Начать("удаление напоминания о платеже");
        return new СлужбаСроков(_база).Удалить(срок.Ид);
    }
}

#if ПОВТОР // собранная копия — в ViewModels/ПунктПовтораПлатежа.cs
/// <summary>Пункт «как часто» — повтор через столько-то месяцев или дней; без обоих — один раз.</summary>
public sealed record ПунктПовтораПлатежа(int? Месяцев, string? Название, int? Дней = null);

/// <summary>Пункт «за сколько дней напомнить» до даты платежа.</summary>
public sealed record ПунктЗаранееПлатежа(int Дней, string Название);
#endif
