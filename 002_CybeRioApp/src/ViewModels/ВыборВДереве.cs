/*
 * Drives a searchable dropdown picker over a flat list of tree items. Typing into Запрос drops the
 * selection, re-filters Показанные and opens the list, while Выбрать, ВстатьНа and Написать set
 * the text without those side effects. Derived classes load items through Наполнить and may add
 * favourites and a collapse key. Filtering runs Отобрать → Отобранные → Собрать: an empty query
 * shows favourites and then the tree minus collapsed subtrees, while a non-empty query ranks
 * matching items by Вес. Static fields shared by every instance track the open picker, so that
 * opening one closes the previous one, and remember collapsed branches per key.
 */
namespace CybeRio.App.ViewModels;

using System.Collections.ObjectModel;

public abstract class ВыборВДереве: CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
  #region Выбор

  /// <summary>
  /// SetProperty returns false for an unchanged value, so the four properties derived from the
  /// selection are raised only on a real change.
  /// </summary>
  public IПунктДерева? Выбранная
  {
    get;
    set
    {
      if (SetProperty(ref field, value))
      {
        OnPropertyChanged(nameof(ЕстьВыбор));
        OnPropertyChanged(nameof(ПодсказкаПоля));
        OnPropertyChanged(nameof(МожноЗавестиРядом));
        OnPropertyChanged(nameof(ПодписьВыбранной));
      }
    }
  }

  public abstract string Приглашение
  {
    get;
  }

  /// <summary>Полное имя выбранного пункта, а без выбора — набранный текст</summary>
  public string ПодсказкаПоля =>
    Выбранная?.Полное ?? Запрос;

  public bool ЕстьВыбор =>
    Выбранная != null;

  /// <summary>
  /// Показанные is edited in place rather than replaced, so Отобрать raises this property after
  /// each rebuild.
  /// </summary>
  public bool ПустоНашлось =>
    Показанные.Count == 0;

  /// <summary>
  /// The item Enter picks when nothing is selected. For example, typing "Ось" when two leaves carry
  /// that name under different paths returns null, so Enter does nothing rather than guess between
  /// them.
  /// </summary>
  public IПунктДерева? Первая
  {
    get
    {
      var набрано = Запрос.Trim();
      if (набрано.Length > 0)
      {
        // Items whose full name equals their short name have no path and are skipped here. Bare
        // names are matched below, after the homonym check.
        var точное = _всё.FirstOrDefault(п => (!п.Ветка || ВеткиВыбираются)
          && п.Полное != п.Название
          && string.Equals(п.Полное, набрано, StringComparison.CurrentCultureIgnoreCase));
        if (точное != null)
          return точное;

        if (ТёзокНабранного > 1)
          return null;

        var вПоказанном = Показанные.FirstOrDefault(п => !п.Ветка
          && string.Equals(п.Название, набрано, StringComparison.CurrentCultureIgnoreCase))
          ??
          (ВеткиВыбираются
            ? Показанные.FirstOrDefault(п => п.Ветка
                && string.Equals(п.Название, набрано, StringComparison.CurrentCultureIgnoreCase))
            : null);
        if (вПоказанном != null)
          return вПоказанном;
      }

      // With no exact name match, the fallback is the first shown leaf: the top-ranked result for
      // a query, or the first tree leaf when the query is empty.
      return Показанные.FirstOrDefault(п => !п.Ветка);
    }
  }

  /// <summary>
  /// Offers creation beside the results only when nothing is selected and no item of any kind
  /// already has the typed name.
  /// </summary>
  public bool МожноЗавестиРядом =>
    МожноЗавести && !ПустоНашлось && !ЕстьВыбор
    && !_всё.Any(п => string.Equals(п.Название, Запрос.Trim(), StringComparison.CurrentCultureIgnoreCase));

  /// <summary>Можно ли выбрать ветку, а не только лист</summary>
  public bool ВеткиВыбираются
  {
    get;
    init;
  }

  public void Выбрать(IПунктДерева пункт)
  {
    // Null input is ignored, and so are branches unless ВеткиВыбираются. Neither case changes the
    // selection or the text.
    if (пункт == null || пункт.Ветка && !ВеткиВыбираются)
      return;

    Выбранная = пункт;
    Написать(ТекстВыбора(пункт));
    Открыт = false;
  }

  /// <summary>Потеряли фокус с введённым текстом — закрепить пункт, имя которого в точности он<br />
  /// Возвращает, случился ли выбор</summary>
  public bool ЗакрепитьПоТексту()
  {
    // An existing selection or a blank field is left untouched and reported as is.
    if (ЕстьВыбор || !ЕстьЗапрос)
      return ЕстьВыбор;

    var текст = Запрос.Trim();
    // Candidates are selectable items whose short or full name equals the text, ignoring case.
    var пункты = _всё
      .Where(п => (п.Ветка ? ВеткиВыбираются : true)
        && (string.Equals(п.Название, текст, StringComparison.CurrentCultureIgnoreCase)
            || string.Equals(п.Полное, текст, StringComparison.CurrentCultureIgnoreCase)))
      .ToList();
    // If a branch and a leaf share the typed name, the single leaf wins.
    if (пункты.Count > 1 && пункты.Count(п => !п.Ветка) == 1)
      пункты = пункты.Where(п => !п.Ветка).ToList();
    var точное = пункты.Count == 1 ? пункты[0] : null;
    if (точное == null)
    {
      // Fallback for partial text: if exactly one selectable item is shown and its name starts
      // with the text, that item is taken.
      var вПоказанном = Показанные.Where(п => !п.Ветка ? true : ВеткиВыбираются).ToList();
      if (вПоказанном.Count == 1 && вПоказанном[0].Название.StartsWith(текст, StringComparison.CurrentCultureIgnoreCase))
        точное = вПоказанном[0];
    }
    if (точное != null)
    {
      Выбрать(точное);
      return true;
    }
    // With no match, the text is cleared, so the field never keeps a name that points at no item.
    Написать(string.Empty);
    Открыт = false;
    return false;
  }

  /// <summary>Простое имя, когда оно в дереве одно, иначе полное</summary>
  private string ТекстВыбора(IПунктДерева пункт) =>
    _всё.Count(п => п.Название == пункт.Название && (!п.Ветка || ВеткиВыбираются)) <= 1 ? пункт.Название : пункт.Полное;

  /// <summary>Раскрыть весь список</summary>
  public void ПоказатьВсё()
  {
    // Already open with an empty field, so nothing changes.
    if (Открыт && Запрос.Length == 0)
      return;

    // Leftover text that can neither select nor create anything is wiped.
    if (!ЕстьВыбор && !МожноЗавести)
      Написать(string.Empty);
    // The whole tree is shown when the field is blank or just shows the selected item's label;
    // otherwise the list is filtered by the typed text.
    Отобрать(всё: !ЕстьЗапрос || ЕстьВыбор);
    Открыт = true;
  }

  /// <summary>Сбросить выбор и раскрыть весь список</summary>
  public void Очистить()
  {
    Выбранная = null;
    Написать(string.Empty);
    Отобрать(всё: true);
    Открыт = true;
  }

  /// <summary>Написать имя, сбросив выбор, и отобрать по нему, не раскрывая списка</summary>
  public void ПредложитьИмя(string имя)
  {
    Выбранная = null;
    Написать(имя);
    Отобрать(всё: false);
  }

  /// <summary>Сбросить выбор, не раскрывая списка</summary>
  public void ОчиститьМолча()
  {
    Выбранная = null;
    Написать(string.Empty);
    Отобрать(всё: true);
  }

  #endregion

  #region Запрос и заведение

  /// <summary>
  /// Items in display order. The collapse logic relies on each branch's descendants following it
  /// directly with a greater Уровень.
  /// </summary>
  private readonly List<IПунктДерева> _всё = new();

  public ObservableCollection<IПунктДерева> Показанные
  {
    get;
  } = new();

  private string _запрос = string.Empty;

  /// <summary>Завести пункт по имени того, чего в дереве нет</summary>
  public Func<string, IПунктДерева>? ЗавестиНовую
  {
    get;
    set;
  }

  /// <summary>
  /// True only while the list shows ranked search results instead of the tree.
  /// </summary>
  public bool ПоказанПоиск
  {
    get => _показанПоиск;
    private set => SetProperty(ref _показанПоиск, value);
  }

  public bool МожноЗавести => ЗавестиНовую != null && ЕстьЗапрос;

  /// <summary>Заводить ли новый пункт по Enter</summary>
  public bool ЗаводитьПоEnter
  {
    get;
    set;
  }

  /// <summary>Слово на кнопке заведения</summary>
  public string ПодписьЗаведения
  {
    get;
    set;
  } = "Завести";

  public string ПодписьКнопкиЗаведения =>
    $"+ {ПодписьЗаведения} «{Запрос.Trim()}»";

  /// <summary>
  /// Items fetched on demand by ВстатьНаЗаписанное; Наполнить re-adds them so they survive a
  /// reload.
  /// </summary>
  private readonly List<IПунктДерева> _дописанные = new();

  private readonly List<IПунктДерева> _избранные = new();

  /// <summary>Выбор по Enter</summary>
  public void ВыбратьПоEnter()
  {
    // The homonym check stops Enter from creating a new item when several leaves already carry the
    // typed name.
    var пункт = Выбранная ?? Первая;
    if (пункт != null)
      Выбрать(пункт);
    else if (ТёзокНабранного > 1)
      return;
    else if (МожноЗавести && ЗаводитьПоEnter)
      ЗавестиИВыбрать();
  }

  /// <summary>Пунктов с набранным именем — ставить Enter между ними нельзя</summary>
  private int ТёзокНабранного
  {
    get
    {
      var набрано = Запрос.Trim();
      // Counts leaves only, after trimming; a blank query yields 0.
      return набрано.Length == 0 ? 0 : _всё.Count(п => !п.Ветка && string.Equals(п.Название, набрано, StringComparison.CurrentCultureIgnoreCase));
    }
  }

  public string ПодписьВыбранной =>
    Выбранная is { } пункт ? ТекстВыбора(пункт) : string.Empty;

  public bool ЕстьЗапрос => Запрос.Trim().Length > 0;

  /// <summary>Завести и выбрать то, чего в дереве нет</summary>
  public void ЗавестиИВыбрать()
  {
    var имя    = Запрос.Trim();
    // Nothing happens when the trimmed text is blank, no factory is set, or the factory returns
    // null.
    if (имя.Length == 0 || ЗавестиНовую?.Invoke(имя) is not { } пункт)
      return;

    // The created item joins _всё but not _дописанные, so a later Наполнить keeps it only if the
    // new rows contain it.
    if (!_всё.Contains(пункт))
      _всё.Add(пункт);
    Выбрать(пункт);
  }

  public bool Открыт
  {
    get => _открыт;
    set
    {
      // Opening records this picker as the open one and closes the previously open picker. The
      // visible flag is then set later through the dispatcher at Loaded priority, and only if this
      // picker is still the open one and no close is in progress.
      if (value)
      {
        // A request to open that arrives while the close notification is being raised is dropped.
        if (_закрываем)
          return;

        var был     = _раскрытый;
        _раскрытый  = this;
        if (был != null && был != this)
          был.Открыт = false;

        // When the picker is already open, only the static record is updated and nothing is
        // posted.
        if (!_открыт)
          Avalonia.Threading.Dispatcher.UIThread.Post(() =>
          {
            if (ReferenceEquals(_раскрытый, this) && !_закрываем)
              SetProperty(ref _открыт, true);
          }, Avalonia.Threading.DispatcherPriority.Loaded);
      }
      else
      {
        if (ReferenceEquals(_раскрытый, this))
          _раскрытый = null;

        if (!_открыт)
          return;
        // _закрываем stays raised for the duration of the change notification. It is lowered in
        // finally so that a throwing handler cannot block later opens.
        _закрываем = true;
        try
        {
          SetProperty(ref _открыт, false);
        }
        finally
        {
          _закрываем = false;
        }
      }
    }
  }

  /// <summary>Закрыть раскрытое</summary>
  public static void ЗакрытьРаскрытый() =>
    _раскрытый?.Открыт = false;

  /// <summary>
  /// Shared by every instance of every derived picker.
  /// </summary>
  private static ВыборВДереве? _раскрытый;

  private bool _открыт;

  /// <summary>
  /// Set by Написать so that the Запрос setter raises its dependent properties but skips clearing
  /// the selection, filtering and opening.
  /// </summary>
  private bool _ставимСами;

  private bool _закрываем;

  private bool _показанПоиск;

  public string Запрос
  {
    get => _запрос;
    set
    {
      if (!SetProperty(ref _запрос, value))
        return;

      OnPropertyChanged(nameof(ЕстьЗапрос));
      OnPropertyChanged(nameof(МожноЗавести));
      OnPropertyChanged(nameof(ПодписьКнопкиЗаведения));
      OnPropertyChanged(nameof(ПодсказкаПоля));

      if (_ставимСами)
        return;

      // The user typed: any selection is dropped, the list is filtered by the new text and opened.
      Выбранная = null;
      Отобрать();
      Открыт = true;
    }
  }

  #endregion

  #region Отбор

  /// <summary>Показанное этим выбором</summary>
  protected IReadOnlyList<IПунктДерева> Всё =>
    _всё;

  /// <summary>Наполнить, учтя всё, что приписали сюда до того</summary>
  protected void Наполнить(IEnumerable<IПунктДерева> строки)
  {
    // The selection is not touched here. Fetched items missing from the new rows are appended
    // after them, matched by Ид.
    _всё.Clear();
    _всё.AddRange(строки);
    foreach (var своё in _дописанные)
    {
      if (!_всё.Any(п => п.Ид == своё.Ид))
        _всё.Add(своё);
    }
    Отобрать();
  }

  /// <summary>Встать на пункт дерева по идентификатору того, что в него записано</summary>
  /// <param name="ид">Идентификатор внешней записи</param>
  /// <param name="дочитать">Прочитать пункт, если в дереве его нет</param>
  protected void ВстатьНаЗаписанное(Guid ид, Func<Guid, IПунктДерева?> дочитать)
  {
    // If the callback returns null, ВстатьНа receives null and both the selection and the text
    // stay as they were.
    var прошлое = _всё.FirstOrDefault(п => п.Ид == ид);
    if (прошлое == null)
    {
      var своё = дочитать(ид);
      if (своё != null)
      {
        // Remembered in _дописанные so that the next Наполнить keeps the item.
        _дописанные.Add(своё);
        _всё.Add(своё);
        Отобрать();
        прошлое = своё;
      }
    }

    ВстатьНа(прошлое, дажеВетку: true);
  }

  /// <summary>Встать на пункт дерева по идентификатору</summary>
  public void ВстатьНа(Guid ид, bool дажеВетку = false) =>
    ВстатьНа(_всё.FirstOrDefault(п => п.Ид == ид), дажеВетку);

  /// <summary>Встать на пункт, не раскрывая списка</summary>
  protected void ВстатьНа(IПунктДерева? пункт, bool дажеВетку = false)
  {
    // A branch is accepted when the caller allows it or branches are selectable in general. The
    // list is never opened here.
    if (пункт == null || пункт.Ветка && !дажеВетку && !ВеткиВыбираются)
      return;

    Выбранная = пункт;
    Написать(ТекстВыбора(пункт));
  }

  /// <summary>Написать текст полю, не трогая выбора и не раскрывая</summary>
  private void Написать(string текст)
  {
    _ставимСами = true;
    Запрос = текст;
    _ставимСами = false;
  }

  /// <summary>Пункты, что при пустом запросе показываются перед деревом</summary>
  protected void НаполнитьИзбранные(IEnumerable<IПунктДерева> пункты)
  {
    _избранные.Clear();
    _избранные.AddRange(пункты);
    if (_избранные.Count > 0)
      Отобрать();
  }

  private void Отобрать(bool всё = false)
  {
    // Tree mode (всё) or a blank query counts as browsing, not searching.
    ПоказанПоиск = !всё && Запрос.Trim().Length > 0;

    Собрать(всё);

    OnPropertyChanged(nameof(ПустоНашлось));
    OnPropertyChanged(nameof(МожноЗавестиРядом));
    OnPropertyChanged(nameof(Первая));
  }

  /// <remarks>Показанные не пересоздаются: ObservableCollection и по тому же составу шлёт
  /// Replace на каждую строчку, и ListBox выкидывает фокус пункта, которому рукою подали стрелку</remarks>
  private void Собрать(bool всё)
  {
    // Merges the wanted sequence into Показанные using inserts and removals only. Example: shown
    // [A,B,C], wanted [A,C,D]. A is found at 0 (position 1). C is found at 2, so B is removed
    // (position 2). D is absent and inserted at 2 (position 3). Nothing is left to trim, giving
    // [A,C,D].
    var позиция    = 0;
    foreach (var пункт in Отобранные(всё))
    {
      var есть = -1;
      for (var i = позиция; i < Показанные.Count; i++)
        if (ReferenceEquals(Показанные[i], пункт))
        {
          есть = i;
          break;
        }

      if (есть < 0)
      {
        Показанные.Insert(позиция++, пункт);
        continue;
      }

      while (есть > позиция)
      {
        Показанные.RemoveAt(позиция);
        есть--;
      }
      позиция++;
    }
    while (Показанные.Count > позиция)
      Показанные.RemoveAt(Показанные.Count - 1);
  }

  #region Свёртка ветки

  /// <summary>Ключ, под которым держится свёртка этого выбора — иначе не держится вовсе</summary>
  protected virtual string? КлючСвёртки =>
    null;

  /// <summary>Задать свёрнутые ветки этого выбора заранее</summary>
  protected void ЗасеятьСвёртку(IEnumerable<Guid> ветки)
  {
    // Replaces the stored set for the key but does not flag any item; ВосстановитьСвёртку applies
    // it.
    if (КлючСвёртки is { } ключ)
      _свёрнутыеПамять[ключ] = [.. ветки];
  }

  /// <summary>Собрать ветки, свёрнутые ранее в том же выборе</summary>
  protected void ВосстановитьСвёртку()
  {
    // Only sets flags to collapsed, never clears them, and does not rebuild Показанные.
    if (КлючСвёртки == null || !_свёрнутыеПамять.TryGetValue(КлючСвёртки, out var свёрнутые))
      return;

    foreach (var ветка in _всё)
      if (ветка.Ветка && свёрнутые.Contains(ветка.Ид))
        ветка.Свёрнута = true;
  }

  /// <summary>Свернуть ветку или развернуть</summary>
  public void ПереключитьВетку(IПунктДерева ветка)
  {
    if (!ветка.Ветка)
      return;

    ветка.Свёрнута = !ветка.Свёрнута;

    if (КлючСвёртки is { } ключ)
    {
      if (!_свёрнутыеПамять.TryGetValue(ключ, out var свёрнутые))
        _свёрнутыеПамять[ключ] = свёрнутые = [];

      if (ветка.Свёрнута)
        свёрнутые.Add(ветка.Ид);
      else
        свёрнутые.Remove(ветка.Ид);
    }

    // Rebuilds in tree mode, which discards any query filter.
    Отобрать(всё: true);

    // Собрать leaves a row in place untouched, so the toggled branch would get no change notice.
    // Removing and re-inserting it makes the list redraw that row.
    var индекс = Показанные.IndexOf(ветка);
    if (индекс >= 0)
    {
      Показанные.RemoveAt(индекс);
      Показанные.Insert(индекс, ветка);
    }
  }

  /// <summary>Есть ли ветки — иначе свертывание ни к чему</summary>
  public bool ЕстьВетки =>
    _всё.Any(п => п.Ветка);

  /// <summary>Свернуть все ветки — или развернуть</summary>
  public void СвернутьВсе(bool свернуть)
  {
    // Gets or creates the stored set for the key; with no key the set is null and nothing is
    // remembered.
    var ветки = КлючСвёртки == null
      ? null
      : _свёрнутыеПамять.TryGetValue(КлючСвёртки, out var прежде)
        ? прежде
        : _свёрнутыеПамять[КлючСвёртки] = [];

    foreach (var ветка in _всё)
      if (ветка.Ветка)
      {
        ветка.Свёрнута = свернуть;
        if (свернуть)
          ветки?.Add(ветка.Ид);
        else
          ветки?.Remove(ветка.Ид);
      }

    Отобрать(всё: true);
  }

  /// <summary>Свёрнутые ветки по ключу свёртки</summary>
  private static readonly Dictionary<string, HashSet<Guid>> _свёрнутыеПамять = [];

  /// <summary>Пропустить пункты под свёрнутыми ветками</summary>
  private static IEnumerable<IПунктДерева> СоСвёрткой(IEnumerable<IПунктДерева> пункты)
  {
    // Example: levels Branch(0, collapsed), a(1), b(2), c(0) yield Branch and c. The collapsed
    // branch itself stays visible.
    int? прячемГлубже = null;
    foreach (var п in пункты)
    {
      if (прячемГлубже is { } прятать)
      {
        if (п.Уровень > прятать)
          continue;

        прячемГлубже = null;
      }

      yield return п;

      if (п.Ветка && п.Свёрнута)
        прячемГлубже = п.Уровень;
    }
  }

  /// <summary>Состав на показ</summary>
  private IEnumerable<IПунктДерева> Отобранные(bool всё)
  {
    var запрос = всё
      ? string.Empty
      : Запрос.Trim();

    // An empty query shows favourites ahead of the tree; collapse applies only to the tree part.
    if (запрос.Length == 0)
      return _избранные.Count == 0
        ? СоСвёрткой(_всё)
        : _избранные.Concat(СоСвёрткой(_всё));

    // Search mode ignores collapse and favourites. It drops unselectable branches and zero-weight
    // items, then sorts by weight descending and by full name.
    return _всё
      .Where(п => п.Ветка ? ВеткиВыбираются : true)
      .Select(п => (Пункт: п, Вес: Вес(п, запрос)))
      .Where(п => п.Вес > 0)
      .OrderByDescending(п => п.Вес)
      .ThenBy(п => п.Пункт.Полное, StringComparer.CurrentCulture)
      .Select(п => п.Пункт);
  }

  /// <summary>Насколько пункт подходит к запросу</summary>
  private static int Вес(IПунктДерева пункт, string запрос)
  {
    // Example for the query "ст": "Стена" scores 4, "Наружная стена" 3, "Пост" 2, and an item
    // whose Путь alone contains "ст" scores 1.
    if (string.Equals(пункт.Название, запрос, StringComparison.CurrentCultureIgnoreCase))
      return 5;

    if (пункт.Название.StartsWith(запрос, StringComparison.CurrentCultureIgnoreCase))
      return 4;

    if (СловоНачинаетсяС(пункт.Название, запрос))
      return 3;

    if (пункт.Название.Contains(запрос, StringComparison.CurrentCultureIgnoreCase))
      return 2;

    if (пункт.Путь.Contains(запрос, StringComparison.CurrentCultureIgnoreCase))
      return 1;

    return 0;
  }

  private static bool СловоНачинаетсяС(string текст, string запрос)
  {
    // Starts at 1 because a match at position 0 is already scored by StartsWith. A word starts
    // wherever a letter or digit follows another kind of character.
    for (var i = 1; i < текст.Length; i++)
      if (!char.IsLetterOrDigit(текст[i - 1]) && char.IsLetterOrDigit(текст[i]) && string.Compare(текст, i, запрос, 0, запрос.Length, StringComparison.CurrentCultureIgnoreCase) == 0)
        return true;

    return false;
  }

  #endregion

  #endregion
}
