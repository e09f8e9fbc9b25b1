using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.App.Обновления;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Мессенджер;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    private const int ДнейВРеестре = 45;
    private Горизонт _горизонтПланов;
    private bool _архивВПанели;
    private bool _естьАрхивныеСчета;
    private bool _естьАрхивныеСтатьи;
    private СтрокаСчёта? _отборСчёта;
    private СтрокаОтбораСтатьи? _отборСтатьи;
    private bool _перечитываем;
    private bool _панельСвёрнута;
    private ВидПанели _видПанели = ВидПанели.Светофор;
    private CybeRio.Core.ТипСтатьи _типСтатей;
    private Раздел _раздел = Раздел.Главная;
    private double _ширинаДенег = -1;
    private double _ширинаВложений = -1;
    private СтрокаРеестра? _выбранная;
    private ОписаниеВерсии? _обновление;

    private IBrush? _кистьКартинкиБазы;
    private int _отчёт;
    public const int ВкладкаВкладов = 13;
    public const int ВкладкаТегов = 14;
    private int _сверяемых;
    private ПунктГруппы? _группаПанели;
    private bool _собираемГруппыПанели;
    private bool _поискПанелиОткрыт;
    private Отрезок _отборДат = Отрезок.Месяц(DateOnly.FromDateTime(DateTime.Today));
    private bool _всёВремя;
    private bool _помнитьПериод;
    private string _выборПериода = "месяц";
    private Отрезок _отрезокВыбора;
    private bool _компактно;
    private СтрокаОтбораПроекта? _отборПроекта;
    private ПунктВидаЗаписей _отборВида = _видыЗаписей[0];
    private bool _естьТеги;
    private bool _лентаДолга;
    private Guid? _видПроверенУ;
    private bool _входящиеСкрыты;
    private bool _отборЗаменяет;
    private bool _плотныеСтроки;
    private bool _статьиВместе;
    private DispatcherTimer? _поискНеСпеша;
    private bool _давниеПоказаны;
    private int _давних;
    private DateOnly? _давниеС;
    private (long База, DateOnly Состояние)? _скороПосчитано;
    private const int ЗаписейДляПлашки = 15000;
    private bool _итогиСкрыты;
    private bool _окраскаРасходов;
    private bool _знакСерым;
    private bool _выходныеСтрокой;
    private bool _планыЗакреплены;
    private СтрокаРеестра? _шапкаПланов;
    private bool _секундыВремени;
    private bool _годВЛенте;
    private bool _своёДело;
    private bool _режимКвартиры, _режимСроков, _режимГаража, _режимПитомцев, _режимСемьи, _режимГлубины;
    private bool _толькоКвартира;
    private bool _основныеОтчёты;
    private bool _раскладкаНеЗаписана;
    private bool _таблицей;
    private bool _переводОднойСтрокой;
    private (double Куда, double Счёт, double Слово, double ИзСчёта, double Тег) _долиПолосы;
    private double _ширинаТовара;
    private double _ширинаСектораСчёта;
    private string _подсказкаПолосы;
    private double _ширинаВещей;
    private bool _плашкаСКнопкой;
    private DispatcherTimer? _таймерПлашки;
    public const int СекундПлашки = 12;
    private ДействиеОтмены? _названоПовтор;
    private (string Действие, string Цель) _частиПовтора;
    private ДействиеОтмены? _названо;
    private (string Действие, string Цель) _частиНазванного;
    private ДействиеОтмены? _действиеПлашки;
    private bool _плашкаСПовтором;
    private bool _естьЗагружаемые;
    private bool _грузимКурсы;
    private bool _групповойПодсчёт;
    private int _отмеченоЗаписей;
    private DateOnly _деньЗаведения;
    private bool _перечитатьОтложено;
    private int _перечитано;
#if ПОВТОР // построено: _лентаПрочитана в ГлавнаяМодель.ПосчитатьВыделенное.cs
    private (long Кол, DateOnly Макс)? _лентаПрочитана;
