/*
 * Seeds an empty database from a sample database that is opened read-only. ОткрытьОбразец opens
 * the sample and turns each failed open into a message for the user. Засеять then works in stages,
 * each in its own context of the new database and each saved before the next starts: the sample's
 * base currency, then directories and settings, then rates and the optional balances, counters
 * with cars and deadlines, and calendar rules. Sample ids become new ids through the map that
 * ПеренятьИзБазы.Карта builds once the directories are saved, and MapId turns a link with no
 * counterpart into null. The optional parts report into two lists, which ИтогОбразца joins into
 * one message.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;
using CybeRio.Data.Спутник;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Унификация;

/// <summary>Засевает новую базу из базы-образца: настройками, справочниками и курсами валют, а по выбору — остатками счетов,
/// счётчиками, машинами со сроками и правилами календаря. Операции образца не переносятся.</summary>
public static class БазаПоОбразцу
{
    /// <summary>Открывает файл базы-образца только для чтения. Базы под паролем и старых схем не открываются.</summary>
    /// <returns>Сессия образца либо пояснение, почему открыть не удалось.</returns>
    public static (СессияБазы? Образец, string Ошибка) ОткрытьОбразец(string путь)
    {
        // The sample is opened with ТолькоЧтение set. On success the caller receives the open
        // session and must dispose of it.
        var результат = new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия { ТолькоЧтение = true });
        switch (результат.Исход)
        {
            case ИсходОткрытия.Открыта when результат.Сессия is not null:
            {
                int версия = результат.Сессия.ВерсияСхемыФайла;
                // Files with a schema below 55 are refused rather than opened, because this
                // program only reads them once they have been converted.
                if (версия < 55)
                {
                    // The session is already open at this point, so it is released before the
                    // error is returned. The caller then gets null and no file is left open.
                    результат.Сессия.Dispose();
                    return (null, $"База старой схемы ({версия}, программа понимает 55). "
                        + "Чтобы взять из неё, откройте её этой программой один раз: она будет преобразована к новой схеме, "
                        + "копия снимется сама, но старой версией программы такой файл больше не откроется.");
                }
                return (результат.Сессия, string.Empty);
            }
            case ИсходОткрытия.БазаНовееПрограммы:
                return (null, "Та база сохранена более новой версией программы — сначала обновитесь.");
            // Both a wrong password and a missing one produce the same advice, because the sample
            // can only be read once its password is removed.
            case ИсходОткрытия.НеверныйПароль or ИсходОткрытия.НуженПароль:
                return (null, "База под паролем. Снимите пароль в той базе на время переноса.");
            default:
                // Falls back to the outcome's name when the opener gave no message text.
                return (null, $"Не удалось открыть базу: {результат.Сообщение ?? результат.Исход.ToString()}.");
        }
    }

    /// <summary>Итог засева: отчёт переноса справочников, что перенесено дополнительно и что пропущено.</summary>
    public sealed record ИтогОбразца(ОтчётПереноса Перенос, IReadOnlyList<string> Ещё, IReadOnlyList<string> Пропущено)
    {
        /// <summary>Строкой для сообщения об итоге: что перенеслось, что дошло дополнительно и что пропущено.</summary>
        public string Текстом()
        {
            // Sections are appended only when their list is non-empty, so a bare transfer yields
            // only the transfer report's own text.
            var текст = Перенос.Текстом();
            if (Ещё.Count > 0)
                текст += " Ещё — " + string.Join(", ", Ещё) + ".";
            if (Пропущено.Count > 0)
                текст += " Не перенесено: " + string.Join("; ", Пропущено) + ".";
            return текст;
        }
    }

    /// <summary>Заводит в свежей базе всё из образца. База должна быть пустой — засев поверх чужих данных перемешал бы их.
    /// Без остатков, счётчиков с машинами и правил календаря — переносятся настройки, справочники и курсы валют.</summary>
    public static ОтчётПереноса Засеять(СессияБазы новая, СессияБазы образец) =>
        Засеять(новая, образец, new ПараметрыОбразца(DateOnly.FromDateTime(DateTime.Today), false, false, false), null).Перенос;

    /// <summary>Заводит в свежей базе всё из образца — с выбором остатков, счётчиков с машинами и правил — вместе с отчётом
    /// о том, что перенесено дополнительно и что не сложилось. <paramref name="ход"/> сообщает, какая часть выполняется,
    /// чтобы ожидание не казалось зависанием. <paramref name="отмена"/> прерывает засев между частями: они сохраняются
    /// по отдельности, и засеянное до отмены останется в базе.</summary>
    public static ИтогОбразца Засеять(СессияБазы новая, СессияБазы образец, ПараметрыОбразца параметры, IProgress<string>? ход, CancellationToken отмена = default)
    {
        ход?.Report("Основная валюта…");
        // The sample context stays open for the whole method, because every later stage reads from
        // it.
        using var чужая = образец.СоздатьКонтекст();
        // The base currency is read first and its absence stops everything, since the new base
        // copies it and later rate conversion depends on its digit count.
        var основнаяОбразца = чужая.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая)
            ?? throw new InvalidOperationException("В базе-образце не назначена основная валюта.");
        ОтчётПереноса перенос;
        var ещё = new List<string>();
        var пропущено = new List<string>();
        using (var своя = новая.СоздатьКонтекст())
        {
            // The emptiness check covers only articles and accounts. Other tables are not
            // consulted.
            if (своя.Статьи.Any() || своя.Счета.Any())
                throw new InvalidOperationException("База уже заполнена — по образцу засевается только новая.");
            // В новой базе — основная валюта образца.
            своя.Единицы.Add(new ЕдиницаУчёта
            {
                Код = основнаяОбразца.Код, Название = основнаяОбразца.Название, Символ = основнаяОбразца.Символ,
                ЗнаковПослеЗапятой = основнаяОбразца.ЗнаковПослеЗапятой, Вид = основнаяОбразца.Вид, Базовая = true,
            });
            // The currency is saved in its own context before the directory transfer runs in a
            // fresh one, so the later map and the rate step can find it as the base currency.
            своя.SaveChanges();
        }
        using (var своя = новая.СоздатьКонтекст())
        {
            // Cancellation is checked only between stages. Whatever was saved before the request
            // stays in the new base.
            отмена.ThrowIfCancellationRequested();
            ход?.Report("Счета, статьи, проекты, справочники…");
            перенос = ПеренятьИзБазы.Применить(своя, чужая, new ВыборПереноса(true, true, true, true, true, true, true));
            // Each switch is written into the new base with the value read from the sample, so the
            // new base starts with the same sections turned on or off.
            СвоёДело.Записать(своя, СвоёДело.Включено(чужая));
            Квартира.Записать(своя, Квартира.Включено(чужая));
            Гараж.Записать(своя, Гараж.Включено(чужая));
            Питомцы.Записать(своя, Питомцы.Включено(чужая));
            Семья.Записать(своя, Семья.Включено(чужая));
            Глубина.Записать(своя, Глубина.Включено(чужая));
            Сроки.Записать(своя, Сроки.Включено(чужая));
            ТолькоКвартира.Записать(своя, ТолькоКвартира.Включено(чужая));
            ВидПрограммы.Записать(своя, ВидПрограммы.Убраны(чужая), ВидПрограммы.ОсновныеОтчёты(чужая));
            СлужбаСпутника.ВключитьПриём(своя, true);
        }
        using (var своя = новая.СоздатьКонтекст())
        {
            отмена.ThrowIfCancellationRequested();
            // The map pairs sample ids with new ids and is built after the directory stage has
            // been saved, so it includes everything that stage created.
            var карта = ПеренятьИзБазы.Карта(своя, чужая);
            ход?.Report("Курсы валют…");
            // Rates are transferred whatever the options say. Only a positive count is mentioned
            // in the report.
            int курсы = Курсы(своя, чужая, карта);
            if (курсы > 0)
                ещё.Add($"курсы {курсы} {Слово(курсы, "валюты", "валют", "валют")}");
            отмена.ThrowIfCancellationRequested();
            if (параметры.Остатки)
                Остатки(своя, чужая, карта, параметры.НаДату, ход, ещё, пропущено, отмена);
            отмена.ThrowIfCancellationRequested();
            if (параметры.СчётчикиИМашины)
            {
                ход?.Report("Счётчики, машины, сроки…");
                СчётчикиИМашины(своя, чужая, карта, параметры.НаДату, ещё);
            }
            отмена.ThrowIfCancellationRequested();
            if (параметры.Правила)
            {
                ход?.Report("Правила календаря…");
                Правила(своя, чужая, карта, параметры.НаДату, ещё, пропущено);
            }
            // Довести записи по перенесённым правилам до сегодня.
            отмена.ThrowIfCancellationRequested();
            ход?.Report("Записи по правилам…");
            // Runs even when no rules were transferred, and always up to today rather than up to
            // НаДату.
            new СлужбаПовторений(своя).Довести(DateOnly.FromDateTime(DateTime.Today));
        }
        return new ИтогОбразца(перенос, ещё, пропущено);
    }

    /// <summary>Курсы валют образца — в новую базу, пересчётом хранимых сумм в доли основной валюты.
    /// Основной валюте новой базы курсы не пишутся.</summary>
    private static int Курсы(КонтекстБазы своя, КонтекстБазы чужая, ПеренятьИзБазы.КартаБаз карта)
    {
        // The digit count comes from the new base currency. That currency is a copy of the
        // sample's, so both bases divide by the same multiplier.
        var знаков = своя.Единицы.AsNoTracking().First(е => е.Базовая).ЗнаковПослеЗапятой;
        var службаОбразца = new СлужбаЕдиниц(чужая);
        var службаНовой = new СлужбаЕдиниц(своя);
        int сколько = 0;
        foreach (var (образцаИд, свойИд) in карта.Единицы)
        {
            // Non-positive rates are dropped, and each stored value is divided by the multiplier
            // for the digit count. For example, if the multiplier for 2 digits is 100, a stored
            // 7550 becomes 75.50.
            var цены = службаОбразца.Цены(образцаИд)
                .Where(ц => ц.ЗаОдну > 0)
                .Select(ц => (ц.Дата, ц.ЗаОдну / Деньги.Множитель(знаков), ц.Источник))
                .ToList();
            // A currency with no usable rates adds nothing and is not counted.
            if (цены.Count == 0)
                continue;
            // Основной валюте новой базы курсы не пишутся.
            if (своя.Единицы.AsNoTracking().Any(е => е.Ид == свойИд && е.Базовая))
                continue;
            // The count grows by one per currency whose whole set of rates is written
            // successfully, not by one per rate.
            if (службаНовой.ЗаписатьЦены(свойИд, цены).Удалось)
                сколько++;
        }
        return сколько;
    }

    /// <summary>Остатки счетов образца на конец дня <paramref name="наДату"/> — начальными остатками счетов новой базы.
    /// Группы пропускаются, архивные счета — нет. Счёт, которого в новой базе нет, попадает в пропущенные.</summary>
    private static void Остатки(КонтекстБазы своя, КонтекстБазы чужая, ПеренятьИзБазы.КартаБаз карта, DateOnly наДату, IProgress<string>? ход,
        List<string> ещё, List<string> пропущено, CancellationToken отмена = default)
    {
        var службаОбразца = new СлужбаОстатков(чужая);
        // Groups are left out, but archived accounts are kept. Ordering by Порядок keeps the
        // progress count in the order the user sees.
        var счета = чужая.Счета.AsNoTracking().Where(с => !с.ЭтоГруппа).OrderBy(с => с.Порядок).ToList();
        var службаНовой = new СлужбаСчетов(своя);
        int поставлено = 0;
        for (int i = 0; i < счета.Count; i++)
        {
            var счёт = счета[i];
            отмена.ThrowIfCancellationRequested();
            // Progress is reported every fifth account: with 12 accounts the messages show 1, 6
            // and 11.
            if (i % 5 == 0)
                ход?.Report($"Остатки счетов на {наДату:dd.MM.yyyy}: {i + 1} из {счета.Count}…");
            var сумма = службаОбразца.НаДату(счёт.Ид, наДату);
            // A zero balance is skipped silently and does not appear in either list.
            if (сумма == 0)
                continue;
            if (!карта.Счета.TryGetValue(счёт.Ид, out var новыйСчёт))
            {
                пропущено.Add($"остаток счёта «{счёт.Название}»{(счёт.Архивный ? " (в архиве)" : string.Empty)} — счёта в новой базе нет");
                continue;
            }
            // A failed start balance does not stop the loop. Its objections are joined into the
            // skipped entry.
            var итог = службаНовой.ПоставитьНачальныйОстаток(новыйСчёт, сумма, наДату);
            if (итог.Удалось)
                поставлено++;
            else
                пропущено.Add($"остаток счёта «{счёт.Название}»: {string.Join("; ", итог.Возражения.Select(в => в.Текст))}");
        }
        // This line is added even when nothing was set, so choosing balances always shows up in
        // the result.
        ещё.Add($"остатки {поставлено} {Слово(поставлено, "счёта", "счетов", "счетов")} на конец {наДату:dd.MM.yyyy}");
    }

    /// <summary>Счётчики, машины и сроки образца, кроме архивных. Счётчик, чьё название уже есть среди действующих
    /// в новой базе, не заводится. С каждого счётчика и машины переносится только последнее показание или пробег
    /// не позже <paramref name="наДату"/>; сроки — без машины или с перенесённой машиной.</summary>
    private static void СчётчикиИМашины(КонтекстБазы своя, КонтекстБазы чужая, ПеренятьИзБазы.КартаБаз карта, DateOnly наДату, List<string> ещё)
    {
        int счётчиков = 0;
        int машин = 0;
        int сроков = 0;
        // Readings up to НаДату are loaded into memory, grouped by counter, and for each group the
        // last one in СлужбаСчётчиков.ПоПорядку order is kept.
        var последние = чужая.ПоказанияСчётчиков.AsNoTracking().Where(п => п.Дата <= наДату).ToList().GroupBy(п => п.СчётчикИд)
            .ToDictionary(г => г.Key, г => СлужбаСчётчиков.ПоПорядку(г).Last());
        foreach (var счётчик in чужая.Счётчики.AsNoTracking().Where(с => !с.Архивный).OrderBy(с => с.Порядок).ToList())
        {
            // The name check queries the database for active counters. A counter with a matching
            // name is skipped, and its reading is skipped with it.
            if (своя.Счётчики.Any(с => с.Название == счётчик.Название && !с.Архивный))
                continue;
            var завод = new Счётчик
            {
                Название = счётчик.Название, Вид = счётчик.Вид, Знаков = счётчик.Знаков, Зон = счётчик.Зон,
                Номер = счётчик.Номер, ДатаПоверки = счётчик.ДатаПоверки, ПередаватьС = счётчик.ПередаватьС,
                ПередаватьПо = счётчик.ПередаватьПо, Примечание = счётчик.Примечание, Порядок = счётчик.Порядок,
                ЕдиницаИзмеренияИд = счётчик.ЕдиницаИзмеренияИд is { } ед && карта.Меры.TryGetValue(ед, out var нм) ? нм : null,
                СтатьяИд = счётчик.СтатьяИд is { } ст && карта.Статьи.TryGetValue(ст, out var нс) ? нс : null,
            };
            своя.Счётчики.Add(завод);
            if (последние.TryGetValue(счётчик.Ид, out var показание))
                своя.ПоказанияСчётчиков.Add(new ПоказаниеСчётчика
                {
                    СчётчикИд = завод.Ид, Дата = показание.Дата, Значение = показание.Значение,
                    ЗначениеТ2 = показание.ЗначениеТ2, ЗначениеТ3 = показание.ЗначениеТ3, Примечание = "из базы-образца",
                });
            счётчиков++;
        }
        // Counters and readings are saved before cars are handled, so a failure among cars leaves
        // the counters in place.
        своя.SaveChanges();

        var машиныНовой = new Dictionary<Guid, Guid>();
        var последниеПробеги = чужая.ПробегМашин.AsNoTracking().Where(п => п.Дата <= наДату).ToList().GroupBy(п => п.МашинаИд)
            .ToDictionary(г => г.Key, г => г.OrderBy(п => п.Дата).Last());
        foreach (var машина in чужая.Машины.AsNoTracking().Where(м => !м.Архивная).OrderBy(м => м.Порядок).ToList())
        {
            var завод = new Машина
            {
                Название = машина.Название, Госномер = машина.Госномер, Примечание = машина.Примечание,
                Порядок = машина.Порядок, Кузов = машина.Кузов, Цвет = машина.Цвет,
                СчётИд = машина.СчётИд is { } сч && карта.Счета.TryGetValue(сч, out var нсч) ? нсч : null,
                ПроектИд = машина.ПроектИд is { } пр && карта.Проекты.TryGetValue(пр, out var нпр) ? нпр : null,
            };
            своя.Машины.Add(завод);
            // Only cars that are transferred enter this map. Deadlines check against it, so a
            // deadline tied to an archived car is dropped.
            машиныНовой[машина.Ид] = завод.Ид;
            // A car picture is keyed by the car's own id, so it is looked up by машина.Ид and
            // stored under the new car's id.
            var фото = чужая.КартинкиМашин.AsNoTracking().FirstOrDefault(к => к.Ид == машина.Ид);
            if (фото is not null)
                своя.КартинкиМашин.Add(new КартинкаМашины { Ид = завод.Ид, Данные = фото.Данные, ТипСодержимого = фото.ТипСодержимого });
            if (последниеПробеги.TryGetValue(машина.Ид, out var пробег))
                своя.ПробегМашин.Add(new ПробегМашины { МашинаИд = завод.Ид, Дата = пробег.Дата, Км = пробег.Км, Примечание = "из базы-образца" });
            машин++;
        }
        своя.SaveChanges();

        // Сроки — кроме привязанных к машинам, которые не перенесены.
        foreach (var срок in чужая.Сроки.AsNoTracking().Where(с => !с.Архивный).OrderBy(с => с.Порядок).ToList())
        {
            // A deadline tied to a car that was not transferred is skipped without an entry in the
            // skipped list. Deadlines with no car always pass.
            if (срок.МашинаИд is { } машинаИд && !машиныНовой.ContainsKey(машинаИд))
                continue;
            своя.Сроки.Add(new CybeRio.Core.Сущности.Срок
            {
                Название = срок.Название, Вид = срок.Вид, ДействуетДо = срок.ДействуетДо,
                КаждыеМесяцев = срок.КаждыеМесяцев, КаждыеКм = срок.КаждыеКм, СледующийКм = срок.СледующийКм,
                ЗаДней = срок.ЗаДней, Примечание = срок.Примечание, Порядок = срок.Порядок,
                МашинаИд = срок.МашинаИд is { } м && машиныНовой.TryGetValue(м, out var новаяМашина) ? новаяМашина : null,
                СтатьяИд = срок.СтатьяИд is { } ст && карта.Статьи.TryGetValue(ст, out var нс) ? нс : null,
            });
            сроков++;
        }
        своя.SaveChanges();

        // Each kind is reported only when at least one item of it was created.
        if (счётчиков > 0) ещё.Add($"счётчиков {счётчиков}");
        if (машин > 0) ещё.Add($"машин {машин}");
        if (сроков > 0) ещё.Add($"сроков {сроков}");
    }

    /// <summary>Правила календаря образца — в новую базу. Правила ставок счетов и закончившиеся до <paramref name="наДату"/>
    /// не переносятся. Правила со сценарием и те, чьих счёта, статьи или статей состава в новой базе нет, попадают в пропущенные.
    /// Проект, магазин, контакт и участник, которых в новой базе нет, остаются пустыми; товар и место в составе сбрасываются.</summary>
    private static void Правила(КонтекстБазы своя, КонтекстБазы чужая, ПеренятьИзБазы.КартаБаз карта, DateOnly наДату, List<string> ещё, List<string> пропущено)
    {
        int сколько = 0;
        // Правила, у которых на эту дату в образце есть неподтверждённая запись.
        var строки = чужая.Операции.AsNoTracking().Where(о => !о.Подтверждена && о.ПовторениеИд != null && о.ДатаПовторения == наДату).Select(о => о.ПовторениеИд!.Value).ToHashSet();
        foreach (var старое in чужая.Повторения.AsNoTracking().ToList())
        {
            // Account-rate rules and rules that ended before НаДату are dropped silently. A rule
            // ending exactly on НаДату is kept.
            if (старое.СтавкаСчётаИд is not null)
                continue;
            if (старое.ДатаОкончания is { } до && до < наДату)
                continue;
            if (старое.СценарийИд is not null)
            {
                пропущено.Add($"правило «{старое.Название}» — со сценарием, а сценарии не переносятся");
                continue;
            }
            var счётИд = MapId(карта.Счета, старое.СчётИд);
            var счётКудаИд = MapId(карта.Счета, старое.СчётКудаИд);
            var статьяИд = MapId(карта.Статьи, старое.СтатьяИд);
            // && binds tighter than ||, so the rule is skipped when any one of its three set links
            // lacks a counterpart. Links that were null in the sample do not count.
            if (старое.СчётИд is not null && счётИд is null || старое.СчётКудаИд is not null && счётКудаИд is null || старое.СтатьяИд is not null && статьяИд is null)
            {
                пропущено.Add($"правило «{старое.Название}» — его счёта или статьи в новой базе нет");
                continue;
            }
            var состав = СлужбаПовторений.Состав(старое);
            List<СтрокаСоставаПравила>? составНовой = null;
            if (состав is not null)
            {
                составНовой = [];
                // A single composition line whose article has no counterpart makes составНовой
                // null, and the whole rule is then skipped.
                foreach (var строка in состав)
                {
                    if (MapId(карта.Статьи, строка.СтатьяИд) is not { } статьяНовой)
                    {
                        составНовой = null;
                        break;
                    }
                    // Project and unit are mapped and become null when missing. Place and product
                    // are always cleared.
                    составНовой.Add(строка with
                    {
                        СтатьяИд = статьяНовой,
                        ПроектИд = MapId(карта.Проекты, строка.ПроектИд),
                        ЕдиницаИзмеренияИд = MapId(карта.Меры, строка.ЕдиницаИзмеренияИд),
                        // Товары по образцу не переносятся.
                        МестоИд = null,
                        ТоварИд = null,
                    });
                }
                if (составНовой is null)
                {
                    пропущено.Add($"правило «{старое.Название}» — статьи его состава в новой базе нет");
                    continue;
                }
                // The rule is still created here. This entry only warns that its product and place
                // were dropped.
                if (состав.Any(с => с.МестоИд is not null || с.ТоварИд is not null))
                    пропущено.Add($"у правила «{старое.Название}» — товар и место товара в составе: товары по образцу не переносятся, правило заведено без них");
            }
            своя.Повторения.Add(new Повторение
            {
                Название = старое.Название, Активно = старое.Активно, ПаузаДо = старое.ПаузаДо,
                Расписание = старое.Расписание, Каждые = старое.Каждые, ДниНедели = старое.ДниНедели,
                ДеньМесяца = старое.ДеньМесяца, Месяц = старое.Месяц, Перенос = старое.Перенос,
                ДатаНачала = старое.ДатаНачала, ДатаОкончания = старое.ДатаОкончания, СколькоРаз = старое.СколькоРаз,
                Вид = старое.Вид,
                СчётИд = счётИд, СчётКудаИд = счётКудаИд, СтатьяИд = статьяИд,
                ОбщаяСтатьяИд = MapId(карта.Статьи, старое.ОбщаяСтатьяИд),
                ПроектИд = MapId(карта.Проекты, старое.ПроектИд), МагазинИд = MapId(карта.Магазины, старое.МагазинИд),
                КонтактИд = MapId(карта.Контакты, старое.КонтактИд), УчастникИд = MapId(карта.Участники, старое.УчастникИд),
                Сумма = старое.Сумма, СуммаУточняется = старое.СуммаУточняется,
                НеДеньгами = старое.НеДеньгами, Примечание = старое.Примечание,
                Состав = составНовой is null ? null : СлужбаПовторений.СоставВJson(составНовой),
                ЗаведеноПо = строки.Contains(старое.Ид) ? наДату.AddDays(-1) : наДату,
                ГоризонтСвой = старое.ГоризонтСвой, Время = старое.Время, ПропущенныеДаты = старое.ПропущенныеДаты,
            });
            сколько++;
        }
        // All rules are saved in one SaveChanges after the loop.
        своя.SaveChanges();
        if (сколько > 0)
            ещё.Add($"правил календаря {сколько}");
    }

    /// <summary>
    /// Picks the Russian noun form for n from its last two digits. For example, 21 gives одна, 3
    /// gives две, and 12 or 112 give пять because 11–14 always take the пять form.
    /// </summary>
    private static string Слово(int n, string одна, string две, string пять)
    {
        n %= 100;
        if (n is >= 11 and <= 14)
            return пять;
        return (n % 10) switch { 1 => одна, 2 or 3 or 4 => две, _ => пять };
    }

    /// <summary>
    /// A null id and an id with no entry in the map both give null. Callers use this to tell a
    /// missing counterpart apart from a link that was never set.
    /// </summary>
    internal static Guid? MapId(Dictionary<Guid, Guid> к, Guid? ид) => ид is Guid и && к.TryGetValue(и, out var нид) ? нид : null;
}
