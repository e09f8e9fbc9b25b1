#pragma warning disable CA1507,CA1861

using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Модель представления бюджета.</summary>
public sealed class БюджетМодель(СессияБазы сессия) : ObservableObject
{
    private readonly СессияБазы _сессия = сессия;

    // Кеш представления: Показать — это запрос и ряд подсчётов, а бюджет перерисовывается
    // от каждого чиха (ввода символа, переключения слова, движения мыши по строке).
    private Отрезок _отрезок = Полный(ВидОтрезка.Месяц, Сегодня);
    private string _подвал = string.Empty, _итогПлан = string.Empty, _итогФакт = string.Empty, _итогОстаток = string.Empty,
        _безПлана = string.Empty, _подписьВремени = string.Empty, _составПодпись = string.Empty;
    /// <summary>
    /// A negative value means no time mark, which holds until the first reload.
    /// </summary>
    private double _кольцоВремя = -1, _кольцоДоля;
    private string _кольцоТекст = string.Empty, _кольцоПодсказка = string.Empty, _единица = string.Empty;
    /// <summary>
    /// Number of decimals used for display. It keeps 2 until a base unit is read.
    /// </summary>
    private int _знаков = 2;
    private bool _итогМинус, _естьПлан, _естьБезПлана, _можноИзПрошлого, _можноПеренести, _применяем, _кольцоПерерасход;
    private readonly Свежесть _свежесть = new(сессия);
    private bool _поЗадано;
    private bool _естьДоходы, _останетсяМинус, _можноОтменитьПеренос;
    private string _подписьОтмены = string.Empty, _подсказкаПереноса = string.Empty, _итогПереноса = string.Empty;

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Сколько раз бюджет собирался с нуля.</summary>
    public int Подсчётов { get; private set; }

    /// <summary>Строки бюджета за выбранный отрезок.</summary>
    public System.Collections.ObjectModel.ObservableCollection<СтрокаБюджетаПоказ> Строки { get; } = [];

    /// <summary>
    /// Read on every use, so a period opened before midnight stops counting as current after it.
    /// </summary>
    private static DateOnly Сегодня => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>Отрезок целиком: полный месяц, полный год, и для недели полные семь дней (с выходными).</summary>
    public static Отрезок Полный(ВидОтрезка вид, DateOnly д)
    {
        // Any other kind, custom included, falls back to the single day д.
        return вид switch
        {
            ВидОтрезка.Неделя => Неделя(д),
            ВидОтрезка.Месяц => new Отрезок(new DateOnly(д.Year, д.Month, 1), new DateOnly(д.Year, д.Month, 1).AddMonths(1).AddDays(-1), вид),
            ВидОтрезка.Квартал => Квартал(д),
            ВидОтрезка.Год => new Отрезок(new DateOnly(д.Year, 1, 1), new DateOnly(д.Year, 12, 31), вид),
            _ => new Отрезок(д, д, вид),
        };
    }

    private static Отрезок Неделя(DateOnly д)
    {
        // Monday is day one: Sunday (0) maps to 6 and Monday (1) to 0, so a Wednesday (3) steps
        // back two days to its Monday.
        int смещение = ((int)д.DayOfWeek + 6) % 7; // понедельник — первый день
        DateOnly начало = д.AddDays(-смещение);
        return new Отрезок(начало, начало.AddDays(6), ВидОтрезка.Неделя);
    }

    private static Отрезок Квартал(DateOnly д)
    {
        // First month of the quarter. August (8) gives (7 / 3) * 3 + 1 = 7, so the quarter runs
        // from 1 July to 30 September.
        DateOnly начало = new(д.Year, ((д.Month - 1) / 3) * 3 + 1, 1);
        return new Отрезок(начало, начало.AddMonths(3).AddDays(-1), ВидОтрезка.Квартал);
    }

    /// <summary>Текущий открытый отрезок.</summary>
    public Отрезок Отрезок
    {
        get => _отрезок;
        private set
        {
            // The dependent properties are raised, and the data reloaded, only when the period
            // really changes.
            if (SetProperty(ref _отрезок, value))
            {
                OnPropertyChanged(nameof(Заголовок));
                OnPropertyChanged(nameof(ЭтоНеделя));
                OnPropertyChanged(nameof(ЭтоМесяц));
                OnPropertyChanged(nameof(ЭтоКвартал));
                OnPropertyChanged(nameof(ЭтоГод));
                OnPropertyChanged(nameof(ЭтоСвой));
                OnPropertyChanged(nameof(СвойС));
                OnPropertyChanged(nameof(СвойПо));
                OnPropertyChanged(nameof(ЭтоТекущий));
                Перечитать();
            }
        }
    }