#endif
    private ДанныеПоиска? _данныеПоиска;
    private readonly HashSet<DateOnly> _свёрнутыеДни = [];
    private bool _вперёдСвёрнуто;
    private bool _планыСвёрнуты;
    private int _плановВперёд = 31;
    private bool _аватарки;
    private int _знаковДатыСобрано;
    private Dictionary<Guid, Bitmap> _аватарыУчастников = [];
    private bool _аватаркиУстарели = true;
    private List<СтрокаСчёта> _всеСчета;
    private List<СтрокаОтбораСтатьи> _всеСтатьи;
    private List<СтрокаОтбораПроекта> _всеПроекты;
    private HashSet<Guid> _свёрнутыеСчетаПанели;
    private HashSet<Guid> _свёрнутыеСтатьиПанели;
    private HashSet<Guid> _свёрнутыеПроектыПанели;
    private string _поиск;
    private string _капиталРубли;
    private string _капиталБезЦены;
    private string _капиталКопейки;
    private string _подписьДолей;
    private string _подвал;
    private IReadOnlyList<string> _конфликтныеКопии;
    private CybeRio.Data.Настройки.ВидОформления _оформление;
    private ЦветоваяСхема _схема;
    private HashSet<Guid> _ждутСверки;
    private string _поискПанели;
    private string _подписьПоискаПанели;
    private string _символПанели;
    private string _переходНеНашёл;
#if ПОВТОР // построено: _боты, _состояния в ГлавнаяМодель.ОтобратьПоПлашке.cs
    private readonly Dictionary<string, ПриёмБота> _боты = [];
    private readonly Dictionary<string, string> _состояния = [];
