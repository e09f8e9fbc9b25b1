using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Отбор операций для отчётов: по счетам и по участникам. «Кроме» обращает отбор:
/// «по всем, кроме отмеченных». Пустой (null) отбор везде = без ограничений.
/// </summary>
public sealed record ОтборОтчёта(
    IReadOnlySet<Guid>? Счета,
    IReadOnlySet<Guid>? Кто,
    bool СчетаКроме = false,
    bool КтоКроме = false)
{
    /// <summary>Без ограничений.</summary>
    public bool Пусто => Счета == null && Кто == null;

    /// <summary>Участник операции проходит отбор. Пустой отбор пропускает всех.</summary>
    public bool ПоКто(Guid? участник)
    {
        // A null participant is looked up as Guid.Empty, so a set holding the empty id selects
        // operations with no participant.
        if (Кто != null)
            return Кто.Contains(участник ?? Guid.Empty) != КтоКроме;
        return true;
    }

    /// <summary>Счёт операции проходит отбор. Пустой отбор пропускает все.</summary>
    public bool ПоСчёту(Guid счёт)
        => Счета == null || Счета.Contains(счёт) != СчетаКроме;

    /// <summary>Единственный выбранный не-кроме счёт (для ссылок и префилла формы), иначе null.</summary>
    public Guid? ОдинСчёт => !СчетаКроме && Счета is { Count: 1 } ? Счета.First() : null;

    /// <summary>Единственный выбранный не-кроме участник, если это не пустой ид, иначе null.</summary>
    public Guid? ОдинКто => !КтоКроме && Кто is { Count: 1 } ? Кто.First() != Guid.Empty ? Кто.First() : null : null;

    /// <summary>
    /// Ид подтверждённых операций за период (в целом или по проводкам), у которых есть движение
    /// по отобранным счетам (при «кроме» — по любым другим). Null — отбор по счетам пуст.
    /// </summary>
    public HashSet<Guid>? ЗаписиСчетов(КонтекстБазы база, DateOnly с, DateOnly по)
    {
        if (Счета == null)
            return null;

        // The set is copied to a list so the provider can translate Contains into an SQL IN list.
        var счета = Счета.ToList();
        var движения = база.Движения.AsNoTracking();
        var подтвержденные = база.Операции.AsNoTracking()
            .Where(о => о.Дата >= с && о.Дата <= по && о.Подтверждена);
        // The join yields one row per movement, so the same operation may appear several times;
        // the hash set removes duplicates.
        var записи = подтвержденные.Join(движения, о => о.Ид, д => д.ОперацияИд, (о, д) => new { о, д })
            .Select(х => new { х.о.Ид, х.д.СчётИд });

        // In "except" mode an operation passes if any of its movements is on an unselected
        // account, so a transfer between a selected and an unselected account passes both modes.
        var попал = СчетаКроме
            ? записи.Where(д => !счета.Contains(д.СчётИд))
            : записи.Where(д => счета.Contains(д.СчётИд));
        return попал.Select(д => д.Ид).ToHashSet();
    }

    /// <summary>Отбор в строку (для ссылок); обратное — ИзСтроки. Пустой отбор — пустая строка.</summary>
    public string ВСтроку()
    {
        var части = new List<string>();
        if (Счета != null)
            части.Add((СчетаКроме ? "счета-кроме:" : "счета:") + string.Join(",", Счета.Select(и => и.ToString("N"))));
        if (Кто != null)
            части.Add((КтоКроме ? "кто-кроме:" : "кто:") + string.Join(",", Кто.Select(и => и.ToString("N"))));
        return string.Join(";", части);
    }

    public static ОтборОтчёта? ИзСтроки(string? строка)
    {
        if (string.IsNullOrWhiteSpace(строка))
            return null;

        HashSet<Guid>? счета = null;
        HashSet<Guid>? кто = null;
        var счетаКроме = false;
        var ктоКроме = false;
        foreach (var часть in строка.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var двоеточие = часть.IndexOf(':');
            if (двоеточие <= 0)
                continue;
            // Ids that fail to parse are dropped silently; if none remain, the whole part is
            // ignored.
            var иды = часть[(двоеточие + 1)..].Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(с => Guid.TryParse(с, out var и) ? и : (Guid?)null).OfType<Guid>().ToHashSet();
            if (иды.Count == 0)
                continue;
            // Unknown keys are skipped, and a later part with the same key overrides an earlier
            // one, including its "except" flag.
            switch (часть[..двоеточие])
            {
                case "счета":
                    счета = иды; счетаКроме = false; break;
                case "счета-кроме":
                    счета = иды; счетаКроме = true; break;
                case "кто":
                    кто = иды; ктоКроме = false; break;
                case "кто-кроме":
                    кто = иды; ктоКроме = true; break;
            }
        }
        // A string with no valid parts gives null, matching the empty string that ВСтроку writes
        // for an empty filter.
        return счета != null || кто != null ? new ОтборОтчёта(счета, кто, счетаКроме, ктоКроме) : null;
    }
}