    /// <summary>Подпись отрезка: «Август 2026», «1 августа — 7 августа 2026», «2026», «2 квартал 2026», «01.08.2026 — 07.08.2026».</summary>
    public string Заголовок
    {
        get
        {
            return _отрезок.Вид switch
            {
                ВидОтрезка.Месяц => char.ToUpper(_отрезок.С.ToString("MMMM", Русская)[0], Русская) + _отрезок.С.ToString("MMMM yyyy", Русская)[1..],
                ВидОтрезка.Год => _отрезок.С.Year.ToString(),
                ВидОтрезка.Квартал => $"{((_отрезок.С.Month - 1) / 3) + 1} квартал {_отрезок.С.Year}",
                ВидОтрезка.Неделя => $"{_отрезок.С:d MMMM} — {_отрезок.По:d MMMM yyyy}",
                _ => $"{_отрезок.С:dd.MM.yyyy} — {_отрезок.По:dd.MM.yyyy}",
            };
        }
    }

    /// <summary>Сколько времени отрезка прошло: дни и доля времени.</summary>
    public string ПодписьВремени
    {
        get => _подписьВремени;
        private set => SetProperty(ref _подписьВремени, value);
    }

    /// <summary>Открыта ли текущая неделя, месяц, квартал или год.</summary>
    public bool ЭтоТекущий => _отрезок.С <= Сегодня && Сегодня <= _отрезок.По;

    /// <summary>Открыта ли неделя.</summary>
    public bool ЭтоНеделя { get => _отрезок.Вид == ВидОтрезка.Неделя; set { if (value) Отрезок = Полный(ВидОтрезка.Неделя, Якорь()); } }

    /// <summary>Открыт ли месяц.</summary>
    public bool ЭтоМесяц { get => _отрезок.Вид == ВидОтрезка.Месяц; set { if (value) Отрезок = Полный(ВидОтрезка.Месяц, Якорь()); } }

    /// <summary>Открыт ли квартал.</summary>
    public bool ЭтоКвартал { get => _отрезок.Вид == ВидОтрезка.Квартал; set { if (value) Отрезок = Полный(ВидОтрезка.Квартал, Якорь()); } }

    /// <summary>Открыт ли год.</summary>
    public bool ЭтоГод { get => _отрезок.Вид == ВидОтрезка.Год; set { if (value) Отрезок = Полный(ВидОтрезка.Год, Якорь()); } }

    /// <summary>Открыт ли свой отрезок из двух дат.</summary>
    public bool ЭтоСвой { get => _отрезок.Вид == ВидОтрезка.Свой; set { if (value && !ЭтоСвой) { _поЗадано = false; Отрезок = new Отрезок(_отрезок.С, _отрезок.По, ВидОтрезка.Свой); } } }

    /// <summary>
    /// The current period anchors on today, any other on its own start. Switching kind while
    /// browsing March 2025 stays in 2025 and does not jump to today.
    /// </summary>
    private DateOnly Якорь() => ЭтоТекущий ? Сегодня : _отрезок.С;

    /// <summary>Начало своего отрезка: берёт DatePicker, считает отдельно, чтобы не сдвигаться от времени дня.</summary>
    public DateTimeOffset СвойС
    {
        get => new(_отрезок.С.ToDateTime(TimeOnly.MinValue));
        set
        {
            // value.DateTime is the offset's own clock time with no conversion, so the picked
            // calendar day is kept whatever the time zone.
            var д = DateOnly.FromDateTime(value.DateTime);
            // ПоПослеВыбораС picks the new end, taking into account whether the end was set by
            // hand.
            if (д != _отрезок.С) Отрезок = Отрезок.Свой(д, Отрезок.ПоПослеВыбораС(д, _отрезок.По, _поЗадано));
        }
    }

    /// <summary>Конец своего отрезка.</summary>
    public DateTimeOffset СвойПо
    {
        get => new(_отрезок.По.ToDateTime(TimeOnly.MinValue));
        set
        {
            var д = DateOnly.FromDateTime(value.DateTime);
            // Writing back the same date does nothing, so _поЗадано changes only when the end date
            // really moves.
            if (д == _отрезок.По) return;
            _поЗадано = true; // конец, не тронутый руками, едет за началом; руками — нет
            Отрезок = Отрезок.Свой(_отрезок.С, д);
        }
    }

