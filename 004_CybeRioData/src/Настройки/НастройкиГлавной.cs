using System.Globalization;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Признак базы «да/нет» под своим ключом: запись «1» или «0».</summary>
public static class НастройкиПанели
{
    public static void Записать(КонтекстБазы база, string ключ, bool значение)
        => ЗаписатьТекст(база, ключ, значение ? "1" : "0");

    internal static void ЗаписатьТекст(КонтекстБазы база, string ключ, string значение)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}

/// <summary>Свёрнута ли панель отборов слева от ленты.</summary>
public static class СостояниеПанели
{
    public const string Ключ = "интерфейс.панель.свёрнута";

    public static void Записать(КонтекстБазы база, bool свёрнута) => НастройкиПанели.Записать(база, Ключ, свёрнута);
}

/// <summary>Компактные строки ленты.</summary>
public static class КомпактнаяЛента
{
    public const string Ключ = "интерфейс.лента.компактно";

    public static void Записать(КонтекстБазы база, bool компактно) => НастройкиПанели.Записать(база, Ключ, компактно);
}

/// <summary>Масштаб интерфейса: доля обычного размера, по ступенькам.</summary>
public static class МасштабИнтерфейса
{
    public const string Ключ = "интерфейс.масштаб";

    /// <summary>Ступеньки масштаба по возрастанию.</summary>
    public static IReadOnlyList<double> Ступени { get; } = [0.8, 0.9, 1.0, 1.1, 1.25, 1.5];

    public static void Записать(КонтекстБазы база, double масштаб)
        => НастройкиПанели.ЗаписатьТекст(база, Ключ, масштаб.ToString(CultureInfo.InvariantCulture));

    /// <summary>Масштаб в процентах: «110 %».</summary>
    public static string Подписью(double масштаб) => Math.Round(масштаб * 100) + " %";

    /// <summary>Ближайшая ступенька выше (направление &gt; 0) или ниже; за крайними — крайняя.</summary>
    public static double Соседний(double масштаб, int направление) => направление > 0
        ? Ступени.FirstOrDefault(с => с > масштаб + 0.001, Ступени[^1])
        : Ступени.LastOrDefault(с => с < масштаб - 0.001, Ступени[0]);
}
