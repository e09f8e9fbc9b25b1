using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Справочник единиц учёта — валют и прочих единиц — и их цен в базовой единице.
/// Базовая — одна: в ней считаются все итоги.
/// </summary>
public sealed class СлужбаЕдиниц
{
    private readonly КонтекстБазы контекст;

    public СлужбаЕдиниц(КонтекстБазы база) => контекст = база;

    /// <summary>Базовая единица. Её не убирают в архив и не удаляют.</summary>
    public ЕдиницаУчёта? Базовая() =>
        контекст.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);

    /// <summary>
    /// Взять валюту из каталога (<seealso cref="КаталогВалют"/>) и добавить в справочник:
    /// код, название, символ и знаки берутся готовыми. Если единица с этим кодом уже есть,
    /// её достают из архива.
    /// </summary>
    public ИтогЗаписи ДобавитьИзКаталога(string код)
    {
        var запись = КаталогВалют.Найти(код);
        if (запись is null)
            return ИтогЗаписи.Плохо(new Возражение("код", $"«{код}» нет в списке валют."));

        var есть = контекст.Единицы.FirstOrDefault(е => е.Код == запись.Код);
        if (есть is not null)
        {
            // A unit that already exists is only taken out of the archive. Its name, symbol and
            // precision are left as they are.
            есть.Архивная = false;
            контекст.SaveChanges();
            return ИтогЗаписи.Хорошо(есть.Ид);
        }

        // This must run before the Add. Otherwise the new unit would share its code with a deleted
        // unit that still holds it.
        ОсвободитьКод(запись.Код);
        var е2 = new ЕдиницаУчёта
        {
            Код = запись.Код, Название = запись.Название, Символ = запись.Символ,
            ЗнаковПослеЗапятой = запись.Знаков, Вид = запись.Вид,
            // Первая единица в справочнике становится базовой.
            Базовая = !контекст.Единицы.Any(е => е.Базовая),
        };
        контекст.Единицы.Add(е2);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(е2.Ид);
    }

    /// <summary>Добавить единицу вручную — без каталога.</summary>
    public ИтогЗаписи Создать(string код, string название, string символ, int знаков, ВидЕдиницы вид)
    {
        var возражения = new List<Возражение>();
        // The code is trimmed and upper-cased before the duplicate check, so " usd" and "USD"
        // count as the same code.
        код = (код ?? string.Empty).Trim().ToUpperInvariant();
        название = (название ?? string.Empty).Trim();

        if (код.Length == 0)
            возражения.Add(new Возражение("код", "У единицы должен быть короткий код."));
        else if (контекст.Единицы.Any(е => е.Код == код))
            возражения.Add(new Возражение("код", $"Единица с кодом «{код}» уже есть."));
        if (название.Length == 0)
            возражения.Add(new Возражение("название", "У единицы должно быть название."));
        if (знаков is < 0 or > 8)
            возражения.Add(new Возражение("знаков", "Знаков после запятой бывает от нуля до восьми."));
        if (возражения.Count > 0)
            return new ИтогЗаписи(null, возражения);

        ОсвободитьКод(код);
        var единица = new ЕдиницаУчёта
        {
            Код = код, Название = название, Символ = (символ ?? string.Empty).Trim(),
            ЗнаковПослеЗапятой = знаков, Вид = вид,
            Базовая = !контекст.Единицы.Any(е => е.Базовая),
        };
        контекст.Единицы.Add(единица);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(единица.Ид);
    }

    /// <summary>
    /// Код проверяется только среди живых единиц, а удалённые продолжают его занимать: их код
    /// заменяется надгробием, чтобы единицу с тем же кодом можно было завести заново.
    /// </summary>
    private void ОсвободитьКод(string код)
    {
        // This set is shared by all tombstones made in one pass. They are not saved yet, so the
        // database check in КодНадгробия cannot see them, and two deleted units could otherwise
        // get the same new code.
        var занятые = new HashSet<string>(StringComparer.Ordinal);
        // IgnoreQueryFilters makes sure deleted units holding this code are found even if a query
        // filter hides them from ordinary queries.
        foreach (var е in контекст.Единицы.IgnoreQueryFilters()
                     .Where(е => е.Код == код && е.УдаленоUtc != null).ToList())
            е.Код = КодНадгробия(е, занятые);
    }

    /// <summary>
    /// Надгробию — новый код, но в нём узнаётся исходный, а не случайные буквы:
    /// «USD» становится «USD~3f9a1c».
    /// </summary>
    private string КодНадгробия(ЕдиницаУчёта единица, ISet<string> занятые)
    {
        // A tombstone code is at most 16 characters: up to 9 of the original code, "~", then 6 hex
        // characters taken from the unit's own Ид. For "USD" it looks like "USD~3f9a1c". Codes
        // longer than 9 characters are cut to their first 9.
        var ведущий = единица.Код.Length > 9 ? единица.Код[..9] : единица.Код;
        var остаток = единица.Ид.ToString("N");
        // The Ид in "N" form has 32 hex characters, so this loop tries 27 six-character windows.
        // It starts at the tail and moves left one character at a time. The random fallback below
        // is used only when all 27 are taken.
        for (int к = остаток.Length - 6; к >= 0; к--)
        {
            var код = ведущий + "~" + остаток.Substring(к, 6);
            if (!занятые.Contains(код) && !контекст.Единицы.IgnoreQueryFilters().Any(е => е.Код == код))
            {
                занятые.Add(код);
                return код;
            }
        }
        string запасной;
        do
        {
            запасной = ведущий + "~" + Guid.NewGuid().ToString("N")[..6];
        } while (занятые.Contains(запасной) || контекст.Единицы.IgnoreQueryFilters().Any(е => е.Код == запасной));
        занятые.Add(запасной);
        return запасной;
    }

    /// <summary>Поправить карточку — код у единицы не меняют: на него могут ссылаться записи.</summary>
    public ИтогЗаписи Изменить(Guid ид, string название, string символ, int? знаков = null)
    {
        var единица = контекст.Единицы.FirstOrDefault(е => е.Ид == ид);
        if (единица is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Единица не найдена."));

        название = (название ?? string.Empty).Trim();
        if (название.Length == 0)
            return ИтогЗаписи.Плохо(new Возражение("название", "У единицы должно быть название."));

        // Precision is validated and guarded only when it actually changes. Sending the current
        // value passes even for a unit that is in use.
        if (знаков is int з && з != единица.ЗнаковПослеЗапятой)
        {
            if (з is < 0 or > 8)
                return ИтогЗаписи.Плохо(new Возражение("знаков", "Знаков после запятой бывает от нуля до восьми."));
            if (Используется(ид))
                return ИтогЗаписи.Плохо(new Возражение("знаков", "В этой единице уже есть счета или суммы. " +
                    "Смена точности изменила бы все записанные числа."));
            единица.ЗнаковПослеЗапятой = з;
        }

        единица.Название = название;
        единица.Символ = (символ ?? string.Empty).Trim();
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>В архив или обратно. Базовую убрать в архив нельзя.</summary>
    public ИтогЗаписи Архивировать(Guid ид, bool архив = true)
    {
        var единица = контекст.Единицы.FirstOrDefault(е => е.Ид == ид);
        if (единица is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Единица не найдена."));
        // This blocks only archiving the base unit. Restoring it with архив = false is allowed.
        if (архив && единица.Базовая)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Это базовая единица — в ней считаются все итоги. " +
                "Сначала назначьте базовой другую."));
        if (архив)
        {
            // Пока в единице есть живые счета, в архив её не убрать; удалённые счета не мешают.
            var живых = контекст.Счета.Where(с => с.ЕдиницаИд == ид && !с.Архивный).Count();
            if (живых > 0)
                return ИтогЗаписи.Плохо(new Возражение("ид",
                    "В этой единице есть живые счета. Уберите в архив сначала их."));
        }
        единица.Архивная = архив;
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Удалить можно только неиспользованную и небазовую — иначе суммы остались бы без валюты.
    /// Цены удаляются вместе с ней.
    /// </summary>
    public ИтогЗаписи Удалить(Guid ид)
    {
        var единица = контекст.Единицы.FirstOrDefault(е => е.Ид == ид);
        if (единица is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Единица не найдена."));
        if (единица.Базовая)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Это базовая единица — в ней считаются все итоги."));
        if (Используется(ид))
            return ИтогЗаписи.Плохо(new Возражение("ид", ЧемДержится(ид)));

        // Prices are removed explicitly before the unit itself is removed.
        foreach (var ц in контекст.ЦеныЕдиниц.Where(ц => ц.ЕдиницаИд == ид).ToList())
            контекст.ЦеныЕдиниц.Remove(ц);
        // Код заменяется надгробием до удаления, чтобы освободить его.
        единица.Код = КодНадгробия(единица, new HashSet<string>(StringComparer.Ordinal));
        контекст.Единицы.Remove(единица);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Схлопнуть дубли одной и той же валюты: счета, движения и статьи переносятся из первой
    /// единицы во вторую, а первая удаляется.
    ///
    /// У дублей не может быть разных курсов по определению — это одна и та же валюта. Если они всё же
    /// разошлись, пересчёта не будет: «доллар по семьдесят и доллар по восемьдесят» — не дубли, а
    /// две разные валюты, и их сложение исказило бы любой итог.
    /// </summary>
    public ИтогОбъединенияЕдиниц Объединить(Guid изЧего, Guid воЧто)
    {
        if (изЧего == воЧто)
            return Refusal("воЧто", "Это одна и та же единица.");

        var из = контекст.Единицы.FirstOrDefault(е => е.Ид == изЧего);
        var во = контекст.Единицы.FirstOrDefault(е => е.Ид == воЧто);
        if (из is null || во is null)
            return Refusal("изЧего", "Единица не найдена.");
        // The source unit is deleted at the end, and the base unit must never be deleted, so it
        // can only be the target.
        if (из.Базовая)
            return Refusal("изЧего", $"«{из.Код}» — базовая единица. Объедините наоборот: «{во.Код}» " +
                $"с «{из.Код}» — или сначала сделайте базовой «{во.Код}».");
        if (из.Вид != во.Вид)
            return Refusal("воЧто", $"«{из.Код}» и «{во.Код}» — единицы разного вида: объединяются только дубли одного и того же.");
        if (из.ЗнаковПослеЗапятой != во.ЗнаковПослеЗапятой)
            return Refusal("воЧто", $"У «{из.Код}» и «{во.Код}» разная точность ({из.ЗнаковПослеЗапятой} и " +
                $"{во.ЗнаковПослеЗапятой} знака после запятой) — суммы значили бы разное.");

        var предупреждения = new List<string>();

        var курсы = new СлужбаКурсов(контекст);
        // "Today" is the local date, used for both price lookups.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var ценаИз = курсы.ЦенаЗаОдну(из, сегодня);
        var ценаВо = курсы.ЦенаЗаОдну(во, сегодня);
        // The `is > 0` pattern is false for null, so the rate check runs only when both units have
        // a positive price for today.
        if (ценаИз is > 0 && ценаВо is > 0)
        {
            var отношение = ценаИз.Value / ценаВо.Value;
            // Example: 79 and 80 give a ratio of 0.9875. That is 0.0125 away from 1, which is
            // within ДопускКурса (0.02), so the merge goes on. 75 and 80 give 0.9375 and are
            // refused.
            if (Math.Abs(отношение - 1m) > ДопускКурса)
                return Refusal("воЧто", $"По курсам «{из.Код}» и «{во.Код}» — разные деньги: " +
                    $"1 {из.Код} = {отношение:0.####} {во.Код}. Объединение не пересчитывает суммы и исказило бы их.");
        }
        else
        {
            if (!во.Базовая)
                return Refusal("воЧто", $"Курса «{(ценаИз is > 0 ? во.Код : из.Код)}» в базе нет — не проверить, " +
                    "одни ли это деньги. Без курса объединять можно только с базовой валютой.");
            предупреждения.Add($"курса «{из.Код}» в базе нет — сверить не по чему, «{из.Код}» считается теми же деньгами, что «{во.Код}»");
        }

        // If anything below throws, Dispose runs without Commit and the EF Core transaction is
        // rolled back. All batch saves made so far are undone with it.
        var транзакция = контекст.Database.BeginTransaction();
        try
        {
            // Обмены между счетами этих двух единиц с равными суммами после слияния становятся
            // переводами; с разными суммами остаются обменами и попадают в предупреждения.
            var своиОперации = контекст.Движения.Where(д => д.ЕдиницаИд == из.Ид)
                .Select(д => д.ОперацияИд).Distinct().ToList();
            int сменилисьОперации = 0;
            var перепривязатьОперацию = new HashSet<Guid>();
            foreach (var о in контекст.Операции.AsNoTracking()
                         .Include(о => о.Движения)
                         .Include(о => о.Разбиение)
                         .Where(о => о.Вид == ВидОперации.Обмен && своиОперации.Contains(о.Ид)).ToList())
            {
                // An exchange becomes a transfer only when it has exactly two movements, no split,
                // and both movements sit in these two units. Their sums must also add to zero, for
                // example -100 and +100. The same shape with a non-zero total, such as -100 and
                // +98, is only counted for the warning.
                if (о.Движения.Count == 2 && о.Разбиение.Count == 0
                    && !о.Движения.Any(д => д.ЕдиницаИд != из.Ид && д.ЕдиницаИд != во.Ид)
                    && о.Движения.Sum(д => д.Сумма) == 0)
                    перепривязатьОперацию.Add(о.Ид);
                else if (о.Движения.Count == 2 && о.Разбиение.Count == 0
                    && !о.Движения.Any(д => д.ЕдиницаИд != из.Ид && д.ЕдиницаИд != во.Ид))
                    сменилисьОперации++;
            }
            if (сменилисьОперации > 0)
                предупреждения.Add(
                    $"переводов между счетами «{из.Код}» и «{во.Код}» с разными суммами: {сменилисьОперации} — " +
                    "они остались обменами с разницей; посмотрите их в ленте");

            var изИд = из.Ид; var воИд = во.Ид;
            var движенияЗаписей = контекст.Движения.IgnoreQueryFilters().AsNoTracking()
                .Where(д => д.ЕдиницаИд == изИд)
                .Select(д => new { д.Ид, д.ОперацияИд })
                .AsEnumerable()
                .GroupBy(г => г.ОперацияИд)
                .ToDictionary(г => г.Key, г => г.Select(д => д.Ид).ToList());
            int переводов = 0;
            // Партиями по 300 операций, чтобы списки идентификаторов в запросах не разрастались.
            foreach (var партия in движенияЗаписей.Keys
                         .Union(перепривязатьОперацию).Chunk(300))
            {
                // An operation with no recorded movements of `из` yields an empty list rather than
                // failing the lookup.
                var иды = партия.SelectMany(ид => движенияЗаписей.GetValueOrDefault(ид) ?? new()).ToList();
                foreach (var д in контекст.Движения.IgnoreQueryFilters()
                             .Where(д => иды.Contains(д.Ид)).ToList())
                {
                    д.ЕдиницаИд = воИд;
                    // This counts movements, not operations, and the total is reported as
                    // ПерепривязаноДвижений.
                    переводов++;
                }
                var переводы = партия.Where(перепривязатьОперацию.Contains).ToList();
                foreach (var о in контекст.Операции.Where(о => переводы.Contains(о.Ид)).ToList())
                    о.Вид = ВидОперации.Перевод;
                контекст.SaveChanges();
                // Clear detaches every tracked entity after each batch, so memory stays flat over
                // many batches. The `из` and `во` objects loaded earlier are detached too, which
                // is why both units are reloaded below before they are changed.
                контекст.ChangeTracker.Clear();
            }

            // These are reloaded because Clear detached the earlier instances, and changes to
            // detached objects would not be saved.
            из = контекст.Единицы.First(е => е.Ид == изИд);
            во = контекст.Единицы.First(е => е.Ид == воИд);

            var счета = контекст.Счета.IgnoreQueryFilters().Where(с => с.ЕдиницаИд == из.Ид).ToList();
            foreach (var с in счета)
                с.ЕдиницаИд = во.Ид;

            foreach (var с in контекст.Статьи.IgnoreQueryFilters().Where(с => с.ЕдиницаПоУмолчаниюИд == из.Ид).ToList())
                с.ЕдиницаПоУмолчаниюИд = во.Ид;
            // The source's prices are dropped, not moved. The target keeps only its own price
            // history.
            foreach (var ц in контекст.ЦеныЕдиниц.Where(ц => ц.ЕдиницаИд == из.Ид).ToList())
                контекст.ЦеныЕдиниц.Remove(ц);

            // Если пересчёт вёлся в удаляемую единицу, он переходит на оставшуюся.
            var записанВДругую = Настройки.ЕдиницаПересчёта.Прочитать(контекст) == из.Ид;
            if (записанВДругую)
            {
                Настройки.ЕдиницаПересчёта.Записать(контекст, во.Ид);
            }

            // Удалённая единица помнит, куда её слили.
            ЗапомнитьСлияние(из.Ид, во.Ид);

            // The target now holds the moved accounts, so it is taken out of the archive.
            if (во.Архивная) во.Архивная = false;
            // Код удаляемой единицы освобождается надгробием.
            из.Код = КодНадгробия(из, new HashSet<string>(StringComparer.Ordinal));
            контекст.Единицы.Remove(из);
            контекст.SaveChanges();

            транзакция.Commit();
            return new ИтогОбъединенияЕдиниц(ИтогЗаписи.Хорошо(во.Ид), счета.Count, переводов, предупреждения);
        }
        finally
        {
            транзакция.Dispose();
        }
    }

    /// <summary>
    /// A refusal reports zero relinked accounts and movements and no warnings.
    /// </summary>
    internal static ИтогОбъединенияЕдиниц Refusal(string поле, string текст) =>
        new(ИтогЗаписи.Плохо(new Возражение(поле, текст)), 0, 0, Array.Empty<string>());

    /// <summary>Насколько могут расходиться курсы двух единиц, объединяемых как одна валюта.</summary>
    public const decimal ДопускКурса = 0.02m;

    private const string ПрефиксСлияния = "единица.слита.";

    /// <summary>
    /// Запомнить, в какую единицу слита удалённая; единицы, слитые раньше в удалённую,
    /// перенаправляются туда же.
    /// </summary>
    private void ЗапомнитьСлияние(Guid из, Guid во)
    {
        // The key uses the "N" form of the Ид (no dashes). The value uses the default form with
        // dashes, and the comparison below relies on that same form.
        var ключ = ПрефиксСлияния + из.ToString("N");
        var запись = контекст.Настройки.FirstOrDefault(x => x.Ключ == ключ);
        if (запись is null) контекст.Настройки.Add(new Настройка { Ключ = ключ, Значение = во.ToString() });
        else запись.Значение = во.ToString();

        // This keeps every redirect one hop long. If A was merged into B earlier and B is now
        // merged into C, A's record is rewritten to point at C.
        foreach (var x in контекст.Настройки
                     .Where(x => x.Ключ.StartsWith(ПрефиксСлияния) && x.Значение == из.ToString()).ToList())
            x.Значение = во.ToString();
    }

    /// <summary>Куда слита единица — null, если её никуда не сливали.</summary>
    public Guid? КудаСлита(Guid ид)
    {
        var ключ = ПрефиксСлияния + ид.ToString("N");
        var значение = контекст.Настройки.AsNoTracking().FirstOrDefault(x => x.Ключ == ключ)?.Значение;
        // This returns null when the stored target no longer exists, as well as when nothing was
        // recorded.
        return Guid.TryParse(значение, out var во) && контекст.Единицы.Any(е => е.Ид == во) ? во : null;
    }

    /// <summary>
    /// Сделать единицу базовой: цены остальных пересчитываются в неё по её цене на ту же дату, прежняя базовая
    /// получает обратную цену; цены на даты, где у новой базовой цены нет, убираются.
    /// </summary>
    public ИтогПеребазирования СделатьБазовой(Guid ид)
    {
        var новая = контекст.Единицы.FirstOrDefault(е => е.Ид == ид);
        if (новая is null) return new(ИтогЗаписи.Плохо(new Возражение("ид", "Единица не найдена.")), 0, 0);
        var прежняя = контекст.Единицы.FirstOrDefault(е => е.Базовая);
        if (прежняя is null || прежняя.Ид == ид) return new(ИтогЗаписи.Хорошо(ид), 0, 0);
        var цены = контекст.ЦеныЕдиниц.ToList();
        var своиЦены = цены.Where(ц => ц.ЕдиницаИд == ид).ToList();
        var курс = своиЦены.Where(ц => ц.ЗаОдну > 0).GroupBy(ц => ц.Дата).ToDictionary(г => г.Key, г => г.First().ЗаОдну);
        void Поставить(ЦенаЕдиницы цена, decimal заОдну)
        {
            цена.Номинал = ПодобратьНоминал(заОдну, новая.ЗнаковПослеЗапятой);
            цена.ЦенаВБазовой = Деньги.Округлить(заОдну * цена.Номинал, новая.ЗнаковПослеЗапятой);
        }
        int пересчитано = 0, потеряно = 0;
        foreach (var цена in цены.Where(ц => ц.ЕдиницаИд != ид))
        {
            if (!курс.TryGetValue(цена.Дата, out var к)) { контекст.ЦеныЕдиниц.Remove(цена); потеряно++; continue; }
            Поставить(цена, цена.ЗаОдну / к);
            пересчитано++;
        }
        foreach (var (дата, к) in курс)
        {
            var обратная = new ЦенаЕдиницы { ЕдиницаИд = прежняя.Ид, Дата = дата, ЦенаВБазовой = 0, Источник = ИсточникЦены.Расчёт };
            Поставить(обратная, Деньги.Множитель(прежняя.ЗнаковПослеЗапятой) / к);
            контекст.ЦеныЕдиниц.Add(обратная);
        }
        контекст.ЦеныЕдиниц.RemoveRange(своиЦены);
        прежняя.Базовая = false;
        новая.Базовая = true;
        контекст.SaveChanges();
        return new(ИтогЗаписи.Хорошо(ид), пересчитано, потеряно);
    }

    /// <summary>Все цены единицы по возрастанию даты.</summary>
    public List<ЦенаЕдиницы> Цены(Guid ид) =>
        контекст.ЦеныЕдиниц.AsNoTracking().Where(ц => ц.ЕдиницаИд == ид)
            .OrderBy(ц => ц.Дата).ToList();

    /// <summary>
    /// За сколько штук записывается цена: она хранится целым числом долей базовой единицы,
    /// и для дешёвых единиц номинал растёт в десять раз, до миллиона, пока цена не наберёт
    /// тысячу долей.
    /// </summary>
    internal static int ПодобратьНоминал(decimal заОдну, int знаковБазовой)
    {
        long множитель = Деньги.Множитель(знаковБазовой);
        int номинал = 1;
        // The loop stops at a nominal of 1 000 000 even if the price is still under 1000 parts.
        // Example: if Множитель gives 100, a price of 0.5 gives 50, then 500, then 5000, so the
        // nominal is 100.
        while (номинал < 1_000_000 && заОдну * номинал * множитель < 1000m)
            номинал *= 10;
        return номинал;
    }

    /// <summary>
    /// Записать цены единицы с источником по умолчанию; цены на даты, которых нет в списке,
    /// убираются.
    /// </summary>
    public ИтогЗаписи ЗаписатьЦены(Guid ид, IReadOnlyList<(DateOnly Дата, decimal ЦенаЗаОдну)> цены) =>
        ЗаписатьЦены(ид, цены.Select(ц => (ц.Дата, ц.ЦенаЗаОдну, ИсточникЦены.Вручную)).ToList());

    public ИтогЗаписи ЗаписатьЦены(Guid ид, IReadOnlyList<(DateOnly Дата, decimal ЦенаЗаОдну,
        ИсточникЦены Источник)> цены) => Записать(ид, цены, убратьОстальные: true);

    /// <summary>
    /// Добавить цены к уже записанным, не убирая цены на другие даты
    /// (в отличие от <seealso cref="ЗаписатьЦены(Guid, IReadOnlyList{ValueTuple{DateOnly, decimal, ИсточникЦены}})"/>).
    /// </summary>
    public ИтогЗаписи ДополнитьЦены(Guid ид, IReadOnlyList<(DateOnly Дата, decimal ЦенаЗаОдну,
        ИсточникЦены Источник)> цены) => Записать(ид, цены, убратьОстальные: false);

    private ИтогЗаписи Записать(Guid ид, IReadOnlyList<(DateOnly Дата, decimal ЦенаЗаОдну,
        ИсточникЦены Источник)> цены, bool убратьОстальные)
    {
        var единица = контекст.Единицы.FirstOrDefault(е => е.Ид == ид);
        if (единица is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Единица не найдена."));
        // The base unit has no price because every other price is expressed in it.
        if (единица.Базовая)
            return ИтогЗаписи.Плохо(new Возражение("ид", "У базовой единицы цены нет: в ней считается всё остальное."));
        var базовая = Базовая();
        if (базовая is null) return ИтогЗаписи.Плохо(new Возражение("ид", "В базе не назначена базовая единица."));
        if (цены.Any(ц => ц.ЦенаЗаОдну <= 0))
            return ИтогЗаписи.Плохо(new Возражение("цены", "Цена бывает только больше нуля."));
        // One date may appear only once in the list, so each date matches at most one stored row.
        if (цены.GroupBy(ц => ц.Дата).Any(г => г.Count() > 1))
            return ИтогЗаписи.Плохо(new Возражение("цены", "На одну дату — одна цена."));

        var номиналНовых = 1;
        if (цены.Count > 0)
        {
            // The nominal comes from the smallest price in the batch, so all prices written in one
            // call share the same nominal.
            номиналНовых = ПодобратьНоминал(цены.Min(ц => ц.ЦенаЗаОдну), базовая.ЗнаковПослеЗапятой);
            // Even at the largest nominal, rounding to the base unit's digits can give zero. Such
            // a price cannot be stored at all.
            if (Деньги.Округлить(цены.Min(ц => ц.ЦенаЗаОдну) * номиналНовых, базовая.ЗнаковПослеЗапятой) <= 0)
                return ИтогЗаписи.Плохо(new Возражение("цены",
                    $"Цена слишком мала, чтобы записать её в {базовая.Код}: " +
                    $"даже за {номиналНовых:N0} единиц выходит меньше самой мелкой монеты."));
        }

        var существующие = контекст.ЦеныЕдиниц.IgnoreQueryFilters()
            .Where(ц => ц.ЕдиницаИд == ид).ToList();
        // If the stored prices already have several rows for one date, only the one with the
        // lowest Ид is updated. The others are left as they are.
        var поДате = существующие.GroupBy(ц => ц.Дата)
            .ToDictionary(г => г.Key, г => г.OrderBy(ц => ц.Ид).First());

        // Удалённая цена на присланную дату восстанавливается с новым значением.
        var остаются = цены.Select(ц => ц.Дата).ToHashSet();

        foreach (var (дата, цена, источник) in цены)
        {
            var заОдну = Деньги.Округлить(цена * номиналНовых, базовая.ЗнаковПослеЗапятой);
            if (поДате.TryGetValue(дата, out var ц))
            {
                if (ц.УдаленоUtc is not null || ц.Номинал != номиналНовых || ц.ЦенаВБазовой != заОдну)
                {
                    // Clearing УдаленоUtc brings a deleted price back with the new value instead
                    // of adding a second row for the same date.
                    ц.УдаленоUtc = null;
                    ц.Номинал = номиналНовых;
                    ц.ЦенаВБазовой = заОдну;
                    ц.Источник = источник;
                }
            }
            else
            {
                контекст.ЦеныЕдиниц.Add(new ЦенаЕдиницы
                {
                    ЕдиницаИд = ид, Дата = дата, Номинал = номиналНовых,
                    ЦенаВБазовой = заОдну, Источник = источник,
                });
            }
        }

        // При полной замене убираются живые цены на даты, которых нет в присланном списке.
        if (убратьОстальные)
            foreach (var ц in существующие.Where(ц => ц.УдаленоUtc is null && !остаются.Contains(ц.Дата)))
                контекст.ЦеныЕдиниц.Remove(ц);

        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    private string ЧемДержится(Guid ид)
    {
        // Что держит единицу: счета — по названиям, остальное — числом.
        var детали = new List<string>();
        // At most four account names are listed, while `всего` counts all of them, for example "A,
        // B, C, D и ещё 3".
        var счета = контекст.Счета.Where(с => с.ЕдиницаИд == ид).Select(с => с.Название).Take(4).ToList();
        var всего = контекст.Счета.Count(с => с.ЕдиницаИд == ид);
        if (счета.Count > 0)
            детали.Add("счета: " + string.Join(", ", счета) + (всего > счета.Count ? $" и ещё {всего - счета.Count}" : ""));
        var движений = контекст.Движения.Count(д => д.ЕдиницаИд == ид);
        if (движений > 0) детали.Add($"записи: {движений}");
        var статей = контекст.Статьи.Count(с => с.ЕдиницаПоУмолчаниюИд == ид);
        if (статей > 0) детали.Add($"статьи с единицей по умолчанию: {статей}");
        return "На эту единицу ссылаются " + string.Join("; ", детали) +
               ". Удалите или уберите в архив их — либо уберите в архив саму единицу: курсы удалению не мешают.";
    }

    /// <summary>Есть ли в единице счета, записи или статьи, у которых она стоит по умолчанию.</summary>
    public bool Используется(Guid ид) =>
        контекст.Счета.Any(с => с.ЕдиницаИд == ид) ||
        контекст.Движения.Any(д => д.ЕдиницаИд == ид) ||
        контекст.Статьи.Any(с => с.ЕдиницаПоУмолчаниюИд == ид);
}

#if ПОВТОР // built copy: ИтогОбъединенияЕдиниц.cs
/// <summary>Результат объединения единиц: что стало с привязками и о чём предупредить.</summary>
public sealed record ИтогОбъединенияЕдиниц(
    ИтогЗаписи Итог, int ПерепривязаноСчетов, int ПерепривязаноДвижений,
    IReadOnlyList<string> Предупреждения);
#endif
