/*
 * Builds an exchange package from the given operations and writes it to the caller's stream as a
 * zip archive with one JSON entry. It first gathers the ids that the operations reference, along
 * with ids from rules, scenarios and family records in full mode. It then loads whole lookup
 * tables and widens those id sets before mapping each entity to its package record. The base Пакет
 * is built first, and in full mode it is extended with a `with` copy that adds counters, cars,
 * deadlines, pets, family, class funds and reconciliations. All reads use AsNoTracking, so the
 * context's change tracker is left as it was.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    /// <summary>Собирает пакет из операций в архив и выдаёт, сколько их вошло. <paramref name="сВидомБазы"/> —
    /// тогда же едут переключатель «только квартира» и разделы.
    /// <paramref name="справочникиЦеликом"/> укладывает в пакет справочники целиком вместо ссылок,
    /// а с ними правила, сценарии, счётчики, машины, сроки, питомцев, семью, кассы и сверки.</summary>
    private static int Выгрузить(
        КонтекстБазы база, List<Операция> операции, Stream куда, string имяБазы, string идентификаторБазы,
        bool сВложениями, bool справочникиЦеликом = false, bool сВидомБазы = false)
    {
        // Ids referenced by the operations are collected into hash sets, so an account used by
        // many movements is still exported once.
        var идыСчётов = операции.SelectMany(о => о.Движения.Select(д => д.СчётИд)).ToHashSet();
        var идыСтатей = операции.SelectMany(о => о.Разбиение.Select(р => р.СтатьяИд)).ToHashSet();
        // Project ids come from two places, the operation itself and each of its split parts;
        // nulls are dropped by OfType<Guid>.
        var идыПроектов = операции.Select(о => о.ПроектИд).OfType<Guid>()
            .Concat(операции.SelectMany(о => о.Разбиение.Select(р => р.ПроектИд)).OfType<Guid>()).ToHashSet();
        var идыМагазинов = операции.Select(о => о.МагазинИд).OfType<Guid>().ToHashSet();
        var идыКонтактов = операции.Select(о => о.КонтактИд).OfType<Guid>().ToHashSet();
        var идыУчастников = операции.Select(о => о.УчастникИд).OfType<Guid>().ToHashSet();
        // Rules and scenarios are loaded only in full mode and are empty lists otherwise, so the
        // next loop adds nothing in a partial export. Only rules whose СтавкаСчётаИд is null are
        // taken.
        var повторения = справочникиЦеликом ? база.Повторения.AsNoTracking().Where(п => п.СтавкаСчётаИд == null).ToList() : [];
        var сценарии = справочникиЦеликом ? база.Сценарии.AsNoTracking().Include(с => с.Вопросы).Include(с => с.Строки).ToList() : [];
        // Shops, contacts and participants named by rules and scenario lines are added to the
        // sets, so the package carries every name those rules point at. Item1, Item2 and Item3 are
        // the shop, contact and participant ids of the tuple, and null items are skipped.
        foreach (var акр in повторения.Select(п => (п.МагазинИд, п.КонтактИд, п.УчастникИд)).Concat(сценарии.SelectMany(с => с.Строки).Select(с => (с.МагазинИд, с.КонтактИд, с.УчастникИд))))
        { if (акр.Item1 is { } магазин) идыМагазинов.Add(магазин); if (акр.Item2 is { } контакт) идыКонтактов.Add(контакт); if (акр.Item3 is { } участник) идыУчастников.Add(участник); }
        // In full mode the places used by family members and family activities count as shops and
        // join the shop id set.
        if (справочникиЦеликом) { foreach (var место in база.ЛюдиСемьи.AsNoTracking().Select(ч => ч.МестоИд).ToList().Concat(база.ЗанятияСемьи.AsNoTracking().Select(з => з.МестоИд).ToList())) if (место is { } ид) идыМагазинов.Add(ид);
            // Contacts referenced by activities, by people (both ВрачИд and КонтактИд) and by
            // class families are added the same way. Each source is materialized by its own
            // ToList, so this step runs four separate queries.
            foreach (var контакт in база.ЗанятияСемьи.AsNoTracking().Select(з => з.КонтактИд).ToList().Concat(база.ЛюдиСемьи.AsNoTracking().Select(ч => ч.ВрачИд).ToList()).Concat(база.ЛюдиСемьи.AsNoTracking().Select(ч => ч.КонтактИд).ToList()).Concat(база.СемьиКлассов.AsNoTracking().Select(с => с.КонтактИд).ToList())) if (контакт is { } ид) идыКонтактов.Add(ид);
        }
        // Whole tables are loaded into dictionaries keyed by Ид, so the helper below can look up
        // rows that the operations do not reference directly.
        var счета = база.Счета.AsNoTracking().ToDictionary(с => с.Ид);
        var статьи = база.Статьи.AsNoTracking().ToDictionary(с => с.Ид);
        var проекты = база.Проекты.AsNoTracking().ToDictionary(п => п.Ид);
        // In full mode every account, article and project is exported, not only the referenced
        // ones.
        if (справочникиЦеликом) { идыСчётов.UnionWith(счета.Keys); идыСтатей.UnionWith(статьи.Keys); идыПроектов.UnionWith(проекты.Keys); }
        // Collects merge records for articles from rows matching the given prefix and КудаСлита.
        // The record keeps the name, parent and type as a string, and the Ид key is left at its
        // default.
        var слиятьСтатьи = Слияния(база, база.Статьи, "статья.слита.", new СлужбаСтатей(база).КудаСлита, с => new УдалениеП(с.Ид, default) { Название = с.Название, Родитель = с.РодительИд, Вид = с.Тип.ToString() });
        var слиятьСчета = Слияния(база, база.Счета, "счёт.слит.", new СлужбаСчетов(база).КудаСлит, с => new УдалениеП(с.Ид, default) { Название = с.Название, Родитель = с.РодительИд });
        // Each merge target is added to the export so the receiver can resolve ОбъединеноВ. A
        // target missing from the dictionary is skipped. An entry with a null ОбъединеноВ would
        // throw here on .Value.
        идыСтатей.UnionWith(слиятьСтатьи.Select(у => у.ОбъединеноВ!.Value).Where(статьи.ContainsKey));
        идыСчётов.UnionWith(слиятьСчета.Select(у => у.ОбъединеноВ!.Value).Where(счета.ContainsKey));
        var единицыИд = new HashSet<Guid>();
        // Units of every movement are gathered first. Units of the exported accounts are added
        // after the accounts are known.
        foreach (var ид in операции.SelectMany(о => о.Движения.Select(д => д.ЕдиницаИд))) единицыИд.Add(ид);
        // СПредками receives the id set, the full dictionary and the РодительИд selector, and the
        // rows it yields are mapped to СчётП. KeepId wraps the account's unit id.
        var пакСчита = СПредками(идыСчётов, счета, с => с.РодительИд)
            .Select(с => new СчётП(с.Ид, с.РодительИд, с.Название, с.ЭтоГруппа, KeepId(с.ЕдиницаИд), с.Вид, с.Цвет, с.Значок, с.Порядок, с.РевизияUtc) { Архивный = с.Архивный, Избранное = с.Избранное, ПорядокИзбранного = с.ПорядокИзбранного, ВнеИтогов = с.ВнеИтогов, СмыслИд = с.СмыслИд, СмыслРевизия = с.СмыслРевизияUtc, Банк = с.Банк, ДатаОкончания = с.ДатаОкончания }).ToList();
        // This must run before пакЕдиницы and the price query, which both read единицыИд. The
        // indexer assumes every yielded account id is a key in счета.
        foreach (var с in пакСчита) единицыИд.Add(счета[с.Ид].ЕдиницаИд);
        // Articles go through the same helper and selector as accounts. Unlike accounts, they add
        // no units.
        var пакСтатьи = СПредками(идыСтатей, статьи, с => с.РодительИд)
            .Select(с => new СтатьяП(с.Ид, с.РодительИд, с.Название, с.Тип, с.Цвет, с.Значок, с.Порядок, с.РевизияUtc) { Избранное = с.Избранное, ПорядокИзбранного = с.ПорядокИзбранного, СмыслИд = с.СмыслИд, СмыслРевизия = с.СмыслРевизияUtc }).ToList();
        // All meanings are loaded in Порядок order. The partial-mode filter below keeps that
        // order.
        var пакСмысла = база.Смыслы.AsNoTracking().OrderBy(с => с.Порядок).Select(с => new СмыслП(с.Ид, с.Название, с.Цвет, с.Значок, с.Порядок, с.РевизияUtc)).ToList();
        // In a partial export, meanings are cut down to those referenced by the exported articles,
        // the exported accounts or the operations' split parts.
        if (!справочникиЦеликом)
        {
            var нужные = пакСтатьи.Select(с => с.СмыслИд).Concat(пакСчита.Select(с => с.СмыслИд)).Concat(операции.SelectMany(о => о.Разбиение).Select(р => р.СмыслИд)).OfType<Guid>().ToHashSet();
            пакСмысла = пакСмысла.Where(с => нужные.Contains(с.Ид)).ToList();
        }
        // Epochs travel only in full mode. Otherwise the field stays null, and ЭпохиЕдут is null
        // as well.
        var пакЭпохи = справочникиЦеликом ? база.Эпохи.AsNoTracking().OrderBy(э => э.Начало).Select(э => new ЭпохаП(э.Ид, э.Начало, э.Название, э.РевизияUtc)).ToList() : null;
        // The code of the first unit marked Базовая, or null when there is none. It labels project
        // budgets and fills ОсновнаяВалюта.
        var кодОсновной = база.Единицы.AsNoTracking().Where(е => е.Базовая).Select(е => е.Код).FirstOrDefault();
        // The currency code is attached only to projects that have a Смета, so a project without a
        // budget sends a null code as well.
        var пакПроекты = СПредками(идыПроектов, проекты, п => п.РодительИд)
            .Select(п => new ПроектП(п.Ид, п.РодительИд, п.Название, п.Цвет, п.Примечание, п.Открыт, п.РевизияUtc, п.ДатаНачала, п.ДатаОкончания, п.Смета, п.Смета is null ? null : кодОсновной, п.Значок)).ToList();
        // Shops, contacts and participants share the ИмяП shape. Only contacts fill the fourth
        // slot, with their Вид cast to int, and participants pass Цвет where the others pass
        // Примечание.
        var пакМагазины = СПредками(идыМагазинов, база.Магазины.AsNoTracking().ToDictionary(м => м.Ид), м => м.РодительИд).Select(м => new ИмяП(м.Ид, м.Название, м.Примечание, null, м.РевизияUtc, м.РодительИд, м.ГруппаРевизияUtc)).ToList();
        var пакКонтакты = СПредками(идыКонтактов, база.Контакты.AsNoTracking().ToDictionary(к => к.Ид), к => к.РодительИд).Select(к => new ИмяП(к.Ид, к.Название, к.Примечание, (int)к.Вид, к.РевизияUtc, к.РодительИд, к.ГруппаРевизияUtc)).ToList();
        var пакУчастники = СПредками(идыУчастников, база.Участники.AsNoTracking().ToDictionary(у => у.Ид), у => у.РодительИд).Select(у => new ИмяП(у.Ид, у.Название, у.Цвет, null, у.РевизияUtc, у.РодительИд, у.ГруппаРевизияUtc)).ToList();
        // Descending order on Базовая puts the base unit first, because true sorts after false.
        var пакЕдиницы = база.Единицы.AsNoTracking().Where(е => единицыИд.Contains(е.Ид)).OrderByDescending(е => е.Базовая).Select(е => new ЕдиницаП(е.Ид, е.Код, е.Название, е.Символ, е.ЗнаковПослеЗапятой, е.Вид)).ToList();

        // Attachments are read only when сВложениями is set. They are listed per operation and
        // embedded as Base64 text in the JSON.
        var вложения = new List<ВложениеП>();
        if (сВложениями)
        {
            var службаВМин = new СлужбаВложений(база);
            foreach (var о in операции)
                foreach (var в in службаВМин.Список(КЧемуВложение.Операция, о.Ид))
                {
                    // An attachment whose bytes come back null is left out silently. Its listing
                    // entry does not reach the package.
                    var байты = службаВМин.Прочитать(в.Ид);
                    if (байты is not null) { вложения.Add(new ВложениеП(в.Ид, о.Ид, в.ИмяФайла, Convert.ToBase64String(байты))); }
                }
        }

        // Deletion tombstones do not depend on the operations list. They cover the whole database,
        // newest deletion first, capped at 20000. IgnoreQueryFilters lifts the model's global
        // filters so rows with УдаленоUtc set are reached.
        var удаления = база.Операции.AsNoTracking().IgnoreQueryFilters().Where(о => о.УдаленоUtc != null)
            .OrderByDescending(о => о.УдаленоUtc).Take(20000).Select(о => new УдалениеП(о.Ид, о.УдаленоUtc!.Value)).ToList();

        // Decimal places of the base unit. Null means there is no base unit, and then 2 is used.
        var учёт = база.Единицы.AsNoTracking().Where(е => е.Базовая).Select(е => (int?)е.ЗнаковПослеЗапятой).FirstOrDefault();
        // The divisor for stored unit prices comes from Деньги.Множитель applied to that decimal
        // count.
        var множитель = (decimal)Деньги.Множитель(учёт ?? 2);
        // AsEnumerable ends the database query here, so the division by множитель runs in memory.
        // Prices are kept only for units already in единицыИд.
        var пакУчётнойЦены = база.ЦеныЕдиниц.AsNoTracking().Where(ц => единицыИд.Contains(ц.ЕдиницаИд)).AsEnumerable()
            .Select(ц => new ЦенаП(ц.ЕдиницаИд, ц.Дата, ц.ЗаОдну / множитель, (int)ц.Источник)).ToList();

        // The package header carries format number 1, the database name and id, the machine name
        // and the UTC time of export.
        var пакет = new Пакет(1, имяБазы, идентификаторБазы, Environment.MachineName, DateTime.UtcNow,
            пакЕдиницы,
            пакСчита,
            пакСтатьи,
            пакПроекты,
            пакМагазины,
            пакКонтакты,
            пакУчастники,
            операции.Select(о => new ОперацияП(о.Ид, о.Дата, о.Вид, о.ПорядокВДне, о.Подтверждена, о.МагазинИд, о.КонтактИд, о.УчастникИд, о.ПроектИд, о.Примечание, о.РевизияUtc,
                о.Движения.Select(д => new ДвижениеП(д.Ид, д.СчётИд, д.ЕдиницаИд, д.Сумма)).ToList(),
                о.Разбиение.OrderBy(р => р.Порядок).ThenBy(р => р.Ид)
                    .Select(р => new ЧастьП(р.Ид, р.СтатьяИд, р.Сумма, р.ПроектИд, р.Количество, р.Примечание, р.ТоварИд, р.МестоИд, р.ЕдиницаИзмеренияИд, р.СмыслИд)).ToList(),
                о.Время, о.ОбщаяСтатьяИд, справочникиЦеликом ? о.ПовторениеИд : null, справочникиЦеликом ? о.ДатаПовторения : null,
                          о.СтоимостьПосле)).ToList(), вложения,
            удаления, пакУчётнойЦены)
        {
            // The apartment-only switch is read only when сВидомБазы is set and stays null
            // otherwise. The merge lists become null when empty rather than serializing as empty
            // arrays.
            ТолькоКвартира = сВидомБазы ? CybeRio.Data.Настройки.ТолькоКвартира.Включено(база) : null,
            ОсновнаяВалюта = кодОсновной,
            ИзвестныеТовары = Иды(база.Товары),
            ИзвестныеМеста = Иды(база.МестаТовара),
            ИзвестныеМеры = Иды(база.ЕдиницыИзмерения),
            УдаленияСтатей = слиятьСтатьи.Count > 0 ? слиятьСтатьи : null,
            УдаленияСчетов = слиятьСчета.Count > 0 ? слиятьСчета : null,
            УдаленияПроектов = НеПусто(Надгробия(база.Проекты, п => new УдалениеП(п.Ид, default) { Название = п.Название, Родитель = п.РодительИд })),
            УдаленияМагазинов = НеПусто(Надгробия(база.Магазины, м => new УдалениеП(м.Ид, default) { Название = м.Название })),
            УдаленияКонтактов = НеПусто(Надгробия(база.Контакты, к => new УдалениеП(к.Ид, default) { Название = к.Название })),
            УдаленияУчастников = НеПусто(Надгробия(база.Участники, у => new УдалениеП(у.Ид, default) { Название = у.Название })),
            Смыслы = пакСмысла,
            УдаленияСмыслов = справочникиЦеликом ? НеПусто(Надгробия(база.Смыслы, с => new УдалениеП(с.Ид, default) { Название = с.Название })) : null,
            СмыслыЕдут = true,
            РевизииСмыслов = true,
            Эпохи = пакЭпохи,
            УдаленияЭпох = справочникиЦеликом ? НеПусто(Надгробия(база.Эпохи, э => new УдалениеП(э.Ид, default) { Название = э.Название, Дата = э.Начало })) : null,
            ЭпохиЕдут = справочникиЦеликом ? true : null,
            РевизииГрупп = true,
            ВкладыЕдут = true,
            Сценарии = справочникиЦеликом ? сценарии.Select(с => new СценарийП(с.Ид, с.Название, с.Примечание, с.Порядок, с.Архивный, с.Избранное, с.ПорядокИзбранного, с.РевизияUtc,
                с.Вопросы.OrderBy(в => в.Порядок).Select(в => new ВопросП(в.Порядок, в.Ключ, в.Подпись, в.Умолчание)).ToList(),
                с.Строки.OrderBy(x => x.Порядок).Select(x => new СтрокаСценарияП(x.Порядок, x.Вид, x.СчётИд, x.СчётКудаИд, x.СтатьяИд, x.ПроектИд, x.МагазинИд, x.КонтактИд, x.УчастникИд, x.СуммаФормула, x.Примечание)).ToList())).ToList() : null,
            Правила = справочникиЦеликом ? повторения.Select(п => new ПравилоП(п.Ид, п.Название, п.Активно, п.ПаузаДо, п.Расписание, п.Каждые, п.ДниНедели, п.ДеньМесяца, п.Месяц, п.Перенос,
                п.ДатаНачала, п.ДатаОкончания, п.СколькоРаз, п.СценарийИд, п.ОтветыСценария, п.Вид, п.СчётИд, п.СчётКудаИд, п.СтатьяИд, п.ОбщаяСтатьяИд, п.ПроектИд,
                п.МагазинИд, п.КонтактИд, п.УчастникИд, п.Сумма, п.СуммаУточняется, п.НеДеньгами, п.Примечание, п.Состав, null, п.ГоризонтСвой, п.ПропущенныеДаты, п.РевизияUtc)
                { Время = п.Время?.ToString("HH:mm", CultureInfo.InvariantCulture) ?? "" }).ToList() : null,
            УдаленияПравил = справочникиЦеликом ? база.Повторения.AsNoTracking().IgnoreQueryFilters().Where(п => п.УдаленоUtc != null).Select(п => new УдалениеП(п.Ид, п.УдаленоUtc!.Value)).ToList() : null,
            УдаленияСценариев = справочникиЦеликом ? база.Сценарии.AsNoTracking().IgnoreQueryFilters().Where(с => с.УдаленоUtc != null).Select(с => new УдалениеП(с.Ид, с.УдаленоUtc!.Value)).ToList() : null,
        };
        // Full mode adds the remaining sections to a copy of the package made with a `with`
        // expression. The earlier fields stay as built.
        if (справочникиЦеликом)
        {
            // Designations of measure units, keyed by Ид, fill each counter's unit label. A
            // counter with no unit, or with a unit id missing from this map, gets null.
            var меры = база.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
            // For deadlines, the kinds Больше and Платёж are sent in Вид as Прочее. The exact kind
            // goes separately in ВидТочно and the Платёж flag. Nullable ids, numbers and dates are
            // flattened to Guid.Empty, 0, "" or DateOnly.MinValue.
            пакет = пакет with
            {
                Счётчики = база.Счётчики.AsNoTracking().OrderBy(с => с.Порядок).AsEnumerable()
                    .Select(с => new СчётчикП(с.Ид, с.Название, с.Вид, с.ЕдиницаИзмеренияИд, с.ЕдиницаИзмеренияИд is { } еИд ? меры.GetValueOrDefault(еИд) : null, с.СтатьяИд, с.Знаков, с.Номер, с.ДатаПоверки, с.ПередаватьС, с.ПередаватьПо, с.Примечание, с.Архивный, с.Порядок, с.РевизияUtc) { Зон = с.Зон }).ToList(),
                Показания = база.ПоказанияСчётчиков.AsNoTracking().OrderBy(п => п.Дата).ThenBy(п => п.Замена).AsEnumerable()
                    .Select(п => new ПоказаниеП(п.Ид, п.СчётчикИд, п.Дата, п.Значение, п.Замена, п.Примечание, п.РевизияUtc) { Т2 = п.ЗначениеТ2, Т3 = п.ЗначениеТ3 }).ToList(),
                УдаленияСчётчиков = Надгробия(база.Счётчики, с => new УдалениеП(с.Ид, default) { Название = с.Название, Номер = с.Номер, Вид = с.Вид.ToString() }),
                УдаленияПоказаний = Надгробия(база.ПоказанияСчётчиков, п => new УдалениеП(п.Ид, default) { Родитель = п.СчётчикИд, Дата = п.Дата, Замена = п.Замена }),
                Машины = база.Машины.AsNoTracking().OrderBy(м => м.Порядок).Select(м => new МашинаП(м.Ид, м.Название, м.Госномер, м.СчётИд, м.ПроектИд, м.Примечание, м.Архивная, м.Порядок, м.РевизияUtc) { Кузов = м.Кузов ?? "", Цвет = м.Цвет ?? "" }).ToList(),
                Пробег = база.ПробегМашин.AsNoTracking().OrderBy(п => п.Дата).Select(п => new ПробегП(п.Ид, п.МашинаИд, п.Дата, п.Км, п.Примечание, п.РевизияUtc)).ToList(),
                Сроки = база.Сроки.AsNoTracking().OrderBy(с => с.Порядок).Select(с => new СрокП(с.Ид, с.Название, с.Вид == ВидСрока.Больше || с.Вид == ВидСрока.Платёж ? ВидСрока.Прочее : с.Вид, с.МашинаИд, с.ДействуетДо, с.КаждыеМесяцев, с.КаждыеКм, с.СледующийКм, с.ЗаДней, с.СтатьяИд, с.Примечание, с.Архивный, с.Порядок, с.РевизияUtc) { ПитомецИд = с.ПитомецИд ?? Guid.Empty, КаждыеДней = с.КаждыеДней ?? 0, ЧеловекИд = с.ЧеловекИд ?? Guid.Empty, ВидТочно = с.Вид == ВидСрока.Больше ? (ВидСрока?)ВидСрока.Больше : null, Платёж = с.Вид == ВидСрока.Платёж, Сумма = с.Сумма ?? 0, СчётИд = с.СчётИд ?? Guid.Empty, ДеньМесяца = с.ДеньМесяца ?? 0, ОтложеноДо = с.ОтложеноДо ?? DateOnly.MinValue }).ToList(),
                ОтметкиСроков = база.ОтметкиСроков.AsNoTracking().OrderBy(о => о.Дата).Select(о => new ОтметкаП(о.Ид, о.СрокИд, о.Дата, о.Км, о.БылоДо, о.БылоКм, о.СталоДо, о.СталоКм, о.Примечание, о.РевизияUtc)).ToList(),
                УдаленияМашин = Надгробия(база.Машины, м => new УдалениеП(м.Ид, default) { Название = м.Название, Номер = м.Госномер }),
                УдаленияПробега = Надгробия(база.ПробегМашин, п => new УдалениеП(п.Ид, default) { Родитель = п.МашинаИд, Дата = п.Дата }),
                УдаленияСроков = Надгробия(база.Сроки, с => new УдалениеП(с.Ид, default) { Название = с.Название, Вид = с.Вид.ToString(), Родитель = с.МашинаИд, Питомец = с.ПитомецИд, Человек = с.ЧеловекИд }),
                Питомцы = база.Питомцы.AsNoTracking().OrderBy(п => п.Порядок).ToList().Select(п => new ПитомецП(п.Ид, п.Название, п.Вид, п.Порода, п.Пол, п.ДатаРождения, п.РождениеПримерно, п.Окрас, п.Чип, п.КлиникаИд, п.Количество, п.ПроектИд, п.Примечание, п.Выбытие, п.ДатаВыбытия, п.Порядок, п.РевизияUtc) { Занятие = new ЗанятиеЖивотногоП(п.Роль, п.Статус, п.ДатаПоступления, п.Откуда, п.Куратор, п.УКого, п.Кому, п.Хозяин, п.Телефон, п.ПомётИд, п.МатьИд, п.ОтецИд, п.ОтецЧужой, п.Цена, п.Задаток, п.ЦенаЗанятия) }).ToList(),
                ЗанятияПитомцев = база.ЗанятияПитомцев.AsNoTracking().OrderBy(з => з.Дата).Select(з => new ЗанятиеП(з.Ид, з.ПитомецИд, з.Дата, з.Что, з.Цена, з.Примечание, з.РевизияUtc)).ToList(),
                ПродукцияПитомцев = база.ПродукцияПитомцев.AsNoTracking().OrderBy(з => з.Дата).Select(з => new ПродукцияП(з.Ид, з.ПитомецИд, з.Дата, з.Что, з.Количество, з.Мера, з.ЦенаЗаЕдиницу, з.Примечание, з.РевизияUtc)).ToList(),
                ПоголовьеПитомцев = база.ПоголовьеПитомцев.AsNoTracking().OrderBy(з => з.Дата).Select(з => new ПоголовьеП(з.Ид, з.ПитомецИд, з.Дата, з.Изменение, з.Причина, з.РевизияUtc)).ToList(),
                УдаленияЗанятий = Надгробия(база.ЗанятияПитомцев),
                УдаленияПродукции = Надгробия(база.ПродукцияПитомцев),
                УдаленияПоголовья = Надгробия(база.ПоголовьеПитомцев),
                ВесПитомцев = база.ВесПитомцев.AsNoTracking().OrderBy(в => в.Дата).Select(в => new ВесП(в.Ид, в.ПитомецИд, в.Дата, в.Граммы, в.Примечание, в.РевизияUtc)).ToList(),
                УдаленияПитомцев = Надгробия(база.Питомцы, п => new УдалениеП(п.Ид, default) { Название = п.Название, Вид = п.Вид }),
                УдаленияВеса = Надгробия(база.ВесПитомцев, в => new УдалениеП(в.Ид, default) { Родитель = в.ПитомецИд, Дата = в.Дата }),
                ЛюдиСемьи = база.ЛюдиСемьи.AsNoTracking().OrderBy(ч => ч.Порядок).Select(ч => new ЧеловекП(ч.Ид, ч.Название, ч.Роль, ч.ДатаРождения, ч.МестоИд, ч.Класс, ч.КлассВГоду, ч.Цвет, ч.ПроектИд, ч.СчётИд, ч.Примечание, ч.Архивный, ч.Порядок, ч.РевизияUtc) { Жильё = ч.Жильё, ВрачИд = ч.ВрачИд ?? Guid.Empty, КотёлИд = ч.КотёлИд ?? Guid.Empty, КонтактИд = ч.КонтактИд ?? Guid.Empty, Телефон = ч.Телефон ?? "" }).ToList(),
                ЗанятияСемьи = база.ЗанятияСемьи.AsNoTracking().OrderBy(з => з.Порядок).Select(з => new ЗанятиеСемьиП(з.Ид, з.ЧеловекИд, з.Название, з.Оплата, з.Цена, з.ЗанятийВАбонементе, з.КонтактИд, з.МестоИд, з.ПроектИд, з.СтатьяИд, з.Вычет, з.Закрыто, з.Примечание, з.Порядок, з.РевизияUtc) { Расписание = з.Расписание ?? "", РасписаниеС = з.РасписаниеС }).ToList(),
                ПосещенияСемьи = база.ПосещенияСемьи.AsNoTracking().OrderBy(п => п.Дата).Select(п => new ПосещениеП(п.Ид, п.ЗанятиеИд, п.Дата, п.Был, п.Примечание, п.РевизияUtc)).ToList(),
                УдаленияЛюдей = Надгробия(база.ЛюдиСемьи, ч => new УдалениеП(ч.Ид, default) { Название = ч.Название, Вид = ч.Роль.ToString() }),
                УдаленияЗанятийСемьи = Надгробия(база.ЗанятияСемьи, з => new УдалениеП(з.Ид, default) { Название = з.Название, Родитель = з.ЧеловекИд }),
                УдаленияПосещений = Надгробия(база.ПосещенияСемьи, п => new УдалениеП(п.Ид, default) { Родитель = п.ЗанятиеИд, Дата = п.Дата }),
                ЛекарстваСемьи = база.ЛекарстваСемьи.AsNoTracking().OrderBy(л => л.Порядок).ToList().Select(л => new ЛекарствоП(л.Ид, л.ЧеловекИд, л.Название, л.ВДень, л.ВУпаковке, л.Остаток, л.ОстатокНа, л.ЗаДней, л.СтатьяИд, л.СрокИд, л.Закрыто, л.Примечание, л.Порядок, л.РевизияUtc)).ToList(),
                УдаленияЛекарств = Надгробия(база.ЛекарстваСемьи, л => new УдалениеП(л.Ид, default) { Название = л.Название, Родитель = л.ЧеловекИд }),
                КассыКлассов = база.КассыКлассов.AsNoTracking().OrderBy(к => к.Порядок).Select(к => new КассаП(к.Ид, к.Название, к.СчётИд, к.ПроектИд, к.Архивная, к.Примечание, к.Порядок, к.РевизияUtc)).ToList(),
                СемьиКлассов = база.СемьиКлассов.AsNoTracking().OrderBy(с => с.Порядок).Select(с => new СемьяКлассаП(с.Ид, с.КассаИд, с.Название, с.КонтактИд, с.Архивная, с.Порядок, с.РевизияUtc)).ToList(),
                СборыКассы = база.СборыКассы.AsNoTracking().OrderBy(с => с.Дата).Select(с => new СборКассыП(с.Ид, с.КассаИд, с.Название, с.СНаСемью, с.Дата, с.Срок, с.ПроектИд, с.Закрыт, с.Примечание, с.РевизияUtc)).ToList(),
                ВзносыКассы = база.ВзносыКассы.AsNoTracking().Select(в => new ВзносКассыП(в.Ид, в.СборИд, в.СемьяИд, в.ОперацияИд, в.РевизияUtc)).ToList(),
                УдаленияКасс = Надгробия(база.КассыКлассов, к => new УдалениеП(к.Ид, default) { Название = к.Название }),
                УдаленияСемейКласса = Надгробия(база.СемьиКлассов, с => new УдалениеП(с.Ид, default) { Название = с.Название, Родитель = с.КассаИд }),
                УдаленияСборов = Надгробия(база.СборыКассы, с => new УдалениеП(с.Ид, default) { Название = с.Название, Родитель = с.КассаИд }),
                УдаленияВзносов = Надгробия(база.ВзносыКассы),
                УдаленияОтметок = Надгробия(база.ОтметкиСроков, о => new УдалениеП(о.Ид, default) { Родитель = о.СрокИд, Дата = о.Дата }),
                Разделы = сВидомБазы ? Разделы(база) : null,
                Сверки = база.Сверки.AsNoTracking().OrderBy(с => с.Дата).Select(с => new СверкаП(с.Ид, с.СчётИд, с.Дата, с.Остаток, с.РевизияUtc)).ToList(),
            };
        }

        // leaveOpen keeps the caller's stream usable after the archive is disposed. Disposal at
        // the end of this block is what writes the archive to the stream, so the stream holds a
        // complete zip only after the block exits.
        using (var архив = new ZipArchive(куда, ZipArchiveMode.Create, leaveOpen: true))
        {
            // The writer is declared inside the archive block, so it is disposed and the entry
            // closed before the archive itself is disposed. UTF8Encoding(false) writes no
            // byte-order mark.
            using var запись = new StreamWriter(архив.CreateEntry("пакет.json", CompressionLevel.Optimal).Open(), new UTF8Encoding(false));
            // The whole package is serialized to one string with the shared Настройки options,
            // then written into the single entry.
            запись.Write(JsonSerializer.Serialize(пакет, Настройки));
        }

        // Every operation passed in goes into the package, so the count returned is the size of
        // the input list. It is not the number of records written.
        return операции.Count;
    }
}
