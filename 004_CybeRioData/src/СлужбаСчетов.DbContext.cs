/*
 * Creates and edits accounts and account groups through one shared database context. Each write
 * method first looks up what it needs and checks the input. Any problem comes back as a Возражение
 * inside ИтогЗаписи, and nothing is saved. When the checks pass, the method changes tracked
 * entities and ends with its own SaveChanges. An opening balance is not a column: it is an
 * Операция of kind НачальныйОстаток with one ДвижениеПоСчёту, and both the reading and the setting
 * code pick the earliest one by date, then by Ид. A move rewrites the stored path of every account
 * whose path starts with the moved account's path.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Счета — таблица, по которой считаются остатки.
///
/// У счетов есть группы, цвета, значки и виды. Начальный остаток — не поле,
/// а операция: он должен уметь меняться вместе с датой.
/// </summary>
public sealed partial class СлужбаСчетов
{
    /// <summary>
    /// Shared by every method, so pending changes from one call are flushed by whichever
    /// SaveChanges runs next on the same context.
    /// </summary>
    private readonly КонтекстБазы dbContext;

    public СлужбаСчетов(КонтекстБазы база) => dbContext = база;

    /// <summary>
    /// Unlike the other methods, this one collects every objection before returning, so the caller
    /// sees all problems at once; on failure the result carries a null Ид.
    /// </summary>
    public ИтогЗаписи Создать(string название, Guid единицаИд, ВидСчёта вид,
        Guid? родительИд = null, long начальныйОстаток = 0, string? цвет = null,
        DateOnly? датаОстатка = null, bool этоГруппа = false, string? значок = null)
    {
        List<Возражение> возражения = [];

        // A null name becomes empty and is trimmed, so a name of only spaces fails the length
        // check below.
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0)
            возражения.Add(new Возражение(nameof(название), "У счёта должно быть название."));

        if (!dbContext.Единицы.Any(е => е.Ид == единицаИд))
            возражения.Add(new Возражение(nameof(единицаИд), "Единица учёта не найдена."));

        // A group with a non-zero starting balance is rejected; zero is accepted because it
        // produces no operation.
        if (этоГруппа && начальныйОстаток != 0)
            возражения.Add(new Возражение(nameof(начальныйОстаток),
                "У группы нет собственных денег — остаток складывается из вложенных счетов."));

        Счёт? родитель = null;
        if (родительИд is { } рИд)
        {
            родитель = dbContext.Счета.FirstOrDefault(с => с.Ид == рИд);
            if (родитель is null)
                возражения.Add(new Возражение(nameof(родительИд), "Группа не найдена."));
            else if (!родитель.ЭтоГруппа)
                возражения.Add(new Возражение(nameof(родительИд),
                    "«" + родитель.Название + "» — счёт, а не группа. Вкладывать в него нельзя."));
        }

        // The clash check runs only for a non-empty name, so an empty name yields one objection,
        // not two; it still runs when the parent was not found.
        if (название.Length > 0 && ИмяЗанято(название, родительИд, null))
            возражения.Add(new Возражение(nameof(название),
                ИмяЗанятоСловами(название, родительИд, null, "Рядом")));

        if (возражения.Count > 0)
            return new ИтогЗаписи(null, возражения);

        // Порядок is computed from the rows already in the database for this parent, before the
        // new account is added.
        var счёт = new Счёт { Название = название, ЭтоГруппа = этоГруппа, ЕдиницаИд = единицаИд,
            Вид = вид, Цвет = цвет, Значок = Почистить(значок), РодительИд = родительИд,
            Порядок = СледующийПорядок(родительИд) };
        // счёт.Ид is read here, before SaveChanges, and again below as a foreign key, so it must
        // already be assigned when the entity is constructed; the same holds for операция.Ид.
        счёт.Путь = Путь.Составить(родитель?.Путь, счёт.Ид);
        dbContext.Счета.Add(счёт);

        if (начальныйОстаток != 0)
        {
            // With no date given, the balance is dated by the local clock's current day.
            var датаОперации = датаОстатка ?? DateOnly.FromDateTime(DateTime.Today);
            var операция = new Операция { Дата = датаОперации, ПорядокВДне = 0, Вид = ВидОперации.НачальныйОстаток };
            dbContext.Операции.Add(операция);
            dbContext.Движения.Add(new ДвижениеПоСчёту
            {
                ОперацияИд = операция.Ид,
                СчётИд = счёт.Ид,
                ЕдиницаИд = единицаИд,
                Сумма = начальныйОстаток
            });
        }

        // One SaveChanges writes the account, its opening operation and the movement together.
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(счёт.Ид);
    }

    /// <summary>
    /// Проставляет счёту начальный остаток — или меняет уже проставленный.
    ///
    /// Для группы остатка нет: он считается. Поэтому вернётся возражение,
    /// а не тихое сохранение ерунды.
    /// </summary>
    public ИтогЗаписи ПоставитьНачальныйОстаток(Guid счётИд, long сумма, DateOnly дата)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == счётИд);
        if (счёт is null)
            return ИтогЗаписи.Плохо(new Возражение(nameof(счётИд), "Счёт не найден."));
        if (счёт.ЭтоГруппа)
            return ИтогЗаписи.Плохо(new Возражение(nameof(счётИд),
                "У группы своего остатка нет — он складывается из вложенных счетов."));

        // Takes the earliest opening-balance operation that has a movement on this account;
        // ordering by Дата then Ид keeps the pick stable if several exist.
        var прежняя = (from о in dbContext.Операции
                       join д in dbContext.Движения on о.Ид equals д.ОперацияИд
                       where о.Вид == ВидОперации.НачальныйОстаток && д.СчётИд == счётИд
                       orderby о.Дата, о.Ид
                       select о).FirstOrDefault();

        // Ноль — это «остатка нет»: лишнее движение ни на что не влияет, но мусорит.
        if (сумма == 0)
        {
            // Removal goes through СлужбаОпераций on the same context; with no earlier balance,
            // nothing is written, and success is returned either way.
            if (прежняя is not null)
                new СлужбаОпераций(dbContext).Удалить(прежняя.Ид);
            return ИтогЗаписи.Хорошо(счётИд);
        }

        if (прежняя is not null)
        {
            // The existing operation is edited in place. Its date moves, and the unit is re-synced
            // to the account's current unit.
            прежняя.Дата = дата;
            // The join above found a movement for this operation and account, so First has a row
            // to return.
            var движение = dbContext.Движения.First(д => д.ОперацияИд == прежняя.Ид && д.СчётИд == счётИд);
            движение.Сумма = сумма;
            движение.ЕдиницаИд = счёт.ЕдиницаИд;
            dbContext.SaveChanges();
            return ИтогЗаписи.Хорошо(счётИд);
        }

        var операция = new Операция { Дата = дата, ПорядокВДне = 0, Вид = ВидОперации.НачальныйОстаток };
        dbContext.Операции.Add(операция);
        dbContext.Движения.Add(new ДвижениеПоСчёту
        {
            ОперацияИд = операция.Ид,
            СчётИд = счётИд,
            ЕдиницаИд = счёт.ЕдиницаИд,
            Сумма = сумма
        });
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(счётИд);
    }

    /// <summary>Сумма и дата начального остатка, если он есть.</summary>
    public (long Сумма, DateOnly Дата)? НачальныйОстаток(Guid счётИд)
    {
        // Same selection as in ПоставитьНачальныйОстаток, so both agree on which operation counts.
        // AsEnumerable moves the cast to a nullable tuple into memory, and the result is null when
        // no such operation exists.
        return (from о in dbContext.Операции
                join д in dbContext.Движения on о.Ид equals д.ОперацияИд
                where о.Вид == ВидОперации.НачальныйОстаток && д.СчётИд == счётИд
                orderby о.Дата, о.Ид
                select new { д.Сумма, о.Дата }).AsNoTracking()
               .AsEnumerable()
               .Select(х => ((long Сумма, DateOnly Дата)?)(х.Сумма, х.Дата))
               .FirstOrDefault();
    }

    /// <summary>Ставит или снимает у счёта или группы отметку «избранное».</summary>
    public ИтогЗаписи ПереключитьИзбранное(Guid ид)
    {
        var запись = dbContext.Счета.FirstOrDefault(x => x.Ид == ид);
        if (запись is null)
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Запись не найдена."));

        // When switched on, ПорядокИзбранного becomes one more than the largest among current
        // favourites: with 1, 2 and 5 it is 6, with none it is (null ?? 0) + 1 = 1. When switched
        // off, it resets to 0.
        запись.Избранное = !запись.Избранное;
        // Новая попадает в самый конец списка избранного.
        запись.ПорядокИзбранного = запись.Избранное
            ? (dbContext.Счета.Where(x => x.Избранное).Max(x => (int?)x.ПорядокИзбранного) ?? 0) + 1
            : 0;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Меняет название счёта; рядом не должно быть счёта с тем же именем.</summary>
    public ИтогЗаписи Переименовать(Guid ид, string название)
    {
        // Trimmed before the lookup. A missing account is reported ahead of an empty name.
        название = (название ?? string.Empty).Trim();

        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт is null)
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Счёт не найден."));

        if (название.Length == 0)
            return ИтогЗаписи.Плохо(new Возражение(nameof(название), "У счёта должно быть название."));

        // Passing the account's own Ид keeps it out of the clash check, so renaming to its current
        // name succeeds.
        if (ИмяЗанято(название, счёт.РодительИд, ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(название),
                ИмяЗанятоСловами(название, счёт.РодительИд, ид, "Рядом")));

        счёт.Название = название;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Кладёт счёт в другую группу.
    ///
    /// У нас путь материализован: «7/12/93». Перенести «12» — это перенести
    /// её потомков тоже.
    /// </summary>
    public ИтогЗаписи Перенести(Guid ид, Guid? новыйРодительИд)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт is null)
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Счёт не найден."));

        // Checked before any lookup, because the path check below compares this account with a
        // group that exists.
        if (новыйРодительИд == ид)
            return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд), "Счёт не может лежать сам в себе."));

        Счёт? новыйРодитель = null;
        if (новыйРодительИд is { } рид)
        {
            новыйРодитель = dbContext.Счета.FirstOrDefault(с => с.Ид == рид);
            if (новыйРодитель is null)
                return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд), "Группа не найдена."));
            if (!новыйРодитель.ЭтоГруппа)
                return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд),
                    "«" + новыйРодитель.Название + "» — счёт, а не группа. Вкладывать в него нельзя."));
            // Путь.ПереносДопустим compares the account's path with the target group's path; a
            // false result stops the move.
            if (!Путь.ПереносДопустим(счёт.Путь, новыйРодитель.Путь))
                return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд),
                    "Нельзя перенести ветвь внутрь себя."));
        }

        // Перенос не должен создавать в новой группе второй счёт с тем же именем.
        if (ИмяЗанято(счёт.Название, новыйРодительИд, ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(новыйРодительИд),
                ИмяЗанятоСловами(счёт.Название, новыйРодительИд, ид, "Там")));

        // The old path is kept before the loop, because the account itself matches the prefix and
        // has its own path rewritten there.
        var старыйПуть = счёт.Путь;
        var новыйПуть = Путь.Составить(новыйРодитель?.Путь, счёт.Ид);

        // ToList loads the matching accounts before any path is changed, so the loop edits tracked
        // entities rather than a live query.
        foreach (var потомок in dbContext.Счета.Where(с => с.Путь.StartsWith(старыйПуть)).ToList())
            потомок.Путь = Путь.Перенести(потомок.Путь, старыйПуть, новыйПуть);

        счёт.РодительИд = новыйРодительИд;
        // The account is re-ordered using the rows already under the new parent; a null parent
        // means the top level.
        счёт.Порядок = СледующийПорядок(новыйРодительИд);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Обычный счёт в группу и обратно.
    ///
    /// Если по счёту уже есть операции — превратить его в группу нельзя:
    /// у группы своих операций нет, и деньги, которые там лежали,
    /// тихо потеряются из итогов. Группу с вложенными счетами
    /// нельзя превратить в счёт.
    /// </summary>
    public ИтогЗаписи Переключить(Guid ид, bool этоГруппа)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт is null)
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Счёт не найден."));
        // Asking for the current state returns success without saving.
        if (счёт.ЭтоГруппа == этоГруппа)
            return ИтогЗаписи.Хорошо(ид);

        // Any movement on the account blocks turning it into a group, including the movement of an
        // opening balance.
        if (этоГруппа && dbContext.Движения.Any(д => д.СчётИд == ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(этоГруппа),
                "По счёту есть операции. Группа своих операций не имеет — сначала перенесите их."));
        // Any account whose РодительИд points here blocks turning the group into an account.
        if (!этоГруппа && dbContext.Счета.Any(с => с.РодительИд == ид))
            return ИтогЗаписи.Плохо(new Возражение(nameof(этоГруппа),
                "В группе есть вложенные счета. Счёт потомков не имеет."));

        счёт.ЭтоГруппа = этоГруппа;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Вид, цвет и значок счёта.</summary>
    public ИтогЗаписи Оформить(Guid ид, ВидСчёта вид, string? цвет, string? значок = null)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт is null)
            return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Счёт не найден."));

        // Both Цвет and Значок pass through Почистить here, while Создать passes only the icon
        // through it.
        счёт.Вид = вид;
        счёт.Цвет = Почистить(цвет);
        счёт.Значок = Почистить(значок);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }
}
