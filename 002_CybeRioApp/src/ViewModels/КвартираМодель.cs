/*
 * Builds the state of the apartment-meters screen. Перечитать opens a fresh database context and
 * loads units, meters (archived ones only when ПоказыватьАрхивные is set), readings and display
 * digit counts. It turns each meter into a СтрокаСчётчика carrying the last reading, the
 * consumption since the previous reading, the transmission and verification status text, and a
 * six-month consumption history. Meters that are due go into the combined Напоминание line. After
 * Строки is rebuilt, the selection is restored by id; setting Выбранный calls ОбновитьСправку,
 * which opens its own context to fill Справка.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Data.Счётчики;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Раздел «Квартира»: каждый счётчик с состоянием передачи и ближайшей поверкой,
/// справка его устройства и память показаний.
/// </summary>
public sealed class КвартираМодель : ObservableObject
{
    /// <summary>
    /// Kinds missing from this table get SlateGray in КистьВида.
    /// </summary>
    private static readonly Dictionary<ВидСчётчика, IBrush> _кистиВидов = new()
    {
        [ВидСчётчика.ХолоднаяВода] = new SolidColorBrush(Color.Parse("#2F7CC1")),
        [ВидСчётчика.ГорячаяВода] = new SolidColorBrush(Color.Parse("#C8402F")),
        [ВидСчётчика.Электричество] = new SolidColorBrush(Color.Parse("#E3A417")),
        [ВидСчётчика.Газ] = new SolidColorBrush(Color.Parse("#E07A1F")),
        [ВидСчётчика.Отопление] = new SolidColorBrush(Color.Parse("#8E2A3C")),
    };

    /// <summary>
    /// Each read opens and disposes its own context from this session, so no context outlives the
    /// method that made it.
    /// </summary>
    private readonly СессияБазы _сессия;
    private СтрокаСчётчика? _выбранный;
    private СправкаСчётчика? _справка;
    private bool _показыватьАрхивные;
    private string _напоминание = string.Empty;

    public ObservableCollection<СтрокаСчётчика> Строки { get; } = new();
    /// <summary>
    /// Starts true and is overwritten from the stored setting on every Перечитать; Списком is
    /// always its negation.
    /// </summary>
    public bool Картинки { get; private set; } = true;

    public КвартираМодель(СессияБазы сессия)
    {
        _сессия = сессия;
    }

    public СтрокаСчётчика? Выбранный
    {
        get => _выбранный;
        set
        {
            // SetProperty returns false when the value is unchanged, so reassigning the same row
            // neither raises the dependent notifications nor queries the details again.
            if (!SetProperty(ref _выбранный, value))
            {
                return;
            }

            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(ПодписьАрхива));
            // Runs after SetProperty has stored the new row, because ОбновитьСправку reads
            // _выбранный rather than the value.
            ОбновитьСправку();
        }
    }

    public bool ЕстьВыбор => _выбранный is not null;

    public bool Пусто => Строки.Count == 0;
    public bool Списком => !Картинки;

    /// <summary>«В архив» у действующего и «Вернуть» у архивного: меняется с выбором.</summary>
    public string ПодписьАрхива => _выбранный?.Архивный == true ? "Вернуть" : "В архив";

    public СправкаСчётчика? Справка
    {
        get => _справка;
        private set
        {
            SetProperty(ref _справка, value);
            // Raised even when SetProperty found no change; this only costs a redundant
            // notification.
            OnPropertyChanged(nameof(ЕстьСправка));
        }
    }

    public bool ЕстьСправка => _справка is not null;

    /// <summary>Снятые счётчики по умолчанию скрыты: действующий набор открывается чистым.</summary>
    public bool ПоказыватьАрхивные
    {
        get => _показыватьАрхивные;
        set
        {
            if (SetProperty(ref _показыватьАрхивные, value))
            {
                // Reloads the list with the new filter; the current row stays selected by id if it
                // is still shown, otherwise the first row is taken.
                Перечитать();
            }
        }
    }

    /// <summary>
    /// Сводное напоминание вверху экрана: что передать и что к поверке — передача и ближайшая поверка
    /// заметны сразу, не подряд по всем строкам.
    /// </summary>
    public string Напоминание
    {
        get => _напоминание;
        private set
        {
            SetProperty(ref _напоминание, value);
            OnPropertyChanged(nameof(ЕстьНапоминание));
        }
    }

    public bool ЕстьНапоминание => _напоминание.Length > 0;

    /// <summary>Свежий контекст базы.</summary>
    public КонтекстБазы СоздатьКонтекст()
    {
        // The caller owns the returned context and must dispose it.
        return _сессия.СоздатьКонтекст();
    }

    /// <summary>Имя базы, видимое человеку: имя её файла без расширения.</summary>
    public string ИмяБазы => Path.GetFileNameWithoutExtension(_сессия.Путь);

    public void Перечитать(Guid? встатьНа = null)
    {
        // The id is captured before Строки is cleared; an explicit target wins over the current
        // selection.
        Guid? стояли = встатьНа ?? _выбранный?.Ид;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using var контекст = _сессия.СоздатьКонтекст();
        Картинки = КартинкиВРазделах.Включены(контекст);
        OnPropertyChanged(nameof(Картинки));
        OnPropertyChanged(nameof(Списком));
        var единицы = контекст.ЕдиницыИзмерения.AsNoTracking()
            .ToDictionary(е => е.Ид, е => е.Обозначение);
        // False sorts before true, so active meters come first, then by Порядок, then by name.
        var счётчики = контекст.Счётчики.AsNoTracking()
            .Where(с => _показыватьАрхивные || !с.Архивный)
            .OrderBy(с => с.Архивный).ThenBy(с => с.Порядок).ThenBy(с => с.Название)
            .ToList();
        // All readings are grouped in memory, including those of hidden meters. Each group is
        // ordered by ПоПорядку, so [^1] is the latest reading and [^2] the previous one.
        var показания = контекст.ПоказанияСчётчиков.AsNoTracking()
            .ToList()
            .GroupBy(п => п.СчётчикИд)
            .ToDictionary(г => г.Key, г => СлужбаСчётчиков.ПоПорядку(г).ToList());
        var разряды = РазрядыТабло.Все(контекст);
        var строки = new List<СтрокаСчётчика>();
        var дляПередачи = new List<string>();
        var дляПоверки = new List<string>();
        foreach (var с in счётчики)
        {
            // A meter with no readings gets an empty list, so последнее is null and the row shows
            // «показаний нет».
            var своё = показания.GetValueOrDefault(с.Ид) ?? [];
            // The unit text starts with a space so it can be appended straight after a number; it
            // is empty when there is no unit id or the id is unknown.
            var единица = с.ЕдиницаИзмеренияИд is { } идЕд && единицы.TryGetValue(идЕд, out var обозначение)
                ? $" {обозначение}" : string.Empty;
            var последнее = своё.LastOrDefault();
            var чтоПоследнее = последнее is null ? "показаний нет"
                : $"{СлужбаСчётчиков.ПоказатьЗоны(последнее, с.Зон, с.Знаков)}{единица} · {последнее.Дата:dd.MM.yyyy}";
            var расход = string.Empty;
            // Расход по зонам — отдельной строкой под показанием.
            var разрядов = разряды.TryGetValue(с.Ид, out var рд) ? рд : (int?)null;
            // Consumption needs two readings; with fewer, расход stays empty.
            if (своё.Count >= 2)
            {
                var расходПоЗонам = СлужбаСчётчиков.РасходЗон(своё[^2], последнее!, с.Зон, разрядов);
                // РасходЗон can return null, and then no consumption text is shown.
                if (расходПоЗонам is { })
                {
                    var предыдущее = своё[^2];
                    // For two zones with consumption 12 and 8, the text reads "+12 <zone 1> · +8
                    // <zone 2> = 20", then the unit and the previous reading's day and month.
                    // Числа formatted by Показать; a single-zone meter shows only "+sum".
                    расход = с.Зон > 1
                        ? "+" + string.Join(" · +", расходПоЗонам.Zip(ЗоныСчётчика.Названия(с.Зон))
                            .Select(з => СлужбаСчётчиков.Показать(з.Item1, с.Знаков) + " " + з.Item2))
                          + $" = {СлужбаСчётчиков.Показать(расходПоЗонам.Sum(), с.Знаков)}{единица} с {предыдущее.Дата:dd.MM}"
                        : $"+{СлужбаСчётчиков.Показать(расходПоЗонам.Sum(), с.Знаков)}{единица} с {предыдущее.Дата:dd.MM}";
                    if (СлужбаСчётчиков.ЧерезНоль(предыдущее, последнее!, с.Зон, разрядов))
                    {
                        расход += " (через ноль)";
                    }
                }
            }

            var состояние = СлужбаСчётчиков.Передача(с, своё, сегодня);
            // Days until verification, negative when it is overdue. For example, a verification on
            // the 10th seen on the 5th gives 5.
            var дней = с.ДатаПоверки is { } дата ? дата.DayNumber - сегодня.DayNumber : (int?)null;
            var сказано = new List<string>();
            var горит = false;
            // Only ПораПередать adds the meter to the reminder list, and only ПросроченоНачало
            // marks the row as urgent; other states add no text.
            switch (состояние)
            {
                case СостояниеПередачи.ПораПередать:
                    сказано.Add($"пора передать показания (до {с.ПередаватьПо}-го)");
                    дляПередачи.Add(с.Название);
                    break;
                case СостояниеПередачи.Скоро:
                    сказано.Add($"передать показания с {с.ПередаватьС}-го");
                    break;
                case СостояниеПередачи.ПросроченоНачало:
                    сказано.Add("показания этого месяца не переданы");
                    горит = true;
                    break;
            }

            // Поверка — только пока счётчик стоит: снятый верификации не передаёт, напоминать о ней нечего.
            if (!с.Архивный && дней is { } д && д <= 30)
            {
                // The sign is dropped before Дней, which expects a positive count.
                сказано.Add(д < 0 ? $"поверка просрочена на {Дней(-д)}"
                    : д == 0 ? "поверка сегодня" : $"поверка через {Дней(д)}");
                дляПоверки.Add(с.Название);
                // The |= keeps an urgency already set by an overdue transmission.
                горит |= д < 0;
            }

            // Zone tiles are built only for multi-zone meters, each taking its value from the last
            // reading's zone i; the history always covers six months.
            строки.Add(new СтрокаСчётчика(с.Ид, с.Название, ЗначокВида(с.Вид), чтоПоследнее, расход,
                string.Join(" · ", сказано), горит, с.Архивный)
            {
                Значение = последнее?.Значение, Знаков = с.Знаков,
                Зоны = с.Зон > 1 ? ЗоныСчётчика.Названия(с.Зон).Select((имя, i) => new ЗонаТабло(имя,
                    последнее?.Зона(i), с.Знаков)).ToArray() : [],
                Номер = с.Номер ?? string.Empty,
                КогдаИМера = последнее is { } п ? $"на {п.Дата:dd.MM.yyyy}{(единица.Length > 0 ? $" ·{единица}" : string.Empty)}" : "показаний нет",
                КистьВида = КистьВида(с.Вид),
                Месяцы = РасходПоМесяцам(своё, сегодня, 6, с.Зон, разрядов),
            });
        }

        // Строки is get-only, so its contents are replaced in place and the bound instance stays
        // the same.
        Строки.Clear();
        foreach (var с in строки)
        {
            Строки.Add(с);
        }

        // Пусто is computed from the count and has no setter, so it must be announced by hand.
        OnPropertyChanged(nameof(Пусто));
        var част = new List<string>();
        if (дляПередачи.Count > 0)
        {
            част.Add($"Пора передать показания: {string.Join(", ", дляПередачи)}.");
        }

        if (дляПоверки.Count > 0)
        {
            част.Add($"Поверка в ближайший месяц: {string.Join(", ", дляПоверки)}.");
        }

        // When nothing is due this is empty, and ЕстьНапоминание becomes false.
        Напоминание = string.Join(" ", част);
        // Список живой — строка пересоздаётся; выбранная отыскивается по ключу, а не по прошлому объекту.
        // Если выбор не сменился, справка перечитывается здесь же.
        var встать = Строки.FirstOrDefault(с => с.Ид == стояли) ?? Строки.FirstOrDefault();
        if (встать == _выбранный)
        {
            ОбновитьСправку();
            return;
        }

        // Through the setter this raises the dependent notifications and loads the details; a null
        // here, when the list is empty, clears Справка.
        Выбранный = встать;
    }

    private void ОбновитьСправку()
    {
        // Works on a local copy of the selection.
        var строка = _выбранный;
        if (строка is null)
        {
            Справка = null;
            return;
        }

        using var контекст = _сессия.СоздатьКонтекст();
        var счётчик = контекст.Счётчики.AsNoTracking().FirstOrDefault(с => с.Ид == строка.Ид);
        var разбор = new СлужбаСчётчиков(контекст)
            .Разобрать(строка.Ид, DateOnly.FromDateTime(DateTime.Today));
        // Both a meter that has disappeared and a null parse result clear the details rather than
        // showing partial data.
        if (счётчик is null || разбор is null)
        {
            Справка = null;
            return;
        }

        var единица = счётчик.ЕдиницаИзмеренияИд is { } идЕд
            ? контекст.ЕдиницыИзмерения.AsNoTracking().Where(е => е.Ид == идЕд).Select(е => е.Обозначение).FirstOrDefault()
            : null;
        var стать = счётчик.СтатьяИд is { } идСтат
            ? контекст.Статьи.AsNoTracking().Where(с => с.Ид == идСтат).Select(с => с.Название).FirstOrDefault()
            : null;
        // The unit flagged Базовая supplies the symbol, falling back to its code when the symbol
        // is empty and to an empty string when no such unit exists. Its decimal count defaults to
        // 2.
        var базовая = контекст.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        var символ = базовая is null ? string.Empty : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;
        Справка = new СправкаСчётчика(счётчик, разбор, единица, стать,
            базовая?.ЗнаковПослеЗапятой ?? 2, символ);
    }

    /// <summary>Кисть обозначения счётчика по его виду.</summary>
    public static IBrush КистьВида(ВидСчётчика вид)
    {
        return _кистиВидов.TryGetValue(вид, out var кисть)
            ? кисть
            : Brushes.SlateGray;
    }

    /// <summary>Расход, начисленный за каждый из <paramref name="месяцев"/> по сегодня: за месяц сложены
    /// периоды <see cref="СлужбаСчётчиков.Расход(ПоказаниеСчётчика, ПоказаниеСчётчика, int, int?)"/>,
    /// отнесённые по показанию, конец которого в этом месяце; месяц без показаний — ноль. Порядок памяти,
    /// новый справа.</summary>
    public static IReadOnlyList<double> РасходПоМесяцам(IReadOnlyList<ПоказаниеСчётчика> свои,
        DateOnly сегодня, int месяцев, int зон = 0, int? разрядов = null)
    {
        // The zone count is inferred when not given: any nonzero value at zone index 2 means 3
        // zones, else any at index 1 means 2, else 1.
        if (зон <= 0)
        {
            зон = свои.Any(п => п.Зона(2) != 0m) ? 3 : свои.Any(п => п.Зона(1) != 0m) ? 2 : 1;
        }

        var за = new Dictionary<(int Год, int Месяц), double>();
        // Each consecutive pair is credited to the month of the later reading; pairs for which
        // Расход returns null are skipped.
        for (var i = 1; i < свои.Count; i++)
        {
            if (СлужбаСчётчиков.Расход(свои[i - 1], свои[i], зон, разрядов) is not { } расход)
            {
                continue;
            }

            var ключ = (свои[i].Дата.Year, свои[i].Дата.Month);
            за[ключ] = за.GetValueOrDefault(ключ) + (double)расход;
        }

        var колонки = new List<double>(месяцев);
        // With месяцев = 6 and today in March, the columns run from October to March, oldest
        // first.
        var первый = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-(месяцев - 1));
        for (var n = 0; n < месяцев; n++)
        {
            var месяц = первый.AddMonths(n);
            // Months with no credited pair give 0.
            колонки.Add(за.GetValueOrDefault((месяц.Year, месяц.Month)));
        }

        return колонки;
    }

    public static Значок ЗначокВида(ВидСчётчика вид)
    {
        // The codes must exist in Значки.Статьи, since First throws when nothing matches; unlisted
        // kinds take the apartment rail icon.
        return вид switch
        {
            ВидСчётчика.ХолоднаяВода or ВидСчётчика.ГорячаяВода => Значки.Статьи.First(з => з.Код == "faucet"),
            ВидСчётчика.Электричество => Значки.Статьи.First(з => з.Код == "electricity"),
            ВидСчётчика.Газ or ВидСчётчика.Отопление => Значки.Статьи.First(з => з.Код == "flame"),
            _ => Значки.Рельса.Квартира,
        };
    }

    /// <summary>
    /// Used only for month names in Месяц.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Русская =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>«4 дня», «1 день», «11 дней»: просрочка поверки и срок показываются числом.</summary>
    public static string Дней(int n)
    {
        // Numbers ending in 11–14 always take «дней»; otherwise the last digit decides, so 21
        // gives «день», 22 gives «дня» and 112 gives «дней».
        var остаток = n % 100;
        if (остаток is >= 11 and <= 14)
        {
            return $"{n} дней";
        }

        return (n % 10) switch
        {
            1 => $"{n} день",
            2 or 3 or 4 => $"{n} дня",
            _ => $"{n} дней",
        };
    }

    internal static string Месяц(DateOnly м)
    {
        // The month name and four-digit year are formatted with Russian names from the ru-RU
        // culture.
        return м.ToString("MMMM yyyy", Русская);
    }
}
