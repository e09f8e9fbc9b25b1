/*
 * Turns one analysis result for an article over a period into ready-to-show text, month bars and
 * share rows. The constructor reads the Data.РазборСтатьи once and fills every property, passing
 * each amount through the optional показать conversion before formatting it with знаков decimals.
 * After construction only the two hooks, ВРеестр and ВОтчёт, can change; the caller sets them.
 * Each share row's fraction is its sum divided by the article's total. A click on a row reaches
 * Провалиться, which forwards the row's id to the callback from the constructor only when that row
 * allows drilling down.
 */
namespace CybeRio.App.ViewModels;

/// <summary>Одна доля в показе: имя, сумма, число записей и долька.</summary>
public sealed record ДоляПоказ(Guid? Ид, string Подпись, string Сумма, string Записей, double Доля, bool МожноПровалиться, Avalonia.Media.Imaging.Bitmap? Аватар = null)
{
    /// <summary>Есть ли у участника аватарка.</summary>
    public bool ЕстьАватар => Аватар is not null;
    /// <summary>Долька статьи в сумме: как она смотрится на строке.</summary>
    public double ШиринаПолосы => Math.Max(2, Math.Round(Доля * 160));

    /// <summary>
    /// Shares under 0.005 show as "&lt;1%"; otherwise the share is rounded to a whole percent, e.g.
    /// 0.237 gives "24%".
    /// </summary>
    public string ДоляТекст => Доля < 0.005 ? "<1%" : (Доля * 100).ToString("0") + "%";
}

/// <summary>Одна крупная запись для показа: дата строкою, сумма, что и где.</summary>
public sealed record КрупнаяЗаписьПоказ(string Дата, string Сумма, string Что, string Где);

