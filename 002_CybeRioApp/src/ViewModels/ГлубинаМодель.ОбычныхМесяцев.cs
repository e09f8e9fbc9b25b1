using System.Collections.Concurrent;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core.Сущности;
using CybeRio.Головоломка;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Срез для полосы глубины: год целиком, и из него — для любого месяца: что он
/// значит в долгом, где финиш границы крупного дохода и первой такой траты
/// (5.4.4), и — с пересчётом финиша под крупные траты (5.4.5) — где они теперь, хвост
/// оптимума, риск собираемости, и какие годы он из себя представляет с полосами глубины.
/// </summary>
public sealed partial class ГлубинаМодель : ObservableObject
{
    private static string ОбычныхМесяцев(decimal сколько) => сколько.ToString("0.0", Ру) + " обычного месяца";

    /// <summary>Слова под спиралью запаса по месяцам: сколько обычных месяцев можно было бы жить на эти вещи.</summary>
    private static string? СловаОбычныхМесяцев(КартинаЗапаса з)
    {
        // Null means no figure exists at all. If some figures exist but none is positive, the next
        // lines return an explanatory sentence instead.
        if (з.Месяцы.All(м => м.ОбычныхМесяцев is null)) return null;
        var месяцы = з.Месяцы.Where(м => м.ОбычныхМесяцев is { } x && x > 0).ToList();
        if (месяцы.Count == 0) return "В обычных месяцах трат пока не посчитать: записей трат мало.";
        // This is the earliest month with a positive figure, since Where keeps the order of
        // з.Месяцы.
        var лучший = месяцы[0];
        // MaxBy keeps the first of several equal maxima.
        var больше = месяцы.MaxBy(м => м.ОбычныхМесяцев!.Value)!;
        // The list cannot be empty here, because All on an empty sequence returns true and the
        // method has already returned null.
        var конец = з.Месяцы[^1];
        var строки = new List<string>();
        // Months that coincide with the last month are skipped so one month is not named twice.
        // The last month is always reported as «сейчас».
        if (лучший.Ключ != конец.Ключ) строки.Add(ОбычныхМесяцев(лучший.ОбычныхМесяцев!.Value) + " в " + ДатаМесяца(лучший));
        if (больше.Ключ != лучший.Ключ && больше.Ключ != конец.Ключ) строки.Add("больше всего " + ОбычныхМесяцев(больше.ОбычныхМесяцев!.Value) + " в " + ДатаМесяца(больше));
        if (конец.ОбычныхМесяцев is { } нф) строки.Add("сейчас " + ОбычныхМесяцев(нф));
        else if (конец.Остаток > 0) строки.Add("сейчас не посчитать — мало записей трат за полгода");
        var текст = "В обычных месяцах трат того времени: " + string.Join(", ", строки) + ".";
        if (з.Имущество.Count > 0)
            текст += " В сосудах и имущество (" + string.Join(", ", з.Имущество) + ") — это величина, а не запас на чёрный день: запас — на вкладке «Мера».";
        return текст;
    }

    /// <summary>Слова под спиралью запаса: изменение в каждой эпохе (5.4.5).</summary>
    private string? СловаЭпохЗапаса(КартинаЗапаса з, Func<МесяцЗапаса, long> знач)
    {
        var эпохи = _климат?.Эпохи ?? [];
        if (эпохи.Count == 0) return "Эпох пока нет — спираль бледная: назовите эпохи справа, и дуги возьмут их цвета.";
        var части = new List<string>();
        for (int и = 0; и < эпохи.Count; и++)
        {
            // Epoch starts are cut to their month key to compare with month keys. For
            // example, 17.03 becomes 03. The next epoch's start is this epoch's end, so epochs
            // are taken in the order given.
            var начало = эпохи[и].Начало.Year * 12 + эпохи[и].Начало.Month - 1;
            var конец = и + 1 < эпохи.Count ? эпохи[и + 1].Начало.Year * 12 + эпохи[и + 1].Начало.Month - 1 : (int?)null;
            var прежде = з.Месяцы.LastOrDefault(м => м.Ключ < начало);
            var внутри = з.Месяцы.LastOrDefault(м => м.Ключ >= начало && (конец is null || м.Ключ < конец));
            // Epochs with no months are left out of the sentence.
            if (внутри is null) continue;
            // This is the last value inside the epoch minus the last value before it, or minus 0
            // if nothing precedes it. For example, 120 000 before and 150 000 inside gives +30
            // 000.
            var изм = знач(внутри) - (прежде is null ? 0 : знач(прежде));
            части.Add($"«{эпохи[и].Название}» {(изм >= 0 ? "+" : "−")}{Кратко(Math.Abs(изм))}");
        }
        // Null when epochs exist but none holds a month; a missing epoch list instead gets the
        // hint above.
        return части.Count == 0 ? null : "По эпохам: " + string.Join(", ", части) + ".";
    }

    public bool ЕстьЭпохи => ЭпохиКлимата.Count > 0;
    public bool ЕстьПереломы => Переломы.Count > 0;
    public bool НетНиЭпохНиПереломов => !ЕстьЭпохи && !ЕстьПереломы;

    public IReadOnlyList<НеделяКлимата> НеделиСпирали
    {
        get => _недели;
        private set => SetProperty(ref _недели, value);
    }

    public IReadOnlyList<ЭпохаСпирали> ЭпохиСпирали
    {
        get => _эпохиСпирали;
        private set => SetProperty(ref _эпохиСпирали, value);
    }

    public long КрупноеСпирали => _климат?.Крупное ?? 0;

