/*
 * A view model for one fund (касса) kept outside the main accounts. It lists the fund's
 * collections, tracks which families have paid into each, and builds a detail page for the
 * selected collection. Перечитать is the central step: it reloads the funds, navigation items and
 * collection rows, then selects a collection again, and that selection triggers ОбновитьСправку to
 * rebuild Справка. All state lives in _касса, _выбранный and _справка. Each method opens its own
 * short-lived database context from the session, so one method's writes are visible to the next
 * method's reload.
 */
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Отмена;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;
using System.Collections.ObjectModel;

namespace CybeRio.App.ViewModels;

/// <summary>Касса: её сборы, остаток и траты. Отдельный счёт вне итогов учёта.</summary>
public sealed class КассаМодель(СессияБазы сессия) : ObservableObject
{
  private readonly СессияБазы _сессия = сессия;
  private КассаКласса? _касса;
  private СтрокаСбора? _выбранный;
  private СправкаСбора? _справка;

  /// <summary>Все кассы базы.</summary>
  public ObservableCollection<КассаКласса> Кассы { get; } = [];

  public ObservableCollection<СтрокаСбора> Сборы { get; } = [];

  /// <summary>Кассы как пункты навигации, у каждой своё лицо.</summary>
  public ObservableCollection<ПунктКассы> Пункты { get; } = [];


  /// <summary>Выбранная в колонке касса.</summary>
  public ПунктКассы? ВыбранныйПункт => this.Пункты.FirstOrDefault(п => п.Выбрана);

  public Значок ЗначокМеню { get; } = Значки.Найти(Значки.Счета, "piggy");

  public Значок? ЗначокКассы => this.ВыбранныйПункт?.Значок;

  /// <summary>Цвет выбранной кассы: её лицо, иначе нейтральный.</summary>
  public string ЦветКассы => this.ВыбранныйПункт?.Цвет ?? СлужбаСемьи.Цвета[5];

  /// <summary>Фото кассы, если есть.</summary>
  public Bitmap? ФотоКассы => this.ВыбранныйПункт?.Фото;
  public string ПодписьКассы { get; private set; } = string.Empty;

  public Значок ЗначокПустой { get; } = Значки.Найти(Значки.Статьи, "family");

  /// <summary>Цвет участника — детерминированно по его Id: каждый раз одинаковый, без хранения в базе.</summary>
  public static string ЦветУчастника(Guid ид) =>
    СлужбаСемьи.Цвета[(int)((uint)ид.GetHashCode() % (uint)СлужбаСемьи.Цвета.Count)];

  /// <summary>Выбранная касса.</summary>
  public КассаКласса? Касса
  {
    get => this._касса;
    set
    {
      // Null and the already-current fund are ignored. _касса is not assigned here; Перечитать
      // picks it from кассаИд. Clearing _выбранный first means the reload falls back to the new
      // fund's first collection.
      if (value == null || value.Ид == this._касса?.Ид) return;
      this._выбранный = null;
      Перечитать(кассаИд: value.Ид);
    }
  }

  public bool ЕстьКасса => this._касса != null;
  public bool НетКассы => this._касса == null;

  /// <summary>Когда касс больше одной — показываем выбор между ними.</summary>
  public bool НесколькоКасс => this.Кассы.Count > 1;

  /// <summary>Выбранный сбор: список трат и семей по нему.</summary>
  public СтрокаСбора? Выбранный
  {
    get => this._выбранный;
    set
    {
      if (!SetProperty(ref this._выбранный, value)) return;
      OnPropertyChanged(nameof(ЕстьСбор));
      OnPropertyChanged(nameof(ПодписьЗакрыть));
      ОбновитьСправку();
    }
  }

  public bool ЕстьСбор => this._выбранный != null;
  /// <summary>
  /// This is true only when a fund is chosen and it has no collections, so the UI can tell "no
  /// fund" apart from "empty fund".
  /// </summary>
  public bool НетСборов => this._касса != null && this.Сборы.Count == 0;

  /// <summary>Подпись кнопки закрытия — по состоянию выбранного сбора.</summary>
  public string ПодписьЗакрыть => this._выбранный?.Закрыт == true ? "Открыть снова" : "Закрыть сбор";

  /// <summary>Страница сбора — шапка, прогресс, участники, траты по статьям. Пустая, когда сбор не выбран.</summary>
  public СправкаСбора? Справка
  {
    get => this._справка;
    private set
    {
      SetProperty(ref this._справка, value);
      OnPropertyChanged(nameof(ЕстьСправка));
    }
  }

