using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.ИмпортЧеков;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace CybeRio.Data;

/// <summary>Справочники: магазины, контакты, участники семьи, единицы измерения.</summary>
/// <remarks>
/// Со всеми одно и то же: на запись уже ссылаются операции, правила календаря, сценарии и семья.
/// Поэтому у справочников есть не только «создать/изменить/удалить», но и архив: запись
/// уходит из новых операций, но старые не переписываются.
///
/// Удаление только там, где на запись никто не смотрит. Иначе говорим понятно, где она стоит
/// и что с ней можно сделать, а не молчим ошибкой.
///
/// Объединить — ещё и перенести: операции, повторения, сценарии, питомцы, семья переходят
/// оставшейся записи; затем слитая удаляется. В одну транзакцию, чтобы счётчики не разошлись.
/// </remarks>
public sealed class СлужбаСправочников
{
    private КонтекстБазы hge;

    /// <summary>Самый большой размер аватарки в байтах: картинка хранится в базе, а не лежит файлом.</summary>
    public const int НаибольшийАватар = 2097152;

    public СлужбаСправочников(КонтекстБазы база)
    {
        hge = база;
    }

    /// <summary>Какой порядок заводить новой записи — за последней в списке.</summary>
    public static int ПорядокНового(IQueryable<int> порядки)
    {
        int? последний = порядки.Max(п => (int?)п);
        // Returns 0 for an empty list and also when every order is 0. After ПоАлфавиту has reset
        // the orders, a new record gets 0 too, so it keeps sorting by name with the rest. Orders
        // {3, 7} give 8.
        return последний is > 0 ? последний.Value + 1 : 0;
    }

    /// <summary>Записи справочника в порядке показа — как их пересчитывает <see cref="Переставить"/>.</summary>
    public static IEnumerable<T> Упорядочить<T>(IEnumerable<T> записи)
        where T : IСПорядком =>
        записи.OrderBy(з => з.Порядок)
              .ThenBy(з => з.Название, StringComparer.CurrentCultureIgnoreCase)
              .ThenBy(з => з.Ид);    // при одинаковых названиях порядок всегда один и тот же

    /// <summary>Одну запись — на место <paramref name="соседИд"/>.</summary>
    public ИтогЗаписи Переставить(СправочникСПорядком вид, Guid ид, Guid соседИд) => вид switch
    {
        СправочникСПорядком.Меры     => Переставить(hge.ЕдиницыИзмерения.ToList(), ид, соседИд),
        СправочникСПорядком.Магазины => Переставить(hge.Магазины.ToList(), ид, соседИд),
        СправочникСПорядком.Контакты => Переставить(hge.Контакты.ToList(), ид, соседИд),
        _                            => Переставить(hge.Участники.ToList(), ид, соседИд),
    };

