using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Картина смыслов за период: словарь, доли, статьи расходов деревом и счета-сосуды.</summary>
public sealed record КартинаСмыслов(List<Смысл> Смыслы, ДолиСмыслов Доли, IReadOnlyList<СтатьяГлубины> Статьи, IReadOnlyList<СчётГлубины> Счета);

/// <summary>Статья в картине смыслов: сумма за период, свой и действующий (по ветке) смысл.</summary>
/// <param name="РодительИд">Ид родителя строкой; null — корень картины.</param>
/// <param name="ОтКого">Название статьи, от которой смысл достался по ветке.</param>
/// <param name="СПоправкой">Часть суммы, у строк которой смысл поставлен поправкой.</param>
public sealed record СтатьяГлубины(Guid Ид, string? РодительИд, string Название, string ПутьИмён, long Сумма,
    Guid? Свой, Guid? Смысл, string? ОтКого, ПодсказкаСмысла Подсказка, bool Куча, long СПоправкой);

/// <summary>Счёт-сосуд в картине смыслов: приток за период из чужих смыслов.</summary>
public sealed record СчётГлубины(Guid Ид, string Название, ВидСчёта Вид, Guid? Свой, long Приток, ПодсказкаСмысла Подсказка)
{
    /// <summary>Оборот сосуда за период — его приток.</summary>
    public long Оборот => Приток;
}

public sealed partial class СлужбаСмыслов
{
    /// <summary>Сборка статей и счетов картины (<see cref="Картина"/>).</summary>
    private sealed class DepthTreeBuilder
    {
        public Подсчёт подсчёт = null!;
        public IReadOnlyDictionary<Guid, Guid?> смыслСтатьи = null!;
        public HashSet<Guid> куч = null!;
        public Dictionary<Guid, ArticleRow3<Guid, Guid?, string, int, Guid?, bool>> поИд = null!;
        public HashSet<Guid> взяты = null!;
        public Dictionary<Guid, string> пути = null!;

        /// <summary>Архивная статья видна, только если за период по ней были траты.</summary>
        public bool IsArchiveVisible(ArticleRow3<Guid, Guid?, string, int, Guid?, bool> х) => !х.Архивная || подсчёт.Статьи.ContainsKey(х.Ид);

        public bool IsTaken(ArticleRow3<Guid, Guid?, string, int, Guid?, bool> х) => взяты.Contains(х.Ид);

        /// <summary>Архивный счёт виден, только если за период был приток.</summary>
        public bool IsAccountArchiveVisible(AccountItemRow<Guid, string, ВидСчёта, Guid?, bool, int> х) => !х.Архивный || подсчёт.Притоки.ContainsKey(х.Ид);

        /// <summary>Путь названий от корня, через «/».</summary>
        public string Путь(Guid ид)
        {
            if (пути.TryGetValue(ид, out var путь)) return путь;
            var статья = поИд[ид];
            // The placeholder stops a cycle in parent links from recursing forever.
            пути[ид] = статья.Название;
            return пути[ид] = статья.РодительИд is { } р && поИд.ContainsKey(р) ? Путь(р) + "/" + статья.Название : статья.Название;
        }

        public СтатьяГлубины CreateArticleDepth(ArticleRow3<Guid, Guid?, string, int, Guid?, bool> х)
        {
            var смысл = смыслСтатьи.GetValueOrDefault(х.Ид);
            string? отКого = null;
            // The meaning came down the branch: the nearest ancestor with its own meaning gave it.
            for (var р = х.РодительИд; х.СмыслИд is null && смысл is not null && р is { } ид && поИд.TryGetValue(ид, out var родитель); р = родитель.РодительИд)
                if (родитель.СмыслИд is not null) { отКого = родитель.Название; break; }
            var путь = Путь(х.Ид);
            return new СтатьяГлубины(х.Ид, х.РодительИд is { } рид && взяты.Contains(рид) ? рид.ToString() : null, х.Название, путь,
                RoundedAmount(подсчёт.Статьи, х.Ид), х.СмыслИд, смысл, отКого, ПодсказкиСмыслов.Статьи(путь), куч.Contains(х.Ид),
                RoundedAmount(подсчёт.Поправки, х.Ид));
        }

        public СчётГлубины CreateAccountDepth(AccountItemRow<Guid, string, ВидСчёта, Guid?, bool, int> х)
            => new(х.Ид, х.Название, х.Вид, х.СмыслИд, RoundedAmount(подсчёт.Притоки, х.Ид), ПодсказкиСмыслов.Счёта(х.Вид));
    }

    /// <summary>Разноска статей по уверенным подсказкам (<see cref="РазнестиПоПодсказкам"/>).</summary>
    private sealed class ArticlePathResolver
    {
        public List<Смысл> смыслы = null!;
        public int веток;
        public int статей;
        public int товаров;
        public Dictionary<Guid, Статья> поИд = null!;
        public ILookup<Guid, Статья> дети = null!;
        public Dictionary<Guid, string> пути = null!;
        public HashSet<Guid> куч = null!;
        public IReadOnlyDictionary<Guid, Guid?> итогСмыслов = null!;

        public bool HasParentInTree(Статья х) => х.РодительИд is { } р && поИд.ContainsKey(р);

        public bool IsOrphan(Статья х) => !HasParentInTree(х);

        /// <summary>Статье без смысла — смысл уверенной подсказки её пути; затем её потомкам.</summary>
        public void AssignMeanings(Статья статья, string? путьРодителя = null, int глубина = 0)
        {
            var путь = пути[статья.Ид] = путьРодителя is null ? статья.Название : путьРодителя + "/" + статья.Название;
            if (статья.СмыслИд is null && СмыслПоПодсказке(ПодсказкиСмыслов.Статьи(путь), смыслы) is { } смысл)
            {
                статья.СмыслИд = смысл;
                if (дети[статья.Ид].Any()) веток++;
                else if (куч.Contains(статья.Ид)) товаров++;
                else статей++;
            }
            // The depth cap ends a cycle in parent links.
            if (глубина < 64)
                foreach (var дитя in дети[статья.Ид]) AssignMeanings(дитя, путь, глубина + 1);
        }

        /// <summary>Спорная статья, что осталась без смысла, — её решает человек.</summary>
        public bool NeedsReview(Статья х)
            => итогСмыслов.GetValueOrDefault(х.Ид) is null && пути.TryGetValue(х.Ид, out var путь) && ПодсказкиСмыслов.Статьи(путь).Вид == ВидПодсказки.Спорно;
    }
}
