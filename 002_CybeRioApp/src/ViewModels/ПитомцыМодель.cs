/*
 * Builds the pet section's screen state: tabs by pet role, the rows of the current tab, a summary
 * strip for that role and a detailed summary of the selected pet. Перечитать drives it: it opens a
 * short-lived context from the session, reads the picture setting, rebuilds the tabs, queries pets
 * of the current role, turns each into a row with its most urgent deadline, builds the strip and
 * restores the selection. Changing the tab or the archive toggle calls Перечитать again, while
 * changing the selection or the period only rebuilds the summary. The fields for tab, selection,
 * period and archive toggle are shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed class ПитомцыМодель : ObservableObject
{
    /// <summary>
    /// Every read opens its own context from this session and disposes it before returning, so no
    /// tracked entities outlive a method.
    /// </summary>
    private readonly СессияБазы _сессия;

    public ObservableCollection<СтрокаПитомца> Строки { get; } = [];

    public ObservableCollection<ВкладкаПитомцев> Вкладки { get; } = [];

    public string Полоска { get; private set; } = string.Empty;

    public bool Картинки { get; private set; } = true;

    /// <summary>
    /// Stays null until the first Перечитать builds the tabs, so the Вкладка getter returns null
    /// before that despite its non-null type.
    /// </summary>
    private ВкладкаПитомцев? _вкладка;

    /// <summary>
    /// Index into Отрезки; the default 1 picks the 12-month period.
    /// </summary>
    private int _отрезок = 1;

    public ПитомцыМодель(СессияБазы сессия)
    {
        _сессия = сессия;
    }

    public ВкладкаПитомцев Вкладка
    {
        get => _вкладка!;
        set
        {
            // Null and reselecting the same tab are ignored. The selection field is cleared
            // directly so that Перечитать does not try to stay on a pet from the old tab and lands
            // on the new tab's first row.
            if (value == null || !SetProperty(ref _вкладка, value)) return;
            ОповеститьВкладку();
            _выбранная = null;
            Перечитать();
        }
    }

    /// <summary>
    /// True only when at least one role besides Наш is enabled, since Наш is always present.
    /// </summary>
    public bool ЕстьВкладки => Вкладки.Count > 1;

    /// <summary>
    /// Falls back to Наш while no tab has been chosen yet.
    /// </summary>
    public РольПитомца Роль => _вкладка?.Роль ?? РольПитомца.Наш;

    public bool НаМоих => Роль == РольПитомца.Наш;

    public bool НаПодопечных => Роль == РольПитомца.Подопечный;

    public bool НаПомётах => Роль == РольПитомца.Помёт;

    public bool НаУчениках => Роль == РольПитомца.Ученик;

    public bool НаПодворье => Роль == РольПитомца.Подворье;

    /// <summary>
    /// Litters and trainees get no weight column.
    /// </summary>
    public bool ЕстьВесНаВкладке => Роль != РольПитомца.Помёт && Роль != РольПитомца.Ученик;

    public string ПодписьДобавить => Роль switch
    {
        РольПитомца.Подопечный => "Подопечный",
        РольПитомца.Помёт => "Помёт",
        РольПитомца.Ученик => "Ученик",
        РольПитомца.Подворье => "Группа",
        _ => "Питомец",
    };

    public bool ЕстьПолоска => Полоска.Length > 0;

    public string ПустоЗаголовок => Роль switch
    {
        РольПитомца.Подопечный => "Подопечных пока нет",
        РольПитомца.Помёт => "Помётов пока нет",
        РольПитомца.Ученик => "Учеников пока нет",
        РольПитомца.Подворье => "Подворья пока нет",
        _ => "Питомцев пока нет",
    };

    public string ПустоТекст => Роль switch
    {
        РольПитомца.Подопечный => "Заведите подопечного кнопкой «Подопечный»: когда поступил, откуда, куратор. Дальше — статус (на передержке, на лечении, ищет дом), «Пристроен…», пожертвования и сборы, отчёт для жертвователей.",
        РольПитомца.Помёт => "Заведите помёт кнопкой «Помёт»: мать, отец, дата и сколько щенков или котят. У каждого — статус: свободен, бронь с задатком, продан. Расходы и продажи с проектом помёта покажут, окупился ли он.",
        РольПитомца.Ученик => "Заведите ученика кнопкой «Ученик»: кличка, хозяин, телефон, цена занятия. «Занятие…» записывает занятие, «Оплата…» — деньги от хозяина; программа покажет, кто не заплатил и кто оплатил вперёд.",
        РольПитомца.Подворье => "Заведите группу кнопкой «Группа»: куры, козы, ульи — со сколькими головами. «Продукция…» — яйца, молоко, мёд по цене рынка, «Поголовье…» — прибыло и убыло; программа покажет, окупается ли хозяйство.",
        _ => "Заведите питомца кнопкой «Питомец»: кот, собака, хомяк, рыбки, черепаха — или группу («Куры, 12 голов»). Программа предложит сроки ухода — прививки, обработки, подмену воды — и напомнит заранее, а по его проекту посчитает, во что он обходится.",
    };

    /// <summary>
    /// These properties are all computed from the current role, so their changes must be raised by
    /// hand whenever the tab changes or the tabs are rebuilt.
    /// </summary>
    private void ОповеститьВкладку()
    {
        foreach (var имя in new[]
        {
            nameof(Роль), nameof(НаМоих), nameof(НаПодопечных), nameof(НаПомётах), nameof(НаУчениках), nameof(НаПодворье), nameof(ЕстьВесНаВкладке),
            nameof(ПодписьДобавить), nameof(ПустоЗаголовок), nameof(ПустоТекст),
        }) OnPropertyChanged(имя);
    }

    /// <summary>
    /// Наш always comes first, followed by the enabled roles in the order of Возможные. The
    /// collection is rebuilt only when that role sequence differs, so the bound tab strip is not
    /// reset on every reload. The field is then set directly, not through Вкладка, because that
    /// setter calls Перечитать, which calls this method. The current role is kept if its tab still
    /// exists, otherwise the first tab is used.
    /// </summary>
    private void ПеречитатьВкладки(КонтекстБазы база)
    {
        var включённые = ЗанятияПитомцев.Включены(база);
        var должны = new List<РольПитомца> { РольПитомца.Наш };
        должны.AddRange(ЗанятияПитомцев.Возможные.Where(включённые.Contains));
        if (!Вкладки.Select(в => в.Роль).SequenceEqual(должны))
        {
            Вкладки.Clear();
            foreach (var роль in должны) Вкладки.Add(new ВкладкаПитомцев(роль, ЗанятияПитомцев.Вкладка(роль)));
            OnPropertyChanged(nameof(ЕстьВкладки));
        }

        var стояли = _вкладка?.Роль;
        _вкладка = Вкладки.FirstOrDefault(в => в.Роль == стояли) ?? Вкладки[0];
        OnPropertyChanged(nameof(Вкладка));
        ОповеститьВкладку();
    }

    /// <summary>
    /// A role with no tab, for example a disabled one, is ignored.
    /// </summary>
    public void ПерейтиНа(РольПитомца роль)
    {
        var вкладка = Вкладки.FirstOrDefault(в => в.Роль == роль);
        if (вкладка is not null) Вкладка = вкладка;
    }

    private СтрокаПитомца? _выбранная;

    public СтрокаПитомца? Выбранная
    {
        get => _выбранная;
        set
        {
            // Assigning the same row again does nothing; otherwise the dependent flags are raised
            // and the summary is rebuilt for the new pet.
            if (!SetProperty(ref _выбранная, value)) return;
            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(ПодписьАрхива));
            ОбновитьСправку();
        }
    }

    public bool ЕстьВыбор => _выбранная is not null;

    public bool Списком => !Картинки;

    public bool Пусто => Строки.Count == 0;

    /// <summary>
    /// For a departed pet the action returns it, otherwise it marks it as gone.
    /// </summary>
    public string ПодписьАрхива => _выбранная?.Выбыл == true ? "Вернуть" : "Нет с нами…";

    public СправкаПитомца? Справка
    {
        get => _справка;
        private set { SetProperty(ref _справка, value); OnPropertyChanged(nameof(ЕстьСправка)); }
    }

    public bool ЕстьСправка => _справка is not null;

    private СправкаПитомца? _справка;
    private bool _показыватьАрхив;
    /// <summary>
    /// Uses today's date and the current period index, so it must be called again whenever the
    /// selection or Отрезок changes.
    /// </summary>
    private void ОбновитьСправку()
    {
        if (_выбранная is null) { Справка = null; return; }
        using var база = _сессия.СоздатьКонтекст();
        Справка = СправкаПитомца.Собрать(база, _выбранная.Ид, DateOnly.FromDateTime(DateTime.Today), _отрезок);
    }

    /// <summary>
    /// Fixed order: Отрезок indexes this list, from 0 for three months to 2 for all time.
    /// </summary>
    public static IReadOnlyList<string> Отрезки { get; } = ["за 3 месяца", "за 12 месяцев", "за всё время"];

    public bool ПоказыватьАрхив
    {
        get => _показыватьАрхив;
        set
        {
            if (SetProperty(ref _показыватьАрхив, value))
                Перечитать();
        }
    }

    public int Отрезок
    {
        get => _отрезок;
        // Out-of-range values are clamped first, so 5 becomes 2 and -1 becomes 0; the summary is
        // rebuilt only when the clamped value differs.
        set { if (SetProperty(ref _отрезок, Math.Clamp(value, 0, Отрезки.Count - 1))) ОбновитьСправку(); }
    }

    /// <summary>
    /// Gives callers a fresh context that they own and must dispose.
    /// </summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>Выполнить запись: удалась — текст <paramref name="готово"/>, нет — текст возражений.</summary>
    public string Выполнить(string готово, Func<ИтогЗаписи> дело)
    {
        // On failure the texts of all objections are joined with single spaces.
        var итог = дело();
        return итог.Удалось ? готово : string.Join(" ", итог.Возражения.Select(в => в.Текст));
    }

    /// <summary>
    /// Takes a database copy first unless the caller says one was already taken. If the copy fails
    /// for any reason other than OutOfMemoryException, a failed result is returned and nothing is
    /// deleted.
    /// </summary>
    public ИтогЗаписи УдалитьСИсторией(Guid ид, bool копияСнята = false)
    {
        if (!копияСнята)
        {
            try { _сессия.СнятьКопию(); }
            catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
            {
                return ИтогЗаписи.Плохо(new Возражение(string.Empty,
                    $"Перед удалением не удалось снять копию базы: {ошибка.Message}"));
            }
        }
        using var база = _сессия.СоздатьКонтекст();
        return new СлужбаПитомцев(база).УдалитьСИсторией(ид);
    }

    /// <summary>
    /// встатьНа selects a specific pet after the reload, for example one just added; otherwise the
    /// current selection is kept if it is still listed.
    /// </summary>
    public void Перечитать(Guid? встатьНа = null)
    {
        var стояли = встатьНа ?? _выбранная?.Ид;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using var база = _сессия.СоздатьКонтекст();

        var службаПитомцев = new СлужбаПитомцев(база);
        // Read before the rows are built because it decides whether photos are loaded at all.
        Картинки = КартинкиВРазделах.Включены(база);
        OnPropertyChanged(nameof(Картинки));
        OnPropertyChanged(nameof(Списком));
        // Tabs are rebuilt before the role is read, so a tab that was just disabled cannot remain
        // the current role.
        ПеречитатьВкладки(база);
        var роль = Роль;
        var службаЗанятий = new СлужбаЗанятийПитомцев(база);
        var р = Рубли(база);
        var сФото = Картинки ? службаПитомцев.СФото() : [];
        // Only deadlines tied to a pet and not in the calm Ровно tone can label a row.
        var скоро = new СлужбаСроков(база).Список(сегодня, сАрхивными: false)
            .Where(с => с.Срок.ПитомецИд is not null && с.Тон != ТонСрока.Ровно).ToList();
        // Departed pets are included only when ПоказыватьАрхив is on. Ordering by the boolean puts
        // pets still at home first (false sorts before true), then by manual order, then by name.
        var питомцы = база.Питомцы.AsNoTracking()
            .Where(п => п.Роль == роль && (_показыватьАрхив || п.Выбытие == ВыбытиеПитомца.Дома))
            .OrderBy(п => п.Выбытие != ВыбытиеПитомца.Дома)
            .ThenBy(п => п.Порядок).ThenBy(п => п.Название)
            .ToList();

        Строки.Clear();
        foreach (var п in питомцы)
        {
            // Takes this pet's most urgent deadline: lowest Очередь, then fewest days left, with a
            // missing day count sorted last through int.MaxValue.
            var положение = скоро.Where(с => с.Срок.ПитомецИд == п.Ид && с.Тон != ТонСрока.Ровно)
                .OrderBy(с => с.Очередь).ThenBy(с => с.ДнейДоСрока ?? int.MaxValue).FirstOrDefault();
            // A departed pet shows its departure text instead of a deadline and always gets the
            // Ровно tone.
            var подпись = п.Выбытие != ВыбытиеПитомца.Дома ? Ушёл(п) : положение is null ? string.Empty : $"{положение.Срок.Название}: {положение.Когда}";
            var тон = п.Выбытие != ВыбытиеПитомца.Дома ? ТонСрока.Ровно : положение?.Тон ?? ТонСрока.Ровно;
            var о = КороткоО(п, службаПитомцев.ПоследнийВес(п.Ид, сегодня), сегодня);
            switch (п.Роль)
            {
                case РольПитомца.Подопечный:
                    // A ward's status is appended only while it is still at home and the status
                    // text is not empty.
                    if (п.Выбытие == ВыбытиеПитомца.Дома && Статус(п) is { Length: > 0 } статус) о += $" · {статус}";
                    break;
                case РольПитомца.Помёт:
                    // For a litter the species, age and weight text is replaced entirely by the
                    // litter breakdown.
                    о = Помёт(службаЗанятий.Помёт(п.Ид), п);
                    break;
                case РольПитомца.Ученик:
                    if (п.Выбытие == ВыбытиеПитомца.Дома)
                    {
                        var расчёт = службаЗанятий.Расчёт(п.Ид);
                        // Debt or prepayment shows only when no deadline already fills the
                        // caption, and debt also marks the row as overdue. With three lessons
                        // prepaid, for example, the caption reads "оплачено вперёд: 3" followed by
                        // the form chosen for 3.
                        if (расчёт.Долг > 0 && подпись.Length == 0) { подпись = $"не заплачено {р(расчёт.Долг)}"; тон = ТонСрока.Просрочено; }
                        else if (расчёт.ВпередЗанятий > 0 && подпись.Length == 0) подпись = $"оплачено вперёд: {расчёт.ВпередЗанятий} {Склонить(расчёт.ВпередЗанятий, "занятие", "занятия", "занятий")}";
                        if (п.Хозяин is { } хозяин) о += $" · {хозяин}";
                    }
                    break;
            }
            // A photo is opened at size 560 only for pets listed as having one; the rest get null.
            Строки.Add(new СтрокаПитомца(п.Ид, п.Название, Метка(п), о, подпись, тон, п.Выбытие != ВыбытиеПитомца.Дома, п.Вид, п.Окрас,
                сФото.Contains(п.Ид) ? ФотоМашины.Открыть(п.Ид, службаПитомцев.Фото(п.Ид), 560) : null));
        }

        Полоска = СобратьПолоску(база, службаЗанятий, роль, сегодня, р);
        OnPropertyChanged(nameof(Полоска));
        OnPropertyChanged(nameof(ЕстьПолоска));
        OnPropertyChanged(nameof(Пусто));
        // The field is cleared before the property is set so that the setter sees a change and
        // rebuilds the summary even when the same pet is selected again on a new row.
        _выбранная = null;
        var встал = Строки.FirstOrDefault(с => с.Ид == стояли) ?? Строки.FirstOrDefault();
        Выбранная = встал;
        // With no rows the setter sees null replaced by null and does nothing, so the stale
        // summary is cleared and the lost selection announced here.
        if (встал is null) { ОбновитьСправку(); OnPropertyChanged(nameof(ЕстьВыбор)); }
    }

    private static string Склонить(int n, string один, string два, string пять)
        => CybeRio.Data.Повторения.Расписание.Склонить(n, один, два, пять);

    /// <summary>
    /// Captures the base currency once and returns a formatter for amounts. With no base currency
    /// it uses two decimals and no symbol, and an empty symbol falls back to the currency code.
    /// </summary>
    internal static Func<long, string> Рубли(КонтекстБазы база)
    {
        var единица = new СлужбаКурсов(база).Базовая;
        var знаков = единица?.ЗнаковПослеЗапятой ?? 2;
        var символ = единица is null ? string.Empty : единица.Символ.Length > 0 ? единица.Символ : единица.Код;
        return сумма => $"{Деньги.Показать(сумма, знаков)} {символ}";
    }

    /// <summary>
    /// Only the three listed statuses produce text. A foster placement adds the carer's name when
    /// one is set.
    /// </summary>
    public static string Статус(Питомец п) => п.Статус switch
    {
        СтатусПитомца.НаПередержке => "на передержке" + (п.УКого is { } у ? $" у {у}" : string.Empty),
        СтатусПитомца.НаЛечении => "на лечении",
        СтатусПитомца.ИщетДом => "ищет дом",
        _ => string.Empty,
    };

    /// <summary>
    /// The first part shows at least 1 young even when none are recorded. When the count is zero it
    /// is replaced: with no birth date but an arrival date it reads "ожидается к" plus that date,
    /// otherwise the fixed text about no puppies, whatever the species.
    /// </summary>
    private static string Помёт(ОкупаемостьПомёта о, Питомец п)
    {
        var части = new List<string> { Малышей(п.Вид, Math.Max(1, о.Детёнышей)) };
        if (о.Свободно > 0) части.Add($"свободно {о.Свободно}");
        if (о.Бронь > 0) части.Add($"бронь {о.Бронь}");
        if (о.Продано > 0) части.Add($"продано {о.Продано}");
        if (о.Оставлено > 0) части.Add($"оставлено {о.Оставлено}");
        if (о.Детёнышей == 0) части[0] = п.ДатаРождения is null && п.ДатаПоступления is { } дата ? $"ожидается к {дата:dd.MM.yyyy}" : "щенков пока нет";
        return string.Join(" · ", части);
    }

    /// <summary>
    /// The species code picks the word forms for 1, 2 and 5, with dog and cat getting their own
    /// words and every other species a generic one.
    /// </summary>
    public static string Малышей(string вид, int n) => ВидыПитомцев.Найти(вид).Код switch
    {
        "собака" => $"{n} {Склонить(n, "щенок", "щенка", "щенков")}",
        "кошка" => $"{n} {Склонить(n, "котёнок", "котёнка", "котят")}",
        _ => $"{n} {Склонить(n, "малыш", "малыша", "малышей")}",
    };

    /// <summary>
    /// Returns an empty string to hide the strip through ЕстьПолоска. Each role has its own
    /// summary, and Наш gets none.
    /// </summary>
    private static string СобратьПолоску(КонтекстБазы база, СлужбаЗанятийПитомцев занятия, РольПитомца роль,
        DateOnly сегодня, Func<long, string> р)
    {
        // Monthly money for wards is counted from the first day of the current month up to today.
        var месяца = new DateOnly(сегодня.Year, сегодня.Month, 1);
        switch (роль)
        {
            case РольПитомца.Подопечный:
                var подопечные = занятия.Подопечные(сегодня);
                // Hidden only when there are no wards and none were placed in the past year.
                if (подопечные.Всего == 0 && подопечные.ПристроеноЗаГод == 0) return string.Empty;
                var деньги = занятия.Деньги(роль, месяца, сегодня);
                var затраты = деньги.Получено == 0 && деньги.Потрачено == 0 ? string.Empty
                    : $"   ·   за месяц: собрано {р(деньги.Получено)}, потрачено {р(деньги.Потрачено)}{(деньги.ИзСвоих > 0 ? $", из своих доложено {р(деньги.ИзСвоих)}" : string.Empty)}";
                return $"Все {подопечные.Всего} · на передержке {подопечные.НаПередержке} · на лечении {подопечные.НаЛечении} · ищут дом {подопечные.ИщутДом} · пристроены за год {подопечные.ПристроеноЗаГод}{затраты}";
            case РольПитомца.Помёт:
                // Counts only litters still at home, whatever the archive toggle says.
                var помёты = база.Питомцы.AsNoTracking().Where(п => п.Роль == РольПитомца.Помёт && п.Выбытие == ВыбытиеПитомца.Дома).Select(п => п.Ид).ToList();
                if (помёты.Count == 0) return string.Empty;
                var по = помёты.Select(занятия.Помёт).ToList();
                return $"Помётов {помёты.Count} · свободно {по.Sum(и => и.Свободно)} · бронь {по.Sum(и => и.Бронь)} · продано {по.Sum(и => и.Продано)}   ·   потрачено {р(по.Sum(и => и.Потрачено))}, получено {р(по.Sum(и => и.Получено))}";
            case РольПитомца.Ученик:
                var ученики = занятия.Ученики(сегодня);
                if (ученики.Учеников == 0) return string.Empty;
                var долги = ученики.Должников == 0 ? "все заплатили" : $"долг {ученики.Должников} {Склонить(ученики.Должников, "клиента", "клиентов", "клиентов")} — {р(ученики.Долг)}";
                return $"Учеников {ученики.Учеников} · {долги} · занятий за месяц {ученики.ЗанятийЗаМесяц} · заработано за месяц {р(ученики.ЗаработаноЗаМесяц)}, за год {р(ученики.ЗаработаноЗаГод)}";
            case РольПитомца.Подворье:
                if (!база.Питомцы.AsNoTracking().Any(п => п.Роль == РольПитомца.Подворье && п.Выбытие == ВыбытиеПитомца.Дома)) return string.Empty;
                // The window covers twelve months ending today, starting the day after the same
                // date a year earlier.
                var хозяйство = занятия.Подворье(null, сегодня.AddMonths(-12).AddDays(1), сегодня);
                // For a loss the total is negated so that the shortfall is shown as a positive
                // amount.
                return $"За 12 месяцев: продукции на {р(хозяйство.Продукция)} по цене рынка, расходы {р(хозяйство.Расходы)} — {(хозяйство.Окупается ? $"окупается, в плюсе {р(хозяйство.Итог)}" : $"не окупается, в минусе {р(-хозяйство.Итог)}")}";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// A group count takes priority over the chip label; a single pet without a chip gets no label.
    /// </summary>
    private static string Метка(Питомец п) => п.Количество > 1 ? $"× {п.Количество}" : п.Чип is null ? string.Empty : "чип";

    /// <summary>
    /// Groups get a count phrase, and age and weight are added only for single animals. For the
    /// species code "другое" the breed is shown if set, otherwise the species name.
    /// </summary>
    internal static string КороткоО(Питомец п, ВесПитомца? вес, DateOnly сегодня)
    {
        var вид = ВидыПитомцев.Найти(п.Вид);
        var части = new List<string>();
        if (п.Количество > 1) части.Add(ВидыПитомцев.Сколько(п.Вид, п.Количество));
        части.Add(вид.Код == "другое" ? (п.Порода ?? вид.Название).ToLowerInvariant() : вид.Название.ToLowerInvariant());
        var возраст = СлужбаПитомцев.Возраст(п, сегодня);
        if (возраст is not null && п.Количество == 1) части.Add(возраст);
        if (вес is not null && п.Количество == 1) части.Add(СлужбаПитомцев.ВесСловами(вес.Граммы, вид.ВГраммах));
        return string.Join(" · ", части);
    }

    /// <summary>
    /// Only ОтдалиВРуки reads as given to a new home; every other departure reads as gone, with its
    /// date appended when known.
    /// </summary>
    internal static string Ушёл(Питомец п)
    {
        var как = п.Выбытие == ВыбытиеПитомца.ОтдалиВРуки ? "Отдали в добрые руки" : "Нет с нами";
        return как + (п.ДатаВыбытия is { } дата ? $" — с {дата:dd.MM.yyyy}" : string.Empty);
    }
}
