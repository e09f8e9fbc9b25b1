using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Главная доска: какие плитки включены, их порядок и ширина (в настройках базы), пересчёт по ключам
/// и действия плиток и напоминаний.
/// </summary>
public sealed partial class ДоскаМодель : ObservableObject
{
    /// <summary>Настройка со скрытыми напоминаниями: их ключи через «|».</summary>
    private const string КлючСкрытыхНапоминаний = "главная.скрытые";
    private const string КлючВыключенных = "главная.выключены";
    private const string КлючПорядка = "главная.порядок";
    private const string КлючШироких = "главная.широкие";
    private const string КлючСтартовой = "главная.стартовая";
    private const string КлючНапоминаний = "главная.напоминания";
    private const string КлючЗаДней = "главная.задней";

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Плитки набора в исходном порядке.</summary>
    private static readonly string[] Набор = ["капитал", "осталось", "бюджет", "можно", "скорость", "дни", "доходрасход",
        "динамика", "записи", "платежи", "счета", "прочность", "итоги", "ритм", "товары", "сроки"];

    private readonly СессияБазы _сессия;
    private readonly HashSet<string> _посчитано = [];
    private readonly HashSet<string> _раскрытыеПлашки = [];
    private readonly Dictionary<string, ПлиткаРаздела> _плитки = [];
    private readonly HashSet<string> _выключены;
    private readonly HashSet<string> _широкие;
    private List<string> _порядок;
    private bool _составМенялся = true;
    private readonly bool _естьНапоминания;
    private readonly int _заДней;
    private bool _своёДело;
    private БюджетОтрезка? _бюджетМесяца;

    /// <summary>Доска базы сессии; включённые плитки, порядок и ширина читаются из настроек.</summary>
    public ДоскаМодель(СессияБазы сессия)
    {
        _сессия = сессия;
        _выключены = Список(КлючВыключенных).ToHashSet();
        _широкие = Список(КлючШироких).ToHashSet();
        _порядок = Список(КлючПорядка);
        _естьНапоминания = Прочесть(КлючНапоминаний) != "0";
        _заДней = int.TryParse(Прочесть(КлючЗаДней), out var дней) ? дней : 7;
    }

    /// <summary>Плитки и виджеты в порядке доски.</summary>
    public ObservableCollection<ЭлементДоски> Плитки { get; } = [];
    public ObservableCollection<НапоминаниеДоски> Напоминания { get; } = [];
    public ObservableCollection<СтрокаПлитки> Последние { get; } = [];
    public ObservableCollection<СтрокаПлитки> Ближайшие { get; } = [];
    public ObservableCollection<ПлиткаЦели> Цели { get; } = [];
    public ObservableCollection<СвояПлитка> Свои { get; } = [];

    /// <summary>Сколько раз доска пересчитывалась по базе (без простых пересборок).</summary>
    public int Подсчётов { get; private set; }
    public int Знаков { get; private set; } = 2;
    public string Символ { get; private set; } = "";
    public bool ЕстьНапоминанияПоказ => _естьНапоминания && Напоминания.Count > 0;

    [ObservableProperty] private string _капиталРубли = "";
    [ObservableProperty] private string _капиталКопейки = "";
    [ObservableProperty] private List<ТочкаЛинии> _линияКапитала = [];
    [ObservableProperty] private List<ТочкаЛинии> _линияОстатков = [];
    [ObservableProperty] private string _осталосьСумма = "";
    [ObservableProperty] private bool _осталосьМинус;
    [ObservableProperty] private string _осталосьПодпись = "";
    [ObservableProperty] private bool _естьПланБюджета;
    [ObservableProperty] private double _бюджетДоля;
    [ObservableProperty] private bool _бюджетПерерасход;
    [ObservableProperty] private string _бюджетПодпись = "";
    [ObservableProperty] private string _можноСумма = "";
    [ObservableProperty] private string _можноПодпись = "";
    [ObservableProperty] private List<СтрокаМожно> _можноСтроки = [];
    [ObservableProperty] private bool _пустоПоследние;
    [ObservableProperty] private bool _пустоБлижайшие;
    [ObservableProperty] private string _скоростьСумма = "";
    [ObservableProperty] private string _скоростьПодпись = "";
    [ObservableProperty] private List<СтолбикДня> _дниНедели = [];
    [ObservableProperty] private List<СтрокаПлитки> _доходРасход = [];
    [ObservableProperty] private List<СчётНаДоске> _счетаНаДоске = [];
    [ObservableProperty] private string _товарыСумма = "";
    [ObservableProperty] private List<СтрокаСрокаПлитки> _срокиСтроки = [];
    [ObservableProperty] private string _ритмСтрока = "";
    [ObservableProperty] private bool _ритмБыстрее;
    [ObservableProperty] private DateOnly? _итогиМесяц;
    [ObservableProperty] private string _итогиСтрока = "";
    [ObservableProperty] private string _прочностьСтрока = "";
    [ObservableProperty] private string _прочностьПояснение = "";
    [ObservableProperty] private List<СтрокаПрочности> _прочностьРяды = [];

