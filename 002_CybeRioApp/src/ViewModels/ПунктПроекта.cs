namespace CybeRio.App.ViewModels;

using Avalonia;

/// <summary>Плоский пункт дерева: путь и уровень записаны в него самого</summary>
public sealed record ПунктПроекта(Guid Ид, string Название, string Путь, Значок Значок, int Уровень, string Пометка = "") : IПунктДерева
{
  /// <summary>
  /// 16 px per level, so level 2 indents by 32.
  /// </summary>
  public Thickness Отступ => new(Уровень * 16, 0, 0, 0);

  /// <summary>
  /// Always a leaf, so ПереключитьВетку and СоСвёрткой ignore these items.
  /// </summary>
  public bool Ветка =>
    false;

  public bool ЕстьПуть => Путь.Length > 0;

  /// <summary>Путь показывается сам по себе только у пункта верхнего уровня</summary>
  public bool ПутьВсегда => ЕстьПуть && Уровень == 0;

  /// <summary>Путь вместе с названием</summary>
  public string Полное => ЕстьПуть ? $"{Путь} · {Название}" : Название;

  public string Справа => Пометка;

  public override string ToString() =>
    Полное;

  /// <summary>Свёрнута ли ветка в показе</summary>
  public bool Свёрнута
  {
    get;
    set;
  }
}