  public bool ЕстьСправка => this._справка != null;

  /// <summary>Итого кассы и её сборов — одной строкой.</summary>
  public string Полоска { get; private set; } = string.Empty;
  /// <summary>
  /// This hands the caller a new context. The model disposes its own contexts with using, and
  /// callers should do the same.
  /// </summary>
  public КонтекстБазы СоздатьКонтекст() => this._сессия.СоздатьКонтекст();

  /// <summary>Перечитывает кассы и сборы из нового контекста базы и снова встаёт на прежний сбор.</summary>
  public void Перечитать(Guid? встатьНа = null, Guid? кассаИд = null)
  {
    // The previous selection is captured before Сборы is cleared below, because clearing loses the
    // row it points to.
    Guid? стояли = встатьНа ?? this._выбранный?.Ид;
    using КонтекстБазы контекст = this._сессия.СоздатьКонтекст();
    СлужбаКассы служба = new(контекст);
    Func<long, string> рубли = ПитомцыМодель.Рубли(контекст);
    List<КассаКласса> кассы = служба.Кассы(false);
    Guid? своя = кассаИд ?? this._касса?.Ид;
    this.Кассы.Clear();
    foreach (КассаКласса касса in кассы) this.Кассы.Add(касса);
    // The fund is chosen in this order: the requested id, then the current fund, then the first
    // one. It is null only when the base has no funds.
    this._касса = this.Кассы.FirstOrDefault(к => своя != null && к.Ид == своя) ?? this.Кассы.FirstOrDefault();
    this.Пункты.Clear();
    foreach (КассаКласса к in кассы)
    {
      var (лицо, значок, фото) = служба.Лицо(к.Ид);
      // If the stored face has no icon or colour, the icon comes from the fund's name and the
      // colour is the neutral palette entry. The photo is opened at size 96.
      this.Пункты.Add(new ПунктКассы(к, Значки.Найти(Значки.Статьи, значок ?? СлужбаКассы.ЗначокКассы(к.Название)),
        лицо ?? СлужбаСемьи.Цвета[5], ФотоМашины.Открыть(фото, 96), к.Ид == this._касса?.Ид));
    }
    // _касса was assigned directly, so the computed properties that depend on it must be announced
    // by hand.
    OnPropertyChanged(nameof(Касса));
    OnPropertyChanged(nameof(ЕстьКасса));
    OnPropertyChanged(nameof(НетКассы));
    OnPropertyChanged(nameof(НесколькоКасс));
    OnPropertyChanged(nameof(ВыбранныйПункт));
    OnPropertyChanged(nameof(ЗначокКассы));
    OnPropertyChanged(nameof(ЦветКассы));
    OnPropertyChanged(nameof(ФотоКассы));

    this.Сборы.Clear();
    if (this._касса is { } выбранная)
    {
      DateOnly сегодня = DateOnly.FromDateTime(DateTime.Today);
      int открыто = 0;
      foreach (СборКассы сбор in служба.Сборы(выбранная.Ид))
      {
        СостояниеСбора состояние = служба.Состояние(сбор.Ид);
        if (!сбор.Закрыт) открыто++;
        // Parts with a zero value are left out. For example, 500 per family, 1500 collected, 3000
        // needed and nothing spent gives "по {500} · собрано {1500} из {3000}".
        string итоги = (сбор.СНаСемью > 0 ? $"по {рубли(сбор.СНаСемью)} · " : string.Empty)
          + $"собрано {рубли(состояние.Собрано)}"
          + (состояние.Нужно > 0 ? $" из {рубли(состояние.Нужно)}" : string.Empty)
          + (состояние.Потрачено > 0 ? $" · потрачено {рубли(состояние.Потрачено)}" : string.Empty);
        // For an open collection this gives the unpaid count and deadline, or "сдали все". It is
        // empty when the fund has no families, and closed collections just say "сбор закрыт".
        string подкуп = !сбор.Закрыт
          ? состояние.НеСдали.Count > 0
            ? $"не сдали {состояние.НеСдали.Count} из {состояние.Семей}"
              + (сбор.Срок is { } а ? $" · сдать до {а:dd.MM}" : string.Empty)
            : состояние.Семей > 0 ? "сдали все" : string.Empty
          : "сбор закрыт";
        // A collection is overdue only when it is open, someone has not paid, and the deadline is
        // strictly before today. A collection due today is not overdue.
        bool просрочен = !сбор.Закрыт && состояние.НеСдали.Count > 0 && сбор.Срок is { } с && с < сегодня;
        // Progress is capped at 1, so 4000 collected of 3000 needed gives 1.0. A zero target gives
        // 0. ЦветКассы is read after Пункты is rebuilt, so it reflects the new fund.
        this.Сборы.Add(new СтрокаСбора(сбор.Ид, сбор.Название, итоги, подкуп,
          состояние.Нужно > 0 ? Math.Min(1.0, (double)состояние.Собрано / состояние.Нужно) : 0, сбор.Закрыт,
          просрочен, Значки.Найти(Значки.Статьи, служба.ЗначокСбораИз(сбор)), ЦветКассы));
      }
      int семей = служба.Семьи(выбранная.Ид, false).Count;
      this.ПодписьКассы = $"в кассе {рубли(служба.ВКассе(выбранная.Ид))} · в списке {семей}"
        + (открыто > 0 ? $" · сборов открыто {открыто}" : string.Empty);
      this.Полоска = $"Касса {выбранная.Название} · в кассе {рубли(служба.ВКассе(выбранная.Ид))} · в списке {семей}"
        + (открыто > 0 ? $" · сборов открыто {открыто}" : string.Empty) + " · вне итогов: в ваш капитал и ваши расходы не входит";
    }
    else this.Полоска = this.ПодписьКассы = string.Empty;
    OnPropertyChanged(nameof(Полоска));
    OnPropertyChanged(nameof(ПодписьКассы));
    OnPropertyChanged(nameof(НетСборов));

    // Resetting the field makes SetProperty see a change whenever a row is found, so
    // ОбновитьСправку always runs for the reloaded data.
    this._выбранный = null;
    this.Выбранный = this.Сборы.FirstOrDefault(с => с.Ид == стояли) ?? this.Сборы.FirstOrDefault();
    // With no collections the property stays null, SetProperty reports no change and the page
    // would not be rebuilt, so Справка is cleared explicitly here.
    if (this._выбранный == null) this.ОбновитьСправку();
  }