    /// <summary>Столбик трат по дню недели: подпись, доля от самого тратного дня, сумма.</summary>
    public sealed record СтолбикДня(string День, double Доля, string Сумма);

    /// <summary>Открыть раздел главного окна (ставит главное окно).</summary>
    public Action<Раздел>? Перейти { get; set; }
    /// <summary>Открыть вкладку отчётов по номеру.</summary>
    public Action<int>? ОткрытьОтчёт { get; set; }
    /// <summary>Показать запись в реестре; false — записи больше нет.</summary>
    public Func<Guid, bool>? ПоказатьЗапись { get; set; }

    /// <summary>Главная открывается первой при запуске.</summary>
    public bool Стартовая
    {
        get => Прочесть(КлючСтартовой) != "0";
        set => Запомнить(КлючСтартовой, value ? null : "0");
    }

    public bool ЕстьКапитал { get => Есть("капитал"); set => Включить("капитал", value); }
    public bool ЕстьОсталось { get => Есть("осталось"); set => Включить("осталось", value); }
    public bool ЕстьБюджет { get => Есть("бюджет"); set => Включить("бюджет", value); }
    public bool ЕстьМожно { get => Есть("можно"); set => Включить("можно", value); }
    public bool ЕстьСкорость { get => Есть("скорость"); set => Включить("скорость", value); }
    public bool ЕстьДни { get => Есть("дни"); set => Включить("дни", value); }
    public bool ЕстьДоходРасход { get => Есть("доходрасход"); set => Включить("доходрасход", value); }
    public bool ЕстьДинамика { get => Есть("динамика"); set => Включить("динамика", value); }
    public bool ЕстьЗаписи { get => Есть("записи"); set => Включить("записи", value); }
    public bool ЕстьПлатежи { get => Есть("платежи"); set => Включить("платежи", value); }
    public bool ЕстьСчета { get => Есть("счета"); set => Включить("счета", value); }
    public bool ЕстьПрочность { get => Есть("прочность"); set => Включить("прочность", value); }
    public bool ЕстьИтоги { get => Есть("итоги"); set => Включить("итоги", value); }
    public bool ЕстьРитм { get => Есть("ритм"); set => Включить("ритм", value); }
    public bool ЕстьТовары { get => Есть("товары"); set => Включить("товары", value); }
    public bool ЕстьСроки { get => Есть("сроки"); set => Включить("сроки", value); }

    private bool Есть(string ключ) => !_выключены.Contains(ключ);

    /// <summary>Включает или выключает плитку набора, запоминает это в базе и пересобирает доску.</summary>
    private void Включить(string ключ, bool есть, [CallerMemberName] string? свойство = null)
    {
        if (есть ? !_выключены.Remove(ключ) : !_выключены.Add(ключ)) return;
        Запомнить(КлючВыключенных, string.Join('|', _выключены.Order()));
        OnPropertyChanged(свойство);
        _составМенялся = true;
        ПеречитатьВнутри();
    }