    /// <summary>К прошлому отрезку, как в обычных, так и в своём периодах.</summary>
    public void Назад() => Отрезок = Сдвиг(-1);

    /// <summary>К следующему отрезку, как в обычных, так и в своём периодах.</summary>
    public void Вперёд() => Отрезок = Сдвиг(1);

    /// <summary>К сегодняшнему.</summary>
    public void Сегодняшний() => Отрезок = Полный(_отрезок.Вид == ВидОтрезка.Свой ? ВидОтрезка.Месяц : _отрезок.Вид, Сегодня);

    private Отрезок Сдвиг(int шаг)
    {
        // Inclusive day count, so a custom span of days 1–10 is 10 days long, and one step forward
        // gives days 11–20 with no gap or overlap.
        int длина = _отрезок.По.DayNumber - _отрезок.С.DayNumber + 1; // своя длина, не обычный шаг: иначе сдвиг съедал куски

        return _отрезок.Вид == ВидОтрезка.Свой
            ? new Отрезок(_отрезок.С.AddDays(шаг * длина), _отрезок.По.AddDays(шаг * длина), ВидОтрезка.Свой)
            : Полный(_отрезок.Вид, шаг >= 0 ? _отрезок.По.AddDays(1) : _отрезок.С.AddDays(-1));
    }

    /// <summary>
    /// Six previous periods, nearest first.
    /// </summary>
    private List<(DateOnly, DateOnly)> Прошлые()
    {
        // Шесть прошлых, от ближайшего: нужны для средних и для подсказок «откуда брать».
        // Свой отрезок откатывается на свою длину, обычный — на свой вид.
        var список = new List<(DateOnly, DateOnly)>();
        Отрезок о = _отрезок;
        for (int i = 0; i < 6; i++)
        {
            int длина = о.По.DayNumber - о.С.DayNumber + 1;
            // A custom period steps back by its own length, a standard one to the period holding
            // the day before its start.
            о = о.Вид == ВидОтрезка.Свой ? new Отрезок(о.С.AddDays(-длина), о.По.AddDays(-длина), ВидОтрезка.Свой) : Полный(о.Вид, о.С.AddDays(-1));
            список.Add((о.С, о.По));
        }

        return список;
    }

    /// <summary>Доля потраченного от плана на кольце.</summary>
    public double КольцоДоля { get => _кольцоДоля; private set => SetProperty(ref _кольцоДоля, value); }

    /// <summary>Доля времени отрезка на кольце; отрицательное — чёрточки нет, когда отрезок не текущий.</summary>
    public double КольцоВремя { get => _кольцоВремя; private set => SetProperty(ref _кольцоВремя, value); }

    /// <summary>Доля плана на кольце в процентах.</summary>
    public string КольцоТекст { get => _кольцоТекст; private set => SetProperty(ref _кольцоТекст, value); }

    /// <summary>Словами про кольцо — оно только кругляшек без подписи.</summary>
    public string КольцоПодсказка { get => _кольцоПодсказка; private set => SetProperty(ref _кольцоПодсказка, value); }

    /// <summary>За план перетрачено.</summary>
    public bool КольцоПерерасход { get => _кольцоПерерасход; private set => SetProperty(ref _кольцоПерерасход, value); }

    /// <summary>План подотчётных строк.</summary>
    public string ИтогПлан { get => _итогПлан; private set => SetProperty(ref _итогПлан, value); }

    /// <summary>Факт по тем же строкам.</summary>
    public string ИтогФакт { get => _итогФакт; private set => SetProperty(ref _итогФакт, value); }

    /// <summary>Сколько от плана останется.</summary>
    public string ИтогОстаток { get => _итогОстаток; private set => SetProperty(ref _итогОстаток, value); }

    /// <summary>Перетрата — остаток красный.</summary>
    public bool ИтогМинус { get => _итогМинус; private set => SetProperty(ref _итогМинус, value); }

    private string _итогДоходов = string.Empty;
    /// <summary>Строка доходов отрезка: план, пришедшее и сколько останется по плану.</summary>
    public string ИтогДоходов
    {
        get => _итогДоходов;
        private set { SetProperty(ref _итогДоходов, value); OnPropertyChanged(nameof(ЕстьИтогДоходов)); }
    }

