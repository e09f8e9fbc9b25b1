using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// Статья по умолчанию для удержания платформы при выплате.
public static class СтатьяКомиссии
{
    public const string Ключ = "перевод.статьяКомиссии";

    /// Только сохранённая в настройке; автоподбора по умолчанию нет.
    public static Guid? Прочитать(КонтекстБазы база)
    {
        var значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        // Только действующая статья расхода: архивную задавать нельзя;
        // иначе настройка пропускается.
        if (!Guid.TryParse(значение, out var ид) ||
            !база.Статьи.Any(с => с.Ид == ид && !с.Архивная && с.Тип == ТипСтатьи.Расход))
            return null;
        return ид;
    }

    public static void Записать(КонтекстБазы база, Guid статьяИд)
    {
        var значение = статьяИд.ToString();
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // The row is created on the first write and updated after that. An identical value is not
        // saved again.
        if (запись?.Значение == значение) return;
        if (запись == null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
