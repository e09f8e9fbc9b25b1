using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>Свёрнутые ветки деревьев: счета, статьи, проекты, контакты, внешние места, участники.</summary>
public static class СвёрнутыеВетки
{
    /// <summary>Свёрнутые счета в боковой панели выписки.</summary>
    public const string КлючСчетов = "интерфейс.панель.свёрнутые.счета";
    /// <summary>Свёрнутые статьи в боковой панели выписки.</summary>
    public const string КлючСтатей = "интерфейс.панель.свёрнутые.статьи";
    /// <summary>Свёрнутые проекты в боковой панели выписки.</summary>
    public const string КлючПроектов = "интерфейс.панель.свёрнутые.проекты";

    /// <summary>Свёрнутые счета в разделе.</summary>
    public const string КлючРазделаСчетов = "интерфейс.раздел.свёрнутые.счета";
    /// <summary>Свёрнутые статьи в разделе.</summary>
    public const string КлючРазделаСтатей = "интерфейс.раздел.свёрнутые.статьи";
    /// <summary>Свёрнутые проекты в разделе.</summary>
    public const string КлючРазделаПроектов = "интерфейс.раздел.свёрнутые.проекты";
    /// <summary>Свёрнутые контакты в разделе.</summary>
    public const string КлючРазделаКонтактов = "интерфейс.раздел.свёрнутые.контакты";
    /// <summary>Свёрнутые внешние места в разделе.</summary>
    public const string КлючРазделаМест = "интерфейс.раздел.свёрнутые.места";
    /// <summary>Свёрнутые участники в разделе.</summary>
    public const string КлючРазделаУчастников = "интерфейс.раздел.свёрнутые.участники";

    /// <summary>Свёрнутые ветки боковой панели и раздела вместе.</summary>
    public static System.Collections.Generic.HashSet<Guid> ПрочитатьОбе(КонтекстБазы база, string ключПанели, string ключРаздела)
    {
        // The result is a fresh set, so extending it does not touch anything stored.
        var свёрнутые = Прочитать(база, ключПанели);
        свёрнутые.UnionWith(Прочитать(база, ключРаздела));
        return свёрнутые;
    }

    /// <summary>
    /// A missing row gives an empty set. Entries that are not GUIDs are skipped, and duplicates
    /// collapse.
    /// </summary>
    public static System.Collections.Generic.HashSet<Guid> Прочитать(КонтекстБазы база, string ключ)
    {
        var значение = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение ?? string.Empty;
        var куст = new System.Collections.Generic.HashSet<Guid>();
        foreach (var часть in значение.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Guid.TryParse(часть, out var id)) куст.Add(id);
        }
        return куст;
    }

    /// <summary>
    /// Ids are written in "N" form, 32 hex digits without hyphens, which Guid.TryParse reads back.
    /// </summary>
    public static void Записать(КонтекстБазы база, string ключ, System.Collections.Generic.IReadOnlyCollection<Guid> ветви)
    {
        var строка = string.Join(",", ветви.Select(в => в.ToString("N")));
        var найденная = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // An empty set deletes the row instead of storing an empty string. With no row there is
        // nothing to save.
        if (строка.Length == 0)
        {
            if (найденная is null) return;
            база.Настройки.Remove(найденная);
        }
        else if (найденная is null) база.Настройки.Add(new Настройка { Ключ = ключ, Значение = строка });
        else найденная.Значение = строка;
        база.SaveChanges();
    }
}
