using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна ветка каталога — под <c>TreeView</c>. Своя, <see cref="Своя"/>, сразу из строки каталога;
/// а остаток, проданное и внутренности — сложением по поддереву.
/// </summary>
public sealed class УзелТовара : ObservableObject
{
    private bool _развёрнут = true;

    /// <summary>
    /// Со скольких дней без продажи товар считается залежавшимся.
    /// </summary>
    public const int ПорогЗалежалости = 60;

    public required Guid Ид { get; init; }
    public required Guid? РодительИд { get; init; }
    public required string Название { get; init; }
    public required int Уровень { get; init; }
    public required bool Архивный { get; init; }
    public required int Знаков { get; init; }

    /// <summary>Картинка товара; её может и не быть.</summary>
    public Bitmap? Картинка { get; init; }

    public bool ЕстьКартинка => Картинка is not null;

    public ObservableCollection<УзелТовара> Дети { get; } = new();

    public bool ЕстьДети => Дети.Count > 0;

    public bool Развёрнут
    {
        get => _развёрнут;
        set => SetProperty(ref _развёрнут, value);
    }

    public Thickness Отступ => new(Уровень * 20, 0, 0, 0);

    /// <summary>
    /// Строка каталога этого узла как есть.
    /// </summary>
    public СтрокаТовара? Своя { get; init; }

    /// <summary>В каких единицах считан <see cref="Остаток"/> — штуки, метры, килограммы.</summary>
    public string Единица { get; private set; } = "шт";

    public decimal Остаток { get; private set; }
    public long ВТоваре { get; private set; }
    public long ПоПрайсу { get; private set; }
    public long Продажи { get; private set; }
    public long Заработано { get; private set; }
    public decimal Продано { get; private set; }

    /// <summary>Остаток по местам хранения внутри своего поддерева: склад, полка, палатка на рынке.</summary>
    public IReadOnlyList<ОстатокВМесте> ПоМестам { get; private set; } = [];

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Числа по единицам — «15 · 2,4 кг»: штуки без подписи, если не просили подписывать их словом.
    /// </summary>
    public static string Словами(IReadOnlyDictionary<string, decimal> поЕдиницам, bool штукиСловом = false) =>
        string.Join(" · ", поЕдиницам.Where(п => п.Value != 0).Select(п =>
            п.Value.ToString("#,0.###", Русская) + (п.Key == "шт" && !штукиСловом ? "" : " " + п.Key)));

    public IReadOnlyDictionary<string, decimal> ОстаткиПоЕдиницам { get; private set; } = new Dictionary<string, decimal>();

    /// <summary>
    /// Когда этот товар или любой из его поддерева в последний раз продавался.
    /// </summary>
    public DateOnly? ПоследняяПродажа { get; private set; }

    public decimal ПроданоНедавно { get; private set; }

    /// <summary>
    /// Сколько дней товар не продавался — считая от <see cref="НаДату"/>, а не от сегодняшнего дня.
    /// У ветки с детьми — пусто.
    /// </summary>
    public int? ДнейБезПродаж =>
        ЕстьДети ? null : Своя?.ДнейБезПродаж(НаДату);

    /// <summary>От какой даты считаются дни без продаж; по умолчанию — сегодня.</summary>
    public DateOnly НаДату { get; init; } = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Значок узла вместо иконки папки; по умолчанию — пакет.
    /// </summary>
    public Значок Значок { get; init; } = Значки.Пакет;

    /// <summary>
    /// Товар не продавался не меньше <see cref="ПорогЗалежалости"/> дней.
    /// </summary>
    public bool Залежалось => ДнейБезПродаж is { } дней && дней >= ПорогЗалежалости;

    /// <summary>
    /// Zero stock shows as blank rather than "0" to keep the column quiet.
    /// </summary>
    public string ОстатокТекст => Остаток == 0 ? "" : Словами(ОстаткиПоЕдиницам);

    /// <summary>
    /// Остаток ушёл в минус: списано или продано больше, чем пришло.
    /// </summary>
    public bool ОстатокМинус => Остаток < 0;
    /// <summary>
    /// The hint is present only for a negative stock, so the view can bind a tooltip without a
    /// separate flag.
    /// </summary>
    public string? ПодсказкаОстатка =>
        ОстатокМинус ? "Списано или продано больше, чем пришло: проверьте закупки и приход" : null;

