/*
 * Builds the purchases screen for a date range from a summary computed by СлужбаПокупок, using a
 * short-lived context opened on the database session. A Свежесть object is shared across recounts
 * and skips work while the current range is still fresh. Recounts run only while the model is
 * active; after a recount, Разложить formats and sorts the product rows and re-selects the product
 * that was chosen before. Selecting a row builds that product's purchase list, newest first, and
 * Открыть passes a purchase's account and operation ids to the ПоказатьЗапись callback.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// Покупки — какие товары покупали, сколько раз и по каким ценам за выбранный отрезок.
public sealed class ПокупкиМодель : ObservableObject
{
    private readonly СессияБазы _сессия;

    public ПокупкиМодель(СессияБазы сессия)
    {
        _сессия = сессия;
        _свежесть = new Свежесть(сессия);
    }

    /// Сколько раз пересчитали.
    public int Подсчётов { get; private set; }

    private bool _активен;
    private readonly Свежесть _свежесть;

    private bool _поСумме = true;
    private Отрезок _отрезок = Отрезок.Месяц(DateOnly.FromDateTime(DateTime.Today));
    private СводкаПокупок _сводка = new СводкаПокупок(0, 0, 0L, 0L, Array.Empty<ТоварПокупок>(), 2, "₽");
    private List<СтрокаТовараПокупок> _строки = [];
    private List<СтрокаПокупкиТовара> _вхождения = [];
    private СтрокаТовараПокупок? _выбран;

    public Отрезок Отрезок
    {
        get => _отрезок;
        set
        {
            // A new range is read only while active; when inactive, the next switch to active
            // rereads it.
            if (SetProperty(ref _отрезок, value) && _активен) Перечитать();
        }
    }

    public bool Активен
    {
        get => _активен;
        set
        {
            // Turning the model off keeps the current results; only turning it on triggers a
            // reread.
            if (_активен == value) return;
            _активен = value;
            if (value) Перечитать();
        }
    }

    public bool ПоСумме
    {
        get => _поСумме;
        set
        {
            if (SetProperty(ref _поСумме, value))
            {
                // ПоЧастоте is derived from this flag, so its change has to be raised here.
                // Re-sorting uses the existing summary and does not query the database.
                OnPropertyChanged(nameof(ПоЧастоте));
                Разложить();
            }
        }
    }

    public bool ПоЧастоте
    {
        get => !_поСумме;
        set => ПоСумме = !value;
    }

    public string Чеков => _сводка.Чеков.ToString("N0", Русская);
    public string Позиций => _сводка.Позиций.ToString("N0", Русская);
    public string СреднийЧек => Деньги.Показать(_сводка.СреднийЧек, _сводка.Знаков) + " " + _сводка.Базовая;

    public bool Пусто => _сводка.Чеков == 0;
    public bool ЕстьЧеки => _сводка.Чеков > 0;

    public List<СтрокаТовараПокупок> Строки
    {
        get => _строки;
        private set => SetProperty(ref _строки, value);
    }

    public List<СтрокаПокупкиТовара> Вхождения
    {
        get => _вхождения;
        private set
        {
            SetProperty(ref _вхождения, value);
            // Raised whenever the list is replaced, because the list changes together with the
            // selection that ЕстьВыбор reports.
            OnPropertyChanged(nameof(ЕстьВыбор));
        }
    }

    public bool ЕстьВыбор => _выбран is not null;
    public string ИмяВыбранного => _выбран?.Название ?? string.Empty;

    public string ИтогВыбранного => _выбран is null
        ? string.Empty
        : _выбран.Чеков + " · " + _выбран.Сумма
          + (_выбран.Изменение.Length > 0 ? " · цена " + _выбран.Изменение : string.Empty);

    public СтрокаТовараПокупок? Выбран
    {
        get => _выбран;
        set
        {
            // Nothing is rebuilt when the same row is set again.
            if (!SetProperty(ref _выбран, value)) return;
            Вхождения = value is null
                ? []
                : value.Товар.Вхождения
                    .OrderByDescending(в => в.Дата)
                    .Select(в =>
                    {
                        var дата = в.Дата.ToString("d MMMM yyyy", Русская);
                        var где = в.Где.Length > 0 ? в.Где : "—";
                        var за = (в.ЦенаЗаЕдиницу is { } ц ? " × " + Деньги.Показать(ц, _сводка.Знаков) : string.Empty);
                        // Without a quantity the purchase shows as "1 шт" and the unit price is
                        // dropped. TrimEnd removes the trailing space when the unit is empty.
                        var мера = в.Количество is { } к ? (Число(к) + " " + в.Мера).TrimEnd() + за : "1 шт";
                        var сумма = Деньги.Показать(в.Сумма, _сводка.Знаков) + " " + _сводка.Базовая;
                        return new СтрокаПокупкиТовара(в.ОперацияИд, в.СчётИд, дата, где, мера, сумма);
                    }).ToList();
            OnPropertyChanged(nameof(ИмяВыбранного));
            OnPropertyChanged(nameof(ИтогВыбранного));
        }
    }

    /// Пересчитывает, если посчитанное за отрезок уже не свежо.
    public void Перечитать()
    {
        // The key from Начать goes back to Посчитано after the recount, together with the range
        // that was counted.
        if (_свежесть.Свежо(_отрезок)) return;
        var ключ = _свежесть.Начать();
        ПеречитатьВнутри();
        _свежесть.Посчитано(ключ, _отрезок);
    }

    public void ПеречитатьЗаново()
    {
        // Clearing freshness first makes the following Перечитать always recount.
        _свежесть.Сбросить();
        Перечитать();
    }

    private void ПеречитатьВнутри()
    {
        Подсчётов++;
        // The context is disposed when the method returns, so everything that is shown later has
        // to come from the returned summary.
        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаПокупок(контекст);
        _сводка = служба.Посчитать(_отрезок.С, _отрезок.По);

        OnPropertyChanged(nameof(Чеков));
        OnPropertyChanged(nameof(Позиций));
        OnPropertyChanged(nameof(СреднийЧек));
        OnPropertyChanged(nameof(Пусто));
        OnPropertyChanged(nameof(ЕстьЧеки));

        Разложить();
    }

    private void Разложить()
    {
        // The selection is matched by product name against the new rows. If that product is no
        // longer present, Выбран becomes null and the purchase list is emptied.
        var было = _выбран?.Название;
        var порядок = _поСумме
            ? _сводка.Товары.OrderByDescending(т => т.Сумма).ThenByDescending(т => т.Чеков)
            : _сводка.Товары.OrderByDescending(т => т.Чеков).ThenByDescending(т => т.Сумма);

        Строки = порядок.Select(т =>
        {
            var цена = (т.ПоследняяЦена is { } ц ? Деньги.Показать(ц, _сводка.Знаков) + " " + _сводка.Базовая
                       + (т.Мера.Length > 0 && т.Количество is not null ? " за " + т.Мера : string.Empty) : string.Empty);
            // A change of 12.5 shows as "+12,5 %" and −3 shows as "−3 %" with a typographic minus.
            // A zero or missing change gives an empty string and sets neither flag.
            var изм = т.ИзменениеЦены is { } н && н != 0M
                ? (н > 0 ? "+" : "−") + Math.Abs(н).ToString("0.#", Русская) + " %"
                : string.Empty;
            return new СтрокаТовараПокупок(
                т, т.Название,
                $"{т.Чеков} {Склонить(т.Чеков, "покупка", "покупки", "покупок")}",
                Деньги.Показать(т.Сумма, _сводка.Знаков) + " " + _сводка.Базовая,
                цена, изм, т.ИзменениеЦены is > 0, т.ИзменениеЦены is < 0);
        }).ToList();

        Выбран = было is null ? null : Строки.FirstOrDefault(с => с.Название == было);
    }

    /// К операции, в которую входил товар.
    public void Открыть(СтрокаПокупкиТовара в) => ПоказатьЗапись?.Invoke(в.СчётИд, в.ОперацияИд);

    public Action<Guid, Guid>? ПоказатьЗапись { get; set; }

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Whole quantities drop the fraction, so 2.0 shows as "2". Fractional ones keep up to three
    /// decimals, so 1.25 shows as "1,25".
    /// </summary>
    private static string Число(decimal к)
        => к.ToString(к == Math.Floor(к) ? "0" : "0.###", Русская);

    private static string Склонить(int n, string один, string два, string пять)
    {
        // Picks the Russian plural form: 1 and 21 take the first form, 3 and 24 the second, and 5,
        // 11, 14 and 112 the third.
        var m = Math.Abs(n) % 100;
        var r = m % 10;
        if (m is >= 11 and <= 14) return пять;
        return r == 1 ? один : r is >= 2 and <= 4 ? два : пять;
    }
}
