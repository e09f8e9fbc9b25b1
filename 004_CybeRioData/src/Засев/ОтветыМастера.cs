/*
 * Holds the first-run wizard's answers as init-only flags and turns the "yes" answers into seeding
 * blocks. Квартира, ТолькоКвартира and Глубина yield no block here; they only steer which sections
 * get switched on.
 */
namespace CybeRio.Data.Засев;

/// <summary>Ответы мастера первого запуска: какие блоки и разделы засеять.</summary>
public sealed class ОтветыМастера
{
    public bool Автомобиль { get; init; }

    public bool Дети { get; init; }

    public bool Животные { get; init; }

    public bool Дача { get; init; }

    public bool СвоёДело { get; init; }

    public bool Квартира { get; init; }

    public bool ТолькоКвартира { get; init; }

    public bool Глубина { get; init; }

    /// <summary>Блоки засева, выбранные ответом «да».</summary>
    public IEnumerable<Блок> Блоки()
    {
        if (Автомобиль)
        {
            yield return Блок.Автомобиль;
        }

        if (Дети)
        {
            yield return Блок.Дети;
        }

        if (Животные)
        {
            yield return Блок.Животные;
        }

        if (Дача)
        {
            yield return Блок.Дача;
        }

        if (СвоёДело)
        {
            yield return Блок.СвоёДело;
        }
    }

    /// <summary>
    /// Is "RUB" unless the initializer sets it.
    /// </summary>
    public string БазоваяВалюта { get; init; } = "RUB";

    /// <summary>Все блоки и квартира — полный набор.</summary>
    public static ОтветыМастера Всё { get; } = new()
    {
        Автомобиль = true,
        Дети = true,
        Животные = true,
        Дача = true,
        СвоёДело = true,
        Квартира = true,
    };
}
