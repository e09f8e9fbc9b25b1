using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;
using Срок = CybeRio.Data.Повторения.Срок;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Календарь регулярных платежей: список правил повторения, предстоящие сроки по ним
/// (<see cref="СлужбаПовторений.Предстоящее"/>) и карточка правки одного правила.
/// </summary>
public sealed class КалендарьМодель : ObservableObject
{
    /// <summary>На сколько месяцев вперёд показывать предстоящие сроки.</summary>
    public const int МесяцевВперёд = 3;

    private readonly СессияБазы _сессия;
    private IReadOnlyList<Повторение> _правила = [];
    private IReadOnlyList<Срок> _предстоящее = [];
    private Повторение? _карточка;
    private bool _изменено;
    private string? _деньНабран;
    private DateOnly _месяцСетки = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private IReadOnlyList<ДеньСетки> _дниСетки = [];
    private IReadOnlyList<ПунктСправочника> _счета = [];
    private ВыборСтатьи? _статья;

    public КалендарьМодель(СессияБазы сессия)
    {
        _сессия = сессия;
    }

    /// <summary>Новый контекст базы раздела (для выгрузки календаря).</summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>Имя базы — по имени её файла.</summary>
    public string ИмяБазы => System.IO.Path.GetFileNameWithoutExtension(_сессия.Путь);

    /// <summary>Спросить, можно ли бросить несохранённую карточку; без него карточка не бросается.</summary>
    public Func<Task<bool>>? Страж { get; set; }

    /// <summary>Правила повторения по названию.</summary>
    public IReadOnlyList<Повторение> Правила { get => _правила; private set => SetProperty(ref _правила, value); }

    /// <summary>Сроки по правилам на ближайшие месяцы.</summary>
    public IReadOnlyList<Срок> Предстоящее { get => _предстоящее; private set => SetProperty(ref _предстоящее, value); }

    /// <summary>Строки списка «Предстоящее»: сроки с тем, что можно с ними сделать.</summary>
    public IReadOnlyList<СтрокаКалендаря> Строки { get => _строки; private set => SetProperty(ref _строки, value); }
    private IReadOnlyList<СтрокаКалендаря> _строки = [];

    /// <summary>Первое число месяца, показанного сеткой.</summary>
    public DateOnly МесяцСетки { get => _месяцСетки; set { if (SetProperty(ref _месяцСетки, value)) OnPropertyChanged(nameof(ПодписьМесяца)); } }

