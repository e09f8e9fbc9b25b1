using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Какие занятия вкладки питомцев отмечены. Своя настройка поверх включения
/// (<see cref="Питомцы"/>). Значение — роли целыми числами через запятую.
/// </summary>
public static class ЗанятияПитомцев
{
    public const string Ключ = "база.питомцы.занятия";

    /// <summary>
    /// Занятия, которые можно отметить. Добавится ещё одна роль — сюда и в
    /// <see cref="Вкладка"/>/<see cref="Галка"/>.
    /// </summary>
    public static IReadOnlyList<РольПитомца> Возможные { get; } =
        [РольПитомца.Приют, РольПитомца.Питомник, РольПитомца.Дрессура, РольПитомца.Подворье];

    /// <summary>
    /// Bad entries are skipped rather than rejected. Non-numbers, numbers of roles not listed in
    /// Возможные and duplicates all drop out, so "1, x,1,99" gives at most one role.
    /// </summary>
    public static HashSet<РольПитомца> Включены(КонтекстБазы база) =>
        (база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение ?? string.Empty).Split(
           ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(с => int.TryParse(с, out int р) ? (РольПитомца?)р : null)
            .Where(р => р.HasValue && Возможные.Contains(р.Value)).Select(р => р!.Value).ToHashSet();

    /// <summary>Записывает отмеченные занятия.</summary>
    public static void Записать(КонтекстБазы база, IEnumerable<РольПитомца> роли)
    {
        var значение = string.Join(",", роли.Distinct().Select(р => ((int)р).ToString()));
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }

    /// <summary>Вкладка, в которую занятие попадает.</summary>
    public static string Вкладка(РольПитомца роль) => роль switch
    {
        РольПитомца.Приют => "Подопечные",
        РольПитомца.Питомник or РольПитомца.Гнездо => "Помёты",
        РольПитомца.Дрессура => "Ученики",
        РольПитомца.Подворье => "Подворье",
        _ => "Мои питомцы",
    };

    /// <summary>Подпись галки занятия.</summary>
    public static string Галка(РольПитомца роль) => роль switch
    {
        РольПитомца.Приют => "Помогаю бездомным — приют, передержка, кураторство",
        РольПитомца.Питомник => "Развожу — питомник, помёты",
        РольПитомца.Дрессура => "Работаю с чужими животными за плату — кинолог, грумер, передержка",
        РольПитомца.Подворье => "Подворье — куры, козы, пчёлы",
        _ => "Держу питомцев",
    };
}
