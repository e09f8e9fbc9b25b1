/*
 * Edits goods and their storage places through an EF Core context, and attaches or clears pictures
 * for both. Each write method loads or checks the row, runs its checks in order and stops at the
 * first failure with ИтогЗаписи.Плохо and a Возражение naming the field. On success it saves once
 * and returns Хорошо with the id. Goods form a tree through РодительИд, and a name must be unique,
 * ignoring case, among the children of one parent. Pictures sit in separate tables keyed by the
 * same id as their good or place, so bulk helpers can read them in one query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>«Что покупали» — учёт того, что есть в доме.</summary>
public sealed partial class СлужбаТоваров
{
    /// <summary>Изменить товар: название, примечание, группу, значок и единицу измерения.</summary>
    public ИтогЗаписи Изменить(Guid ид, string название, string? примечание, Guid? родительИд, string? значок = null, Guid? единицаИд = null)
    {
        // The good is loaded with tracking, so the field assignments at the end are written by the
        // single SaveChanges.
        Товар? т = dbContext.Товары.FirstOrDefault(т => т.Ид == ид);
        if (т is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Товар не найден."));
        }
        // If Почистить returns null, the ?? turns it into an empty string, so the length check
        // below rejects it too.
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У товара должно быть название."));
        }

        // A good set as its own parent is rejected here, before the whole id-to-parent map is
        // loaded.
        if (родительИд == ид)
        {
            return ИтогЗаписи.Плохо(new Возражение("родительИд", "Товар не может лежать сам в себе."));
        }
        if (родительИд is Guid р)
        {
            // The whole id-to-parent map comes in one query, archived goods included, so the
            // upward walk below makes no further trips to the database.
            var пара = dbContext.Товары.AsNoTracking().Select(т => new { т.Ид, т.РодительИд }).ToDictionary(т => т.Ид, т => т.РодительИд);
            if (!пара.ContainsKey(р))
            {
                return ИтогЗаписи.Плохо(new Возражение("родительИд", "Группа не найдена."));
            }

            // Группа нашлась, но не лежит ли она в этом же товаре или ниже — идём вверх по родителям.
            // Менять положение можно и архивному товару — поэтому никакого отсева тут.
            Guid? т2 = р;
            // Holds the ids already passed on the walk, so a cycle already stored in the data ends
            // the loop instead of spinning forever.
            var сбился = new HashSet<Guid>();
            while (т2 is not null)
            {
                // Example: moving A under C, where C's parent is B and B's parent is A. The walk
                // goes C, B, A, reaches ид and is refused, because A would end up inside itself.
                if (т2 == ид)
                {
                    return ИтогЗаписи.Плохо(new Возражение("родительИд", "Нельзя положить группу внутрь её же товара."));
                }
                // Если в данных уже есть круг — не ходим по нему вечно.
                if (!сбился.Add(т2.Value))
                {
                    return ИтогЗаписи.Плохо(new Возражение("родительИд", "Возвращение кругами так: раз по кругу и обратно. Так нельзя."));
                }
                // TryGetValue sets т2 to null when the id is missing or has no parent, which ends
                // the loop at the root.
                пара.TryGetValue(т2.Value, out т2);
            }
        }
        // кроме excludes the good itself, so keeping its own name is not a clash. A null
        // родительИд compares the name against the root-level goods.
        if (ЕстьТёзка(название, родительИд, кроме: ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Товар «{название}» здесь уже есть."));
        }

        // Ушёл в другую группу — в конец неё, не на место прежнего соседа.
        if (т.РодительИд != родительИд)
        {
            // Max over an empty group gives null, null + 1 stays null, and the ?? gives 0.
            // Example: siblings with orders 0, 1 and 4 give 5. The good still has its old parent
            // at this point, so it is not counted among the siblings.
            т.Порядок = dbContext.Товары.Where(т => т.РодительИд == родительИд).Select(т => (int?)т.Порядок).Max() + 1 ?? 0;
        }

        т.Название = название;
        т.Примечание = Почистить(примечание);
        т.РодительИд = родительИд;
        т.Значок = Почистить(значок);
        т.ЕдиницаИзмеренияИд = единицаИд;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Поставить картинку или убрать (данные пустые — картинка удаляется).</summary>
    public ИтогЗаписи ПоставитьКартинку(Guid ид, byte[]? данные, string? типСодержимого)
    {
        // Any only checks existence and does not load the good.
        if (!dbContext.Товары.Any(т => т.Ид == ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Товар не найден."));
        }
        // The size limit is checked first. Null skips the check, and an empty array passes and
        // then means removal.
        if (данные is not null && данные.Length > НаибольшаяКартинка)
        {
            return ИтогЗаписи.Плохо(new Возражение("данные", "Картинка больше двух мегабайт. Уменьшите её — это значок, а не фотоальбом."));
        }
        КартинкаТовара? к = dbContext.КартинкиТоваров.FirstOrDefault(к => к.Ид == ид);
        // Null or empty data removes any existing picture and still succeeds when there is none.
        // Otherwise the picture row is added, or the existing one is overwritten.
        if (данные is null || данные.Length == 0)
        {
            if (к is not null)
            {
                dbContext.КартинкиТоваров.Remove(к);
            }
        }
        else if (к is null)
        {
            dbContext.КартинкиТоваров.Add(new КартинкаТовара { Ид = ид, Данные = данные, ТипСодержимого = типСодержимого });
        }
        else
        {
            к.Данные = данные;
            к.ТипСодержимого = типСодержимого;
        }
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Картинка товара.</summary>
    public byte[]? Картинка(Guid ид)
    {
        // Returns null when the good has no picture row.
        return dbContext.КартинкиТоваров.AsNoTracking().Where(к => к.Ид == ид).Select(к => к.Данные).FirstOrDefault();
    }

    /// <summary>Ид тех, у кого картинка стоит, — чтобы список не дёргал базу по разу на каждую.</summary>
    public HashSet<Guid> СКартинкой()
    {
        return dbContext.КартинкиТоваров.AsNoTracking().Select(к => к.Ид).ToHashSet();
    }

    /// <summary>Картинки всех товаров разом — одним проходом по базе.</summary>
    public Dictionary<Guid, byte[]?> Картинки()
    {
        // Loads every picture's bytes in one query, so its memory use grows with the whole picture
        // table.
        return dbContext.КартинкиТоваров.AsNoTracking().Select(к => new { к.Ид, к.Данные }).ToDictionary(к => к.Ид, к => к.Данные);
    }

    /// <summary>
    /// Есть ли здесь такой: между детьми одного родителя, без учёта регистра.
    /// <paramref name="кроме"/> — сам переименовываемый: с собой его не сравнивают.
    /// </summary>
    private bool ЕстьТёзка(string название, Guid? родительИд, Guid? кроме)
    {
        // The parent filter runs in the database. The name comparison runs in memory with
        // OrdinalIgnoreCase, so the result does not depend on database collation.
        return dbContext.Товары.AsNoTracking().Where(т => т.РодительИд == родительИд)
                         .Select(т => new { т.Ид, т.Название })
                         .AsEnumerable()
                         .Any(т => (кроме is null || т.Ид != кроме) && string.Equals(т.Название, название, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Убрать товар в архив или вернуть из него, не стирая.
    /// История записей с ним остаётся.
    /// </summary>
    public ИтогЗаписи Архивировать(Guid ид, bool архив = true)
    {
        Товар? т = dbContext.Товары.FirstOrDefault(т => т.Ид == ид);
        if (т is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Товар не найден."));
        }

        // Setting the value it already has is not refused; it simply saves again.
        т.Архивный = архив;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Deletion is refused while child goods exist or any Разбиения or ДвиженияТовара row refers to
    /// the good. In that case the message points to archiving instead.
    /// </summary>
    public ИтогЗаписи Удалить(Guid ид)
    {
        Товар? т = dbContext.Товары.FirstOrDefault(т => т.Ид == ид);
        if (т is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Товар не найден."));
        }
        if (dbContext.Товары.Any(т => т.РодительИд == ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Внутри есть товары. Сначала перенесите или удалите их."));
        }
        if (dbContext.Разбиения.Any(р => р.ТоварИд == ид) || dbContext.ДвиженияТовара.Any(д => д.ТоварИд == ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "По товару есть записи. Его можно убрать в архив."));
        }
        dbContext.Товары.Remove(т);
        // The picture row goes in the same SaveChanges as the good, so both are removed together.
        dbContext.КартинкиТоваров.RemoveRange(dbContext.КартинкиТоваров.Where(к => к.Ид == ид));
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Сколько в истории записей с этим товаром — чтобы знать до удаления.</summary>
    public int СтрокСТоваром(Guid ид)
    {
        // Two count queries added together: split rows plus movement rows.
        return dbContext.Разбиения.Count(р => р.ТоварИд == ид) + dbContext.ДвиженияТовара.Count(д => д.ТоварИд == ид);
    }

    /// <summary>
    /// Места хранения товаров.
    /// 
    /// Первым идёт «У себя»; архивные места — по желанию, с пометкой «в архиве».
    /// Наличие картинок берётся одним списком.
    /// </summary>
    public IReadOnlyList<ПунктМеста> Места(bool сАрхивными = false)
    {
        // The first item has a null id and stands for УСебя, with no icon, no picture and no
        // archive flag.
        var пункты = new List<ПунктМеста> { new(null, УСебя, null, false, false) };
        // The set is loaded once, and each place is then looked up in it in memory.
        var сКартинкой = СКартинкойМест();
        // Places are sorted by Порядок, then by name. AsEnumerable moves the label building and
        // set lookup into memory after the query.
        пункты.AddRange(dbContext.МестаТовара.AsNoTracking().Where(м => сАрхивными || !м.Архивное).OrderBy(м => м.Порядок).ThenBy(м => м.Название)
            .Select(м => new { м.Ид, м.Название, м.Архивное, м.Значок })
            .AsEnumerable()
            .Select(м => new ПунктМеста(м.Ид, м.Архивное ? $"{м.Название} · в архиве" : м.Название, м.Значок, сКартинкой.Contains(м.Ид), м.Архивное)));
        return пункты;
    }

    public ИтогЗаписи СоздатьМесто(string название, string? значок = null)
    {
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У места должно быть название."));
        }
        if (ЕстьМестоТёзка(название, кроме: null))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Место «{название}» уже есть."));
        }
        // A new place goes to the end at max + 1, or at 1 when there are no places yet. Example:
        // orders 1, 2 and 7 give 8.
        int за = (dbContext.МестаТовара.Select(м => (int?)м.Порядок).Max() ?? 0) + 1;
        var место = new МестоТовара { Название = название, Порядок = за, Значок = Почистить(значок) };
        dbContext.МестаТовара.Add(место);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(место.Ид);
    }

    /// <summary>
    /// Renames the place and changes its icon only; Порядок and the archive flag stay as they are.
    /// </summary>
    public ИтогЗаписи ИзменитьМесто(Guid ид, string название, string? значок = null)
    {
        МестоТовара? м = dbContext.МестаТовара.FirstOrDefault(м => м.Ид == ид);
        if (м is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Место не найдено."));
        }
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У места должно быть название."));
        }
        if (ЕстьМестоТёзка(название, кроме: ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Место «{название}» уже есть."));
        }
        м.Название = название;
        м.Значок = Почистить(значок);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Same three-way handling as ПоставитьКартинку, but against the place picture table.
    /// </summary>
    public ИтогЗаписи ПоставитьКартинкуМеста(Guid ид, byte[]? данные, string? типСодержимого)
    {
        if (!dbContext.МестаТовара.Any(м => м.Ид == ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Место не найдено."));
        }
        if (данные is not null && данные.Length > НаибольшаяКартинка)
        {
            return ИтогЗаписи.Плохо(new Возражение("данные", "Картинка больше двух мегабайт. Уменьшите её — это значок, а не фотоальбом."));
        }
        КартинкаМеста? к = dbContext.КартинкиМест.FirstOrDefault(к => к.Ид == ид);
        if (данные is null || данные.Length == 0)
        {
            if (к is not null)
            {
                dbContext.КартинкиМест.Remove(к);
            }
        }
        else if (к is null)
        {
            dbContext.КартинкиМест.Add(new КартинкаМеста { Ид = ид, Данные = данные, ТипСодержимого = типСодержимого });
        }
        else
        {
            к.Данные = данные;
            к.ТипСодержимого = типСодержимого;
        }
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Картинка места.</summary>
    public byte[]? КартинкаМеста(Guid ид)
    {
        // Returns null when the place has no picture row.
        return dbContext.КартинкиМест.AsNoTracking().Where(к => к.Ид == ид).Select(к => к.Данные).FirstOrDefault();
    }

    /// <summary>Ид мест с картинкой разом по всем — одним проходом по базе.</summary>
    public HashSet<Guid> СКартинкойМест()
    {
        // Reads only ids, not bytes, so Места can mark places with pictures cheaply.
        return dbContext.КартинкиМест.AsNoTracking().Select(к => к.Ид).ToHashSet();
    }
}
