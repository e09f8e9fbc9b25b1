/*
 * Turns hashtagged spending and income rows into a ranked list of all tags and a detailed
 * breakdown of one tag. Tags are compared by the key from Хештеги.Ключ, so differently written
 * forms of one tag merge, and the first form met becomes the label. Amounts are summed as decimals
 * and only then converted with Деньги.ДоМинорной. Counts are of distinct operation ids, because
 * one operation may span several rows. Lookup dictionaries map ids to names for categories, shops,
 * contacts and participants.
 */
using CybeRio.Core;
namespace CybeRio.Data;
/// <summary>
/// Срез операций по хештегам: список всех тегов с числом операций, тратами, доходами и периодом,
/// и разбор одного тега — статьи трат и доходов, места, участники, помесячный график, другие теги
/// рядом с ним и крупные операции.
/// </summary>
public sealed partial class СрезТегов {
  private readonly List<Строка> _строки;
  /// <summary>
  /// Operations without an exchange rate, kept with only their id and tags; they add no amounts and
  /// are only counted in Разобрать.
  /// </summary>
  private readonly List<(Guid Оп, IReadOnlyList<string> Теги)> _безКурса;

  private readonly Dictionary<Guid, string> _статьи;
  private readonly Dictionary<Guid, string> _магазины;
  private readonly Dictionary<Guid, string> _контакты;
  private readonly Dictionary<Guid, string> _участники;

  private СрезТегов(List<Строка> строки,
    List<(Guid Оп, IReadOnlyList<string> Теги)> безКурса,
    Dictionary<Guid, string> статьи, Dictionary<Guid, string> магазины,
    Dictionary<Guid, string> контакты, Dictionary<Guid, string> участники) {
    _строки = строки;
    _безКурса = безКурса;
    this._статьи = статьи;
    this._магазины = магазины;
    this._контакты = контакты;
    this._участники = участники;
  }

  /// <summary>
  /// Each row is paired with each of its tags and grouped by key, so a tag's totals include every
  /// row carrying it. The result is sorted by spending, then income, both descending, then by label
  /// ignoring case.
  /// </summary>
  public IReadOnlyList<ТегБазы> Список() =>
    _строки
      .SelectMany(с1 => с1.Теги, (с1, т) => (с1, т))
        .GroupBy(x => Хештеги.Ключ(x.т))
          .Select(г => new ТегБазы(
             г.Key,
             г.Select(п => п.т).First(),
             Деньги.ДоМинорной(г.Where(п => !п.с1.Доход).Sum(п => п.с1.Сумма)),
             Деньги.ДоМинорной(г.Where(п => п.с1.Доход).Sum(п => п.с1.Сумма)),
             г.Select(п => п.с1.Оп).Distinct().Count(),
             г.Min(п => п.с1.Дата),
             г.Max(п => п.с1.Дата)))
          .OrderByDescending(т => т.Потрачено)
          .ThenByDescending(т => т.Принесло)
          .ThenBy(т => т.Подпись, StringComparer.CurrentCultureIgnoreCase)
          .ToList();

