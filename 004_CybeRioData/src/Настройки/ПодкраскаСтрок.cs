/*
 * Keeps a per-database flag for tinting register rows and resolves colours over trees of accounts,
 * articles and projects. The flag is stored as "1"; switching it off blanks an existing row, and
 * no row is created just to hold an empty value. All three colour lookups share one generic walk
 * that climbs parent links until it finds a node with a valid hex colour.
 */
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Подкраска строк реестра цветом счёта или статьи — галка человека, и цвета узлов
/// деревьев счетов, статей и проектов для неё.
/// </summary>
public static class ПодкраскаСтрок
{
    public const string Ключ = "интерфейс.подкраска-строк";

    /// <summary>Подкрашивают строки реестра цветом счёта или статьи?</summary>
    public static bool Включена(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool включена)
    {
        string значение = включена ? "1" : string.Empty;
        Настройка? настройка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (настройка == null)
        {
            if (значение.Length > 0)
            {
                база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
            }
        }
        else
        {
            настройка.Значение = значение;
        }
        база.SaveChanges();
    }

    /// <summary>Цвет каждого счёта: свой, если задали, иначе ближайшего предка, у которого он есть.</summary>
    public static Dictionary<Guid, string> ЦветаСчетов(IEnumerable<Счёт> счета) =>
        ЦветаДерева(счета, с => с.Ид, с => с.РодительИд, с => с.Цвет);

    public static Dictionary<Guid, string> ЦветаСтатей(IEnumerable<Статья> статьи) =>
        ЦветаДерева(статьи, с => с.Ид, с => с.РодительИд, с => с.Цвет);

    public static Dictionary<Guid, string> ЦветаПроектов(IEnumerable<Проект> проекты) =>
        ЦветаДерева(проекты, п => п.Ид, п => п.РодительИд, п => п.Цвет);

    public static Dictionary<Guid, string> ЦветаДерева<T>(
        IEnumerable<T> узлы, Func<T, Guid> ид, Func<T, Guid?> родитель, Func<T, string?> цвет)
    {
        Dictionary<Guid, T> по_ид = узлы.ToDictionary(ид);
        Dictionary<Guid, string> цвета = [];
        foreach ((Guid код, T узел) in по_ид)
        {
            T? тек = узел;
            // Capped at 64 steps, so a parent cycle or a very deep chain cannot loop forever. A
            // node with no coloured ancestor within reach gets no entry.
            for (int шаг = 0; тек != null && шаг < 64; шаг++)
            {
                if (цвет(тек)?.Trim() is { } значение && ПохожНаЦвет(значение))
                {
                    цвета[код] = значение;
                    break;
                }
                Guid? родит = родитель(тек);
                тек = родит is { } р && по_ид.TryGetValue(р, out T? п) ? п : default;
            }
        }
        return цвета;
    }

    /// <summary>
    /// Accepts only '#' followed by 6 or 8 hex digits, e.g. #A1B2C3 or #80A1B2C3. A value like
    /// "red" fails, and the walk moves on to the parent.
    /// </summary>
    private static bool ПохожНаЦвет(string код) =>
        код.Length is 7 or 9 && код[0] == '#'
            && код.Skip(1).All(Uri.IsHexDigit);
}
