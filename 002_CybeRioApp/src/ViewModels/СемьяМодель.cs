/*
 * Backs the family screen. It reads the people of the current role tab, builds one row per person
 * with a one-line status, puts a summary strip under the list, and shows a spending summary for
 * the selected person. The cash tab swaps all of this for a separate model. Everything runs
 * through Перечитать: it opens a fresh context, syncs the tabs with the enabled roles, then either
 * clears the people state and refreshes the cash model, or rebuilds the rows and strip and
 * restores the selection. Changing the tab, the archive toggle or the period re-enters that path.
 * The static helpers need no instance and turn lessons, payments and days into Russian text.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Повторения;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// Дела семьи: вкладки «Дети», «Родители», «Ученики» и касса; у каждого человека — сроки,
/// занятия с оплатами и траты его проекта.
public sealed class СемьяМодель : ObservableObject
{
    /// <summary>
    /// Rows of the list. Перечитать clears and refills them on every reload, so a row object never
    /// outlives one reload.
    /// </summary>
    public ObservableCollection<СтрокаЧеловека> Строки { get; } = [];

    /// <summary>
    /// One tab per role enabled in the database, in the order ЗаботаСемьи.Включены returns them.
    /// The list is replaced only when that order changes.
    /// </summary>
    public ObservableCollection<ВкладкаСемьи> Вкладки { get; } = [];

    /// Полоска под списком: «Детей 3 · за 12 месяцев на детей — 4 400 ₽, в месяц ≈ 367 ₽ · занятий 2».
    public string Полоска { get; private set; } = string.Empty;

    /// <summary>
    /// The constructor only stores the session and loads nothing. Until Перечитать has run, the tab
    /// list is empty and the Вкладка getter returns null despite its non-nullable type.
    /// </summary>
    public СемьяМодель(СессияБазы сессия)
    {
        _сессия = сессия;
    }

    /// <summary>
    /// Every read opens its own short-lived context from this session. Deletion also uses it to
    /// copy the database first.
    /// </summary>
    private readonly СессияБазы _сессия;
    private СтрокаЧеловека? _выбранная;
    private СправкаЧеловека? _справка;
    private bool _показыватьАрхив;
    private ВкладкаСемьи? _вкладка;
    /// <summary>
    /// Created on first access through Касса, so screens that never open the cash tab don't build
    /// it.
    /// </summary>
    private КассаМодель? _касса;

    /// Ширина фото на плашке человека.
    public const int ШиринаФотоПлашки = 192;

    /// <summary>
    /// A null tab, or the tab already current, is ignored. Otherwise the role-dependent properties
    /// are re-announced and the selection is dropped, so the reload lands on the first person of
    /// the new tab rather than looking for an id from the old one.
    /// </summary>
    public ВкладкаСемьи Вкладка
    {
        get => _вкладка!;
        set
        {
            if (value is null || !SetProperty(ref _вкладка, value))
            {
                return;
            }

            ОповеститьВкладку();
            _выбранная = null;
            Перечитать();
        }
    }

    /// <summary>
    /// The tab strip is only worth showing with two or more tabs.
    /// </summary>
    public bool ЕстьВкладки => Вкладки.Count > 1;

    /// <summary>
    /// Before any tab is set, the role falls back to Ребенок, so the flags below describe the
    /// children tab.
    /// </summary>
    public РольВСемье Роль => _вкладка?.Роль ?? РольВСемье.Ребенок;

    public bool НаДетях => Роль == РольВСемье.Ребенок;

    public bool НаРодителях => Роль == РольВСемье.Родитель;

    public bool НаУчениках => Роль == РольВСемье.Ученик;

    /// <summary>
    /// Lessons appear in the header for children and students but not for parents.
    /// </summary>
    public bool ЕстьЗанятияВШапке => НаДетях || НаУчениках;

    public bool ЕстьВычет => НаДетях || НаРодителях;

    public bool НаКассе => Роль == РольВСемье.Вложение;

    public bool НаЛюдях => !НаКассе;

    /// <summary>
    /// Touching Касса here creates the cash model if it doesn't exist yet.
    /// </summary>
    public bool ЕстьПолоскаКассы => НаКассе && Касса.ЕстьКасса;

    public КассаМодель Касса => _касса ??= new КассаМодель(_сессия);

    public string ПодписьДобавить =>
        НаРодителях ? "Родитель" : (НаУчениках ? "Ученик" : "Ребёнок");

    public string ПодсказкаДобавить =>
        НаУчениках
            ? "Завести ученика: имя, класс, кто платит и телефон; программа заведёт проект «Занятия с детьми / Имя»"
            : (НаРодителях
                ? "Завести родителя: как зовут, где живёт, поликлиника, врач; программа заведёт проект и предложит сроки"
                : "Завести ребёнка: имя, день рождения, сад или школа; программа заведёт проект и предложит сроки");

    public string ПустоЗаголовок =>
        НаРодителях ? "Родителей пока нет" : (НаУчениках ? "Учеников пока нет" : "Детей пока нет");

    public string ПустоТекст => НаУчениках
        ? "Вы репетитор, няня, тренер, логопед? «+ Ученик» — имя, класс и кто платит (родитель). Потом — занятие: за урок, абонементом или помесячно. «Был», «Пропустил» и «Оплата…» покажут, кто заплатил вперёд, а кто должен; «Доход за месяц…» — оплаты списком для «Мой налог»."
        : (НаРодителях
            ? "«+ Родитель» — как зовут («Мама», «Нина Петровна»), где живёт, поликлиника, врач. Программа заведёт проект «Родители / Имя»: траты на уход соберутся сюда. Потом — лекарства с запасом, сиделка, «скидываемся» с братьями и сёстрами."
            : "«+ Ребёнок» — имя и день рождения. Программа заведёт ему проект «Дети / Имя»: траты с ним соберутся сюда. Потом — занятия: бассейн, английский, рисование, с оплатами и отметками.");

    /// <summary>
    /// Every property derived from the role must be listed here. Tab changes bypass the individual
    /// getters, so a property added without an entry keeps showing the previous tab's value.
    /// </summary>
    private void ОповеститьВкладку()
    {
        foreach (var имя in new[]
                 {
                     nameof(Роль), nameof(НаДетях), nameof(НаРодителях), nameof(НаУчениках),
                     nameof(ЕстьЗанятияВШапке), nameof(ЕстьВычет), nameof(НаКассе), nameof(НаЛюдях),
                     nameof(ЕстьПолоскаКассы),
                     nameof(ПодписьДобавить), nameof(ПодсказкаДобавить), nameof(ПустоЗаголовок), nameof(ПустоТекст),
                 })
        {
            OnPropertyChanged(имя);
        }
    }

    /// <summary>
    /// Tabs are rebuilt only when the role sequence differs, so the existing tab objects, and the
    /// control bound to them, survive an ordinary reload. The current tab is then found again by
    /// role. If that role was switched off, the first tab is taken, which assumes at least one role
    /// is enabled. The field is set directly so the Вкладка setter, which would reload again, is
    /// not entered.
    /// </summary>
    private void ПеречитатьВкладки(КонтекстБазы база)
    {
        var роли = ЗаботаСемьи.Включены(база);
        if (!Вкладки.Select(в => в.Роль).SequenceEqual(роли))
        {
            Вкладки.Clear();
            foreach (var роль in роли)
            {
                Вкладки.Add(new ВкладкаСемьи(роль, Семья.Вкладка(роль)));
            }

            OnPropertyChanged(nameof(ЕстьВкладки));
        }

        var стояли = _вкладка?.Роль;
        // Example: with tabs Ребенок, Ученик and the student tab open, switching students off
        // leaves only Ребенок. The lookup finds nothing and the children tab becomes current.
        _вкладка = Вкладки.FirstOrDefault(в => в.Роль == стояли) ?? Вкладки[0];
        OnPropertyChanged(nameof(Вкладка));
        ОповеститьВкладку();
    }

    /// <summary>
    /// An unknown or disabled role does nothing. Otherwise the Вкладка setter switches and reloads.
    /// </summary>
    public void ПерейтиНа(РольВСемье роль)
    {
        var в = Вкладки.FirstOrDefault(x => x.Роль == роль);
        if (в is not null)
        {
            Вкладка = в;
        }
    }

    public bool ЕстьПолоска => Полоска.Length > 0;

    /// <summary>
    /// Notifications and the summary rebuild happen only when the value actually changes, as
    /// SetProperty reports.
    /// </summary>
    public СтрокаЧеловека? Выбранная
    {
        get => _выбранная;
        set
        {
            if (!SetProperty(ref _выбранная, value))
            {
                return;
            }

            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(ПодписьАрхива));
            ОбновитьСправку();
        }
    }

    public bool ЕстьВыбор => _выбранная is not null;

    public bool Пусто => Строки.Count == 0;

    public string ПодписьАрхива => _выбранная?.Архивный == true ? "Вернуть" : "В архив";

    /// Справка о тратах выбранного человека.
    public СправкаЧеловека? Справка
    {
        get => _справка;
        private set
        {
            SetProperty(ref _справка, value);
            OnPropertyChanged(nameof(ЕстьСправка));
        }
    }

    public bool ЕстьСправка => _справка is not null;

    /// <summary>
    /// Turning the archive on or off reloads the list with or without archived people.
    /// </summary>
    public bool ПоказыватьАрхив
    {
        get => _показыватьАрхив;
        set
        {
            if (SetProperty(ref _показыватьАрхив, value))
            {
                Перечитать();
            }
        }
    }

    /// <summary>
    /// The default of 1 is "за 12 месяцев" in Отрезки.
    /// </summary>
    private int _отрезок = 1;

    /// Отрезок итогов под наборы трат — индекс в <see cref="Отрезки"/>.
    public int Отрезок
    {
        get => _отрезок;
        set
        {
            // A negative index is refused. The change notification pushes the current value back
            // to the bound control. There is no upper-bound check.
            if (value < 0)
            {
                OnPropertyChanged(nameof(Отрезок));
                return;
            }

            if (SetProperty(ref _отрезок, value))
            {
                ОбновитьСправку();
            }
        }
    }

    /// Отрезки справки о тратах.
    public static IReadOnlyList<string> Отрезки { get; } =
        ["за 3 месяца", "за 12 месяцев", "с рождения"];

    /// <summary>
    /// Indexed by (int)DayOfWeek, which counts from Sunday as 0, hence "вс" first.
    /// </summary>
    private static readonly string[] КороткоДни = ["вс", "пн", "вт", "ср", "чт", "пт", "сб"];

    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// Удалить человека; перед удалением снимается копия базы, если её ещё не сняли.
    public ИтогЗаписи Удалить(Guid ид, bool копияСнята = false)
    {
        if (!копияСнята)
        {
            try
            {
                _сессия.СнятьКопию();
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                return ИтогЗаписи.Плохо(new Возражение(string.Empty,
                    "Перед удалением не удалось снять копию базы: " + ex.Message));
            }
        }

        using var база = _сессия.СоздатьКонтекст();
        return new СлужбаСемьи(база).Удалить(ид);
    }

    /// Выбор остаётся на том же человеке, если он ещё в списке; иначе — на первом.
    public void Перечитать(Guid? встатьНа = null)
    {
        // With no explicit target, the reload tries to keep the person currently selected.
        встатьНа ??= _выбранная?.Ид;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using var база = _сессия.СоздатьКонтекст();
        ПеречитатьВкладки(база);
        // The cash tab has no people. The list, strip, selection and summary are emptied, and only
        // the cash model is refreshed.
        if (НаКассе)
        {
            Строки.Clear();
            Полоска = string.Empty;
            OnPropertyChanged(nameof(Полоска));
            OnPropertyChanged(nameof(ЕстьПолоска));
            OnPropertyChanged(nameof(Пусто));
            _выбранная = null;
            OnPropertyChanged(nameof(Выбранная));
            OnPropertyChanged(nameof(ЕстьВыбор));
            Справка = null;
            Касса.Перечитать();
            OnPropertyChanged(nameof(ЕстьПолоскаКассы));
            return;
        }

        // Lookups are gathered once per reload: the ruble formatter, deadlines tied to a person
        // whose tone is not calm, shop names by id, and payer contacts, which are loaded only on
        // the students tab.
        var служба = new СлужбаСемьи(база);
        var рубли = ПитомцыМодель.Рубли(база);
        var сроки = new СлужбаСроков(база).Список(сегодня)
            .Where(с => с.Срок.ЧеловекИд is not null && с.Тон != ТонСрока.Ровно).ToList();
        var места = база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
        var контакты = НаУчениках
            ? база.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название)
            : null;

        Строки.Clear();
        var занятий = 0;
        var свои = служба.СФото();
        foreach (var ч in служба.Люди(Роль, _показыватьАрхив))
        {
            // The person's most pressing deadline: lowest Очередь first, then fewest days left. A
            // deadline with no day count sorts last.
            var срок = сроки.Where(с => с.Срок.ЧеловекИд == ч.Ид)
                .OrderBy(с => с.Очередь).ThenBy(с => с.ДнейДоСрока ?? int.MaxValue).FirstOrDefault();
            var больше = срок is null ? string.Empty : срок.Срок.Название + ": " + срок.Когда;
            var тон = срок?.Тон ?? ТонСрока.Ровно;
            string? неоплаченноеВМесяце = null;
            // Finished lessons are looked at only on the students tab, so a former student's
            // unpaid lessons still surface.
            foreach (var з in служба.Занятия(ч.Ид).Where(з => !з.Закрыто || НаУчениках))
            {
                var расчёт = служба.Расчёт(з.Ид, сегодня);
                if (!з.Закрыто)
                {
                    // Only active lessons count toward the total in the strip.
                    занятий++;
                    if (расчёт.МесяцОплачен == false && неоплаченноеВМесяце is null)
                    {
                        неоплаченноеВМесяце = з.Название;
                    }
                }

                // A debt replaces the deadline text unless the tone is already overdue. Setting
                // the tone to Прошло blocks later lessons, so the first indebted lesson wins.
                if (расчёт.Долг > 0 && тон != ТонСрока.Прошло)
                {
                    var назв = з.Закрыто ? $"{з.Название} (закончилось)" : з.Название;
                    больше = НаУчениках
                        ? $"{назв}: не заплатили {рубли(расчёт.Долг)}"
                        : $"{назв}: долг {рубли(расчёт.Долг)}";
                    тон = ТонСрока.Прошло;
                }
            }

            // With no deadline and no debt, an active person with a monthly lesson unpaid this
            // month gets a warning. It names the first such lesson found.
            if (больше.Length == 0 && !ч.Архивный && неоплаченноеВМесяце is not null)
            {
                больше = неоплаченноеВМесяце + ": за " + сегодня.ToString("MMMM", CultureInfo.GetCultureInfo("ru-RU")) + " не оплачено";
                тон = ТонСрока.СкороНадо;
            }

            // Нет ни срока, ни долга — на плашке ближайшее занятие: «Гимнастика — пт 10.10 в 10:00».
            if (больше.Length == 0 && !ч.Архивный)
            {
                // Earliest upcoming date among active lessons, then earliest time, with no time
                // sorting last. When nothing is upcoming, the default tuple leaves День null and
                // the text stays empty.
                var ближайшее = служба.Занятия(ч.Ид).Where(з => !з.Закрыто)
                    .Select(з => (Занятие: з, День: служба.Следующее(з, сегодня)))
                    .Where(п => п.День is not null).OrderBy(п => п.День!.Дата)
                    .ThenBy(п => п.День!.Время ?? TimeOnly.MaxValue).FirstOrDefault();
                if (ближайшее.День is { } день)
                {
                    больше = ближайшее.Занятие.Название + " — " + КогдаДень(день.Дата, день.Время, сегодня);
                }
            }

            // Archived people always get the "в архиве" prefix. Only a red text is kept after it,
            // and the tone is calmed otherwise.
            if (ч.Архивный)
            {
                // Архивный должник остаётся должником.
                var красным = тон == ТонСрока.Прошло && больше.Length > 0;
                больше = красным ? "в архиве · " + больше : "в архиве";
                тон = красным ? ТонСрока.Прошло : ТонСрока.Ровно;
            }

            // A missing colour falls back to the first palette colour. A photo is opened only for
            // ids the service listed as having one.
            Строки.Add(new СтрокаЧеловека(
                ч.Ид, ч.Название, Буква(ч.Название), ч.Цвет ?? СлужбаСемьи.Цвета[0],
                КороткоО(ч, места, сегодня, контакты), больше, тон, ч.Архивный,
                свои.Contains(ч.Ид)
                    ? ФотоМашины.Открыть(ч.Ид, служба.Фото(ч.Ид), ШиринаФотоПлашки)
                    : null));
        }

        // The strip is built after the rows because it counts them.
        Полоска = СобратьПолоску(база, служба, занятий, сегодня, рубли);
        OnPropertyChanged(nameof(Полоска));
        OnPropertyChanged(nameof(ЕстьПолоска));
        OnPropertyChanged(nameof(Пусто));
        // Clearing the field first makes the setter compare against null. It therefore fires, and
        // rebuilds the summary, for any non-null row, even one equal by value to the old
        // selection.
        _выбранная = null;
        // Example: if the previously selected id is among the new rows, that row is chosen. If
        // that person was archived and the archive is hidden, the first row is chosen. With no
        // rows, null.
        var взятая = Строки.FirstOrDefault(с => встатьНа is not null && с.Ид == встатьНа) ?? Строки.FirstOrDefault();
        Выбранная = взятая;
        // With an empty list the setter sees null over null and returns early, so the selection is
        // re-announced and the summary is cleared here.
        if (взятая is null)
        {
            OnPropertyChanged(nameof(Выбранная));
            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(ПодписьАрхива));
            ОбновитьСправку();
        }
    }

    /// О человеке коротко: возраст, класс (у детей и учеников), кто платит (у учеников), где живёт,
    /// куда ходит; нет данных — пустая строка.
    public static string КороткоО(ЧеловекСемьи ч, IReadOnlyDictionary<Guid, string> места, DateOnly сегодня,
        IReadOnlyDictionary<Guid, string>? контакты = null)
    {
        // Pieces go in a fixed order (age, class, payer, housing, place) and are joined with " ·
        // ". Any missing piece is skipped, so a person with no data gives an empty string.
        var детали = new List<string>();
        if (СлужбаСемьи.Возраст(ч, сегодня) is { } возраст)
        {
            детали.Add(возраст);
        }

        // Class is shown for children and students only, as the number followed by " класс".
        if ((ч.Роль == РольВСемье.Ребенок || ч.Роль == РольВСемье.Ученик) &&
            СлужбаСемьи.КлассСейчас(ч, сегодня) is { } класс)
        {
            детали.Add(класс + " класс");
        }

        // The payer name appears only when a contacts dictionary is passed, which Перечитать does
        // on the students tab alone.
        if (ч.Роль == РольВСемье.Ученик && ч.КонтактИд is { } плательщик &&
            контакты is not null && контакты.TryGetValue(плательщик, out var кто))
        {
            детали.Add(кто);
        }

        var жильё = ЖильёСловами(ч.Жильё);
        if (жильё.Length > 0)
        {
            детали.Add(жильё);
        }

        if (ч.МестоИд is { } место && места.TryGetValue(место, out var название))
        {
            детали.Add(название);
        }

        return string.Join(" · ", детали);
    }

    /// Где живёт родитель — словами; не указано — пусто.
    public static string ЖильёСловами(ЖильёРодителя жильё) => жильё switch
    {
        ЖильёРодителя.СНами => "живёт с нами",
        ЖильёРодителя.Отдельно => "живёт отдельно",
        ЖильёРодителя.Пансионат => "в пансионате",
        _ => string.Empty,
    };

    /// Буква на кружке — первая буква имени, заглавная; пустое имя — «?».
    public static string Буква(string имя)
    {
        // Surrounding spaces are ignored, so "  анна" gives "А", and a name of spaces only gives
        // "?".
        var срез = имя.Trim();
        return срез.Length == 0 ? "?" : срез[..1].ToUpperInvariant();
    }

    /// Цвет — из набора; неразборчивый — первый цвет набора.
    public static IBrush Кисть(string цвет) =>
        new SolidColorBrush(Color.TryParse(цвет, out var шестью) ? шестью : Color.Parse(СлужбаСемьи.Цвета[0]));

    /// Полоска под списком; без жителей — пусто.
    private string СобратьПолоску(КонтекстБазы база, СлужбаСемьи служба, int занятий, DateOnly сегодня,
        Func<long, string> р)
    {
        // Archived rows are not counted. A tab with only archived people shown gets no strip.
        var всего = Строки.Count(с => !с.Архивный);
        if (всего == 0)
        {
            return string.Empty;
        }

        // The students tab reports income instead of spending: received this month, received over
        // 12 months when nonzero, debtors with the amount and how many of them are archived, and
        // monthly payers who have not paid this month.
        if (НаУчениках) // у учеников — доход: сколько получено и кто не заплатил
        {
            var ученики = служба.Ученики(сегодня);
            var словами = new List<string> { $"Учеников {всего}" };
            var месяц = сегодня.ToString("MMMM", CultureInfo.GetCultureInfo("ru-RU"));
            словами.Add("получено за " + месяц + " " + р(ученики.ЗаМесяц));
            if (ученики.За12 > 0)
            {
                словами.Add("за 12 месяцев " + р(ученики.За12));
            }

            if (ученики.Должников > 0)
            {
                словами.Add($"не заплатили {ученики.Должников} — {р(ученики.Долг)}" +
                            (ученики.Ушли > 0 ? $" (из них ушли: {ученики.Ушли} — в архиве)" : string.Empty));
            }

            if (ученики.НеОплатилиМесяц > 0)
            {
                словами.Add($"за {месяц} не оплатили помесячно: {ученики.НеОплатилиМесяц}");
            }

            return string.Join(" · ", словами);
        }

        var ленты = служба.ПроектыВкладки(Роль);
        // The range starts the day after the same date twelve months back. If today is the 15th,
        // the range starts on the 16th a year ago and ends today inclusive.
        var данДо = сегодня.AddMonths(-12).AddDays(1); // 12 месяцев, включая сегодня
        // Spending is the sum over the tab's project categories in that range.
        var потрачено = ТратыПроектов.ПоСтатьям(база, ленты, данДо, сегодня).Sum(х => х.Сумма);
        var части = new List<string> { НаРодителях ? $"Родителей {всего}" : $"Детей {всего}" };
        if (потрачено > 0)
        {
            // The object is built only to get ВМесяц, the monthly average. It receives the range,
            // the total and the first record date in the range, and empty or zero values for
            // everything else.
            var продажа = new СтоимостьЧеловека(данДо, сегодня, потрачено, [], 0, 0, 0, ТратыПроектов.ПерваяЗапись(база, ленты, данДо, сегодня));
            части.Add((НаРодителях ? "за 12 месяцев на уход" : "за 12 месяцев на детей") + $" — {р(потрачено)}, в месяц ≈ {р(продажа.ВМесяц)}");
        }

        if (НаРодителях)
        {
            // Лекарства — отдельная таблица, не проект: считаем по жителям вкладки.
            var свои = Строки.Where(х => !х.Архивный).Select(x => x.Ид).ToHashSet();
            // Medicines are counted only for non-archived people on this tab and only while not
            // closed.
            var лекарств = база.ЛекарстваСемьи.AsNoTracking().Count(л => свои.Contains(л.ЧеловекИд) && !л.Закрыто);
            if (лекарств > 0)
            {
                части.Add($"лекарств {лекарств}");
            }

            // On the parents tab, active lessons are shown as help.
            if (занятий > 0)
            {
                части.Add($"помощь: {занятий}");
            }
        }
        else if (занятий > 0)
        {
            части.Add($"занятий {занятий}");
        }

        return string.Join(" · ", части);
    }

    /// <summary>
    /// The summary is rebuilt from a fresh context for the selected id, today and the chosen period
    /// index. With no selection it is cleared.
    /// </summary>
    private void ОбновитьСправку()
    {
        if (_выбранная is null)
        {
            Справка = null;
            return;
        }

        using var база = _сессия.СоздатьКонтекст();
        Справка = СправкаЧеловека.Собрать(база, _выбранная.Ид, DateOnly.FromDateTime(DateTime.Today), _отрезок);
    }

    /// Как платят за занятие — словами: за раз, абонементом или помесячно.
    public static string ОплатаСловами(ЗанятиеСемьи з, Func<long, string> р, string раз = "занятие") => з.Оплата switch
    {
        ОплатаЗанятия.Абонемент => $"{(раз == "занятие" ? "абонемент" : "пакетом")} {р(з.Цена)} на {з.ЗанятийВАбонементе ?? 1}",
        ОплатаЗанятия.ВМесяц => $"{р(з.Цена)} в месяц",
        _ => р(з.Цена) + " за " + раз,
    };

    /// Итог занятия на плашке — текст и тон: красное — должен, спокойное — оплачено.
    public static (string Итог, ТонСрока Тон) ИтогСловами(ЗанятиеСемьи з, РасчётЗанятия р, Func<long, string> деньги,
        DateOnly сегодня, bool визиты = false, bool ученик = false)
    {
        // A finished lesson is just "закончилось", except for students with unpaid debt, who stay
        // red with the amount.
        if (з.Закрыто)
        {
            return ученик && р.Долг > 0
                ? ("закончилось · не заплатили " + деньги(р.Долг), ТонСрока.Прошло)
                : ("закончилось", ТонСрока.Ровно);
        }

        // Arms are checked top to bottom and the first match wins. Example: an 8-lesson
        // subscription with 2 ahead and something paid gives "осталось 2 из 8" in СкороНадо; 3
        // ahead would be БлизкоНадо. With 0 ahead and some visits marked, it asks to renew. A
        // monthly lesson says whether this month is paid. Per-lesson payment shows debt, then
        // prepaid lessons, then "оплачено" once any visit is marked.
        return з.Оплата switch
        {
            ОплатаЗанятия.Абонемент when р.Долг > 0 =>
                ((визиты ? "оплаченные визиты кончились" : "абонемент кончился") + ", не оплачено " + деньги(р.Долг), ТонСрока.Прошло),
            ОплатаЗанятия.Абонемент when р.Вперёд == 0 && р.Был + р.Пропустил > 0 =>
                (визиты ? "оплаченные визиты кончились" : "абонемент кончился — продлить", ТонСрока.СкороНадо),
            ОплатаЗанятия.Абонемент when р.Вперёд is { } вперёд && р.Оплачено > 0 =>
                ($"осталось {вперёд} из {з.ЗанятийВАбонементе}", вперёд <= 2 ? ТонСрока.СкороНадо : ТонСрока.БлизкоНадо),
            ОплатаЗанятия.Абонемент => (string.Empty, ТонСрока.Ровно),
            ОплатаЗанятия.ВМесяц => р.МесяцОплачен == true
                ? (сегодня.ToString("MMMM", CultureInfo.GetCultureInfo("ru-RU")) + " оплачен", ТонСрока.БлизкоНадо)
                : ("за " + сегодня.ToString("MMMM", CultureInfo.GetCultureInfo("ru-RU")) + " не оплачено", ТонСрока.СкороНадо),
            _ when р.Долг > 0 => ((ученик ? "не заплатили " : "долг ") + деньги(р.Долг), ТонСрока.Прошло),
            _ when р.Вперёд is { } вперёд && вперёд > 0 => ($"вперёд на {вперёд} {(визиты ? Склонить(вперёд, "визит", "визита", "визитов") : Склонить(вперёд, "занятие", "занятия", "занятий"))}", ТонСрока.БлизкоНадо),
            _ when р.Был > 0 => ("оплачено", ТонСрока.БлизкоНадо),
            _ => (string.Empty, ТонСрока.Ровно),
        };
    }

    /// <summary>
    /// Passes the three word forms (one, few, many) to Расписание.Склонить.
    /// </summary>
    internal static string Склонить(int n, string один, string два, string пять) =>
        Расписание.Склонить(n, один, два, пять);

    /// <summary>
    /// Only the first character is upper-cased. An empty string comes back unchanged.
    /// </summary>
    private static string Заглавная(string с) => с.Length == 0 ? с : char.ToUpperInvariant(с[0]) + с[1..];

    /// Когда занятие — словом: «сегодня», «завтра» или день недели с датой; со временем, если оно есть.
    public static string КогдаДень(DateOnly дата, TimeOnly? время, DateOnly сегодня)
    {
        // Example: tomorrow gives "завтра". A date further off gives the short weekday and
        // day.month, such as "пт 10.10". A time, when present, adds " в 10:00".
        var основа = дата == сегодня ? "сегодня" : дата == сегодня.AddDays(1) ? "завтра" : $"{КороткоДни[(int)дата.DayOfWeek]} {дата:dd.MM}";
        return время is { } в ? $"{основа} в {в:HH:mm}" : основа;
    }

    /// Полоска под историей: десять последних дней и до четырёх впереди. Подписи «был» и
    /// «пропустил» — словами занятия.
    public static IReadOnlyList<ДеньНаПолоске> ПолоскаДней(IReadOnlyList<ДеньУрока> дни, DateOnly сегодня,
        string был = "был", string пропуск = "пропустил")
    {
        // Takes the last ten past days in the order given, then the first four upcoming ones.
        // Order comes from the input list, not from sorting here.
        IEnumerable<ДеньУрока> свежие = дни.Where(д => д.Что != ДеньЗанятия.Впереди).TakeLast(10),
            впереди = дни.Where(д => д.Что == ДеньЗанятия.Впереди).Take(4);
        return свежие.Concat(впереди).Select(д =>
        {
            // The short label shows only the weekday and day number. The full date and time go
            // into the tooltip text.
            var день = $"{КороткоДни[(int)д.Дата.DayOfWeek]} {д.Дата.Day}";
            var дата = $"{КороткоДни[(int)д.Дата.DayOfWeek]} {д.Дата:dd.MM}" + (д.Время is { } в ? $" в {в:HH:mm}" : string.Empty);
            var щелчок = $". Щёлкните — {был}, {пропуск} или снять отметку";
            // A day marked Чрезвычайное shows a tick and counts as attended, but the hint only
            // offers to mark it missed. Both it and upcoming days are always treated as planned.
            var полоска = д.Что switch
            {
                ДеньЗанятия.Был => new ДеньНаПолоске(д.ЗанятиеИд, д.Дата, "✓ " + день, дата + " — " + был + щелчок, д.Что, д.ВПлане),
                ДеньЗанятия.Пропустил => new ДеньНаПолоске(д.ЗанятиеИд, д.Дата, "✗ " + день, дата + " — " + пропуск + щелчок, д.Что, д.ВПлане),
                ДеньЗанятия.Чрезвычайное => new ДеньНаПолоске(д.ЗанятиеИд, д.Дата, "✓ " + день,
                    дата + " — по расписанию, считается «" + был + "». Щёлкните — " + пропуск, д.Что, true),
                _ => new ДеньНаПолоске(д.ЗанятиеИд, д.Дата, день,
                    дата + (д.Дата == сегодня ? " — сегодня, ещё впереди" : " — впереди"), д.Что, true),
            };
            // The record copy adds the capitalised attended and missed words for the day's
            // buttons.
            return полоска with
            {
                СловоБыл = Заглавная(был), СловоПропуск = Заглавная(пропуск),
            };
        }).ToList();
    }
}
