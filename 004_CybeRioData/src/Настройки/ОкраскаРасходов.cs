using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Суммы расхода красятся красным, а знак минус выключается, раз красный
/// цвет уже сообщает о вычитании. Настройка общая с настольным приложением.
public static class ОкраскаРасходов
{
    public const string Ключ = "интерфейс.лента.окраскаРасходов";

    /// <summary>
    /// Only the exact value "да" enables colouring. Without a row, expenses keep their minus sign
    /// and default colour.
    /// </summary>
    public static bool Включена(КонтекстБазы база) =>
        база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "да";

    public static void Записать(КонтекстБазы база, bool включена)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // Turning this off deletes the row, so reading falls back to off.
        if (включена)
        {
            if (запись == null)
                база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = "да" });
            else
                запись.Значение = "да";
        }
        else if (запись != null)
            база.Настройки.Remove(запись);
        база.SaveChanges();
    }
}