    /// <summary>«по эпохам» — честный вид со сбросом к началу эпохи; «с отскоком» — удивление (7.12 B2).</summary>
    public bool СпиральПоЭпохам
    {
        get => _поЭпохам;
        set
        {
            // SetProperty returns false for an unchanged value, so nothing is re-raised. The words
            // are rebuilt only once a stock picture exists.
            if (!SetProperty(ref _поЭпохам, value)) return;
            OnPropertyChanged(nameof(СпиральУдивление));
            if (_запас is not null) ОбновитьСловаЗапаса();
        }
    }
    /// <summary>«с отскоком» — вид по умолчанию (7.12 B2).</summary>
    public bool СпиральУдивление
    {
        get => !_поЭпохам;
        // Routing through СпиральПоЭпохам makes both properties raise their notifications.
        set => СпиральПоЭпохам = !value;
    }

    /// <summary>«в большом мире» — подсказка о фазе луны и дне лета (5.1.3 б.9). Только подсказка: ничего не считается.</summary>
    public bool СпиральМир
    {
        get => _мир;
        set { if (SetProperty(ref _мир, value)) OnPropertyChanged(nameof(НеделяТекст)); }
    }

    public КартинаФигуры ФигураЛет
    {
        get => _фигураЛет;
        private set => SetProperty(ref _фигураЛет, value);
    }

    public IReadOnlyList<ЛестницаГода> ЛестницыЛет
    {
        get => _лестницы;
        private set => SetProperty(ref _лестницы, value);
    }

    /// <summary>Вывод года строкой (5.4.6): «год был с одной крупной волной — у мая, чуть менее года…».</summary>
    public string КлиматИтог
    {
        get => _климатИтог;
        private set => SetProperty(ref _климатИтог, value);
    }

    public bool КлиматМалоИстории => _климат?.МалоИстории == true;
    public bool КлиматЕсть => _климат?.Недели?.Count > 0;

    public string КлиматМалоИсторииТекст
    {
        get
        {
            if (_климат is null) return string.Empty;
            return "Для климата нужно хотя бы три года записей, а здесь "
                + _климат.ЛетЗаписей.ToString("0.0", CultureInfo.GetCultureInfo("ru-RU"))
                + " — пока видно то, что есть: удивления недель начнутся с третьего года, переломы — когда будет с чем сравнить год.";
        }
    }

    /// <summary>Номер выбранной недели от старта длинной корзины; 0 — не выбрана.</summary>
    public int ВыбранаНеделя
    {
        get => _неделя;
        set
        {
            // Every property below reads _неделя, so each one is re-raised.
            if (!SetProperty(ref _неделя, value)) return;
            OnPropertyChanged(nameof(НеделяТекст));
            OnPropertyChanged(nameof(ЕстьНеделя));
            OnPropertyChanged(nameof(ПодвалКлиматаВиден));
            OnPropertyChanged(nameof(ПоказатьНеделю));
            OnPropertyChanged(nameof(ПодсказкаНедели));
        }
    }

    public bool ЕстьНеделя => НеделяВыбранная is not null;

    public bool ПодвалКлиматаВиден => ЕстьНеделя || ПоясненияВидны || _спиральЗапас;

    public bool ПоказатьНеделю => !_спиральЗапас && ЕстьНеделя;

    public bool ПодсказкаНедели => !_спиральЗапас && !ЕстьНеделя;

    public bool ПоказатьМесяцЗапаса => _спиральЗапас && ЕстьМесяцЗапаса;

    public bool ПодсказкаЗапаса => _спиральЗапас && !ЕстьМесяцЗапаса;

    private НеделяКлимата? НеделяВыбранная
        => _недели.FirstOrDefault(н => н.Год * 52 + н.Неделя == _неделя);

    public string НеделяТекст
    {
        get
        {
            var н = НеделяВыбранная;
            if (н is null) return string.Empty;
            var словами = $"Неделя {н.С:dd.MM}–{н.По:dd.MM.yyyy}: {Полно(н.Сумма)}";
            // This takes the last epoch starting on or before the week's first day.
            var эпоха = _климат?.Эпохи.LastOrDefault(э => э.Начало <= н.С) is { } э0 ? $" Эпоха «{э0.Название}»." : string.Empty;
            if (_мир)
            {
                var луной = БольшойМир.Словами(БольшойМир.Месяц(н.С.Year, н.С.Month));
                // The world note is added only when the moon text is non-empty.
                if (луной is { Length: > 0 }) эпоха += $" Мир: {луной}.";
            }
            // The ratio is printed only when Ожидание is above zero, avoiding a division by zero.
            // For example, 30 000 against 12 000 reads «2,5».
            return н.Вид switch
            {
                ВидПогоды.Немая => словами + ". Первые два года — обычное для этой недели ещё не известно." + эпоха,
                ВидПогоды.Гроза => словами + " — обычно для этой недели ≈ " + Кратко(н.Ожидание) + ": больше обычного" + (н.Ожидание > 0 ? " в " + ((double)н.Сумма / н.Ожидание).ToString("0.0", CultureInfo.GetCultureInfo("ru-RU")) + " раза." : ".") + эпоха,
                ВидПогоды.Затишье => словами + " — обычно для этой недели ≈ " + Кратко(н.Ожидание) + ": меньше обычного." + эпоха,
                ВидПогоды.Идёт => словами + " — неделя идёт." + эпоха,
                _ => словами + " — обычно для этой недели ≈ " + Кратко(н.Ожидание) + ": как обычно." + эпоха,
            };
        }
    }

    /// <summary>Честная оговорка о годе (6.2): сказанные траты из Netto — «заявлено», под их цифрами.</summary>
    public string КлиматЗаявлено
    {
        get => _климатЗаявлено;
        private set => SetProperty(ref _климатЗаявлено, value);
    }
}
