/*
 * Builds the state behind a long-range calendar map of daily spending, income or record counts,
 * turning the window that СлужбаРитма computes into cells, legend rows, weekday and day-of-month
 * summary bars, and dated phrases. Перечитать is the single entry point for fresh data: it opens a
 * short-lived database context, reloads the article, account and participant filter lists when
 * they are stale, asks СлужбаРитма for the window, and then calls Разложить to rebuild every bound
 * collection. Switching tabs, the header period, the display unit or a filter all lead back to
 * Перечитать, while hover, day selection and range selection only read the stored window. Amounts
 * stay in base minor units throughout and are converted only when formatted for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Ритм трат: карта за долгий срок. Каждый день стал клеткой с оттенком, а рядом стоят сводки
/// тех же дней и фразы с датами. Считает <see cref="СлужбаРитма"/>; расход, доход и число
/// записей показываются одной и той же картой.
/// </summary>
public sealed partial class РитмМодель : ObservableObject
{
    /// <summary>Высота самого высокого столбика в логических пикселях макета.</summary>
    private const double ВысотаСтолбика = 64;

    /// <summary>Сколько недель вперёд показывает карта.</summary>
    public const int НедельВперёд = 8;

    /// <summary>
    /// Each reread opens and disposes its own context from this session, so no database state is
    /// kept between rereads.
    /// </summary>
    private readonly СессияБазы _сессия;
    private bool _активен;
    /// <summary>
    /// Header period; only its end date limits the map window, and its full span is highlighted
    /// when shorter than 360 days.
    /// </summary>
    private Отрезок _отрезок;
    private ЧтоВРитме _что;
    /// <summary>
    /// Last computed window; null until the first Перечитать, and every day-level method returns
    /// early while it is null.
    /// </summary>
    private РитмОкна _окно;
    /// <summary>
    /// Facts for the current kind (spending, income or records) taken from _окно during Разложить.
    /// </summary>
    private ФактыРитма _факты;
    /// <summary>
    /// Last hovered date; repeated calls with the same date are ignored.
    /// </summary>
    private DateOnly? _наведён;
    private ПунктСправочника _статья;
    private ПунктСправочника _счёт;
    private ПунктСправочника _участник;
    /// <summary>
    /// Current selection range; Разложить clears it because the cells it referred to have been
    /// rebuilt.
    /// </summary>
    private Отрезок _диапазон;
    /// <summary>
    /// False while the filter lists are stale or being rebuilt, so filter setters do not start a
    /// nested reread and Перечитать knows to reload the lists first.
    /// </summary>
    private bool _спискиГотовы;
    /// <summary>
    /// Chosen display unit id; null means the base unit.
    /// </summary>
    private Guid? _вЧём;

    /// <summary>
    /// Display digit count, multiplier and unit suffix are copied from the window in Перечитать and
    /// used by every amount formatter.
    /// </summary>
    private int _знаков = 2;
    private string _единица = string.Empty;
    private decimal _множитель = 1m;
    private IReadOnlyList<КлеткаРитма> _клетки = [];
    private List<СтрокаЛегенды> _легенда = [];
    private List<СтолбикСводки> _поДнямНедели = [];
    private List<СтолбикСводки> _поЧислам = [];
    private List<ФразаРитма> _фразы = [];
    private string _строкаДня = string.Empty;
    private string _заголовок = string.Empty;
    private string _пусто = string.Empty;
    private string _подзаголовок = string.Empty;
    private string _строкаДиапазона = string.Empty;
    private string _кнопкаДиапазона = "Эти дни в ленте";
    private string _примечание = string.Empty;

    /// <summary>Статьи для отбора: деревом, как в ленте.</summary>
    public ObservableCollection<ПунктСправочника> СтатьиОтбора { get; } = [];

    /// <summary>Счета строятся из того же справочника</summary>
    public ObservableCollection<ПунктСправочника> СчетаОтбора { get; } = [];

    /// <summary>Участники — тоже тем же справочником</summary>
    public ObservableCollection<ПунктСправочника> УчастникиОтбора { get; } = [];

    /// <summary>Чтобы из фраз и из клетки дня открывать ленту.</summary>
    public Action<ПереходРитма> ПоказатьЗаписи { get; init; }

    /// <summary>
    /// The view model only keeps the session; nothing is read until the tab becomes active.
    /// </summary>
    public РитмМодель(СессияБазы сессия)
    {
        _сессия = сессия;
    }

    /// <summary>Вкладка открыта: при открытии списки и карта перечитываются заново.</summary>
    public bool Активен
    {
        get => _активен;
        set
        {
            // Repeating the same value does nothing, so rebinding does not cause extra database
            // reads.
            if (_активен == value) return;
            _активен = value;
            if (value)
            {
                // Marking the lists stale makes Перечитать reload articles, accounts and
                // participants, which may have changed while the tab was hidden.
                _спискиГотовы = false;
                Перечитать();
            }
        }
    }

    /// <summary>Отрезок из шапки; при смене карта перечитывается, если вкладка открыта.</summary>
    public Отрезок Отрезок
    {
        get => _отрезок;
        set
        {
            // SetProperty returns false for an equal value, so rereading only happens on a real
            // change and only while the tab is visible.
            if (SetProperty(ref _отрезок, value) && _активен)
            {
                Перечитать();
            }
        }
    }

    /// <summary>
    /// Only setting true acts: the radio-style buttons switch through the one that becomes checked,
    /// and unchecking the others is ignored.
    /// </summary>
    public bool ЭтоРасход
    {
        get => _что == ЧтоВРитме.Расход;
        set
        {
            if (value)
            {
                Сменить(ЧтоВРитме.Расход);
            }
        }
    }

    public bool ЭтоДоход
    {
        get => _что == ЧтоВРитме.Доход;
        set
        {
            if (value)
            {
                Сменить(ЧтоВРитме.Доход);
            }
        }
    }

    /// <summary>
    /// Переключатели ЭтоРасход / ЭтоДоход / ЭтоЗаписи: выбрано всегда одно — что считать на карте.
    /// В выпуске записей числами служат счётчики записей, не деньги.
    /// </summary>
    public bool ЭтоЗаписи
    {
        get => _что == ЧтоВРитме.Записи;
        set
        {
            if (value)
            {
                Сменить(ЧтоВРитме.Записи);
            }
        }
    }

    public ЧтоВРитме Что => _что;

    /// <summary>Клетки карты, по одной на день окна.</summary>
    public IReadOnlyList<КлеткаРитма> Клетки
    {
        // Always a list once constructed: it starts empty and is replaced whole, never edited in
        // place.
        get => _клетки;
        private set => SetProperty(ref _клетки, value);
    }

    /// <summary>Первый день посчитанного окна.</summary>
    public DateOnly НачалоОкна => _окно?.С ?? default;

    /// <summary>Строки легенды: ступени оттенка и особые клетки.</summary>
    public List<СтрокаЛегенды> Легенда
    {
        get => _легенда;
        private set => SetProperty(ref _легенда, value);
    }

    public List<СтолбикСводки> ПоДнямНедели
    {
        get => _поДнямНедели;
        private set => SetProperty(ref _поДнямНедели, value);
    }

    public List<СтолбикСводки> ПоЧислам
    {
        get => _поЧислам;
        private set => SetProperty(ref _поЧислам, value);
    }

    public List<ФразаРитма> Фразы
    {
        get => _фразы;
        private set => SetProperty(ref _фразы, value);
    }

    public string Заголовок
    {
        get => _заголовок;
        private set => SetProperty(ref _заголовок, value);
    }

    public string Подзаголовок
    {
        get => _подзаголовок;
        private set => SetProperty(ref _подзаголовок, value);
    }

    /// <summary>Заголовок сводок — свой для каждого выпуска.</summary>
    public string ЗаголовокСводок => _что switch
    {
        ЧтоВРитме.Расход => "ОБЫЧНАЯ ТРАТА ДНЯ",
        ЧтоВРитме.Доход => "ОБЫЧНЫЙ ДОХОД ДНЯ",
        _ => "ОБЫЧНО ЗАПИСЕЙ В ДЕНЬ",
    };

    /// <summary>
    /// В какой единице показывать суммы; рисунок карты от этого не меняется, пересчитываются только подписи.
    /// </summary>
    public void ВыбратьЕдиницуПоИд(Guid? ид)
    {
        // The same unit id is ignored, so rebinding does not force a reread.
        if (_вЧём == ид)
        {
            return;
        }
        _вЧём = ид;
        if (_активен)
        {
            Перечитать();
        }
    }

    public string Примечание
    {
        get => _примечание;
        private set => SetProperty(ref _примечание, value);
    }

    public ПунктСправочника СтатьяОтбора
    {
        get => _статья;
        set
        {
            // Null values are ignored, so the selection never becomes null through this setter;
            // only a different item triggers ОтборИзменён.
            if (value != null && SetProperty(ref _статья, value))
            {
                ОтборИзменён();
            }
        }
    }

    public ПунктСправочника СчётОтбора
    {
        get => _счёт;
        set
        {
            if (value != null && SetProperty(ref _счёт, value))
            {
                ОтборИзменён();
            }
        }
    }

    public ПунктСправочника УчастникОтбора
    {
        get => _участник;
        set
        {
            if (value != null && SetProperty(ref _участник, value))
            {
                ОтборИзменён();
            }
        }
    }

    /// <summary>Отбор по участникам показывается, только если участников больше одного.</summary>
    public bool ЕстьУчастники => УчастникиОтбора.Count > 2;

    /// <summary>Сбрасывает все три отбора разом.</summary>
    public void СнятьОтбор()
    {
        // Each list starts with its "all" entry, so the first item clears that filter; fields are
        // set directly and changes are raised afterwards so that ОтборИзменён runs once instead of
        // three times.
        _статья = СтатьиОтбора.FirstOrDefault();
        _счёт = СчетаОтбора.FirstOrDefault();
        _участник = УчастникиОтбора.FirstOrDefault();
        OnPropertyChanged(nameof(СтатьяОтбора));
        OnPropertyChanged(nameof(СчётОтбора));
        OnPropertyChanged(nameof(УчастникОтбора));
        ОтборИзменён();
    }

    private void ОтборИзменён()
    {
        OnPropertyChanged(nameof(ЕстьОтбор));
        // A reread only happens once the lists are built; during ПеречитатьСписки the flag is
        // false, so selection echoes from the view cannot recurse into Перечитать.
        if (_активен && _спискиГотовы)
        {
            Перечитать();
        }
    }

    /// <summary>Итог выделенных дней под картой; пусто, когда ничего не выделено.</summary>
    public string СтрокаДиапазона
    {
        get => _строкаДиапазона;
        private set
        {
            if (SetProperty(ref _строкаДиапазона, value))
            {
                OnPropertyChanged(nameof(ЕстьДиапазон));
            }
        }
    }

    /// <summary>
    /// The range row counts as present exactly when its text is non-empty.
    /// </summary>
    public bool ЕстьДиапазон => _строкаДиапазона.Length > 0;

    /// <summary>Надпись кнопки перехода в ленту: для одного дня и для нескольких своя.</summary>
    public string КнопкаДиапазона
    {
        get => _кнопкаДиапазона;
        private set => SetProperty(ref _кнопкаДиапазона, value);
    }

    /// <summary>Строка под легендой: описание дня под указателем или подсказка, когда указателя нет.</summary>
    public string СтрокаДня
    {
        get => _строкаДня;
        private set => SetProperty(ref _строкаДня, value);
    }

    public string ПустоТекст
    {
        get => _пусто;
        private set
        {
            if (SetProperty(ref _пусто, value))
            {
                OnPropertyChanged(nameof(Пусто));
            } 
        }
    }

    /// <summary>
    /// The empty state is driven by the text: any non-empty message means there is nothing to show.
    /// </summary>
    public bool Пусто => _пусто.Length > 0;

    /// <summary>Статьи отбора — доходные в выпуске дохода, иначе расходные.</summary>
    private bool СтатьиДоходные => _что == ЧтоВРитме.Доход;

    /// <summary>Статьи этого выпуска деревом, с отступом по уровню; выбор сбрасывается на первый пункт.</summary>
    private void ПеречитатьСтатьи(КонтекстБазы база)
    {
        // Only non-archived articles of the type matching the current kind are offered; the kind
        // is income only in the income view, so the record-count view uses spending articles.
        var тип = СтатьиДоходные ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        var все = база.Статьи.AsNoTracking()
            .Where(с => с.Тип == тип && !с.Архивная)
            .Select(с => new { с.Ид, с.РодительИд, с.Название, с.Порядок })
            .ToList();
        СтатьиОтбора.Clear();
        СтатьиОтбора.Add(new ПунктСправочника(null, СтатьиДоходные ? "Все доходы" : "Все статьи"));
        // Recursive walk from the roots: children follow their parent in Порог order and then by
        // name, indented by one em space per level, so the flat list reads as a tree. For example,
        // a child of a root article gets one em space and a grandchild gets two.
        void обойти(Guid? родитель, int уровень)
        {
            foreach (var х in все
                .Where(х => х.РодительИд == родитель)
                .OrderBy(х => х.Порядок)
                .ThenBy(х => х.Название))
            {
                СтатьиОтбора.Add(new ПунктСправочника(х.Ид, new string('\u2003', уровень) + х.Название));
                обойти(х.Ид, уровень + 1);
            }
        }
        обойти(null, 0);
        // Resets to the "all" entry, which is the only item with a null id.
        _статья = СтатьиОтбора.FirstOrDefault(с => с.Ид == null) ?? СтатьиОтбора[0];
        OnPropertyChanged(nameof(СтатьяОтбора));
        OnPropertyChanged(nameof(ЕстьОтбор));
    }

    /// <summary>
    /// Статьи, счета и участники для отбора; прежний выбор сохраняется, если пункт остался.
    /// </summary>
    private void ПеречитатьСписки(КонтекстБазы база)
    {
        // The previous ids are remembered before the lists are cleared so that the same items can
        // be selected again afterwards.
        var былаСтатья = _статья?.Ид;
        var былСчёт = _счёт?.Ид;
        var былКто = _участник?.Ид;
        _спискиГотовы = false;
        ПеречитатьСтатьи(база);
        // If the old article is gone, for example after switching between income and spending, the
        // selection falls back to the first "all" entry.
        _статья = СтатьиОтбора.FirstOrDefault(с => с.Ид == былаСтатья) ?? СтатьиОтбора[0];

        var счета = база.Счета.AsNoTracking()
            .Where(с => !с.Архивный)
            .ToList();
        СчетаОтбора.Clear();
        СчетаОтбора.Add(new ПунктСправочника(null, "Все счета"));
        // Same tree walk as for articles, ordered by Порядок only, without the name tiebreak.
        void обойти(Guid? родитель, int уровень)
        {
            foreach (var х in счета.Where(х => х.РодительИд == родитель).OrderBy(х => х.Порядок))
            {
                СчетаОтбора.Add(new ПунктСправочника(х.Ид, new string('\u2003', уровень) + х.Название));
                обойти(х.Ид, уровень + 1);
            }
        }
        обойти(null, 0);
        _счёт = СчетаОтбора.FirstOrDefault(с => с.Ид == былСчёт) ?? СчетаОтбора[0];

        УчастникиОтбора.Clear();
        УчастникиОтбора.Add(new ПунктСправочника(null, "Все"));
        // Participants come already ordered from ДеревоСправочника.Упорядочить and are shown by
        // their path text instead of indentation.
        foreach (var узел in ДеревоСправочника.Упорядочить(база.Участники.AsNoTracking().ToList()))
        {
            УчастникиОтбора.Add(new ПунктСправочника(узел.Запись.Ид, узел.Путь));
        }
        _участник = УчастникиОтбора.FirstOrDefault(у => у.Ид == былКто) ?? УчастникиОтбора[0];
        // The lists are marked ready before change notifications are raised, so a setter call from
        // the view after this point can reread normally.
        _спискиГотовы = true;
        OnPropertyChanged(nameof(СтатьяОтбора));
        OnPropertyChanged(nameof(СчётОтбора));
        OnPropertyChanged(nameof(УчастникОтбора));
        OnPropertyChanged(nameof(ЕстьУчастники));
        OnPropertyChanged(nameof(ЕстьОтбор));
    }

    /// <summary>Выбранная статья с вложенными под собой: именно так она ведёт себя и в ленте.</summary>
    private static HashSet<Guid> СоВложенными(Guid корень, IEnumerable<(Guid Ид, Guid? РодительИд)> все)
    {
        // Fixed-point expansion: each pass adds any item whose parent is already in the set, and
        // the loop stops after a pass that adds nothing. For example, with A as root, B under A
        // and C under B, C is found in the same pass as B or in the next one depending on list
        // order. Because Add fails for ids already present, every continued pass must grow the
        // finite set, so the loop always ends.
        var список = все.ToList();
        var набор = new HashSet<Guid> { корень };
        for (var менялось = true; менялось;)
        {
            менялось = false;
            foreach (var х in список)
            {
                if (х.РодительИд is { } р && набор.Contains(р) && набор.Add(х.Ид))
                {
                    менялось = true;
                }
            }
        }
        return набор;
    }

    private ОтборРитма СобратьОтбор(КонтекстБазы база)
    {
        // No filter yields null, which the service receives as "no restriction".
        if (!ЕстьОтбор)
        {
            return null;
        }
        // The full id and parent pairs are loaded into memory before the tuple projection, and the
        // chosen article is expanded to include all of its descendants, matching how the feed
        // treats it.
        IReadOnlySet<Guid> статьи = _статья?.Ид is { } ид
            ? СоВложенными(ид, база.Статьи.AsNoTracking().Select(с => new { с.Ид, с.РодительИд }).AsEnumerable().Select(с => (с.Ид, с.РодительИд)))
            : null;
        IReadOnlySet<Guid> счета = _счёт?.Ид is { } идСчёта
            ? СоВложенными(идСчёта, база.Счета.AsNoTracking().Select(с => new { с.Ид, с.РодительИд }).AsEnumerable().Select(с => (с.Ид, с.РодительИд)))
            : null;
        IReadOnlySet<Guid> участники = _участник?.Ид is { } ид2
            ? ДеревоСправочника.СВложенными(база.Участники.AsNoTracking().ToList(), ид2)
            : null;
        // The participant id is passed both as the single id and as an expanded set, because the
        // helper returns the chosen participant together with its nested ones.
        return new ОтборРитма(статьи, счета, _участник?.Ид, участники);
    }

    /// <summary>Считает окно заново и раскладывает клетки, легенду и сводки.</summary>
    public void Перечитать()
    {
        using var база = _сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var курсы = new СлужбаКурсов(база);
        // Lists are reloaded before СобратьОтбор runs, so the filter is built from current
        // selections.
        if (!_спискиГотовы)
        {
            ПеречитатьСписки(база);
        }
        // The window ends at the header period's end when that is in the past, otherwise today; a
        // null period also ends it today.
        var по = _отрезок?.По is { } конец && конец < сегодня ? конец : сегодня;
        _окно = new СлужбаРитма(база).Посчитать(по, сегодня, СобратьОтбор(база),
            НедельВперёд, _вЧём, по);
        // Labels use the chosen unit when the window reports one, otherwise the base unit from
        // СлужбаКурсов.
        var единица = _окно.ЕдиницаПоказаИд is { } идЕдиницы ? курсы.Единица(идЕдиницы) : курсы.Базовая;
        _знаков = _окно.ЗнаковПоказа;
        _множитель = _окно.МножительПоказа;
        // The suffix prefers the symbol and falls back to the code, with a leading space; with no
        // unit it stays empty.
        _единица = единица == null ? string.Empty : " " + (единица.Символ.Length > 0 ? единица.Символ : единица.Код);
        Примечание = "Считаются только подтверждённые записи; переводы между своими счетами — не траты; возвраты покупок вычтены из расхода; всё в базовой валюте по курсу дня"
            + (_окно.ЕдиницаПоказаИд != null && единица != null
                ? $", на показ пересчитано в «{единица.Название}» по цене на {по.ToString("d MMMM yyyy", Русская)} — рисунок карты от этого не меняется"
                : string.Empty)
            + ". «Обычно» — середина по дням, когда траты были: один очень дорогой день её не сдвигает. " +
            "Пустая клетка в рамке — день без единой записи: если вы пишете руками, возможно, что-то забыто.";
        // НачалоОкна is computed from _окно, so its change is raised by hand before the layout is
        // rebuilt.
        OnPropertyChanged(nameof(НачалоОкна));
        Разложить();
    }

    /// <summary>Сумма в единице показа; клетки, столбики и пороги считаются в базовой.</summary>
    private long ВПоказе(long вБазовой) => _множитель == 1m ? вБазовой : Деньги.ДоМинорной(вБазовой * _множитель);

    /// <summary>Сумма с единицей показа.</summary>
    private string Д(long сумма) => Деньги.Показать(ВПоказе(сумма), _знаков) + _единица;

    /// <summary>Сумма со знаком.</summary>
    private string ДСоЗнаком(long сумма) => Деньги.Показать(ВПоказе(сумма), _знаков, true) + _единица;

    /// <summary>В выпуске записей — просто число записей, иначе сумма с единицей.</summary>
    private string Число(long значение) => _что == ЧтоВРитме.Записи ? значение.ToString("#,##0", Русская) : Д(значение);

    /// <summary>Округлённая сумма с единицей — для фраз «около …».</summary>
    private string Около(long сумма) => Дробно(сумма) + _единица;

    /// <summary>Целым числом, но с копейками, если сумма в другой единице меньше десяти и не целая: иначе мелкие суммы сливаются.</summary>
    private string Дробно(long вБазовой)
    {
        // Decimals are kept only for converted amounts under ten whole units that are not whole.
        // For example, 3.40 in another unit stays "3,40", whereas 12.40, or any base-unit amount,
        // is shown as a whole number.
        var пока = ВПоказе(вБазовой);
        var множитель = Деньги.Множитель(_знаков);
        return _множитель != 1m && Math.Abs(пока) < 10 * множитель && пока % множитель != 0
            ? Деньги.Показать(пока, _знаков)
            : Деньги.ПоказатьЦелую(пока, _знаков);
    }

    /// <summary>Порог ступени: коротко, но с копейками, если порог не целый: иначе две ступени с разными границами могут называться одинаково.</summary>
    private string Порог(long значение) => _что != ЧтоВРитме.Записи && ВПоказе(значение) % Деньги.Множитель(_знаков) != 0 ? Деньги.Показать(ВПоказе(значение), _знаков) : ЧислоКоротко(значение);

    /// <summary>Коротко и без единицы — подписи столбиков.</summary>
    private string ЧислоКоротко(long значение) => _что == ЧтоВРитме.Записи ? значение.ToString(Русская) : Дробно(значение);

    private void Разложить()
    {
        if (_окно == null)
        {
            return;
        }
        // Hover and selection are reset because they point at cells of the previous layout.
        var факты = _факты = _окно.Факты(_что);
        _наведён = null;
        _диапазон = null;
        СтрокаДиапазона = string.Empty;
        // The empty message appears only when no accounted day in the window has any record; days
        // outside accounting and plan days do not count.
        ПустоТекст = _окно.Дни.Any(д => _окно.ВУчёте(д.Дата) && д.Записей > 0)
            ? string.Empty
            : "За это время записей нет — показывать нечего. Выберите в шапке отрезок поближе к записям.";

        // N thresholds divide values into N+1 steps.
        var ступенейЕсть = факты.Пороги.Count + 1;
        // Only periods shorter than 360 days are highlighted on the map.
        var выделен = Отрезок is { } у && у.Дней < 360 ? у : null;
        Клетки = РазложитьКлетки(_окно, факты, выделен, ЕстьОтбор);
        Заголовок = $"{_окно.С.ToString("d MMMM yyyy", Русская)} — {_окно.По.ToString("d MMMM yyyy", Русская)}";
        // Future weeks are counted from the Sunday of today's week to the window end. For example,
        // if the window ends 14 days after that Sunday, неделей is 2, and the remaining weeks are
        // treated as history.
        var недельДо = СлужбаРитма.Понедельник(_окно.Сегодня);
        var неделей = Math.Max(0, (_окно.По.DayNumber - недельДо.AddDays(6).DayNumber) / 7);
        var неделейБереглось = _окно.Недель - неделей;
        Подзаголовок = (неделейБереглось >= 53 ? $"{неделейБереглось} недели до конца отрезка, выбранного в шапке"
                : $"{неделейБереглось} нед.: учёт начат {(_окно.НачалоУчёта is { } най ? най.ToString("d MMMM yyyy", Русская) : null)}, карта кончается отрезком из шапки")
            + (выделен is { } ? "; сам отрезок отмечен полосой над картой" : string.Empty)
            + (неделей > 0 ? $"; впереди ещё {неделей} {(неделей == 1 ? "неделя" : неделей < 5 ? "недели" : "недель")} — запланированное, контуром" : string.Empty);
        // Each raw step is passed through РастянутьСтупень so that the legend colours match the
        // cells.
        Легенда = СобратьЛегенду(факты, ступенейЕсть, ступень => РастянутьСтупень(ступень, ступенейЕсть));
        // Weekday bars need at least 4 valued days to count as leading; day-of-month bars need 2
        // because each date occurs less often. Only dates 1, 5, 10, 15, 20, 25 and 31 get an axis
        // label.
        ПоДнямНедели = Столбики(факты.ПоДнямНедели, с => ДниНедели[с.Номер - 1],
            с => ДниНеделиПолно[с.Номер - 1], 4);
        ПоЧислам = Столбики(факты.ПоЧислам,
            с => с.Номер is 1 or 5 or 10 or 15 or 20 or 25 or 31 ? с.Номер.ToString(Русская) : string.Empty,
            с => $"{с.Номер}-е число", 2);
        Фразы = СобратьФразы(_окно, факты);
        // After every layout the day row goes back to the hint, because the hover was cleared
        // above.
        СтрокаДня = ПодсказкаСтроки;
    }

    /// <summary>Растягивает ступени на пять оттенков от 0 до 4.</summary>
    private static int РастянутьСтупень(int ступень, int ступенейЕсть) => ступенейЕсть > 1
        ? (int)Math.Round(ступень * 4.0 / (ступенейЕсть - 1))
        : 4;

    /// <summary>Каждый день окна — клетка: состояние, ступень оттенка, отметки крупного дня, выделения и сегодня.</summary>
    public static IReadOnlyList<КлеткаРитма> РазложитьКлетки(РитмОкна окно, ФактыРитма факты, Отрезок отмечен = null, bool подОтбором = false)
    {
        var что = факты.Что;
        var ступенейЕсть = факты.Пороги.Count + 1;
        // The checks run in a fixed order: plan with a value, outside accounting, no records, then
        // valued or valueless, so a future plan day is drawn as a plan even though it is outside
        // accounting.
        return окно.Дни.Select(д =>
        {
            //Выделение живёт по своему отрезку независимо от плана или прочерка.
            var в_выделении = отмечен != null && д.Дата >= отмечен.С && д.Дата <= отмечен.По;

            //План — не факт: у него своё состояние клетки.
            if (д.План && д.Значение(что) > 0)
            {
                // Plan cells keep a shade but are never marked as large days.
                return new КлеткаРитма(д.Дата, СостояниеКлетки.План, РастянутьСтупень(факты.Ступень(д.Значение(что)), ступенейЕсть), false, в_выделении, false);
            }
            if (!окно.ВУчёте(д.Дата))
            {
                return new КлеткаРитма(д.Дата, СостояниеКлетки.ВнеУчёта, 0, false, в_выделении, false);
            }
            if (д.Записей == 0)
            {
                // Under a filter, a day without matching records is drawn like a day outside
                // accounting, because the unfiltered record count is not known there.
                return new КлеткаРитма(д.Дата, подОтбором ? СостояниеКлетки.ВнеУчёта : СостояниеКлетки.БезЗаписей, 0, false, в_выделении, false);
            }
            var значение = д.Значение(что);
            // Zero or negative values, such as days where returns outweigh purchases, get the
            // valueless state instead of a shade.
            return значение > 0
                ? new КлеткаРитма(д.Дата, СостояниеКлетки.СоЗначением, РастянутьСтупень(факты.Ступень(значение), ступенейЕсть), факты.Крупный(значение), в_выделении, false)
                : new КлеткаРитма(д.Дата, СостояниеКлетки.БезЗначения, 0, false, в_выделении, false);
        }).Select(к => к.Дата == окно.Сегодня ? к with { Сегодня = true } : к).ToList();
    }

    private string ПодсказкаСтроки => "Наведите на клетку — увидите день. Щелчок выделяет день: "
        + "под картой — итог и кнопка «Этот день в ленте», повторный щелчок открывает сразу; "
        + "стрелки на клавиатуре ходят по дням, Enter — то же, что щелчок.";

    private List<СтрокаЛегенды> СобратьЛегенду(ФактыРитма факты, int ступенейЕсть, Func<int, int> растянуть)
    {
        var список = new List<СтрокаЛегенды>();
        for (var ступень = 0; ступень < ступенейЕсть; ступень++)
        {
            // With thresholds [100, 500] the rows read "до 100", "до 500" and "больше 500"; with
            // no thresholds the single row just says "есть".
            var пояснение = факты.Пороги.Count == 0
                ? "есть"
                : ступень < факты.Пороги.Count
                    ? "до " + Порог(факты.Пороги[ступень])
                    : "больше " + Порог(факты.Пороги[^1]);
            список.Add(new СтрокаЛегенды(СостояниеКлетки.СоЗначением, растянуть(ступень), false, _что, пояснение));
        }
        if (факты.ПорогКрупного is { } порог)
        {
            // The large-day row is drawn at full shade with the marker, matching how those cells
            // look.
            список.Add(new СтрокаЛегенды(СостояниеКлетки.СоЗначением, 4, true, _что, "крупный день — больше " + ЧислоКоротко(порог)));
        }
        //В выпуске записей строки «без значения» нет: там значение — сами записи.
        if (_что != ЧтоВРитме.Записи)
        {
            список.Add(new СтрокаЛегенды(СостояниеКлетки.БезЗначения, 0, false, _что,
                _что == ЧтоВРитме.Расход ? "записи были, трат нет" : "записи были, дохода нет"));
        }
        // The no-records row follows the cell rule: under a filter such days use the
        // outside-accounting look.
        список.Add(ЕстьОтбор
            ? new СтрокаЛегенды(СостояниеКлетки.ВнеУчёта, 0, false, _что, "по отбору записей нет")
            : new СтрокаЛегенды(СостояниеКлетки.БезЗаписей, 0, false, _что, "ни одной записи"));
        if (факты.ВпередиДней > 0)
        {
            список.Add(new СтрокаЛегенды(СостояниеКлетки.План, 2, false, _что, "впереди по планам"));
        }
        return список;
    }

    /// <summary>Столбики сводки: высота — по обычному значению; главный отмечается, только если дней хватает.</summary>
    private List<СтолбикСводки> Столбики(IReadOnlyList<СтолбикРитма> ряд, Func<СтолбикРитма, string> подпись,
        Func<СтолбикРитма, string> полно, int минимумДней)
    {
        // Both the scale and the leading value come only from bars with enough valued days; the
        // scale never drops below 1, which prevents division by zero.
        var макс = Math.Max(1, ряд.Where(с => с.ДнейСоЗначением >= минимумДней).Select(с => с.Обычно).DefaultIfEmpty(0).Max());
        var главный = ряд.Where(с => с.ДнейСоЗначением >= минимумДней).Select(с => с.Обычно).DefaultIfEmpty(0).Max();
        return ряд.Select(с =>
        {
            var хватает = с.ДнейСоЗначением >= минимумДней;
            // Heights scale linearly to 64 with a minimum of 2 for any positive value. For
            // example, with a maximum of 800, a bar of 200 gets 16, and a bar of 5 gets 0.4,
            // raised to 2.
            var высота = с.Обычно <= 0 ? 0 : Math.Max(2, Math.Min(1, (double)с.Обычно / макс) * ВысотаСтолбика);
            var что = _что switch { ЧтоВРитме.Расход => "трат", ЧтоВРитме.Доход => "дохода", _ => "записей" };
            var подсказка = с.ДнейСоЗначением == 0
                ? $"{Заглавная(полно(с))}: {что} не было ни разу из {с.ДнейВсего}"
                : $"{Заглавная(полно(с))}: обычно {Число(с.Обычно)} — середина по {с.ДнейСоЗначением} дн. из {с.ДнейВсего}, " +
                  $"когда {(_что == ЧтоВРитме.Записи ? "записи были" : _что == ЧтоВРитме.Расход ? "траты были" : "доход был")}";
            // The leading mark needs enough days and a positive value; ties with the maximum all
            // get marked.
            return new СтолбикСводки(подпись(с), с.Обычно > 0 ? ЧислоКоротко(с.Обычно) : string.Empty,
                хватает ? высота : Math.Min(высота, ВысотаСтолбика), подсказка, хватает && с.Обычно == главный && главный > 0);
        }).ToList();
    }

    /// <summary>Фразы под картой; у тех, что про конкретные дни, есть отрезок для перехода в ленту.</summary>
    private List<ФразаРитма> СобратьФразы(РитмОкна окно, ФактыРитма факты)
    {
        var фразы = new List<ФразаРитма>();
        // Without accounted days no phrases are produced at all.
        if (факты.ДнейУчёта == 0)
        {
            return фразы;
        }
        // The leading weekday requires at least 4 valued days, so a single expensive Monday cannot
        // name the pattern.
        var день = факты.ПоДнямНедели.Where(с => с.ДнейСоЗначением >= 4).OrderByDescending(с => с.Обычно).FirstOrDefault();
        if (день != null && день.Обычно > 0)
        {
            фразы.Add(new ФразаРитма(_что == ЧтоВРитме.Расход
                ? $"Дороже всего обычно {ДниНеделиПолно[день.Номер - 1]} — около {Около(день.Обычно)}."
                : _что == ЧтоВРитме.Доход
                    ? $"Больше всего обычно приходит {ВинительныйДень(день.Номер)} — около {Около(день.Обычно)}."
                    : $"Больше всего записей обычно {ВинительныйДень(день.Номер)} — {Число(день.Обычно)}."));
        }
        if (_что != ЧтоВРитме.Записи)
        {
            var что = _что == ЧтоВРитме.Расход ? "тратами" : "доходом";
            фразы.Add(new ФразаРитма(
                $"Дней с {что}: {факты.ДнейСоЗначением} из {факты.ДнейУчёта}; всего за это время — {ДСоЗнаком(факты.Всего)}."));
        }
        if (факты.СамыйБольшой is { } большой)
        {
            // Top articles for the peak day are lower-cased and appended after a colon; when there
            // are none, nothing is appended.
            var главныех = большой.Главные(_что).Count > 0
                ? ": " + string.Join(", ", большой.Главные(_что).Select(с => с.Название.ToLower(Русская)))
                : string.Empty;
            фразы.Add(new ФразаРитма(_что == ЧтоВРитме.Расход
                ? $"Самый дорогой день — {День(большой.Дата)}, {Число(большой.Расход)}{главныех}."
                : _что == ЧтоВРитме.Доход
                    ? $"Самый большой приход — {День(большой.Дата)}, {Число(большой.Доход)}{главныех}."
                    : $"Больше всего записей — {День(большой.Дата)}: {большой.Записей}.",
                Отрезок.Свой(большой.Дата, большой.Дата)));
        }
        // Plan totals are only described for money views; in the record-count view no forward
        // phrase is built.
        if (факты is { ВпередиДней: > 0, ВпередиПо: { } до } && _что != ЧтоВРитме.Записи)
        {
            фразы.Add(new ФразаРитма(
                $"Впереди по планам до {День(до)}: {Число(факты.Впереди)} — " +
                $"дней с {(_что == ЧтоВРитме.Расход ? "платежами" : "поступлениями")}: {факты.ВпередиДней}.",
                Отрезок.Свой(окно.Сегодня.AddDays(1), до)));
        }
        if (факты.ДнейБезЗаписей > 0 && !ЕстьОтбор)
        {
            var фраза = $"Дней без единой записи: {факты.ДнейБезЗаписей}";
            // The gap's feed link is widened by one day on each side, so the days just before and
            // after the gap are shown too.
            фразы.Add(факты.ДлинныйПропуск is { } пропуск
                ? new ФразаРитма($"{фраза}; самый длинный пропуск — {Дни(пропуск.С, пропуск.По)} ({пропуск.Дней} дн.).",
                    Отрезок.Свой(пропуск.С.AddDays(-1), пропуск.По.AddDays(1)))
                : new ФразаРитма(фраза + "."));
        }
        return фразы;
    }

    /// <summary>День под указателем: строка под легендой описывает его; без дня — подсказка.</summary>
    public void Навести(DateOnly? дата)
    {
        if (дата == _наведён)
        {
            return;
        }
        _наведён = дата;
        // Dates outside the window behave like no hover and restore the hint.
        var день = дата is { } д ? _окно?.Дни.FirstOrDefault(х => х.Дата == д) : null;
        if (день == null || _окно == null)
        {
            СтрокаДня = ПодсказкаСтроки;
            return;
        }
        СтрокаДня = ОписаниеДня(день);
    }

    /// <summary>Описание одного дня для строки под легендой и для выделения.</summary>
    private string ОписаниеДня(ДеньРитма день)
    {
        if (_окно == null)
        {
            return string.Empty;
        }
        var дата = день.Дата.ToString("d MMMM yyyy, dddd", Русская);
        // Plan days are described first, from their planned amounts and top articles; days outside
        // accounting are handled next.
        if (день.План && день.Записей > 0)
        {
            var статьи = string.Join(" · ", день.Главные(_что).Select(с => с.Название + " " + Д(с.Сумма)));
            return _что == ЧтоВРитме.Записи
                ? $"{дата} — запланировано записей: {день.Записей}"
                : день.Значение(_что) <= 0
                    ? $"{дата} — запланировано записей: {день.Записей}, {(_что == ЧтоВРитме.Расход ? "трат" : "поступлений")} среди них нет"
                    : $"{дата} — по планам {Д(день.Значение(_что))}" + (статьи.Length > 0 ? ":  " + статьи : string.Empty);
        }
        if (!_окно.ВУчёте(день.Дата))
        {
            // Days outside accounting are either in the future or before accounting began, told
            // apart by comparison with today.
            return день.Дата > _окно.Сегодня ? дата + " — ещё не наступил" : дата + " — до начала учёта";
        }
        if (день.Записей == 0)
        {
            return ЕстьОтбор ? дата + " — по отбору записей нет" : дата + " — ни одной записи";
        }
        if (_что == ЧтоВРитме.Записи)
        {
            return $"{дата} — записей: {день.Записей}";
        }
        var значение = день.Значение(_что);
        var главный = string.Join(" · ", день.Главные(_что).Select(с => с.Название + " " + Д(с.Сумма)));
        // A negative value means returns exceeded purchases, and the surplus is shown as a
        // positive amount.
        return значение < 0
            ? $"{дата} — записей: {день.Записей}, возвратов больше {(_что == ЧтоВРитме.Расход ? "трат" : "дохода")} на {Д(-значение)}"
            : значение == 0
                ? $"{дата} — записей: {день.Записей}, {(_что == ЧтоВРитме.Расход ? "трат" : "дохода")} нет"
                : дата + " — " + Д(значение) + (главный.Length > 0 ? ":  " + главный : string.Empty);
    }

    /// <summary>
    /// The feed opens as income only in the income view; the spending and record-count views both
    /// open it as spending, and the current filter selections go along.
    /// </summary>
    private void Перейти(Отрезок дни) =>
        ПоказатьЗаписи?.Invoke(new ПереходРитма(_что == ЧтоВРитме.Доход ? ТипСтатьи.Доход : ТипСтатьи.Расход, дни,
            _статья?.Ид, _счёт?.Ид, _участник?.Ид));

    /// <summary>Открывает день в ленте: день учёта или день с планами впереди.</summary>
    public void ОткрытьДень(DateOnly дата)
    {
        if (_окно == null)
        {
            return;
        }
        var день = _окно.Дни.FirstOrDefault(д => д.Дата == дата);
        // Only accounted days and future days with plan records open; other clicks are ignored.
        if (_окно.ВУчёте(дата) || (день is { План: true, Записей: > 0 }))
        {
            Перейти(Отрезок.Свой(дата, дата));
        }
    }

    /// <summary>Открывает в ленте дни, о которых говорит фраза.</summary>
    public void Открыть(ФразаРитма фраза)
    {
        if (фраза.Куда is { } дни)
        {
            Перейти(дни);
        }
    }

    /// <summary>
    /// Выделяет дни от <paramref name="с"/> до <paramref name="по"/>: строка итога под картой и кнопка перехода в ленту.
    /// Если в отрезке нет ни дней учёта, ни планов, выделение снимается.
    /// </summary>
    public bool ВыделитьДиапазон(DateOnly с, DateOnly по)
    {
        var окно = _окно;
        if (окно == null)
        {
            return false;
        }
        var дни = Отрезок.Свой(с, по);
        // A range is kept if it has at least one accounted day or one plan day with records;
        // otherwise the selection is cleared and false is returned.
        var записи = окно.Дни.Where(д => д.Дата >= дни.С && д.Дата <= дни.По && окно.ВУчёте(д.Дата)).ToList();
        var планы = окно.Дни.Where(д => д.Дата >= дни.С && д.Дата <= дни.По && д.План && д.Записей > 0).ToList();
        if (записи.Count == 0 && планы.Count == 0)
        {
            СнятьДиапазон();
            return false;
        }

        _диапазон = дни;
        // A single-day range reuses the hover description instead of the totals.
        if (дни.С == дни.По && окно.Дни.FirstOrDefault(д => д.Дата == дни.С) is { } единственный)
        {
            КнопкаДиапазона = "Этот день в ленте";
            СтрокаДиапазона = ОписаниеДня(единственный);
            return true;
        }

        КнопкаДиапазона = "Эти дни в ленте";
        var части = new List<string>();
        if (записи.Count > 0)
        {
            // Valued days count non-zero values, so days with net returns count too. The daily
            // average is integer division of the base total by all accounted days: 1000 over 3
            // days gives 333, formatted with Около.
            var сумма = записи.Sum(д => д.Значение(_что));
            var сЗначением = записи.Count(д => д.Значение(_что) != 0);
            var что = _что == ЧтоВРитме.Расход ? "трат" : "дохода";
            части.Add(_что == ЧтоВРитме.Записи
                ? $"дней: {записи.Count}, записей: {сумма}, без записей: {записи.Count(д => д.Записей == 0)}"
                : $"дней: {записи.Count}, {(сумма < 0 ? $"возвратов больше {что} на {Д(-сумма)}" : (_что == ЧтоВРитме.Расход ? "потрачено" : "пришло") + " " + Д(сумма))} " +
                  $"за {сЗначением} дн." + (записи.Count > 1 && сумма > 0 ? $", в среднем {Около(сумма / записи.Count)} в день" : string.Empty));
        }
        if (планы.Count > 0)
        {
            var сумма = планы.Sum(д => д.Значение(_что));
            части.Add(_что != ЧтоВРитме.Записи
                ? сумма > 0 ? "по планам впереди " + Д(сумма)
                    : $"по планам впереди записей: {планы.Sum(д => д.Записей)}, {(_что == ЧтоВРитме.Расход ? "трат" : "поступлений")} среди них нет"
                : $"по планам впереди записей: {планы.Sum(д => д.Записей)}");
        }
        // Дни writes a same-month range as "3–7 марта" and a cross-month range with both months.
        СтрокаДиапазона = $"{Дни(дни.С, дни.По)} — {string.Join("; ", части)}";
        return true;
    }

    public void СнятьДиапазон()
    {
        // Clears both the stored range and the text, which also clears ЕстьДиапазон.
        _диапазон = null;
        СтрокаДиапазона = string.Empty;
    }

    public void ОткрытьДиапазон()
    {
        // Does nothing when no range is selected.
        if (_диапазон is { } дни)
        {
            Перейти(дни);
        }
    }

    /// <summary>День недели в начале предложения: С заглавной.</summary>
    private static string Заглавная(string слово) => слово.Length == 0 ? слово : char.ToUpper(слово[0], Русская) + слово[1..];

    /// <summary>
    /// Dates, month names and counts are all formatted with the Russian culture, independent of the
    /// system locale.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");
    private static readonly string[] ДниНедели = ["пн", "вт", "ср", "чт", "пт", "сб", "вс"];
    private static readonly string[] ДниНеделиПолно = ["понедельник", "вторник", "среда", "четверг", "пятница", "суббота", "воскресенье"];

    private static string День(DateOnly дата) => дата.ToString("d MMMM", Русская);

    /// <summary>
    /// The year is never printed, and ranges within one month share the month name.
    /// </summary>
    private static string Дни(DateOnly с, DateOnly по) => с.Month != по.Month || с.Year != по.Year
        ? с.ToString("d MMMM", Русская) + " — " + по.ToString("d MMMM", Русская)
        : $"{с.Day}–{по.ToString("d MMMM", Русская)}";

    /// <summary>
    /// The number is 1 for Monday through 7 for Sunday; any value other than 1 to 6 falls back to
    /// Sunday.
    /// </summary>
    private static string ВинительныйДень(int номер) => номер switch
    {
        1 => "в понедельник",
        2 => "во вторник",
        3 => "в среду",
        4 => "в четверг",
        5 => "в пятницу",
        6 => "в субботу",
        _ => "в воскресенье"
    };
}
