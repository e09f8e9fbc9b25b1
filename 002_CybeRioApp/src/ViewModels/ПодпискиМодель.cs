/*
 * Builds the subscriptions sheet from a fresh database context each time the sheet becomes active.
 * СлужбаПодписок computes the monthly and 12-month totals, the nearest charge and the rule list as
 * of today, and Перечитать turns them into display strings and СтрокаПодписки rows. Replacing
 * Строки keeps the selection on the same rule by its id. Открыть hands a row's rule id to the
 * ПоказатьПравило callback. Dates are worded relative to today.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;

namespace CybeRio.App.ViewModels;
// Лист «подписки»: «сколько в месяц на повторяющееся» и «за 12 месяцев» в базовой валюте,
// ближайшее списание и список правил-списаний с датой следующего.
public sealed class ПодпискиМодель : ObservableObject
{
    private readonly СессияБазы _сессия;
    private bool _активен;
    private СтрокаПодписки? _выбранная;
    private string _вМесяц = string.Empty, _за12 = string.Empty;
    private string _ближайшая = string.Empty, _ближайшаяКогда = string.Empty;

    // Сколько дней до списания считается «скоро».
    private const int ПорогСкоро = 3;

    public ПодпискиМодель(СессияБазы сессия) => _сессия = сессия;

    // Открыть правило по подписке.
    public Action<Guid>? ПоказатьПравило { get; set; }

    // Включение листа перечитывает его.
    public bool Активен
    {
        get => _активен;
        set
        {
            // Only a change from inactive to active rereads. Setting true again while already
            // active does nothing.
            if (_активен != value)
            {
                _активен = value;
                if (value) Перечитать();
            }
        }
    }

    public string ВМесяц { get => _вМесяц; private set => SetProperty(ref _вМесяц, value); }
        public string За12 { get => _за12; private set => SetProperty(ref _за12, value); }
        public string Ближайшая { get => _ближайшая; private set => SetProperty(ref _ближайшая, value); }
        public string БлижайшаяКогда { get => _ближайшаяКогда; private set => SetProperty(ref _ближайшаяКогда, value); }

    // Выбор следует за самим правилом — после перечитки на том же правиле выбранность остаётся.
    public List<СтрокаПодписки> Строки
    {
        get => _строки;
        private set
        {
            // The rule id is taken before the list is replaced, because the old selected object is
            // not in the new list.
            var прежнее = _выбранная?.ПравилоИд;
            SetProperty(ref _строки, value);
            OnPropertyChanged(nameof(Пусто));
            OnPropertyChanged(nameof(ЕстьСтроки));
            // The selection falls back to null when the selected rule is no longer among the new
            // rows.
            Выбранная = прежнее is null ? null : value.FirstOrDefault(с => с.ПравилоИд == прежнее);
        }
    }
    private List<СтрокаПодписки> _строки = [];

    public СтрокаПодписки? Выбранная
    {
        get => _выбранная;
        set => SetProperty(ref _выбранная, value);
    }

    public bool Пусто => _строки.Count == 0;
    public bool ЕстьСтроки => _строки.Count > 0;

    public void Перечитать()
    {
        // The context is disposed when the method ends, so every value used below has to be
        // computed from it here.
        using var context = _сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var с = new СлужбаПодписок(context).Посчитать(сегодня);

        // The base currency code is appended after a space only when it is not empty.
        string Базовая(long к) => $"{Деньги.Показать(к, с.ЗнаковБазовой)}{(с.Базовая.Length > 0 ? " " + с.Базовая : string.Empty)}";

        ВМесяц = Базовая(с.ВМесяц);
        За12 = Базовая(с.За12);
        // The nearest charge is shown only when it has a next date. Otherwise "—" is shown with an
        // empty date line.
        if (с.Ближайшая is { } б && б.Следующая is { } бд)
        {
            Ближайшая = б.Название;
            // TrimEnd drops the trailing space left when the unit is empty.
            БлижайшаяКогда = $"{Дата(бд, сегодня)} · {Деньги.Показать(б.Сумма, б.Знаков)} {б.Единица}".TrimEnd();
        }
        else (Ближайшая, БлижайшаяКогда) = ("—", string.Empty);

        Строки =
        [
            .. с.Список.Select(п =>
            {
                // The number of days until the next charge, or null when there is none within the
                // computed range.
                var до = п.Следующая is { } д ? д.DayNumber - сегодня.DayNumber : (int?)null;
                // A missing exchange rate takes priority over the "amount is being clarified"
                // note.
                var примечание = п.ВМесяц is null
                    ? "курса валюты нет — в итог не вошла"
                    : п.СуммаУточняется ? "сумма уточняется"
                    : string.Empty;
                // Скоро is true for 0 to 3 days ahead inclusive. A past or missing date is never
                // "soon".
                return new СтрокаПодписки(
                    п.ПравилоИд,
                    п.Название,
                    п.Как,
                    п.Следующая is { } дата ? Дата(дата, сегодня) : "в ближайший год списаний нет",
                    до is >= 0 and <= ПорогСкоро,
                    $"{(п.СуммаУточняется ? "≈ " : string.Empty)}{Деньги.Показать(п.Сумма, п.Знаков)}" +
                        (п.Единица.Length > 0 ? " " + п.Единица : string.Empty),
                    п.ВМесяц is { } к ? $"{(п.НеКаждыйМесяц ? "≈ " : string.Empty)}{Базовая(к)}" : "—",
                    примечание);
            })
        ];
    }

    /// <summary>
    /// Nothing happens when no callback is set.
    /// </summary>
    public void Открыть(СтрокаПодписки строка) => ПоказатьПравило?.Invoke(строка.ПравилоИд);

    // Дата — словами: число и месяц, с пометкой «сегодня», «завтра» или «через N дней» в пределах месяца.
    private static readonly System.Globalization.CultureInfo Русская =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// For example, a difference of 0 gives "сегодня", 1 gives "завтра", and 5 gives "через 5
    /// дней". A difference of 32 or more, or a negative one, gives only the day and month.
    /// </summary>
    private static string Дата(DateOnly д, DateOnly сегодня)
    {
        var разница = д.DayNumber - сегодня.DayNumber;
        var число = д.ToString("d MMMM", Русская);
        return разница switch
        {
            0 => $"{число} · сегодня",
            1 => $"{число} · завтра",
            > 1 and < 32 => $"{число} · через {разница} {Склонить(разница, "день", "дня", "дней")}",
            _ => число,
        };
    }

    /// <summary>
    /// For example, 1 and 21 give "день", 3 and 24 give "дня", and 5 and 11 to 19 give "дней".
    /// Math.Abs applies the same rule to negative numbers.
    /// </summary>
    private static string Склонить(int n, string один, string два, string пять)
    {
        var n100 = Math.Abs(n) % 100;
        var n1 = n100 % 10;
        return n100 is > 10 and < 20 ? пять : n1 == 1 ? один : n1 is >= 2 and <= 4 ? два : пять;
    }
}

// Строка листа подписок: «Когда», «Сумма», «В месяц» и «Пояснение» — уже слова и суммы с единицей;
// уточняемая сумма — с ведущим «≈».
public sealed record СтрокаПодписки(
    Guid ПравилоИд,
    string Название,
    string Как,
    string Когда,
    bool Скоро,
    string Сумма,
    string ВМесяц,
    string Пояснение);
