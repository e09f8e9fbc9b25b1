/*
 * Manages people in a family ledger: validates and copies their profile data, validates their
 * activities, creates a personal card account for a person, and builds tax-deduction summaries
 * from the spending booked to each person's or activity's project. `Проверить` and
 * `ПроверитьЗанятие` return null when the input passes and a failing `ИтогЗаписи` naming the
 * offending field otherwise. `Вычет` and `ВычетЛечения` produce `СтрокаВычета` rows that
 * `ВычетТекстом` and `ЛечениеТекстом` turn into printable text, using a caller-supplied money
 * formatter. `Возраст` and `КлассСейчас` are pure date arithmetic on a person's birth date and
 * stored class.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;
using CybeRio.Data.Повторения;

namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    /// <summary>
    /// Заводит человеку семьи свой счёт — карту в основной валюте и привязывает его к человеку.
    /// Уже был — возвращается, ничего не заводится второй раз.
    /// </summary>
    public ИтогЗаписи ЗавестиСчётРодителя(Guid ид, string? название = null)
    {
        var семья = dbContext.ЛюдиСемьи.FirstOrDefault(x => x.Ид == ид);
        if (семья is null) return НетТакого(ид);
        // A stored account id counts only if that account still exists; if it was deleted, a new
        // card is created and the id is overwritten below.
        if (семья.СчётИд is { } есть && dbContext.Счета.Any(с => с.Ид == есть)) return ИтогЗаписи.Хорошо(есть);

        // The account name is the cleaned caller name, or "Карта — " plus the person's name when
        // `Чисто` gives null; the icon is always "card".
        var итог = ЗавестиСчёт(Чисто(название) ?? "Карта — " + семья.Название, "card");
        if (!итог.Удалось) return итог;

        // The person is read again after the account is created, and the new account id from
        // `итог.Запись` is written and saved.
        семья = dbContext.ЛюдиСемьи.First(x => x.Ид == ид);
        семья.СчётИд = итог.Запись;
        dbContext.SaveChanges();
        return итог;
    }

    /// <summary>
    /// Заводит обычный счёт в основной валюте со значком. Основной валюты нет в базе —
    /// не в чем его заводить, тогда «плохо».
    /// </summary>
    private ИтогЗаписи ЗавестиСчёт(string название, string значок)
    {
        // Новый счёт встаёт в ту же группу, что и первый обычный счёт: наличные, иначе первый по порядку.
        var первый = dbContext.Счета.AsNoTracking()
            .Where(с => !с.ЭтоГруппа && !с.Архивный && с.Вид == ВидСчёта.Деньги)
            .OrderBy(с => с.Название == "Наличные" ? 0 : 1).ThenBy(с => с.Порядок)
            .FirstOrDefault();
        // The currency is picked in order: the rates service's base currency, then the first
        // ordinary account's unit, then whatever unit the table returns first. It is null only
        // when no step yields an id.
        var базовая = new СлужбаКурсов(dbContext).Базовая?.Ид
                      ?? (первый is not null ? первый.ЕдиницаИд
                          : dbContext.Единицы.AsNoTracking().Select(е => (Guid?)е.Ид).FirstOrDefault());
        if (базовая is null)
            return ИтогЗаписи.Плохо(new Возражение("название", "В базе нет основной валюты — счёт не завести."));

        // The new account gets a zero opening balance and sits under the same parent group as
        // `первый`; with no ordinary account it has no parent.
        return new СлужбаСчетов(dbContext).Создать(название, базовая.Value, ВидСчёта.Деньги,
            родительИд: первый?.РодительИд, начальныйОстаток: 0, цвет: null, датаОстатка: null, этоГруппа: false, значок: значок);
    }

    /// <summary>
    /// Налоговый вычет для человека — сумма трат проектов его занятий за год, у занятий,
    /// помеченных «обучение» или «спорт»: по строке на занятие, занятия без трат не показаны.
    /// </summary>
    public IReadOnlyList<СтрокаВычета> Вычет(Guid ид, int год)
    {
        // The year is taken as 1 January to 31 December inclusive, the same range `ВычетЛечения`
        // uses.
        var с = new DateOnly(год, 1, 1);
        var по = new DateOnly(год, 12, 31);
        // Only activities marked with a non-ordinary deduction kind and linked to a project count.
        // `ToList` runs the query first, so the per-activity spending lookup below runs in memory,
        // one call per activity.
        return dbContext.ЗанятияСемьи.AsNoTracking()
            .Where(з => з.ЧеловекИд == ид && з.Вычет != ВычетЗанятия.Обычное && з.ПроектИд != null)
            .OrderBy(з => з.Вычет).ThenBy(з => з.Название)
            .ToList()
            .Select(з =>
            {
                // All spending categories of the activity's project are summed into one row; a row
                // whose total is zero or below is dropped by the next filter.
                var тратыПоСтатьям = ТратыПроектов.ПоСтатьям(dbContext, [з.ПроектИд!.Value], с, по);
                return new СтрокаВычета(з.Название, з.Вычет,
                    тратыПоСтатьям.Sum(х => х.Сумма), тратыПоСтатьям.Sum(х => х.Записей));
            })
            .Where(х => х.Сумма > 0)
            .ToList();
    }

    /// <summary>
    /// Вычет за лечение — траты проектов человека за год по статьям «Врачи и анализы» и
    /// «Лекарства» из ветки родителей: по строке на статью, статьи без трат не показаны.
    /// </summary>
    public IReadOnlyList<СтрокаВычета> ВычетЛечения(Guid ид, int год)
    {
        // An unknown person or a missing parents branch gives an empty list rather than a failure.
        if (dbContext.ЛюдиСемьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид) is null) return [];
        var ветка = ВеткаРодители(dbContext);
        if (ветка is null) return [];

        // Only direct children of the parents branch whose names match the doctors or medicines
        // constants are looked at, so same-named categories elsewhere are ignored.
        var статьи = dbContext.Статьи.AsNoTracking()
            .Where(с => с.РодительИд == ветка.Ид && (с.Название == СтатьяВрачей || с.Название == СтатьяЛекарств))
            .Select(с => new { с.Ид, с.Название })
            .ToList();

        // Spending is gathered over all projects returned by `ВеткаЧеловека(ид)` for the year and
        // grouped by category.
        var траты = ТратыПроектов.ПоСтатьям(dbContext, ВеткаЧеловека(ид), new DateOnly(год, 1, 1), new DateOnly(год, 12, 31));

        // Each category is matched to at most one spending entry. The category name fills the
        // activity slot of the row, and the deduction kind is always `Обычное`.
        return статьи
            .Select(с => (Название: с.Название, Стат: траты.FirstOrDefault(т => т.СтатьяИд == с.Ид)))
            .Where(х => х.Стат is { Сумма: > 0 })
            .Select(х => new СтрокаВычета(х.Название, ВычетЗанятия.Обычное,
                х.Стат!.Сумма, х.Стат.Записей))
            .ToList();
    }

    /// <summary>Текст для бумажки по вычету лечения.</summary>
    public static string ЛечениеТекстом(string имя, int год, IReadOnlyList<СтрокаВычета> строки,
        Func<long, string> р)
    {
        var т = new System.Text.StringBuilder();
        т.AppendLine($"Справка для вычета за {год} год — лечение: {имя}");
        // With no rows, a "no spending" line replaces the total and the detail lines; the closing
        // document note is printed either way.
        if (строки.Count == 0)
        {
            т.AppendLine("Трат на врачей, анализы и лекарства с проектом этого человека за год нет.");
        }
        else
        {
            // `р` formats a sum in minor units into display text; the total is the sum of all row
            // amounts.
            т.AppendLine($"Всего: {р(строки.Sum(с => с.Сумма))}");
            foreach (var с in строки)
                т.AppendLine($"  {с.Занятие} — {р(с.Сумма)} ({с.Записей} {Расписание.Склонить(с.Записей, "запись", "записи", "записей")})");
        }
        т.AppendLine("Для вычета за лечение родителей нужны договор с клиникой (с лицензией), справка об оплате медицинских услуг");
        т.AppendLine("для налоговой и чеки; лекарства — по рецепту. Лимиты и условия — на сайте налоговой: nalog.gov.ru.");
        return т.ToString();
    }

    /// <summary>Текст для бумажки по вычету.</summary>
    public static string ВычетТекстом(string имя, int год, IReadOnlyList<СтрокаВычета> строки, Func<long, string> р)
    {
        var т = new System.Text.StringBuilder();
        т.AppendLine($"Справка для вычета за {год} год — {имя}");
        // Rows are grouped in a fixed order, education first and then sport. A kind with no rows
        // prints no heading, and rows of any other kind are not printed.
        foreach (var (вид, метка) in new[] { (ВычетЗанятия.Обучение, "Обучение"), (ВычетЗанятия.Спорт, "Спорт") })
        {
            var строк = строки.Where(с => с.Вычет == вид).ToList();
            if (строк.Count == 0) continue;
            т.AppendLine($"{метка}: {р(строк.Sum(с => с.Сумма))}");
            foreach (var с in строк)
                т.AppendLine($"  {с.Занятие} — {р(с.Сумма)} ({с.Записей} {Расписание.Склонить(с.Записей, "запись", "записи", "записей")})");
        }
        // The "no payments" line appears only when the input list is empty.
        if (строки.Count == 0) т.AppendLine("Оплат занятий, отмеченных «обучение» или «спорт», за этот год нет.");
        т.AppendLine("Для вычета нужны договор с организацией (у обучения — с лицензией), документы об оплате и справка об оплате");
        т.AppendLine("от организации. Лимиты и условия — на сайте налоговой: nalog.gov.ru.");
        return т.ToString();
    }

    /// <summary>«4 года», «3 месяца». Ни даты рождения — ни числа.</summary>
    public static string? Возраст(ЧеловекСемьи ч, DateOnly на)
    {
        // No birth date, or a birth date after `на`, gives null.
        if (ч.ДатаРождения is not { } д || д > на) return null;
        // Whole months are counted and reduced by one when the day of month is not yet reached.
        // For example, born 2020-05-20 and measured on 2024-05-10: 48 + 0 − 1 = 47 months, so 47 /
        // 12 = 3 years.
        var месяцев = (на.Year - д.Year) * 12 + (на.Month - д.Month) - (на.Day < д.Day ? 1 : 0);
        return месяцев < 12
            ? $"{Math.Max(0, месяцев)} {Расписание.Склонить(Math.Max(0, месяцев), "месяц", "месяца", "месяцев")}"
            : $"{месяцев / 12} {Расписание.Склонить(месяцев / 12, "год", "года", "лет")}";
    }

    /// <summary>Учебный год — с 1 сентября, не с 1 января: с сентября класс меняется.</summary>
    public static int? КлассСейчас(ЧеловекСемьи ч, DateOnly на)
    {
        // The school year starts in September: for example, 2024-10-01 is school year 2024, and
        // 2025-03-01 is still 2024.
        var учебный = на.Month >= 9 ? на.Year : на.Year - 1;
        // A stored class advances one step per school year since `КлассВГоду`. Otherwise it comes
        // from the birth year: born March 2016, in school year 2024 this gives 2024 − 2016 − 7 + 1
        // = 2.
        int? посчитано = ч.Класс is int б && ч.КлассВГоду is int был ? б + (учебный - был)
            : ч.ДатаРождения is { } д ? (int?)(учебный - д.Year - 7 + (д.Month < 9 ? 1 : 0))
            : null;
        // Results outside 1 to 11, before school or after it, come back as null.
        return посчитано is >= 1 and <= 11 ? посчитано : null;
    }

    /// <summary>Проверяет анкету человека семьи.</summary>
    /// <param name="роль">В какой список попадёт: имя не должно повторяться среди людей
    /// той же роли.</param>
    private ИтогЗаписи Проверить(ДанныеЧеловека д, Guid? кроме, РольВСемье роль)
    {
        // All name checks use the trimmed name, matching the value `Перенести` stores.
        var имя = д.Название.Trim();
        if (имя.Length == 0) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), "Как зовут? «Маша», «Петя», «Мама»."));
        if (имя.Length > НаибольшееИмя) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), "Имя длинновато — до двухсот знаков."));
        // Archived people do not block a name, and `кроме` excludes the person being edited. The
        // same name is allowed under a different role.
        if (dbContext.ЛюдиСемьи.Any(ч => !ч.Архивный && ч.Ид != кроме && ч.Название == имя && ч.Роль == роль))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), $"«{имя}» уже есть — назовите иначе: «{имя} младшая»."));
        if (д.ДатаРождения is { } рожд && рожд > DateOnly.FromDateTime(DateTime.Today))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.ДатаРождения), "День рождения ещё не наступил — проверьте дату."));
        // A null class passes this check; only values given outside 1 to 11 are rejected.
        if (д.Класс is < 1 or > 11)
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.Класс), "Класс — от 1 до 11 (или пусто — посчитается по дню рождения)."));
        if (д.МестоИд is { } м && !dbContext.Магазины.Any(x => x.Ид == м))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.МестоИд), "Сад или школа не найдены."));
        if (д.ПроектИд is { } п && !dbContext.Проекты.Any(x => x.Ид == п))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.ПроектИд), "Проект не найден."));
        // У каждого свой проект: на общем траты посчитались бы дважды. Проект, что уже стоит
        // у этого человека, не проверяется — можно жать «Сохранить», не трогая его.
        if (д.ПроектИд is { } выбран
            && (кроме is null
                || dbContext.ЛюдиСемьи.Where(ч => ч.Ид == кроме).Select(ч => ч.ПроектИд).FirstOrDefault() != выбран))
        {
            var чей = dbContext.ЛюдиСемьи.Where(ч => ч.ПроектИд == выбран && ч.Ид != кроме)
                .Select(ч => ч.Название).FirstOrDefault();
            if (чей is not null)
                return ИтогЗаписи.Плохо(new Возражение(nameof(д.ПроектИд),
                    $"Этот проект уже у «{чей}»: у каждого свой — иначе траты посчитаются дважды."));
            // `Занятые(кроме)` returns projects already held by other records; a match here fails
            // even when no person holds the project.
            if (Занятые(кроме).Contains(выбран))
                return ИтогЗаписи.Плохо(new Возражение(nameof(д.ПроектИд),
                    "Этот проект уже ведёт другое — папку вкладки, занятие, другого человека, " +
                    "питомца, машину или кассу (или лежит в них, или они в нём): траты посчитались " +
                    "бы дважды. Выберите другой или «завести новый»."));
        }
        if (д.ВрачИд is { } в && !dbContext.Контакты.Any(x => x.Ид == в))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.ВрачИд), "Врач не найден."));
        if (д.КонтактИд is { } к && !dbContext.Контакты.Any(x => x.Ид == к))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.КонтактИд), "Кто платит — контакт не найден."));
        // A null phone makes the length comparison false, so it passes.
        if (д.Телефон?.Trim().Length > 100)
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.Телефон), "Телефон длинноват — до ста знаков."));
        return null;
    }

    /// <summary>
    /// Copies the profile onto the entity without any checks; validation is done only in
    /// `Проверить`.
    /// </summary>
    private static void Перенести(ДанныеЧеловека д, ЧеловекСемьи ч)
    {
        ч.Название = д.Название.Trim();
        ч.ДатаРождения = д.ДатаРождения;
        ч.МестоИд = д.МестоИд;
        // Класс задан заново или стёрт — запомнить текущий учебный год: от него считается перевод.
        if (д.Класс != ч.Класс || д.Класс is null) ч.КлассВГоду = д.Класс is null ? null
            : (DateOnly.FromDateTime(DateTime.Today).Month >= 9
                ? DateOnly.FromDateTime(DateTime.Today).Year
                : DateOnly.FromDateTime(DateTime.Today).Year - 1);
        // When the class is unchanged and not null, `КлассВГоду` keeps its old value, so
        // `КлассСейчас` keeps counting promotions from the original year.
        ч.Класс = д.Класс;
        // A blank colour keeps the current colour instead of clearing it.
        ч.Цвет = string.IsNullOrWhiteSpace(д.Цвет) ? ч.Цвет : д.Цвет.Trim();
        ч.ПроектИд = д.ПроектИд;
        ч.Примечание = Чисто(д.Примечание);
        ч.Жильё = д.Жильё;
        ч.ВрачИд = д.ВрачИд;
        ч.КонтактИд = д.КонтактИд;
        ч.Телефон = Чисто(д.Телефон);
    }

    /// <summary>Проверяет запись о занятии: название свободно среди открытых занятий этого
    /// человека, цена не меньше нуля, у абонемента — занятий в нём.</summary>
    private ИтогЗаписи ПроверитьЗанятие(ДанныеЗанятия д, Guid человекИд, Guid? кроме)
    {
        // Later checks and the duplicate search use the trimmed name.
        var имя = д.Название.Trim();
        if (имя.Length == 0) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), "Что за занятие: «Бассейн», «Английский», «Шахматы»."));
        if (имя.Length > НаибольшееИмя) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), "Название длинновато — до двухсот знаков."));
        // Дубль ищется только среди открытых: закрытое не считается — после ухода можно завести снова.
        if (dbContext.ЗанятияСемьи.Any(з => з.ЧеловекИд == человекИд && з.Ид != кроме && !з.Закрыто && з.Название == имя))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), $"«{имя}» уже есть — назовите иначе или поправьте то."));
        if (д.Цена < 0) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Цена), "Цена — не меньше нуля."));
        // For a season ticket, a null or out-of-range lesson count fails; for other payment kinds
        // the count is not checked.
        if (д.Оплата == ОплатаЗанятия.Абонемент && д.ЗанятийВАбонементе is not (>= 1 and <= 1000))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.ЗанятийВАбонементе), "Сколько занятий в абонементе — числом: «8»."));
        if (д.КонтактИд is { } к && !dbContext.Контакты.Any(x => x.Ид == к))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.КонтактИд), "Кто ведёт — контакт не найден."));
        if (д.МестоИд is { } м && !dbContext.Магазины.Any(x => x.Ид == м))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.МестоИд), "Место не найдено."));
        if (д.СтатьяИд is { } с && !dbContext.Статьи.Any(x => x.Ид == с))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.СтатьяИд), "Статья не найдена."));
        // When all field checks pass, the result is whatever `ПроверитьРасписание` returns, so
        // schedule errors are reported last.
        return ПроверитьРасписание(д);
    }
}