    public string ВТовареТекст => ВТоваре == 0 ? "" : Деньги.Показать(ВТоваре, Знаков);
    public string ПоПрайсуТекст => ПоПрайсу == 0 ? "" : Деньги.Показать(ПоПрайсу, Знаков);
    /// <summary>
    /// Profit is shown when there were sales even if it is zero; the minus sign is added by hand
    /// because Деньги.Показать gets the absolute value.
    /// </summary>
    public string ЗаработаноТекст => Продажи == 0 && Заработано == 0 ? "" : (Заработано < 0 ? "−" : "") + Деньги.Показать(Math.Abs(Заработано), Знаков);
    public bool ЗаработаноМинус => Заработано < 0;
    public bool ЗаработаноПлюс => Заработано > 0;

    /// <summary>Одной строкой: места хранения, либо «нет на остатке», либо сколько внутри; и в архиве.</summary>
    public string Пояснение
    {
        get
        {
            List<string> части = [];
            // Grouping by place merges the separate unit rows, so one place reads as «Склад 15 ·
            // 2,4 кг».
            if (ПоМестам.Count > 0)
                // GroupBy сохраняет порядок первого появления, «у себя» — первой.
                части.Add(string.Join(" · ", ПоМестам.GroupBy(м => м.МестоИд ?? Guid.Empty)
                    .Select(г => (г.Key == Guid.Empty ? "у себя" : г.First().Место)
                        + " " + Словами(г.GroupBy(м => м.Единица).ToDictionary(у => у.Key, у => у.Sum(м => м.Остаток))))));
            else if (Остаток == 0 && !ЕстьДети)
                части.Add("нет на остатке");
            if (ЕстьДети)
                части.Add($"внутри: {Дети.Count}");
            if (Залежалось)
                части.Add($"без продаж {ДнейБезПродаж} дн.");
            if (Архивный)
                части.Add("в архиве");
            return string.Join(" · ", части);
        }
    }

    /// <summary>Сводит свою строку и детей: остатки, деньги, последнюю продажу, места хранения.</summary>
    private void Свести()
    {
        decimal остаток = Своя?.ОстатокШт ?? 0;
        decimal продано = Своя?.ПроданоШт ?? 0;
        long ввтоваре = Своя?.ВТоваре ?? 0;
        long попрайсу = Своя?.ПоПрайсу ?? 0;
        long продажи = Своя?.Продажи ?? 0;
        long зараб = Своя?.Заработано ?? 0;
        DateOnly? посл = Своя?.ПоследняяПродажа;
        decimal недавно = Своя?.ПроданоЗаВосемьНедель ?? 0;
        Dictionary<string, decimal> поЕд = [];
        // The node's own unit is seeded first, so a leaf with a zero stock still keeps its unit
        // key.
        if (Своя is { } своя) поЕд[своя.Единица] = своя.ОстатокШт;

        Dictionary<(Guid Место, string Единица), (string Имя, decimal Остаток)> места = [];
        void Место(ОстатокВМесте м)
        {
            var ключ = (м.МестоИд ?? Guid.Empty, м.Единица);
            // Quantities for the same place and unit add up across the whole subtree; a missing
            // key starts from zero.
            места[ключ] = (м.Место, (места.GetValueOrDefault(ключ)).Остаток + м.Остаток);
        }
        foreach (var м in Своя?.ПоМестам ?? [])
            Место(м);

        // Children are already summed when this runs, because Собрать calls Свести bottom-up, so
        // each child's totals cover its entire subtree.
        foreach (var д in Дети)
        {
            остаток += д.Остаток;
            продано += д.Продано;
            ввтоваре += д.ВТоваре;
            попрайсу += д.ПоПрайсу;
            продажи += д.Продажи;
            зараб += д.Заработано;
            недавно += д.ПроданоНедавно;
            foreach (var (е, о) in д.ОстаткиПоЕдиницам)
                поЕд[е] = поЕд.GetValueOrDefault(е) + о;
            // The latest date wins; a child with no sales leaves the current value unchanged.
            if (д.ПоследняяПродажа is { } п && (посл is null || п > посл))
                посл = п;
            foreach (var м in д.ПоМестам)
                Место(м);
        }

        ПоследняяПродажа = посл;
        ПроданоНедавно = недавно;
        ОстаткиПоЕдиницам = поЕд;
        // Единица общая, если по поддереву она одна; иначе — своя.
        Единица = поЕд.Count == 1 ? поЕд.Keys.First() : Своя?.Единица ?? "";
        Остаток = остаток;
        Продано = продано;
        ВТоваре = ввтоваре;
        ПоПрайсу = попрайсу;
        Продажи = продажи;
        Заработано = зараб;
        // Zero totals are dropped, storage with no place (Guid.Empty) sorts first as «у себя», and
        // the rest go by name and then by unit.
        ПоМестам = места.Where(п => п.Value.Остаток != 0)
            .OrderBy(п => п.Key.Место != Guid.Empty).ThenBy(п => п.Value.Имя).ThenBy(п => п.Key.Единица)
            .Select(п => new ОстатокВМесте(п.Key.Место == Guid.Empty ? null : п.Key.Место, п.Value.Имя, п.Value.Остаток, п.Key.Единица))
            .ToList();
    }

