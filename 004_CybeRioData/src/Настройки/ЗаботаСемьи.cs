using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// О ком заботятся в разделе «Семья»: каждая отмеченная роль — своя вкладка. Своя настройка поверх
/// включения (<see cref="Семья"/>). Значение — роли целыми числами через запятую; без записи — одни дети.
/// </summary>
public static class ЗаботаСемьи
{
    public const string Ключ = "база.семья.забота";

    /// <summary>Роли, которые можно отметить, в порядке вкладок.</summary>
    public static IReadOnlyList<РольВСемье> Возможные { get; } =
        [РольВСемье.Ребёнок, РольВСемье.Родитель, РольВСемье.Ученик, РольВСемье.Взнос];

    /// <summary>Отмеченные роли в порядке <see cref="Возможные"/>; непонятные и повторы отброшены.</summary>
    public static List<РольВСемье> Включены(КонтекстБазы база)
    {
        var значение = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        if (значение is null) return [РольВСемье.Ребёнок];
        var роли = значение.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(с => int.TryParse(с, out int р) ? (РольВСемье?)р : null).ToHashSet();
        return Возможные.Where(р => роли.Contains(р)).ToList();
    }

    /// <summary>Записывает отмеченные роли.</summary>
    public static void Записать(КонтекстБазы база, IEnumerable<РольВСемье> роли)
    {
        var значение = string.Join(",", роли.Distinct().Select(р => ((int)р).ToString()));
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }

    /// <summary>Подпись галки роли.</summary>
    public static string Галка(РольВСемье роль) => роль switch
    {
        РольВСемье.Родитель => "Родители — уход, лекарства, сиделка",
        РольВСемье.Ученик => "Ученики — репетитор, няня, тренер",
        РольВСемье.Взнос => "Касса класса — родительский комитет",
        _ => "Дети — занятия, сроки, карманные",
    };
}
