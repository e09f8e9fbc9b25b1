using System.Text.Encodings.Web;
using System.Text.Json;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Отметка сверки: ид документа и сумма.</summary>
public sealed record ОтметкаСверки(Guid И, long С);

/// <summary>
/// Отметки сверки счёта. Хранятся в настройках базы в виде JSON под
/// ключом «сверка.отметки.{ид счёта}», у каждого счёта — свои.
/// </summary>
public static class ОтметкиСверки
{
    /// <summary>Приставка ключа; за ней следует ид счёта.</summary>
    public const string Приставка = "сверка.отметки.";

    /// <summary>Ключ отметок данного счёта.</summary>
    public static string Ключ(Guid счётИд) => Приставка + счётИд.ToString("D");

    /// <summary>Отметки счёта; пустой список, если записи нет или JSON испорчен.</summary>
    public static List<ОтметкаСверки> Прочитать(КонтекстБазы база, Guid счётИд)
    {
        // "D" is the hyphenated 36-character form, so every account gets exactly one key.
        var ключ = Ключ(счётИд);
        var текст = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == ключ)?.Значение;
        // A blank value counts the same as a missing record.
        if (string.IsNullOrWhiteSpace(текст))
        {
            return [];
        }

        try
        {
            // A literal JSON null deserializes to null and becomes an empty list. Only
            // JsonException is caught; any other error reaches the caller.
            return JsonSerializer.Deserialize<List<ОтметкаСверки>>(текст) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>Записывает отметки счёта; пустой набор удаляет запись, чтобы БД не
    /// пухла от завершённых расчётов.</summary>
    public static void Записать(КонтекстБазы база, Guid счётИд, IEnumerable<ОтметкаСверки> отметки)
    {
        var ключ = Ключ(счётИд);
        // The input is enumerated once, so the count and the serialized data come from the same
        // items.
        var список = отметки.ToList();
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // A missing record reads back as an empty list, so deleting it gives the same result as
        // storing "[]".
        if (список.Count == 0)
        {
            if (запись != null)
            {
                база.Настройки.Remove(запись);
            }
        }
        else if (запись == null)
        {
            база.Настройки.Add(new CybeRio.Core.Сущности.Настройка
            {
                Ключ = ключ,
                Значение = JsonSerializer.Serialize(список),
            });
        }
        else
        {
            запись.Значение = JsonSerializer.Serialize(список);
        }

        // This also runs when nothing changed. With no pending changes it writes nothing.
        база.SaveChanges();
    }

    /// <summary>Стирает отметки счёта.</summary>
    public static void Стереть(КонтекстБазы база, Guid счётИд) => Записать(база, счётИд, []);
}