    /// <summary>
    /// Дерево из плоского списка строк: корни — строки без родителя или с родителем, которого нет
    /// в списке; дальше — дети. <paramref name="наДату"/> — день, от которого отсчитываются дни
    /// без продаж; если пусто — сегодня.
    /// </summary>
    public static List<УзелТовара> Собрать(
        IReadOnlyList<СтрокаТовара> строки, Func<Guid, Bitmap?> картинка, IReadOnlyDictionary<Guid, string> значки, int знаков,
        bool показыватьАрхивные, IReadOnlySet<Guid> свёрнутые, DateOnly? наДату = null)
    {
        // The set of ids that are present lets a row whose parent is filtered out of the list
        // become a root instead of disappearing.
        var есть = строки.Select(с => с.ТоварИд).ToHashSet();

        // Each call rescans all rows, so building the tree costs rows × nodes. Archived rows are
        // skipped together with their whole subtree.
        List<УзелТовара> Ветви(Guid? родитель, int уровень) => строки
            .Where(с => с.РодительИд == родитель || (родитель is null && с.РодительИд is { } р && !есть.Contains(р)))
            .Where(с => !с.Архивный || показыватьАрхивные)
            .Select(с => new УзелТовара
            {
                Ид = с.ТоварИд,
                РодительИд = с.РодительИд,
                Название = с.Название,
                Уровень = уровень,
                Архивный = с.Архивный,
                Знаков = знаков,
                НаДату = наДату ?? DateOnly.FromDateTime(DateTime.Today),
                Своя = с,
                Значок = Значки.Найти(Значки.Статьи, значки.GetValueOrDefault(с.ТоварИд)) ?? Значки.Пакет,
                Картинка = картинка(с.ТоварИд),
                Развёрнут = !свёрнутые.Contains(с.ТоварИд),
            })
            .Select(уз =>
            {
                // Children are built and attached before Свести, because the totals read the
                // children's already-summed values.
                foreach (var д in Ветви(уз.Ид, уровень + 1))
                    уз.Дети.Add(д);
                уз.Свести();
                return уз;
            })
            .ToList();

        // Level 0 is the top, and Отступ indents 20 px per level.
        return Ветви(null, 0);
    }

    /// <summary>Плоский список развёрнутых узлов — то, что показывает <c>ItemsControl</c>.</summary>
    public static IEnumerable<УзелТовара> Разложить(IEnumerable<УзелТовара> узлы, Func<IEnumerable<УзелТовара>, IEnumerable<УзелТовара>>? порядок = null)
    {
        // The ordering is applied again at every level, so siblings are sorted within their parent
        // and the parent stays above its children.
        foreach (var узел in порядок is null ? узлы : порядок(узлы))
        {
            yield return узел;
            // Collapsed nodes still appear themselves; only their descendants are hidden.
            if (узел.Развёрнут)
                foreach (var д in Разложить(узел.Дети, порядок))
                    yield return д;
        }
    }
}