/// <summary>Что насчиталось по статье за отрезок, в виде для показа.</summary>
public sealed class РазборСтатьиПоказ
{
    public РазборСтатьиПоказ(Data.РазборСтатьи р, int знаков, string единица, Action<Guid> провалиться, Func<long, long>? показать = null, IReadOnlyDictionary<Guid, Avalonia.Media.Imaging.Bitmap>? аватарки = null)
    {
        // With no converter, amounts pass through unchanged, so later code can call показать
        // without a null check.
        показать ??= с => с;
        СтатьяИд = р.СтатьяИд;
        Тип = р.Тип;
        С = р.С;
        По = р.По;
        _провалиться = провалиться;
        Заголовок = р.Название;
        // The month count gets its Russian plural form and the start date its genitive month name.
        // The data-months note is added only when some, but not all, months have records, e.g. 7
        // of 12 gives " · записи есть в 7 из них".
        Подзаголовок = $"за {Месяцев(р.Месяцев)}, с {Родительный(р.С)} {р.С.Year}"
            + (р.МесяцевСДанными < р.Месяцев && р.МесяцевСДанными > 0 ? $" · записи есть в {р.МесяцевСДанными} из них" : string.Empty);
        // With zero records, the main line says so and shows no share, so a 0% never appears.
        Главное = р.Записей == 0
            ? "Записей за этот отрезок нет"
            : $"{Деньги(р.Всего)} {единица} · {ДоляТекст(р.Доля)} всех {(р.Тип == Core.ТипСтатьи.Расход ? "расходов" : "доходов")}";
        Подробности = р.Записей == 0
            ? string.Empty
            : $"В месяц около {Деньги(р.ВМесяц)} {единица} · записей {р.Записей} ({р.ЗаписейВМесяц:0.#} в месяц) · средняя запись {Деньги(р.СреднийЧек)} {единица}";
        Столбики = р.ПоМесяцам.Select(м =>
        {
            // The short month name is taken in the Russian culture, and its trailing dot is
            // trimmed.
            var название = м.Начало.ToString("MMM", Русская).TrimEnd('.');
            // The year-ago bar is null rather than zero when there is no year-ago data, so a
            // missing year is not drawn as an empty one.
            return new Views.Столбик(название, показать(м.Сумма), р.ЕстьГодНазад ? показать(м.ГодНазад) : null);
        }).ToList();
        ЕстьГодНазад = р.ЕстьГодНазад;
        // Requiring a positive year-ago total keeps the division below from dividing by zero.
        if (р.ЕстьГодНазад && р.ВсегоГодНазад > 0)
        {
            var разница = р.Всего - р.ВсегоГодНазад;
            // Example: 12000 now against 10000 a year earlier gives a difference of 2000 and 20%,
            // shown as "+20%".
            var доля = (double)разница / р.ВсегоГодНазад * 100;
            ГодКГоду = $"Годом раньше за те же месяцы: {Деньги(р.ВсегоГодНазад)} {единица} — сейчас {(разница >= 0 ? "больше" : "меньше")} на {Деньги(Math.Abs(разница))} ({(разница >= 0 ? "+" : "−")}{Math.Abs(доля):0}%).";
            // An expense that grew, or an income that fell, counts as the worse outcome.
            ГодКГодуМинус = (разница > 0 && р.Тип == Core.ТипСтатьи.Расход) || (разница < 0 && р.Тип == Core.ТипСтатьи.Доход);
        }
        else
        {
            // If year-ago data exists but is zero, a note says so. Without year-ago data the text
            // stays empty, so ЕстьГодКГоду is false.
            ГодКГоду = р.ЕстьГодНазад ? "Годом раньше по этой статье записей не было." : string.Empty;
            ГодКГодуМинус = false;
        }
        // The divisor is kept at 1 or more, so a zero or negative total never divides by zero.
        var всего = Math.Max(1L, р.Всего);
        Что = р.Что;
        Дети = р.Дети.Select(д =>
        {
            Guid? ид = д.Ид;
            // A row can be drilled into only in article mode, only when it has an id, and only
            // when that id differs from the current article, so a click never reopens the same
            // article.
            return new ДоляПоказ(ид, д.Название, Деньги(д.Сумма), Записей(д.Записей), (double)д.Сумма / всего,
                р.Что == Data.ЧтоПодЛупой.Статья && д.Ид is { } и && и != р.СтатьяИд);
        }).ToList();
        Места = р.Места.Select(д => new ДоляПоказ(null, д.Название, Деньги(д.Сумма), Записей(д.Записей), (double)д.Сумма / всего, false)).ToList();
        Участники = р.Участники.Select(д =>
        {
            // The avatar is looked up by participant id; it stays null when the id, the dictionary
            // or the entry is missing.
            return new ДоляПоказ(null, д.Название, Деньги(д.Сумма), Записей(д.Записей), (double)д.Сумма / всего, false,
                д.Ид is { } и && аватарки is not null ? аватарки.GetValueOrDefault(и) : null);
        }).ToList();
        Теги = р.Теги.Select(д => new ДоляПоказ(null, д.Название, Деньги(д.Сумма), Записей(д.Записей), (double)д.Сумма / всего, false)).ToList();
        ПоДнямНедели = р.ПоДнямНедели.Select(д => new ДоляПоказ(null, д.Название, Деньги(д.Сумма), Записей(д.Записей), (double)д.Сумма / всего, false)).ToList();
        Крупнейшие = р.Крупнейшие.Select(з => new КрупнаяЗаписьПоказ(
            з.Дата.ToString("d MMM yyyy", Русская).Replace(".", ""),
            Деньги(з.Сумма),
            з.Статья + (з.Примечание.Length > 0 ? " · " + з.Примечание : string.Empty),
            з.Где)).ToList();
        Знаков = знаков;
        ЕстьЗаписи = р.Записей > 0;

        // Converts first and then formats, so every shown amount matches the bar values.
        string Деньги(long с) => Core.Деньги.Показать(показать(с), знаков, false);

        // The default arm covers December.
        static string Родительный(DateOnly д) => д.Month switch
        {
            1 => "января",
            2 => "февраля",
            3 => "марта",
            4 => "апреля",
            5 => "мая",
            6 => "июня",
            7 => "июля",
            8 => "августа",
            9 => "сентября",
            10 => "октября",
            11 => "ноября",
            _ => "декабря",
        };
    }

    /// <summary>За какую статью разбор.</summary>
    public Guid СтатьяИд { get; }

    /// <summary>Что разбираем дальше: статьи, места или люди.</summary>
    public Data.ЧтоПодЛупой Что { get; }

    public Core.ТипСтатьи Тип { get; }
    /// <summary>
    /// A new record can be started only in article mode and with a non-empty article id.
    /// </summary>
    public bool МожноЗаписать => Что == Data.ЧтоПодЛупой.Статья && СтатьяИд != Guid.Empty;
    public string ПодписьЗаписи => Тип == Core.ТипСтатьи.Доход ? "+ Записать доход" : "− Записать расход";
    public DateOnly С { get; }
    public DateOnly По { get; }