    /// <summary>Месяц сетки словами: «декабрь 2026».</summary>
    public string ПодписьМесяца => МесяцСетки.ToString("MMMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));

    /// <summary>Сетка месяца — шесть недель с понедельника: приход и расход по правилам, напоминания о платежах.</summary>
    public IReadOnlyList<ДеньСетки> ДниСетки { get => _дниСетки; private set => SetProperty(ref _дниСетки, value); }

    /// <summary>Сетка на месяц назад (−1) или вперёд (+1).</summary>
    public void Листать(int шаг) { МесяцСетки = МесяцСетки.AddMonths(шаг); Перечитать(); }

    /// <summary>Правило в карточке (копия, отвязанная от базы).</summary>
    public Повторение? Карточка
    {
        get => _карточка;
        private set
        {
            if (!SetProperty(ref _карточка, value)) return;
            _изменено = false;
            Статья = value is null || value.Вид == ВидОперации.Перевод || value.СценарийИд is not null ? null : ВыборСтатьиПравила(value);
            OnPropertyChanged(nameof(ЕстьКарточка));
            OnPropertyChanged(nameof(ЭтоНовое));
            OnPropertyChanged(nameof(Название));
            OnPropertyChanged(nameof(Пауза));
            OnPropertyChanged(nameof(ЕстьНесохранённое));
            OnPropertyChanged(nameof(Расписание));
            OnPropertyChanged(nameof(Каждые));
            OnPropertyChanged(nameof(День));
            OnPropertyChanged(nameof(Сумма));
            OnPropertyChanged(nameof(Счёт));
            OnPropertyChanged(nameof(Словами));
        }
    }

    /// <summary>Карточка открыта.</summary>
    public bool ЕстьКарточка => _карточка is not null;

    /// <summary>В карточке новое, ещё не записанное правило.</summary>
    public bool ЭтоНовое => _карточка is not null && !_правила.Any(п => п.Ид == _карточка.Ид);

    /// <summary>В карточке есть правки, не записанные в базу.</summary>
    public bool ЕстьНесохранённое => _карточка is not null && (_изменено || ЭтоНовое);

    /// <summary>Название правила в карточке.</summary>
    public string Название
    {
        get => _карточка?.Название ?? string.Empty;
        set { if (_карточка is null || _карточка.Название == value) return; _карточка.Название = value; Изменено(); }
    }

    /// <summary>Правило на паузе: сроков не даёт.</summary>
    public bool Пауза
    {
        get => _карточка is { Активно: false };
        set { if (_карточка is null || _карточка.Активно != value) return; _карточка.Активно = !value; Изменено(); }
    }

    /// <summary>Как часто срабатывает правило.</summary>
    public static IReadOnlyList<ПунктРасписания> Расписания { get; } =
    [
        new(ВидРасписания.КаждыйДень, "каждый день"), new(ВидРасписания.ПоБудням, "по будням"),
        new(ВидРасписания.Еженедельно, "каждую неделю"), new(ВидРасписания.КаждыеNДней, "каждые N дней"),
        new(ВидРасписания.Ежемесячно, "каждый месяц"), new(ВидРасписания.Ежегодно, "каждый год"),
    ];

    public ПунктРасписания? Расписание
    {
        get => Расписания.FirstOrDefault(р => р.Вид == _карточка?.Расписание);
        set { if (_карточка is null || value is null || _карточка.Расписание == value.Вид) return; _карточка.Расписание = value.Вид; Изменено(); }
    }

    /// <summary>Раз в сколько дней, недель, месяцев или лет.</summary>
    public string Каждые
    {
        get => _карточка?.Каждые.ToString() ?? string.Empty;
        set { if (_карточка is null || !int.TryParse(value, out var к) || к < 1 || к == _карточка.Каждые) return; _карточка.Каждые = к; Изменено(); }
    }

    /// <summary>Число месяца; 0 — последний день.</summary>
    public string День
    {
        get => _деньНабран ?? _карточка?.ДеньМесяца.ToString() ?? string.Empty;
        set
        {
            // Неверное число не берётся, и поле возвращается к дню правила (набранное — и тут же день правила,
            // иначе привязка не заметит перемены): сохраняется то, что видно.
            if (_карточка is null || !int.TryParse(value, out var д) || д is < 0 or > 31)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => { _деньНабран = value; OnPropertyChanged(nameof(День)); _деньНабран = null; OnPropertyChanged(nameof(День)); });
                return;
            }
            if (д != _карточка.ДеньМесяца) { _карточка.ДеньМесяца = д; Изменено(); }
        }
    }

    public string Сумма
    {
        get => _карточка is null ? string.Empty : Деньги.Показать(_карточка.Сумма);
        set { if (_карточка is null || !Деньги.Разобрать(value, 2, out var с) || с < 0 || с == _карточка.Сумма) return; _карточка.Сумма = с; Изменено(); }
    }

    /// <summary>Счета для выбора счёта правила.</summary>
    public IReadOnlyList<ПунктСправочника> Счета { get => _счета; private set => SetProperty(ref _счета, value); }

    public ПунктСправочника? Счёт
    {
        get => _счета.FirstOrDefault(с => с.Ид == _карточка?.СчётИд);
        set { if (_карточка is null || value is null || _карточка.СчётИд == value.Ид) return; _карточка.СчётИд = value.Ид; Изменено(); }
    }

    /// <summary>Статья правила — что заводить (у дохода — из доходных); у перевода и сценария её нет.</summary>
    public ВыборСтатьи? Статья { get => _статья; private set => SetProperty(ref _статья, value); }

    private ВыборСтатьи ВыборСтатьиПравила(Повторение п)
    {
        using var база = _сессия.СоздатьКонтекст();
        var выбор = new ВыборСтатьи(база, п.Вид == ВидОперации.Доход ? ТипСтатьи.Доход : ТипСтатьи.Расход);
        if (п.СтатьяИд is { } было) выбор.ВстатьНа(было, дажеВетку: true);
        выбор.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName != nameof(ВыборВДереве.Выбранная) || выбор.Статья?.Ид is not { } ид || ид == п.СтатьяИд) return;
            п.СтатьяИд = ид;
            Изменено();
        };
        return выбор;
    }

    /// <summary>Расписание правила словами.</summary>
    public string Словами => _карточка is null ? string.Empty : CybeRio.Data.Повторения.Расписание.Словами(_карточка);

    private void Изменено()
    {
        _изменено = true;
        OnPropertyChanged(nameof(Название));
        OnPropertyChanged(nameof(Пауза));
        OnPropertyChanged(nameof(ЕстьНесохранённое));
        OnPropertyChanged(nameof(Словами));
    }

    /// <summary>Перечитать правила и сроки; если задан <paramref name="выбрать"/>, открыть это правило в карточке.</summary>
    public void Перечитать(Guid? выбрать = null)
    {
        using var база = _сессия.СоздатьКонтекст();
        Правила = база.Повторения.AsNoTracking().OrderBy(п => п.Название).ToList();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Предстоящее = new СлужбаПовторений(база).Предстоящее(сегодня, сегодня.AddMonths(МесяцевВперёд), false);
        Строки = Предстоящее.Select(с => new СтрокаКалендаря { Срок = с, Название = с.Название, Уточняется = с.СуммаУточняется, Сценарий = с.ЭтоСценарий }).ToList();
        Счета = база.Счета.AsNoTracking().Where(с => !с.ЭтоГруппа && !с.Архивный).OrderBy(с => с.Название)
            .Select(с => new ПунктСправочника(с.Ид, с.Название)).ToList();
        var начало = МесяцСетки.AddDays(-(((int)МесяцСетки.DayOfWeek + 6) % 7));
        var сетка = new СлужбаПовторений(база).Предстоящее(начало, начало.AddDays(41), true);
        // Повторяющееся напоминание — и на следующие свои даты (ПовторПосле), с пометкой «следующий раз».
        var напоминания = база.Сроки.AsNoTracking()
            .Where(с => !с.Архивный && с.ДействуетДо <= начало.AddDays(41)).AsEnumerable()
            .SelectMany(с => ДатыСрока(с, начало.AddDays(41)).Where(д => д >= начало).Select(д => (с, д))).ToList();
        string Итог(IEnumerable<long?> суммы) => суммы.Sum() is > 0 and var итог ? Деньги.ПоказатьЦелую(итог, 2) : string.Empty;
        ДниСетки = Enumerable.Range(0, 42).Select(н => начало.AddDays(н)).Select(д => new ДеньСетки
        {
            Число = д.Day.ToString(), Дата = д, Чужой = д.Month != МесяцСетки.Month, Сегодня = д == сегодня,
            Выходной = д.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday,
            Приход = Итог(сетка.Where(с => с.Дата == д).Select(с => с.ПридётВБазовой)),
            Расход = Итог(сетка.Where(с => с.Дата == д).Select(с => с.УйдётВБазовой)),
            ЕстьПлан = сетка.Any(с => с.Дата == д),
            ПланПросрочен = сетка.Any(с => с.Дата == д && с.Состояние == СостояниеСрока.Ждёт),
            ПланПодсказка = string.Join("\n", сетка.Where(с => с.Дата == д).Select(с => с.Название)),
            Сроки = напоминания.Where(н => н.д == д).Select(н => new СрокДня(н.с.Ид, н.с.Название, н.с.Вид, д <= сегодня, д != н.с.ДействуетДо)).ToList(),
        }).ToList();
        var ид = выбрать ?? (_изменено ? null : _карточка?.Ид);
        if (ид is not null || !_изменено) Карточка = _правила.FirstOrDefault(п => п.Ид == ид);
        else OnPropertyChanged(nameof(ЭтоНовое));
    }

    /// <summary>Даты напоминания до <paramref name="до"/>: его срок и повторы за ним.</summary>
    private static IEnumerable<DateOnly> ДатыСрока(CybeRio.Core.Сущности.Срок с, DateOnly до)
    {
        for (var д = с.ДействуетДо; д <= до; д = СлужбаСроков.ПовторПосле(с, д!.Value)) yield return д!.Value;
    }

    /// <summary>Открыть правило списка в карточке; несохранённая карточка бросается лишь с согласия <see cref="Страж"/>.</summary>
    public async Task ОткрытьСоСтражем(Повторение правило)
    {
        if (ReferenceEquals(правило, _карточка)) return;
        if (ЕстьНесохранённое && (Страж is null || !await Страж())) { OnPropertyChanged(nameof(Карточка)); return; }
        Карточка = правило;
    }

    /// <summary>Записать карточку в базу.</summary>
    public void Сохранить()
    {
        if (_карточка is null) return;
        using var база = _сессия.СоздатьКонтекст();
        if (ЭтоНовое) база.Повторения.Add(_карточка); else база.Повторения.Update(_карточка);
        // Правило, не заведшее ещё ни одной записи (записано без статьи или счёта), заводит их с начала.
        var естьЗаписи = база.Операции.Any(о => о.ПовторениеИд == _карточка.Ид);
        if (!естьЗаписи) _карточка.ЗаведеноПо = null;
        база.SaveChanges();
        var служба = new СлужбаПовторений(база);
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Правленое правило с записями: непроведённые с сегодня заводятся заново — с новой суммой и расписанием.
        if (естьЗаписи && _изменено) служба.Перестроить(_карточка.Ид, сегодня);
        // Записи по плану — сразу, не с завтрашним перечитыванием ленты.
        служба.Довести(сегодня);
        _изменено = false;
        Перечитать(_карточка.Ид);
    }

    /// <summary>Бросить правки карточки: перечитать правило из базы.</summary>
    public void Отменить()
    {
        var ид = _карточка?.Ид;
        _изменено = false;
        Карточка = null;
        Перечитать(ид);
    }

    /// <summary>Удалить правило карточки с сегодняшнего дня.</summary>
    public ИтогЗаписи? Удалить()
    {
        if (_карточка is null) return null;
        if (ЭтоНовое) { Карточка = null; return null; }
        using var база = _сессия.СоздатьКонтекст();
        var итог = new СлужбаПовторений(база).Удалить(_карточка.Ид, DateOnly.FromDateTime(DateTime.Today));
        if (итог.Удалось) { Карточка = null; Перечитать(); }
        return итог;
    }

    /// <summary>
    /// Завести правило ежемесячного платежа по кредитной карте в день платежа на сумму долга;
    /// несохранённая карточка бросается лишь с согласия <see cref="Страж"/>.
    /// </summary>
    public async Task НовыйПлатёжПоКредиткеСоСтражем(Guid счётИд, string название, int день, long долг)
    {
        if (ЕстьНесохранённое && (Страж is null || !await Страж())) return;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Карточка = new Повторение
        {
            Название = "Платёж по карте " + название,
            Вид = ВидОперации.Перевод,
            Расписание = ВидРасписания.Ежемесячно,
            ДеньМесяца = день,
            ДатаНачала = сегодня,
            СчётКудаИд = счётИд,
            Сумма = долг,
        };
    }

    /// <summary>
    /// Провести запись срока: уточнённые <paramref name="суммы"/> — строкам разбиения, <paramref name="дата"/> —
    /// провести этим числом (null — своей датой).
    /// </summary>
    public ИтогЗаписи Провести(СтрокаКалендаря строка, IReadOnlyList<long>? суммы, DateOnly? дата)
    {
        var ид = строка.Срок!.ОперацияИд!.Value;
        using var база = _сессия.СоздатьКонтекст();
        // ПровестиСоСроком проводит с записью прочие записи правила в тот же день (одно событие) — переносятся все.
        var о = база.Операции.AsNoTracking().FirstOrDefault(х => х.Ид == ид);
        var записи = суммы is null && о is { ПовторениеИд: { } п, ДатаПовторения: { } день } ? база.Операции.AsNoTracking()
            .Where(х => х.ПовторениеИд == п && х.ДатаПовторения == день && !х.Подтверждена).Select(х => х.Ид).ToList() : [];
        var итог = суммы is null ? new СлужбаОпераций(база).ПровестиСоСроком(ид) : new СлужбаПовторений(база).ПодтвердитьСуммами(ид, суммы);
        foreach (var запись in записи.Append(ид).Distinct())
            if (итог.Удалось && дата is { } д) итог = new СлужбаОпераций(база).ПеренестиДату(запись, д);
        if (итог.Удалось) Перечитать();
        return итог;
    }

    /// <summary>Показать день в реестре (ставит главное окно).</summary>
    public Action<DateOnly>? ПоказатьДень { get; set; }

    /// <summary>Записи дня сетки — в реестре.</summary>
    public void ОткрытьДень(ДеньСетки день) => ПоказатьДень?.Invoke(день.Дата);

    /// <summary>
    /// Завести правило «каждый месяц с этого дня» из меню дня сетки;
    /// несохранённая карточка бросается лишь с согласия <see cref="Страж"/>.
    /// </summary>
    public async Task НовоеСДня(DateOnly дата)
    {
        if (ЕстьНесохранённое && (Страж is null || !await Страж())) return;
        Карточка = new Повторение { Расписание = ВидРасписания.Ежемесячно, ДеньМесяца = дата.Day, ДатаНачала = дата };
    }

    /// <summary>Завести правило с названием из вопроса «Новое правило»: каждый месяц в сегодняшнее число (карточку уже отпустили).</summary>
    public void НовоеПослеОтвета(string название)
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Карточка = new Повторение { Название = название, ДеньМесяца = сегодня.Day, ДатаНачала = сегодня };
    }

    /// <summary>
    /// Завести правило, которое проводит сценарий по расписанию: каждый месяц в сегодняшнее число;
    /// несохранённая карточка бросается лишь с согласия <see cref="Страж"/>.
    /// </summary>
    public async Task НовоеПоСценариюСоСтражем(Guid сценарийИд, string название)
    {
        if (ЕстьНесохранённое && (Страж is null || !await Страж())) return;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Карточка = new Повторение { Название = название, СценарийИд = сценарийИд, ДеньМесяца = сегодня.Day, ДатаНачала = сегодня };
    }
}
