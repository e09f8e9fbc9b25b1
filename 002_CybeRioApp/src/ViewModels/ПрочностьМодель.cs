/*
 * Turns the strength calculation into screen text. Перечитать opens a database context and asks
 * СлужбаПрочности for today's figures and СлужбаКурсов for the base unit, then passes both to
 * Заполнить. Заполнить formats the cushion, debt load and savings rate into headline and
 * explanation strings. It also builds month bars scaled to the largest absolute rate and joins a
 * one-line summary. Every property setter goes through SetProperty, so a change notification is
 * raised only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>Лесенка прочности: три устойчивых числа и история по месяцам. Числа
/// считает СлужбаПрочности, модель переводит их в человеческие слова в базовой единице.</summary>
public sealed class ПрочностьМодель : ObservableObject
{
    /// <summary>Знак задан явно, не по настройкам окружения: число для глаза
    /// под лесенкой не должно зависеть от того, какие настройки читают дома.</summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    private readonly СессияБазы _сессия;
    private bool _активен;
    private bool _естьДолги;
    private bool _малоДанных;
    private string _подушка = string.Empty;
    private string _подушкаПояснение = string.Empty;
    private string _долги = string.Empty;
    private string _долгиПояснение = string.Empty;
    private string _сбережения = string.Empty;
    private string _сбереженияПояснение = string.Empty;
    private string _строка = string.Empty;
    private string _мало = string.Empty;
    private List<СтолбикНормы> _месяцы = new();

    public ПрочностьМодель(СессияБазы сессия) => _сессия = сессия;

    public bool Активен
    {
        get => _активен;
        // A reread happens only on a false-to-true change; setting true again or setting false
        // only stores the flag.
        set { if (_активен != value) { _активен = value; if (value) Перечитать(); } }
    }

    public string Подушка { get => _подушка; private set => SetProperty(ref _подушка, value); }
    public string ПодушкаПояснение { get => _подушкаПояснение; private set => SetProperty(ref _подушкаПояснение, value); }
    public string Долги { get => _долги; private set => SetProperty(ref _долги, value); }
    public string ДолгиПояснение { get => _долгиПояснение; private set => SetProperty(ref _долгиПояснение, value); }
    public bool ЕстьДолги { get => _естьДолги; private set => SetProperty(ref _естьДолги, value); }
    public string Сбережения { get => _сбережения; private set => SetProperty(ref _сбережения, value); }
    public string СбереженияПояснение { get => _сбереженияПояснение; private set => SetProperty(ref _сбереженияПояснение, value); }
    public List<СтолбикНормы> Месяцы { get => _месяцы; private set => SetProperty(ref _месяцы, value); }
    public bool МалоДанных { get => _малоДанных; private set => SetProperty(ref _малоДанных, value); }
    public string МалоТекст { get => _мало; private set => SetProperty(ref _мало, value); }

    /// <summary>Одна строка-сводка: подушка, долги и остаток.</summary>
    public string Строка { get => _строка; private set => SetProperty(ref _строка, value); }

    public void Перечитать()
    {
        // The context is disposed when the method returns, so both services must finish their
        // queries inside this call.
        using var контекст = _сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // "Today" comes from the local clock and is passed in, so the calculation itself never
        // reads the clock.
        Заполнить(new СлужбаПрочности(контекст).Посчитать(сегодня),
            new СлужбаКурсов(контекст).Базовая);
    }

    /// <summary>Готовит экранные строки из расчёта. Отдельно от Перечитать:
    /// расчёт зависит от часов и живой базы, форматирование — нет.</summary>
    public void Заполнить(ЗапасПрочности з, Core.Сущности.ЕдиницаУчёта? базовая)
    {
        // Without a base unit, amounts use two decimals and get no suffix; the suffix prefers the
        // unit's symbol and falls back to its code when the symbol is empty.
        int знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
        string ед = базовая == null ? string.Empty
            : " " + (базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код);
        string Сумма(long с) => Деньги.Показать(с, знаков, false) + ед;

        МалоДанных = з.МалоДанных;
        МалоТекст = з.МалоДанных
            ? "Записей меньше чем за два полных месяца — считать пока не на чем. Ведите учёт, числа появятся сами."
            : string.Empty;

        if (з.ПодушкаМесяцев is { } подушка)
        {
            // Any cushion of 24 months or more is reported as "over two years" instead of an exact
            // count.
            Подушка = подушка >= 24
                ? "Быстрых денег хватит больше чем на два года обычных трат"
                : $"Быстрых денег хватит на {Месяцев(подушка)} обычных трат";
            ПодушкаПояснение = $"Быстрые деньги — счета вида «деньги», сейчас {Сумма(з.БыстрыеДеньги)}. "
                             + $"Обычные траты — {Сумма(з.ОбычныеТраты)} в месяц: медиана расходов за последние {з.Месяцы.Count} мес., возвраты вычтены.";
        }
        else
        {
            Подушка = "Обычных трат пока не видно";
            ПодушкаПояснение = $"Быстрые деньги — {Сумма(з.БыстрыеДеньги)}; расходов за полные месяцы нет, делить не на что.";
        }

        ЕстьДолги = з.ЕстьДолги;
        // There are three cases. Debts with a known load ratio, debts whose load is null because
        // no income was found, and no debts at all, which leaves both strings empty.
        if (з.ЕстьДолги && з.ДолговаяНагрузка is { } нагрузка)
        {
            Долги = $"Платежи по долгам берут {Процент(нагрузка)} месячного дохода";
            ДолгиПояснение = $"Платежи — {Сумма(з.ПлатежиПоДолгам)} в месяц: медиана переводов на счета долгов. "
                           + $"Доход — {Сумма(з.ОбычныйДоход)} в месяц, медиана; возвраты покупок доходом не считаются.";
        }
        else if (з.ЕстьДолги)
        {
            Долги = "Платежи по долгам есть, а дохода в записях нет";
            ДолгиПояснение = $"Платежи — {Сумма(з.ПлатежиПоДолгам)} в месяц; сравнивать не с чем.";
        }
        else
        {
            Долги = string.Empty;
            ДолгиПояснение = string.Empty;
        }

        if (з.НормаСбережений is { } норма)
        {
            // A negative rate is shown as overspending with the sign dropped, for example -0.15
            // becomes "15 %".
            Сбережения = норма >= 0
                ? $"После трат остаётся {Процент(норма)} дохода"
                : $"Тратится на {Процент(-норма)} больше, чем приходит";
            СбереженияПояснение = $"За последние {з.Месяцы.Count} мес.: доходы минус расходы, делённые на доходы. "
                                + "Переводы между своими счетами и вложения — не траты.";
        }
        else
        {
            Сбережения = "Доходов за полные месяцы нет";
            СбереженияПояснение = string.Empty;
        }

        // This is the largest absolute monthly rate, never below 0.01, so the division below
        // cannot be by zero; an empty month list gives 0, which is raised to 0.01.
        double макс = Math.Max(0.01, (double)з.Месяцы.Select(м => Math.Abs(м.Норма ?? 0)).DefaultIfEmpty(0).Max());
        // Bar height is |rate| / max × 56, floored at 2 px so small non-zero rates stay visible,
        // and null months get 0. With rates 0.2 and -0.1, max is 0.2 and the heights are 56 and
        // 28.
        Месяцы = з.Месяцы.Select(м => new СтолбикНормы(
            м.Месяц.ToString("MMM", Русская).TrimEnd('.'),
            м.Норма is { } н ? Процент(н) : "—",
            м.Норма is { } н2 ? Math.Max(2, Math.Abs((double)н2) / макс * 56) : 0,
            м.Норма is { } н3 && н3 < 0,
            м.Норма == null)).ToList();

        var части = new List<string>();
        // The cushion and savings parts are added only when known, while the debt part is always
        // present; the parts are joined with " · ".
        if (з.ПодушкаМесяцев is { } п) части.Add(п >= 24 ? "подушка больше 2 лет" : $"подушка {Месяцев(п)}");
        части.Add(з is { ЕстьДолги: true, ДолговаяНагрузка: { } д } ? $"долги {Процент(д)} дохода" : з.ЕстьДолги ? "долги без дохода" : "долгов нет");
        if (з.НормаСбережений is { } с) части.Add(с >= 0 ? $"остаётся {Процент(с)}" : $"перерасход {Процент(-с)}");
        Строка = string.Join(" · ", части);
    }

    /// <summary>
    /// Rounds the fraction to a whole percent using decimal banker's rounding, so 0.256 gives "26
    /// %" and 0.125 gives "12 %".
    /// </summary>
    private static string Процент(decimal доля) => Math.Round(доля * 100).ToString("0", Русская) + " %";

    /// <summary>«1,5 месяца», «5 месяцев»; меньше месяца — в днях.</summary>
    private static string Месяцев(decimal м)
    {
        // Under one month the value is converted at 30 days per month and rounded, so 0.5 gives 15
        // days.
        if (м < 1) return $"{Math.Round(м * 30)} дней";
        int целых = (int)Math.Floor(м);
        // Below 10 it shows one optional decimal with a Russian comma, such as "1,5"; from 10 up
        // the fraction is truncated.
        string число = м < 10 ? м.ToString("0.#", Русская) : целых.ToString(Русская);
        // A fractional value below 10 takes the form used after 2, giving "1,5 месяца"; otherwise
        // the whole part decides the form.
        int для_падежа = м < 10 && м != целых ? 2 : целых;
        // Russian plural choice. Numbers ending in 1 except 11 take "месяц", those ending in 2–4
        // except 12–14 take "месяца", and the rest take "месяцев"; for example 21 gives "месяц",
        // 22 gives "месяца" and 12 gives "месяцев".
        string слово = для_падежа % 10 == 1 && для_падежа % 100 != 11 ? "месяц"
            : для_падежа % 10 is >= 2 and <= 4 && для_падежа % 100 is < 12 or > 14 ? "месяца" : "месяцев";
        return $"{число} {слово}";
    }
}

/// <summary>Один столбик лесенки: подпись месяца, процент, высота 0–56 пикселей,
/// признак минуса и признак пустого месяца.</summary>
public sealed record СтолбикНормы(string Месяц, string Процент, double Пиксели, bool Минус, bool Пусто);
