using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

// <summary>Занятия: отметка «было», плата за отмеченное и заполнение занятия из записей в ленте.</summary>
public sealed partial class СлужбаСемьи
{
    /// <summary>Снять отметки занятия за день.</summary>
    public ИтогЗаписи СнятьОтметку(Guid занятиеИд, DateOnly дата)
    {
        // A missing lesson is reported instead of silently succeeding. All marks of that day are
        // removed, not just one.
        if (!dbContext.ЗанятияСемьи.Any(з => з.Ид == занятиеИд)) return НетЗанятия(занятиеИд);
        dbContext.ПосещенияСемьи.RemoveRange(
            dbContext.ПосещенияСемьи.Where(п => п.ЗанятиеИд == занятиеИд && п.Дата == дата));
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(занятиеИд);
    }

    /// <summary>Убрать одну отметку по её ид.</summary>
    public ИтогЗаписи УдалитьПосещение(Guid ид)
    {
        var посещение = dbContext.ПосещенияСемьи.FirstOrDefault(п => п.Ид == ид);
        if (посещение == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Отметка не найдена."));
        dbContext.ПосещенияСемьи.Remove(посещение);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Отметки занятия, новые сверху — для экрана «уроков».</summary>
    public IReadOnlyList<ПосещениеСемьи> Посещения(Guid занятиеИд) =>
        dbContext.ПосещенияСемьи.AsNoTracking()
            .Where(п => п.ЗанятиеИд == занятиеИд)
            .OrderByDescending(п => п.Дата)
            .ToList();

    /// <summary>Оплата занятия: у родственника — доход от его плательщика, иначе — расход месту и контакту занятия. Статья — занятия или по смыслу названия и роли, проект — занятия или свой проект человека.</summary>
    public ИтогЗаписи Оплата(Guid занятиеИд, DateOnly дата, Guid счётИд, long сумма, string? примечание = null)
    {
        var занятие = dbContext.ЗанятияСемьи.AsNoTracking().FirstOrDefault(з => з.Ид == занятиеИд);
        if (занятие == null) return НетЗанятия(занятиеИд);
        if (сумма <= 0) return ИтогЗаписи.Плохо(new Возражение("сумма", "Сумма — больше нуля."));
        // Falls back when the lesson has no category or its category no longer exists.
        var статьяИд = занятие.СтатьяИд != null && dbContext.Статьи.Any(х => х.Ид == занятие.СтатьяИд)
            ? занятие.СтатьяИд
            : СтатьяПоСмыслу(занятие.Название, РольЧеловека(занятие.ЧеловекИд));
        // Neither source gave a category, so nothing is written.
        if (статьяИд == null) return ИтогЗаписи.Плохо(new Возражение("занятиеИд", "У занятия нет статьи оплат — выберите её в карточке занятия."));
        var ученик = dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == занятие.ЧеловекИд).Select(ч => ч.Название).FirstOrDefault() ?? string.Empty;
        var проектИд = занятие.ПроектИд != null && dbContext.Проекты.Any(х => х.Ид == занятие.ПроектИд) ? занятие.ПроектИд : СвойПроект(занятие.ЧеловекИд);
        if (РольЧеловека(занятие.ЧеловекИд) == РольВСемье.Родственник)
        {
            var плательщикИд = dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == занятие.ЧеловекИд).Select(ч => ч.КонтактИд).FirstOrDefault();
            // A payer id with no matching contact is dropped, so the income refers to no missing
            // contact.
            if (плательщикИд != null && !dbContext.Контакты.Any(х => х.Ид == плательщикИд)) плательщикИд = null;
            // If the student is not found, the default note ends in " — " with nothing after it.
            return new СлужбаОпераций(dbContext).ЗаписатьДоход(дата, счётИд, [new СтрокаВвода(статьяИд.Value, сумма)],
                контактИд: плательщикИд, проектИд: проектИд, примечание: Чисто(примечание) ?? занятие.Название + " — " + ученик);
        }
        // Same rule for the place and the supplier: ids that no longer exist become null.
        var местоИд = занятие.МестоИд != null && dbContext.Магазины.Any(х => х.Ид == занятие.МестоИд) ? (Guid?)занятие.МестоИд : null;
        var поставщикИд = занятие.КонтактИд != null && dbContext.Контакты.Any(х => х.Ид == занятие.КонтактИд) ? (Guid?)занятие.КонтактИд : null;
        return new СлужбаОпераций(dbContext).ЗаписатьРасход(дата, счётИд, [new СтрокаВвода(статьяИд.Value, сумма)], местоИд, проектИд: проектИд, примечание: Чисто(примечание) ?? занятие.Название + " — " + ученик, контактИд: поставщикИд);
    }

