using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Счёт, выбранный в ленте для новой записи: только действующий, не группа
/// и не долг.
public static class СчётВвода
{
    public const string Ключ = "ввод.счёт";

    public static Guid? Прочитать(КонтекстБазы база)
    {
        var значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        // A saved account is dropped, returning null, if it is now archived, a group, or a
        // debt account.
        if (!Guid.TryParse(значение, out var ид) ||
            !база.Счета.Any(с => с.Ид == ид && !с.Архивный && !с.ЭтоГруппа
                && с.Вид != ВидСчёта.Долг))
            return null;
        return ид;
    }

    public static void Записать(КонтекстБазы база, Guid счётИд)
    {
        // Долговой счёт не запоминается.
        var этоДолг = база.Счета.Any(с => с.Ид == счётИд
            && с.Вид == ВидСчёта.Долг);
        if (этоДолг) return;
        var значение = счётИд.ToString();
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись?.Значение == значение) return;
        if (запись == null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