    private ИтогЗаписи Переставить<T>(List<T> все, Guid ид, Guid соседИд) where T : IСПорядком
    {
        // The sort is by order, then name, then id. Records with order 0 come before all numbered
        // ones.
        List<T> порядок = Упорядочить(все).ToList();
        int откуда = порядок.FindIndex(з => з.Ид == ид);
        int соседа = порядок.FindIndex(з => з.Ид == соседИд);
        if (откуда < 0 || соседа < 0) { return ИтогЗаписи.Плохо(new Возражение("ид", "Запись не найдена.")); }
        // Dropping a record on itself changes nothing and saves nothing.
        if (откуда == соседа) { return ИтогЗаписи.Хорошо(ид); }

        T переставляемая = порядок[откуда];
        // The record is removed first and then inserted at the neighbour's old index, so it lands
        // after a neighbour below it and before a neighbour above it. Moving A onto C in [A,B,C,D]
        // gives [B,C,A,D]. Moving D onto B gives [A,D,B,C].
        порядок.RemoveAt(откуда);
        порядок.Insert(соседа, переставляемая);
        // Every record is renumbered from 1, archived ones included, so records that had order 0
        // after ПоАлфавиту get explicit positions.
        for (int и = 0; и < порядок.Count; и++) { T запись = порядок[и]; запись.Порядок = и + 1; }
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Положить одну или несколько записей рядом с другой или внутрь неё — перетаскивание строкой.</summary>
    public ИтогЗаписи Положить(СправочникСПорядком вид, IReadOnlyCollection<Guid> иды, Guid цельИд, МестоБроска место) => вид switch
    {
        СправочникСПорядком.Меры     => ПоложитьВРяд(hge.ЕдиницыИзмерения.ToList(), иды, цельИд, место),
        СправочникСПорядком.Магазины => ПоложитьВДерево(hge.Магазины.ToList(), иды, цельИд, место),
        СправочникСПорядком.Контакты => ПоложитьВДерево(hge.Контакты.ToList(), иды, цельИд, место),
        _                            => ПоложитьВДерево(hge.Участники.ToList(), иды, цельИд, место),
    };

    private ИтогЗаписи ПоложитьВРяд<T>(List<T> все, IReadOnlyCollection<Guid> иды, Guid цельИд, МестоБроска место)
        where T : IСПорядком
    {
        List<T> ряд = Упорядочить(все).ToList();
        T цель = ряд.FirstOrDefault(з => з.Ид == цельИд);
        if (цель is null) { return ИтогЗаписи.Плохо(new Возражение("цельИд", "Запись не найдена.")); }

        HashSet<Guid> выбранные = иды.ToHashSet();
        if (выбранные.Contains(цельИд))
        {
            return ИтогЗаписи.Плохо(new Возражение("цельИд", "Запись нельзя положить рядом с ней самой."));
        }

        var переносятся = ряд.Where(з => выбранные.Contains(з.Ид)).ToList();
        if (переносятся.Count == 0) { return ИтогЗаписи.Плохо(new Возражение("иды", "Записи не найдены.")); }

        // убираем всю группу разом, чтобы она встала на новое место вместе
        ряд.RemoveAll(з => выбранные.Contains(з.Ид));
        // The target's index is taken after the group has been removed. Раньше inserts before the
        // target, anything else inserts after it. The target can never be in the group, because of
        // the check above.
        int куда = ряд.IndexOf(цель) + (место != МестоБроска.Раньше ? 1 : 0);
        ряд.InsertRange(куда, переносятся);
        for (int и = 0; и < ряд.Count; и++) { T запись = ряд[и]; запись.Порядок = и + 1; }
        hge.SaveChanges();
        // The first moved record in display order is returned, not the first id passed in.
        return ИтогЗаписи.Хорошо(переносятся[0].Ид);
    }

    private ИтогЗаписи ПоложитьВДерево<T>(List<T> все, IReadOnlyCollection<Guid> иды, Guid цельИд, МестоБроска место)
        where T : class, IВложенный
    {
        Dictionary<Guid, T> поИд = все.ToDictionary(з => з.Ид);
        if (!поИд.TryGetValue(цельИд, out T цель))
        {
            return ИтогЗаписи.Плохо(new Возражение("цельИд", "Запись не найдена."));
        }

        // Ids missing from this list are dropped without an error.
        HashSet<Guid> выбранные = иды.Where(поИд.ContainsKey).ToHashSet();
        if (выбранные.Count == 0) { return ИтогЗаписи.Плохо(new Возражение("иды", "Записи не найдены.")); }
        if (выбранные.Contains(цельИд))
        {
            return ИтогЗаписи.Плохо(new Возражение("цельИд",
                "Запись нельзя положить рядом с ней самой или в неё саму."));
        }

        // родитель, которого нет в справочнике или который указывает на саму запись, — это корень
        Guid? Родитель(T з) => з.РодительИд is Guid р && р != з.Ид && поИд.ContainsKey(р) ? р : null;

        bool ПодВыбранным(T з)
        {
            var пройдены = new HashSet<Guid>();
            Guid? р = Родитель(з);
            // пройдены stops the walk when a broken parent chain loops back on itself.
            while (р is Guid г && пройдены.Add(г))
            {
                if (выбранные.Contains(г)) { return true; }
                р = Родитель(поИд[г]);
            }
            return false;
        }

        // переносим только верхние из выбранных: вложенные в выбранную папку едут вместе с ней
        List<T> список = ДеревоСправочника.Упорядочить(все).Select(у => у.Запись).ToList();
        // When every selected record sits under another selected one, which can only happen in a
        // ring, all selected records are moved.
        List<T> переносятся = список.Where(з => выбранные.Contains(з.Ид) && !ПодВыбранным(з)).ToList();
        if (переносятся.Count == 0) { переносятся = список.Where(з => выбранные.Contains(з.Ид)).ToList(); }

        if (переносятся.Count == 0) { return ИтогЗаписи.Плохо(new Возражение("иды", "Записи не найдены.")); }
        // With Раньше or После, the records become siblings of the target, under its effective
        // parent.
        Guid? новыйРодитель = место == МестоБроска.Внутрь
            ? цельИд
            : Родитель(цель);

        if (новыйРодитель is Guid папкаИд)
        {
            foreach (T пер in переносятся)
            {
                // The new parent may be neither a moved record nor anything nested inside one.
                if (ДеревоСправочника.СВложенными(все, пер.Ид).Contains(папкаИд))
                {
                    return ИтогЗаписи.Плохо(new Возражение("цельИд", папкаИд == пер.Ид
                        ? $"«{пер.Название}» нельзя положить внутрь самой себя."
                        : $"«{поИд[папкаИд].Название}» сам внутри «{пер.Название}» — так вышло бы кольцо."));
                }
            }
        }

        var дети = new Dictionary<Guid, List<T>>();
        var верхние = new List<T>();

        List<T> Соседи(Guid? р)
        {
            if (р is not Guid г) { return верхние; }
            if (!дети.TryGetValue(г, out List<T> ряд)) { дети[г] = ряд = new List<T>(); }
            return ряд;
        }

        // Sibling lists are built in display order from the old parents. The moved records are
        // removed from them before the target's index is looked up.
        foreach (T з in список) { Соседи(Родитель(з)).Add(з); }
        foreach (T з in переносятся) { Соседи(Родитель(з)).Remove(з); }

        List<T> соседи = Соседи(новыйРодитель);
        int куда;
        if (место == МестоБроска.Внутрь)      { куда = соседи.Count; }
        else if (место == МестоБроска.Раньше) { куда = соседи.IndexOf(цель); }
        else                                  { куда = соседи.IndexOf(цель) + 1; }

        // Clamp keeps the index inside the list. If the target is missing, -1 becomes the start.
        соседи.InsertRange(Math.Clamp(куда, 0, соседи.Count), переносятся);
        // The new parent is set only after insertion, because Родитель above still has to see the
        // old one.
        foreach (T пер in переносятся) { пер.РодительИд = новыйРодитель; }

        // сплошной обход дерева сверху вниз
        int номер = 0;
        var пронумерованы = new HashSet<Guid>();
        void Обойти(List<T> ряд)
        {
            foreach (T з in ряд)
            {
                // A record already numbered is skipped, so a loop in the parents cannot recurse
                // forever.
                if (!пронумерованы.Add(з.Ид)) { continue; }
                з.Порядок = ++номер;
                if (дети.TryGetValue(з.Ид, out List<T> вложенные)) { Обойти(вложенные); }
            }
        }
        Обойти(верхние);
        // что не попало в обход (кольцо в папках), нумеруем следом
        foreach (T одиночка in список.Where(з => !пронумерованы.Contains(з.Ид)).ToList()) { Обойти(new List<T> { одиночка }); }

        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(переносятся[0].Ид);
    }

    /// <summary>Расставить справочник по алфавиту нажатой кнопкой.</summary>
    /// <remarks>Магазинам и контактам порядок сбрасывается в ноль — тогда они идут по названию;
    /// меры и участников перенумеровываем по алфавиту.</remarks>
    public void ПоАлфавиту(СправочникСПорядком вид)
    {
        // Shops and contacts all get order 0 and then sort by name through Упорядочить. Units and
        // participants get 1..n by name.
        switch (вид)
        {
            case СправочникСПорядком.Магазины: foreach (Магазин м in hge.Магазины) { м.Порядок = 0; } break;
            case СправочникСПорядком.Контакты:
                foreach (Контакт к in hge.Контакты) { к.Порядок = 0; }
                break;
            case СправочникСПорядком.Меры:
                RenumberByName(hge.ЕдиницыИзмерения.ToList());
                break;
            default: RenumberByName(hge.Участники.ToList()); break;
        }
        hge.SaveChanges();
    }

    // ------------------------------------------------------------------- магазины

    /// <summary>Завести магазин; порядок — за последним в списке (<see cref="ПорядокНового"/>).</summary>
    public ИтогЗаписи СоздатьМагазин(string название, string примечание = null, string значок = null)
    {
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У магазина должно быть название."));
        }
        // Duplicate names are checked against archived records too; the database decides the
        // comparison.
        if (hge.Магазины.Any(м => м.Название == название))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Магазин «{название}» уже есть."));
        }

