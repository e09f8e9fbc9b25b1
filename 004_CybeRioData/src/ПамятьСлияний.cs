using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Куда ушли справочники, объединённые за всё время: след каждого объединения
/// хранится в настройках базы.
/// </summary>
public static class ПамятьСлияний
{
    /// <summary>
    /// Уходившие статьи: <c>статья.слита.&lt;из&gt;</c> → куда она попала.
    /// </summary>
    public const string ПрефиксСтатей = "статья.слита.";

    /// <summary>Уходившие счета, см. <see cref="ПрефиксСтатей"/></summary>
    public const string ПрефиксСчетов = "счёт.слит.";

    public static void Запомнить(КонтекстБазы база, string префикс, Guid из, Guid во)
    {
        // The key uses the "N" form of the Ид, 32 hex digits with no dashes, and the value uses
        // the default dashed form.
        var ключ = префикс + из.ToString("N");
        var настройка = база.Настройки.FirstOrDefault(x => x.Ключ == ключ);
        // A repeated merge of the same source overwrites the target instead of adding a second
        // row, so the key stays unique here; nothing is saved until the caller saves.
        if (настройка is null)
        {
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = во.ToString() });
        }
        else
        {
            настройка.Значение = во.ToString();
        }
    }

    /// <summary>Если объединяли — куда ушёл этот справочник.</summary>
    public static Guid? Куда(КонтекстБазы база, string префикс, Guid из)
    {
        var ключ = префикс + из.ToString("N");
        return Guid.TryParse(база.Настройки.AsNoTracking()
                .FirstOrDefault(x => x.Ключ == ключ)?.Значение, out var во)
            ? во
            : null;
    }

    /// <summary>
    /// Все объединения под префиксом: уходившее → куда. Нечитаемые строки пропускаются;
    /// если одно и то же уходившее записано несколько раз, берётся первое.
    /// </summary>
    public static Dictionary<Guid, Guid> Все(КонтекстБазы база, string префикс) =>
        база.Настройки.AsNoTracking()
            .Where(x => x.Ключ.StartsWith(префикс))
            .AsEnumerable()
            .Select(x =>
                (Из: Guid.TryParse(x.Ключ[префикс.Length..], out var из) ? из : Guid.Empty,
                    Во: Guid.TryParse(x.Значение, out var во) ? во : Guid.Empty))
            .Where(x => x.Из != Guid.Empty && x.Во != Guid.Empty)
            .GroupBy(x => x.Из)
            .ToDictionary(г => г.Key, г => г.First().Во);

    /// <summary>
    /// Переписывает ссылки на уходивший справочник во всех настройках на оставшийся —
    /// в обоих видах записи Ид.
    /// </summary>
    public static void ПеревестиНастройки(КонтекстБазы база, Guid из, Guid во)
    {
        var изД = из.ToString();
        var изН = из.ToString("N");
        // Every setting is pulled into memory and searched, because the Ид can sit inside a longer
        // value in either written form.
        foreach (var s in база.Настройки.AsEnumerable()
                     .Where(x => x.Значение is not null
                         && (x.Значение.Contains(изД, StringComparison.OrdinalIgnoreCase)
                             || x.Значение.Contains(изН, StringComparison.OrdinalIgnoreCase)))
                     .ToList())
        {
            // The dashed form is replaced first. The "N" form contains no dash, so it cannot match
            // inside a dashed Ид that has already been rewritten.
            var дело = s.Значение!.Replace(изД, во.ToString(), StringComparison.OrdinalIgnoreCase)
                .Replace(изН, во.ToString("N"), StringComparison.OrdinalIgnoreCase);
            // A value containing a comma is treated as a list, and only parts that parse as a Guid
            // are de-duplicated. Text parts are all kept, so "a,b,a" stays as it is.
            if (дело.Contains(','))
            {
                // в списке после замены могли оказаться два равных Ид — второй убирается
                var виденные = new HashSet<Guid>();
                дело = string.Join(",",
                    дело.Split(',').Where(кусок =>
                        !Guid.TryParse(кусок.Trim(), out var ид) || виденные.Add(ид)));
            }

            s.Значение = дело;
        }
    }
}
