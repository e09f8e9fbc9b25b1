using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Разбор расходов проекта или его ветви.</summary>
public sealed class СлужбаРазбораПроекта
{
    private КонтекстБазы gst;

    private readonly СлужбаКурсов _курсы;

    public СлужбаРазбораПроекта(КонтекстБазы база)
    {
        gst = база;
        // Rates share this same database context.
        _курсы = new СлужбаКурсов(gst);
    }

    /// <summary>Складывает записи, во сколько каждая обошлась, — по тегам.</summary>
    /// <remarks>
    /// Одна запись помечает все свои теги сразу. Записи без тегов в счёт не идут.
    /// </remarks>
    public static System.Collections.Generic.List<ДоляРазбора> ПоТегам(
        System.Collections.Generic.IEnumerable<(System.Guid Id, string Примечание, decimal Сумма)> записи)
    {
        var вМинорах = new System.Collections.Generic.Dictionary<string,
            (string Изначальный, decimal Сумма, System.Collections.Generic.HashSet<System.Guid> Записи)>(
            System.StringComparer.Ordinal);

        foreach (var запись in записи)
        {
            foreach (var тег in Хештеги.Разобрать(запись.Примечание))
            {
                var ключ = Хештеги.Ключ(тег);
                if (!вМинорах.TryGetValue(ключ, out var было))
                {
                    // The first spelling seen for a key is the one shown.
                    было = (тег, 0, []);
                }
                // A set, so a record counts once per tag however often it appears.
                было.Записи.Add(запись.Id);
                // The tuple is a value copy, so the new total must be written back; the set is
                // shared by reference and already holds the Id.
                вМинорах[ключ] = (было.Изначальный, было.Сумма + запись.Сумма, было.Записи);
            }
        }

        // Ranked by minor-unit totals; only the ten largest tags return, fewer when fewer exist.
        return вМинорах.Values
            .Select(т => new ДоляРазбора(null, т.Изначальный, Деньги.ДоМинорной(т.Сумма), т.Записи.Count))
            .OrderByDescending(д => д.Сумма)
            .Take(10)
            .ToList();
    }
}
