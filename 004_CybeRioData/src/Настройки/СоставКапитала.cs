using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Что входит в капитал на Главной: деньги, вложения, имущество, товар, долги. Признак базы;
/// пока записи нет, входит всё.
/// </summary>
public static class СоставКапитала
{
    public const string Ключ = "главная.капитал.состав";

    /// <summary>Включённые части капитала.</summary>
    public readonly record struct Части(bool Деньги, bool Вложения, bool Имущество, bool Товар, bool Долги)
    {
        public static Части Все { get; } = new(true, true, true, true, true);

        public bool ВсёВключено => Деньги && Вложения && Имущество && Товар && Долги;

        public bool ТолькоДеньги => Деньги && !Вложения && !Имущество && !Товар && !Долги;

        /// <summary>Входит ли в капитал счёт этого вида.</summary>
        public bool Включён(ВидСчёта вид) => вид switch
        {
            ВидСчёта.Деньги => Деньги,
            ВидСчёта.Вложение => Вложения,
            ВидСчёта.Имущество => Имущество,
            _ => Долги,
        };
    }

    /// <summary>Записанный состав; без записи или с негодной записью — всё включено.</summary>
    public static Части Прочитать(КонтекстБазы база)
    {
        var з = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        return з is { Length: 5 } && з.All(с => с is '0' or '1')
            ? new(з[0] == '1', з[1] == '1', з[2] == '1', з[3] == '1', з[4] == '1')
            : Части.Все;
    }

    public static void Записать(КонтекстБазы база, Части части)
    {
        var значение = string.Concat(new[] { части.Деньги, части.Вложения, части.Имущество, части.Товар, части.Долги }
            .Select(в => в ? '1' : '0'));
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
