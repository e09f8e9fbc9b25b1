/*
 * Backs the screen where a user enters an account's new value, either as a revaluation or as a
 * broker reconciliation. The account and its unit are read once. The balance recorded for the
 * chosen date is kept in _сейчас and is re-read whenever Когда changes. Разница compares that
 * balance with the parsed input, and it is refreshed when either the date or the input text
 * changes. Сохранить hands the entered value to СлужбаОпераций.Переоценить and turns any
 * objections into the Беда text.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Экран переоценки счёта или сверки с брокером. После сохранения разница
/// между новой стоимостью и записанной ложится отдельной записью
/// «изменение стоимости».
/// </summary>
public sealed class ВводПереоценки : ObservableObject, IПолеСуммы
{
    private readonly КонтекстБазы _база;
    private readonly Счёт _счёт;
    private readonly bool _брокер;

    // Сколько счёт стоит по записям на дату переоценки.
    private long _сейчас;

    public ВводПереоценки(КонтекстБазы база, Guid счётИд, bool брокер = false)
    {
        _база    = база;
        _брокер  = брокер;
        // AsNoTracking makes _счёт a detached snapshot. Include is needed because the constructor
        // reads Единица next. Single throws if no account has this id.
        _счёт    = база.Счета.AsNoTracking().Include(с => с.Единица)
                        .Single(с => с.Ид == счётИд);

        // An empty Символ falls back to the unit's Код.
        Символ  = _счёт.Единица.Символ.Length > 0
                    ? _счёт.Единица.Символ : _счёт.Единица.Код;
        Знаков  = _счёт.Единица.ЗнаковПослеЗапятой;
        // The field initializer has already set _когда to today, so the first balance read is for
        // today's date.
        _сейчас = ЗаписаноНаДату();
    }

    // Остаток берётся на дату переоценки, а не на сегодня.
    private long ЗаписаноНаДату() => new СлужбаОстатков(_база)
        .НаДату(_счёт.Ид, ДатаЗаписи);

    /// <summary>
    /// Only the calendar date of Когда is used, so the time of day and the offset are dropped.
    /// </summary>
    private DateOnly ДатаЗаписи => DateOnly.FromDateTime(Когда.DateTime);

    public string Заголовок => (_брокер ? "Сверка с брокером: " : "Переоценка: ") + _счёт.Название;
    public string Пояснение => _брокер
        ? "Разница ляжет отдельной записью «изменение стоимости» — не в доходы и не в расходы: портфель подорожал или подешевел, денег вы не получали и не тратили. Пополнения и выводы записывайте переводами. Сверка держит это число: записи задним числом раньше неё остаток на её день не сдвинут — поменяется изменение стоимости."
        : "Разница ляжет отдельной записью «изменение стоимости» — не в доходы и не в расходы. В отчётах она стоит своей строкой. Стоимость на этот день держится: запись задним числом раньше переоценки поменяет разницу, а не стоимость.";
    public string ПодсказкаПримечания => _брокер
        ? "отчёт брокера за август"
        : "откуда цена — оценщик, объявления, банк";

    public string СейчасЗаписано => (ДатаЗаписи == DateOnly.FromDateTime(DateTime.Today)
            ? "Сейчас записано: "
            : $"На {ДатаЗаписи:dd.MM.yyyy} записано: ")
        + Деньги.Показать(_сейчас, Знаков) + " " + Символ;

    public DateTimeOffset Когда
    {
        get => _когда;
        set
        {
            // SetProperty returns false when the value is unchanged. In that case the balance
            // query and the change notifications are skipped.
            if (!SetProperty(ref _когда, value)) return;
            _сейчас = ЗаписаноНаДату();
            OnPropertyChanged(nameof(СейчасЗаписано));
            OnPropertyChanged(nameof(Разница));
        }
    }
    private DateTimeOffset _когда = new(DateTime.Today);

    public string Примечание
    {
        get => _примечание;
        set => SetProperty(ref _примечание, value);
    }
    private string _примечание = "";

    public string Сколько
    {
        get => _сколько;
        set
        {
            // Both dependent properties are raised here because they are computed from Сколько and
            // have no setters of their own.
            if (!SetProperty(ref _сколько, value)) return;
            OnPropertyChanged(nameof(ЕстьЧтоСчитать));
            OnPropertyChanged(nameof(Разница));
        }
    }
    private string _сколько = "";

    public bool ЕстьЧтоСчитать => Калькулятор.ЭтоВыражение(Сколько);

    public string  Символ       { get; }
    public int     Знаков       { get; }
    public string  ПодписьПоля  => _брокер
        ? "Сколько стоит портфель по отчёту брокера"
        : "Сколько стоит теперь";
    public bool    ФокусСюда    => true;

    public string Разница
    {
        get
        {
            // Input that does not parse shows an empty string rather than an error.
            if (!РазобратьСумму(out var стало)) return "";
            // Suppose _сейчас is 1000 and the input parses to 900. Then d is −100, and the text
            // reads "Дешевле на" followed by the absolute value 100.
            var d = стало - _сейчас;
            if (d == 0) return "Стоимость не изменилась";
            return (d > 0 ? "Дороже на " : "Дешевле на ")
                 + Деньги.Показать(Math.Abs(d), Знаков) + " " + Символ;
        }
    }

    /// <summary>Выражение разбирает калькулятор, простое число — как деньги.</summary>
    public bool РазобратьСумму(out long сумма)
        => Калькулятор.ЭтоВыражение(Сколько)
            ? Калькулятор.Вычислить(Сколько, Знаков, out сумма)
            : Деньги.Разобрать(Сколько, Знаков, out сумма);

    /// <summary>
    /// This replaces an expression in the field with its computed value. It returns false, leaving
    /// the text as is, for a plain number or an expression that fails to evaluate.
    /// </summary>
    public bool ПосчитатьВПоле()
    {
        if (!Калькулятор.ЭтоВыражение(Сколько) ||
            !Калькулятор.Вычислить(Сколько, Знаков, out var сумма)) return false;
        Сколько = Деньги.ДляПравки(сумма, Знаков);
        return true;
    }

    public string? Беда
    {
        get => _беда;
        // ЕстьБеда is derived from _беда, so its change must be raised by hand.
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }
    private string? _беда;
    public bool    ЕстьБеда       => !string.IsNullOrEmpty(_беда);
    public Guid?   Записана       { get; private set; }

    public bool Сохранить()
    {
        // Clearing the error first means a successful save leaves no stale message behind.
        Беда = null;
        if (!РазобратьСумму(out var стало))
        {
            Беда = "Стоимость непонятна. Число или выражение, например 900000 или 1200000-300000.";
            return false;
        }

        // The date is taken from Когда in the same way as ДатаЗаписи. A note that is only
        // whitespace is passed as null, and any other note is trimmed.
        var результат = new СлужбаОпераций(_база)
            .Переоценить(_счёт.Ид, стало, DateOnly.FromDateTime(Когда.DateTime),
                         string.IsNullOrWhiteSpace(Примечание) ? null : Примечание.Trim());

        if (!результат.Удалось)
        {
            // All objection texts are joined into one message, separated by spaces.
            Беда = string.Join(" ", результат.Возражения.Select(в => в.Текст));
            return false;
        }
        // Записана is set only on success, to the record returned by the service.
        Записана = результат.Запись;
        return true;
    }
}