  /// <summary>Страница выбранного сбора: шапка, участники, траты и статьи.</summary>
  private void ОбновитьСправку()
  {
    if (this._выбранный is not { } сбор)
    {
      this.Справка = null;
      return;
    }
    using КонтекстБазы контекст = this._сессия.СоздатьКонтекст();
    СлужбаКассы служба = new(контекст);
    Func<long, string> рубли = ПитомцыМодель.Рубли(контекст);
    // A collection that has vanished from the base leaves the page empty rather than stale.
    СостояниеСбора? состояние = служба.Состояние(сбор.Ид);
    if (состояние == null)
    {
      this.Справка = null;
      return;
    }
    Dictionary<Guid, string> контакты = контекст.Контакты.ToDictionary(к => к.Ид, к => к.Название);
    // These are the ids that have an attachment of this kind. Spending rows whose id (Item4) is in
    // this set are marked as having a receipt.
    HashSet<Guid> сЧеком = new СлужбаВложений(контекст).УКогоЕсть(КЧемуВложение.СообщениеБазы);
    // Payments are keyed by family, so each family is expected to have at most one payment per
    // collection.
    Dictionary<Guid, СдалВСбор> сдали = состояние.Сдали.ToDictionary(x => x.СемьяИд);
    // Archived families are loaded too, but they are shown only if they paid into this collection.
    // This keeps past contributors visible.
    List<СтрокаСемьиСбора> участники = служба.Семьи(состояние.Сбор.КассаИд, true)
      .Where(семья => !семья.Архивная || сдали.ContainsKey(семья.Ид))
      .Select(семья => new СтрокаСемьиСбора(семья.Ид, семья.Название,
        семья.КонтактИд is { } кИд && контакты.TryGetValue(кИд, out string? имя) ? имя : string.Empty,
        сдали.ContainsKey(семья.Ид),
        сдали.TryGetValue(семья.Ид, out СдалВСбор? сдал) ? $"{рубли(сдал.Сумма)} · {сдал.Дата:dd.MM}" : string.Empty,
        КассаМодель.ЦветУчастника(семья.Ид))).ToList();
    // Empty parts of the subtitle are filtered out before joining. An open collection with no
    // fixed amount and no deadline becomes "кто сколько может · объявлен …".
    this.Справка = new СправкаСбора
    {
      Ид = состояние.Сбор.Ид,
      Заголовок = состояние.Сбор.Название,
      Значок = Значки.Найти(Значки.Статьи, служба.ЗначокСбораИз(состояние.Сбор)),
      Цвет = this.ЦветКассы,
      Подзаголовок = string.Join(" · ", new[] {
        состояние.Сбор.СНаСемью > 0 ? $"по {рубли(состояние.Сбор.СНаСемью)} с каждого" : "кто сколько может",
        $"объявлен {состояние.Сбор.Дата:dd.MM.yyyy}",
        состояние.Сбор.Срок is { } с ? $"сдать до {с:dd.MM.yyyy}" : string.Empty,
        состояние.Сбор.Закрыт ? "закрыт" : string.Empty
      }.Where(ч => ч.Length > 0)),
      Собрано = $"собрано {рубли(состояние.Собрано)}" + (состояние.Нужно > 0 ? $" из {рубли(состояние.Нужно)}" : string.Empty),
      Доля = состояние.Нужно > 0 ? Math.Min(1.0, (double)состояние.Собрано / состояние.Нужно) : 0,
      Итоги = $"сдали {состояние.Сдали.Count} из {состояние.Семей} · потрачено {рубли(состояние.Потрачено)} · осталось {рубли(состояние.Осталось)}",
      Семьи = участники,
      Траты = состояние.Траты.Select(т => new СтрокаТратыСбора(т.Item4, т.Item1.ToString("dd.MM"), т.Item2,
        рубли(т.Item3), сЧеком.Contains(т.Item4))).ToList(),
      ПоСтатьям = состояние.ПоСтатьям.Select(х => new СтрокаТратМашины(х.Название, рубли(х.Сумма),
        состояние.Потрачено > 0 ? $"{(double)х.Сумма / состояние.Потрачено:P0}".Replace(" %", "%") : string.Empty)).ToList(),
      Закрыт = состояние.Сбор.Закрыт
    };
  }

