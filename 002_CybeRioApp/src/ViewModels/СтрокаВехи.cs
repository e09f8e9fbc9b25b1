using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;

using CybeRio.App.Views;

using Avalonia.Media;

using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Строка вехи по графикам: плановая операция c признаком «прошлый срок».</summary>
/// <param name="ОперацияИд">Плановая операция — список проверяет, что строка ещё есть.</param>
public sealed record СтрокаВехи(
    Guid ОперацияИд, string Дата, string Когда, string Что, string Подробно,
    string Сумма, bool Доход, bool Просрочена,
    bool ПораПровести, bool ПозжеСрока, bool СуммаУточняется)
{
    /// <summary>Что случилось и сколько — то же слово, что над таблицей и на карточке.</summary>
    public string ПодСтрокой => Подробно.Length > 0 ? $"{Когда} · {Подробно}" : Когда;

    /// <summary>
    /// Пояснение к «что будет по плану»: плановая запись «Провести» — это уже проведение
    /// (в остатки и «потрачено»), «Запланировано» — чистый план. Щелчок по строке одинаков
    /// для обоих случаев — карточка записи.
    /// </summary>
    public string Подсказка => (ПораПровести
        ? "Срок наступил. «Провести» — это уже случилось: запись войдёт в остатки и в «потрачено»"
          + (СуммаУточняется ? "; сумма уточняется — программа спросит её." : ".")
        : "Запланировано: в остатки и «потрачено» не входит, пока не проведёте.")
        + " Щелчок по строке — открыть карточку записи.";
}

/// <summary>Строка переоценки для истории переоценок счёта.</summary>
public sealed record СтрокаПереоценки(Guid ОперацияИд, string Дата, string Сумма,
                                      bool Минус, string Примечание)
{
    /// <summary>Есть ли пометка — она уходит строкой подсказки, чтобы ряд не распухал.</summary>
    public bool ЕстьПримечание => Примечание.Length > 0;
}

/// <summary>
/// Справка по одному счёту: остаток на дату и его пересчёт в другую единицу, сверка,
/// долг, кредитка и история переоценок.
/// </summary>
public sealed class СправкаСчёта : ObservableObject
{
    /// <summary>Культура для русских названий месяцев в подсказке к курсу.</summary>
    private static readonly System.Globalization.CultureInfo Русская =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    private readonly СессияБазы _сессия;
    private readonly Guid _счётИд;
    private readonly Guid _единицаИд;
    private readonly int _знаков;
    private readonly string _символ;
    private DateTimeOffset _дата = DateTimeOffset.Now;
    private ПунктСправочника? _вЧём;
    private string _остатокНаДату = string.Empty;
    private string _вДругой = string.Empty;
    private readonly bool _долгМинус;

    /// <summary>Счёт, по которому составлена справка.</summary>
    public Guid СчётИд => _счётИд;

