using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Media;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

/// <summary>
/// One article or category — a node of the category tree in the left panel. The tree is an
/// observable structure of plain nodes: the view binds to it instead of rebuilding the panel on
/// every change, and the node carries everything the widget shows — the colour, the name, the
/// number of entries tied to it.
/// </summary>
public sealed class УзелСтатьи : ObservableObject, IУзелДерева
{
    private ЦельБроска _цель;

    /// <summary>The node's children — the articles and nested categories inside it.</summary>
    public ObservableCollection<УзелСтатьи> Дети { get; } = [];

    private bool _развёрнут = true;

    /// <summary>Where a dragged node would land on this one — read by the node's template to light
    /// the matching frame. Set while a drag hovers over the node, reset when it drops or leaves.</summary>
    public ЦельБроска Цель
    {
        get => _цель;
        set
        {
            // The three drop flags are derived from Цель, so the view is told they changed only
            // when the target really changes.
            if (!SetProperty(ref _цель, value)) return;
            OnPropertyChanged(nameof(БросокПеред));
            OnPropertyChanged(nameof(БросокВнутрь));
            OnPropertyChanged(nameof(БросокПосле));
        }
    }

    /// <summary>True while a dragged node lands before this one — the top edge of the frame glows.</summary>
    public bool БросокПеред => Цель == ЦельБроска.Перед;

    /// <summary>True while a dragged node lands inside this one — the whole frame glows.</summary>
    public bool БросокВнутрь => Цель == ЦельБроска.Внутрь;

    /// <summary>True while a dragged node lands after this one — the bottom edge of the frame glows.</summary>
    public bool БросокПосле => Цель == ЦельБроска.После;

    public required Guid Ид { get; init; }
    public required Guid? РодительИд { get; init; }
    public required string Название { get; init; }
    public required ТипСтатьи Тип { get; init; }
    public required bool Архивная { get; init; }
    public bool Избранное { get; init; }
    public required string Цвет { get; init; }
    public required string КодЗначка { get; init; }
    public required int Уровень { get; init; }
    public required long? СуммаПоУмолчанию { get; init; }
    public required string МераПоУмолчанию { get; init; }

    /// <summary>Whether this node is expanded — showing its children — in the tree.</summary>
    public bool Развёрнут { get => _развёрнут; set => SetProperty(ref _развёрнут, value); }

    /// <summary>True when the node has children — then it draws an expand toggle and a "folder"
    /// mark instead of the category colour mark.</summary>
    public bool ЕстьДети => Дети.Count > 0;

    /// <summary>Whether a dragged node may be dropped inside this one — every node takes a child.</summary>
    public bool ПринимаетВнутрь => true;

    /// <summary>The indent of the node — a step for each level of nesting.</summary>
    public Thickness Отступ => new(Уровень * 20.0, 0.0, 0.0, 0.0);

    /// <summary>The node's icon, looked up from its code — null when the code isn't among the known icons.</summary>
    public Значок Метка => Значки.Найти(Значки.Статьи, КодЗначка);

    /// <summary>True when the icon is known, so a mark can be drawn.</summary>
    public bool ЕстьЗначок => Метка is not null;

    /// <summary>
    /// This is the inverse of ЕстьЗначок, so the template can bind to either case without a
    /// converter.
    /// </summary>
    public bool БезЗначка => !ЕстьЗначок;

    /// <summary>The node's own colour as a brush — for the swatch.</summary>
    public IBrush Кисть => Кисти.Разобрать(Цвет);

    /// <summary>The same colour softened — the icon's tile on the node.</summary>
    public IBrush ФонЗначка => Кисти.Приглушить(Цвет);

    /// <summary>
    /// The node's display colour: its own if it has one, an inherited one otherwise — a node shows
    /// the colour of the nearest ancestor that has its own — or null when no ancestor does either.
    /// Set after the whole tree is built, once every ancestor is known.
    /// </summary>
    public string? ЦветПодкраски { get; set; }

    /// <summary>
    /// This is true when the node has its own colour or has inherited one; the row tint keys off
    /// this.
    /// </summary>
    public bool ЕстьПодкраска => ЦветПодкраски is not null;

    /// <summary>The widget's background tint, in the node's display colour; parent nodes are
    /// brighter than leaves so a group reads as one block.</summary>
    public IBrush ЗаливкаСтроки => Подкраска.Кисть(ЦветПодкраски, ЕстьДети ? (byte)96 : (byte)64);

    /// <summary>How many entries are tied to the node directly.</summary>
    public int Записей { get; private set; }

