/*
 * Stores on/off flags for sections and for the feed icon setting in the database settings table,
 * one record per key. Квартира, Сроки, Семья and ЗначкиВЛенте each hand their own key to
 * ПризнакБазы, which does all reads and writes. Семья also maps a care role to its tab name, and
 * ЗначкиВЛенте works out which icon each article shows in the feed.
 */
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Признак базы «вкл/выкл» в таблице настроек: только "1" — включено, как у <see cref="Гараж"/>.</summary>
internal static class ПризнакБазы
{
    /// <summary>
    /// Only the exact value "1" counts as on, so a missing record or any other text reads as off.
    /// </summary>
    public static bool Включено(КонтекстБазы база, string ключ)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, string ключ, bool включено)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        var значение = включено ? "1" : "0";
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
        // Saves at once, so each call commits its own change.
        база.SaveChanges();
    }
}

/// <summary>Включён ли в базе раздел «Квартира».</summary>
public static class Квартира
{
    public const string Ключ = "база.квартира";
    public static bool Включено(КонтекстБазы база) => ПризнакБазы.Включено(база, Ключ);
    public static void Записать(КонтекстБазы база, bool включено) => ПризнакБазы.Записать(база, Ключ, включено);
}

/// <summary>Включён ли в базе раздел «Сроки».</summary>
public static class Сроки
{
    public const string Ключ = "база.сроки";
    public static bool Включено(КонтекстБазы база) => ПризнакБазы.Включено(база, Ключ);
    public static void Записать(КонтекстБазы база, bool включено) => ПризнакБазы.Записать(база, Ключ, включено);
}

/// <summary>Включён ли в базе раздел «Семья».</summary>
public static class Семья
{
    public const string Ключ = "база.семья";
    public static bool Включено(КонтекстБазы база) => ПризнакБазы.Включено(база, Ключ);
    public static void Записать(КонтекстБазы база, bool включено) => ПризнакБазы.Записать(база, Ключ, включено);

    /// <summary>Вкладка раздела, в которую попадает роль заботы.</summary>
    public static string Вкладка(РольВСемье роль) => роль switch
    {
        РольВСемье.Родитель => "Родители",
        РольВСемье.Ученик => "Ученики",
        РольВСемье.Взнос => "Касса",
        _ => "Дети",
    };
}

/// <summary>Показывать ли в ленте значки статей у записей.</summary>
public static class ЗначкиВЛенте
{
    public const string Ключ = "интерфейс.лента.значки";
    public static bool Включены(КонтекстБазы база) => ПризнакБазы.Включено(база, Ключ);
    public static void Записать(КонтекстБазы база, bool включены) => ПризнакБазы.Записать(база, Ключ, включены);

    /// <summary>Значок каждой статьи: свой, а без своего — ближайшего родителя со значком.</summary>
    public static Dictionary<Guid, string> ЗначкиСтатей(IReadOnlyList<Статья> статьи)
    {
        // ToDictionary throws if two articles share an Ид.
        var поИд = статьи.ToDictionary(с => с.Ид);
        var значки = new Dictionary<Guid, string>();
        foreach (var статья in статьи)
        {
            var с = статья;
            // Walks up through parents until an article with an icon is found. The walk stops at a
            // parent missing from the list or after 64 steps, which also ends a cyclic chain. For
            // example, child B without an icon under A with icon "x" ends at A, so B gets "x".
            for (int i = 0; i < 64 && с is not null && string.IsNullOrEmpty(с.Значок); i++)
                с = с.РодительИд is { } р ? поИд.GetValueOrDefault(р) : null;
            // An article whose chain holds no icon gets no entry.
            if (с?.Значок is { Length: > 0 } значок) значки[статья.Ид] = значок;
        }
        return значки;
    }
}
