/*
 * Reads and writes which feed columns are visible, stored as one settings row that holds a
 * comma-separated token list. A bare name hides a column that is shown by default, and a "+" name
 * shows one that is hidden by default. The defaults for Кто and Кому depend on whether any
 * operation has a participant or a contact. Записать works out those same defaults and writes only
 * the deviations, so both methods must use identical token spellings.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Какие столбцы видны в ленте. Выбор запоминается в базе, общей с
/// настольным приложением.
public sealed record ВидимостьСтолбцов(
    bool Где = true, bool Счёт = true, bool Примечание = true,
    bool Время = false, bool Кто = false, bool Проект = false, bool Кому = false);

public static class СтолбцыЛенты
{
    public const string Ключ = "интерфейс.лента.скрытыеСтолбцы";

    public static ВидимостьСтолбцов Прочитать(КонтекстБазы база)
    {
        // If the row is missing or its value is null, the set is empty and every default applies.
        // Entries are trimmed and empty ones are dropped, so "где, ,+время" becomes {где, +время}.
        var скрытые = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение?.Split(',',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet() ?? [];
        // For Кто, "+кто" forces the column on and "кто" forces it off. With neither token, the
        // column shows only if some operation has a participant, so with no participants and no
        // token it is false. Кому follows the same rule with contacts.
        return new ВидимостьСтолбцов(
            !скрытые.Contains("где"),
            !скрытые.Contains("счёт"),
            !скрытые.Contains("примечание"),
            скрытые.Contains("+время"),
            скрытые.Contains("+кто") || (!скрытые.Contains("кто")
                && база.Операции.AsNoTracking().Any(о => о.УчастникИд != null)),
            скрытые.Contains("+проект"),
            скрытые.Contains("+кому") || (!скрытые.Contains("кому")
                && база.Операции.AsNoTracking().Any(о => о.КонтактИд != null)));
    }

    public static void Записать(КонтекстБазы база, ВидимостьСтолбцов видимость)
    {
        var скрытые = new List<string>();
        if (!видимость.Где) скрытые.Add("где");
        if (!видимость.Счёт) скрытые.Add("счёт");
        if (!видимость.Примечание) скрытые.Add("примечание");
        // По умолчанию скрыты Время и Проект, Кто и Кому на виду, если они
        // есть в операциях; каждое отклонение пишется своим токеном.
        if (видимость.Время) скрытые.Add("+время");
        if (видимость.Проект) скрытые.Add("+проект");
        var естьУчастник = база.Операции.AsNoTracking().Any(о => о.УчастникИд != null);
        // If Кто is true and no operation has a participant, "+кто" is written. If Кто is false
        // and participants exist, "кто" is written. When the value matches the default, nothing is
        // written.
        if (видимость.Кто != естьУчастник) скрытые.Add(видимость.Кто ? "+кто" : "кто");
        var естьКонтакт = база.Операции.AsNoTracking().Any(о => о.КонтактИд != null);
        if (видимость.Кому != естьКонтакт) скрытые.Add(видимость.Кому ? "+кому" : "кому");
        var значение = string.Join(",", скрытые);
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // An empty value means every column is at its default. The row is removed, or nothing is
        // saved if no row exists.
        if (значение.Length == 0)
        {
            if (запись == null) return;
            база.Настройки.Remove(запись);
        }
        else if (запись == null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
