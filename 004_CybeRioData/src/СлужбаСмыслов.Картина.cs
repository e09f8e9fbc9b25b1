using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Служба смыслов: курированный словарь (эталоны) плюс его применение к счетам.
/// Сопоставление счёта со смыслом идёт по виду счёта (<see cref="ПодсказкаСмысла"/>).
/// Применение разовое и только заполняет пустое: своё пользователь не перезаписывает.
/// Картина смыслов (список + доли статей и денежный срез по ним счетов) собирается здесь:
/// ядро смыслов и долей не знает, как смысл накрывает в разноске.
/// </summary>
public sealed partial class СлужбаСмыслов
{
    /// <summary>Картина смыслов: словарь плюс, за период с–по,
    /// доли статей и денежный срез по ним счетов
    /// (<see cref="Посчитать"/>).</summary>
    public КартинаСмыслов Картина(DateOnly с, DateOnly по)
    {
        var построитель = new DepthTreeBuilder();
        построитель.подсчёт = Посчитать(с, по);
        ОсноваПодсчёта основа = Основа();
        var смыслы = основа.Смыслы;
        построитель.смыслСтатьи = основа.СмыслСтатьи;
        построитель.куч = основа.СтатьиКуч;
        // Income articles are not part of the picture.
        var где = dbContext.Статьи.AsNoTracking().Where(х => х.Тип != ТипСтатьи.Доход);
        var строки = где.Select(х => new ArticleRow3<Guid, Guid?, string, int, Guid?, bool>(х.Ид, х.РодительИд, х.Название, х.Порядок, х.СмыслИд, х.Архивная)).ToList();
        построитель.поИд = строки.ToDictionary(х => х.Ид);
        построитель.взяты = строки.Where(построитель.IsArchiveVisible).Select(х => х.Ид).ToHashSet();
        // Iterates over a copy because the loop adds ancestors to the same set. Pulling in
        // ancestors keeps each visible article's path to the root complete.
        foreach (var и in построитель.взяты.ToList())
        {
            var предок = построитель.поИд[и].РодительИд;
            // At most 64 steps up. The walk also stops at an unknown parent or at one already
            // taken, so shared ancestors are walked once and a cycle in parent links cannot loop
            // forever.
            for (int i = 0; i < 64 && предок.HasValue; i++)
            {
                if (!построитель.поИд.TryGetValue(предок.Value, out var родитель) || !построитель.взяты.Add(предок.Value))
                    break;
                предок = родитель.РодительИд;
            }
        }
        построитель.пути = new Dictionary<Guid, string>();
        var статьи = строки.Where(построитель.IsTaken).Select(построитель.CreateArticleDepth).ToList();
        // Group accounts are left out. An account stays only if it has a meaning or a non-zero
        // kind, and the list is ordered by position, then name.
        var поОбороту = dbContext.Счета.AsNoTracking().Where(х => !х.ЭтоГруппа).Select(х => new AccountItemRow<Guid, string, ВидСчёта, Guid?, bool, int>(х.Ид, х.Название, х.Вид, х.СмыслИд, х.Архивный, х.Порядок)).ToList().Where(х => х.СмыслИд.HasValue || х.Вид != 0).Where(построитель.IsAccountArchiveVisible).OrderBy(х => х.Порядок).ThenBy(х => х.Название).Select(построитель.CreateAccountDepth).ToList();
        return new КартинаСмыслов(смыслы, построитель.подсчёт.Доли, статьи, поОбороту);
    }
    /// <summary>Смысл, под который подошла уверенная подсказка: первая из тёзок названия
    /// (для счёта — с тёзками вида), что есть в словаре; null — нет.</summary>
    public static Guid? СмыслПоПодсказке(ПодсказкаСмысла подсказка, IReadOnlyList<Смысл> смыслы, bool счёт = false)
    {
        // Only a confident hint that carries a meaning name counts.
        if (подсказка.Вид != ВидПодсказки.Уверенно || подсказка.Смысл is not { } название)
            return null;
        foreach (var тёзка in Тёзки(название, счёт))
            if (смыслы.FirstOrDefault(с => string.Equals(с.Название, тёзка, StringComparison.CurrentCultureIgnoreCase)) is { } найден)
                return найден.Ид;
        return null;
    }

    /// <summary>Статьям и счетам без смысла проставляет смысл по уверенным подсказкам
    /// курированного словаря; свои смыслы не трогает.</summary>
    public ИтогРазноски РазнестиПоПодсказкам()
    {
        // статьям первыми, счетам — по подсказкам вида
        var разнос = new ArticlePathResolver();
        разнос.смыслы = Список();
        разнос.веток = 0;
        разнос.статей = 0;
        разнос.товаров = 0;
        int счетов = 0;
        // With an empty dictionary nothing can match, so it returns all zeros without saving.
        if (разнос.смыслы.Count == 0)
            return new ИтогРазноски(0, 0, 0, 0, 0);
        var все = dbContext.Статьи.Where(х => х.Тип != ТипСтатьи.Доход).ToList();
        разнос.поИд = все.ToDictionary(х => х.Ид);
        разнос.дети = все.Where(разнос.HasParentInTree).ToLookup(х => х.РодительИд!.Value);
        разнос.пути = new Dictionary<Guid, string>();
        разнос.куч = СтатьиКуч();
        foreach (var в in все.Where(разнос.IsOrphan))
            разнос.AssignMeanings(в);

        // Only accounts with no meaning are touched, so the user's own choice stays.
        foreach (var счёт in dbContext.Счета.Where(х => !х.ЭтоГруппа && х.СмыслИд == null).ToList())
        {
            var смысл = СмыслПоПодсказке(ПодсказкиСмыслов.Счёта(счёт.Вид), разнос.смыслы, true);
            if (смысл is not null)
            {
                счёт.СмыслИд = смысл;
                счетов++;
            }
        }
        // One save covers both articles and accounts.
        Сохранить();
        разнос.итогСмыслов = СмыслыСтатей();
        var проставлено = все.Count(разнос.NeedsReview);
        return new ИтогРазноски(разнос.веток, разнос.статей, разнос.товаров, счетов, проставлено);
    }
}
