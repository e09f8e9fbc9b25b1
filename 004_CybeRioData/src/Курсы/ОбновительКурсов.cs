/*
 * Downloads exchange rates of accounting units against the base unit and writes the merged price
 * series back to the database, and keeps two settings: an update-on-open flag and the last-update
 * moment. Обновить extends every eligible unit up to today, and Догрузить fills gaps around given
 * dates. Both follow the same pattern: wait until the session has no background work, read in a
 * short-lived context and build a request list, call the loader per request with no context open,
 * then wait again and write all answers in a fresh context through ЗаписатьОтветы. A timer watches
 * the session and cancels a linked token once it closes, so a closed database yields a result
 * marked БазаЗакрыта instead of an exception.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Открытие;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Курсы;

/// <summary>Обновление курсов единиц из интернета — одним прогоном всего, с записью в базу.</summary>
public static class ОбновительКурсов
{
    /// <summary>Настройка: обновлять ли курсы при открытии базы.</summary>
    public const string КлючПриОткрытии = "курсы.обновлятьПриОткрытии";

    /// <summary>Настройка: когда курсы обновлялись в последний раз.</summary>
    public const string КлючПоследнее = "курсы.последнееОбновление";

    /// <summary>За сколько дней до заданной даты начинать догрузку курса.</summary>
    public const int ДнейЗапасаДогрузки = 14;

    /// <summary>Должно ли приложение обновлять курсы само при открытии базы.</summary>
    public static bool ОбновлятьПриОткрытии(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючПриОткрытии)?.Значение == "1";

    /// <summary>Запоминает выбор про обновление при открытии.</summary>
    public static void ЗаписатьПриОткрытии(КонтекстБазы база, bool обновлять)
    {
        // Stored as "1" or "0"; ОбновлятьПриОткрытии treats only "1" as on, so a missing key means
        // off.
        Записать(база, КлючПриОткрытии, обновлять ? "1" : "0");
    }

    /// <summary>Когда курсы обновлялись в последний раз; нет, если ни разу.</summary>
    public static DateTimeOffset? ПоследнееОбновление(КонтекстБазы база)
    {
        // Read without tracking; a missing key or a value that does not parse gives null.
        string? строка = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючПоследнее)?.Значение;
        // Invariant culture with RoundtripKind matches the round-trip "O" text that Обновить
        // stores after a run.
        return строка != null
            && DateTimeOffset.TryParse(строка, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out DateTimeOffset момент)
            ? момент
            : null;
    }

    /// <summary>Обходит все добираемые единицы учёта и дополняет их курс до сегодняшнего дня.</summary>
    public static Task<ИтогОбновленияКурсов> Обновить(СессияБазы сессия,
        TimeProvider? время = null, CancellationToken отмена = default)
    {
        // One crypto loader per call, captured by the lambda and shared by every request of this
        // run.
        var крипто = new ЗагрузчикКурсовКрипто();

        // No wait step is passed, so the internal overload falls back to 200 ms.
        return Обновить(сессия, время, отмена,
            (вид, код, базовая, с, по, о) => ЗагрузкаКурсов.Загрузить(вид, код, базовая, с, по, о, крипто));
    }

    /// <summary>
    /// Internal overload taking the loader as a delegate and an optional poll step; the public
    /// overload wires in ЗагрузкаКурсов.Загрузить.
    /// </summary>
    internal static async Task<ИтогОбновленияКурсов> Обновить(СессияБазы сессия,
        TimeProvider? время, CancellationToken отмена, Загрузчик загрузить, TimeSpan? шагОжидания = null)
    {
        TimeProvider часы = время ?? TimeProvider.System;
        DateTimeOffset момент = часы.GetLocalNow();
        // Today is the date part of local time, and it ends every request range.
        var сегодня = DateOnly.FromDateTime(момент.DateTime);
        // The same step is the poll interval in Дождаться and the period of the watchdog timer.
        TimeSpan шаг = шагОжидания ?? TimeSpan.FromMilliseconds(200);
        var беды = new List<string>();

        // Zero counts and БазаЗакрыта set; returned on every path where the session turns out
        // closed.
        ИтогОбновленияКурсов прервано = new(0, 0, 0, Array.Empty<string>()) { БазаЗакрыта = true };

        // Cancelled either by the caller's token or by the watchdog below.
        using var своя = CancellationTokenSource.CreateLinkedTokenSource(отмена);

        // Fires first after one step, then every step; while the session is open it does nothing.
        Timer сторож = new(_ =>
        {
            if (!сессия.Закрыта)
            {
                return;
            }

            try
            {
                своя.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Метод уже завершился и освободил источник отмены — отменять нечего.
            }
        }, null, шаг, шаг);

        try
        {
            // False means the session closed while waiting, so nothing is read.
            if (!await Дождаться(сессия, шаг, своя.Token))
            {
                return прервано;
            }

            var заказы = new List<(Guid идЕдиницы, string код, ВидЕдиницы вид, DateOnly сНуля)>();
            string базоваяКод;
            int проверено;

            // Контекст базы живёт только на эту читающую часть, а не поверх ожиданий сети.
            using (КонтекстБазы база = сессия.СоздатьКонтекст())
            {
                // Only the first unit marked Базовая is used; without one the run ends with an
                // error message, not a closed-base result.
                ЕдиницаУчёта? базовая = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
                if (базовая == null)
                {
                    return new ИтогОбновленияКурсов(0, 0, 0, new[] { "В базе не назначена базовая единица." });
                }

                базоваяКод = базовая.Код;

                // Архивные не обновляются; что загружается с сайта, решает ЗагрузкаКурсов.Можно.
                var рабочие = база.Единицы.AsNoTracking()
                    .Where(е => !е.Базовая && !е.Архивная && (
                        е.Вид == ВидЕдиницы.Валюта || е.Вид == ВидЕдиницы.Криптовалюта || е.Вид == ВидЕдиницы.Металл))
                    .OrderBy(е => е.Код)
                    .Select(е => new { е.Ид, е.Код, е.Вид })
                    .ToList()
                    .Where(е => ЗагрузкаКурсов.Можно(е.Вид, е.Код))
                    .ToList();

                // Counts every unit that passed Можно, including those later skipped as already up
                // to date.
                проверено = рабочие.Count;

                var службаЦен = new СлужбаЕдиниц(база);
                foreach (var е in рабочие)
                {
                    // С дня после последнего своего курса (для крипто — с него же), без курса — за год;
                    // крипто запрашивается не дальше 364 дней назад.
                    DateOnly? последняя = службаЦен.Цены(е.Ид)
                        .Where(ц => ц.ЗаОдну > 0)
                        .Select(ц => (DateOnly?)ц.Дата).LastOrDefault();
                    // For a currency whose last positive price is on day D the request starts at
                    // D+1; crypto restarts at D itself; a unit with no positive price starts one
                    // year before today.
                    DateOnly нужноС = последняя.HasValue
                        ? последняя.Value.AddDays(е.Вид == ВидЕдиницы.Криптовалюта ? 0 : 1)
                        : сегодня.AddYears(-1);

                    // A currency priced today gets tomorrow as its start and is skipped; crypto
                    // priced today still requests today.
                    if (нужноС > сегодня)
                    {
                        continue;
                    }

                    // Crypto starts are clamped to 364 days back, so a crypto unit with no price
                    // requests 364 days rather than a full year.
                    if (е.Вид == ВидЕдиницы.Криптовалюта && нужноС < сегодня.AddDays(-364))
                    {
                        нужноС = сегодня.AddDays(-364);
                    }

                    заказы.Add((е.Ид, е.Код, е.Вид, нужноС));
                }
            }

            // Answers are kept in memory until every request is done, since no context is held
            // during network waits.
            var ответы = new List<(Guid ид, string код, ВидЕдиницы вид, IReadOnlyList<(DateOnly, decimal)> курсы)>();
            foreach ((Guid ид, string код, ВидЕдиницы вид, DateOnly сНуля) in заказы)
            {
                // Throws OperationCanceledException; the catch below swallows it only when the
                // session closed and the caller did not cancel.
                своя.Token.ThrowIfCancellationRequested();

                ИтогЗагрузкиКурсов загрузка = await загрузить(вид, код, базоваяКод, сНуля, сегодня, своя.Token);

                // Checked after every await, so a closed session stops the loop even if the loader
                // finished normally.
                if (сессия.Закрыта)
                {
                    return прервано;
                }

                if (!загрузка.Удалось)
                {
                    // Сообщения «За …» и «Новых …» — не ошибка: загружать было нечего.
                    if (загрузка.Сообщение.StartsWith("За ", StringComparison.Ordinal) ||
                        загрузка.Сообщение.StartsWith("Новых ", StringComparison.Ordinal))
                    {
                        // Such a result is skipped without being added to the problems list.
                        continue;
                    }

                    // Other failures are collected and the loop continues with the next unit.
                    беды.Add($"{код}: {загрузка.Сообщение}");

                    continue;
                }

                ответы.Add((ид, код, вид, загрузка.Курсы));
            }

            // Writing waits again for background work, which may have started during the
            // downloads.
            if (!await Дождаться(сессия, шаг, своя.Token))
            {
                return прервано;
            }

            int обновлено;
            int добавлено;
            using (КонтекстБазы база = сессия.СоздатьКонтекст())
            {
                (List<string> записаны, int новых) = ЗаписатьОтветы(база, ответы, беды);
                // Counts units whose series were written; добавлено sums downloaded rates,
                // including dates that replaced existing prices.
                обновлено = записаны.Count;
                добавлено = новых;
                // The moment is taken again after loading and stored even when some units failed
                // or nothing was downloaded.
                Записать(база, КлючПоследнее, часы.GetLocalNow().ToString("O", System.Globalization.CultureInfo.InvariantCulture));
            }

            return new ИтогОбновленияКурсов(проверено, обновлено, добавлено, беды);
        }
        catch (OperationCanceledException) when (сессия.Закрыта && !отмена.IsCancellationRequested)
        {
            return прервано;
        }
        finally
        {
            // Runs before своя is disposed at the end of the method, so the timer stops before its
            // source goes away.
            сторож?.Dispose();
        }
    }

    /// <summary>
    ///     Догружает курс указанных единиц: с <see cref="ДнейЗапасаДогрузки" /> дней до заданной даты
    ///     и до дня перед ближайшей своей ценой после неё (но не позже сегодняшнего дня).
    /// </summary>
    public static Task<ИтогДогрузкиКурсов> Догрузить(СессияБазы сессия,
        IReadOnlyDictionary<Guid, DateOnly> нужноС, TimeProvider? время = null, CancellationToken отмена = default)
    {
        // Same wiring as in Обновить: one crypto loader shared by this call's requests.
        var крипто = new ЗагрузчикКурсовКрипто();

        return Догрузить(сессия, нужноС, время, отмена,
            (вид, код, базовая, с, по, о) => ЗагрузкаКурсов.Загрузить(вид, код, базовая, с, по, о, крипто));
    }

    /// <summary>
    /// нужноС maps a unit ID to the date whose rate is needed.
    /// </summary>
    internal static async Task<ИтогДогрузкиКурсов> Догрузить(СессияБазы сессия,
        IReadOnlyDictionary<Guid, DateOnly> нужноС, TimeProvider? время,
        CancellationToken отмена, Загрузчик загрузить, TimeSpan? шагОжидания = null)
    {
        TimeProvider часы = время ?? TimeProvider.System;
        DateTimeOffset момент = часы.GetLocalNow();
        var сегодня = DateOnly.FromDateTime(момент.DateTime);
        TimeSpan шаг = шагОжидания ?? TimeSpan.FromMilliseconds(200);
        var беды = new List<string>();

        // Empty lists and zero count, marked БазаЗакрыта for every closed-session exit.
        ИтогДогрузкиКурсов прервано = new(Array.Empty<string>(), 0, Array.Empty<string>()) { БазаЗакрыта = true };

        // Связанный токен, как в <see cref="Обновить" />: закрытие базы отменяет и сам запрос загрузки.
        using var своя = CancellationTokenSource.CreateLinkedTokenSource(отмена);

        Timer сторож = new(_ =>
        {
            if (!сессия.Закрыта)
            {
                return;
            }

            try
            {
                своя.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Метод уже завершился и освободил источник отмены — отменять нечего.
            }
        }, null, шаг, шаг);

        try
        {
            // False means the session closed while waiting.
            if (!await Дождаться(сессия, шаг, своя.Token))
            {
                return прервано;
            }

            // Unlike Обновить, each request carries its own end date.
            var заказы = new List<(Guid идЕдиницы, string код, ВидЕдиницы вид, DateOnly сНуля, DateOnly поСамую)>();
            string базоваяКод;
            using (КонтекстБазы база = сессия.СоздатьКонтекст())
            {
                // Without a base unit the call ends with one message and nothing written.
                ЕдиницаУчёта? базовая = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
                if (базовая == null)
                {
                    return new ИтогДогрузкиКурсов(Array.Empty<string>(), 0,
                        new[] { "В базе не назначена базовая единица." });
                }

                базоваяКод = базовая.Код;

                var службаЦен = new СлужбаЕдиниц(база);

                // Все небазовые единицы — одним запросом.
                Dictionary<Guid, ЕдиницаУчёта> известные = база.Единицы.AsNoTracking()
                    .Where(е => !е.Базовая)
                    .ToDictionary(е => е.Ид);

                // Обход по коду единицы — порядок не зависит от устройства переданного словаря.
                foreach ((Guid ид, DateOnly последняя) in нужноС.OrderBy(н => известные.GetValueOrDefault(н.Key)?.Код,
                             StringComparer.Ordinal))
                {
                    // IDs of the base unit or of units not in the database are skipped with no
                    // message.
                    if (!известные.TryGetValue(ид, out ЕдиницаУчёта? единица))
                    {
                        continue;
                    }

                    // Kinds or codes that Можно rejects are reported and skipped.
                    if (!ЗагрузкаКурсов.Можно(единица.Вид, единица.Код))
                    {
                        беды.Add(
                            $"У «{единица.Название}» курс с сайта не загружается — его вводят руками: «Справочники» → «Валюты», карточка единицы.");

                        continue;
                    }

                    // До дня перед ближайшей своей ценой после даты, но не позже сегодняшнего дня.
                    DateOnly? следующая = службаЦен.Цены(ид)
                        .Where(ц => ц.ЗаОдну > 0 && ц.Дата > последняя)
                        .Select(ц => (DateOnly?)ц.Дата).FirstOrDefault();
                    // With date D and the next own positive price on D+10 the range ends on D+9;
                    // with no later price it ends today.
                    DateOnly поСамую = следующая.HasValue ? следующая.Value.AddDays(-1) : сегодня;
                    if (поСамую > сегодня)
                    {
                        поСамую = сегодня;
                    }

                    // The range starts ДнейЗапасаДогрузки (14) days before D, so D alone gives
                    // D−14 through the end computed above.
                    DateOnly сНуля = последняя.AddDays(-ДнейЗапасаДогрузки);
                    // A crypto start older than 364 days is clamped, unless D itself is that old,
                    // in which case the unit is reported for manual entry and skipped.
                    if (единица.Вид == ВидЕдиницы.Криптовалюта && сНуля < сегодня.AddDays(-364))
                    {
                        if (последняя < сегодня.AddDays(-364))
                        {
                            беды.Add($"{единица.Код}: сервис курсов криптовалют отдаёт только последний год — курс на {последняя:dd.MM.yyyy} введите руками в карточке единицы.");

                            continue;
                        }
                        сНуля = сегодня.AddDays(-364);
                    }

                    // Empty ranges are dropped, e.g. D twenty days in the future gives a start six
                    // days after today.
                    if (сНуля > поСамую)
                    {
                        continue;
                    }

                    заказы.Add((ид, единица.Код, единица.Вид, сНуля, поСамую));
                }
            }

            var ответы = new List<(Guid ид, string код, ВидЕдиницы вид, IReadOnlyList<(DateOnly, decimal)> курсы)>();
            foreach ((Guid ид, string код, ВидЕдиницы вид, DateOnly сНуля, DateOnly поДату) in заказы)
            {
                своя.Token.ThrowIfCancellationRequested();

                ИтогЗагрузкиКурсов загрузка = await загрузить(вид, код, базоваяКод, сНуля, поДату, своя.Token);

                if (сессия.Закрыта)
                {
                    return прервано;
                }

                // Here every failure is reported, including the "За" and "Новых" messages that
                // Обновить ignores.
                if (!загрузка.Удалось)
                {
                    беды.Add($"{код}: {загрузка.Сообщение}");

                    continue;
                }

                ответы.Add((ид, код, вид, загрузка.Курсы));
            }

            // A cancellation that arrived after the last download still stops the run before
            // anything is written.
            своя.Token.ThrowIfCancellationRequested();

            // Записывать нечего — базу не трогаем.
            if (ответы.Count == 0)
            {
                // Returns before the second wait and without touching settings; Догрузить never
                // stores the last-update moment.
                return new ИтогДогрузкиКурсов(Array.Empty<string>(), 0, беды);
            }

            if (!await Дождаться(сессия, шаг, своя.Token))
            {
                return прервано;
            }

            using (КонтекстБазы база = сессия.СоздатьКонтекст())
            {
                (List<string> записаны, int новых) = ЗаписатьОтветы(база, ответы, беды);
                // Returns the codes actually written, the count of downloaded rates and all
                // collected problems.
                return new ИтогДогрузкиКурсов(записаны, новых, беды);
            }
        }
        catch (OperationCanceledException) when (сессия.Закрыта && !отмена.IsCancellationRequested)
        {
            return прервано;
        }
        finally
        {
            // Stops the watchdog before the linked source is disposed.
            сторож?.Dispose();
        }
    }

    /// <summary>
    /// For each answer merges the unit's existing positive prices with the downloaded rates and
    /// writes the whole series, sorted by date, through ЗаписатьЦены.
    /// </summary>
    private static (List<string> записано, int добавлено) ЗаписатьОтветы(КонтекстБазы база,
        List<(Guid ид, string код, ВидЕдиницы вид, IReadOnlyList<(DateOnly, decimal)> курсы)> ответы,
        List<string> беды)
    {
        var службаЕдиниц = new СлужбаЕдиниц(база);
        // First throws if the base unit disappeared after the earlier read in the calling method.
        int знаков = база.Единицы.AsNoTracking().First(е => е.Базовая).ЗнаковПослеЗапятой;
        var записано = new List<string>();
        int добавлено = 0;

        foreach ((Guid ид, string код, ВидЕдиницы вид, IReadOnlyList<(DateOnly, decimal)> курсы) in ответы)
        {
            // Keyed by date, so two positive prices with the same date would make ToDictionary
            // throw.
            Dictionary<DateOnly, (DateOnly дата, decimal за1, ИсточникЦены источник)> по = службаЕдиниц
                .Цены(ид)
                .Where(ц => ц.ЗаОдну > 0)
                .Select(ц => (
                    ц.Дата,
                    // Цена хранится умноженной на множитель знаков базовой единицы — приводим к курсу за одну.
                    ц.ЗаОдну / (decimal)Деньги.Множитель(знаков),
                    ц.Источник))
                .ToDictionary(ц => ц.Дата);

            // A downloaded rate replaces an existing price on the same date and takes the source
            // ЗагрузкаКурсов gives for the kind.
            foreach ((DateOnly дата, decimal цена) in курсы)
            {
                по[дата] = (дата, цена, ЗагрузкаКурсов.Источник(вид));
            }

            ИтогЗаписи запись = службаЕдиниц.ЗаписатьЦены(
                ид,
                по.Values.OrderBy(ц => ц.дата).ToList());

            // On refusal all objection texts are joined with spaces into one problem line for the
            // unit.
            if (!запись.Удалось)
            {
                беды.Add($"{код}: {string.Join(" ", запись.Возражения.Select(в => в.Текст))}");
            }
            else
            {
                записано.Add(код);
                // Adds the number of downloaded rates, not the number of new dates.
                добавлено += курсы.Count;
            }
        }

        return (записано, добавлено);
    }

    /// <summary>
    /// Polls every step while the session is open and busy; the delay throws if the token is
    /// cancelled, and the result is true only if the session is still open.
    /// </summary>
    private static async Task<bool> Дождаться(СессияБазы сессия, TimeSpan шаг, CancellationToken отмена)
    {
        while (!сессия.Закрыта && сессия.ЗанятаФоном)
        {
            await Task.Delay(шаг, отмена);
        }

        return !сессия.Закрыта;
    }

    private static void Записать(КонтекстБазы база, string ключ, string значение)
    {
        // Read with tracking so that changing the value of an existing row is saved.
        Настройка? н = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (н == null)
        {
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        }
        else
        {
            н.Значение = значение;
        }

        // Saves at once, so each setting is stored apart from any price write.
        база.SaveChanges();
    }

    /// <summary>Загрузка курса единицы к базовой за период.</summary>
    internal delegate Task<ИтогЗагрузкиКурсов> Загрузчик(
        ВидЕдиницы вид, string код, string базоваяКод, DateOnly с, DateOnly по, CancellationToken отмена);
}