    /// <summary>
    /// The article's defaults on one line — a default sum and an item measure, whichever are set —
    /// or nothing: they're the fastest way to enter a typical entry, and no column of the table
    /// (and no sentence of the tooltip) is worth their two short words.
    /// </summary>
    public string Умолчания
    {
        get
        {
            List<string> части = [];
            // A zero or null default sum is left out, so only a positive amount shows.
            if (СуммаПоУмолчанию is > 0) части.Add(Деньги.Показать((long)СуммаПоУмолчанию, 2, true));
            if (МераПоУмолчанию.Length > 0) части.Add($"в {МераПоУмолчанию}");
            return string.Join(", ", части);
        }
    }

    /// <summary>
    /// This is true when at least one default, a positive sum or a measure, is set.
    /// </summary>
    public bool ЕстьУмолчания => Умолчания.Length > 0;

    /// <summary>
    /// The widget's description — how full the article is and who is under it: nothing reads as
    /// "empty" until the numbers say so, and the archived and nested states are spelled out instead
    /// of guessed at from a greyed name.
    /// </summary>
    public string Пояснение
    {
        get
        {
            List<string> части =
            [
                Записей switch
                {
                    0 => "ещё не использовалась",
                    1 => "1 запись",
                    _ when Записей % 10 == 1 && Записей % 100 != 11 => $"{Записей} запись",
                    _ when Записей % 10 is >= 2 and <= 4
                        && Записей % 100 is < 12 or > 14 => $"{Записей} записи",
                    _ => $"{Записей} записей",
                }
            ];
            // Only direct children are counted, not the whole subtree.
            if (ЕстьДети) части.Add($"вложенных: {Дети.Count}");
            if (Архивная) части.Add("в архиве");
            return string.Join(" · ", части);
        }
    }

    /// <summary>
    /// Build the node list for one tree — only articles of this type, recursively under their
    /// parents, ordered by the "порядок" field. Archived articles are left out unless asked for.
    /// </summary>
    public static List<УзелСтатьи> Собрать(
        IReadOnlyList<Статья> статьи,
        ТипСтатьи тип,
        IReadOnlyDictionary<Guid, int> записей,
        IReadOnlyDictionary<Guid, string> меры,
        bool показыватьАрхивные,
        IReadOnlySet<Guid>? свёрнутые = null)
    {
        List<УзелСтатьи> Ряд(Guid? родитель, int уровень)
        {
            List<УзелСтатьи> узлы = [];

            // Each level scans the full list, filtering by parent and type. A child whose type
            // differs from the tree's type never appears, even under a matching parent.
            foreach (Статья с in статьи
                         .Where(с => с.РодительИд == родитель && с.Тип == тип)
                         .OrderBy(с => с.Порядок))
            {
                // Skipping an archived article here also drops its whole subtree, because the
                // recursion into its children runs only after this check. An active child under an
                // archived parent is therefore hidden too.
                if (с.Архивная && !показыватьАрхивные) continue;

                УзелСтатьи узел = new()
                {
                    Ид = с.Ид,
                    РодительИд = с.РодительИд,
                    Название = с.Название,
                    Тип = с.Тип,
                    Архивная = с.Архивная,
                    Цвет = с.Цвет ?? string.Empty,
                    КодЗначка = с.Значок,
                    Уровень = уровень,
                    Избранное = с.Избранное,
                    СуммаПоУмолчанию = с.СуммаПоУмолчанию,
                    МераПоУмолчанию = с.ЕдиницаИзмеренияПоУмолчаниюИд is { } мера
                        ? меры.GetValueOrDefault(мера, string.Empty)
                        : string.Empty,
                    Записей = записей.GetValueOrDefault(с.Ид),
                    Развёрнут = свёрнутые?.Contains(с.Ид) != true,
                };

                // Children are built and attached before the node joins its own list, so every
                // node arrives with its subtree already complete.
                foreach (УзелСтатьи ребёнок in Ряд(с.Ид, уровень + 1)) узел.Дети.Add(ребёнок);

                узлы.Add(узел);
            }

            return узлы;
        }

        // The walk starts at the roots, which are articles with no parent, at level zero.
        return Ряд(null, 0);
    }

    /// <summary>
    /// The nodes in display order — the node itself, then its children, but only while it's
    /// expanded. The same order the tree prints them, so a walk over the result is exactly a walk
    /// down the screen — the drag-and-drop move reads it to tell which node follows which.
    /// </summary>
    public static IEnumerable<УзелСтатьи> Разложить(IEnumerable<УзелСтатьи> узлы)
    {
        foreach (УзелСтатьи узел in узлы)
        {
            yield return узел;
            // A collapsed node still appears itself; only its descendants are skipped, whatever
            // their own expanded state.
            if (узел.Развёрнут)
                foreach (УзелСтатьи ребёнок in Разложить(узел.Дети)) yield return ребёнок;
        }
    }
}
