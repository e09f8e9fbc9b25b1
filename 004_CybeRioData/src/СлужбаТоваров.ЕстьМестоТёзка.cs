#nullable enable
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Вещи в доме, их количество и места, где они лежат. Движения — «Купила» (пополнить место),
/// «Переложила» (из одного места в другое) и «Истратила» (списать с места).
/// </summary>
public sealed partial class СлужбаТоваров
{
    /// <summary>Есть ли уже место с таким названием (без учёта регистра), не считая указанного; «У себя» занято всегда.</summary>
    private bool ЕстьМестоТёзка(string название, Guid? кроме)
    {
        // The reserved name is always taken, even when кроме is given.
        if (string.Equals(название, УСебя, StringComparison.OrdinalIgnoreCase))
            return true;
        // The comparison runs in memory after AsEnumerable, so OrdinalIgnoreCase applies whatever
        // the database collation is. Only id and name are loaded.
        return dbContext.МестаТовара.AsNoTracking()
            .Select(м => new IdNamePair<Guid, string>(м.Ид, м.Название))
            .AsEnumerable()
            .Any(м => (кроме == null || м.Ид != кроме.Value) &&
                string.Equals(м.Название, название, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Убирает место в архив или возвращает обратно.</summary>
    public ИтогЗаписи АрхивироватьМесто(Guid ид, bool архив = true)
    {
        var м = dbContext.МестаТовара.FirstOrDefault(м => м.Ид == ид);
        if (м == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Место не найдено."));
        // Records on the place are not checked, so archiving is always allowed.
        м.Архивное = архив;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Убирает место навсегда — но только то, по которому записей нет: ни строк разбиения, ни движений. Иначе его
    /// можно лишь убрать в архив.
    /// </summary>
    public ИтогЗаписи УдалитьМесто(Guid ид)
    {
        var м = dbContext.МестаТовара.FirstOrDefault(м => м.Ид == ид);
        if (м == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Место не найдено."));
        // A place is referenced if it is either end of any movement or is in any split row.
        if (dbContext.Разбиения.Any(р => р.МестоИд == ид) ||
            dbContext.ДвиженияТовара.Any(д => д.МестоИзИд == ид || д.МестоВИд == ид))
            return ИтогЗаписи.Плохо(new Возражение("ид", "По месту есть записи. Его можно убрать в архив."));
        dbContext.МестаТовара.Remove(м);
        // Pictures share the place's id and are removed in the same SaveChanges as the place.
        dbContext.КартинкиМест.RemoveRange(dbContext.КартинкиМест.Where(к => к.Ид == ид));
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Записывает движение товара. Покупка — пополняет место, трата — списывает с него.</summary>
    public ИтогЗаписи ЗаписатьДвижение(ВидДвиженияТовара вид, DateOnly дата, Guid товарИд, decimal количество,
        Guid? местоИзИд, Guid? местоВИд, string? причина)
    {
        var возр = ПроверитьДвижение(вид, товарИд, количество, местоИзИд, местоВИд);
        if (возр != null) return ИтогЗаписи.Плохо(возр);
        var д = new ДвижениеТовара
        {
            Дата = дата,
            Вид = вид,
            ТоварИд = товарИд,
            Количество = количество,
            МестоИзИд = вид == ВидДвиженияТовара.Приход ? null : местоИзИд,
            МестоВИд = вид == ВидДвиженияТовара.Списание ? null : местоВИд,
            Причина = Почистить(причина),
        };
        dbContext.ДвиженияТовара.Add(д);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(д.Ид);
    }

    /// <summary>Правит движение товара; тип его не правится — нужное движение следует просто завести новым.</summary>
    public ИтогЗаписи ИзменитьДвижение(Guid ид, DateOnly дата, decimal количество, Guid? местоИзИд, Guid? местоВИд, string? причина, Guid? товарИд = null)
    {
        var д = dbContext.ДвиженияТовара.FirstOrDefault(д => д.Ид == ид);
        if (д == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Движение не найдено."));
        // The check uses the stored kind. It also uses the current product when товарИд is null.
        var возр = ПроверитьДвижение(д.Вид, товарИд ?? д.ТоварИд, количество, местоИзИд, местоВИд);
        if (возр != null) return ИтогЗаписи.Плохо(возр);
        if (товарИд is { } тИд) д.ТоварИд = тИд;
        д.Дата = дата;
        д.Количество = количество;
        // The stored kind decides which ends are kept: a purchase never keeps a source and a
        // spending never keeps a destination, whatever is passed.
        д.МестоИзИд = д.Вид == ВидДвиженияТовара.Приход ? null : местоИзИд;
        д.МестоВИд = д.Вид == ВидДвиженияТовара.Списание ? null : местоВИд;
        д.Причина = Почистить(причина);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    public ИтогЗаписи УдалитьДвижение(Guid ид)
    {
        var д = dbContext.ДвиженияТовара.FirstOrDefault(д => д.Ид == ид);
        if (д == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Движение не найдено."));
        dbContext.ДвиженияТовара.Remove(д);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    private Возражение? ПроверитьДвижение(ВидДвиженияТовара вид, Guid товарИд, decimal количество,
        Guid? из, Guid? в)
    {
        if (!dbContext.Товары.Any(т => т.Ид == товарИд))
            return new Возражение("товар", "Товар не найден.");
        // Zero and negative amounts are refused, because the kind, not the sign, gives the
        // direction.
        if (количество <= 0) return new Возражение("количество", "Сколько штук — число больше нуля.");
        // Two nulls count as equal, so a move with neither place given is refused here too.
        if (вид == ВидДвиженияТовара.Перемещение && из == в)
            return new Возражение("куда", "Откуда и куда — одно и то же место.");
        foreach (var местоИд in new[] { из, в })
        {
            // A null place is skipped here, and any place that is given must exist.
            if (местоИд is { } х && !dbContext.МестаТовара.Any(м => м.Ид == х))
                return new Возражение("место", "Место не найдено.");
        }
        return null;
    }
}
