/*
 * Builds a project picker tree from the open projects and restores which of its branches were
 * collapsed. The constructor either reads the projects and the collapse set from the database or
 * takes them ready-made, then fills the tree and applies the remembered collapse. Jumping to a
 * recorded id can load a project missing from the list, such as a closed one. The record below
 * describes an article item for the tree, with its indent and full path text.
 */
using Avalonia;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Выбор проекта — дерево открытых проектов с запомненной свёрткой ветвей.
/// </summary>
public sealed class ВыборПроекта : ВыборВДереве
{
    private readonly КонтекстБазы _база;

    public ВыборПроекта(КонтекстБазы база)
        : this(база, default)
    {
    }

    // Вызывающий, которому проекты и свёртка нужны раньше, читает их сам
    // и отдаёт готовыми.
    internal ВыборПроекта(КонтекстБазы база, (List<Проект> проекты, HashSet<Guid> свёртка)? готовое)
    {
        _база = база;
        // A null готовое means both the projects and the collapse set are read here.
        var проекты = готовое?.проекты ?? Прочитать(база);
        var пункты = Построить(проекты);
        // False when there is no open project at all.
        ЕстьЧтоВыбирать = пункты.Count > 0;
        Наполнить(пункты);
        ЗасеятьСвёртку(готовое?.свёртка ?? ПрочитатьСвёртку(база));
        ВосстановитьСвёртку();
    }

    public void ВстатьНаЗаписанный(Guid ид) => ВстатьНаЗаписанное(ид, Дочитать);

    /// <summary>
    /// Проект, которого нет в списке (например, закрытый), дочитывается из базы
    /// вместе с названием родителя.
    /// </summary>
    private ПунктПроекта? Дочитать(Guid ид)
    {
        var проект = _база.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == ид);
        if (проект == null)
            return null;
        // The path holds only the direct parent's name, not the whole chain; it is empty for a
        // root project or when the parent row is not found.
        var путь = проект.РодительИд is { } р
            ? _база.Проекты.AsNoTracking().Where(п => п.Ид == р).Select(п => п.Название).FirstOrDefault() ?? string.Empty
            : string.Empty;
        // Level 0 and the hint "закрыт" mark a project loaded outside the tree.
        return new ПунктПроекта(проект.Ид, проект.Название, путь,
            Значки.Найти(Значки.Статьи, проект.Значок) ?? Значки.Рельса.Проекты, 0,
            проект.Открыт ? string.Empty : "закрыт");
    }

    /// <summary>
    /// Only open projects, so children of a closed project never reach the tree.
    /// </summary>
    internal static List<Проект> Прочитать(КонтекстБазы база) =>
        база.Проекты.AsNoTracking().Where(п => п.Открыт).ToList();

    internal static HashSet<Guid> ПрочитатьСвёртку(КонтекстБазы база) =>
        СвёрнутыеВетки.ПрочитатьОбе(база, "интерфейс.панель.свёрнутые.проекты", "интерфейс.раздел.свёрнутые.проекты");

    protected override string КлючСвёртки => "проекты";

    public override string Приглашение => СвоёПриглашение ?? "необязательно — например, машина или ремонт";

    public string? СвоёПриглашение { get; init; }

    public bool ЕстьЧтоВыбирать { get; }

    public ПунктПроекта? Проект => Выбранная as ПунктПроекта;

    /// <summary>
    /// Depth-first from the roots (null parent), siblings sorted by Порядок. A child of "Дом" ›
    /// "Ремонт" gets the path "Дом · Ремонт".
    /// </summary>
    private static List<IПунктДерева> Построить(List<Проект> проекты)
    {
        var список = new List<IПунктДерева>();
        Вложить(null, 0, string.Empty);
        return список;

        void Вложить(Guid? родитель, int уровень, string путь)
        {
            foreach (var проект in проекты.Where(п => п.РодительИд == родитель).OrderBy(п => п.Порядок))
            {
                список.Add(new ПунктПроекта(проект.Ид, проект.Название, путь,
                    Значки.Найти(Значки.Статьи, проект.Значок) ?? Значки.Рельса.Проекты, уровень, ""));
                Вложить(проект.Ид, уровень + 1, путь.Length == 0 ? проект.Название : путь + " · " + проект.Название);
            }
        }
    }
}

/// <summary>Статья в дереве выбора.</summary>
public sealed record ПунктСтатьи(Guid Ид, string Название, string Путь, Значок Значок, int Уровень, bool Ветка) : IПунктДерева
{
    /// <summary>
    /// 16 units per level, so level 2 is indented 32.
    /// </summary>
    public Thickness Отступ => new(Уровень * 16d, 0d, 0d, 0d);

    public bool ЕстьПуть => Путь.Length > 0;

    /// <summary>
    /// True only for top-level items that carry a path.
    /// </summary>
    public bool ПутьВсегда => ЕстьПуть && Уровень == 0;

    public string Полное => Путь.Length > 0 ? Путь + " · " + Название : Название;

    public string Справа => string.Empty;

    public bool Свёрнута { get; set; }

    public override string ToString() => Полное;
}