    /// <summary>Есть ли что показать в строке доходов.</summary>
    public bool ЕстьИтогДоходов => _итогДоходов.Length > 0;

    /// <summary>В отрезке есть хоть один доход — план или полученное.</summary>
    public bool ЕстьДоходы { get => _естьДоходы; private set => SetProperty(ref _естьДоходы, value); }

    /// <summary>По плану доходов и расходов останется минус.</summary>
    public bool ОстанетсяМинус { get => _останетсяМинус; private set => SetProperty(ref _останетсяМинус, value); }

    /// <summary>
    /// Set only by СобратьПолучателей or the setters; null until the first reload fills the lists.
    /// </summary>
    private ПунктПолучателя _получательДоходов = null!, _получательРасходов = null!;

    /// <summary>Куда можно переносить остатки доходов.</summary>
    public System.Collections.ObjectModel.ObservableCollection<ПунктПолучателя> ПолучателиДоходов { get; } = [];

    /// <summary>Куда можно переносить остатки расходов.</summary>
    public System.Collections.ObjectModel.ObservableCollection<ПунктПолучателя> ПолучателиРасходов { get; } = [];

    /// <summary>Куда переносится остаток доходов.</summary>
    public ПунктПолучателя ПолучательДоходов { get => _получательДоходов; set => ВыбратьПолучателя(ref _получательДоходов, value, true); }

    /// <summary>Куда переносится остаток расходов.</summary>
    public ПунктПолучателя ПолучательРасходов { get => _получательРасходов; set => ВыбратьПолучателя(ref _получательРасходов, value, false); }

    private void ВыбратьПолучателя(ref ПунктПолучателя поле, ПунктПолучателя значение, bool доход)
    {
        // A null, as a selector may send while its list is being cleared, is ignored so the stored
        // choice survives a reload.
        if (ReferenceEquals(поле, значение) || значение is null) return;
        поле = значение;
        OnPropertyChanged(доход ? nameof(ПолучательДоходов) : nameof(ПолучательРасходов));
        if (_применяем) return; // перечитка и обновление строп выбирают то же самое — сохранять нечего

        using var ctx = _сессия.СоздатьКонтекст();
        Data.СлужбаБюджета служба = new(ctx);
        // The "same lines" item has a null Ид and is stored as no target.
        служба.ВыбратьПолучателя(доход, значение.Ид is { } ид ? (значение.Вид, ид) : null);
        Перечитать();
    }

    private void СобратьПолучателей(Data.БюджетОтрезка б, Data.СлужбаБюджета служба)
    {
        // The fields are filled by ref, bypassing the setters, so the choice is not saved again.
        // The change notices are raised by hand just below.
        Заполнить(ПолучателиДоходов, true, ref _получательДоходов);
        Заполнить(ПолучателиРасходов, false, ref _получательРасходов);
        OnPropertyChanged(nameof(ПолучательДоходов));
        OnPropertyChanged(nameof(ПолучательРасходов));

        void Заполнить(System.Collections.ObjectModel.ObservableCollection<ПунктПолучателя> список, bool доход, ref ПунктПолучателя выбран)
        {
            список.Clear();
            // This item is always first and has a null Ид, which makes list[0] the fallback
            // choice.
            список.Add(new ПунктПолучателя(ВидСтрокиБюджета.Статья, null, "в те же строки"));
            foreach (СтрокаБюджетаОтрезка с in б.Строки.Where(с => с.Доход == доход))
            {
                // Lines marked БезУточнения are never offered as transfer targets.
                if (!с.БезУточнения) список.Add(new ПунктПолучателя(с.Вид, с.Ид, с.Название));
            }

            (ВидСтрокиБюджета, Guid)? цель = служба.ПолучательПереноса(доход);
            // With a stored target, the match is on both kind and id. Without one, the "same
            // lines" item (null Ид) is chosen.
            выбран = список.FirstOrDefault(п => цель is { } ц ? Совпадает(п, ц) : п.Ид is null);
            // Clearing the stored target lets the fallback below take over on every later reload
            // too.
            if (выбран is null && цель.HasValue) служба.ВыбратьПолучателя(доход, null); // прежний получатель пропал из строк
            выбран ??= список[0];
        }

        static bool Совпадает(ПунктПолучателя п, (ВидСтрокиБюджета, Guid) ц) => п.Вид == ц.Item1 && п.Ид == ц.Item2;
    }

