using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Общее у карточек расхода, дохода и перевода: дата и время, сумма, строка с количеством и ценой,
/// части чека, оплата не деньгами и другими счетами, правка и запись через <see cref="СлужбаОпераций"/>.</summary>
public abstract class ВводОперации : ObservableObject, IПолеСуммы
{
    /// <summary>Как время записи показывают и разбирают.</summary>
    public const string ФорматВремени = "HH:mm";

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    protected ВводОперации(КонтекстБазы база)
    {
        База = база;
        ОстаткиПолейСчёта = new СлужбаКапитала(база).ОстаткиНаДату(DateOnly.FromDateTime(DateTime.Today));
        СвоёДело = CybeRio.Data.Настройки.СвоёДело.Включено(база);
        Меры = new ObservableCollection<ПунктМеры>(ЧастьЧека.ПрочитатьМеры(база));
        Меры.Insert(0, НоваяМера.БезМеры);
        Части.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(Составной));
            OnPropertyChanged(nameof(Обычный));
        };
    }

    public КонтекстБазы База { get; }

    protected СлужбаОпераций Служба => new(База);

    protected abstract string Название { get; }
    protected abstract string НазваниеРодительный { get; }
    public abstract ВидОперации ВидКарточки { get; }
    protected abstract ТипСтатьи ТипЧастей { get; }
    protected abstract IEnumerable<ВыборСчёта> ПоляСчетов { get; }
    protected abstract void ПеренестиСтатьюВПервуюЧасть(ЧастьЧека часть);
    protected abstract void ВернутьСтатьюИзЧасти(ЧастьЧека? часть);
    protected abstract bool СохранитьЗапись();
    public virtual ПунктСчёта? СчётСуммы => null;
    protected virtual Guid? СчётДляПамяти => СчётСуммы?.Ид;
    protected virtual Guid? ТоварСтроки => null;
    protected virtual ВыборСтатьи? ПолеСтатьи => null;
    protected virtual void ВзятьТоварСтроки(СтрокаСнимка строка) { }
    protected virtual ВыборСчёта СоздатьВыборОплаты() => new(База, true, false, ОстаткиПолейСчёта);
    public virtual void ПредложитьСчёт(Guid счётИд) { }
    public virtual void ПредложитьСтатью(Guid статьяИд) { }
    public virtual void ПредложитьПроект(Guid проектИд) { }
    public virtual void ПредложитьТовар(Guid товарИд) { }
    protected virtual void ПодставитьПродавца(CybeRio.Data.ИмпортЧеков.РазобранныйЧек чек) { }
    protected virtual void ПривычкаНеДеньгами(bool включена) { }
    protected virtual void ПривычкаВторойСчёт(bool включена) { }

    /// <summary>Заголовок карточки: «Расход», «Правка расхода», «Копия расхода».</summary>
    public string Заголовок => ЭтоПравка ? "Правка " + НазваниеРодительный : ЭтоКопия ? "Копия " + НазваниеРодительный : Название;

    /// <summary>Всё, что человек ввёл, одной строкой: по ней видно, менялась ли карточка.</summary>
    protected virtual string Отпечаток() =>
        $"{Когда:yyyy-MM-dd}|{ВоСколько.Trim()}|{Сколько.Trim()}|{Примечание.Trim()}|{Запланировано}|{УчастникИд}|{НеДеньгами.Trim()}|{ВтораяСумма.Trim()}";

    // --- вид карточки ---

    /// <summary>Простой вид прячет редкие поля; ставит его окно, открывающее карточку.</summary>
    public bool ПростойВид { get; set; }
    public bool ПолныйВид => !ПростойВид;
    /// <summary>Включено ли своё дело: тогда у записи есть товар.</summary>
    public bool СвоёДело { get; }
    public double ШиринаУзкая { get; protected set; } = 600d;
    public double ШиринаКарточки => Составной ? ШиринаУзкая + 200d : ШиринаУзкая;
    /// <summary>Части чека — плотным списком, когда их много.</summary>
    public bool Плотно => Части.Count > 5;

    private string _подзаголовок = string.Empty;
    public string Подзаголовок { get => _подзаголовок; protected set => SetProperty(ref _подзаголовок, value); }

    private string? _подсказка;
    public string? Подсказка { get => _подсказка; protected set => SetProperty(ref _подсказка, value); }

    private string? _беда;
    public string? Беда
    {
        get => _беда;
        protected set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }
    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    // --- дата, время, отметки ---

    private DateTimeOffset _когда = new(DateTime.Today);
    public DateTimeOffset Когда { get => _когда; set => SetProperty(ref _когда, value); }

    private string _воСколько = string.Empty;
    public string ВоСколько { get => _воСколько; set => SetProperty(ref _воСколько, value ?? string.Empty); }

    /// <summary>Время из поля «Во сколько»; пустое или непонятное — без времени.</summary>
    protected TimeOnly? РазобранноеВремя =>
        TimeOnly.TryParse(ВоСколько.Trim(), Русская, out var время) ? время : null;

    private bool _запланировано;
    public bool Запланировано { get => _запланировано; set => SetProperty(ref _запланировано, value); }
    protected bool Подтверждена => !Запланировано;

    private string _примечание = string.Empty;
    public string Примечание { get => _примечание; set => SetProperty(ref _примечание, value ?? string.Empty); }

    /// <summary>Участник семьи, к которому относится запись.</summary>
    public Guid? УчастникИд { get; set; }
    protected void ВстатьНаУчастника(Guid? участникИд) => УчастникИд = участникИд;

    // --- правка и копия ---

    /// <summary>Запись, которую правят; null — новая.</summary>
    protected Guid? Правимая { get; set; }
    public bool ЭтоПравка => Правимая is not null;
    /// <summary>Запись, по которой открыта копия или возврат.</summary>
    public Guid? Основание { get; private set; }
    public bool ЭтоКопия { get; private set; }
    /// <summary>Копия ложится той же датой, что и запись, с которой снята; иначе — сегодняшней.</summary>
    public bool КопияТойЖеДатой { get; set; }
    /// <summary>Запись правят в карточке другого вида: расход становится доходом или переводом.</summary>
    protected bool СменаВида { get; set; }
    /// <summary>Записанная запись — после удачного «Записать».</summary>
    public Guid? Записана { get; private set; }

    /// <summary>Отмечает запись-основание; у копии дата своя или той записи, время не переносится.</summary>
    protected void ОтметитьОснование(Guid основаниеИд, DateOnly дата, bool тойЖеДатой = false, bool копия = false)
    {
        Основание = основаниеИд;
        ЭтоКопия = копия;
        Когда = тойЖеДатой ? new DateTimeOffset(дата.ToDateTime(TimeOnly.MinValue)) : new DateTimeOffset(DateTime.Today);
        if (копия) ВоСколько = string.Empty;
        OnPropertyChanged(nameof(Заголовок));
    }

    // --- счета ---

    /// <summary>Остатки счетов на сегодня — пикеры показывают их справа.</summary>
    protected IReadOnlyDictionary<Guid, long> ОстаткиПолейСчёта { get; }

    /// <summary>В пикере можно завести новый счёт прямо по набранному имени.</summary>
    protected void РазрешитьЗаведениеСчёта(ВыборСчёта поле) => поле.ЗавестиНовую = имя =>
    {
        var счёт = ВыборСчёта.Завести(База, имя, out var беда);
        Беда = беда;
        return счёт;
    };

    /// <summary>В пикере можно завести новую статью (или вернуть из архива) по набранному имени.</summary>
    protected void РазрешитьЗаведениеСтатьи(ВыборСтатьи поле) => поле.ЗавестиНовую = имя =>
    {
        var статья = ВыборСтатьи.ЗавестиИлиОживить(База, имя, ТипЧастей, out var подсказка, out var беда);
        Подсказка = подсказка;
        Беда = беда;
        return статья;
    };

    /// <summary>Смена счёта меняет точность суммы и то, что от счёта зависит.</summary>
    protected void СледитьЗаСчётом(ВыборСчёта поле, Action действие)
    {
        поле.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName != nameof(ВыборСчёта.Выбранная)) return;
            действие();
            foreach (var часть in Части) часть.СменитьТочность(Знаков);
            OnPropertyChanged(nameof(Знаков));
        };
    }

    protected static void СчётЗаписи(ВыборСчёта поле, Guid счётИд) => поле.ВстатьНаЗаписанный(счётИд);
    protected static void ПроектЗаписи(ВыборПроекта поле, Guid проектИд) => поле.ВстатьНаЗаписанный(проектИд);
    protected static void ТоварЗаписи(ВыборТовара поле, Guid товарИд) => поле.ВстатьНаЗаписанный(товарИд);

    /// <summary>Подзаголовок о долге: со счёта долга — деньги в долг, на счёт долга — погашение.</summary>
    protected string РольДолга(Guid? откудаИд, Guid? кудаИд = null)
    {
        string? Долг(Guid? ид) => ид is { } и
            ? База.Счета.AsNoTracking().Where(с => с.Ид == и && с.Вид == ВидСчёта.Долг).Select(с => с.Название).FirstOrDefault()
            : null;
        if (Долг(откудаИд) is { } откуда) return $"В долг: «{откуда}»";
        if (Долг(кудаИд) is { } куда) return $"Погашение долга «{куда}»";
        return string.Empty;
    }

    // --- сумма ---

    private string _сколько = string.Empty;
    public string Сколько
    {
        get => _сколько;
        set
        {
            if (SetProperty(ref _сколько, value ?? string.Empty)) OnPropertyChanged(nameof(ЕстьЧтоСчитать));
        }
    }

    public int Знаков => СчётСуммы?.Знаков ?? 2;
    public bool ЕстьЧтоСчитать => Калькулятор.ЭтоВыражение(Сколько);
    public bool ФокусСюда => true;

    /// <summary>Сумма из поля: выражение считает калькулятор, число разбирают как деньги.</summary>
    protected bool РазобратьСумму(out long сумма) => Калькулятор.РазобратьИлиПосчитать(Сколько, Знаков, out сумма);

    public bool ПосчитатьВПоле()
    {
        if (!Калькулятор.ЭтоВыражение(Сколько) || !Калькулятор.Вычислить(Сколько, Знаков, out var сумма)) return false;
        Сколько = Деньги.ДляПравки(сумма, Знаков);
        return true;
    }

    /// <summary>Сумма записи больше нуля: у составной — итог частей, иначе из поля «Сколько».</summary>
    protected bool СуммаПонятна(out long сумма)
    {
        if (СуммаИзЧастей)
        {
            сумма = Части.Sum(ч => ч.СуммаЧислом);
            if (Части.Any(ч => !ч.СуммаПонятна)) { Беда = "Сумма одной из частей непонятна."; return false; }
        }
        else if (Сколько.Trim().Length == 0 || !РазобратьСумму(out сумма))
        {
            сумма = 0;
            Беда = "Сумма непонятна — наберите число, например 1500 или 340+128.";
            return false;
        }
        if (сумма <= 0) { Беда = "Сумма должна быть больше нуля."; return false; }
        return true;
    }

    // --- строка записи: количество, мера, цена, скидка ---

    public ObservableCollection<ПунктМеры> Меры { get; }

    private bool _сКоличеством;
    public bool СКоличеством { get => _сКоличеством; set { if (SetProperty(ref _сКоличеством, value)) OnPropertyChanged(nameof(ПодсказкаЦены)); } }

    private ПунктМеры? _мера;
    public ПунктМеры? Мера { get => _мера; set { if (SetProperty(ref _мера, value)) ОбновитьЦену(); } }

    private string _количество = string.Empty;
    public string Количество { get => _количество; set { if (SetProperty(ref _количество, value ?? string.Empty)) ОбновитьЦену(); } }

    private string _скидка = string.Empty;
    public string Скидка { get => _скидка; set { if (SetProperty(ref _скидка, value ?? string.Empty)) ОбновитьЦену(); } }

    private string _примечаниеСтроки = string.Empty;
    public string ПримечаниеСтроки { get => _примечаниеСтроки; set => SetProperty(ref _примечаниеСтроки, value ?? string.Empty); }

    private string _ценаВвод = string.Empty;
    private bool _ценаГлавная, _пересчёт;
    /// <summary>Цена за единицу: набранная руками, она считает сумму от количества.</summary>
    public string ЦенаВвод
    {
        get => _ценаВвод;
        set
        {
            if (!SetProperty(ref _ценаВвод, value ?? string.Empty) || _пересчёт) return;
            _ценаГлавная = _ценаВвод.Trim().Length > 0;
            if (_ценаГлавная && Количество.Trim().Length == 0) Количество = "1";
            ПересчитатьСумму();
        }
    }

    /// <summary>Количество, которое пишется в запись: без строки количества — ничего.</summary>
    protected string КоличествоКЗаписи => СКоличеством ? Количество : string.Empty;
    protected string? ПодписьСтрокиКЗаписи => ПримечаниеСтроки.Trim().Length > 0 ? ПримечаниеСтроки.Trim() : null;
    /// <summary>Место покупки строки, с которой открыта запись.</summary>
    protected Guid? МестоИдСнимка { get; set; }
    private int ЗнаковМеры => Мера?.Знаков ?? 3;

    private bool РазобратьКоличество(out long количество) =>
        Калькулятор.РазобратьИлиПосчитать(Количество, ЗнаковМеры, out количество) && количество > 0;

    private decimal ДоляПослеСкидки => РазобратьСкидкуЗаписи(out var сотых, тихо: true) && сотых is > 0 and < 10000 ? 1m - сотых.Value / 10000m : 1m;

    /// <summary>Скидка записи в сотых процента; пустая — без скидки, непонятная — беда.</summary>
    protected bool РазобратьСкидкуЗаписи(out int? сотых, bool тихо = false)
    {
        сотых = null;
        var сырой = Скидка.Replace("%", string.Empty).Trim();
        if (сырой.Length == 0) return true;
        if (Деньги.Разобрать(сырой, 2, out var число) && число is >= 0 and <= 10000) { сотых = (int)число; return true; }
        if (!тихо) Беда = "Скидка непонятна — наберите проценты от 0 до 100.";
        return false;
    }

    /// <summary>Цена набрана руками — сумма из цены, количества и скидки.</summary>
    private void ПересчитатьСумму()
    {
        if (!_ценаГлавная || !Деньги.РазобратьЦену(ЦенаВвод, Знаков, out var цена) || !РазобратьКоличество(out var по)) return;
        var сумма = (long)Math.Round(цена * по / Деньги.Множитель(ЗнаковМеры) * ДоляПослеСкидки * Деньги.Множитель(Знаков),
            MidpointRounding.AwayFromZero);
        _пересчёт = true;
        try { Сколько = Деньги.Показать(сумма, Знаков); }
        finally { _пересчёт = false; }
        OnPropertyChanged(nameof(ПодсказкаЦены));
    }

    private void ОбновитьЦену()
    {
        if (_ценаГлавная) ПересчитатьСумму();
        else ПоказатьЦенуИзСуммы();
        OnPropertyChanged(nameof(ПодсказкаЦены));
    }

    /// <summary>Сумма набрана руками — цена за единицу считается от неё.</summary>
    protected void ПоказатьЦенуИзСуммы()
    {
        if (_пересчёт) return;
        _ценаГлавная = false;
        if (!РазобратьКоличество(out var по) || !РазобратьСумму(out var сумма) || сумма <= 0) return;
        var количество = (decimal)по / Деньги.Множитель(ЗнаковМеры);
        _пересчёт = true;
        try
        {
            ЦенаВвод = ДоляПослеСкидки < 1m
                ? Деньги.ПоказатьЦенуДоСкидки(сумма, количество, ДоляПослеСкидки, Знаков)
                : Деньги.ПоказатьПосчитаннуюЦену(сумма, количество, Знаков);
        }
        finally { _пересчёт = false; }
    }

    /// <summary>Запись открылась с количеством и ценой — главной считается цена.</summary>
    protected void ЦенуГлавнойПриОткрытии()
    {
        ПоказатьЦенуИзСуммы();
        _ценаГлавная = СКоличеством && РазобратьКоличество(out _) && ЦенаВвод.Trim().Length > 0;
    }

    /// <summary>«2 кг × 150,00»: сколько и почём в строке записи.</summary>
    public string ПодсказкаЦены => СКоличеством && РазобратьКоличество(out var по) && ЦенаВвод.Trim().Length > 0
        ? $"{КоличествоТекстом(по, ЗнаковМеры)} {Мера?.Обозначение} × {ЦенаВвод.Trim()}".Replace("  ", " ")
        : string.Empty;

    protected static string КоличествоТекстом(long количество, int знаков) =>
        ((decimal)количество / Деньги.Множитель(знаков)).ToString("0.###", Русская);

    /// <summary>Раскрывает строку количества.</summary>
    public void ПоказатьПодробности() => СКоличеством = true;

    /// <summary>Единственная строка — с количеством, мерой, скидкой и подписью; непонятное количество — исключение.</summary>
    protected СтрокаВвода СКоличествомИСкидкой(СтрокаВвода строка)
    {
        long? количество = null;
        if (КоличествоКЗаписи.Trim().Length > 0)
        {
            if (!РазобратьКоличество(out var по)) { Беда = "Количество непонятно."; throw new InvalidOperationException(Беда); }
            количество = по;
        }
        if (!РазобратьСкидкуЗаписи(out var скидка)) throw new InvalidOperationException(Беда);
        return строка with
        {
            Количество = количество, ЕдиницаИзмеренияИд = количество is null ? null : НоваяМера.ВБазу(Мера),
            СкидкаСотых = скидка, Примечание = ПодписьСтрокиКЗаписи, ТоварИд = ТоварСтроки, МестоИд = МестоИдСнимка,
        };
    }

    /// <summary>Что помнит база о последней строке с такой подписью: мера, цена за единицу, статья.</summary>
    protected ПамятьСтроки? ПамятьСтроки(string подпись)
    {
        if (подпись.Length == 0) return null;
        var строка = База.Разбиения.AsNoTracking().Where(с => с.Примечание == подпись)
            .OrderByDescending(с => с.Операция!.Дата).FirstOrDefault();
        if (строка is null) return null;
        var знаков = строка.ЕдиницаИзмеренияИд is { } е
            ? База.ЕдиницыИзмерения.AsNoTracking().Where(м => м.Ид == е).Select(м => м.ЗнаковПослеЗапятой).FirstOrDefault() : 3;
        var цена = строка.Количество is > 0 ? (decimal)строка.Сумма / Деньги.Множитель(Знаков) / ((decimal)строка.Количество.Value / Деньги.Множитель(знаков)) : 0m;
        return new ПамятьСтроки(строка.ЕдиницаИзмеренияИд, цена, строка.СтатьяИд);
    }

    // --- части чека ---

    public ObservableCollection<ЧастьЧека> Части { get; } = new();
    public bool Составной => Части.Count > 0;
    public bool Обычный => !Составной;
    /// <summary>Сумма составной записи — итог её частей.</summary>
    protected bool СуммаИзЧастей => Составной;

    private ЧастьЧека? _выбраннаяЧасть;
    public ЧастьЧека? ВыбраннаяЧасть { get => _выбраннаяЧасть; set => SetProperty(ref _выбраннаяЧасть, value); }

    private ВыборСтатьи? _общаяСтатья;
    /// <summary>Статья чека целиком — подпись составной записи.</summary>
    public ВыборСтатьи? ОбщаяСтатья { get => _общаяСтатья; protected set => SetProperty(ref _общаяСтатья, value); }
    /// <summary>Общей статье можно отдать все части сразу.</summary>
    public bool МожноСтатьюВсем => Составной && ОбщаяСтатья?.Статья is not null;

    private ЧастьЧека НоваяЧасть()
    {
        var часть = new ЧастьЧека(База, ТипЧастей, Знаков) { ПамятьПоПодписи = ПамятьСтроки! };
        часть.Изменилась += () => { if (СуммаИзЧастей) ОповеститьИтог(); };
        return часть;
    }

    private void ОповеститьИтог()
    {
        _пересчёт = true;
        try { Сколько = Деньги.Показать(Части.Sum(ч => ч.СуммаЧислом), Знаков); }
        finally { _пересчёт = false; }
    }

    /// <summary>Разбить запись на части: набранное уходит в первую часть, сумма — в неё же.</summary>
    public void Разбить()
    {
        if (Составной) { ДобавитьЧасть(); return; }
        var первая = НоваяЧасть();
        if (РазобратьСумму(out var сумма) && сумма > 0) первая.Взять(сумма);
        ПеренестиСтатьюВПервуюЧасть(первая);
        Части.Add(первая);
        Части.Add(НоваяЧасть());
        ВыбраннаяЧасть = Части[1];
    }

    public void ДобавитьЧасть()
    {
        var часть = НоваяЧасть();
        Части.Add(часть);
        ВыбраннаяЧасть = часть;
    }

    public void УбратьЧасть(ЧастьЧека часть)
    {
        Части.Remove(часть);
        if (Составной) ОповеститьИтог();
    }

    /// <summary>Свернуть составную запись в простую: статья и подробности первой части — в поля записи.</summary>
    public void Свести()
    {
        var первая = Части.FirstOrDefault();
        var сумма = Части.Sum(ч => ч.СуммаЧислом);
        Части.Clear();
        ВыбраннаяЧасть = null;
        ВернутьСтатьюИзЧасти(первая);
        if (сумма > 0) Сколько = Деньги.Показать(сумма, Знаков);
    }

    /// <summary>Записанные строки: больше одной — части чека.</summary>
    protected void ЗаполнитьЧасти(IReadOnlyList<СтрокаСнимка> строки)
    {
        Части.Clear();
        if (строки.Count < 2) return;
        foreach (var строка in строки)
        {
            var часть = НоваяЧасть();
            часть.Статья.ВстатьНа(строка.СтатьяИд, true);
            if (строка.ПроектИд is { } проект) часть.Проект.ВстатьНа(проект, true);
            if (строка.ТоварИд is { } товар) часть.Товар.ВстатьНа(товар);
            часть.МестоИд = строка.МестоИд;
            часть.Примечание = строка.Примечание ?? string.Empty;
            if (строка.Количество is { } количество)
            {
                часть.СКоличеством = true;
                часть.Мера = часть.Меры.FirstOrDefault(м => м.Ид == строка.ЕдиницаИзмеренияИд) ?? НоваяМера.БезМеры;
                часть.КоличествоВвод = КоличествоТекстом(количество, часть.ЗнаковМеры);
            }
            if (строка.СкидкаСотых is { } скидка) часть.Скидка = (скидка / 100m).ToString("0.##", Русская);
            часть.Взять(строка.Сумма);
            Части.Add(часть);
        }
    }

    /// <summary>Запись сменила знак: её строки становятся частями (или полями) карточки другого вида.</summary>
    protected void ПеренестиСоставПриСменеЗнака(СнимокОперации снимок)
    {
        ЗаполнитьЧасти(снимок.Строки);
        if (!Составной && снимок.Строки.Count == 1) ПолеСтатьи?.ВстатьНа(снимок.Строки[0].СтатьяИд, true);
    }

    /// <summary>Строки к записи: у простой — одна, у составной — по части; у части без статьи или суммы — беда.</summary>
    protected IReadOnlyList<СтрокаВвода>? СобратьСтроки(Guid статьяИд, long сумма, Guid? проектИд)
    {
        if (Обычный) return new[] { new СтрокаВвода(статьяИд, сумма, проектИд) };
        var строки = new List<СтрокаВвода>();
        foreach (var (часть, номер) in Части.Select((ч, н) => (ч, н + 1)))
        {
            if (часть.Сколько.Trim().Length == 0 && часть.Статья.Статья is null) continue;
            if (часть.Статья.Статья is not { } статья) { Беда = $"У части {номер} не выбрана статья."; return null; }
            if (часть.СуммаЧислом <= 0) { Беда = $"У части {номер} сумма должна быть больше нуля."; return null; }
            long? количество = null;
            if (часть.КоличествоКЗаписи.Trim().Length > 0)
            {
                if (!часть.РазобратьКоличество(out var по) || по <= 0) { Беда = $"У части {номер} количество непонятно."; return null; }
                количество = по;
            }
            if (!часть.РазобратьСкидку(out var скидка)) { Беда = $"У части {номер} скидка непонятна."; return null; }
            строки.Add(new СтрокаВвода(статья.Ид, часть.СуммаЧислом, часть.Проект.Проект?.Ид ?? проектИд, количество,
                количество is null ? null : НоваяМера.ВБазу(часть.Мера), часть.Примечание.Trim().Length > 0 ? часть.Примечание.Trim() : null,
                скидка, часть.Товар.Товар?.Ид, часть.МестоИд));
        }
        if (строки.Count == 0) { Беда = "В чеке нет ни одной части с суммой."; return null; }
        return строки;
    }

    // --- оплата не деньгами и другими счетами ---

    private bool _показатьНеДеньгами, _показатьВторойСчёт;
    private string _неДеньгами = string.Empty, _втораяСумма = string.Empty;

    /// <summary>Поле «не деньгами» (бонусами, баллами) открыто.</summary>
    public bool ПоказатьНеДеньгами
    {
        get => _показатьНеДеньгами;
        set
        {
            if (!SetProperty(ref _показатьНеДеньгами, value)) return;
            OnPropertyChanged(nameof(СпрятаноНеДеньгами));
            ПривычкаНеДеньгами(value);
        }
    }
    public bool СпрятаноНеДеньгами => !ПоказатьНеДеньгами && !ПростойВид;
    public string НеДеньгами { get => _неДеньгами; set => SetProperty(ref _неДеньгами, value ?? string.Empty); }

    public ВыборСчёта ВторойСчёт { get; protected set; }
    public bool ПоказатьВторойСчёт
    {
        get => _показатьВторойСчёт;
        set
        {
            if (!SetProperty(ref _показатьВторойСчёт, value)) return;
            OnPropertyChanged(nameof(СпрятанВторойСчёт));
            ПривычкаВторойСчёт(value);
        }
    }
    public bool СпрятанВторойСчёт => !ПоказатьВторойСчёт && !ПростойВид;
    public string ВтораяСумма { get => _втораяСумма; set => SetProperty(ref _втораяСумма, value ?? string.Empty); }

    /// <summary>Оплаты ещё с других счетов — сверх второй.</summary>
    public ObservableCollection<ОплатаЕщё> ЕщёОплаты { get; } = new();
    public void ДобавитьОплату() => ЕщёОплаты.Add(new ОплатаЕщё(СоздатьВыборОплаты()));

    /// <summary>Часть записи, которая прошла не деньгами: строки больше движения денег.</summary>
    protected void ЗагрузитьНеДеньгами(long всего, long движение)
    {
        if (движение <= 0 || движение >= всего) return;
        НеДеньгами = Деньги.Показать(всего - движение, Знаков);
        ПоказатьНеДеньгами = true;
    }

    protected void ЗагрузитьВторуюОплату(Guid? счётИд, long сумма)
    {
        if (счётИд is not { } счёт || сумма <= 0) return;
        СчётЗаписи(ВторойСчёт, счёт);
        ВтораяСумма = Деньги.Показать(сумма, Знаков);
        ПоказатьВторойСчёт = true;
    }

    protected void ЗагрузитьЕщёОплаты(IReadOnlyList<(Guid СчётИд, long Сумма)>? оплаты)
    {
        ЕщёОплаты.Clear();
        foreach (var (счёт, сумма) in оплаты ?? [])
        {
            var оплата = new ОплатаЕщё(СоздатьВыборОплаты()) { Сумма = Деньги.Показать(сумма, Знаков) };
            СчётЗаписи(оплата.Счёт, счёт);
            ЕщёОплаты.Add(оплата);
        }
    }

    /// <summary>Сколько не деньгами: пусто — ноль; не больше всей записи.</summary>
    protected bool РазобратьНеДеньгами(long всего, out long неДеньгами, out string беда)
    {
        беда = string.Empty;
        неДеньгами = 0;
        if (!ПоказатьНеДеньгами || НеДеньгами.Trim().Length == 0) return true;
        if (Калькулятор.РазобратьИлиПосчитать(НеДеньгами, Знаков, out неДеньгами) && неДеньгами >= 0 && неДеньгами <= всего) return true;
        беда = "Сколько не деньгами — непонятно или больше всей записи.";
        return false;
    }

    /// <summary>Вторая оплата: счёт и сумма, вместе с «не деньгами» не больше всей записи.</summary>
    protected bool РазобратьВторуюОплату(long всего, long неДеньгами, out ВтораяОплата? вторая, out string беда)
    {
        вторая = null;
        беда = string.Empty;
        if (!ПоказатьВторойСчёт || ВтораяСумма.Trim().Length == 0) return true;
        if (ВторойСчёт?.Счёт is not { } счёт) { беда = "Выберите второй счёт оплаты."; return false; }
        if (!Калькулятор.РазобратьИлиПосчитать(ВтораяСумма, Знаков, out var сумма) || сумма <= 0 || сумма + неДеньгами > всего)
        {
            беда = "Сумма со второго счёта непонятна или больше всей записи.";
            return false;
        }
        вторая = new ВтораяОплата(счёт.Ид, сумма);
        return true;
    }

    /// <summary>Ещё оплаты — только вместе со второй; у каждой счёт и сумма больше нуля.</summary>
    protected bool РазобратьЕщёОплаты(ВтораяОплата? вторая, out IReadOnlyList<ВтораяОплата>? ещё, out string беда)
    {
        ещё = null;
        беда = string.Empty;
        var заполненные = ЕщёОплаты.Where(о => о.Сумма.Trim().Length > 0).ToList();
        if (заполненные.Count == 0) return true;
        if (вторая is null) { беда = "Сначала заполните второй счёт оплаты."; return false; }
        var список = new List<ВтораяОплата>();
        foreach (var о in заполненные)
        {
            if (о.Счёт.Счёт is not { } счёт || !Калькулятор.РазобратьИлиПосчитать(о.Сумма, Знаков, out var сумма) || сумма <= 0)
            {
                беда = "У одной из оплат нет счёта или сумма непонятна.";
                return false;
            }
            список.Add(new ВтораяОплата(счёт.Ид, сумма));
        }
        ещё = список;
        return true;
    }

    /// <summary>Открытое поле запоминается привычкой: в следующий раз карточка откроет его сама.</summary>
    protected void ЗапомнитьПривычку(string поле, bool включена)
    {
        if (!включена) return;
        if (поле == "ПолеКому") CybeRio.Data.Настройки.ПривычкаКонтакта.Кому.Запомнить(База);
        else if (поле == "ОтКого") CybeRio.Data.Настройки.ПривычкаКонтакта.ОтКого.Запомнить(База);
    }

    // --- запись ---

    /// <summary>Контакт по имени: есть — он, нет — новый заданного вида; пустое имя — без контакта.</summary>
    protected Guid? НайтиИлиЗавестиКонтакт(string? имя, ВидКонтакта вид)
    {
        имя = (имя ?? string.Empty).Trim();
        if (имя.Length == 0) return null;
        if (База.Контакты.FirstOrDefault(к => к.Название == имя) is { } есть) return есть.Ид;
        var новый = new Контакт { Название = имя, Вид = вид };
        База.Контакты.Add(новый);
        База.SaveChanges();
        return новый.Ид;
    }

    /// <summary>Итог службы: удался — запись запомнена, нет — возражения в беду.</summary>
    protected bool Принять(ИтогЗаписи итог)
    {
        if (!Удалось(итог)) return false;
        Записана = итог.Запись;
        return true;
    }

    /// <summary>Шаг записи удался; нет — его возражения в беду.</summary>
    protected bool Удалось(ИтогЗаписи итог)
    {
        if (!итог.Удалось) Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
        return итог.Удалось;
    }

    /// <summary>Всё, что пишет карточка, — одной сделкой: не вышло — ничего не записано.</summary>
    protected bool ОднойСделкой(Func<bool> дело)
    {
        using var сделка = База.Database.BeginTransaction();
        bool вышло;
        try { вышло = дело(); }
        catch (Exception ошибка) when (ошибка is DbUpdateException or InvalidOperationException)
        {
            Беда ??= ошибка.Message;
            вышло = false;
        }
        if (вышло) сделка.Commit();
        else
        {
            сделка.Rollback();
            База.ChangeTracker.Clear();
        }
        return вышло;
    }

    /// <summary>«Записать»: запись, её отметка «запланировано», время и общая статья чека.</summary>
    public bool Сохранить()
    {
        Беда = null;
        if (!СохранитьЗапись()) return false;
        if (Записана is { } ид)
        {
            Служба.Запланировать(ид, Запланировано);
            Служба.ПоставитьВремя(ид, РазобранноеВремя);
            if (Составной) Служба.ПоставитьОбщуюСтатью(ид, ОбщаяСтатья?.Статья?.Ид);
        }
        return true;
    }

    /// <summary>База мер той карточки, что стоит за <paramref name="контекст"/> — для заведения меры из списка.</summary>
    public static КонтекстБазы? БазаМеры(object? контекст) => контекст switch
    {
        ВводОперации ввод => ввод.База,
        ЧастьЧека часть => часть.База,
        _ => null,
    };
}

/// <summary>Ещё одна оплата записи: счёт и сумма.</summary>
public sealed class ОплатаЕщё(ВыборСчёта счёт) : ObservableObject
{
    public ВыборСчёта Счёт { get; } = счёт;
    private string _сумма = string.Empty;
    public string Сумма { get => _сумма; set => SetProperty(ref _сумма, value ?? string.Empty); }
}

/// <summary>Строка снимка записи: статья, сумма и подробности одной строки разбиения.</summary>
public sealed record СтрокаСнимка(Guid СтатьяИд, long Сумма, Guid? ПроектИд, long? Количество,
    Guid? ЕдиницаИзмеренияИд, string? Примечание, int? СкидкаСотых, Guid? ТоварИд, Guid? МестоИд);
