/*
 * Records the money and head counts around animals held in the database context `база`. It covers
 * card details and status, fundraising goals and donations for wards, litters with their young and
 * their booking and sale, paid lessons for pupils, farm produce and herd size, and reports over
 * all of these. Every income goes through the private `Доход`, which finds or creates an income
 * category under the "Животные" root, a contact by name and a project before handing one split to
 * `СлужбаОпераций.ЗаписатьДоход`. Reports gather project ids with `ВеткаПроекта` (a project plus
 * every project whose path starts with its path) and pass them to the private `Деньги` overload,
 * which sums confirmed splits per category in the base currency. Writing methods change tracked
 * entities and call `SaveChanges` themselves, and after a call into another service they reload
 * the animal with `Найти` before changing it further.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Животные и их деньги: подопечные и сборы, помёты и продажа детёнышей, занятия учеников,
/// продукция и поголовье подворья.
/// </summary>
public sealed class СлужбаЗанятийПитомцев(КонтекстБазы база)
{
    /// <summary>
    /// Name of the root income category; `СтатьяДохода` and `СтатьяДоходаЕсть` look for it only
    /// among categories with no parent and of income type, and the other constants here are the
    /// names of its children.
    /// </summary>
    public const string ВеткаДоходов = "Животные";
    public const string СтатьяПожертвований = "Пожертвования";
    public const string СтатьяЗадатков = "Задатки";
    public const string СтатьяПродаж = "Продажа щенков и котят";
    public const string СтатьяЗанятий = "Занятия с животными";
    public const string СтатьяПродукции = "Продукция подворья";

    /// <summary>
    /// Tracked lookup, so callers can change the returned entity and save it; returns null when no
    /// animal has the id.
    /// </summary>
    private Питомец? Найти(Guid ид) => база.Питомцы.FirstOrDefault(п => п.Ид == ид);
    /// <summary>
    /// Shared failure result for a missing animal, reported against the field "ид".
    /// </summary>
    private static ИтогЗаписи НетТакого(Guid ид) => ИтогЗаписи.Плохо(new Возражение("ид", "Животное не найдено."));
    /// <summary>
    /// Normalises optional text: null, empty or whitespace-only input becomes null, anything else
    /// is trimmed, so "  Анна " is stored as "Анна" and "   " clears the field.
    /// </summary>
    private static string? Чисто(string? т) => string.IsNullOrWhiteSpace(т) ? null : т.Trim();

    // ---- карточка ---------------------------------------------------------------------------

    /// <summary>
    /// Записывает подробности карточки: дату поступления, откуда, куратора, у кого, хозяина,
    /// телефон и цену занятия. Пустые поля очищаются.
    /// </summary>
    public ИтогЗаписи ЗадатьПодробности(Guid ид, ПодробностиЗанятия д)
    {
        var п = Найти(ид);
        if (п is null) return НетТакого(ид);
        // Only the date part of the local clock is compared, so an arrival dated today passes and
        // one dated tomorrow is refused.
        if (д.ДатаПоступления is { } срок && срок > DateOnly.FromDateTime(DateTime.Today))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.ДатаПоступления),
                "День поступления ещё не наступил — проверьте дату."));
        // The pattern `is < 0` on a nullable price lets null through, which clears the price; zero
        // is allowed.
        if (д.ЦенаЗанятия is < 0)
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.ЦенаЗанятия),
                "Цена занятия — не меньше нуля."));

        // Every field is overwritten, with null where the input is blank, so a caller has to send
        // the complete set of details and not only the ones that changed.
        п.ДатаПоступления = д.ДатаПоступления;
        п.Откуда = Чисто(д.Откуда);
        п.Куратор = Чисто(д.Куратор);
        п.УКого = Чисто(д.УКого);
        п.Хозяин = Чисто(д.Хозяин);
        п.Телефон = Чисто(д.Телефон);
        п.ЦенаЗанятия = д.ЦенаЗанятия;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Сколько подопечных: под опекой по статусам, пристроенных и поступивших за год.
    /// </summary>
    public СводкаПодопечных Подопечные(DateOnly сегодня)
    {
        // Lower bound of the one-year window, used with a strict greater-than: a departure or
        // arrival exactly one year before `сегодня` is not counted, one a day later is.
        var год = сегодня.AddYears(-1);
        // Only the four fields the counts need are read; filtering by departure and status then
        // happens in memory on this list.
        var сейчас = база.Питомцы.AsNoTracking()
            .Where(п => п.Роль == РольПитомца.Подопечный)
            .Select(п => new { п.Статус, п.Выбытие, п.ДатаВыбытия, п.ДатаПоступления })
            .ToList();
        // Under care means no departure recorded; the three status counts are taken only from this
        // subset, so a departed animal whose status was never changed is left out of them.
        var под = сейчас.Where(п => п.Выбытие == ВыбытиеПитомца.Нет).ToList();
        return new СводкаПодопечных(под.Count,
            под.Count(п => п.Статус == СтатусПитомца.Передержка),
            под.Count(п => п.Статус == СтатусПитомца.ВЛечении),
            под.Count(п => п.Статус == СтатусПитомца.ИщетДом),
            сейчас.Count(п => п.Выбытие == ВыбытиеПитомца.Пристроен
                              && п.ДатаВыбытия is { } ушёл && ушёл > год),
            сейчас.Count(п => п.ДатаПоступления is { } пришёл && пришёл > год));
    }

    /// <summary>Меняет статус животного; для «на передержке» запоминает, у кого оно.</summary>
    public ИтогЗаписи Статус(Guid ид, СтатусПитомца статус, string? уКого = null)
    {
        var п = Найти(ид);
        if (п is null) return НетТакого(ид);
        п.Статус = статус;
        // For Передержка, a blank value keeps who had the animal before instead of clearing it.
        if (статус == СтатусПитомца.Передержка) п.УКого = Чисто(уКого) ?? п.УКого;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Пристраивает животное: выбытие «Пристроен», новый хозяин и его телефон.</summary>
    public ИтогЗаписи Пристроить(Guid ид, DateOnly дата, string? кому, string? телефон)
    {
        var п = Найти(ид);
        if (п is null) return НетТакого(ид);
        var кто = Чисто(кому);
        // The new owner's name is required and checked before anything is written, so a missing
        // name leaves the animal untouched.
        if (кто is null) return ИтогЗаписи.Плохо(new Возражение("кому", "Кому пристроен — имя нового хозяина."));
        // The departure itself is recorded by `СлужбаПитомцев.Выбыть`; its failure result is
        // returned unchanged, and on success the animal is fetched again with `Найти` before the
        // owner fields are set.
        var итог = new СлужбаПитомцев(база).Выбыть(ид, ВыбытиеПитомца.Пристроен, дата);
        if (!итог.Удалось) return итог;
        п = Найти(ид)!;
        п.Кому = кто;
        // A blank phone keeps the phone already on the card instead of clearing it.
        п.Телефон = Чисто(телефон) ?? п.Телефон;
        // The status is set to Оставлен together with the departure, replacing any care status
        // such as Передержка or ВЛечении.
        п.Статус = СтатусПитомца.Оставлен;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    // ---- сборы ------------------------------------------------------------------------------

    /// <summary>
    /// Задаёт сбор: без животного — общий (папка подопечных), с животным — по его проекту.
    /// Цель 0 — снять сбор. Собранное считается по доходу с этого проекта.
    /// </summary>
    public ИтогЗаписи Сбор(Guid? питомецИд, long цель, DateOnly? до)
    {
        // A negative goal is refused; zero passes and later removes the goal instead of setting
        // one.
        if (цель < 0) return ИтогЗаписи.Плохо(new Возражение(nameof(цель), "Сколько собрать — не меньше нуля."));
        Guid проектИд;
        // With an animal, the goal is set on that animal's own project, which must already be
        // filled in on its card; this method does not create one.
        if (питомецИд is { } ид)
        {
            var п = Найти(ид);
            if (п is null) return НетТакого(ид);
            if (п.ПроектИд is not { } своего) return ИтогЗаписи.Плохо(new Возражение(nameof(питомецИд),
                $"У «{п.Название}» нет проекта — укажите его в карточке: по нему считается собранное."));
            проектИд = своего;
        }
        else
        {
            // Without an animal, the wards' role folder project is used and created if it is
            // absent; a failure to create it is returned unchanged.
            var папка = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(РольПитомца.Подопечный), создать: true);
            if (!папка.Удалось) return папка;
            проектИд = папка.Запись!.Value;
        }
        // `First` rather than `FirstOrDefault`: the id comes from the animal card or from the
        // folder result, and a project missing for it throws.
        var проект = база.Проекты.AsNoTracking().First(п => п.Ид == проектИд);
        // The plan keeps the project's start date; a goal of 0 passes null for both the deadline
        // and the amount, so `Сбор(null, 0, d)` clears the general goal, while `Сбор(id, 50000,
        // d)` sets 50000 with deadline d.
        return new СлужбаПроектов(база).ЗадатьПлан(проект.Ид, проект.ДатаНачала,
            цель > 0 ? до : null, цель > 0 ? цель : null);
    }

    /// <summary>
    /// Сборы для «Отчётов»: общий (если есть папка) и сборы по проектам подопечных, с ближайшим
    /// сроком первыми. Собранное — пожертвования на проект за всё время.
    /// </summary>
    public IReadOnlyList<СборПодопечных> Сборы()
    {
        var сборы = new List<СборПодопечных>();
        // The folder is looked up without creating it; when it is absent only per-animal goals are
        // listed.
        var папка = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(РольПитомца.Подопечный), создать: false);
        var питомцы = база.Питомцы.AsNoTracking()
            .Where(п => п.Роль == РольПитомца.Подопечный && п.ПроектИд != null)
            .Select(п => new { п.Ид, п.Название, ПроектИд = п.ПроектИд!.Value }).ToList();
        // Candidate projects are those of wards plus the folder; only those with a positive
        // `Смета` count as open goals, so goals cleared by `Сбор` with 0 disappear here.
        var иды = питомцы.Select(п => п.ПроектИд).ToList();
        if (папка.Удалось) иды.Add(папка.Запись!.Value);
        var проекты = база.Проекты.AsNoTracking()
            .Where(п => иды.Contains(п.Ид) && п.Смета != null && п.Смета > 0).ToList();
        foreach (var проект in проекты)
        {
            // The first ward bound to the project gives the goal its name; the folder project has
            // no ward and is labelled "на всех".
            var кому = питомцы.FirstOrDefault(п => п.ПроектИд == проект.Ид);
            // Collected is the donations income over the whole date range for this single project
            // id; `ДоходыСтатьи` is given only this id, not the project's sub-branch.
            var собрано = ДоходыСтатьи(new() { проект.Ид }, СтатьяПожертвований, DateOnly.MinValue, DateOnly.MaxValue);
            сборы.Add(new(проект.Ид, кому?.Ид, кому?.Название ?? "на всех", проект.Смета!.Value,
                собрано, проект.ДатаОкончания));
        }
        // Goals without a deadline sort last because a null `До` is replaced by DateOnly.MaxValue.
        return сборы.OrderBy(с => с.До ?? DateOnly.MaxValue).ToList();
    }

    /// <summary>
    /// Пожертвование — доход в приход по статье «Пожертвования» и проекту сбора: адресного — если
    /// указан, общего — если нет.
    /// </summary>
    public ИтогЗаписи Пожертвование(DateOnly дата, Guid счётИд, long сумма, Guid? питомецИд, string? отКого,
        string? примечание = null)
        => Доход(дата, счётИд, сумма, СтатьяПожертвований,
            ПроектДля(питомецИд, РольПитомца.Подопечный), отКого, примечание);

    /// <summary>
    /// Отчёт по подопечным за период: деньги, сколько поступило, пристроено и под опекой,
    /// сборы и жертвователи.
    /// </summary>
    public ОтчётПодопечных Отчёт(DateOnly с, DateOnly по)
    {
        // Money for the wards' role over the period, taken from the role folder branch; zeroes
        // when the folder does not exist.
        var деньги = Деньги(РольПитомца.Подопечный, с, по);
        var питомцы = база.Питомцы.AsNoTracking()
            .Where(п => п.Роль == РольПитомца.Подопечный)
            .Select(п => new { п.Выбытие, п.ДатаВыбытия, п.ДатаПоступления })
            .ToList();
        // Arrivals and placements are counted when their date falls in [с, по], both ends
        // included, while the under-care count ignores the period and reflects the current state.
        var поступило = питомцы.Count(п => п.ДатаПоступления is { } ко
            && ко >= с && ко <= по);
        var пристроено = питомцы.Count(п => п.Выбытие == ВыбытиеПитомца.Пристроен
            && п.ДатаВыбытия is { } ушёл && ушёл >= с && ушёл <= по);
        var под = питомцы.Count(п => п.Выбытие == ВыбытиеПитомца.Нет);
        var папка = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(РольПитомца.Подопечный), создать: false);
        // Donors are gathered over the folder and all its sub-projects; with no folder the donor
        // list stays empty.
        var проекты = папка.Удалось ? ВеткаПроекта(папка.Запись) : new List<Guid>();
        var жертвователи = new List<(string, long)>();
        // The donations category is looked up without being created, so a database that never
        // recorded a donation gives an empty donor list.
        if (проекты.Count > 0)
            if (СтатьяДоходаЕсть(СтатьяПожертвований) is { } статья)
            {
                // A split counts for a project by its own project when it has one, and by the
                // operation's project only when the split has none; only confirmed income
                // operations inside the period are taken.
                var строки = (
                    from р in база.Разбиения.AsNoTracking()
                    join о in база.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                    where о.Подтверждена && о.Вид == ВидОперации.Доход
                          && о.Дата >= с && о.Дата <= по && р.СтатьяИд == статья
                          && ((р.ПроектИд != null && проекты.Contains(р.ПроектИд.Value))
                              || (р.ПроектИд == null && о.ПроектИд != null && проекты.Contains(о.ПроектИд!.Value)))
                    select new { о.КонтактИд, р.Сумма }).ToList();
                // All contacts are loaded once into a dictionary so that names are resolved in
                // memory after the query.
                var имена = база.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название);
                // Splits with no contact, or with a contact missing from the dictionary, merge
                // into one "без имени" group; groups are sorted by total, so 500 and 300 from one
                // contact and 400 unnamed give that name with 800, then "без имени" with 400.
                жертвователи = строки
                    .GroupBy(х => х.КонтактИд is { } к && имена.TryGetValue(к, out var имя) ? имя : "без имени")
                    .Select(г => (г.Key, г.Sum(х => х.Сумма)))
                    .OrderByDescending(х => х.Item2).ToList();
            }
        // `Сборы()` is the full list of goals and does not depend on the report period.
        return new ОтчётПодопечных(с, по, деньги, поступило, пристроено, под,
            Сборы(), (IReadOnlyList<(string Кто, long Сумма)>)жертвователи);
    }

    /// <summary>Текст отчёта для «поделиться»: деньги, движение подопечных, сборы и благодарность.</summary>
    public static string ОтчётТекстом(ОтчётПодопечных о, bool сИменами,
        Func<long, string> р, string заголовок)
    {
        // Builds plain text; amounts are formatted by the caller's `р`, so the currency and number
        // format are decided outside this method.
        var т = new System.Text.StringBuilder();
        т.AppendLine(заголовок);
        т.AppendLine();
        т.AppendLine($"Собрано: {р(о.Деньги.Получено)}");
        т.Append($"Потрачено: {р(о.Деньги.Потрачено)}");
        // At most six expense categories are listed, in the order supplied by `Деньги`, which puts
        // the largest first; their names are lower-cased.
        if (о.Деньги.Расходы.Count > 0)
            т.Append(" — " + string.Join(", ",
                о.Деньги.Расходы.Take(6).Select(х => $"{х.Название.ToLowerInvariant()} {р(х.Сумма)}")));
        т.AppendLine();
        // The "Из своих" line is written only when that amount is positive.
        if (о.Деньги.ИзСвоих > 0)
            т.AppendLine($"Из своих доложено: {р(о.Деньги.ИзСвоих)}");
        т.AppendLine($"Поступило {о.Поступило} · пристроено {о.Пристроено} · под опекой {о.ПодОпекой}");
        if (о.Сборы.Count > 0)
        {
            т.AppendLine();
            т.AppendLine("Сборы:");
            // Each goal names its ward or "на всех", and a deadline, when present, is printed as
            // day.month.year.
            foreach (var с in о.Сборы)
                т.AppendLine($"— {(с.ПитомецИд is null ? "на всех" : "на " + с.На)}: " +
                             $"собрано {р(с.Собрано)} из {р(с.Цель)}" +
                             (с.До is { } с2 ? $" (до {с2:dd.MM.yyyy})" : ""));
        }
        т.AppendLine();
        // Donors are thanked by name only when `сИменами` is set and the list is not empty; the
        // "без имени" group is left out of the names.
        if (сИменами && о.Жертвователи.Count > 0)
            т.AppendLine("Спасибо: " + string.Join(", ", о.Жертвователи.Where(ж => ж.Кто != "без имени")
                                                              .Select(ж => ж.Кто)) + " — и всем, кто помогает!");
        else
            т.AppendLine("Спасибо всем, кто помогает!");
        // TrimEnd removes the trailing line break left by the last AppendLine.
        return т.ToString().TrimEnd();
    }

    /// <summary>
    /// Read-only counterpart of `СтатьяДохода`: finds a child category under the "Животные" income
    /// root without creating anything, and returns null when the root or the child is missing.
    /// </summary>
    private Guid? СтатьяДоходаЕсть(string имя)
    {
        var корень = база.Статьи.AsNoTracking()
            .FirstOrDefault(с => с.Название == ВеткаДоходов && с.РодительИд == null
                                 && с.Тип == ТипСтатьи.Доход);
        // The child is matched by parent and name only; its type is not checked.
        return корень is null ? null : база.Статьи.AsNoTracking()
            .Where(с => с.РодительИд == корень.Ид && с.Название == имя)
            .Select(с => (Guid?)с.Ид).FirstOrDefault();
    }

    // ---- разведение ---------------------------------------------------------------------------

    /// <summary>
    /// Заводит помёт: мать и отец (свой или чужой), дата и число детёнышей. Детёныши заводятся
    /// под этим помётом; если дата уже прошла, она же — их дата рождения.
    /// </summary>
    public ИтогЗаписи НовыйПомёт(string название, string? вид, DateOnly дата,
        Guid? матьИд, Guid? отецИд, string? отецЧужой, int детёнышей)
    {
        // Between 0 and 30 young are accepted; with 0 the litter is created without any young.
        if (детёнышей < 0 || детёнышей > 30)
            return ИтогЗаписи.Плохо(new Возражение(nameof(детёнышей), "Сколько щенков или котят — от 0 до 30."));
        // A litter may be dated at most 90 days ahead of today's local date.
        if (дата > DateOnly.FromDateTime(DateTime.Today).AddDays(90))
            return ИтогЗаписи.Плохо(new Возражение(nameof(дата), "Помёт — не дальше трёх месяцев вперёд."));
        // The mother is read untracked and used only as a fallback for the species when `вид` is
        // blank.
        var мать = матьИд is { } м ? база.Питомцы.AsNoTracking().FirstOrDefault(п => п.Ид == м) : null;
        var вид2 = Чисто(вид) ?? мать?.Вид;
        // A litter dated today or earlier counts as born, and its date becomes the birth date of
        // the litter and of each young; a future litter gets no birth date.
        var прошёл = дата <= DateOnly.FromDateTime(DateTime.Today);
        // The litter is created with its own project, and its quantity is at least 1, so a litter
        // entered with 0 young still shows 1.
        var итог = new СлужбаПитомцев(база).Создать(
            new(название, вид2, null, ПолПитомца.Неизвестен, прошёл ? дата : null, false,
                null, null, null, Math.Max(1, детёнышей), null, null),
            завестиПроект: true, РольПитомца.Помёт);
        if (!итог.Удалось) return итог;
        var помётИд = итог.Запись!.Value;
        // The created litter is fetched as a tracked entity so parents and date can be set on it.
        var помёт = Найти(помётИд)!;
        помёт.МатьИд = матьИд;
        помёт.ОтецИд = отецИд;
        помёт.ОтецЧужой = Чисто(отецЧужой);
        // The litter's date is stored as its arrival date even when it lies in the future.
        помёт.ДатаПоступления = дата;
        база.SaveChanges();
        // Щенок или котёнок — по виду помёта.
        var малыш = ВидыПитомцев.Найти(вид2).Код switch { "собака" => "Щенок", "кошка" => "Котёнок", _ => "Малыш" };
        // Each young is created by its own call without a project and linked to the litter; the
        // first failure is returned and no further young are created.
        for (var у = 1; у <= детёнышей; у++)
        {
            var детёныш = new СлужбаПитомцев(база).Создать(
                new($"{малыш} {у}", вид2, null, ПолПитомца.Неизвестен, прошёл ? дата : null, false,
                    null, null, null, 1, null, null),
                завестиПроект: false, РольПитомца.Детёныш, помётИд);
            if (!детёныш.Удалось) return детёныш;
        }
        return ИтогЗаписи.Хорошо(помёт.Ид);
    }

    /// <summary>Детёныши помёта в порядке появления на свет — для карточки помёта.</summary>
    public IReadOnlyList<Питомец> Детёныши(Guid помётИд)
        => база.Питомцы.AsNoTracking().Where(п => п.Роль == РольПитомца.Детёныш && п.ПомётИд == помётИд)
            .OrderBy(п => п.Порядок).ThenBy(п => п.Название).ToList();

    /// <summary>Добавляет детёныша в помёт; вид и дата рождения по умолчанию — от помёта.</summary>
    public ИтогЗаписи Детёныш(Guid помётИд, ДанныеПитомца данные)
    {
        var помёт = Найти(помётИд);
        // A missing id and an animal that is not a litter give the same "Помёт не найден" result.
        if (помёт is null || помёт.Роль != РольПитомца.Помёт)
            return ИтогЗаписи.Плохо(new Возражение(nameof(помётИд), "Помёт не найден."));
        // Species and birth date fall back to the litter's values only when the data leaves them
        // null; after a successful creation the litter count is recalculated.
        var итог = new СлужбаПитомцев(база).Создать(
            данные with { Вид = данные.Вид ?? помёт.Вид,
                ДатаРождения = данные.ДатаРождения ?? помёт.ДатаРождения },
            завестиПроект: false, РольПитомца.Детёныш, помётИд);
        if (итог.Удалось) ПересчитатьПомёт(помётИд);
        return итог;
    }

    /// <summary>Детёныш остаётся себе.</summary>
    public ИтогЗаписи Оставить(Guid ид)
    {
        var п = Найти(ид);
        // Only young are handled; any other role is reported as not found.
        if (п is null || п.Роль != РольПитомца.Детёныш) return НетТакого(ид);
        // ОставленВПомёте is the status `Помёт` counts as kept.
        п.Статус = СтатусПитомца.ОставленВПомёте;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Снимает бронь/продажу — щенок снова в продаже.</summary>
    public ИтогЗаписи Освободить(Guid ид)
    {
        var п = Найти(ид);
        if (п is null || п.Роль != РольПитомца.Детёныш) return НетТакого(ид);
        // Оставлен is the status `Помёт` counts as for sale; buyer and deposit are cleared, while
        // the phone and any deposit income already recorded stay as they are.
        п.Статус = СтатусПитомца.Оставлен;
        п.Кому = null;
        п.Задаток = null;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Был ли задаток записан доходом при броне — по приходу статьи «Задатки» с примечанием этого
    /// детёныша. Нужен, чтобы продажа не задвоила задаток.
    /// </summary>
    public bool ЗадатокЗаписан(Guid ид)
    {
        var п = Найти(ид);
        // False for a missing animal, a non-young or a card without a positive deposit.
        if (п is null || п.Роль != РольПитомца.Детёныш || (п.Задаток ?? 0) <= 0) return false;
        // The note is rebuilt from the current name in the same format that `Бронь` writes, so the
        // match depends on that name and format being unchanged.
        var примечание = $"Задаток за «{п.Название}»";
        // Every income category named "Задатки" counts, whatever its parent.
        var статьи = база.Статьи.AsNoTracking()
            .Where(с => с.Название == СтатьяЗадатков && с.Тип == ТипСтатьи.Доход)
            .Select(с => с.Ид).ToList();
        // Any income operation matches, confirmed or not, as long as the note on the operation or
        // on the split equals the expected text.
        return (from р in база.Разбиения.AsNoTracking()
                join о in база.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                where о.Вид == ВидОперации.Доход && статьи.Contains(р.СтатьяИд)
                      && (о.Примечание == примечание || р.Примечание == примечание)
                select о.Ид).Any();
    }

    /// <summary>Бронь с задатком: задаток — приходом по статье «Задатки», имя и телефон покупателя.</summary>
    public ИтогЗаписи Бронь(Guid ид, string? кому, string? телефон, long задаток,
        DateOnly дата, Guid? счётИд)
    {
        var п = Найти(ид);
        if (п is null || п.Роль != РольПитомца.Детёныш) return НетТакого(ид);
        var кто = Чисто(кому);
        if (кто is null) return ИтогЗаписи.Плохо(new Возражение("кому", "За кем бронь — имя покупателя."));
        if (задаток < 0) return ИтогЗаписи.Плохо(new Возражение("задаток", "Задаток — не меньше нуля."));
        // Deposit income is recorded only when an account is given and the deposit is positive;
        // otherwise the deposit is only noted on the card.
        if (счётИд is { } счёт && задаток > 0)
        {
            var итог = Доход(дата, счёт, задаток, СтатьяЗадатков,
                ПроектПомёта(п), кто, $"Задаток за «{п.Название}»");
            if (!итог.Удалось) return итог;
            // `Доход` saves through other services, so the animal is fetched again before its
            // fields are changed.
            п = Найти(ид)!;
        }
        п.Статус = СтатусПитомца.Забронирован;
        п.Кому = кто;
        п.Телефон = Чисто(телефон) ?? п.Телефон;
        // A zero deposit is stored as null, which `ЗадатокЗаписан` and `Продан` treat as no
        // deposit.
        п.Задаток = задаток > 0 ? задаток : null;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Продан — с ценой, датой и доходом по статье «Продажа», покупатель — контрагентом.
    /// Если задаток уже записан доходом при броне (<paramref name="задатокЗаписан"/>), в приход
    /// продажи входит только остаток (цена минус задаток).
    /// </summary>
    public ИтогЗаписи Продан(Guid ид, DateOnly дата, string? кому, string? телефон,
        long цена, Guid? счётИд, bool задатокЗаписан = false)
    {
        var п = Найти(ид);
        if (п is null || п.Роль != РольПитомца.Детёныш) return НетТакого(ид);
        var кто = Чисто(кому);
        if (кто is null) return ИтогЗаписи.Плохо(new Возражение("кому", "Кому продан — имя покупателя."));
        if (цена < 0) return ИтогЗаписи.Плохо(new Возражение("цена", "Цена — не меньше нуля."));
        // Income is the price minus the card's deposit when it was already recorded: price 30000
        // with deposit 5000 and `задатокЗаписан` true gives 25000; when the deposit is equal to or
        // above the price, nothing is recorded.
        var доПриплода = цена - (задатокЗаписан ? п.Задаток ?? 0 : 0);
        // As with the deposit, income needs an account and a positive amount; the sale is still
        // marked without them.
        if (счётИд is { } счёт && доПриплода > 0)
        {
            var итог = Доход(дата, счёт, доПриплода, СтатьяПродаж, ПроектПомёта(п),
                кто, $"«{п.Название}»");
            if (!итог.Удалось) return итог;
            п = Найти(ид)!;
        }
        п.Статус = СтатусПитомца.Продан;
        п.Кому = кто;
        п.Телефон = Чисто(телефон) ?? п.Телефон;
        // The full price is stored on the card whatever part of it was a deposit, and `Помёт` sums
        // these prices as revenue.
        п.Цена = цена;
        // The sale date is stored as the departure date, while the departure kind is left
        // unchanged; `Помёт` and `ПересчитатьПомёт` recognise sold young by status.
        п.ДатаВыбытия = дата;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Сколько помёт съел и сколько принёс: траты и доходы ветки проекта помёта, задатки,
    /// детёныши по статусам и выручка проданных.
    /// </summary>
    public ОкупаемостьПомёта Помёт(Guid помётИд)
    {
        // Read untracked; for a missing litter `ВеткаПроекта(null)` gives no projects and all
        // money figures are 0.
        var помёт = база.Питомцы.AsNoTracking().FirstOrDefault(п => п.Ид == помётИд);
        var детёныши = Детёныши(помётИд);
        var проекты = ВеткаПроекта(помёт?.ПроектИд);
        var деньги = проекты.Count == 0 ? null : Деньги(проекты, DateOnly.MinValue, DateOnly.MaxValue);
        // Deposits are the income under categories named "Задатки" across the litter's project
        // branch over all time.
        var задатки = проекты.Count == 0 ? 0 : ДоходыСтатьи(проекты, СтатьяЗадатков, DateOnly.MinValue, DateOnly.MaxValue);
        // The total counts young still present plus those sold; departed unsold young are left
        // out, the same rule `ПересчитатьПомёт` applies.
        var всего = детёныши.Count(д => д.Выбытие == ВыбытиеПитомца.Нет || д.Статус == СтатусПитомца.Продан);
        // For sale means still present and in status Оставлен.
        var наПродажу = детёныши.Count(д => д.Выбытие == ВыбытиеПитомца.Нет && д.Статус == СтатусПитомца.Оставлен);
        var забронировано = детёныши.Count(д => д.Статус == СтатусПитомца.Забронирован);
        var продано = детёныши.Count(д => д.Статус == СтатусПитомца.Продан);
        var оставлено = детёныши.Count(д => д.Статус == СтатусПитомца.ОставленВПомёте);
        // Revenue comes from the prices stored on sold cards, not from recorded income; an empty
        // price counts as 0.
        var выручка = детёныши.Where(д => д.Статус == СтатусПитомца.Продан).Sum(д => д.Цена ?? 0);
        return new(деньги?.Потрачено ?? 0, деньги?.Получено ?? 0, задатки,
            всего, наПродажу, забронировано, продано, оставлено, выручка);
    }

    /// <summary>После продажи, брони или выбытия щенка — сколько осталось в помёте.</summary>
    public void ПересчитатьПомёт(Guid помётИд)
    {
        var помёт = Найти(помётИд);
        if (помёт is null) return;
        // The count has a floor of 1, so a litter whose young have all departed unsold still shows
        // 1.
        помёт.Количество = Math.Max(1, база.Питомцы.Count(п => п.ПомётИд == помётИд
            && п.Роль == РольПитомца.Детёныш && (п.Выбытие == ВыбытиеПитомца.Нет || п.Статус == СтатусПитомца.Продан)));
        база.SaveChanges();
    }

    /// <summary>Проект помёта, к которому относится детёныш.</summary>
    private Guid? ПроектПомёта(Питомец детёныш)
    {
        // Null for a young with no litter or a litter with no project; the income is then recorded
        // without a project.
        if (детёныш.ПомётИд is not { } помёт) return null;
        return база.Питомцы.AsNoTracking().Where(п => п.Ид == помёт).Select(п => п.ПроектИд).FirstOrDefault();
    }

    // ---- занятия: ОКД, дрессировка, стрижка ---------------------------------------------------

    /// <summary>
    /// Отмечает занятие ученика с ценой. Если у ученика ещё нет своей цены, а эта больше нуля,
    /// она становится его ценой занятия.
    /// </summary>
    public ИтогЗаписи Занятие(Guid ученикИд, DateOnly дата, string что, long цена,
        string? примечание = null)
    {
        var ученик = Найти(ученикИд);
        if (ученик is null) return НетТакого(ученикИд);
        // What the lesson was is required; the text is trimmed before being stored.
        var вид = Чисто(что);
        if (вид is null) return ИтогЗаписи.Плохо(new Возражение("что",
            "Что было: «ОКД», «послушание», стрижка, сутки передержки."));
        if (цена < 0) return ИтогЗаписи.Плохо(new Возражение("цена", "Цена занятия — не меньше нуля."));
        var занятие = new ЗанятиеПитомца
        {
            ПитомецИд = ученик.Ид, Дата = дата, Что = вид, Цена = цена, Примечание = Чисто(примечание),
        };
        база.ЗанятияПитомцев.Add(занятие);
        // The first positive price becomes the pupil's default; later lessons never change an
        // existing price, and a lesson priced 0 never sets one.
        if (!ученик.ЦенаЗанятия.HasValue && цена > 0) ученик.ЦенаЗанятия = цена;
        база.SaveChanges();
        // The lesson id is read after `SaveChanges`, once the new entity has been saved.
        return ИтогЗаписи.Хорошо(занятие.Ид);
    }

    /// <summary>Убрать отмеченное занятие.</summary>
    public ИтогЗаписи УдалитьЗанятие(Guid ид)
    {
        var з = база.ЗанятияПитомцев.FirstOrDefault(з => з.Ид == ид);
        if (з is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Занятие не найдено."));
        база.ЗанятияПитомцев.Remove(з);
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Журнал отмеченных занятий ученика — по датам, сначала новые.</summary>
    public IReadOnlyList<ЗанятиеПитомца> Занятия(Guid ученикИд)
        => база.ЗанятияПитомцев.AsNoTracking().Where(з => з.ПитомецИд == ученикИд)
            .OrderByDescending(з => з.Дата).ThenByDescending(з => з.СозданоUtc).ToList();

    /// <summary>
    /// Оплата занятий — доход по статье «Занятия с животными» на проект ученика, от его хозяина.
    /// </summary>
    public ИтогЗаписи Оплата(Guid ученикИд, DateOnly дата, Guid счётИд, long сумма,
        string? примечание = null)
    {
        var ученик = Найти(ученикИд);
        if (ученик is null) return НетТакого(ученикИд);
        // The payer is the owner's name from the card, found or created as a contact; without an
        // explicit note one is built from the pupil's name.
        return Доход(дата, счётИд, сумма, СтатьяЗанятий,
            ПроектДля(ученик.Ид, РольПитомца.Ученик), ученик.Хозяин, примечание ?? $"Занятия: «{ученик.Название}»");
    }

    /// <summary>Расчёт по ученику: начислено за занятия, оплачено и цена одного занятия.</summary>
    public РасчётУченика Расчёт(Guid ученикИд)
    {
        // Charged is the sum of lesson prices; paid is all income of any category on the pupil's
        // project branch over all time; the price is the card price, otherwise the latest lesson
        // price, and 0 with no lessons.
        var ученик = база.Питомцы.AsNoTracking().FirstOrDefault(x => x.Ид == ученикИд);
        var занятия = база.ЗанятияПитомцев.AsNoTracking().Where(з => з.ПитомецИд == ученикИд)
            .Select(з => new { з.Цена, з.Дата }).ToList();
        var проект = ученик?.ПроектИд;
        var оплачено = проект is null ? 0L :
            ДоходыСтатьи(ВеткаПроекта(проект), null, DateOnly.MinValue, DateOnly.MaxValue);
        var цена = ученик?.ЦенаЗанятия
            ?? занятия.OrderByDescending(з => з.Дата).Select(з => з.Цена).FirstOrDefault();
        // Four lessons at 1500 with 3000 received give count 4, charged 6000 and paid 3000.
        return new РасчётУченика(занятия.Count, занятия.Sum(з => з.Цена), оплачено, цена);
    }

    /// <summary>Мини-дашборд «Сейчас» ветки учеников: активные, с долгом, доходы за месяц/год, занятия за месяц.</summary>
    public СводкаУчеников Ученики(DateOnly сегодня)
    {
        var активные = база.Питомцы.AsNoTracking()
            .Where(п => п.Роль == РольПитомца.Ученик && п.Выбытие == ВыбытиеПитомца.Нет)
            .Select(п => п.Ид).ToList();
        // `Расчёт` runs for each active pupil separately, each with its own queries.
        var со = активные.Select(Расчёт).Where(р => р.Долг > 0).ToList();
        var папка = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(РольПитомца.Ученик), создать: false);
        var проекты = папка.Удалось ? ВеткаПроекта(папка.Запись) : new List<Guid>();
        // The month runs from its first day to `сегодня`, both included.
        var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1);
        // Lessons of all animals in the month are counted, without a filter on role or departure.
        var занятийМесяц = база.ЗанятияПитомцев.AsNoTracking()
            .Count(з => з.Дата >= месяц && з.Дата <= сегодня);
        // The year window runs from one year back plus one day to `сегодня`, both included, so it
        // spans exactly one year of days.
        return new(активные.Count, со.Count, со.Sum(д => д.Долг),
            проекты.Count == 0 ? 0 : ДоходыСтатьи(проекты, null, месяц, сегодня),
            проекты.Count == 0 ? 0 : ДоходыСтатьи(проекты, null, сегодня.AddYears(-1).AddDays(1), сегодня),
            занятийМесяц);
    }

    // ---- продукция подворья: яйца, молоко, мёд ------------------------------------------------

    /// <summary>Отметка о полученной продукции у группы подворья — яйца, молоко, мёд.</summary>
    public ИтогЗаписи Продукция(Guid группаИд, DateOnly дата, string что, decimal количество,
        string мера, long ценаЗаЕдиницу, string? примечание = null)
    {
        var группа = Найти(группаИд);
        if (группа is null) return НетТакого(группаИд);
        var вид = Чисто(что);
        if (вид is null) return ИтогЗаписи.Плохо(new Возражение("что", "Что получено: «Яйца», «Молоко», «Мёд»."));
        // The quantity must be positive, while a market price of 0 is allowed.
        if (количество <= 0) return ИтогЗаписи.Плохо(new Возражение("количество", "Сколько — больше нуля."));
        if (ценаЗаЕдиницу < 0) return ИтогЗаписи.Плохо(new Возражение("ценаЗаЕдиницу", "Цена рынка — не меньше нуля."));
        // Makes sure the group has its own project before the record is written; the returned
        // value is not used here.
        new СлужбаПитомцев(база).СвойПроект(группа.Ид);
        // The unit defaults to "шт" when left blank.
        var запись = new ПродукцияПитомца
        {
            ПитомецИд = группа.Ид, Дата = дата, Что = вид, Количество = количество,
            Мера = Чисто(мера) ?? "шт", ЦенаЗаЕдиницу = ценаЗаЕдиницу, Примечание = Чисто(примечание),
        };
        база.ПродукцияПитомцев.Add(запись);
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(запись.Ид);
    }

    /// <summary>Убрать отмеченную продукцию из журнала группы.</summary>
    public ИтогЗаписи УдалитьПродукцию(Guid ид)
    {
        var з = база.ПродукцияПитомцев.FirstOrDefault(з => з.Ид == ид);
        if (з is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Запись продукции не найдена."));
        база.ПродукцияПитомцев.Remove(з);
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Журнал продукции группы — по датам, сначала новые.</summary>
    public IReadOnlyList<ПродукцияПитомца> ПродукцияГруппы(Guid группаИд)
        => база.ПродукцияПитомцев.AsNoTracking().Where(з => з.ПитомецИд == группаИд)
            .OrderByDescending(з => з.Дата).ThenByDescending(з => з.СозданоUtc).ToList();

    /// <summary>
    /// Что уже отмечали у группы: по каждому виду — мера и цена из последней записи, чтобы не
    /// перепечатывать.
    /// </summary>
    public IReadOnlyList<(string Что, string Мера, long Цена)> ПрежняяПродукция(Guid группаИд)
        => база.ПродукцияПитомцев.AsNoTracking().Where(з => з.ПитомецИд == группаИд)
            .OrderByDescending(з => з.Дата).ToList()
            .GroupBy(з => з.Что)
            .Select(г => (г.Key, г.First().Мера, г.First().ЦенаЗаЕдиницу)).ToList();

    // ---- поголовье группы: журнал прихода и списания -----------------------------------------

    /// <summary>
    /// Запись в журнале поголовья: прибыло — плюс, убыло — минус. Количество в карточке группы
    /// обновляется, но не меньше одного.
    /// </summary>
    public ИтогЗаписи Поголовье(Guid группаИд, DateOnly дата, int изменение, string? причина)
    {
        var группа = Найти(группаИд);
        if (группа is null) return НетТакого(группаИд);
        // A zero change is refused; the sign gives the direction, for example +5 or −2.
        if (изменение == 0) return ИтогЗаписи.Плохо(new Возражение("изменение", "Сколько прибыло (+5) или убыло (−2)?"));
        // A decrease may bring the group to exactly zero but not below: with 3 head, −3 passes and
        // −4 is refused.
        if (группа.Количество + изменение < 0)
            return ИтогЗаписи.Плохо(new Возражение("изменение", $"В группе {группа.Количество} — столько убыть не может."));
        var запись = new ПоголовьеПитомца
        {
            ПитомецИд = группа.Ид, Дата = дата, Изменение = изменение, Причина = Чисто(причина),
        };
        база.ПоголовьеПитомцев.Add(запись);
        // The card never drops below 1, so after −3 on a group of 3 the card shows 1 while the
        // journal keeps −3.
        группа.Количество = Math.Max(1, группа.Количество + изменение);
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(запись.Ид);
    }

    /// <summary>Журнал поголовья — по датам, сначала новые.</summary>
    public IReadOnlyList<ПоголовьеПитомца> ЖурналПоголовья(Guid группаИд)
        => база.ПоголовьеПитомцев.AsNoTracking().Where(з => з.ПитомецИд == группаИд)
            .OrderByDescending(з => з.Дата).ThenByDescending(з => з.СозданоUtc).ToList();

    // ---- окупаемость подворья -----------------------------------------------------------------

    /// <summary>
    /// Окупаемость подворья за период: траты ветки проектов делятся между видами продукции
    /// пропорционально их выручке; единственный вид без выручки берёт все траты.
    /// <paramref name="группаИд"/> — только одна группа; иначе — всё подворье.
    /// </summary>
    public ОкупаемостьПодворья Подворье(Guid? группаИд, DateOnly с, DateOnly по)
    {
        List<Guid> группы;
        List<Guid> проекты;
        // One group uses its own project branch; otherwise every Подворье group and the Подворье
        // folder branch are taken, without creating the folder.
        if (группаИд is { } ид)
        {
            группы = new() { ид };
            проекты = ВеткаПроекта(база.Питомцы.AsNoTracking().Where(п => п.Ид == ид)
                .Select(п => п.ПроектИд).FirstOrDefault());
        }
        else
        {
            группы = база.Питомцы.AsNoTracking().Where(п => п.Роль == РольПитомца.Подворье)
                .Select(п => п.Ид).ToList();
            var папка = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(РольПитомца.Подворье), создать: false);
            проекты = папка.Удалось ? ВеткаПроекта(папка.Запись) : new List<Guid>();
        }
        // Expenses of the branch in the period; with no projects they are 0 and no cost is spread.
        var расходы = проекты.Count == 0 ? 0L : Деньги(проекты, с, по).Потрачено;
        var продукции = база.ПродукцияПитомцев.AsNoTracking()
            .Where(з => группы.Contains(з.ПитомецИд) && з.Дата >= с && з.Дата <= по).ToList();
        // Revenue is rounded per record before summing, so 2.5 units at 3 give 7.5, counted as 8.
        var выручкаВсего = продукции.Sum(з => (long)Math.Round(з.Количество * з.ЦенаЗаЕдиницу, MidpointRounding.AwayFromZero));
        // A kind is a (Что, Мера) pair, so "Яйца" in "шт" and in "десяток" are two kinds.
        var одинВид = продукции.Select(з => (з.Что, з.Мера)).Distinct().Count() == 1;
        var виды = продукции.GroupBy(з => (з.Что, з.Мера)).Select(г =>
            {
                var количество = г.Sum(з => з.Количество);
                var выручка = г.Sum(з => (long)Math.Round(з.Количество * з.ЦенаЗаЕдиницу, MidpointRounding.AwayFromZero));
                // Expenses are shared in proportion to revenue: 10000 spent with 6000 from eggs
                // and 4000 from milk gives 6000 and 4000; with no revenue at all, a single kind
                // takes all expenses and several kinds get 0 each.
                var доля = выручкаВсего > 0
                    ? (long)Math.Round((decimal)расходы * выручка / выручкаВсего, MidpointRounding.AwayFromZero)
                    : одинВид ? расходы : 0L;
                // Per-unit cost and per-unit price divide by the total quantity: a 6000 share over
                // 300 eggs gives a cost of 20 per egg.
                return new ВидПродукции(г.Key.Что, г.Key.Мера, количество, выручка,
                    количество > 0 ? (long)Math.Round(доля / количество, MidpointRounding.AwayFromZero) : 0L,
                    количество > 0 ? (long)Math.Round(выручка / количество, MidpointRounding.AwayFromZero) : 0L);
            })
            .OrderByDescending(в => в.Стоимость).ToList();
        // Kinds are ordered by their per-unit cost, highest first.
        return new ОкупаемостьПодворья(с, по, расходы, выручкаВсего, виды);
    }

    // ---- общее --------------------------------------------------------------------------------

    /// <summary>
    /// Деньги роли за период: траты и доходы по ветке проекта питомца, если он указан, иначе —
    /// по папке роли.
    /// </summary>
    public ДеньгиЗанятия Деньги(РольПитомца роль, DateOnly с, DateOnly по, Guid? питомецИд = null)
    {
        // With an animal, the branch of its project is used; otherwise the role folder branch,
        // which is never created here.
        List<Guid> ветки;
        if (питомецИд is { } ид)
        {
            var проект = база.Питомцы.AsNoTracking().Where(п => п.Ид == ид).Select(п => п.ПроектИд).FirstOrDefault();
            ветки = ВеткаПроекта(проект);
        }
        else
        {
            var папка = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(роль), создать: false);
            ветки = папка.Удалось ? ВеткаПроекта(папка.Запись) : new List<Guid>();
        }
        // With no projects the result is all zeroes with empty category lists rather than a query
        // over nothing.
        return ветки.Count == 0 ? new(с, по, 0, 0, Array.Empty<СтатьяТратМашины>(), Array.Empty<СтатьяТратМашины>())
            : Деньги(ветки, с, по);
    }

    /// <summary>Проект для дохода: свой проект питомца, иначе — папка роли.</summary>
    private Guid? ПроектДля(Guid? питомецИд, РольПитомца роль)
    {
        // The animal's own project from `СвойПроект` comes first; otherwise the role folder,
        // created if needed, and null when that fails, which records the income without a project.
        if (питомецИд is { } ид && new СлужбаПитомцев(база).СвойПроект(ид) is { } свой) return свой;
        var итог = new СлужбаПитомцев(база).ПапкаРоли(СлужбаПитомцев.Папка(роль), создать: true);
        return итог.Удалось ? итог.Запись : null;
    }

    private ИтогЗаписи Доход(DateOnly дата, Guid счётИд, long сумма, string статья,
        Guid? проектИд, string? отКого, string? примечание)
    {
        // Only positive sums are recorded, so a donation or payment of 0 fails here.
        if (сумма <= 0) return ИтогЗаписи.Плохо(new Возражение(nameof(сумма), "Сумма — больше нуля."));
        // Finds or creates the named category under the "Животные" root; a failure to create it is
        // reported against the category.
        var статьяИд = СтатьяДохода(статья);
        if (статьяИд is null) return ИтогЗаписи.Плохо(new Возражение(nameof(статья),
            $"Не удалось завести статью «{статья}»."));
        var итог = new СлужбаОпераций(база).ЗаписатьДоход(дата, счётИд,
            [new СтрокаВвода(статьяИд.Value, сумма)], Контакт(отКого), null, проектИд,
            Чисто(примечание));
        return итог;
    }

    /// <summary>
    /// Статья доходов в ветке «Животные» — заводит ветку и статью, если их нет.
    /// </summary>
    public Guid? СтатьяДохода(string имя)
    {
        // The root is recognised by its name, no parent and income type, and is created with the
        // icon key "pet" when absent; the child is then matched by parent and name.
        var статьи = new СлужбаСтатей(база);
        var корень = база.Статьи.AsNoTracking()
            .FirstOrDefault(с => с.Название == ВеткаДоходов && с.РодительИд == null && с.Тип == ТипСтатьи.Доход);
        Guid корневая;
        if (корень is not null) корневая = корень.Ид;
        else
        {
            var ветка = статьи.Создать(ВеткаДоходов, ТипСтатьи.Доход, null, null, "pet");
            if (!ветка.Удалось) return null;
            корневая = ветка.Запись!.Value;
        }
        var есть = база.Статьи.AsNoTracking()
            .FirstOrDefault(с => с.РодительИд == корневая && с.Название == имя);
        if (есть is not null) return есть.Ид;
        var итог = статьи.Создать(имя, ТипСтатьи.Доход, корневая, null, "pet");
        return итог.Удалось ? итог.Запись : null;
    }

    private Guid? Контакт(string? имя)
    {
        // Blank names give no contact; matching is case-insensitive and done in memory over all
        // contacts, so "анна" finds "Анна".
        var кто = Чисто(имя);
        if (кто is null) return null;
        var есть = база.Контакты.AsNoTracking().AsEnumerable()
            .FirstOrDefault(к => string.Equals(к.Название, кто, StringComparison.OrdinalIgnoreCase));
        if (есть is not null) return есть.Ид;
        // A new contact is a person placed after the highest existing order, or at 1 when there
        // are none, and is saved at once so its id is available.
        var новый = new Контакт { Название = кто, Вид = ВидКонтакта.Человек,
            Порядок = (база.Контакты.Max(к => (int?)к.Порядок) ?? 0) + 1 };
        база.Контакты.Add(новый);
        база.SaveChanges();
        return новый.Ид;
    }

    private List<Guid> ВеткаПроекта(Guid? проектИд)
    {
        // No project id, or an id with no project, gives an empty list, which callers treat as no
        // money.
        if (проектИд is not { } ид) return new();
        var проект = база.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return new();
        // The prefix match on `Путь` includes the project itself together with everything below
        // it.
        return база.Проекты.AsNoTracking().Where(п => п.Путь.StartsWith(проект.Путь))
            .Select(п => п.Ид).ToList();
    }

    /// <summary>
    /// A null category sums income of every category; otherwise only the one with exactly that
    /// name.
    /// </summary>
    private long ДоходыСтатьи(List<Guid> проекты, string? статья, DateOnly с, DateOnly по)
        => Деньги(проекты, с, по).Доходы.Where(д => статья is null || д.Название == статья)
            .Sum(д => д.Сумма);

    /// <summary>
    /// Траты и доходы по проектам за период, по статьям, в базовой валюте. Возвраты расходов
    /// уменьшают траты, а не добавляются к доходам.
    /// </summary>
    private ДеньгиЗанятия Деньги(List<Guid> проекты, DateOnly с, DateOnly по)
    {
        // Confirmed expense and income operations in [с, по] are taken; a split belongs to a
        // project by its own project, or by the operation's project when it has none.
        var строки = (from р in база.Разбиения.AsNoTracking()
                      join о in база.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                      where о.Подтверждена && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                            && о.Дата >= с && о.Дата <= по
                            && ((р.ПроектИд != null && проекты.Contains(р.ПроектИд.Value))
                                || (р.ПроектИд == null && о.ПроектИд != null && проекты.Contains(о.ПроектИд.Value)))
                      select new { о.Ид, о.Дата, о.Вид, р.СтатьяИд, р.Сумма }).ToList();
        // Expense categories are needed to tell refunds of expenses apart from ordinary income.
        var расходные = Возврат.РасходныеСтатьи(база);
        var курсы = new СлужбаКурсов(база);
        var иды = строки.Select(х => х.Ид).Distinct().ToList();
        // Each operation's currency is the unit of its first movement; operations without
        // movements keep their amount as is.
        var единицаЗаписи = база.Движения.AsNoTracking().Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд })
            .ToList().GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        var базовая = курсы.Базовая?.Ид;
        var названия = база.Статьи.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);

        // Converts to the base currency; with no base currency, an unknown unit, the base unit
        // itself or a missing rate the amount stays unchanged, and a converted value is rounded
        // half away from zero.
        long ВБазовой(long сумма, Guid запись, DateOnly дата)
        {
            if (базовая is null || !единицаЗаписи.TryGetValue(запись, out var единица) || единица == базовая)
                return сумма;
            return курсы.ВБазовой(сумма, единица, дата) is { } в
                ? (long)Math.Round(в, MidpointRounding.AwayFromZero) : сумма;
        }

        // Per category: its name or "—", the total in base currency and the number of distinct
        // operations; categories whose total is 0 are dropped and the rest sorted largest first.
        List<СтатьяТратМашины> ПоСтатьям(IEnumerable<(Guid Ид, DateOnly Дата, Guid СтатьяИд, long Сумма)> ряд) =>
            ряд.GroupBy(х => х.СтатьяИд).Select(г =>
                    new СтатьяТратМашины(г.Key, названия.GetValueOrDefault(г.Key) ?? "—",
                        г.Sum(х => ВБазовой(х.Сумма, х.Ид, х.Дата)),
                        г.Select(х => х.Ид).Distinct().Count()))
                .Where(х => х.Сумма != 0).OrderByDescending(х => х.Сумма).ToList();

        // Refunds enter the expense list with a negative sign: 1000 spent and 300 refunded in one
        // category give 700.
        var расходы = ПоСтатьям(строки
            .Where(х => х.Вид == ВидОперации.Расход || Возврат.Это(х.Вид, х.СтатьяИд, расходные))
            .Select(х => (х.Ид, х.Дата, х.СтатьяИд, х.Вид == ВидОперации.Расход ? х.Сумма : -х.Сумма)));
        // Income excludes refunds, so a refund never shows as money received.
        var доходы = ПоСтатьям(строки
            .Where(х => х.Вид == ВидОперации.Доход && !Возврат.Это(х.Вид, х.СтатьяИд, расходные))
            .Select(х => (х.Ид, х.Дата, х.СтатьяИд, х.Сумма)));
        // Totals are taken from the category lists, after conversion and after refunds have been
        // subtracted.
        return new ДеньгиЗанятия(с, по, доходы.Sum(х => х.Сумма), расходы.Sum(х => х.Сумма), расходы, доходы);
    }
}