  /// <summary>Отмечает или снимает сдачу семьи в выбранном сборе и перечитывает кассу.</summary>
  public ИтогЗаписи ПереключитьСдал(Guid семьяИд, long? сумма = null)
  {
    // The family must be a row on the current page, because its Сдал flag decides whether this
    // call marks it paid or unpaid.
    if (this._выбранный is not { } сбор || this._справка?.Семьи.FirstOrDefault(с => с.Ид == семьяИд) is not { } строка)
      return ИтогЗаписи.Плохо(new Возражение(nameof(семьяИд), "Сбор не выбран."));
    ИтогЗаписи итог;
    // The undo label is chosen from the current state. The context is disposed before the reload,
    // so Перечитать reads the committed change.
    using (ЖурналОтмены.Начать(строка.Сдал ? "«не сдал»" : "«сдал»"))
    using (КонтекстБазы контекст = this._сессия.СоздатьКонтекст())
    {
      СлужбаКассы служба = new(контекст);
      итог = строка.Сдал
        ? служба.НеСдал(сбор.Ид, семьяИд)
        : служба.Сдал(сбор.Ид, семьяИд, DateOnly.FromDateTime(DateTime.Today), сумма);
    }
    // The page is reloaded only on success, and it stays on the same collection.
    if (итог.Удалось) this.Перечитать(встатьНа: сбор.Ид);
    return итог;
  }

  /// <summary>Нужно ли спросить сумму взноса: семья ещё не сдала, а у сбора нет суммы с семьи.</summary>
  public bool НужнаСуммаВзноса(Guid семьяИд)
  {
    // The answer is false when nothing is selected, the family is not on the page, or the family
    // has already paid.
    if (this._выбранный is not { } сбор || this._справка?.Семьи.FirstOrDefault(с => с.Ид == семьяИд) is not { Сдал: false }) return false;
    using КонтекстБазы контекст = this._сессия.СоздатьКонтекст();
    // A collection with no fixed per-family amount asks for the sum. So does a missing row,
    // because FirstOrDefault yields 0 and 0 ≤ 0.
    return контекст.СборыКассы.Where(с => с.Ид == сбор.Ид).Select(с => с.СНаСемью).FirstOrDefault() <= 0;
  }

  /// <summary>Отчёт по выбранному сбору текстом — с именами или без.</summary>
  public string? ОтчётТекстом(bool сИменами)
  {
    // Both a selected collection and a fund are needed, and a collection missing from the base
    // also gives null.
    if (this._выбранный is not { } сбор || this._касса is not { } касса) return null;
    using КонтекстБазы контекст = this._сессия.СоздатьКонтекст();
    if (new СлужбаКассы(контекст).Состояние(сбор.Ид) is not { } состояние) return null;
    return СлужбаКассы.ОтчётТекстом(касса.Название, состояние, сИменами, ПитомцыМодель.Рубли(контекст));
  }
}
