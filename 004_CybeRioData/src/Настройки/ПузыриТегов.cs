using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Показ тегов операций пузырями. Флаг хранится в настройках под ключом <see cref="Ключ"/>;
/// ключа нет — показ включён.
/// </summary>
public static class ПузыриТегов
{
    public const string Ключ = "интерфейс.пузыри-тегов";

    /// <summary>Включены ли: ключа нет или значение не «0» — да.</summary>
    public static bool Включены(КонтекстБазы база)
        => база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение is not "0";

    /// <summary>Запись флага: да — пустое значение (новая запись не заводится), нет — «0».</summary>
    public static void Записать(КонтекстБазы база, bool включены)
    {
        var значение = включены ? string.Empty : "0";
        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (настройка is null)
        {
            // Enabling without an existing record adds nothing, since a missing key already means
            // enabled.
            if (значение.Length > 0)
                база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        }
        else настройка.Значение = значение;
        база.SaveChanges();
    }
}
