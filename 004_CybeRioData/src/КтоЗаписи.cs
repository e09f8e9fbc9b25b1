using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Кто записал операцию. Каждая запись помечена участником семьи: тем, на чей счёт она записана;
/// для операции вне счёта — тем, кто её принёс. Подсказывает начальное значение в диалоге записи.
/// </summary>
public static class КтоЗаписи
{
    /// <summary>
    /// Участник для операции с указанным счётом: владелец счёта, если он известен; иначе указанный
    /// участник, если он есть и не в архиве; иначе участник по умолчанию.
    /// </summary>
    public static Guid? Подобрать(
        КонтекстБазы база,
        Guid? счётИд,
        Guid? прислал = null)
    {
        // The account owner takes precedence, so a known owner wins even when a sender is given.
        if (счётИд is { } счёт && ЧейСчёт.Чей(база, счёт) is { } чей)
            return чей;

        // An unknown or archived sender id is ignored and falls through to the default member.
        if (прислал is { } указан && база.Участники.AsNoTracking()
            .Any(у => у.Ид == указан && !у.Архивный))
            return указан;

        // This gives null when no non-archived member is marked as default.
        return ПоУмолчанию(база);
    }

    /// <summary>
    /// Участник по умолчанию: отмеченный так и не архивный. Пусто, если такого нет.
    /// </summary>
    public static Guid? ПоУмолчанию(КонтекстБазы база) =>
        база.Участники.AsNoTracking()
            .Where(у => у.ПоУмолчанию && !у.Архивный)
            .Select(у => (Guid?)у.Ид)
            .FirstOrDefault();

    /// <summary>
    /// Участник по имени, например по имени отправителя перевода из выписки. Архивные не учитываются.
    /// Сначала совпадение без различения регистра; затем похожее имя (<see cref="СходствоНазваний.Похожи"/>),
    /// если оно единственное; иначе пусто вместо догадки.
    /// </summary>
    public static Guid? ПоИмени(КонтекстБазы база, string имя)
    {
        // Null, empty and whitespace-only names all give null.
        var чистое = (имя ?? string.Empty).Trim();
        if (чистое.Length == 0)
            return null;

        var участники = база.Участники.AsNoTracking().Where(у => !у.Архивный)
            .Select(у => new { у.Ид, у.Название })
            .ToList();
        // An exact case-insensitive match is taken before any fuzzy comparison is tried.
        if (участники.FirstOrDefault(у => string.Equals(у.Название, чистое, StringComparison.OrdinalIgnoreCase)) is { } точное)
            return точное.Ид;
        var похожие = участники.Where(у => СходствоНазваний.Похожи(у.Название, чистое)).ToList();
        // Two or more similar names count as ambiguous and give null rather than a pick.
        return похожие.Count == 1 ? похожие[0].Ид : null;
    }
}
