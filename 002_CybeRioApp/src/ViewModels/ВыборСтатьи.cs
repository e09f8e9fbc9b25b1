/*
 * Builds the choice list for one type of entry: a tree of non-archived entries for a dropdown,
 * plus a flat list of favourites, and it restores which branches were collapsed. The constructor
 * reads entries and the collapse set from the database unless both are handed in ready. Перечитать
 * rebuilds the tree and returns to the item that was selected before. ЗавестиИлиОживить brings
 * back an archived entry with the same name, together with its ancestors, or else creates a new
 * entry. ПунктСчёта is a tree item that also carries unit data and a balance.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Живое поле ввода категории/источника.</summary>
public sealed class ВыборСтатьи : ВыборВДереве
{
    private readonly ТипСтатьи _тип;

    /// <summary>
    /// The type is part of the key, so each type of entry gets its own key.
    /// </summary>
    protected override string КлючСвёртки => "статьи." + _тип;

    public ВыборСтатьи(КонтекстБазы база, ТипСтатьи тип)
        : this(база, тип, null)
    {
    }

    /// <summary>
    /// A non-null готовое supplies the entries and the collapse set, so neither is read from база.
    /// </summary>
    internal ВыборСтатьи(КонтекстБазы база, ТипСтатьи тип, (List<Статья> статьи, HashSet<Guid> свёртка)? готовое)
    {
        _тип = тип;
        ВеткиВыбираются = true;
        var статьи = готовое?.статьи ?? Прочитать(база, тип);
        var (дерево, избранные) = Построить(статьи);
        Наполнить(дерево);
        НаполнитьИзбранные(избранные);
        // The collapse set is seeded only after the tree and favourites are filled, and
        // ВосстановитьСвёртку then applies it.
        var свёрнутые = готовое?.свёртка ?? ПрочитатьСвёртку(база);
        ЗасеятьСвёртку(свёрнутые);
        ВосстановитьСвёртку();
    }

    internal static List<Статья> Прочитать(КонтекстБазы база, ТипСтатьи тип)
        => [.. база.Статьи.AsNoTracking().Where(с => !с.Архивная && с.Тип == тип)];

    internal static HashSet<Guid> ПрочитатьСвёртку(КонтекстБазы база)
        => Настройки.СвёрнутыеВетки.ПрочитатьОбе(база, "интерфейс.панель.свёрнутые.статьи", "интерфейс.раздел.свёрнутые.статьи");

    /// <remarks><param name="база">Контекст, из которого взять уже сохранённые статьи.</param></remarks>
    public void Перечитать(КонтекстБазы база)
    {
        // The selected id is kept before refilling, and ВстатьНа returns to that item by id once
        // the new tree is in place.
        var выбранный = (Выбранная as ПунктСтатьи)?.Ид;
        var (дерево, избранные) = Собрать(база, _тип);
        Наполнить(дерево);
        НаполнитьИзбранные(избранные);
        ВосстановитьСвёртку();
        if (выбранный is { } ид)
        {
            ВстатьНа(ид);
        }
    }

    public override string Приглашение => "за что: начните вводить или выберите из списка";

    public ПунктСтатьи? Статья => Выбранная as ПунктСтатьи;

    private static (List<IПунктДерева> Дерево, List<IПунктДерева> Избранные) Собрать(КонтекстБазы база, ТипСтатьи тип)
        => Построить(Прочитать(база, тип));

    /// <summary>Дерево пунктов, по которому выпадающий список наполняется, и отдельная выборка избранных статей.</summary>
    /// <remarks><param name="статьи">Набор неархивных статей выбранного типа.</param></remarks>
    private static (List<IПунктДерева> Дерево, List<IПунктДерева> Избранные) Построить(List<Статья> статьи)
    {
        var избранныеИды = статьи.Where(с => с.Избранное).Select(с => с.Ид).ToHashSet();
        var порядокИзбранных = статьи.Where(с => с.Избранное).ToDictionary(с => с.Ид, с => с.ПорядокИзбранного);
        var список = new List<IПунктДерева>();

        // Walks depth-first from the roots, sorting siblings by Порядок and adding each parent
        // before its children. An entry whose parent is not in the list is never reached. For
        // example, "Cafe" under root "Food" gets level 1 and path "Food".
        void Обойти(Guid? родитель, int уровень, string путь)
        {
            foreach (var с in статьи.Where(с => с.РодительИд == родитель).OrderBy(с => с.Порядок))
            {
                // Marks the item as a branch and decides whether to descend into it.
                var естьДети = статьи.Any(д => д.РодительИд == с.Ид);
                список.Add(new ПунктСтатьи(с.Ид, с.Название, путь, Значки.Найти(Значки.Статьи, с.Значок), уровень, естьДети));
                if (естьДети)
                {
                    Обойти(с.Ид, уровень + 1, путь.Length == 0 ? с.Название : путь + " · " + с.Название);
                }
            }
        }

        Обойти(null, 0, string.Empty);

        // Only leaf items can be favourites; a marked branch is left out. Favourites are ordered
        // by ПорядокИзбранного and copied with level 0, so they show unindented.
        var избранные = список.OfType<ПунктСтатьи>()
            .Where(п => !п.Ветка && избранныеИды.Contains(п.Ид))
            .OrderBy(п => порядокИзбранных.GetValueOrDefault(п.Ид))
            .Select(п => п with { Уровень = 0 })
            .ToList<IПунктДерева>();

        return (список, избранные);
    }

    /// <summary>Возвращает из архива статью с тем же именем либо заводит новую.</summary>
    /// <param name="подсказка">Сообщение о том, что статья возвращена из архива.</param>
    /// <param name="беда">Текст отказа, если статью завести не получилось.</param>
    /// <returns>Пункт статьи, <c>null</c> при отказе.</returns>
    public static ПунктСтатьи? ЗавестиИлиОживить(КонтекстБазы база, string имя, ТипСтатьи тип, out string? подсказка, out string? беда)
    {
        подсказка = null;
        беда = null;
        // Only archived entries of this type are queried in the database. The names are then
        // compared in memory, ignoring case under the current culture.
        var найдена = база.Статьи.Where(с => с.Архивная && с.Тип == тип).AsEnumerable()
            .Where(с => string.Equals(с.Название, имя, StringComparison.CurrentCultureIgnoreCase))
            .OrderBy(с => с.Архивная)
            .FirstOrDefault();

        if (найдена is not null)
        {
            // Оживает вместе с путём: иначе в выборе она оставалась бы спрятанной.
            for (var предок = найдена; предок is not null; предок = предок.РодительИд is { } р ? база.Статьи.FirstOrDefault(с => с.Ид == р) : null)
            {
                предок.Архивная = false;
            }

            // A single save covers the entry and all of its ancestors.
            база.SaveChanges();
            подсказка = $"Статья «{найдена.Название}» лежала в архиве — возвращена оттуда вместе со своей историей.";
            var путь = new List<string>();
            // Each ancestor name is inserted at the front, so the path reads from the root down,
            // e.g. "Food · Cafe".
            for (var р = найдена.РодительИд; р is { } ид2 && база.Статьи.FirstOrDefault(с => с.Ид == ид2) is { } родитель; р = родитель.РодительИд)
            {
                путь.Insert(0, родитель.Название);
            }

            return new ПунктСтатьи(найдена.Ид, найдена.Название, string.Join(" · ", путь), Значки.Найти(Значки.Статьи, найдена.Значок), 0, false);
        }

        var завели = new СлужбаСтатей(база).Создать(имя, тип);
        // With no Запись, the first objection's text, or a fallback message, goes to беда.
        if (завели.Запись is not { } ид)
        {
            беда = завели.Возражения.FirstOrDefault()?.Текст ?? "Не получилось завести статью.";
            return null;
        }

        // The new entry appears with its trimmed name, an empty path and no icon.
        return new ПунктСтатьи(ид, имя.Trim(), string.Empty, null, 0, false);
    }
}

/// <summary>Пункт подбора счёта: рядом с путём и именем — единица, её символ, число знаков и остаток.</summary>
public sealed record ПунктСчёта(Guid Ид, string Название, string Путь, Значок? Значок, int Уровень, bool Ветка,
    Guid ЕдиницаИд, string Символ, int Знаков, string Справа, long Остаток = 0) : IПунктДерева
{
    /// <summary>
    /// Indents 16 per level, e.g. level 2 gives a left margin of 32.
    /// </summary>
    public Avalonia.Thickness Отступ => new(Уровень * 16, 0, 0, 0);

    public bool ЕстьПуть => Путь.Length > 0;

    /// <summary>
    /// True only for top-level items that have a path, such as favourites.
    /// </summary>
    public bool ПутьВсегда => ЕстьПуть && Уровень == 0;

    /// <summary>
    /// Joins path and name, e.g. "Food · Cafe".
    /// </summary>
    public string Полное => Путь.Length > 0 ? Путь + " · " + Название : Название;

    public override string ToString() => Полное;

    public bool Свёрнута { get; set; }
}
