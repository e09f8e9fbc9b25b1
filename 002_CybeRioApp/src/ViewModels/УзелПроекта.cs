using System.Collections.ObjectModel;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

/// <summary>Итоги проекта: записей, приход и расход в базовой единице, долги по счетам проекта — по их единицам.</summary>
public sealed record ИтогиПроекта(int Записей, long Доход, long Расход, bool Приблизительно, Dictionary<Guid, long>? Долги);

/// <summary>
/// Проект в дереве вкладки проектов: свои итоги вместе с итогами вложенных проектов.
/// </summary>
public sealed class УзелПроекта : ObservableObject
{
    private bool _развёрнут = true;

    public required Guid Ид { get; init; }
    public required string Название { get; init; }
    public required bool Открыт { get; init; }
    public required int Уровень { get; init; }
    /// <summary>Отступ строки по глубине в дереве.</summary>
    public Avalonia.Thickness Отступ => new(Уровень * 20, 0, 0, 0);
    public bool Закрыт => !Открыт;
    public ObservableCollection<УзелПроекта> Дети { get; } = [];
    public bool ЕстьДети => Дети.Count > 0;
    public bool Развёрнут { get => _развёрнут; set => SetProperty(ref _развёрнут, value); }

    /// <summary>На проект ссылаются записи — удалить нельзя, только закрыть.</summary>
    public bool Используется { get; set; }
    public bool ЕстьВложения { get; set; }
    public string? ЦветПодкраски { get; set; }
    public IBrush ЗаливкаСтроки => Подкраска.Кисть(ЦветПодкраски, ЕстьДети ? (byte)96 : (byte)64);
    public Bitmap? Картинка { get; set; }

    /// <summary>Приход минус расход плюс долги проекта, с вложенными, в базовой единице.</summary>
    public long Итог { get; private init; }
    public int Записей { get; private init; }
    /// <summary>Часть сумм не пересчитана в базовую единицу — нет курса.</summary>
    public bool Приблизительно { get; private init; }
    public bool ЕстьЧисла { get; private init; }
    public string ИтогСтрокой { get; private init; } = string.Empty;
    /// <summary>Потрачено и принесло с вложенными — столбцы дерева.</summary>
    public long Расход { get; private init; }
    public long Доход { get; private init; }
    public string План { get; private init; } = string.Empty;
    public string Факт { get; private init; } = string.Empty;
    public bool ИтогМинус => ЕстьЧисла && Итог < 0;
    public bool ИтогПлюс => ЕстьЧисла && Итог > 0;

    /// <summary>
    /// Дерево проектов по родителям и порядку; закрытые — только если их показывают (с ними прячется их ветвь).
    /// <paramref name="вБазовую"/> переводит долг в его единице в базовую.
    /// </summary>
    public static List<УзелПроекта> Собрать(IReadOnlyList<Проект> проекты, IReadOnlyDictionary<Guid, ИтогиПроекта> итоги,
        int знаков, bool показыватьЗакрытые, IReadOnlySet<Guid> свёрнутые, Func<long, Guid, long> вБазовую)
    {
        List<УзелПроекта> Ряд(Guid? родитель, int уровень) => проекты
            .Where(п => п.РодительИд == родитель && (п.Открыт || показыватьЗакрытые)).OrderBy(п => п.Порядок)
            .Select(п =>
            {
                var дети = Ряд(п.Ид, уровень + 1);
                var свои = итоги.GetValueOrDefault(п.Ид);
                long итог = (свои?.Доход ?? 0) - (свои?.Расход ?? 0)
                    + (свои?.Долги?.Sum(д => вБазовую(д.Value, д.Key)) ?? 0) + дети.Sum(д => д.Итог);
                bool есть = свои is not null || дети.Any(д => д.ЕстьЧисла);
                long расход = (свои?.Расход ?? 0) + дети.Sum(д => д.Расход), доход = (свои?.Доход ?? 0) + дети.Sum(д => д.Доход);
                var узел = new УзелПроекта
                {
                    Ид = п.Ид, Название = п.Название, Открыт = п.Открыт, Уровень = уровень,
                    Развёрнут = !свёрнутые.Contains(п.Ид),
                    Итог = итог, ЕстьЧисла = есть,
                    Записей = (свои?.Записей ?? 0) + дети.Sum(д => д.Записей),
                    Приблизительно = свои?.Приблизительно == true || дети.Any(д => д.Приблизительно),
                    ИтогСтрокой = есть ? Деньги.Показать(итог, знаков, знак: true) : string.Empty,
                    Расход = расход, Доход = доход,
                    План = расход != 0 ? Деньги.Показать(расход, знаков) : string.Empty,
                    Факт = доход != 0 ? Деньги.Показать(доход, знаков) : string.Empty,
                };
                foreach (var д in дети) узел.Дети.Add(д);
                return узел;
            }).ToList();
        return Ряд(null, 0);
    }

    /// <summary>Узлы в порядке экрана: узел, затем его дети, пока он развёрнут.</summary>
    public static IEnumerable<УзелПроекта> Разложить(IEnumerable<УзелПроекта> узлы)
    {
        foreach (var узел in узлы)
        {
            yield return узел;
            if (узел.Развёрнут)
                foreach (var ребёнок in Разложить(узел.Дети)) yield return ребёнок;
        }
    }
}