#endif
    private string _состояниеБота;
    private string _входящиеПодпись;
    private List<Guid> _показанныеИды;
    private string _старшеОкна;
    private string _срокиНаступили;
    private IReadOnlyList<СтрокаСкоро> _скоро;
    private List<string> _ключиСкоро;
    private ВидимостьСтолбцов _столбцы;
    private CybeRio.Data.Настройки.СоставКапитала.Части _составКапитала;
    private string _подписьКапитала;
    private string _подсказкаКапитала;
    private HashSet<Раздел> _убраныВидом;
    private IReadOnlyList<МестоКолонки> _раскладка;
    private Плотность _плотность;
    private СортировкаТаблицы _сортировка;
    private bool _кКонцуТаблицы;
    private double _ширинаПолосы;
    private string _плашкаОтмены;
    private readonly ConditionalWeakTable<ДействиеОтмены, StrongBox<Раздел>> _разделыДействий = new();
    private DateTime _плашкаСменилась;
    private IReadOnlyDictionary<Guid, DateOnly> _безКурсаС;
    private string _итогВыделенного;
    private string _послеЗаписи;
    private Dictionary<Guid, ЗаписаноВперёд> _вперёд;
    private readonly Dictionary<DateOnly, List<СтрокаРеестра>> _спрятанныеДни = [];
    private HashSet<Guid> _идыВперёд;
    private readonly HashSet<Guid> _раскрытыеЧеки = [];
    private string _символБазовой;
    private int _знаковБазовой;

    public СессияБазы Сессия { get; }
    public string ИмяБазы { get; }
    public string ЗаголовокОкна => $"{ОПрограмме.Название} {ОПрограмме.Номер} — {Сессия.Путь}";
    public ОписаниеВерсии? Обновление
    {
        get => _обновление;
        set
        {
            // The derived update properties are raised only when the value actually changes.
            if (SetProperty(ref _обновление, value))
            {
                OnPropertyChanged(nameof(ЕстьОбновление));
                OnPropertyChanged(nameof(ТекстОбновления));
                OnPropertyChanged(nameof(МожноУстановить));
            }
        }
    }
    public bool ЕстьОбновление => _обновление != null;
    public IReadOnlyList<string> КонфликтныеКопии
    {
        get => _конфликтныеКопии;
        set
        {
            if (SetProperty(ref _конфликтныеКопии, value))
            {
                OnPropertyChanged(nameof(ЕстьКонфликтныеКопии));
                OnPropertyChanged(nameof(ТекстКонфликтныхКопий));
            }
        }
    }
    /// <summary>
    /// _конфликтныеКопии is dereferenced without a null check, so it must be assigned a list
    /// (possibly empty) before these properties are read.
    /// </summary>
    public bool ЕстьКонфликтныеКопии => _конфликтныеКопии.Count > 0;
    /// <summary>
    /// An empty list gives empty text. One copy names that file. Several give the count plus the
    /// first file name as an example.
    /// </summary>
    public string ТекстКонфликтныхКопий => _конфликтныеКопии.Count == 0
        ? string.Empty
        : (_конфликтныеКопии.Count == 1
              ? $"Рядом с базой лежит её конфликтная копия от службы синхронизации — «{Path.GetFileName(_конфликтныеКопии[0])}». "
              : $"Рядом с базой лежат её конфликтные копии от службы синхронизации ({_конфликтныеКопии.Count}), например «{Path.GetFileName(_конфликтныеКопии[0])}». ")
          + "Так бывает, когда базу меняли на двух компьютерах одновременно: часть записей может быть только в копии. Ничего не удаляйте — откройте копию двойным щелчком и сравните; недостающие записи переносятся пакетом обмена.";
    public string ТекстОбновления => _обновление == null
        ? string.Empty
        : "Вышла версия " + _обновление.Версия + (string.IsNullOrWhiteSpace(_обновление.ЧтоНового) ? string.Empty : " — " + _обновление.ЧтоНового.Trim());
    /// <summary>
    /// Install is offered only when an update is known, the updater is installed, and the update
    /// has a download address for this machine.
    /// </summary>
    public bool МожноУстановить => _обновление != null && ПроверкаОбновлений.Установлена && _обновление.АдресДляЭтойМашины() != null;
    public string ПодсказкаБазы => "База «" + ИмяБазы + "»: другая база, пакет обмена, пароль, проверка · " + ОПрограмме.Подпись;
    public IBrush? КистьКартинкиБазы
    {
        get => _кистьКартинкиБазы;
        private set
        {
            if (SetProperty(ref _кистьКартинкиБазы, value))
                OnPropertyChanged(nameof(ЕстьКартинкаБазы));
        }
    }
    public bool ЕстьКартинкаБазы => _кистьКартинкиБазы != null;
    private void ПрочитатьКартинкуБазы(КонтекстБазы база)
    {
        var байты = CybeRio.Data.Настройки.КартинкаБазы.Прочитать(база);
        КистьКартинкиБазы = КистьИзБайтов(байты!);
    }
    /// <summary>
    /// Returns an empty string on success or a user-facing message when the bytes do not decode as
    /// an image. The image is scaled to 256 pixels wide and re-encoded as PNG before storing, so
    /// the database never holds the raw file.
    /// </summary>
    public string ПоставитьКартинкуБазы(byte[] байты)
    {
        byte[] png;
        try
        {
            using var поток = new MemoryStream(байты);
            using var картинка = Bitmap.DecodeToWidth(поток, 256, BitmapInterpolationMode.HighQuality);
            using var выход = new MemoryStream();
            картинка.Save(выход, new PngBitmapEncoderOptions());
            png = выход.ToArray();
        }
        catch
        {
            return "Файл не открылся как картинка. Подойдут PNG, JPEG, BMP, GIF, WebP.";
        }
        // The write and the read use separate contexts, so the brush is built from what was
        // actually stored, not from the local PNG bytes.
        using (var контекст = Сессия.СоздатьКонтекст())
            CybeRio.Data.Настройки.КартинкаБазы.Записать(контекст, png);
        using (var контекст = Сессия.СоздатьКонтекст())
            ПрочитатьКартинкуБазы(контекст);
        return string.Empty;
    }
    /// <summary>
    /// Stores the bytes without decoding or resizing. The caller must pass PNG data already sized
    /// for display.
    /// </summary>
    public void ПоставитьГотовуюКартинкуБазы(byte[] png)
    {
        using (var контекст = Сессия.СоздатьКонтекст())
            CybeRio.Data.Настройки.КартинкаБазы.Записать(контекст, png);
        using (var контекст = Сессия.СоздатьКонтекст())
            ПрочитатьКартинкуБазы(контекст);
    }
    public void УбратьКартинкуБазы()
    {
        using (var контекст = Сессия.СоздатьКонтекст())
            CybeRio.Data.Настройки.КартинкаБазы.Записать(контекст, null);
        // After removal the brush is cleared directly instead of re-read, since the stored value
        // is now null.
        КистьКартинкиБазы = null;
    }
    public IReadOnlyCollection<Guid> УчастникиСАватаркой => _аватарыУчастников.Keys;
    public bool АватаркиУчастников
    {
        get => _аватарки;
        set
        {
            // The database write and reload run only on a real change. _аватаркиУстарели forces
            // the participant avatars to be reloaded on the next reread.
            if (!SetProperty(ref _аватарки, value)) return;
            using (var контекст = Сессия.СоздатьКонтекст())
                CybeRio.Data.Настройки.АватаркиУчастников.Записать(контекст, value);
            _аватаркиУстарели = true;
            Перечитать();
        }
    }
    public bool ЗначкиВЛенте
    {
        // Each get opens a context and queries the database, so bindings that read this often each
        // cost a database round trip.
        get { using var контекст = Сессия.СоздатьКонтекст(); return CybeRio.Data.Настройки.ЗначкиВЛенте.Включены(контекст); }
        set { using (var контекст = Сессия.СоздатьКонтекст()) CybeRio.Data.Настройки.ЗначкиВЛенте.Записать(контекст, value); OnPropertyChanged(nameof(ЗначкиВЛенте)); Перечитать(); }
    }
    public bool ПузыриТегов
    {
        get { using var контекст = Сессия.СоздатьКонтекст(); return CybeRio.Data.Настройки.ПузыриТегов.Включены(контекст); }
        set { using (var контекст = Сессия.СоздатьКонтекст()) CybeRio.Data.Настройки.ПузыриТегов.Записать(контекст, value); OnPropertyChanged(nameof(ПузыриТегов)); Отчёт.Перечитать(); }
    }

    private double _масштаб = 1;

    public bool ПодкраскаСтрок
    {
        get { using var контекст = Сессия.СоздатьКонтекст(); return CybeRio.Data.Настройки.ПодкраскаСтрок.Включена(контекст); }
        // Row tinting affects many views. Lists and scenarios are always refreshed, while budget,
        // project and the tinted report tabs (0, 3, 7) are reread only when they are currently on
        // screen.
        set
        {
            using (var контекст = Сессия.СоздатьКонтекст())
                CybeRio.Data.Настройки.ПодкраскаСтрок.Записать(контекст, value);
            OnPropertyChanged(nameof(ПодкраскаСтрок));
            ПеречитатьЕслиВидна();
            Справочник.Перечитать();
            Классификатор.Перечитать();
            Дела.Перечитать();
            Сценарии.ОбновитьПодкраску();
            if (Открыт == Раздел.Бюджет) Бюджет.Перечитать();
            if (Открыт == Раздел.Дело) Дело.Перечитать();
            if (Открыт == Раздел.Отчёты)
            {
                if (_отчёт == 0) Отчёт.Перечитать();
                if (_отчёт == 3) Остатки.Перечитать();
                if (_отчёт == 7) ДвижениеСчетов.Перечитать();
            }
        }
    }
    public bool КартинкиВРазделах
    {
        get { using var контекст = Сессия.СоздатьКонтекст(); return CybeRio.Data.Настройки.КартинкиВРазделах.Включены(контекст); }
        set { using (var контекст = Сессия.СоздатьКонтекст()) CybeRio.Data.Настройки.КартинкиВРазделах.Записать(контекст, value); OnPropertyChanged(nameof(КартинкиВРазделах)); Гараж.Перечитать(); Питомцы.Перечитать(); Семья.Перечитать(); Квартира.Перечитать(); Сроки.Перечитать(); }
    }
    public string ПодписьГоризонта => CybeRio.Data.Настройки.ГоризонтПланов.Название(_горизонтПланов);
    /// <summary>
    /// An empty tag from ГоризонтПланов.Тег falls back to "следующий", so the selector always has a
    /// value to match.
    /// </summary>
    public string ГоризонтВыбран => CybeRio.Data.Настройки.ГоризонтПланов.Тег(_горизонтПланов) is { Length: > 0 } м ? м : "следующий";
    public string ПодсказкаГоризонта =>
        $"Докуда вперёд заводить запланированное: по {CybeRio.Data.Настройки.ГоризонтПланов.Граница(_горизонтПланов, DateOnly.FromDateTime(DateTime.Today)):dd.MM.yyyy}. " +
        "Редкие правила (ежегодные, раз в несколько месяцев) показывают ближайший срок заранее; свой горизонт правила главнее. «До конца года» у ежедневного правила — до 365 записей\n" +
        $"Когда группа свёрнута, на виду: {ПодписьПоказаПланов}.";

    public string ПодписьПоказаПланов => CybeRio.Data.Настройки.ПоказПланов.Название(_плановВперёд);
    public int ПлановВперёд => _плановВперёд;
    public string ПлановВперёдТег => _плановВперёд.ToString();
    /// <summary>
    /// Parses the tag, and does nothing if the parsed count equals the current one. Otherwise the
    /// setting is saved, then the field is updated and the feed reread. ПодсказкаГоризонта is
    /// notified too, because its text includes ПодписьПоказаПланов.
    /// </summary>
    public void ЗадатьПоказПланов(string тег)
    {
        var показ = CybeRio.Data.Настройки.ПоказПланов.Разобрать(тег);
        if (показ == _плановВперёд) return;
        using (var контекст = Сессия.СоздатьКонтекст())
            CybeRio.Data.Настройки.ПоказПланов.Записать(контекст, показ);
        _плановВперёд = показ;
        OnPropertyChanged(nameof(ПодписьПоказаПланов));
        OnPropertyChanged(nameof(ПлановВперёд));
        OnPropertyChanged(nameof(ПлановВперёдТег));
        OnPropertyChanged(nameof(ПодсказкаГоризонта));
        Перечитать();
    }
    /// <summary>
    /// Setting the horizon goes through СлужбаПовторений with today's date, rather than a plain
    /// settings write, because planned entries depend on the horizon boundary.
    /// </summary>
    public void ЗадатьГоризонт(string тег)
    {
        var горизонт = CybeRio.Data.Настройки.ГоризонтПланов.Разобрать(тег);
        if (горизонт == _горизонтПланов) return;
        using (var контекст = Сессия.СоздатьКонтекст())
            new CybeRio.Data.Повторения.СлужбаПовторений(контекст).ЗадатьГоризонт(горизонт, DateOnly.FromDateTime(DateTime.Today));
        _горизонтПланов = горизонт;
        OnPropertyChanged(nameof(ПодписьГоризонта));
        OnPropertyChanged(nameof(ГоризонтВыбран));
        OnPropertyChanged(nameof(ПодсказкаГоризонта));
        Перечитать();
    }
    public СчетаМодель Справочник { get; }
    public СтатьиМодель Классификатор { get; }
    public ПроектыМодель Дела { get; }
    public БюджетМодель Бюджет { get; }
    public СценарииМодель Сценарии { get; }
    public КалендарьМодель Календарь { get; }
    public СправочникиМодель Справочники { get; }
    public ОтчётМодель Отчёт { get; }
    public ВещиМодель Вещи { get; }
    public ПрогнозМодель Прогноз { get; }
    public ОстаткиМодель Остатки { get; }
    public ИнфляцияМодель Инфляция { get; }
    public ПрочностьМодель Прочность { get; }
    public РитмМодель Ритм { get; }
    public ДвижениеСчетовМодель ДвижениеСчетов { get; }
    public КредитыМодель Кредиты { get; }
    public ПодпискиМодель Подписки { get; }
    public ВкладыМодель Вклады { get; }
    public ТегиМодель Теги { get; }
    public ПокупкиМодель Покупки { get; }
    public ПотокМодель Поток { get; }
    public СтатьиРядомМодель Рядом { get; }
    public ДелоМодель Дело { get; }
    public КвартираМодель Квартира { get; }
    public СрокиМодель Сроки { get; }
    public ГаражМодель Гараж { get; }
    public ПитомцыМодель Питомцы { get; }
    public СемьяМодель Семья { get; }
    public ГлубинаМодель Глубина { get; }
    public ДоскаМодель Доска { get; }
    /// <summary>
    /// Only tabs 0, 1 and 2 reload their model when selected. For the other tabs, being made
    /// Активен in ОповеститьОтчёты is what drives their refresh. Setting false is ignored, because
    /// the radio group deselects by selecting another tab.
    /// </summary>
    public bool ЭтоОтчётКуда { get => _отчёт == 0; set { if (value && _отчёт != 0) { _отчёт = 0; Отчёт.Перечитать(); ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётВещей { get => _отчёт == 1; set { if (value && _отчёт != 1) { _отчёт = 1; Вещи.Перечитать(); ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётПрогноз { get => _отчёт == 2; set { if (value && _отчёт != 2) { _отчёт = 2; Прогноз.Перечитать(); ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётОстатков { get => _отчёт == 3; set { if (value && _отчёт != 3) { _отчёт = 3; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётИнфляции { get => _отчёт == 4; set { if (value && _отчёт != 4) { _отчёт = 4; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётПрочности { get => _отчёт == 5; set { if (value && _отчёт != 5) { _отчёт = 5; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётРитма { get => _отчёт == 6; set { if (value && _отчёт != 6) { _отчёт = 6; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётДвижения { get => _отчёт == 7; set { if (value && _отчёт != 7) { _отчёт = 7; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётКредитов { get => _отчёт == 8; set { if (value && _отчёт != 8) { _отчёт = 8; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётПодписок { get => _отчёт == 9; set { if (value && _отчёт != 9) { _отчёт = 9; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётТегов { get => _отчёт == ВкладкаТегов; set { if (value && _отчёт != ВкладкаТегов) { _отчёт = ВкладкаТегов; ОповеститьОтчёты(); } } }
    public void ОткрытьТег(string тег)
    {
        Теги.Встать(тег);
        // Sets the tab field directly rather than through ЭтоОтчётТегов, so the tags model is
        // positioned by Встать before it becomes active in ОповеститьОтчёты.
        _отчёт = ВкладкаТегов;
        Открыт = Раздел.Отчёты;
        ОповеститьОтчёты();
    }
    public void ПоказатьТегВЛенте(string ключ, Отрезок отрезок) =>
        ВРеестрИзОтчёта(Guid.Empty, default, отрезок, null, null, толькоСама: false, ВоронкаТегов, ключ, CybeRio.Core.ВидЗаписей.Все);
    public bool ЭтоОтчётВкладов { get => _отчёт == ВкладкаВкладов; set { if (value && _отчёт != ВкладкаВкладов) { _отчёт = ВкладкаВкладов; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётПокупок { get => _отчёт == 10; set { if (value && _отчёт != 10) { _отчёт = 10; ОповеститьОтчёты(); } } }
    public bool ЭтоОтчётПотока { get => _отчёт == 11; set { if (value && _отчёт != 11) { _отчёт = 11; ОповеститьОтчёты(); } } }
    /// <summary>
    /// ЭтоОтчётРядом uses СекундПлашки (12) as its tab number, so the "Рядом" tab index and the
    /// notice timeout in seconds share one constant; changing either moves the other.
    /// ЕстьПолосаОтрезка and ОповеститьОтчёты also compare against it or against the literal 12.
    /// </summary>
    public bool ЭтоОтчётРядом { get => _отчёт == СекундПлашки; set { if (value && _отчёт != СекундПлашки) { _отчёт = СекундПлашки; ОповеститьОтчёты(); } } }
    /// <summary>
    /// Tabs 8 through 14 except 10 (credits, subscriptions, flow, nearby, deposits, tags) hide the
    /// period strip. Adding a tab number here must match the constants and literals used by the
    /// ЭтоОтчёт… properties.
    /// </summary>
    public bool ЕстьПолосаОтрезка => _отчёт is not (8 or 9 or 11 or 12 or 13 or 14);
    public void ПоказатьСчётВСчетах(Guid счётИд)
    {
        Справочник.Перечитать(счётИд);
        Открыть(Раздел.Счета);
        Справочник.Встать(счётИд);
    }
    public void ПоказатьКредитВОтчётах(Guid счётИд)
    {
        Кредиты.Показать(счётИд);
        Открыт = Раздел.Отчёты;
        ЭтоОтчётКредитов = true;
    }
    private void ПоказатьПериодВОтчёте(DateOnly начало, ШагОтчёта шаг)
    {
        // Months have a direct jump. Quarters and years switch the report step first, then walk
        // back from where it stands.
        if (шаг == ШагОтчёта.Месяцы) { Отчёт.ПоказатьМесяц(начало); return; }
        var период = CybeRio.Core.ПериодыШага.НачалоПериода(шаг, начало);
        if (шаг == ШагОтчёта.Кварталы) Отчёт.ЭтоКвартал = true; else Отчёт.ЭтоГод = true;
        // Steps the report back one period at a time until its start reaches the target period.
        // The 40000-step cap stops an endless loop if Назад never moves the start past it.
        for (var шагов = 0; Отчёт.Отрезок.С > период && шагов < 40000; шагов++)
            Отчёт.Назад();
    }
    /// <summary>
    /// Recomputes every report model's Активен flag from the open section and _отчёт, then raises
    /// change notifications for all tab flags so the radio group stays consistent.
    /// </summary>
    private void ОповеститьОтчёты()
    {
        var открыт = Открыт == Раздел.Отчёты;
        OnPropertyChanged(nameof(ИмяОтчёта));
        OnPropertyChanged(nameof(ПодписьРаздела));
        OnPropertyChanged(nameof(ЕстьПолосаОтрезка));
        OnPropertyChanged(nameof(ЭтоОтчётКредитов));
        Кредиты.Активен = открыт && _отчёт == 8;
        Подписки.Активен = открыт && _отчёт == 9;
        Покупки.Активен = открыт && _отчёт == 10;
        Поток.Активен = открыт && _отчёт == 11;
        Рядом.Активен = открыт && _отчёт == СекундПлашки;
        Вклады.Активен = открыт && _отчёт == ВкладкаВкладов;
        Теги.Активен = открыт && _отчёт == ВкладкаТегов;
        OnPropertyChanged(nameof(ЭтоОтчётПодписок));
        OnPropertyChanged(nameof(ЭтоОтчётВкладов));
        OnPropertyChanged(nameof(ЭтоОтчётТегов));
        OnPropertyChanged(nameof(ЭтоОтчётПокупок));
        OnPropertyChanged(nameof(ЭтоОтчётПотока));
        OnPropertyChanged(nameof(ЭтоОтчётРядом));
        Отчёт.Активен = открыт && _отчёт == 0;
        Прогноз.Активен = открыт && _отчёт == 2;
        Остатки.Активен = открыт && _отчёт == 3;
        Инфляция.Активен = открыт && _отчёт == 4;
        Прочность.Активен = открыт && _отчёт == 5;
        Ритм.Активен = открыт && _отчёт == 6;
        ДвижениеСчетов.Активен = открыт && _отчёт == 7;
        OnPropertyChanged(nameof(ЭтоОтчётРитма));
        OnPropertyChanged(nameof(ЭтоОтчётДвижения));
        OnPropertyChanged(nameof(ЭтоОтчётКуда));
        OnPropertyChanged(nameof(ЭтоОтчётВещей));
        OnPropertyChanged(nameof(ЭтоОтчётПрогноз));
        OnPropertyChanged(nameof(ЭтоОтчётОстатков));
        OnPropertyChanged(nameof(ЭтоОтчётИнфляции));
        OnPropertyChanged(nameof(ЭтоОтчётПрочности));
    }

    public Раздел Открыт
    {
        get => _раздел;
        set
        {
            // In the apartment-only view, any section hidden by the simple view is redirected to
            // the apartment section before assignment, so Открыт can never hold a hidden section
            // while _толькоКвартира is set.
            if (_толькоКвартира && СпрятаныПростымВидом.Contains(value)) value = Раздел.Квартира;
            // When the section does not change, nothing below runs: no reload, no Активен flags,
            // no notifications.
            if (!SetProperty(ref _раздел, value)) return;
            // Every per-section flag is raised, not only the old and new one, since Признак maps
            // each Раздел value to its own property name.
            foreach (var раздел in Enum.GetValues<Раздел>()) OnPropertyChanged(Признак(раздел));
            Справочник.Показан = value == Раздел.Счета;
            Классификатор.Показан = value == Раздел.Статьи;
            Дела.Показан = value == Раздел.Проекты;
            // Reloading happens before the Активен flags are set, so the section's data is read
            // while the report models still carry their previous activity.
            ПеречитатьРаздел(value);
            // Only the report model for the current _отчёт tab is active, and only while the
            // reports section is open. This list mirrors ОповеститьОтчёты and must stay in step
            // with it.
            Отчёт.Активен = value == Раздел.Отчёты && _отчёт == 0;
            Прогноз.Активен = value == Раздел.Отчёты && _отчёт == 2;
            Остатки.Активен = value == Раздел.Отчёты && _отчёт == 3;
            Инфляция.Активен = value == Раздел.Отчёты && _отчёт == 4;
            Прочность.Активен = value == Раздел.Отчёты && _отчёт == 5;
            Ритм.Активен = value == Раздел.Отчёты && _отчёт == 6;
            ДвижениеСчетов.Активен = value == Раздел.Отчёты && _отчёт == 7;
            Кредиты.Активен = value == Раздел.Отчёты && _отчёт == 8;
            Подписки.Активен = value == Раздел.Отчёты && _отчёт == 9;
            Покупки.Активен = value == Раздел.Отчёты && _отчёт == 10;
            Поток.Активен = value == Раздел.Отчёты && _отчёт == 11;
            Рядом.Активен = value == Раздел.Отчёты && _отчёт == СекундПлашки;
            Вклады.Активен = value == Раздел.Отчёты && _отчёт == ВкладкаВкладов;
            Теги.Активен = value == Раздел.Отчёты && _отчёт == ВкладкаТегов;
            if (value == Раздел.Записи) ОсвежитьЛенту();
            if (value == Раздел.Главная) Доска.Перечитать();
            OnPropertyChanged(nameof(НазваниеРаздела));
            OnPropertyChanged(nameof(ПодписьРаздела));
            OnPropertyChanged(nameof(ЗначокРаздела));
            OnPropertyChanged(nameof(ПлашкаВнизуОкна));
        }
    }
}