        var новый = new Магазин
        {
            Название   = название,
            Примечание = Почистить(примечание),
            Значок     = Почистить(значок),
            Порядок    = ПорядокНового(hge.Магазины.Select(м => м.Порядок)),
        };
        hge.Магазины.Add(новый);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(новый.Ид);
    }

    /// <summary>Изменить магазин: название, примечание, значок.</summary>
    public ИтогЗаписи ИзменитьМагазин(Guid ид, string название, string примечание, string значок = null)
    {
        Магазин магазин = hge.Магазины.FirstOrDefault(м => м.Ид == ид);
        if (магазин is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Магазин не найден."));
        }

        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У магазина должно быть название."));
        }
        if (hge.Магазины.Any(м => м.Название == название && м.Ид != ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Магазин «{название}» уже есть."));
        }

        магазин.Название   = название;
        магазин.Примечание = Почистить(примечание);
        магазин.Значок     = Почистить(значок);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Убрать магазин в архив (или вернуть). Операции по нему остаются.</summary>
    public ИтогЗаписи АрхивироватьМагазин(Guid ид, bool архив = true)
        => Пометить(hge.Магазины.FirstOrDefault(м => м.Ид == ид), "Магазин не найден.", запись => запись.Архивный = архив);

    /// <summary>Удалить магазин. Можно только когда по нему нет операций и магазин нигде больше не нужен — иначе сказать почему.</summary>
    public ИтогЗаписи УдалитьМагазин(Guid ид)
    {
        Магазин магазин = hge.Магазины.FirstOrDefault(м => м.Ид == ид);
        if (магазин is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Магазин не найден."));
        }
        if (ОперацийУМагазина(ид) > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "По магазину есть операции. Его можно убрать в архив или объединить с другим."));
        }
        string где = ГдеНужен(Поле.Магазин, ид);
        if (где is not null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                $"«{магазин.Название}» стоит в {где}. Поменяйте его там — или уберите магазин в архив, или объедините с другим: при объединении правила и сценарии перейдут сами."));
        }

        ИтогЗаписи внутри = ВложеноВ(hge.Магазины, ид, магазин.Название);
        if (внутри is not null) { return внутри; }

        hge.Магазины.Remove(магазин);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Объединить: операции, повторения, сценарии, питомцы и семья перейдут на <paramref name="воЧто"/>, а
    /// <paramref name="изЧего"/> пропадёт. В одну транзакцию — иначе при сбое записи разошлись бы.</summary>
    public ИтогОбъединения ОбъединитьМагазины(Guid изЧего, Guid воЧто)
    {
        if (изЧего == воЧто) { return new ИтогОбъединения(ИтогЗаписи.Плохо(new Возражение("воЧто", "Это один и тот же магазин.")), 0); }

        Магазин слитый  = hge.Магазины.FirstOrDefault(м => м.Ид == изЧего);
        Магазин главный = hge.Магазины.FirstOrDefault(м => м.Ид == воЧто);
        if (слитый is null || главный is null) { return new ИтогОбъединения(ИтогЗаписи.Плохо(new Возражение("изЧего", "Магазин не найден.")), 0); }

        using IDbContextTransaction? транзакция = hge.Database.CurrentTransaction is null ? hge.Database.BeginTransaction() : null;
        // The transaction opened just above exists only when none was running; otherwise the
        // caller commits. Disposing it without Commit rolls back everything below. Operations are
        // found without tracking and changed by id through Пачками.
        var операции = hge.Операции.AsNoTracking().Where(о => о.МагазинИд == изЧего).Select(о => о.Ид).ToList();
        Пачками.Поправить<Операция>(hge, операции.Select(ид => (ид, ид)).ToList(), о => о.МагазинИд = воЧто, false);

        // The merged record is looked up again after the batch step; this instance is the one
        // removed at the end.
        слитый = hge.Магазины.First(м => м.Ид == изЧего);

        var повторения = hge.Повторения.Where(п => п.МагазинИд == изЧего).ToList();
        foreach (Повторение повторение in повторения) { повторение.МагазинИд = воЧто; }

        var строки = hge.СтрокиСценариев.Where(с => с.МагазинИд == изЧего).ToList();
        foreach (СтрокаСценария строка in строки) { строка.МагазинИд = воЧто; }

        // Pets refer to their clinic through the shop list, so they follow the kept shop.
        var питомцы = hge.Питомцы.Where(п => п.КлиникаИд == изЧего).ToList();
        foreach (Питомец питомец in питомцы) { питомец.КлиникаИд = воЧто; }

        var здесь = hge.ЛюдиСемьи.Where(ч => ч.МестоИд == изЧего).ToList();
        foreach (ЧеловекСемьи чел in здесь) { чел.МестоИд = воЧто; }
        var занятия = hge.ЗанятияСемьи.Where(з => з.МестоИд == изЧего).ToList();
        foreach (ЗанятиеСемьи занятие in занятия) { занятие.МестоИд = воЧто; }

        // Nested records are moved before the removal, so none is left pointing at the deleted
        // folder.
        ПеренестиВложенные(hge.Магазины, изЧего, воЧто);
        hge.Магазины.Remove(слитый);
        hge.SaveChanges();
        транзакция?.Commit();

        // The count comes from the ids read before the change. Scenarios are counted once each,
        // however many of their rows were moved.
        return new ИтогОбъединения(ИтогЗаписи.Хорошо(воЧто), операции.Count)
        {
            Правил    = повторения.Count,
            Сценариев = строки.Select(с => с.СценарийИд).Distinct().Count(),
        };
    }

    /// <summary>На сколько операций влияет магазин — чтобы ясно показать, что перейдёт при удалении или объединении.</summary>
    public int ОперацийУМагазина(Guid ид) => hge.Операции.Count(о => о.МагазинИд == ид);

    // ------------------------------------------------------------------- контакты

    /// <summary>Завести контакт.</summary>
    /// <param name="группаИд">В какую папку класть новый контакт; <c>null</c> — наверх.</param>
    public ИтогЗаписи СоздатьКонтакт(string название, ВидКонтакта вид, string примечание = null, string значок = null,
        Guid? группаИд = null)
    {
        if (группаИд is Guid г && !hge.Контакты.Any(к => к.Ид == г))
        {
            return ИтогЗаписи.Плохо(new Возражение("группаИд", "Группа контакта не найдена."));
        }
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У контакта должно быть название."));
        }
        if (hge.Контакты.Any(к => к.Название == название))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Контакт «{название}» уже есть."));
        }

        var новый = new Контакт
        {
            Название   = название,
            Вид        = вид,
            Примечание = Почистить(примечание),
            Значок     = Почистить(значок),
            Порядок    = ПорядокНового(hge.Контакты.Select(к => к.Порядок)),
            РодительИд = группаИд,
        };
        hge.Контакты.Add(новый);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(новый.Ид);
    }

    /// <summary>Изменить контакт: название, вид, примечание, значок.</summary>
    public ИтогЗаписи ИзменитьКонтакт(Guid ид, string название, ВидКонтакта вид, string примечание, string значок = null)
    {
        Контакт контакт = hge.Контакты.FirstOrDefault(к => к.Ид == ид);
        if (контакт is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Контакт не найден."));
        }
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У контакта должно быть название."));
        }
        if (hge.Контакты.Any(к => к.Название == название && к.Ид != ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Контакт «{название}» уже есть."));
        }

        контакт.Название   = название;
        контакт.Вид        = вид;
        контакт.Примечание = Почистить(примечание);
        контакт.Значок     = Почистить(значок);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Убрать контакт в архив (или вернуть).</summary>
    public ИтогЗаписи АрхивироватьКонтакт(Guid ид, bool архив = true)
        => Пометить(hge.Контакты.FirstOrDefault(к => к.Ид == ид), "Контакт не найден.", запись => запись.Архивный = архив);

    /// <summary>Удалить контакт — только когда по нему нет операций и он нигде больше не нужен.</summary>
    public ИтогЗаписи УдалитьКонтакт(Guid ид)
    {
        Контакт контакт = hge.Контакты.FirstOrDefault(к => к.Ид == ид);
        if (контакт is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Контакт не найден."));
        }
        if (ОперацийУКонтакта(ид) > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "По контакту есть операции. Его можно убрать в архив или объединить с другим."));
        }
        string где = ГдеНужен(Поле.Контакт, ид);
        if (где is not null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                $"«{контакт.Название}» стоит в {где}. Поменяйте его там — или уберите контакт в архив, или объедините с другим: при объединении правила и сценарии перейдут сами."));
        }

        ИтогЗаписи внутри = ВложеноВ(hge.Контакты, ид, контакт.Название);
        if (внутри is not null) { return внутри; }

        hge.Контакты.Remove(контакт);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Объединить: операции, правила, сценарии, занятия и карточки семьи перейдут на <paramref name="воЧто"/>, а
    /// <paramref name="изЧего"/> пропадёт. В одну транзакцию.</summary>
    public ИтогОбъединения ОбъединитьКонтакты(Guid изЧего, Guid воЧто)
    {
        if (изЧего == воЧто) { return new ИтогОбъединения(ИтогЗаписи.Плохо(new Возражение("воЧто", "Это один и тот же контакт.")), 0); }

        Контакт слитый  = hge.Контакты.FirstOrDefault(к => к.Ид == изЧего);
        Контакт главный = hge.Контакты.FirstOrDefault(к => к.Ид == воЧто);
        if (слитый is null || главный is null) { return new ИтогОбъединения(ИтогЗаписи.Плохо(new Возражение("изЧего", "Контакт не найден.")), 0); }

        using IDbContextTransaction? транзакция = hge.Database.CurrentTransaction is null ? hge.Database.BeginTransaction() : null;
        // The same transaction rule and batch step apply as for shops.
        var операции = hge.Операции.AsNoTracking().Where(о => о.КонтактИд == изЧего).Select(о => о.Ид).ToList();
        Пачками.Поправить<Операция>(hge, операции.Select(ид => (ид, ид)).ToList(), о => о.КонтактИд = воЧто, false);

        слитый = hge.Контакты.First(к => к.Ид == изЧего);

        var повторения = hge.Повторения.Where(п => п.КонтактИд == изЧего).ToList();
        foreach (Повторение повторение in повторения) { повторение.КонтактИд = воЧто; }

        var строки = hge.СтрокиСценариев.Where(с => с.КонтактИд == изЧего).ToList();
        foreach (СтрокаСценария строка in строки) { строка.КонтактИд = воЧто; }

        var занятия = hge.ЗанятияСемьи.Where(з => з.КонтактИд == изЧего).ToList();
        foreach (ЗанятиеСемьи занятие in занятия) { занятие.КонтактИд = воЧто; }

        // One person can reference the merged contact both as doctor and as payer, so each field
        // is checked separately.
        var люди = hge.ЛюдиСемьи.Where(ч => ч.ВрачИд == изЧего || ч.КонтактИд == изЧего).ToList();
        foreach (ЧеловекСемьи чел in люди)
        {
            if (чел.ВрачИд == изЧего) { чел.ВрачИд = воЧто; }
            if (чел.КонтактИд == изЧего) { чел.КонтактИд = воЧто; }
        }
        var семьи = hge.СемьиКлассов.Where(с => с.КонтактИд == изЧего).ToList();
        foreach (СемьяКласса семья in семьи) { семья.КонтактИд = воЧто; }

        ПеренестиВложенные(hge.Контакты, изЧего, воЧто);

        hge.Контакты.Remove(слитый);
        hge.SaveChanges();
        транзакция?.Commit();

        return new ИтогОбъединения(ИтогЗаписи.Хорошо(воЧто), операции.Count)
        {
            Правил    = повторения.Count,
            Сценариев = строки.Select(с => с.СценарийИд).Distinct().Count(),
        };
    }

    /// <summary>На сколько операций влияет контакт — чтобы ясно показать, что перейдёт при удалении или объединении.</summary>
    public int ОперацийУКонтакта(Guid ид) => hge.Операции.Count(о => о.КонтактИд == ид);

    /// <summary>Положить контакт в папку; <c>null</c> — наверх.</summary>
    public ИтогЗаписи ПереместитьКонтакт(Guid ид, Guid? группаИд)
        => Переместить(hge.Контакты, ид, группаИд, "Контакт");

    /// <summary>Положить магазин в папку; <c>null</c> — наверх.</summary>
    public ИтогЗаписи ПереместитьМагазин(Guid ид, Guid? группаИд)
        => Переместить(hge.Магазины, ид, группаИд, "Место");

    /// <summary>Положить участника в папку; <c>null</c> — наверх.</summary>
    public ИтогЗаписи ПереместитьУчастника(Guid ид, Guid? группаИд)
        => Переместить(hge.Участники, ид, группаИд, "Участник");

    private ИтогЗаписи Переместить<T>(DbSet<T> набор, Guid ид, Guid? группаИд, string кто)
        where T : class, IВложенный
    {
        T? запись = набор.FirstOrDefault(к => к.Ид == ид);
        if (запись is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", кто + " не найден."));
        }
        if (группаИд is Guid г)
        {
            if (г == ид)
            {
                return ИтогЗаписи.Плохо(new Возражение("группаИд", кто + " не может быть группой сам себе."));
            }
            T? папка = набор.FirstOrDefault(к => к.Ид == г);
            if (папка is null)
            {
                return ИтогЗаписи.Плохо(new Возражение("группаИд", "Группа не найдена."));
            }
            // The ring check uses an untracked copy of the whole list.
            if (ДеревоСправочника.СВложенными(набор.AsNoTracking().ToList(), ид).Contains(г))
            {
                return ИтогЗаписи.Плохо(new Возражение("группаИд",
                    $"«{папка.Название}» сам внутри «{запись.Название}» — так вышло бы кольцо. " +
                    $"Сначала перенесите «{папка.Название}» наверх."));
            }
        }
        // уже там
        if (запись.РодительИд == группаИд) { return ИтогЗаписи.Хорошо(ид); }
        запись.РодительИд = группаИд;
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Возражение, если в записи ещё лежат вложенные — иначе они остались бы без папки.</summary>
    private static ИтогЗаписи? ВложеноВ<T>(DbSet<T> набор, Guid ид, string название) where T : class, IВложенный
    {
        // Only direct children are counted.
        int дети = набор.Count(к => к.РодительИд == ид);
        if (дети <= 0) { return null; }
        return ИтогЗаписи.Плохо(new Возражение("ид",
            $"В «{название}» вложено записей: {дети}. Сначала перенесите их в другую группу или наверх («Переместить в…»)."));
    }

    /// <summary>Вложенные в слитую запись переходят к оставшейся.</summary>
    private static void ПеренестиВложенные<T>(DbSet<T> набор, Guid изЧего, Guid воЧто) where T : class, IВложенный
    {
        T слитый = набор.First(к => к.Ид == изЧего);
        T куда   = набор.First(к => к.Ид == воЧто);
        // оставшаяся лежала внутри слитой — она встаёт на место слитой, иначе вышло бы кольцо
        if (ДеревоСправочника.СВложенными(набор.AsNoTracking().ToList(), изЧего).Contains(воЧто))
        {
            куда.РодительИд = слитый.РодительИд;
        }
        // The kept record is left out, so it never becomes its own parent.
        foreach (T вложенный in набор.Where(к => к.РодительИд == изЧего && к.Ид != воЧто).ToList())
        {
            вложенный.РодительИд = воЧто;
        }
    }

    /// <summary>Сколько контактов ещё держат папку в примечании, как в старой версии.</summary>
    public int КонтактовСПапкойСтаройВерсии()
        => hge.Контакты.AsNoTracking()
              .Where(к => к.Примечание != null)
              .Select(к => к.Примечание)
              .ToList()
              .Count(п => ДеревоСправочника.ПапкаИзПримечания(п).HasValue);

    /// <summary>Разложить контакты по папкам из примечаний старой версии: сколько папок заведено и сколько контактов разложено.</summary>
    public (int, int) РазложитьПоПапкамСтаройВерсии()
    {
        using IDbContextTransaction? транзакция = hge.Database.CurrentTransaction is null ? hge.Database.BeginTransaction() : null;
        // A transaction is opened only when none is running. Folders created in this run are added
        // to все, so a later contact with the same mark reuses the folder instead of creating
        // another.
        List<Контакт> все = hge.Контакты.ToList();
        int заведено = 0;
        int разложено = 0;
        foreach (Контакт контакт in все.ToList())
        {
            if (ДеревоСправочника.ПапкаИзПримечания(контакт.Примечание) is not { } пометка) { continue; }

            // Folder names are matched case-insensitively, in the current culture.
            Контакт? папка = все.FirstOrDefault(к =>
                string.Equals(к.Название, пометка.Item1, StringComparison.CurrentCultureIgnoreCase));
            if (папка is null)
            {
                папка = new Контакт
                {
                    Название = пометка.Item1,
                    Вид      = default,
                    Порядок  = ПорядокНового(hge.Контакты.Select(к => к.Порядок)),
                };
                hge.Контакты.Add(папка);
                все.Add(папка);
                заведено++;
            }

            // The note loses its folder mark even when the contact is not moved below.
            контакт.Примечание = пометка.Item2;
            // A contact that is its own folder, or would close a ring, keeps its place.
            if (папка.Ид != контакт.Ид && !ДеревоСправочника.СВложенными(все, контакт.Ид).Contains(папка.Ид))
            {
                контакт.РодительИд = папка.Ид;
                разложено++;
            }
        }
        hge.SaveChanges();
        транзакция?.Commit();
        return (заведено, разложено);
    }

    // ------------------------------------------------------------------- участники

    /// <summary>Завести участника семьи.</summary>
    public ИтогЗаписи СоздатьУчастника(string название, string цвет = null, string значок = null)
    {
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У участника должно быть имя."));
        }
        if (hge.Участники.Any(у => у.Название == название))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Участник «{название}» уже есть."));
        }

        var новый = new Участник
        {
            Название = название,
            Цвет     = Почистить(цвет),
            Значок   = Почистить(значок),
            Порядок  = (hge.Участники.Select(у => (int?)у.Порядок).Max() ?? -1) + 1,
        };
        hge.Участники.Add(новый);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(новый.Ид);
    }

    /// <summary>Изменить участника: имя, цвет, значок и, если задано, отметку «по умолчанию».</summary>
    public ИтогЗаписи ИзменитьУчастника(Guid ид, string название, string цвет, string значок = null, bool? поУмолчанию = null)
    {
        Участник участник = hge.Участники.FirstOrDefault(у => у.Ид == ид);
        if (участник is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Участник не найден."));
        }
        название = Почистить(название) ?? string.Empty;
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У участника должно быть имя."));
        }
        if (hge.Участники.Any(у => у.Название == название && у.Ид != ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("название", $"Участник «{название}» уже есть."));
        }

        участник.Название = название;
        участник.Цвет     = Почистить(цвет);
        участник.Значок   = Почистить(значок);
        if (поУмолчанию is bool отметка)
        {
            ОтметитьПоУмолчанию(участник, отметка);
        }
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>По умолчанию бывает только один участник, и не архивный.</summary>
    private void ОтметитьПоУмолчанию(Участник участник, bool отметка)
    {
        // An archived participant is never marked as default; the request quietly becomes
        // "unmark".
        if (отметка && участник.Архивный) { отметка = false; }
        if (отметка)
        {
            foreach (Участник другой in hge.Участники.Where(у => у.ПоУмолчанию && у.Ид != участник.Ид))
            {
                другой.ПоУмолчанию = false;
            }
        }
        участник.ПоУмолчанию = отметка;
    }

    /// <summary>Назначить участника по умолчанию; <c>null</c> — снять отметку со всех.</summary>
    public void НазначитьПоУмолчанию(Guid? ид)
    {
        // All other marks are cleared first. For an unknown or archived id, this leaves no default
        // at all.
        foreach (Участник другой in hge.Участники.Where(у => у.ПоУмолчанию && у.Ид != ид))
        {
            другой.ПоУмолчанию = false;
        }
        if (ид is Guid кто)
        {
            Участник участник = hge.Участники.FirstOrDefault(у => у.Ид == кто);
            if (участник is not null) { ОтметитьПоУмолчанию(участник, true); }
        }
        hge.SaveChanges();
    }

    /// <summary>Участник по умолчанию, если он есть и не в архиве.</summary>
    public Guid? УчастникПоУмолчанию()
        => hge.Участники.AsNoTracking().FirstOrDefault(у => у.ПоУмолчанию && !у.Архивный)?.Ид;

    /// <summary>Поставить аватарку участнику; пустые данные — убрать её.</summary>
    public ИтогЗаписи ПоставитьАватар(Guid ид, byte[] данные, string типСодержимого)
    {
        // The participant must exist before any size check.
        if (!hge.Участники.Any(у => у.Ид == ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Участник не найден."));
        }
        // The limit is 2 × 1024 × 1024 bytes.
        if (данные is not null && данные.Length > НаибольшийАватар)
        {
            return ИтогЗаписи.Плохо(new Возражение("данные",
                "Картинка больше двух мегабайт. Это аватарка, а не фотоальбом — уменьшите её."));
        }

        АватарУчастника аватар = hge.АватарыУчастников.FirstOrDefault(а => а.Ид == ид);
        // Null and empty data both remove the avatar. The avatar row uses the participant's id as
        // its key.
        if (данные is null || данные.Length == 0)
        {
            if (аватар is not null) { hge.АватарыУчастников.Remove(аватар); }
        }
        else if (аватар is null)
        {
            hge.АватарыУчастников.Add(new АватарУчастника { Ид = ид, Данные = данные, ТипСодержимого = типСодержимого });
        }
        else
        {
            аватар.Данные = данные;
            аватар.ТипСодержимого = типСодержимого;
        }
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Картинка аватарки участника или <c>null</c>.</summary>
    public byte[] Аватар(Guid ид)
        => hge.АватарыУчастников.AsNoTracking().Where(а => а.Ид == ид).Select(а => а.Данные).FirstOrDefault();

    /// <summary>У кого из участников есть аватарка.</summary>
    public HashSet<Guid> КтоСАватаром()
        => hge.АватарыУчастников.AsNoTracking().Select(а => а.Ид).ToHashSet();

    /// <summary>Убрать участника в архив (или вернуть). Архивный не бывает участником по умолчанию.</summary>
    public ИтогЗаписи АрхивироватьУчастника(Guid ид, bool архив = true)
        => Пометить(hge.Участники.FirstOrDefault(у => у.Ид == ид), "Участник не найден.", запись =>
        {
            запись.Архивный = архив;
            // Archiving clears the default mark; restoring from the archive does not bring it
            // back.
            if (архив) { запись.ПоУмолчанию = false; }
        });

    /// <summary>Удалить участника — только когда по нему нет операций и он нигде больше не нужен.</summary>
    public ИтогЗаписи УдалитьУчастника(Guid ид)
    {
        Участник участник = hge.Участники.FirstOrDefault(у => у.Ид == ид);
        if (участник is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Участник не найден."));
        }
        if (ОперацийУУчастника(ид) > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "По участнику есть операции. Его можно только убрать в архив."));
        }
        string где = ГдеНужен(Поле.Участник, ид);
        if (где is not null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                $"«{участник.Название}» стоит в {где}. Поменяйте его там — или уберите участника в архив."));
        }

        ИтогЗаписи внутри = ВложеноВ(hge.Участники, ид, участник.Название);
        if (внутри is not null) { return внутри; }

        hge.Участники.Remove(участник);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>На сколько операций влияет участник.</summary>
    public int ОперацийУУчастника(Guid ид) => hge.Операции.Count(о => о.УчастникИд == ид);

    // ------------------------------------------------------------------- услуги
    private static readonly (string Обозначение, string Название, int Знаков, string[] Синонимы)[] МерыУслуг =
    {
        ("кВт·ч", "Киловатт-час",    2, new[] { "кВт" }),
        ("м³",    "Кубический метр", 3, new[] { "м3", "куб" }),
        ("Гкал",  "Гигакалория",     3, Array.Empty<string>()),
        ("м²",    "Квадратный метр", 2, new[] { "м2", "кв.м", "квм" }),
    };

    /// <summary>Единица измерения для вида счётчика: кВт·ч, м³, Гкал. <c>null</c>, если у вида её нет.</summary>
    public Guid? МераСчётчика(ВидСчётчика вид) => вид switch
    {
        ВидСчётчика.Электричество => МераУслуги("кВт·ч"),
        ВидСчётчика.Тепло         => МераУслуги("Гкал"),
        ВидСчётчика.Абонемент     => null,
        _                         => МераУслуги("м³"),
    };

    /// <summary>Единица услуги по обозначению: уже заведённая или новая. <c>null</c>, если такой услуги не знаем.</summary>
    public Guid? МераУслуги(string обозначение)
    {
        string ключ = СлужбаИмпортаЧеков.КлючМеры(обозначение);
        var стандарт = МерыУслуг
            .FirstOrDefault(м => СлужбаИмпортаЧеков.КлючМеры(м.Обозначение) == ключ
                              || м.Синонимы.Any(п => СлужбаИмпортаЧеков.КлючМеры(п) == ключ));
        // FirstOrDefault on an array of value tuples returns the default tuple, whose Обозначение
        // is null. That is how "no such service" shows up.
        if (стандарт.Обозначение is null) { return null; }

        var единицы = hge.ЕдиницыИзмерения.AsNoTracking().ToList();
        string ключСтандарта = СлужбаИмпортаЧеков.КлючМеры(стандарт.Обозначение);
        // The lookup runs in three steps: first an active unit with the same key; then an active
        // unit whose symbol starts with one of the synonyms; last, any unit with exactly this
        // symbol, archived ones included. The last step matters because СоздатьМеру refuses a
        // symbol that already exists, even on an archived unit.
        ЕдиницаИзмерения? готовая = единицы.Where(е => !е.Архивная)
                                          .FirstOrDefault(е => СлужбаИмпортаЧеков.КлючМеры(е.Обозначение) == ключСтандарта)
                 ?? единицы.Where(е => !е.Архивная)
                           .FirstOrDefault(е => стандарт.Синонимы.Any(п =>
                               е.Обозначение.StartsWith(п, StringComparison.CurrentCultureIgnoreCase)))
                 ?? единицы.FirstOrDefault(е => е.Обозначение == стандарт.Обозначение);
        if (готовая is not null) { return готовая.Ид; }

        ИтогЗаписи итог = СоздатьМеру(стандарт.Обозначение, стандарт.Название, стандарт.Знаков);
        // This is null when creation is refused.
        return итог.Запись;
    }

    // ------------------------------------------------------------- единицы измерения

    /// <summary>Завести единицу. Обозначение — короткое и уникальное: «л», «кг», «шт».</summary>
    public ИтогЗаписи СоздатьМеру(string обозначение, string название, int знаков)
    {
        // All objections are collected at once, while the edit methods return at the first one.
        var возражения = new List<Возражение>();
        обозначение = Почистить(обозначение) ?? string.Empty;
        название = Почистить(название) ?? string.Empty;

        if (обозначение.Length == 0)
        {
            возражения.Add(new Возражение("обозначение", "Нужно короткое обозначение: «л», «кг», «шт»."));
        }
        else if (hge.ЕдиницыИзмерения.Any(е => е.Обозначение == обозначение))
        {
            возражения.Add(new Возражение("обозначение", $"Единица «{обозначение}» уже есть."));
        }
        if (название.Length == 0)
        {
            возражения.Add(new Возражение("название", "У единицы измерения должно быть название."));
        }
        if (знаков < 0 || знаков > 6)
        {
            возражения.Add(new Возражение("знаков", "Знаков после запятой бывает от нуля до шести."));
        }
        if (возражения.Count > 0) { return new ИтогЗаписи(null, возражения); }

        var новая = new ЕдиницаИзмерения
        {
            Обозначение = обозначение, Название = название, ЗнаковПослеЗапятой = знаков,
            Порядок = (hge.ЕдиницыИзмерения.Select(е => (int?)е.Порядок).Max() ?? -1) + 1,
        };
        hge.ЕдиницыИзмерения.Add(новая);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(новая.Ид);
    }

    /// <summary>Изменить единицу. <paramref name="знаков"/> (<c>null</c> — не трогать): при смене числа знаков
    /// количества в разбиениях и в составе правил календаря пересчитываются в одной транзакции.</summary>
    public ИтогЗаписи ИзменитьМеру(Guid ид, string обозначение, string название, int? знаков = null)
    {
        ЕдиницаИзмерения единица = hge.ЕдиницыИзмерения.FirstOrDefault(е => е.Ид == ид);
        if (единица is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Единица измерения не найдена."));
        }

        обозначение = Почистить(обозначение) ?? string.Empty;
        название = Почистить(название) ?? string.Empty;

        if (обозначение.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("обозначение", "Нужно короткое обозначение: «л», «кг», «шт»."));
        }
        if (hge.ЕдиницыИзмерения.Any(е => е.Обозначение == обозначение && е.Ид != ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("обозначение", $"Единица «{обозначение}» уже есть."));
        }
        if (название.Length == 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("название", "У единицы измерения должно быть название."));
        }

        IDbContextTransaction? транзакция = null;
        try
        {
            if (знаков is int новых && новых != единица.ЗнаковПослеЗапятой)
            {
                // The 0..6 range is checked only when the number of places actually changes. An
                // unchanged value is never rechecked.
                if (новых < 0 || новых > 6)
                {
                    return ИтогЗаписи.Плохо(new Возражение("знаков", "Знаков после запятой бывает от нуля до шести."));
                }

                int было = единица.ЗнаковПослеЗапятой;
                // A transaction is opened only when none is running. With an outer transaction,
                // committing or rolling back is left to the caller.
                транзакция = hge.Database.CurrentTransaction is null ? hge.Database.BeginTransaction() : null;

                var строки = hge.Разбиения.AsNoTracking()
                    .Where(р => р.ЕдиницаИзмеренияИд == ид && р.Количество != null)
                    .Select(р => new { р.Ид, р.ОперацияИд })
                    .AsEnumerable()
                    .Select(р => (р.Ид, р.ОперацияИд))
                    .ToList();
                // Quantities are whole numbers scaled by 10 to the number of decimal places, so
                // they are rescaled here. Going from 3 to 2 places, 12345 (12.345) becomes 1235,
                // because 1234.5 rounds away from zero; -12345 becomes -1235. Going from 3 to 5
                // places, 12345 becomes 1234500. Only the rows picked just above are touched, as
                // (row id, operation id) pairs.
                Пачками.Поправить<СтрокаРазбиения>(hge, строки,
                    р => р.Количество = ScaleQuantity(р.Количество!.Value, было, новых), false);

                // состав правил календаря лежит в JSON — пересчитываем его отдельно
                единица = hge.ЕдиницыИзмерения.First(е => е.Ид == ид);
                // The rule composition is stored as JSON and has no column to filter on. Every
                // rule with a composition is loaded, and a rule is rewritten only when one of its
                // lines uses this unit and has a quantity.
                foreach (Повторение повторение in hge.Повторения.Where(п => п.Состав != null).ToList())
                {
                    List<СтрокаСоставаПравила> состав = СлужбаПовторений.Состав(повторение);
                    if (состав is { Count: > 0 }
                        && состав.Any(с => с.ЕдиницаИзмеренияИд == ид && с.Количество.HasValue))
                    {
                        повторение.Состав = СлужбаПовторений.СоставВJson(состав
                            .Select(с => с.ЕдиницаИзмеренияИд == ид && с.Количество is long количество
                                ? с with { Количество = ScaleQuantity(количество, было, новых) }
                                : с)
                            .ToList());
                    }
                }
                // The new number of places is stored only after both rescaling steps, in the same
                // SaveChanges as the name and symbol.
                единица.ЗнаковПослеЗапятой = новых;
            }

            единица.Обозначение = обозначение;
            единица.Название = название;
            hge.SaveChanges();
            транзакция?.Commit();
            return ИтогЗаписи.Хорошо(ид);
        }
        catch when (транзакция is not null)
        {
            // When this method opened the transaction, disposing it in finally rolls it back.
            // Clearing the tracker drops the rescaled quantities still held in memory, so a later
            // SaveChanges on this context cannot write them again. When the caller owns the
            // transaction, транзакция is null, so nothing is cleared here and the caller decides
            // what happens.
            hge.ChangeTracker.Clear();
            throw;
        }
        finally
        {
            транзакция?.Dispose();
        }
    }

    /// <summary>Убрать единицу в архив (или вернуть).</summary>
    public ИтогЗаписи АрхивироватьМеру(Guid ид, bool архив = true)
        => Пометить(hge.ЕдиницыИзмерения.FirstOrDefault(е => е.Ид == ид), "Единица измерения не найдена.", запись => запись.Архивная = архив);

    /// <summary>Удалить единицу. Можно только когда она нигде не нужна — иначе сказать почему.</summary>
    public ИтогЗаписи УдалитьМеру(Guid ид)
    {
        ЕдиницаИзмерения единица = hge.ЕдиницыИзмерения.FirstOrDefault(е => е.Ид == ид);
        if (единица is null)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "Единица измерения не найдена."));
        }
        // Archived goods and counters also block deletion; they are listed with a suffix.
        if (КоличествУМеры(ид) > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид", "В этой единице уже записаны количества. Её можно только убрать в архив."));
        }

        if (hge.Статьи.Any(с => с.ЕдиницаИзмеренияПоУмолчаниюИд == ид))
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                "Единица стоит по умолчанию у статьи. Сначала уберите её оттуда."));
        }
        var товары = hge.Товары.AsNoTracking().Where(т => т.ЕдиницаИзмеренияИд == ид)
            .Select(т => т.Название + (т.Архивный ? " (в архиве)" : string.Empty)).ToList();
        if (товары.Count > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                $"В этой единице считается {(товары.Count == 1 ? "товар " : "товары ")}" +
                $"{Имена(товары)}. Сначала поменяйте единицу у {(товары.Count == 1 ? "него" : "них")} — " +
                "или уберите её в архив."));
        }
        var счётчики = hge.Счётчики.AsNoTracking().Where(с => с.ЕдиницаИзмеренияИд == ид)
            .Select(с => с.Название + (с.Архивный ? " (снят)" : string.Empty)).ToList();
        if (счётчики.Count > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                $"Это мера {(счётчики.Count == 1 ? "счётчика " : "счётчиков ")}{Имена(счётчики)}. " +
                "Сначала поменяйте её в карточке счётчика — или уберите единицу в архив."));
        }
        // состав правила лежит в JSON, внешнего ключа на единицу нет — смотрим отдельно
        var повторения = hge.Повторения.AsNoTracking().Where(п => п.Состав != null).ToList()
            .Where(п => (СлужбаПовторений.Состав(п) ?? new List<СтрокаСоставаПравила>()).Any(с => с.ЕдиницаИзмеренияИд == ид))
            .Select(п => п.Название)
            .Distinct().ToList();
        if (повторения.Count > 0)
        {
            return ИтогЗаписи.Плохо(new Возражение("ид",
                $"В этой единице записано количество в {(повторения.Count == 1 ? "правиле календаря " : "правилах календаря ")}" +
                $"{Имена(повторения)}. Её можно только убрать в архив."));
        }

        hge.ЕдиницыИзмерения.Remove(единица);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>В скольких строках разбиения записана единица — для подсказки при удалении.</summary>
    public int КоличествУМеры(Guid ид) => hge.Разбиения.Count(р => р.ЕдиницаИзмеренияИд == ид);

    /// <summary>Где ещё стоит запись: правила календаря, сценарии, а у контакта и магазина — и семья. <c>null</c>, если нигде.</summary>
    private string? ГдеНужен(Поле поле, Guid ид)
    {
        // Only rules and scenarios are checked for participants; family references are checked
        // for contacts and shops.
        IQueryable<Повторение> повторения = поле switch
        {
            Поле.Магазин => hge.Повторения.AsNoTracking().Where(п => п.МагазинИд == ид),
            Поле.Контакт => hge.Повторения.AsNoTracking().Where(п => п.КонтактИд == ид),
            _            => hge.Повторения.AsNoTracking().Where(п => п.УчастникИд == ид),
        };
        IQueryable<СтрокаСценария> строки = поле switch
        {
            Поле.Магазин => hge.СтрокиСценариев.AsNoTracking().Where(с => с.МагазинИд == ид),
            Поле.Контакт => hge.СтрокиСценариев.AsNoTracking().Where(с => с.КонтактИд == ид),
            _            => hge.СтрокиСценариев.AsNoTracking().Where(с => с.УчастникИд == ид),
        };

        var правила = повторения.Select(п => п.Название).Distinct().ToList();
        var сценарии = строки
            .Join(hge.Сценарии.AsNoTracking(), с => с.СценарийИд, сц => сц.Ид, (с, сц) => сц.Название)
            .Distinct().ToList();

        var где = new List<string>();
        // Names are shortened for messages: five names give «a», «b», «c» и ещё 2.
        if (правила.Count > 0) { где.Add((правила.Count == 1 ? "правиле календаря " : "правилах календаря ") + Имена(правила)); }
        if (сценарии.Count > 0) { где.Add((сценарии.Count == 1 ? "сценарии " : "сценариях ") + Имена(сценарии)); }
        if (поле == Поле.Контакт)
        {
            var занятия = hge.ЗанятияСемьи.AsNoTracking().Where(з => з.КонтактИд == ид)
                .Select(з => з.Название).Distinct().ToList();
            var врачи = hge.ЛюдиСемьи.AsNoTracking().Where(ч => ч.ВрачИд == ид)
                .Select(ч => ч.Название).Distinct().ToList();
            var плательщики = hge.ЛюдиСемьи.AsNoTracking().Where(ч => ч.КонтактИд == ид)
                .Select(ч => ч.Название).Distinct().ToList();
            var кассы = (from с in hge.СемьиКлассов.AsNoTracking()
                         join к in hge.КассыКлассов.AsNoTracking() on с.КассаИд equals к.Ид
                         where с.КонтактИд == ид
                         select к.Название).Distinct().ToList();
            if (занятия.Count > 0) { где.Add((занятия.Count == 1 ? "занятии " : "занятиях ") + Имена(занятия) + " в «Семье»"); }
            if (врачи.Count > 0) { где.Add("карточке " + Имена(врачи) + " в «Семье» (лечащий врач)"); }
            if (плательщики.Count > 0) { где.Add("карточке " + Имена(плательщики) + " в «Семье» (кто платит за ученика)"); }
            if (кассы.Count > 0) { где.Add("списке общей кассы " + Имена(кассы)); }
        }
        if (поле == Поле.Магазин)
        {
            int питомцев = hge.Питомцы.AsNoTracking().Count(п => п.КлиникаИд == ид);
            var люди = hge.ЛюдиСемьи.AsNoTracking().Where(ч => ч.МестоИд == ид)
                .Select(ч => ч.Название).Distinct().ToList();
            var занятия = hge.ЗанятияСемьи.AsNoTracking().Where(з => з.МестоИд == ид)
                .Select(з => з.Название).Distinct().ToList();
            if (питомцев > 0) { где.Add((питомцев == 1 ? "карточке питомца" : $"карточках питомцев ({питомцев})") + " в «Питомцах» (клиника)"); }
            if (люди.Count > 0) { где.Add("карточке " + Имена(люди) + " в «Семье»"); }
            if (занятия.Count > 0) { где.Add((занятия.Count == 1 ? "занятии " : "занятиях ") + Имена(занятия) + " в «Семье»"); }
        }
        // The places are joined with " и " into one message; null means the record is free.
        return где.Count > 0 ? string.Join(" и ", где) : null;
    }

    /// <summary>Первые три имени в кавычках и сколько осталось за скобками.</summary>
    private static string Имена(List<string> имена)
        => string.Join(", ", имена.Take(3).Select(и => "«" + и + "»"))
           + (имена.Count > 3 ? $" и ещё {имена.Count - 3}" : string.Empty);

    private ИтогЗаписи Пометить<Т>(Т? запись, string нету, Action<Т> пометить) where Т : Запись
    {
        // A missing record gives an objection; otherwise the change is applied and saved at once.
        if (запись is null) { return ИтогЗаписи.Плохо(new Возражение("ид", нету)); }
        пометить(запись);
        hge.SaveChanges();
        return ИтогЗаписи.Хорошо(запись.Ид);
    }

    /// <summary>
    /// Text that is blank or only whitespace is stored as null, and other text is trimmed.
    /// </summary>
    private static string? Почистить(string? значение)
        => string.IsNullOrWhiteSpace(значение) ? null : значение.Trim();

    /// <summary>Перенумеровать записи по названию, начиная с единицы.</summary>
    internal static void RenumberByName<T>(List<T> все) where T : IСПорядком
    {
        // Ties in the name are broken by id, so the result is repeatable.
        var поПорядку = все.OrderBy(з => з.Название, StringComparer.CurrentCultureIgnoreCase)
                           .ThenBy(з => з.Ид).ToList();
        for (int и = 0; и < поПорядку.Count; и++) { T запись = поПорядку[и]; запись.Порядок = и + 1; }
    }

    /// <summary>Количество при смене числа знаков после запятой: при уменьшении округляется, а не отсекается.</summary>
    internal static long ScaleQuantity(long к, int было, int стало)
        => стало <= было
            ? (long)Math.Round((decimal)к / (decimal)Math.Pow(10, было - стало), MidpointRounding.AwayFromZero)
            : к * (long)Math.Pow(10, стало - было);

    /// <summary>Какой справочник проверяем на ссылки.</summary>
    private enum Поле
    {
        Магазин,
        Контакт,
        Участник,
    }
}
