using System.Text.Encodings.Web;
using System.Text.Json;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Чтение и запись настройки «интерфейс.реестр.счёт» — счёта, выбранного
/// в отборе реестра. Хранится в базе, поэтому выбор сохраняется между сессиями.</summary>
public static class ОтборСчётаРеестра
{
    /// <summary>Имя ключа.</summary>
    public const string Ключ = "интерфейс.реестр.счёт";

    /// <summary>Читает выбранный счёт; null, если не выбран или счёт уже
    /// отсутствует либо в архиве.</summary>
    public static Guid? Прочитать(КонтекстБазы база)
    {
        // The check here is looser than for the expense account: it only needs the account to
        // exist and not be archived, so groups and income accounts pass.
        if (!Guid.TryParse(база.Настройки.AsNoTracking()
                .FirstOrDefault(н => н.Ключ == Ключ)?.Значение, out var ид)
            || !база.Счета.Any(с => с.Ид == ид && !с.Архивный))
        {
            return null;
        }

        return ид;
    }

    /// <summary>Сохраняет выбор; null удаляет настройку, а не оставляет пустую запись.
    /// Если значение не изменилось, база не сохраняется.</summary>
    public static void Записать(КонтекстБазы база, Guid? счётИд)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (счётИд == null)
        {
            if (запись == null)
            {
                return;
            }

            база.Настройки.Remove(запись);
        }
        else
        {
            var текст = счётИд.Value.ToString();
            // When запись is null, this comparison is null against text and is false. Comparing
            // the text avoids a save when the value is unchanged.
            if (запись?.Значение == текст)
            {
                return;
            }

            if (запись == null)
            {
                // The value is stored in the same text form that is compared above.
                база.Настройки.Add(new CybeRio.Core.Сущности.Настройка { Ключ = Ключ, Значение = текст });
            }
            else
            {
                запись.Значение = текст;
            }
        }

        база.SaveChanges();
    }
}