    /// <summary>Показать эту статью в реестре за её период.</summary>
    public Action<РазборСтатьиПоказ>? ВРеестр { get; set; }
    public bool МожноВРеестр => ВРеестр is not null;
    public void ПоказатьВРеестре() => ВРеестр?.Invoke(this);

    /// <summary>Перевести в отчёт: свод этой статьи за её период.</summary>
    public Action<РазборСтатьиПоказ>? ВОтчёт { get; set; }
    /// <summary>
    /// Sending to the report needs both the hook and article mode.
    /// </summary>
    public bool МожноВОтчёт => ВОтчёт is not null && Что == Data.ЧтоПодЛупой.Статья;
    public void ПоказатьВОтчёте() => ВОтчёт?.Invoke(this);

    public string ЗаголовокДетей => Что == Data.ЧтоПодЛупой.Статья ? "ИЗ ЧЕГО СКЛАДЫВАЕТСЯ" : "НА ЧТО";
    /// <summary>Дочерние статьи кликабельны: по ним можно провалиться ниже родителя.</summary>
    public bool ДетиКликабельны => Что == Data.ЧтоПодЛупой.Статья;
    public string Заголовок { get; }
    public string Подзаголовок { get; }
    public string Главное { get; }
    public string Подробности { get; }
    public IReadOnlyList<Views.Столбик> Столбики { get; }
    public bool ЕстьГодНазад { get; }
    public string ГодКГоду { get; } = string.Empty;
    /// <summary>Да, когда расход вырос или доход упал против того же отрезка годом раньше.</summary>
    public bool ГодКГодуМинус { get; }
    public bool ЕстьГодКГоду => ГодКГоду.Length > 0;
    public IReadOnlyList<ДоляПоказ> Дети { get; }
    public IReadOnlyList<ДоляПоказ> Места { get; }
    public IReadOnlyList<ДоляПоказ> Участники { get; }
    public bool ЕстьДети => Дети.Count > 0;
    /// <summary>
    /// The place list is hidden when the analysis is already by place; the participant list on the
    /// next line follows the same rule.
    /// </summary>
    public bool ЕстьМеста => Места.Count > 0 && Что != Data.ЧтоПодЛупой.Место;
    public bool ЕстьУчастники => Участники.Count > 0 && Что != Data.ЧтоПодЛупой.Участник;
    /// <summary>Метки записей — теги и их суммы.</summary>
    public IReadOnlyList<ДоляПоказ> Теги { get; }
    /// <summary>В какие дни недели выходили записи за отрезок.</summary>
    public IReadOnlyList<ДоляПоказ> ПоДнямНедели { get; }
    /// <summary>Самые крупные записи по этой статье за отрезок.</summary>
    public IReadOnlyList<КрупнаяЗаписьПоказ> Крупнейшие { get; }
    /// <summary>Есть ли записи за отрезок.</summary>
    public bool ЕстьЗаписи { get; }
    public bool ЕстьТеги => Теги.Count > 0;
    public bool ЕстьКрупнейшие => Крупнейшие.Count > 0;
    public int Знаков { get; }

    public void Провалиться(ДоляПоказ доля)
    {
        // Rows that cannot be drilled into, or that have no id, are ignored.
        if (доля is { МожноПровалиться: true, Ид: { } ид }) _провалиться(ид);
    }

    private readonly Action<Guid> _провалиться;
    private static readonly System.Globalization.CultureInfo Русская = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// Uses the same 0.005 threshold as ДоляПоказ but spells the small case out in words.
    /// </summary>
    private static string ДоляТекст(double д) => д < 0.005 ? "меньше 1%" : (д * 100).ToString("0") + "%";
    /// <summary>
    /// Russian plural rule: endings 11–14 take "месяцев", a last digit of 1 takes "месяц", and 2–4
    /// take "месяца". So 21 gives "21 месяц" and 112 gives "112 месяцев".
    /// </summary>
    private static string Месяцев(int n) => (n % 100) is >= 11 and <= 14 ? $"{n} месяцев" : (n % 10) == 1 ? $"{n} месяц" : (n % 10) is >= 2 and <= 4 ? $"{n} месяца" : $"{n} месяцев";
    /// <summary>
    /// Same rule for records: 3 gives "3 записи", 11 gives "11 записей".
    /// </summary>
    private static string Записей(int n) => (n % 100) is >= 11 and <= 14 ? $"{n} записей" : (n % 10) == 1 ? $"{n} запись" : (n % 10) is >= 2 and <= 4 ? $"{n} записи" : $"{n} записей";
}