    /// <summary>Кандидаты на оплату занятия: доходы (у родственника) или расходы за два месяца до даты и неделю после, без проекта, с одной строкой разбиения и не поправки по сверке. Похожие — от того же плательщика или на сумму, кратную цене, — сверху.</summary>
    public IReadOnlyList<ЗаписьДляЗанятия> ЗаписиДляОплаты(Guid занятиеИд, DateOnly около)
    {
        var занятие = dbContext.ЗанятияСемьи.AsNoTracking().FirstOrDefault(з => з.Ид == занятиеИд);
        if (занятие == null) return Array.Empty<ЗаписьДляЗанятия>();
        var родственник = РольЧеловека(занятие.ЧеловекИд) == РольВСемье.Родственник;
        var вид = родственник ? ВидОперации.Доход : ВидОперации.Расход;
        // The bounds are inclusive. For 31 May the range is 30 March to 7 June.
        var (с, по) = (около.AddDays(-62), около.AddDays(7));
        var платит = родственник
            ? dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == занятие.ЧеловекИд).Select(ч => ч.КонтактИд).FirstOrDefault()
            : занятие.КонтактИд;
        var кандидаты = dbContext.Операции.AsNoTracking()
            .Include(о => о.Движения).Include(о => о.Разбиение)
            .Where(КомиссияБанка.Простая(dbContext))
            .Where(о => о.Вид == вид && о.Дата >= с && о.Дата <= по
                && о.ПроектИд == null
                && о.Разбиение.Count == 1 && о.Разбиение.All(р => р.ПроектИд == null)
                && !о.Разбиение.Any(р => р.Статья.Название == "Поправка по сверке"))
            .OrderByDescending(о => о.Дата).Take(400)
            .ToList();
        // Names are loaded once so that no query runs per candidate.
        var счета = dbContext.Счета.AsNoTracking().ToDictionary(сч => сч.Ид, сч => сч.Название);
        var контакты = dbContext.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название);
        var места = dbContext.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
        // Operations whose movements net to zero get amount 0 and are dropped below. The 60 kept
        // put similar ones first, then the newest.
        return кандидаты.Select(о =>
            {
                var сумма = Math.Abs(о.Движения.Sum(д => д.Сумма));
                // Takes the first movement whose account name is known, or an empty string if none
                // is.
                var счёт = о.Движения.Select(д => счета.GetValueOrDefault(д.СчётИд)).FirstOrDefault(н => н != null) ?? string.Empty;
                // A contact name takes precedence over a shop name.
                var сторона = о.КонтактИд is { } кИд ? контакты.GetValueOrDefault(кИд)
                    : о.МагазинИд is { } мИд ? места.GetValueOrDefault(мИд) : null;
                // && binds tighter than ||. Similar means the known payer matches, or the amount
                // is a whole multiple of the price. With price 1500, amounts 3000 and 6000 match
                // but 2500 does not. The Цена > 0 check avoids division by zero.
                var похожа = платит != null && о.КонтактИд == платит
                    || (занятие.Цена > 0 && сумма > 0 && сумма % занятие.Цена == 0);
                return new ЗаписьДляЗанятия(о.Ид, о.Дата, сумма, счёт, сторона, о.Примечание, похожа);
            })
            .Where(з => з.Сумма > 0)
            .OrderByDescending(з => з.Похожа).ThenByDescending(з => з.Дата)
            .Take(60)
            .ToList();
    }

    /// <summary>Связать запись реки с занятием: проект и статья занятия — в операцию и её единственную строку. У записи другой проект — предлагаем поправить в ленте, не перезаписываем молча, уже распределённое тоже не трогаем.</summary>
    public ИтогЗаписи ОтнестиКЗанятию(Guid занятиеИд, Guid операцияИд)
    {
        var занятие = dbContext.ЗанятияСемьи.AsNoTracking().FirstOrDefault(з => з.Ид == занятиеИд);
        if (занятие == null) return НетЗанятия(занятиеИд);
        // Tracked on purpose: the edits below are saved by SaveChanges.
        var операция = dbContext.Операции.Include(х => х.Разбиение).FirstOrDefault(х => х.Ид == операцияИд);
        if (операция == null) return ИтогЗаписи.Плохо(new Возражение("операцияИд", "Запись не найдена — её удалили?"));
        var родственник = РольЧеловека(занятие.ЧеловекИд) == РольВСемье.Родственник;
        if (операция.Вид != (родственник ? ВидОперации.Доход : ВидОперации.Расход))
            return ИтогЗаписи.Плохо(new Возражение("операцияИд", родственник ? "Это не доход: оплата ученика приходит доходом." : "Это не расход: оплата занятия уходит расходом."));
        var проектИд = занятие.ПроектИд != null && dbContext.Проекты.Any(х => х.Ид == занятие.ПроектИд) ? занятие.ПроектИд : СвойПроект(занятие.ЧеловекИд);
        // Unlike payment, linking needs a project, because setting one is the point of the link.
        if (проектИд == null) return ИтогЗаписи.Плохо(new Возражение("занятиеИд", "У занятия нет проекта — откройте карточку человека и запишите её ещё раз."));
        // Refused because the lesson would take the whole sum. Every refusal comes before any
        // field changes, so a failed call leaves the tracked operation untouched.
        if (операция.Разбиение.Count > 1)
            return ИтогЗаписи.Плохо(new Возражение("операцияИд", "В записи несколько строк — к занятию отнеслась бы вся сумма. Откройте её в ленте и поставьте проект занятия нужной строке."));
        // && binds tighter than ||, so this refuses only when the operation or a split row already
        // has a different project. A null or equal project passes.
        if (операция.ПроектИд != null && операция.ПроектИд != проектИд || операция.Разбиение.Any(р => р.ПроектИд != null && р.ПроектИд != проектИд))
            return ИтогЗаписи.Плохо(new Возражение("операцияИд", "У записи уже другой проект — её отнесли к чему-то ещё. Если это оплата занятия, поправьте проект в ленте."));
        операция.ПроектИд = проектИд;
        var статьяИд = занятие.СтатьяИд != null && dbContext.Статьи.Any(х => х.Ид == занятие.СтатьяИд)
            ? занятие.СтатьяИд
            : СтатьяПоСмыслу(занятие.Название, РольЧеловека(занятие.ЧеловекИд));
        // With zero split rows no category is set. If no category is found, the row keeps its own.
        if (операция.Разбиение.Count == 1 && статьяИд != null) операция.Разбиение[0].СтатьяИд = статьяИд.Value;
        // The payer is filled in only when the operation has no contact, so an existing contact is
        // kept.
        if (родственник && операция.КонтактИд == null)
        {
            var плательщикИд = dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид == занятие.ЧеловекИд).Select(ч => ч.КонтактИд).FirstOrDefault();
            if (плательщикИд != null && dbContext.Контакты.Any(к => к.Ид == плательщикИд)) операция.КонтактИд = плательщикИд;
        }
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(операцияИд);
    }
}

#if ПОВТОР // built copy: ЗаписьДляЗанятия.cs
/// <summary>Строка кандидата на оплату занятия: сумма по модулю, счёт и сторона.</summary>
public sealed record ЗаписьДляЗанятия(Guid Ид, DateOnly Дата, long Сумма, string Счёт, string? Сторона, string? Примечание, bool Похожа);
#endif