    /// <summary>Пересчитывает всё по базе: вызывается при входе на главную и после правок.</summary>
    public void Перечитать()
    {
        _посчитано.Clear();
        using (var база = _сессия.СоздатьКонтекст()) _своёДело = база.Товары.Any();
        ПеречитатьВнутри();
    }

    /// <summary>Контекст базы доски, для окон целей и виджетов.</summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    private IEnumerable<string> НужныеКлючи() =>
        Набор.Where(Есть).Select(к => к == "дни" ? "скорость" : к)
            .Concat(["основа", "напоминания:" + _естьНапоминания + ":" + _заДней, "цели", "свои"]);

    private bool ЕстьЧтоСчитать() => НужныеКлючи().Any(к => !_посчитано.Contains(к));

    /// <summary>Истина один раз на ключ до следующего <see cref="Перечитать"/>.</summary>
    private bool Нужно(string ключ) => _посчитано.Add(ключ);

    /// <summary>Собирает плитки: включённые из набора, цели и свои, по сохранённому порядку.</summary>
    private void СобратьПлитки()
    {
        var элементы = Набор.Where(Есть).Select(Плитка).Cast<ЭлементДоски>().Concat(Цели).Concat(Свои)
            .OrderBy(э => _порядок.IndexOf(э.Ключ) is var и and >= 0 ? и : int.MaxValue).ToList();
        Плитки.Clear();
        foreach (var э in элементы)
        {
            э.Широкая = _широкие.Contains(э.Ключ);
            Плитки.Add(э);
        }
    }

    private ПлиткаРаздела Плитка(string ключ)
    {
        if (_плитки.TryGetValue(ключ, out var плитка)) return плитка;
        return _плитки[ключ] = ключ switch
        {
            "капитал" => new ПлиткаКапитала(this),
            "осталось" => new ПлиткаОсталось(this),
            "бюджет" => new ПлиткаБюджета(this),
            "можно" => new ПлиткаМожно(this),
            "скорость" => new ПлиткаСкорости(this),
            "дни" => new ПлиткаДнейНедели(this),
            "доходрасход" => new ПлиткаДоходРасход(this),
            "динамика" => new ПлиткаДинамики(this),
            "записи" => new ПлиткаЗаписей(this),
            "платежи" => new ПлиткаПлатежей(this),
            "счета" => new ПлиткаСчетов(this),
            "прочность" => new ПлиткаПрочности(this),
            "итоги" => new ПлиткаИтогов(this),
            "ритм" => new ПлиткаРитма(this),
            "товары" => new ПлиткаТоваров(this),
            _ => new ПлиткаСроков(this),
        };
    }

    /// <summary>Ставит перетащенную плитку на место другой и запоминает порядок.</summary>
    public void ПереставитьПлитку(ЭлементДоски откуда, ЭлементДоски куда)
    {
        int с = Плитки.IndexOf(откуда), на = Плитки.IndexOf(куда);
        if (с < 0 || на < 0 || с == на) return;
        Плитки.Move(с, на);
        _порядок = Плитки.Select(п => п.Ключ).ToList();
        Запомнить(КлючПорядка, string.Join('|', _порядок));
    }

    /// <summary>Широкая плитка становится узкой и наоборот; ширина запоминается.</summary>
    public void ПереключитьШирину(ЭлементДоски элемент)
    {
        элемент.Широкая = !элемент.Широкая;
        if (элемент.Широкая) _широкие.Add(элемент.Ключ); else _широкие.Remove(элемент.Ключ);
        Запомнить(КлючШироких, string.Join('|', _широкие.Order()));
    }

    public void Открыть(Раздел раздел) => Перейти?.Invoke(раздел);
    public void ОткрытьОстатки() => ОткрытьОтчёт?.Invoke(3);
    public void ОткрытьПрочность() => ОткрытьОтчёт?.Invoke(5);
    public void ОткрытьРитм() => ОткрытьОтчёт?.Invoke(6);
    public void ОткрытьТовары() => Открыть(Раздел.Дело);

    // ---- напоминания ----