    /// <summary>Итог последнего переноса или его отмены словами.</summary>
    public string ИтогПереноса
    {
        get => _итогПереноса;
        private set { if (SetProperty(ref _итогПереноса, value)) OnPropertyChanged(nameof(ЕстьИтогПереноса)); }
    }

    /// <summary>Есть ли что сказать про перенос.</summary>
    public bool ЕстьИтогПереноса => _итогПереноса.Length > 0;

    /// <summary>«Ещё N потрачено по строкам без плана — они не в итоге».</summary>
    public string БезПлана { get => _безПлана; private set => SetProperty(ref _безПлана, value); }

    /// <summary>По строкам без плана что-то потрачено, а план есть.</summary>
    public bool ЕстьБезПлана { get => _естьБезПлана; private set => SetProperty(ref _естьБезПлана, value); }

    /// <summary>Есть хоть одна запись бюджета.</summary>
    public bool ЕстьПлан { get => _естьПлан; private set { SetProperty(ref _естьПлан, value); OnPropertyChanged(nameof(НетПлана)); } }

    /// <summary>Обратная ЕстьПлан.</summary>
    public bool НетПлана => !_естьПлан;

    /// <summary>Есть ли план в прошлом отрезке.</summary>
    public bool МожноИзПрошлого { get => _можноИзПрошлого; private set => SetProperty(ref _можноИзПрошлого, value); }

    /// <summary>Есть ли что переносить из прошлого в этот.</summary>
    public bool МожноПеренести { get => _можноПеренести; private set => SetProperty(ref _можноПеренести, value); }

    /// <summary>Можно ли снять перенос из прошлого отрезка в этот.</summary>
    public bool МожноОтменитьПеренос { get => _можноОтменитьПеренос; private set => SetProperty(ref _можноОтменитьПеренос, value); }

    /// <summary>Имя прошлого отрезка на кнопке отмены — так видно, что снимать.</summary>
    public string ПодписьОтмены { get => _подписьОтмены; private set => SetProperty(ref _подписьОтмены, value); }

    /// <summary>Снять перенос из прошлого отрезка в этот.</summary>
    public void ОтменитьПеренос()
    {
        using var ctx = _сессия.СоздатьКонтекст();
        // The previous period is taken the same way as in ПеренестиОстатки, so the undo covers the
        // same pair of periods.
        Отрезок про = Сдвиг(-1);
        var (убрано, смешано) = new Data.СлужбаБюджета(ctx).ОтменитьПеренос(про.С, про.По, _отрезок.С, _отрезок.По);
        Перечитать();
        ИтогПереноса = убрано == 0
            ? "Отменять нечего"
            : $"Перенос из «{про.Заголовок}» отменён, строк: {убрано}" +
              (смешано.Count == 0 ? "" : ". Проверьте глазами: " + string.Join(", ", смешано) + " — их перенесла прежняя версия программы, и если план строке поставил сам перенос, в ней остался план прошлого отрезка");
    }

    /// <summary>Подсказка про перенос словами: что в него войдёт, почему кнопки бывают серыми.</summary>
    public string ПодсказкаПереноса { get => _подсказкаПереноса; private set => SetProperty(ref _подсказкаПереноса, value); }

    /// <summary>Подвал под таблицей: план и потраченное за отрезок.</summary>
    public string Подвал { get => _подвал; private set => SetProperty(ref _подвал, value); }

    /// <summary>Символ или код базовой единицы учёта.</summary>
    public string Единица { get => _единица; private set => SetProperty(ref _единица, value); }

    /// <summary>Словами: что сейчас в составе, чтобы не открывать выбор без нужды.</summary>
    public string СоставПодпись { get => _составПодпись; private set => SetProperty(ref _составПодпись, value); }

    /// <summary>Пересчитать отрезок, если посчитанное устарело.</summary>
    public void Перечитать()
    {
        // The transfer result is cleared on every reload, even a cached one. Callers set
        // ИтогПереноса only after calling Перечитать.
        ИтогПереноса = string.Empty;
        // Nothing is recomputed while the cache still holds this period.
        if (_свежесть.Свежо(_отрезок)) return;
        var ключ = _свежесть.Начать();
        ПеречитатьВнутри();
        _свежесть.Посчитано(ключ, _отрезок);
    }

