using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Вид карточки операции: режим состава и какие блоки разбиения показывать
/// (количество и мера, цена, скидка, сумма из частей). Хранится в настройках базы.
/// </summary>
public static class ВидКарточки
{
    public const string Ключ = "интерфейс.карточка.вид";

    public static НастройкиКарточки Прочитать(КонтекстБазы база)
    {
        var записанное = база.Настройки.AsNoTracking()
            .FirstOrDefault(х => х.Ключ == Ключ)?.Значение;
        return Разобрать(записанное);
    }

    /// <summary>
    /// Состав строкой: пары ключ=значение через «;», ключи «режим»
    /// (столбик/панель, иначе авто), «количество», «цена», «скидка»,
    /// «суммаизчастей» со значением «1» — включено. Ключи, которых в строке
    /// нет, остаются по умолчанию.
    /// </summary>
    public static НастройкиКарточки Разобрать(string? значение)
    {
        var н = new НастройкиКарточки();
        // A null or empty string yields all defaults.
        foreach (var часть in (значение ?? string.Empty).Split(';', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
        {
            // The split is at the first "=" only. Parts without "=" are skipped, unknown keys are
            // ignored, and a repeated key overrides its earlier value.
            var р = часть.Split('=', 2);
            if (р.Length != 2) continue;
            var ключ = р[0].Trim();
            var значениеЧасти = р[1].Trim();
            switch (ключ)
            {
                case "режим":
                    // Any unrecognised mode falls back to Авто instead of failing.
                    н = н with
                    {
                        Режим = значениеЧасти switch
                        {
                            "столбик" => РежимСостава.Столбик,
                            "панель" => РежимСостава.Панель,
                            _ => РежимСостава.Авто,
                        }
                    };
                    break;
                // Any value other than "1" means off. So "количество=да" turns quantity off even
                // though it is on by default.
                case "количество": н = н with { КоличествоИМера = значениеЧасти == "1" }; break;
                case "цена": н = н with { Цена = значениеЧасти == "1" }; break;
                case "скидка": н = н with { Скидка = значениеЧасти == "1" }; break;
                case "суммаизчастей": н = н with { СуммаИзЧастей = значениеЧасти == "1" }; break;
            }
        }
        return н;
    }

    /// <summary>
    /// В строку идёт только то, что отличается от значений по умолчанию.
    /// </summary>
    public static string Собрать(НастройкиКарточки н)
    {
        // Only non-default values are written, so the defaults give an empty string and parsing
        // the result returns an equal record. For example, Столбик with discount gives
        // "режим=столбик;скидка=1".
        var части = new List<string>();
        if (н.Режим != РежимСостава.Авто)
            части.Add("режим=" + (н.Режим == РежимСостава.Столбик ? "столбик" : "панель"));
        if (!н.КоличествоИМера) части.Add("количество=0");
        if (!н.Цена) части.Add("цена=0");
        if (н.Скидка) части.Add("скидка=1");
        if (н.СуммаИзЧастей) части.Add("суммаизчастей=1");
        return string.Join(";", части);
    }

    public static void Записать(КонтекстБазы база, НастройкиКарточки н)
    {
        var значение = Собрать(н);
        var запись = база.Настройки.FirstOrDefault(х => х.Ключ == Ключ);
        // An empty string means all defaults, so the row is removed instead of storing an empty
        // value.
        if (значение.Length == 0)
        {
            if (запись is not null) база.Настройки.Remove(запись);
        }
        else if (запись is null)
            база.Настройки.Add(new CybeRio.Core.Сущности.Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }

    /// <summary>
    /// Состав панелью или столбиком: столбик выбран — столбиком, панель —
    /// панелью, а авто — панелью от <see cref="ПорогПанели"/> частей.
    /// </summary>
    public static bool Панелью(РежимСостава режим, int частей)
        => режим switch
        {
            РежимСостава.Столбик => false,
            РежимСостава.Панель => true,
            _ => частей >= ПорогПанели,
        };

    /// <summary>
    /// Число частей, с которого авто-состав показывается панелью.
    /// </summary>
    public const int ПорогПанели = 4;
}

/// <summary>
/// Вид карточки операции: режим состава и включённые блоки разбиения.
/// </summary>
public sealed record НастройкиКарточки(
    РежимСостава Режим = РежимСостава.Авто,
    bool КоличествоИМера = true,
    bool Цена = true,
    bool Скидка = false,
    bool СуммаИзЧастей = false);