    /// <summary>Ключи скрытых напоминаний.</summary>
    public static HashSet<string> СкрытыеНапоминания(КонтекстБазы база) =>
        (база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючСкрытыхНапоминаний)?.Значение ?? "")
            .Split('|', StringSplitOptions.RemoveEmptyEntries).ToHashSet();

    /// <summary>Убирает напоминание с доски; оно вернётся, когда сменится его ключ.</summary>
    public void СкрытьНапоминание(НапоминаниеДоски напоминание)
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var скрытые = СкрытыеНапоминания(база);
            скрытые.Add(напоминание.Ключ);
            Запомнить(база, КлючСкрытыхНапоминаний, string.Join('|', скрытые));
        }
        Напоминания.Remove(напоминание);
        OnPropertyChanged(nameof(ЕстьНапоминанияПоказ));
    }

    /// <summary>Раскрывает или сворачивает список записей напоминания; запоминается по виду (началу ключа).</summary>
    public void ПереключитьСписок(НапоминаниеДоски напоминание)
    {
        var вид = напоминание.Ключ.Split(':')[0];
        if (!_раскрытыеПлашки.Remove(вид)) _раскрытыеПлашки.Add(вид);
        int и = Напоминания.IndexOf(напоминание);
        if (и >= 0) Напоминания[и] = напоминание with { Раскрыто = !напоминание.Раскрыто };
    }

    /// <summary>Готовые даты переноса: завтра, через неделю и через месяц от даты записи (не в прошлое).</summary>
    public static IEnumerable<(string Метка, DateOnly Дата)> КудаПеренести(DateOnly дата, DateOnly сегодня)
    {
        var от = дата < сегодня ? сегодня : дата;
        return new (string, DateOnly)[] { ("На завтра", сегодня.AddDays(1)), ("На неделю позже", от.AddDays(7)), ("На месяц позже", от.AddMonths(1)) }
            .Where(в => в.Item2 != дата);
    }

    /// <summary>Переносит запланированную запись на другой день.</summary>
    public ИтогЗаписи Перенести(Guid ид, DateOnly дата) => Изменить(база => new СлужбаОпераций(база).ПеренестиДату(ид, дата));

    /// <summary>Откладывает срок платежа до даты.</summary>
    public ИтогЗаписи ПеренестиПлатёж(Guid ид, DateOnly дата) => Изменить(база => new СлужбаСроков(база).Отложить(ид, дата));

    /// <summary>Отмечает платёж сделанным в этот день.</summary>
    public ИтогЗаписи ОтметитьПлатёж(Guid ид, DateOnly дата) => Изменить(база => new СлужбаСроков(база).Отметить(ид, дата));

    private ИтогЗаписи Изменить(Func<КонтекстБазы, ИтогЗаписи> действие)
    {
        ИтогЗаписи итог;
        using (var база = _сессия.СоздатьКонтекст()) итог = действие(база);
        if (итог.Удалось) Перечитать();
        return итог;
    }

    // ---- цели и свои виджеты ----

    public ОписаниеЦели? НайтиЦель(Guid ид)
    {
        using var база = _сессия.СоздатьКонтекст();
        return ЦелиНакоплений.Прочитать(база).FirstOrDefault(ц => ц.Ид == ид);
    }

    /// <summary>Записывает новую или изменённую цель и, если меняли, её картинку.</summary>
    public void СохранитьЦель(ОписаниеЦели цель, byte[]? картинка, bool картинкаМенялась)
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var цели = ЦелиНакоплений.Прочитать(база);
            Заменить(цели, цели.FindIndex(ц => ц.Ид == цель.Ид), цель);
            ЦелиНакоплений.Записать(база, цели);
            if (картинкаМенялась) ЦелиНакоплений.ЗаписатьКартинку(база, цель.Ид, картинка);
        }
        ПересчитатьСостав("цели");
    }

    public void УбратьЦель(Guid ид)
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            ЦелиНакоплений.Записать(база, ЦелиНакоплений.Прочитать(база).Where(ц => ц.Ид != ид).ToList());
            ЦелиНакоплений.ЗаписатьКартинку(база, ид, null);
        }
        ПересчитатьСостав("цели");
    }

    public ОписаниеВиджета? НайтиВиджет(Guid ид)
    {
        using var база = _сессия.СоздатьКонтекст();
        return СвоиВиджеты.Прочитать(база).FirstOrDefault(в => в.Ид == ид);
    }

    /// <summary>Записывает новый или изменённый свой виджет; он встаёт на доску.</summary>
    public void СохранитьВиджет(ОписаниеВиджета виджет)
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var виджеты = СвоиВиджеты.Прочитать(база);
            Заменить(виджеты, виджеты.FindIndex(в => в.Ид == виджет.Ид), виджет);
            СвоиВиджеты.Записать(база, виджеты);
        }
        ПересчитатьСостав("свои");
    }

    public void УбратьВиджет(Guid ид)
    {
        using (var база = _сессия.СоздатьКонтекст())
            СвоиВиджеты.Записать(база, СвоиВиджеты.Прочитать(база).Where(в => в.Ид != ид).ToList());
        ПересчитатьСостав("свои");
    }

    private static void Заменить<T>(List<T> список, int где, T что)
    {
        if (где < 0) список.Add(что); else список[где] = что;
    }

    private void ПересчитатьСостав(string ключ)
    {
        _посчитано.Remove(ключ);
        _составМенялся = true;
        ПеречитатьВнутри();
    }

    private static Bitmap? КартинкаЦели(КонтекстБазы база, Guid ид) =>
        ЦелиНакоплений.Картинка(база, ид) is { Length: > 0 } байты ? new Bitmap(new MemoryStream(байты)) : null;

    // ---- расчёты плиток ----

    /// <summary>Остатки счетов по неделям за последние три месяца, в целых единицах основной валюты.</summary>
    private List<ТочкаЛинии> Линия(СлужбаОстатков остатки, List<Guid> счета, ЕдиницаУчёта? основа, DateOnly сегодня)
    {
        decimal множитель = (decimal)Math.Pow(10, основа?.ЗнаковПослеЗапятой ?? Знаков);
        return Enumerable.Range(0, 13).Select(н => сегодня.AddDays(7 * (н - 12)))
            .Select(д => { var все = остатки.ВсеНаДату(д); return new ТочкаЛинии(д, счета.Sum(с => все.GetValueOrDefault(с)) / множитель); })
            .ToList();
    }

    /// <summary>Можно тратить: что осталось от плана месяца на каждый оставшийся день, и строки статей с планом.</summary>
    private void ПосчитатьМожно(КонтекстБазы база, DateOnly сегодня)
    {
        var начало = new DateOnly(сегодня.Year, сегодня.Month, 1);
        var отрезок = _бюджетМесяца ??= new СлужбаБюджета(база).Показать(начало, начало.AddMonths(1).AddDays(-1), [], сегодня);
        var остаток = отрезок.ПланВсего - отрезок.ФактПоПлановым;
        int дней = DateTime.DaysInMonth(сегодня.Year, сегодня.Month) - сегодня.Day + 1;
        МожноСумма = отрезок.ПланВсего > 0 ? Деньги.Показать(Math.Max(0, остаток) / дней, Знаков, true) + " " + Символ : "";
        МожноПодпись = отрезок.ПланВсего <= 0 ? "План на месяц не заполнен"
            : остаток < 0 ? "План месяца уже превышен" : $"в день до конца месяца ({дней} дн.)";
        МожноСтроки = отрезок.Расходы.Where(с => с.ЕстьПлан).OrderBy(с => с.Остаток)
            .Select(с => new СтрокаМожно(с.Название, с.Перерасход ? "сверх плана" : "осталось",
                Деньги.Показать(Math.Abs(с.Остаток), Знаков, true) + " " + Символ,
                Math.Clamp((double)с.Факт / с.План, 0, 1), с.Перерасход))
            .ToList();
    }

    /// <summary>Скорость трат: в день в этом месяце против прошлого; столбики трат по дням недели за восемь недель.</summary>
    private void ПосчитатьСкорость(КонтекстБазы база, DateOnly сегодня)
    {
        var поток = new СлужбаПотока(база);
        var этот = поток.ЭтотМесяц(сегодня).Расход / сегодня.Day;
        var прошлыйНачало = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-1);
        var прошлый = поток.ПоМесяцам(прошлыйНачало, прошлыйНачало.AddMonths(1).AddDays(-1)).Месяцы.Sum(м => м.Расход)
            / DateTime.DaysInMonth(прошлыйНачало.Year, прошлыйНачало.Month);
        СкоростьСумма = Деньги.Показать(этот, Знаков, true) + " " + Символ;
        СкоростьПодпись = прошлый <= 0 ? "в день в этом месяце"
            : $"в день; в прошлом месяце — {Деньги.Показать(прошлый, Знаков, true)} ({(этот > прошлый ? "быстрее" : "медленнее")})";

        var с = сегодня.AddDays(-55);
        var поДням = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р.Сумма, о.Дата, о.Вид, о.Подтверждена })
            .Where(х => х.Подтверждена && х.Вид == ВидОперации.Расход && х.Дата >= с && х.Дата <= сегодня)
            .Select(х => new { х.Дата, х.Сумма }).AsEnumerable()
            .GroupBy(х => х.Дата.DayOfWeek).ToDictionary(г => г.Key, г => г.Sum(х => Math.Abs(х.Сумма)));
        long наибольший = Math.Max(1, поДням.Values.DefaultIfEmpty().Max());
        ДниНедели = Enumerable.Range(1, 7).Select(д => (DayOfWeek)(д % 7))
            .Select(д => new СтолбикДня(Русская.DateTimeFormat.GetAbbreviatedDayName(д), (double)поДням.GetValueOrDefault(д) / наибольший,
                Деньги.Показать(поДням.GetValueOrDefault(д), Знаков, true)))
            .ToList();
    }

    /// <summary>Доходы минус расходы по последним шести месяцам.</summary>
    private void ПосчитатьДоходРасход(КонтекстБазы база, DateOnly сегодня)
    {
        var с = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-5);
        ДоходРасход = new СлужбаПотока(база).ПоМесяцам(с, сегодня).Месяцы
            .Select(м => new СтрокаПлитки(м.Начало.ToString("MMM yyyy", Русская), $"доход {Деньги.Показать(м.Доход, Знаков, true)}, расход {Деньги.Показать(м.Расход, Знаков, true)}",
                Деньги.Показать(м.Осталось, Знаков, true) + " " + Символ, м.Осталось < 0, м.Осталось > 0))
            .ToList();
    }

    /// <summary>Избранные счета с остатками в их единицах.</summary>
    private void ПосчитатьСчета(КонтекстБазы база, DateOnly сегодня)
    {
        var остатки = new СлужбаОстатков(база);
        СчетаНаДоске = база.Счета.AsNoTracking().Where(с => с.Избранное && !с.Архивный && !с.ЭтоГруппа)
            .OrderBy(с => с.ПорядокИзбранного).Select(с => new { с.Ид, с.Название }).ToList()
            .Select(с => { var о = остатки.НаДату(с.Ид, сегодня); return new СчётНаДоске(с.Название, ЕдиницаСумма(о, с.Ид, база), о < 0); })
            .ToList();
    }

    /// <summary>Сколько денег сейчас в товаре.</summary>
    private void ПосчитатьТовары(КонтекстБазы база, DateOnly сегодня) =>
        ТоварыСумма = Деньги.Показать(new СлужбаТоваров(база).ВТовареНаДату(сегодня), Знаков, true) + " " + Символ;

    /// <summary>Ближайшие сроки: пять первых по дате (отложенные — по новой дате).</summary>
    private void ПосчитатьСроки(КонтекстБазы база, DateOnly сегодня) =>
        СрокиСтроки = база.Сроки.AsNoTracking().Where(с => !с.Архивный && с.ДействуетДо != null)
            .Select(с => new { с.Название, Дата = с.ОтложеноДо ?? с.ДействуетДо!.Value, с.ЗаДней }).AsEnumerable()
            .OrderBy(с => с.Дата).Take(5)
            .Select(с => new СтрокаСрокаПлитки(с.Название, ДатаТекст(с.Дата), с.Дата <= сегодня, с.Дата <= сегодня.AddDays(с.ЗаДней)))
            .ToList();

    /// <summary>Ритм трат: потрачено с начала месяца против обычного к этому дню (среднее трёх прошлых месяцев).</summary>
    private void ПосчитатьРитм(КонтекстБазы база, DateOnly сегодня)
    {
        var поток = new СлужбаПотока(база);
        var начало = new DateOnly(сегодня.Year, сегодня.Month, 1);
        var обычно = поток.ПоМесяцам(начало.AddMonths(-3), начало.AddDays(-1)).Месяцы.Sum(м => м.Расход) / 3
            * сегодня.Day / DateTime.DaysInMonth(сегодня.Year, сегодня.Month);
        var потрачено = поток.ЭтотМесяц(сегодня).Расход;
        РитмБыстрее = обычно > 0 && потрачено > обычно;
        РитмСтрока = обычно <= 0 ? $"Потрачено {Деньги.Показать(потрачено, Знаков, true)} {Символ}"
            : $"Потрачено {Деньги.Показать(потрачено, Знаков, true)} {Символ}, обычно к этому дню — {Деньги.Показать(обычно, Знаков, true)} {Символ}";
    }

    /// <summary>Итоги прошлого месяца — в первые дни нового.</summary>
    private void ПосчитатьИтоги(КонтекстБазы база, DateOnly сегодня)
    {
        var служба = new СлужбаИтоговМесяца(база);
        ИтогиМесяц = служба.МесяцПлитки(сегодня);
        if (ИтогиМесяц is not { } месяц) { ИтогиСтрока = $"Итоги прошлого месяца — в первые {СлужбаИтоговМесяца.ПлиткаДоЧисла} дней нового"; return; }
        var (деньги, _, дела) = служба.Коротко(месяц, сегодня);
        ИтогиСтрока = $"Итоги: {СлужбаИтоговМесяца.Название(месяц)} — {Деньги.Показать(деньги, Знаков, true)} {Символ}, дел: {дела}";
    }

    // ---- показ ----

    /// <summary>Сумма в единице счёта: «1 234,50 $»; без счёта — в основной валюте.</summary>
    private string ЕдиницаСумма(long сумма, Guid счётИд)
    {
        using var база = _сессия.СоздатьКонтекст();
        return ЕдиницаСумма(сумма, счётИд, база);
    }

    private string ЕдиницаСумма(long сумма, Guid счётИд, КонтекстБазы база)
    {
        var е = база.Счета.AsNoTracking().Where(с => с.Ид == счётИд).Select(с => с.Единица).FirstOrDefault();
        return е is null ? Деньги.Показать(сумма, Знаков, true) + " " + Символ
            : Деньги.Показать(сумма, е.ЗнаковПослеЗапятой, true) + " " + (е.Символ is { Length: > 0 } с ? с : е.Код);
    }

    private static string ДатаТекст(DateOnly дата) => дата.ToString("d MMMM", Русская);

    private static string ПоказатьПроцент(decimal доля) => (доля * 100).ToString("0", Русская) + "%";

    private static string ПоказатьМесяцы(decimal месяцев) => месяцев < 1
        ? "меньше месяца"
        : $"{месяцев:0.#} мес.";

    // ---- настройки доски ----

    private string? Прочесть(string ключ)
    {
        using var база = _сессия.СоздатьКонтекст();
        return база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;
    }

    private List<string> Список(string ключ) => (Прочесть(ключ) ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();

    private void Запомнить(string ключ, string? значение)
    {
        using var база = _сессия.СоздатьКонтекст();
        Запомнить(база, ключ, значение);
    }

    /// <summary>Пишет настройку; пустое значение её удаляет.</summary>
    private static void Запомнить(КонтекстБазы база, string ключ, string? значение)
    {
        var н = база.Настройки.FirstOrDefault(х => х.Ключ == ключ);
        if (string.IsNullOrEmpty(значение)) { if (н != null) база.Настройки.Remove(н); }
        else if (н == null) база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else н.Значение = значение;
        база.SaveChanges();
    }
}