    public void ПеречитатьЗаново()
    {
        // Drops the cache so the next reload reads the data again even though the period has not
        // changed.
        _свежесть.Сбросить();
        Перечитать();
    }

    private void ПеречитатьВнутри()
    {
        Подсчётов++;
        // Reads _знаков at each call, so the value set a few lines below applies to every amount.
        string Д(long s) => Деньги.Показать(s, _знаков);

        using var ctx = _сессия.СоздатьКонтекст();
        ЕдиницаУчёта? ед = new СлужбаЕдиниц(ctx).Базовая();
        // Two decimals are used when no base unit is set.
        _знаков = ед?.ЗнаковПослеЗапятой ?? 2;
        // The symbol is preferred, then the code, and an empty string when there is no unit.
        Единица = ед == null ? string.Empty : ед.Символ.Length > 0 ? ед.Символ : ед.Код;

        Data.СлужбаБюджета служба = new(ctx);
        var б = служба.Показать(_отрезок.С, _отрезок.По, Прошлые(), Сегодня);

        // Zero when the period has no days, so the division never runs on zero.
        double доля = б.ДнейВсего == 0 ? 0 : (double)б.ДнейПрошло / б.ДнейВсего;

        // While this is true, Применить and ВыбратьПолучателя save nothing. The rebuilt rows and
        // the refilled recipient lists echo their values back while they are being recreated.
        _применяем = true; // строки пересоздаются, их выбор в это время не сохраняется
        Строки.Clear();
        bool подкраска = Настройки.ПодкраскаСтрок.Включена(ctx);
        // Colours are loaded only when row tinting is on. Otherwise both maps are null and rows
        // get no fill.
        var цветСтатей = подкраска ? Настройки.ПодкраскаСтрок.ЦветаСтатей([.. ctx.Статьи.AsNoTracking()]) : null;
        var цветПроектов = подкраска ? Настройки.ПодкраскаСтрок.ЦветаПроектов([.. ctx.Проекты.AsNoTracking()]) : null;
        foreach (СтрокаБюджетаОтрезка с in б.Строки)
        {
            var цвета = с.Вид == ВидСтрокиБюджета.Проект ? цветПроектов : цветСтатей;
            Строки.Add(new СтрокаБюджетаПоказ(this, с, _знаков, Единица, доля) {
                ЗаливкаСтроки = Подкраска.Кисть(цвета?.GetValueOrDefault(с.Ид), 64),
            });
        }

        СобратьПолучателей(б, служба);
        _применяем = false;

        ЕстьПлан = б.ЕстьПлан;
        ИтогПлан = Д(б.ПланВсего);
        ИтогФакт = Д(б.ФактПоПлановым);
        long остаток = б.ПланВсего - б.ФактПоПлановым;
        // This can go above 1 on overspend. A plan of 1000 against 1250 spent gives 1.25, shown as
        // "125%". Without a plan it is 0 and the text stays empty.
        double доляКольца = б.ПланВсего > 0 ? (double)б.ФактПоПлановым / б.ПланВсего : 0;
        КольцоДоля = доляКольца;
        КольцоТекст = б.ПланВсего > 0 ? Math.Round(доляКольца * 100).ToString("0", Русская) + "%" : string.Empty;
        КольцоПерерасход = б.ПланВсего > 0 && б.ФактПоПлановым > б.ПланВсего;
        int длина = _отрезок.По.DayNumber - _отрезок.С.DayNumber + 1;
        // Today counts as a passed day. On the 10th of a 31-day month this gives 10 / 31 ≈ 0.32.
        // It is −1 outside the current period, which hides the mark on the ring.
        double время = ЭтоТекущий && длина > 0 ? (double)(Сегодня.DayNumber - _отрезок.С.DayNumber + 1) / длина : -1;
        КольцоВремя = время;
        // Without a spending plan the ring carries no tooltip.
        КольцоПодсказка = б.ПланВсего == 0 ? string.Empty : $"Потрачено {КольцоТекст} плана расходов" + (время >= 0 ? $"; отрезка прошло {Math.Round(время * 100)}% — это чёрточка на кольце." : ".");
        ИтогМинус = остаток < 0;
        // The sign is a separate "−" in front of the absolute amount, because the formatter is
        // given only non-negative sums.
        ИтогОстаток = (остаток < 0 ? "−" : string.Empty) + Д(Math.Abs(остаток));
        // Unplanned spending is reported only when a plan exists. Without one, everything is
        // unplanned and the footer already shows it.
        ЕстьБезПлана = б.ФактБезПлана > 0 && б.ЕстьПлан;
        ЕстьДоходы = б.Доходы.Any();
        ИтогДоходов = !б.ЕстьПланДоходов ? (ЕстьДоходы ? $"Доходы: пришло {Д(б.ФактДоходов)} {Единица}, плана нет" : string.Empty)
            : $"Доходы: ждём {Д(б.ПланДоходов)} {Единица}, пришло {Д(б.ФактДоходов)}" +
              (б.ПланВсего > 0 ? $"   ·   по плану останется {(б.ОстанетсяПоПлану < 0 ? "−" : string.Empty)}{Д(Math.Abs(б.ОстанетсяПоПлану))} {Единица}" : string.Empty);
        // The minus warning needs both an income plan and a spending plan.
        ОстанетсяМинус = б.ЕстьПланДоходов && б.ПланВсего > 0 && б.ОстанетсяПоПлану < 0;
        БезПлана = $"Ещё {Д(б.ФактБезПлана)} {Единица} потрачено по строкам без плана — они не в итоге.";
        // Zero days means not started; all days passed means finished.
        ПодписьВремени = б.ДнейПрошло == 0 ? "ещё не начался"
            : б.ДнейПрошло >= б.ДнейВсего ? "закончился" : $"прошло {б.ДнейПрошло} из {б.ДнейВсего} дней · {доля * 100:0}% времени";

        Отрезок про = Сдвиг(-1);
        МожноИзПрошлого = служба.ЕстьПланНа(про.С, про.По);
        МожноПеренести = б.Строки.Any(с => с.ЕстьОстатокПрошлого);
        МожноОтменитьПеренос = служба.ЕстьПеренос(про.С, про.По, _отрезок.С, _отрезок.По);
        ПодписьОтмены = $"Отменить перенос из «{про.Заголовок}»";
        Отрезок впр = Сдвиг(1);
        // The hints are checked in order of precedence: transfer possible, no plan in the previous
        // period, already transferred, and finally nothing left over.
        ПодсказкаПереноса = МожноПеренести
            ? "К плану каждой строки прибавить остаток прошлого отрезка: неистраченное и недобор дохода — плюсом, перерасход — минусом. Строке без плана — план прошлого плюс остаток. Из одного отрезка переносится один раз. Куда переносить — стрелка рядом: " +
              "в те же строки или в одну копилку."
            : !МожноИзПрошлого ? $"Переносить сюда нечего: в «{про.Заголовок}» плана не было. Кнопка переносит остатки ПРОШЛОГО отрезка в открытый — остатки «{_отрезок.Заголовок}» перенесутся, когда откроете «{впр.Заголовок}» стрелкой вправо и нажмёте её там."
            : МожноОтменитьПеренос ? $"Из «{про.Заголовок}» уже перенесено — второй раз не переносится, чтобы остатки не удвоились. Передумали, куда переносить, — стрелка рядом: «{ПодписьОтмены}», и переносите заново."
            : $"Из «{про.Заголовок}» переносить нечего: план сошёлся с фактом (у доходов переносится только недобор). Остатки «{_отрезок.Заголовок}» переносятся, когда открыт «{впр.Заголовок}».";
        var (статьи, проекты) = служба.Состав();
        СоставПодпись = служба.СоставВыбран
            ? $"В составе: статей {статьи.Count}, проектов {проекты.Count}"
            : "В составе пока статьи расходов и доходов верхнего уровня — выберите свои";

        Подвал = б.ЕстьПлан
            ? $"План {Д(б.ПланВсего)} {Единица}   ·   потрачено {Д(б.ФактВсего)} {Единица}"
            : $"Плана на этот отрезок нет   ·   потрачено {Д(б.ФактВсего)} {Единица}";
    }

