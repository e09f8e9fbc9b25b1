using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Эпохи — вехи жизни («вдвоём, съёмная», «малыш», «своя квартира»).
///
/// Ни одна трата, ни один источник, ни один платёж эпохе не принадлежат.
/// Эпоха задаётся только началом: первым числом месяца. Две эпохи с одного
/// месяца не начинаются.
/// </summary>
public sealed class СлужбаЭпох
{
    private readonly КонтекстБазы _база;

    public СлужбаЭпох(КонтекстБазы база)
    {
        _база = база;
    }

    /// <summary>Эпохи в порядке их начала.</summary>
    public List<Эпоха> Список() =>
        _база.Эпохи.AsNoTracking().OrderBy(э => э.Начало).ToList();

    /// <summary>
    /// Границы — месяцы: любая дата приводится к первому числу своего месяца.
    /// </summary>
    public static DateOnly Месяц(DateOnly дата) => new(дата.Year, дата.Month, 1);

    /// <summary>
    /// Завести эпоху. Начало приводится к месяцу, название обрезается; с месяца,
    /// с которого уже начинается другая эпоха, новая не начинается.
    /// </summary>
    public ИтогЗаписи Создать(DateOnly начало, string название)
    {
        // Snapping to the first of the month before the clash check makes 15.03 and 01.03 the same
        // start, so any two dates in one month clash.
        начало = Месяц(начало);
        название = (название ?? string.Empty).Trim();
        // No own id is passed, so any epoch already starting in this month blocks creation.
        var возражение = Проверить(свой: null, начало, название);
        if (возражение is not null) return ИтогЗаписи.Плохо(возражение);

        var эпоха = new Эпоха { Начало = начало, Название = название };
        _база.Эпохи.Add(эпоха);
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(эпоха.Ид);
    }

    public ИтогЗаписи Изменить(Guid ид, DateOnly начало, string название)
    {
        начало = Месяц(начало);
        название = (название ?? string.Empty).Trim();
        var эпоха = _база.Эпохи.FirstOrDefault(э => э.Ид == ид);
        // Existence is checked before validation, so a removed epoch is reported against the id
        // rather than the name or month.
        if (эпоха is null)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Такой эпохи нет — её, может быть, уже убрали."));
        // The own id is passed so the epoch does not clash with itself when only its name changes.
        var возражение = Проверить(ид, начало, название);
        if (возражение is not null) return ИтогЗаписи.Плохо(возражение);

        эпоха.Начало = начало;
        эпоха.Название = название;
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    public ИтогЗаписи Удалить(Guid ид)
    {
        var эпоха = _база.Эпохи.FirstOrDefault(э => э.Ид == ид);
        if (эпоха is null)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Такой эпохи нет — её, может быть, уже убрали."));
        _база.Эпохи.Remove(эпоха);
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    private Возражение? Проверить(Guid? свой, DateOnly начало, string название)
    {
        // Both limits apply to the trimmed name: a name of spaces only counts as empty, and
        // surrounding spaces do not count toward the 80.
        if (название.Length == 0)
            return new Возражение("название", "Назовите эпоху — так, как вы её помните: «Вдвоём, съёмная», «Малыш», «Своя квартира».");
        if (название.Length > 80)
            return new Возражение("название", "Короче: название эпохи — несколько слов, не больше восьмидесяти знаков.");

        var совпали = _база.Эпохи.AsNoTracking().FirstOrDefault(э => э.Ид != свой && э.Начало == начало);
        if (совпали is not null)
            return new Возражение("начало",
                $"С {начало:MM.yyyy} уже начинается эпоха «{совпали.Название}».");
        return null;
    }
}