    /// <summary>Справка по счёту узла; <paramref name="единицаПанели"/> — единица, в которую пересчитан остаток.</summary>
    public СправкаСчёта(СессияБазы сессия, УзелСчёта узел, Guid? единицаПанели)
    {
        _сессия = сессия;
        _счётИд = узел.Ид;
        using var база = сессия.СоздатьКонтекст();
        var счёт = база.Счета.AsNoTracking().Include(с => с.Единица).Single(с => с.Ид == узел.Ид);
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        _единицаИд = счёт.ЕдиницаИд;
        _знаков = счёт.Единица.ЗнаковПослеЗапятой;
        _символ = счёт.Единица.Символ.Length > 0 ? счёт.Единица.Символ : счёт.Единица.Код;
        Название = счёт.Название;
        ЧтоЭто = КарточкаСчёта.ИмяВида(счёт.Вид) + (счёт.Архивный ? " · в архиве" : string.Empty);
        Кисть = узел.Кисть ?? Brushes.Transparent;
        ФонЗначка = узел.ФонЗначка ?? Brushes.Transparent;
        Метка = узел.Метка;
        Единица = _символ;
        var остаток = new СлужбаОстатков(база).НаДату(счёт.Ид, сегодня);
        Остаток = Деньги.Показать(остаток, _знаков);
        ОстатокМинус = остаток < 0;
        ЭтоДолг = счёт.Вид == ВидСчёта.Долг;
        _долгМинус = остаток < 0;
        ДолгаНет = ЭтоДолг && остаток == 0;
        ЭтоКредит = ЭтоДолг && new СлужбаКредитов(база).Кредиты(true, счёт.Ид).Any(к => к.Ид == счёт.Ид && к.СДоговором);
        Портфель = счёт.Портфель;
        МожноПереоценить = счёт.Вид == ВидСчёта.Имущество || счёт.Вид == ВидСчёта.Вложение && счёт.Портфель;
        Сверяемый = !ЭтоДолг && !счёт.ВнеИтогов;
        if (счёт.РодительИд is { } родитель && база.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == родитель) is { } группа)
            ПодсказкаВида = КарточкаСчёта.ПодсказкаРасхождения(счёт.Вид, группа.Вид, группа.Название, вПанели: true);
        if (счёт.КредитныйЛимит is > 0 and { } лимит)
        {
            ЕстьКредитка = true;
            ДеньПлатежа = счёт.ДеньПлатежа;
            ДолгПоКарте = Math.Max(0, -остаток);
            МожноПотратитьКратко = Деньги.Показать(Math.Max(0, лимит - ДолгПоКарте), _знаков, true) + " " + _символ;
            ДоляЛимита = Math.Clamp((double)ДолгПоКарте / лимит, 0, 1);
            ПодписьЛимита = $"долг {Деньги.Показать(ДолгПоКарте, _знаков, true)} из {Деньги.Показать(лимит, _знаков, true)} {_символ}";
            КистьЛимита = Кисти.Разобрать(ДоляЛимита >= 0.9 ? "#9E3B2A" : "#2C5F4F");
        }
        if (new СлужбаСверки(база).Обзор(сегодня).GetValueOrDefault(счёт.Ид) is { Дата: not null } сверка)
        {
            ЕстьСверка = true;
            СверкаНарушена = сверка.Нарушена;
            ПодписьСверки = сверка.Подпись;
        }
        var движения = база.Движения.AsNoTracking().Where(д => д.СчётИд == счёт.Ид)
            .Select(д => new { д.ОперацияИд, д.Сумма, д.Операция!.Вид, д.Операция.Дата, д.Операция.Подтверждена, д.Операция.Примечание })
            .ToList();
        var прошлые = движения.Where(д => д.Подтверждена && д.Дата <= сегодня).ToList();
        Состав = new(прошлые.GroupBy(д => д.Вид).OrderBy(г => г.Key).Select(г => new СтрокаОтчёта(г.Key switch
            {
                ВидОперации.НачальныйОстаток => "Начальный остаток",
                ВидОперации.Доход => "Доходы",
                ВидОперации.Расход => "Расходы",
                ВидОперации.Перевод => "Переводы",
                ВидОперации.Обмен => "Обмены",
                _ => "Переоценки",
            }, Деньги.Показать(г.Sum(д => д.Сумма), _знаков, знак: true), Слов(г.Count(), "запись", "записи", "записей"),
            г.Sum(д => д.Сумма) < 0, г.Sum(д => д.Сумма) > 0)));
        Записей = движения.Count == 0 ? "Записей по счёту нет"
            : $"{Слов(движения.Count, "запись", "записи", "записей")}, с {движения.Min(д => д.Дата).ToString("d MMMM yyyy", Русская)} по {движения.Max(д => д.Дата).ToString("d MMMM yyyy", Русская)}";
        Переоценки = new(прошлые.Where(д => д.Вид == ВидОперации.Переоценка).OrderByDescending(д => д.Дата)
            .Select(д => new СтрокаПереоценки(д.ОперацияИд, д.Дата.ToString("dd.MM.yyyy"), Деньги.Показать(д.Сумма, _знаков, знак: true),
                д.Сумма < 0, д.Примечание ?? string.Empty)));
        Точки = new СлужбаОстатков(база).Ряд([счёт.Ид], new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-11), сегодня, _единицаИд, ШагОтчёта.Месяцы)
            .Точки.Select(т => new ТочкаЛинии(т.Дата, (decimal)т.Остаток / Деньги.Множитель(_знаков))).ToList();
        ЕстьЛиния = Точки.Count >= 2 && движения.Count > 0;
        Единицы = new(база.Единицы.AsNoTracking().Where(е => е.Ид != _единицаИд && !е.Архивная).OrderBy(е => е.Код).ToList()
            .Select(е => new ПунктСправочника(е.Ид, е.Код)));
        _вЧём = Единицы.FirstOrDefault(е => е.Ид == единицаПанели);
        Пересчитать(база);
    }

    public ВложенияВПанели? Вложения { get; set; }
    /// <summary>
    /// With no attachments panel the flag is false.
    /// </summary>
    public bool ЕстьВложения => Вложения?.Есть ?? false;
    public string Название { get; }
    /// <summary>Что это за счёт.</summary>
    public string ЧтоЭто { get; }

    // --- Кредитка ---
    /// <summary>Это кредитка — тогда у справки есть срок, долг и лимит.</summary>
    public bool ЕстьКредитка { get; private set; }
    /// <summary>День месяца, к которому жду платёж; <c>null</c> — срок не задан.</summary>
    public int? ДеньПлатежа { get; private set; }
    /// <summary>Долг по карте.</summary>
    public long ДолгПоКарте { get; private set; }
    /// <summary>Что ещё влезет в лимит после долга; пусто — лимита нет.</summary>
    public string МожноПотратитьКратко { get; private set; } = string.Empty;
    /// <summary>Это счёт с переоценкой (брокерский).</summary>
    public bool Портфель { get; private set; }
    /// <summary>Не-долговой видимый счёт — ему подсказка предложит графу «Сверяю».</summary>
    public bool Сверяемый { get; private set; }

    /// <summary>Подпись о виде счёта; пустая — подписи нет.</summary>
    public string ПодсказкаВида { get; private set; } = string.Empty;
    public bool ЕстьПодсказкаВида => ПодсказкаВида.Length > 0;

    /// <summary>
    /// Подпись граф «остаток в банке» и «разница» — дата, которой они сверены.
    /// Пусто — сверки не было.
    /// </summary>
    public string ПодписьСверки { get; private set; } = string.Empty;

    /// <summary>Сверка нарушена более поздней правкой — выделяется.</summary>
    public bool СверкаНарушена { get; private set; }

    /// <summary>Сверка вообще была — отличает уверенный ноль от неизвестности.</summary>
    public bool ЕстьСверка { get; private set; }
    /// <summary>Сверка была и ещё сходится.</summary>
    public bool СверкаСходится => ЕстьСверка && !СверкаНарушена;

    /// <summary>Что уйдёт вместе с последней сверкой — для подтверждения, ничего не меняя.</summary>
    public ЧтоУйдётСоСверкой ПредпросмотрУбратьСверку()
    {
        // Preview only: it works in its own short-lived context and saves nothing.
        using var контекст = _сессия.СоздатьКонтекст();
        return new СлужбаСверки(контекст).ПредпросмотрУбрать(_счётИд);
    }

    /// <summary>
    /// Убирает последнюю сверку этого счёта.
    /// Возвращает текст отказа; <c>null</c> — убрана, и окно должно перечитать счёт.
    /// </summary>
    public string? УбратьСверку(bool сПоправкой, Guid? спрошенная = null,
                                bool копияСнята = false)
    {
        // Копия страхует базу от кривой записи — как перед каждой правкой истории.
        if (!копияСнята)
        {
            // A backup is taken before history is changed. If it fails, the removal is not
            // attempted and the reason is returned as text. OutOfMemoryException is left to
            // propagate.
            try { _сессия.СнятьКопию(); }
            catch (Exception ошибка) when (ошибка is not OutOfMemoryException)
            {
                return "Перед тем как убрать сверку, не удалось снять копию базы: "
                     + ошибка.Message + " Сверка не тронута.";
            }
        }

        using var контекст = _сессия.СоздатьКонтекст();
        var итог = new СлужбаСверки(контекст).УбратьПоследнюю(_счётИд, сПоправкой, спрошенная);
        // Null means success. Refusals are joined into one line, separated by spaces.
        return итог.Удалось
            ? null
            : string.Join(" ", итог.Возражения.Select(в => в.Текст));
    }

    /// <summary>Можно ли переоценить остаток этого счёта.</summary>
    public bool МожноПереоценить { get; private set; }

    /// <summary>Счёт долговой: минус на нём значит, что должны мы.</summary>
    public bool ЭтоДолг { get; private set; }

    /// <summary>Новый контекст базы той же сессии.</summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>На долговом счёте ноль — долга пока нет.</summary>
    public bool ДолгаНет { get; private set; }
    public bool ДолгМинус => _долгМинус;
    public bool ЭтоКредит { get; private set; }
    public bool ДолгБезДоговора => ЭтоДолг && !ЭтоКредит;
    public string ПодписьДали => _долгМинус ? "Отдали долг…" : "Дали в долг…";
    /// <summary>
    /// With no debt yet, the button reads "Взяли в долг…" whatever the sign, matching the hint
    /// text.
    /// </summary>
    public string ПодписьВернули => _долгМинус || ДолгаНет ? "Взяли в долг…" : "Нам вернули…";
    public string ПодписьПростить => _долгМинус ? "Нам простили…" : "Простить долг…";

    public string ПодсказкаДолга => ЭтоКредит
        ? "Платежи по графику уже в «Запланировано» — со счёта, с которого платите. Списал "
          + "банк — отметьте платёж галочкой в ленте (или загрузите выписку: платёж ляжет к "
          + "нему). Разошёлся с банком — поправьте плановую запись. Внесли больше или банк "
          + "сменил ставку — кнопки выше пересчитают график."
        : ДолгаНет
            ? "На счёте ноль — долга пока нет. Дали кому-то — «Дали в долг…», заняли сами — "
              + "«Взяли в долг…». Дальше подписи кнопок пойдут за знаком: плюс — должны вам, "
              + "минус — должны вы."
            : _долгМинус
                ? "Минус на счёте — столько должны вы. Отдали часть — «Отдали долг…», заняли "
                  + "ещё — «Взяли в долг…», кредитор простил — «Нам простили…»."
                : "Плюс на счёте — столько должны вам. Дали ещё — «Дали в долг…», вернули — "
                  + "«Нам вернули…», решили не ждать — «Простить долг…».";

    /// <summary>Доля лимита для полоски; <c>0</c> — лимита нет, полоски нет.</summary>
    public double ДоляЛимита { get; private set; }
    public string ПодписьЛимита { get; private set; } = string.Empty;
    public IBrush? КистьЛимита { get; private set; }

    /// <summary>Цвет буквы значка и денег.</summary>
    public IBrush Кисть { get; }

    /// <summary>Фон значка счёта.</summary>
    public IBrush ФонЗначка { get; }
    public Значок? Метка { get; }
    public bool ЕстьЗначок => Метка is not null;
    public bool БезЗначка => Метка is null;
    public string Остаток { get; }
    public bool ОстатокМинус { get; }
    public string Единица { get; }
    /// <summary>Состав счёта.</summary>
    public ObservableCollection<СтрокаОтчёта> Состав { get; }
    public string Записей { get; }
    /// <summary>История переоценок этого счёта.</summary>
    public ObservableCollection<СтрокаПереоценки> Переоценки { get; }
    public bool ЕстьПереоценки => Переоценки.Count > 0;

    /// <summary>Удаляет переоценку и сообщает владельцу окна, что база изменилась.</summary>
    public string? ОтменитьПереоценку(СтрокаПереоценки строка)
    {
        using var контекст = _сессия.СоздатьКонтекст();
        var итог = new СлужбаОпераций(контекст).Удалить(строка.ОперацияИд);
        // On refusal the owner is not notified, because the database is unchanged.
        if (!итог.Удалось) return string.Join(" ", итог.Возражения.Select(в => в.Текст));
        Изменилась?.Invoke();
        return null;
    }

    /// <summary>Сообщает владельцу окна, что база изменилась.</summary>
    public Action? Изменилась { get; set; }

    /// <summary>Линия остатка счёта по датам.</summary>
    public IReadOnlyList<ТочкаЛинии> Точки { get; }
    public bool ЕстьЛиния { get; }
    public int Знаков => _знаков;
    public DateTimeOffset Дата
    {
        get => _дата;
        // Recalculates only when the date actually changes; assigning the same value does nothing.
        set { if (SetProperty(ref _дата, value)) Пересчитать(); }
    }
    public string ОстатокНаДату { get => _остатокНаДату; private set => SetProperty(ref _остатокНаДату, value); }

    /// <summary>Единицы, в которые можно пересчитать остаток.</summary>
    public ObservableCollection<ПунктСправочника> Единицы { get; }
    public bool ЕстьЕдиницы => Единицы.Count > 0;
    public ПунктСправочника? ВЧём
    {
        get => _вЧём;
        set
        {
            if (SetProperty(ref _вЧём, value))
            {
                // The owner is told the new choice before the recalculation. Clearing the choice
                // passes null.
                ЕдиницаВыбрана?.Invoke(value?.Ид);
                Пересчитать();
            }
        }
    }

    /// <summary>Сообщает владельцу выбранную единицу пересчёта.</summary>
    public Action<Guid?>? ЕдиницаВыбрана { get; set; }
    public string ВДругой { get => _вДругой; private set => SetProperty(ref _вДругой, value); }

    /// <summary>
    /// Пересчитывает остаток на выбранную дату и, если выбрана другая единица, его пересчёт по курсу.
    /// </summary>
    /// <param name="готовая">Готовый контекст — его закрывает тот, кто его передал.</param>
    private void Пересчитать(КонтекстБазы? готовая = null)
    {
        // Uses the caller's context when one is passed, otherwise opens its own. Only a context
        // opened here is disposed in the finally block, so a passed context stays open for its
        // owner.
        var контекст = готовая ?? _сессия.СоздатьКонтекст();
        try
        {
            // Takes the calendar day from the offset's own clock time, without converting it to
            // local time.
            var день = DateOnly.FromDateTime(Дата.DateTime);
            // Остаток «На дату» — записи по день включительно.
            var остаток = new СлужбаОстатков(контекст).НаДату(_счётИд, день);
            ОстатокНаДату = $"{Деньги.Показать(остаток, _знаков, нулиСкрыты: true)} {_символ}";

            if (_вЧём?.Ид is { } другая)
            {
                var курсы = new СлужбаКурсов(контекст);
                // First throws if the chosen unit is no longer in the table.
                var единица = контекст.Единицы.AsNoTracking().First(е => е.Ид == другая);
                var метка = единица.Символ.Length > 0 ? единица.Символ : единица.Код;
                // With the ru-RU culture, the "d MMMM" pattern gives the month in the form used
                // after a day number.
                var дата = день.ToString("d MMMM", Русская);
                // Сначала проверяется, что курс вообще есть: перевод одной целой единицы счёта.
                if (курсы.Перевести(Деньги.Множитель(_знаков), _единицаИд, другая, день) is not null
                    && курсы.Перевести(остаток, _единицаИд, другая, день) is { } пересчитан)
                {
                    // The converted amount is shown with the target unit's number of decimal
                    // places, not the account's.
                    ВДругой = $"≈ {Деньги.Показать(пересчитан, единица.ЗнаковПослеЗапятой, нулиСкрыты: true)} {метка} по курсу на {дата}";
                    return;
                }

                // Also throws if the account's own unit row is missing.
                var своя = контекст.Единицы.AsNoTracking()
                    .Where(е => е.Ид == _единицаИд)
                    .Select(е => е.Символ.Length > 0 ? е.Символ : е.Код)
                    .First();
                // Курса нет: строка называет ту единицу, цены которой не хватает.
                var чего = курсы.ЦенаИзвестна(_единицаИд, день) ? метка : своя;
                // For today or a later day the message points to refreshing rates; for a past day
                // it suggests entering the price by hand. "Today" is the local machine date.
                ВДругой = день >= DateOnly.FromDateTime(DateTime.Today)
                    ? $"курса {чего} на {дата} нет — «Справочники» → «Валюты» → «Обновить курсы»"
                    : $"курса {чего} на {дата} нет — цену на эту дату можно вписать в «Справочники» → «Валюты»";
            }
            else
            {
                ВДругой = string.Empty;
            }
        }
        finally
        {
            // Disposes only the context opened above; a context passed in by the caller belongs to
            // the caller.
            if (готовая is null) контекст.Dispose();
        }
    }

    private static string Слов(int n, string один, string два, string пять)
    {
        // Russian plural choice. Numbers 11–14 ending the last two digits always take the third
        // form. For example, 11, 112 and 214 use «пять», while 21 uses «один», 23 uses «два» and
        // 25 uses «пять».
        var т = n % 100;
        if (т is >= 11 and <= 14)
        {
            return $"{n} {пять}";
        }

        // For a negative n the remainder is negative. For example, -1 falls through to the third
        // form.
        return (n % 10) switch
        {
            1 => $"{n} {один}",
            var о when о is >= 2 and <= 4 => $"{n} {два}",
            _ => $"{n} {пять}"
        };
    }
}
