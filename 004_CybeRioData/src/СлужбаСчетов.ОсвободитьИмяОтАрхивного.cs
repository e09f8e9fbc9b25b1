using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСчетов
{
    /// <summary>
    /// Освобождает название, занятое архивными счетами с тем же родителем:
    /// они получают другое имя, и название снова можно дать действующему счёту.
    /// </summary>
    public ИтогЗаписи ОсвободитьИмяОтАрхивного(string название, Guid? родительИд,
        Guid? кроме = null)
    {
        название = (название ?? string.Empty).Trim();
        if (!ЗанятоАрхивным(название, родительИд, кроме))
            return ИтогЗаписи.Плохо(new Возражение("название",
                $"Рядом нет архивного счёта «{название}»."));

        var старые = dbContext.Счета
            .Where(с => с.РодительИд == родительИд && с.Название == название
                     && с.Архивный && (кроме == null || с.Ид != кроме))
            .ToList();

        foreach (var счёт in старые)
        {
            счёт.Название = ИмяДляАрхивного(название, родительИд);
            dbContext.SaveChanges();
        }

        return ИтогЗаписи.Хорошо(старые[0].Ид);
    }

    /// <summary>
    /// Звёздочка не размножается: она переходит с одного счёта на другой
    /// вместе с местом в списке избранного, если у второго её ещё нет.
    /// </summary>
    public void ПередатьИзбранное(Guid откудаИд, Guid кудаИд)
    {
        var откуда = dbContext.Счета.FirstOrDefault(с => с.Ид == откудаИд);
        var куда = dbContext.Счета.FirstOrDefault(с => с.Ид == кудаИд);
        // Any failed condition returns quietly and saves nothing, so the star is never duplicated
        // or lost.
        if (откуда == null || !откуда.Избранное || куда == null ||
            куда.ЭтоГруппа || куда.Избранное) return;

        куда.Избранное = true;
        // The target takes the source's place in the favourites list.
        куда.ПорядокИзбранного = откуда.ПорядокИзбранного;
        откуда.Избранное = false;
        dbContext.SaveChanges();
    }

    private static string Склонить(int n, string один, string два, string пять)
    {
        // Russian plural choice by the last two digits: 11–14 always take the "пять" form,
        // otherwise the last digit decides. So 21 gives "один", 23 gives "два", 12 gives "пять".
        // Negative n yields negative remainders and falls to "пять".
        int с = n % 100;
        if (с is >= 11 and <= 14) return пять;
        return (n % 10) switch
        {
            1 => один,
            2 or 3 or 4 => два,
            _ => пять,
        };
    }

    /// <summary>
    /// Archived accounts count here too, so their names stay taken until they are freed.
    /// </summary>
    private bool ИмяЗанято(string название, Guid? родительИд, Guid? кроме) =>
        dbContext.Счета.Any(с => с.РодительИд == родительИд && с.Название == название
                        && (кроме == null || с.Ид != кроме));

    /// <summary>
    /// With no children Max is null, so the first order is 0; if the largest is 4, the next is 5.
    /// </summary>
    private int СледующийПорядок(Guid? родительИд) =>
        (dbContext.Счета.Where(с => с.РодительИд == родительИд)
            .Select(с => (int?)с.Порядок)
            .Max() ?? -1) + 1;

    /// <summary>
    /// Куда можно влить счёт: в любой другой действующий счёт (не группу)
    /// той же единицы и с тем же признаком «вне итогов».
    /// Подписи — полный путь счёта, по алфавиту.
    /// </summary>
    public IReadOnlyList<ЦельОбъединения> КудаМожноОбъединить(Guid ид)
    {
        // Every account is loaded once so that building paths walks parents in memory instead of
        // querying for each one.
        var все = Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking(dbContext.Счета).ToList();
        var из = все.FirstOrDefault(с => с.Ид == ид);
        if (из == null || из.ЭтоГруппа) return Array.Empty<ЦельОбъединения>();

        // The path of each target is built from this map by following the parent ids.
        var поИд = все.ToDictionary(с => с.Ид);
        return все
            .Where(с => !с.ЭтоГруппа && !с.Архивный && с.Ид != ид &&
                        с.ЕдиницаИд == из.ЕдиницаИд && с.ВнеИтогов == из.ВнеИтогов)
            .Select(с => new ЦельОбъединения(с.Ид,
                СделкаОбъединения.ПутьСловами(с, поИд, x => x.РодительИд, x => x.Название)))
            .OrderBy(ц => ц.Подпись, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }
}