    /// <summary>Валидно ли выражение плана; пустое — допустимо (его сотрут).</summary>
    public bool МожноЗаписатьПлан(string текст)
        => string.IsNullOrWhiteSpace(текст) || Калькулятор.РазобратьИлиПосчитать(текст, _знаков, out long s) && s >= 0;

    /// <summary>Сохранить план строки; пустое поле ставит нуль.</summary>
    public void Применить(СтрокаБюджетаПоказ строка, string текст)
    {
        // Edits that arrive while rows are being rebuilt are ignored.
        if (_применяем) return;
        long сумма = 0;
        // Unparsable or negative text is dropped without saving. Blank text saves zero.
        if (текст.Trim().Length > 0 && (!Калькулятор.РазобратьИлиПосчитать(текст, _знаков, out сумма) || сумма < 0)) return;

        using var ctx = _сессия.СоздатьКонтекст();
        new Data.СлужбаБюджета(ctx).Поставить(_отрезок.С, _отрезок.По, строка.Вид, строка.Ид, сумма);
        // The period is unchanged after a plan edit, so the cache is dropped to force a recount.
        ПеречитатьЗаново();
    }

    /// <summary>Прикидка из прошлых отрезков.</summary>
    public int ЗаполнитьИзОбычного()
    {
        using var ctx = _сессия.СоздатьКонтекст();
        Data.СлужбаБюджета служба = new(ctx);
        int поставлено = служба.ЗаполнитьИзОбычного(служба.Показать(_отрезок.С, _отрезок.По, Прошлые(), Сегодня));
        Перечитать();
        return поставлено;
    }

