using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна строка списка состава — статья, доход или проект.
/// </summary>
public sealed class ПунктСостава : ObservableObject
{
  private bool _выбрана;

  public ПунктСостава(Guid ид, string название, int уровень, bool выбрана, bool ветвь)
  {
    Ид = ид;
    Уровень = уровень;
    Название = название;
    // Indent grows by 18 per level: level 0 gives no indent, level 2 gives a left margin of 36.
    Отступ = new Avalonia.Thickness(уровень * 18, 0, 0, 0);
    Ветвь = ветвь;
    _выбрана = выбрана;
  }

  /// <summary>Ид записи.</summary>
  public Guid Ид { get; }

  /// <summary>Уровень в дереве, с нуля; от него отступ строки.</summary>
  public int Уровень { get; }

  /// <summary>Название статьи или проекта.</summary>
  public string Название { get; }

  /// <summary>Отступ строки в дереве: 18 точек на уровень.</summary>
  public Avalonia.Thickness Отступ { get; }

  /// <summary>Есть ли у пункта дочерние записи.</summary>
  public bool Ветвь { get; }

  /// <summary>Отмечен ли пункт.</summary>
  public bool Выбрана
  {
    get => _выбрана;
    set => SetProperty(ref _выбрана, value);
  }
}

/// <summary>
/// Статьи, доходы и проекты для окна состава бюджета.
/// </summary>
/// <remarks>
/// Отметки берутся из бюджетной службы; если состав ещё не выбирали, отмечены верхние статьи.
/// </remarks>
public sealed class ВыборСостава
{
  /// <summary>Статьи расходов деревом, без архивных.</summary>
  public System.Collections.ObjectModel.ObservableCollection<ПунктСостава> Статьи { get; } = [];

  /// <summary>Статьи доходов деревом, без архивных.</summary>
  public System.Collections.ObjectModel.ObservableCollection<ПунктСостава> Доходы { get; } = [];

  /// <summary>Открытые проекты деревом.</summary>
  public System.Collections.ObjectModel.ObservableCollection<ПунктСостава> Проекты { get; } = [];

  public ВыборСостава(КонтекстБазы база)
  {
    var бюджет = new СлужбаБюджета(база);
    var (выбрСтатьи, выбрПроекты) = бюджет.Состав();
    var выбирали = бюджет.СоставВыбран;

    // Archived categories and closed projects are dropped before the walk, so their children whose
    // parent is filtered out never appear.
    var все = база.Статьи.AsNoTracking().Where(с => !с.Архивная).ToList();
    var проекты = база.Проекты.AsNoTracking().Where(п => п.Открыт).ToList();

    Добавить(ТипСтатьи.Расход, Статьи, null, 0, все, выбрСтатьи, выбирали);
    Добавить(ТипСтатьи.Доход, Доходы, null, 0, все, выбрСтатьи, выбирали);
    ДобавитьПроекты(null, 0, проекты, выбрПроекты);
  }

  /// <summary>Есть ли проекты — иначе блок не нужен и не показывается.</summary>
  public bool ЕстьПроекты => Проекты.Count > 0;

  /// <summary>Попросили ли вернуть стандартный состав через «как вначале».</summary>
  public bool ВернутьСтандарт { get; private set; }

  /// <summary>Снимает все отметки.</summary>
  public void СнятьВсе()
  {
    // Clearing also drops the default request, so a clear after "as at the start" is not read as
    // the default.
    ВернутьСтандарт = false;
    foreach (var п in Статьи) п.Выбрана = false;
    foreach (var п in Доходы) п.Выбрана = false;
    foreach (var п in Проекты) п.Выбрана = false;
  }

  /// <summary>Отмечает верхние статьи расходов и доходов, ни одного проекта.</summary>
  public void КакВначале()
  {
    // The flag records that the default was requested, separately from the ticks themselves.
    ВернутьСтандарт = true;
    foreach (var п in Статьи) п.Выбрана = п.Уровень == 0;
    foreach (var п in Доходы) п.Выбрана = п.Уровень == 0;
    foreach (var п in Проекты) п.Выбрана = false;
  }

  /// <summary>Обходит статьи данного типа от своих верхушек вниз.</summary>
  private static void Добавить(ТипСтатьи тип, System.Collections.ObjectModel.ObservableCollection<ПунктСостава> куда,
      Guid? родитель, int уровень, List<Статья> все, IReadOnlyList<Guid> выбрСтатьи, bool выбирали)
  {
    // The type filter is re-run at every level of recursion, so the branch flag only counts
    // children of the same type.
    var своегоТипа = все.Where(с => с.Тип == тип).ToList();
    var ветки = своегоТипа.Where(с => с.РодительИд == родитель).OrderBy(с => с.Порядок).ThenBy(с => с.Название);
    foreach (var с in ветки)
    {
      // If the composition was chosen before, only the saved ids are ticked; otherwise the default
      // ticks every top-level category and none below it.
      var выбрана = выбирали ? выбрСтатьи.Contains(с.Ид) : уровень == 0;
      куда.Add(new ПунктСостава(с.Ид, с.Название, уровень, выбрана, своегоТипа.Any(х => х.РодительИд == с.Ид)));
      // Depth-first recursion puts each child right after its parent, so the flat list reads as an
      // indented tree; a cycle in parent links would recurse without end.
      Добавить(тип, куда, с.Ид, уровень + 1, все, выбрСтатьи, выбирали);
    }
  }

  /// <summary>Обходит проекты от своих верхушек вниз.</summary>
  private void ДобавитьПроекты(Guid? родитель, int уровень, List<Проект> все, IReadOnlyList<Guid> выбрПроекты)
  {
    var ветки = все.Where(п => п.РодительИд == родитель).OrderBy(п => п.Порядок).ThenBy(п => п.Название);
    foreach (var п in ветки)
    {
      // Projects have no default: they are ticked only when their id is among the saved ones.
      Проекты.Add(new ПунктСостава(п.Ид, п.Название, уровень, выбрПроекты.Contains(п.Ид),
          все.Any(х => х.РодительИд == п.Ид)));
      ДобавитьПроекты(п.Ид, уровень + 1, все, выбрПроекты);
    }
  }
}