  /// <param name="тег">тег с начальной `#` или без неё</param>
  public РазборТега? Разобрать(string тег) {
    // Adding the missing '#' makes "отпуск" and "#отпуск" produce the same key.
    string ключ = Хештеги.Ключ(тег.StartsWith('#') ? тег : "#" + тег);
    List<Строка> строки = _строки
      .Where(с1 => с1.Теги.Any(т => Хештеги.Ключ(т) == ключ))
      .ToList();
    // A tag carried by no row yields null rather than an empty breakdown.
    if (строки.Count == 0) return null;

    string подпись = строки.SelectMany(с1 => с1.Теги).First(т => Хештеги.Ключ(т) == ключ);
    // уникальные операции без курса валюты, у которых есть этот тег
    int безКурсаСтрок = _безКурса
      .Where(б => б.Теги.Any(т => Хештеги.Ключ(т) == ключ))
      .Select(б => б.Оп)
      .Distinct()
      .Count();
    List<Строка> траты = строки.Where(с1 => !с1.Доход).ToList();
    List<Строка> доходы = строки.Where(с1 => с1.Доход).ToList();

    DateOnly первая = строки.Min(с1 => с1.Дата), последняя = строки.Max(с1 => с1.Дата);
    List<МесяцТега> графикМесяцев = new();
    Dictionary<DateOnly, List<Строка>> подМесяцы = строки
      .GroupBy(с1 => new DateOnly(с1.Дата.Year, с1.Дата.Month, 1))
      .ToDictionary(г => г.Key, г => г.ToList());
    // Walks month starts from the first row's month to the last date, so months with no rows still
    // get zero entries. Rows on 15 Jan and 3 Mar give Jan, Feb (zeros) and Mar; 1 Apr is past 3
    // Mar, so the loop stops.
    for (DateOnly м = new(первая.Year, первая.Month, 1); м <= последняя; м = м.AddMonths(1)) {
      List<Строка> в1 = подМесяцы.GetValueOrDefault(м) ?? new List<Строка>();
      графикМесяцев.Add(new МесяцТега(м,
        Деньги.ДоМинорной(в1.Where(с1 => !с1.Доход).Sum(с1 => с1.Сумма)),
        Деньги.ДоМинорной(в1.Where(с1 => с1.Доход).Sum(с1 => с1.Сумма)),
        разныхОпераций(в1)));
    }

    // Places are ranked by spending only, keeping the top seven; a null place forms its own «без
    // места» group.
    List<ДоляРазбора> места = траты.GroupBy(с1 => с1.Место)
      .Select(г => new ДоляРазбора(г.Key,
        НазваниеМеста(г.Key),
        Деньги.ДоМинорной(г.Sum(с1 => с1.Сумма)), разныхОпераций(г)))
      .OrderByDescending(д => д.Сумма).Take(7).ToList();
    if (места.Count == 1 && места[0].Ид is null) места = new(); // одна строка «без места» — не долей, не показываем
    // Participants are not capped; a missing participant id shows as "—".
    List<ДоляРазбора> участники = траты.GroupBy(с1 => с1.Участник)
      .Select(г => new ДоляРазбора(г.Key,
        г.Key is null ? "не указан" : _участники.GetValueOrDefault(г.Key!.Value, "—"),
        Деньги.ДоМинорной(г.Sum(с1 => с1.Сумма)), разныхОпераций(г)))
      .OrderByDescending(д => д.Сумма).ToList();
    // As with places, a single «не указан» group carries no share and is dropped.
    if (участники.Count == 1 && участники[0].Ид is null) участники = new();
    // Other tags on the same spending rows, merged by key, top eight by amount; the id is null
    // because tags have none.
    List<ДоляРазбора> другиеТеги = траты
      .SelectMany(с1 => с1.Теги, (с1, т) => (с1, т))
        .Where(п => Хештеги.Ключ(п.т) != ключ)
        .GroupBy(п => Хештеги.Ключ(п.т))
          .Select(г => new ДоляРазбора(null, г.Select(п => п.т).First(),
            Деньги.ДоМинорной(г.Sum(п => п.с1.Сумма)),
            г.Select(п => п.с1.Оп).Distinct().Count()))
          .OrderByDescending(д => д.Сумма)
          .Take(8).ToList();

    // Rows are merged per operation so a split operation counts once at its full amount. Date,
    // place, category and note come from its first row, and the place name is looked up in shops,
    // then contacts.
    List<КрупнаяЗапись> крупные = траты
      .GroupBy(с1 => с1.Оп)
        .Select(г => (Оп: г.Key, Дата: г.First().Дата, Сумма: г.Sum(с1 => с1.Сумма),
           Место: г.First().Место, Статья: г.First().Статья, Примечание: г.First().Примечание))
        .OrderByDescending(з => з.Сумма)
        .Take(5)
        .Select(з => new КрупнаяЗапись(з.Оп, з.Дата, Деньги.ДоМинорной(з.Сумма),
           _статьи.GetValueOrDefault(з.Статья) ?? "—",
           з.Место is { } мп
             ? _магазины.GetValueOrDefault(мп) ?? _контакты.GetValueOrDefault(мп) ?? string.Empty
             : string.Empty,
           з.Примечание ?? string.Empty))
        .ToList();

    return new РазборТега(ключ, подпись,
      разныхОпераций(строки),
      Деньги.ДоМинорной(траты.Sum(с1 => с1.Сумма)),
      Деньги.ДоМинорной(доходы.Sum(с1 => с1.Сумма)),
      первая, последняя,
      графикМесяцев,
      статьиИз(траты),
      статьиИз(доходы),
      места,
      участники,
      другиеТеги,
      крупные,
      безКурсаСтрок);

    // Categories whose converted total is zero are dropped before taking the top ten.
    List<ДоляРазбора> статьиИз(List<Строка> х) => х.GroupBy(с1 => с1.Статья)
      .Select(г => new ДоляРазбора(г.Key, _статьи.GetValueOrDefault(г.Key) ?? "—",
        Деньги.ДоМинорной(г.Sum(с1 => с1.Сумма)), разныхОпераций(г)))
      .Where(д => д.Сумма != 0)
      .OrderByDescending(д => д.Сумма)
      .Take(10).ToList();

    string НазваниеМеста(Guid? м) =>
      м is { } ид
        ? _магазины.GetValueOrDefault(ид) ?? _контакты.GetValueOrDefault(ид) ?? "—"
        : "без места";

    // Static, so it uses no instance state; counts distinct operation ids.
    static int разныхОпераций(IEnumerable<Строка> х) =>
      х.Select(с1 => с1.Оп).Distinct().Count();
  }

  private sealed record Строка(Guid Оп, DateOnly Дата, bool Доход, Guid Статья, Guid? Место, Guid? Участник,
    string? Примечание, IReadOnlyList<string> Теги, decimal Сумма);
}