    /// <summary>Размножить план прошлого отрезка в текущий отрезок.</summary>
    public int КакВПрошлом()
    {
        using var ctx = _сессия.СоздатьКонтекст();
        Отрезок про = Сдвиг(-1);
        int поставлено = new Data.СлужбаБюджета(ctx).СкопироватьИз(про.С, про.По, _отрезок.С, _отрезок.По);
        Перечитать();
        return поставлено;
    }

    /// <summary>Перенести неистраченное из прошлого отрезка в план текущего.</summary>
    public (int перенесено, int пропущено) ПеренестиОстатки()
    {
        using var ctx = _сессия.СоздатьКонтекст();
        Отрезок про = Сдвиг(-1);
        (int перенесено, int пропущено) результат = new Data.СлужбаБюджета(ctx).ПеренестиОстатки(про.С, про.По, _отрезок.С, _отрезок.По, Сегодня);
        Перечитать();
        ИтогПереноса = результат.перенесено == 0 && результат.пропущено == 0
            ? "Переносить из прошлого отрезка нечего"
            : $"Перенесено строк: {результат.перенесено}" + (результат.пропущено > 0 ? $"; пропущено: {результат.пропущено} — уже перенесено или план ушёл бы в ноль" : string.Empty);
        return результат;
    }

    /// <summary>Снести план отрезка целиком.</summary>
    public void СтеретьПлан()
    {
        using var ctx = _сессия.СоздатьКонтекст();
        Data.СлужбаБюджета служба = new(ctx);
        using var транзакция = ctx.Database.BeginTransaction(); // стираются все строки или ни одной
        // Only lines that have a plan are written, each set to zero.
        foreach (СтрокаБюджетаПоказ с in Строки.Where(с => с.ЕстьПлан).ToList()) служба.Поставить(_отрезок.С, _отрезок.По, с.Вид, с.Ид, 0);
        транзакция.Commit();
        Перечитать();
    }

    /// <summary>Начать выбор состава бюджета: какие статьи и какие проекты в него входят.</summary>
    public ВыборСостава НачатьВыборСостава()
    {
        // The context is disposed on return, so ВыборСостава can use it only inside its
        // constructor.
        using var ctx = _сессия.СоздатьКонтекст();
        return new ВыборСостава(ctx);
    }

    public void ПринятьСостав(ВыборСостава выбор)
    {
        using var ctx = _сессия.СоздатьКонтекст();
        Data.СлужбаБюджета служба = new(ctx);
        // Состав сбрасывается, только если просили стандарт и выбор с ним совпадает:
        // верхние статьи расходов и доходов, без проектов.
        bool вернутьСтандарт = выбор.ВернутьСтандарт
                            && выбор.Статьи.All(с => с.Выбрана == (с.Уровень == 0))
                            && выбор.Доходы.All(с => с.Выбрана == (с.Уровень == 0))
                            && выбор.Проекты.All(п => !п.Выбрана);
        // Any other selection is stored as an explicit list, even one that happens to equal the
        // default, unless a return to the default was asked for.
        if (вернутьСтандарт) служба.СброситьСостав();
        else служба.ВыбратьСостав([.. выбор.Статьи.Concat(выбор.Доходы).Where(с => с.Выбрана).Select(с => с.Ид)],
                                  [.. выбор.Проекты.Where(п => п.Выбрана).Select(п => п.Ид)]);
        Перечитать();
    }
}
