using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Память статей импорта, прочитанная один раз на файл: по ключам строки выписки
/// (начисление, торговая точка или описание, МСС, категория банка — в этом порядке) — статья.
/// </summary>
public sealed class ПамятьПодбора(КонтекстБазы база)
{
    private readonly Dictionary<string, (Guid СтатьяИд, DateTime Когда)> _память = база.ПамятьИмпорта.AsNoTracking()
        .Select(п => new { п.Ключ, п.СтатьяИд, п.РевизияUtc }).AsEnumerable()
        .GroupBy(п => п.Ключ).ToDictionary(г => г.Key, г => г.Select(п => (п.СтатьяИд, п.РевизияUtc)).MaxBy(п => п.РевизияUtc));

    /// <summary>Запомненная статья по первому знакомому ключу строки и когда её запомнили; null — не помнится.</summary>
    public (Guid, DateTime)? ПамятьСтатьи(ОперацияВыписки оп)
    {
        foreach (var ключ in СлужбаИмпортаВыписок.Ключи(оп))
            if (_память.TryGetValue(ключ, out var запись))
                return (запись.СтатьяИд, запись.Когда);
        return null;
    }

    public Guid? ВспомнитьСтатью(ОперацияВыписки оп) => ПамятьСтатьи(оп)?.Item1;
}
