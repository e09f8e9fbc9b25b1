using System;
using Avalonia;
using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт дерева товаров. Пометка — справа: «услуга» у уборки, «невыбираем» у группы;
/// у обычного товара её нет. Путь («Продукты · Хлеб») — приставкой и только у корневых: у
/// вложенного и так свой путь.</summary>
public sealed record ПунктТовара(Guid Ид, string Название, string Путь, Значок? Значок, int Уровень, string Пометка = "") : IПунктДерева
{
    /// <summary>
    /// Each level indents 16 units, so level 2 gives a left margin of 32.
    /// </summary>
    public Thickness Отступ => new(Уровень * 16d, 0, 0, 0);
    /// <summary>
    /// Goods items are never branches.
    /// </summary>
    public bool Ветка => false;
    public bool ЕстьПуть => Путь.Length > 0;
    /// <summary>
    /// Only root-level items show their path every time.
    /// </summary>
    public bool ПутьВсегда => ЕстьПуть && Уровень == 0;
    public string Полное => Путь.Length > 0 ? Путь + " · " + Название : Название;
    public string Справа => Пометка;
    public bool Свёрнута { get; set; }
    public override string ToString() => Полное;
}
