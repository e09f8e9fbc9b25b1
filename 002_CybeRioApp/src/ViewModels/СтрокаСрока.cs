using System.Globalization;
using Avalonia.Media.Imaging;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

#if ПОВТОР // собранная копия — в ViewModels/ИтогПачки.cs (СтрокаСрока), ViewModels/СтрокаПитомца.cs (СтрокаВеса)
/// <summary>Срок, строкой включения в справке (а не виджетом).</summary>
public sealed record СтрокаСрока(Guid Ид, string Название, string Значок, string Детали, string Когда, ТонСрока Тон, bool Архивный);

/// <summary>Строка истории: дата — вес.</summary>
public sealed record СтрокаВеса(Guid Ид, string Когда, string Значение, string Разница);
#endif

/// <summary>Справка о питомце — всё, что показывает карточка (из базы).</summary>
public sealed record СправкаПитомца
{
    public required Guid Ид { get; init; }
    public required string Заголовок { get; init; }
    public required string Подзаголовок { get; init; }
    public required string Вес { get; init; }
    public required string ДатаВеса { get; init; }
    public required IReadOnlyList<СтрокаСрока> Сроки { get; init; }
    public required IReadOnlyList<СтрокаВеса> История { get; init; }
    public required string ПодписьВеса { get; init; }

    /// <summary>показывать рисунки (подложка раздела; фото — и в таблицах)</summary>
    public bool Картинки { get; init; }

    /// <summary>вид питомца из словаря — «кошка» (первоисточник рисунка; обыденный Порода НЕ для этого)</summary>
    public string? Вид { get; init; }

    /// <summary>окрас — «рыженькая» (из базы; подпись рисунка)</summary>
    public string? Окрас { get; init; }

    /// <summary>фото питомца; null — показывается рисунок по виду</summary>
    public Bitmap? Фото { get; init; }
    /// <summary>
    /// When pictures are off neither is shown. When on, exactly one of photo and drawing is shown.
    /// </summary>
    public bool ПоказатьРисунок => Картинки && Фото is null;
    public bool ПоказатьФото => Картинки && Фото is not null;

    /// <summary>группа разом — «N голов», траты на голову</summary>
    public bool Группа { get; init; }
    /// <summary>
    /// Groups, litters and students have no weight history. For them, Вес and ДатаВеса are reused
    /// for head count, litter counts or the money balance.
    /// </summary>
    public bool ЕстьВес => !Группа && Роль is not (РольПитомца.Помет or РольПитомца.Ученик);

    /// <summary>роль — что показывает карточка</summary>
    public РольПитомца Роль { get; init; }
    public bool Подопечный => Роль == РольПитомца.Подопечный;
    public bool Помёт => Роль == РольПитомца.Помет;
    public bool Ученик => Роль == РольПитомца.Ученик;
    public bool Подворье => Роль == РольПитомца.Подворье;
    public string ОПодопечном { get; init; } = string.Empty;
    public string СборТекст { get; init; } = string.Empty;
    public double СборДоля { get; init; }
    public bool ЕстьСбор => СборТекст.Length > 0;
    public string ДеньгиПодопечного { get; init; } = string.Empty;
    public string Родители { get; init; } = string.Empty;
    public IReadOnlyList<СтрокаДетёныша> Детёныши { get; init; } = [];
    public bool ЕстьДетёныши => Детёныши.Count > 0;
    public string Окупаемость { get; init; } = string.Empty;
    public string ОХозяине { get; init; } = string.Empty;
    public string Расчёт { get; init; } = string.Empty;
    public bool Должен { get; init; }
    public IReadOnlyList<СтрокаЗанятия> Занятия { get; init; } = [];
    public bool ЕстьЗанятия => Занятия.Count > 0;
    public string ОкупаемостьПодворья { get; init; } = string.Empty;
    public IReadOnlyList<string> Себестоимость { get; init; } = [];
    public IReadOnlyList<СтрокаПродукции> Продукция { get; init; } = [];
    public bool ЕстьПродукция => Продукция.Count > 0;
    public IReadOnlyList<СтрокаПоголовья> Поголовье { get; init; } = [];
    public bool ЕстьПоголовье => Поголовье.Count > 0;

    /// <summary>что стоил — за выбранный отрезок</summary>
    public string СтоимостьВсего { get; init; } = string.Empty;

    /// <summary>среднее за месяц</summary>
    public string СтоимостьВМесяц { get; init; } = string.Empty;

    /// <summary>и в день</summary>
    public string СтоимостьВДень { get; init; } = string.Empty;

    /// <summary>«01.01.2024 — 12.04.2024» — за какой отрезок посчитаны числа</summary>
    public string Отрезок { get; init; } = string.Empty;
    public IReadOnlyList<СтрокаТратМашины> Траты { get; init; } = [];

    /// <summary>«без питомца» — общее на всех, поровну не делится</summary>
    public string ОбщееНаВсех { get; init; } = string.Empty;

    /// <summary>откуда берутся эти цифры — или почему их нет (подпись, без двусмысленности «—»)</summary>
    public string ОткудаТраты { get; init; } = string.Empty;
    public string Документы { get; init; } = string.Empty;

    /// <summary>проект карточки — ветпаспорт, договоры, анализы; null — не привязан</summary>
    public Guid? ПроектИд { get; init; }

    /// <summary>вложения проекта — список файлов</summary>
    public IReadOnlyList<ДокументПитомца> ФайлыДокументов { get; init; } = [];
    public bool ЕстьФайлыДокументов => ФайлыДокументов.Count > 0;
    public bool ЕстьТраты => Траты.Count > 0;
    /// <summary>Считать нечего ни за какой отрезок: у трат нет источника (итог «—»).</summary>
    public bool ТратНет { get; init; }
    public bool ЕстьОбщее => ОбщееНаВсех.Length > 0;
    public bool ЕстьСроки => Сроки.Count > 0;
    public bool ЕстьИстория => История.Count > 0;
    public bool ЕстьДокументы => Документы.Length > 0;

    /// <summary>Собирает справку; null — если такого питомца нет (его удалили, пока было открыто).
    /// <paramref name="отрезок"/>: 0 — 3 месяца, 1 — год (умолчание), 2 — всё за всё время.</summary>
    public static СправкаПитомца? Собрать(КонтекстБазы база, Guid ид, DateOnly сегодня, int отрезок = 1)
    {
        // Project and clinic are loaded together with the animal because the subtitle and the
        // documents text read their names.
        var п = база.Питомцы.AsNoTracking().Include(x => x.Проект).Include(x => x.Клиника).FirstOrDefault(x => x.Ид == ид);
        if (п is null) return null;
        var службаПитомцев = new СлужбаПитомцев(база);
        var вид = ВидыПитомцев.Найти(п.Вид);
        var вес = службаПитомцев.Вес(ид);
        var посл = вес.FirstOrDefault();
        var сроки = new СлужбаСроков(база).Список(сегодня, п.Выбытие != ВыбытиеПитомца.Оставлен)
            .Where(с => с.Срок.ПитомецИд == ид)
            .Select(с => new СтрокаСрока(с.Срок.Ид, с.Срок.Название, СправкаСрока.Значок(с.Срок.Вид), string.Empty,
                с.Когда, с.Тон, с.Срок.Архивный))
            .ToList();
        var истор = вес.Select((в, i) =>
        {
            // Each row is compared with the next entry, which the code treats as the earlier
            // weighing and names in "с dd.MM". The last row has no earlier entry and gets an empty
            // difference.
            var раз = i + 1 < вес.Count ? Разница(в.Граммы - вес[i + 1].Граммы, вид.ВГраммах) + $" с {вес[i + 1].Дата:dd.MM}" : string.Empty;
            return new СтрокаВеса(в.Ид, в.Дата.ToString("dd.MM.yyyy"), СлужбаПитомцев.ВесСловами(в.Граммы, вид.ВГраммах), раз);
        }).ToList();

        // For "другое" the breed stands in for the kind name, so it is not added a second time.
        // Without a breed, "другое" itself is used.
        var сбор = new List<string> { вид.Код != "другое" ? вид.Название.ToLowerInvariant() : п.Порода ?? "другое" };
        if (п.Порода is { } порода && вид.Код != "другое") сбор.Add(порода);
        // Sex and age describe a single animal, so they are left out for groups.
        if (п.Пол != ПолПитомца.Не_указан && п.Количество == 1) сбор.Add(п.Пол == ПолПитомца.Самец ? "мальчик" : "девочка");
        var возраст = СлужбаПитомцев.Возраст(п, сегодня);
        if (возраст is not null && п.Количество == 1)
            сбор.Add(возраст + (п.ДатаРождения is { } д && !п.РождениеПримерно ? $" (с {д:dd.MM.yyyy})" : string.Empty));
        if (п.Чип is { } чип) сбор.Add("чип " + чип);
        // The name is left as is when it already contains «, so it does not end up quoted twice.
        if (п.Клиника is { } клиника) сбор.Add(клиника.Название.Contains('«') ? клиника.Название : $"клиника «{клиника.Название}»");
        if (п.Проект is { } проект) сбор.Add($"траты — проект «{проект.Название}»");
        if (п.Выбытие != ВыбытиеПитомца.Оставлен) сбор.Add(ПитомцыМодель.Ушёл(п).ToLowerInvariant());

        // Adding one day makes the period span exactly 3 or 12 months including today. For
        // example, today 12.04.2024 gives 13.01.2024 for three months and 13.04.2023 for a year.
        var с_ = отрезок switch
        {
            0 => сегодня.AddMonths(-3).AddDays(1),
            2 => НачалоВсего(база, п, сегодня),
            _ => сегодня.AddMonths(-12).AddDays(1),
        };
        var стоимость = РасчётСтоимостиПитомца.Посчитать(база, п.Ид, с_, сегодня);
        var базовая = new СлужбаКурсов(база).Базовая;
        var знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
        var символ = базовая is null ? string.Empty : (базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код);
        string тЕд(long сумма) => $"{Деньги.Показать(сумма, знаков, false)} {символ}";
        // An empty share when total spending is zero or negative avoids dividing by zero. P0
        // rounds to whole percent, so 1250 of 5000 gives "25%". The shown shares need not add up
        // to 100.
        string тДоля(long сумма) => стоимость.Траты <= 0 ? string.Empty : $"{(double)сумма / стоимость.Траты:P0}".Replace(" %", "%");
        // Only the first six categories get their own rows, in the order given. Everything after
        // them is summed into one "прочее" row, added only when that sum is positive.
        var траты = стоимость.ПоСтатьям.Take(6).Select(х => new СтрокаТратМашины(х.Название, тЕд(х.Сумма), тДоля(х.Сумма))).ToList();
        var прочее = стоимость.ПоСтатьям.Skip(6).Sum(х => х.Сумма);
        if (прочее > 0) траты.Add(new СтрокаТратМашины("прочее", тЕд(прочее), тДоля(прочее)));

        // Files are listed only when the card has a project. Without one the list is empty.
        var документы = п.ПроектИд is { } проектИд
            ? new СлужбаВложений(база).Список(КЧемуВложение.Проект, проектИд)
                .Select(в => new ДокументПитомца(в.Ид, в.ИмяФайла, СлужбаВложений.Размером(в.Размер))).ToList()
            : [];

        var showPic = Настройки.КартинкиВРазделах.Включены(база);
        // More than one head makes a group. The weight line then shows the head count, the monthly
        // cost adds a per-head figure, and the daily cost is hidden.
        var группа = п.Количество > 1;
        var состояние = new СправкаПитомца {
            Ид = ид, Роль = п.Роль, Картинки = showPic, Вид = п.Вид, Окрас = п.Окрас,
            Фото = showPic ? ФотоМашины.Открыть(ид, службаПитомцев.Фото(ид), 800) : null,
            Группа = группа,
            Заголовок = п.Название,
            Подзаголовок = string.Join(" · ", сбор),
            Вес = группа ? ВидыПитомцев.Сколько(п.Вид, п.Количество)
                : посл is null ? "вес не внесён" : СлужбаПитомцев.ВесСловами(посл.Граммы, вид.ВГраммах),
            ДатаВеса = группа ? "сколько голов — в карточке группы; траты считаются и на голову"
                : посл is null ? "впишите вес кнопкой «Вес…» — увидите, как он меняется"
                : $"на {посл.Дата:dd.MM.yyyy}" + (службаПитомцев.ВесЗаГод(ид, сегодня) is { } сп
                    ? " · за год " + Разница(сп, вид.ВГраммах) : string.Empty),
            ПодписьВеса = вид.ВГраммах ? "ВЕС" : "ВЕС",
            Сроки = сроки, История = истор,
            СтоимостьВсего = стоимость.ПочемуНетТрат is null ? тЕд(стоимость.Траты) : "—",
            ТратНет = стоимость.ПочемуНетТрат is not null,
            СтоимостьВМесяц = стоимость.Траты == 0 ? string.Empty : $"≈ {тЕд(стоимость.ВМесяц)} в месяц"
                + (группа ? $" · ≈ {тЕд(стоимость.НаГоловуВМесяц)} на голову в месяц" : string.Empty),
            СтоимостьВДень = стоимость.Траты == 0 || группа ? string.Empty : $"≈ {тЕд(стоимость.ВДень)} в день",
            Отрезок = $"{стоимость.С:dd.MM.yyyy} — {стоимость.По:dd.MM.yyyy}",
            Траты = траты,
            ОбщееНаВсех = стоимость.ОбщееНаВсех > 0 && п.Роль == РольПитомца.Животное
                ? $"Ещё {тЕд(стоимость.ОбщееНаВсех)} — общее на всех (записи ветки «Животные» без питомца: наполнитель, корм на двоих): поровну не делится."
                : string.Empty,
            ОткудаТраты = стоимость.ПочемуНетТрат
                ?? $"Траты — {стоимость.Откуда}: корм, ветеринар, уход. Чтобы трата легла питомцу — выберите его проект в записи.",
            ПроектИд = п.ПроектИд,
            ФайлыДокументов = документы,
            Документы = п.ПроектИд is null ? string.Empty
                : документы.Count > 0 ? $"Хранятся в проекте «{п.Проект?.Название}» — видны и в «Проектах»."
                : $"Ветпаспорт, договоры, анализы — фото или PDF. Хранятся в проекте «{п.Проект?.Название}», рядом с тратами.",
        };
        // Every role except Животное gets its extra sections. A role with no case returns the card
        // unchanged.
        return п.Роль == РольПитомца.Животное ? состояние : ДополнитьЗанятием(база, состояние, п, сегодня, тЕд);
    }

    /// <summary>Дополняет справку тем, что показывает роль: подопечный, помёт, ученик, подворье.</summary>
    private static СправкаПитомца ДополнитьЗанятием(КонтекстБазы база, СправкаПитомца с, Питомец п, DateOnly сегодня,
        Func<long, string> р)
    {
        // Whole numbers print without decimals and others with up to two, using the Russian comma.
        // For example, 12 gives "12 шт" and 2.5 gives "2,5 кг".
        static string Количеством(decimal к, string мера)
            => к.ToString(к == Math.Floor(к) ? "0" : "0.##", CultureInfo.GetCultureInfo("ru-RU")) + " " + мера;

        var служба = new СлужбаЗанятийПитомцев(база);
        switch (п.Роль)
        {
            case РольПитомца.Подопечный:
                var подоп = new List<string>();
                if (п.Выбытие == ВыбытиеПитомца.Пристроен)
                    подоп.Add($"Пристроен{(п.ДатаВыбытия is { } двы ? $" {двы:dd.MM.yyyy}" : string.Empty)}" +
                        (п.Кому is { } кому ? $" — {кому}" : string.Empty) + (п.Телефон is { } тел ? $", {тел}" : string.Empty));
                else if (ПитомцыМодель.Статус(п) is { Length: > 0 } статус)
                    подоп.Add(char.ToUpper(статус[0]) + статус[1..]);
                if (п.ДатаПоступления is { } дпос) подоп.Add("поступил " + дпос.ToString("dd.MM.yyyy")
                    + (п.Откуда is { } откуда1 ? $" — {откуда1}" : string.Empty));
                else if (п.Откуда is { } откуда) подоп.Add(откуда);
                if (п.Куратор is { } куратор) подоп.Add($"куратор {куратор}");
                var сбор = служба.Сборы().FirstOrDefault(х => х.ПитомецИд == п.Ид);
                // Starting at DateOnly.MinValue counts the animal's money over all time.
                var деньги = служба.Деньги(РольПитомца.Подопечный, DateOnly.MinValue, сегодня, п.Ид);
                return с with
                {
                    ОПодопечном = подоп.Count == 0 ? "Статус — кнопкой «Статус…»: на передержке, на лечении, ищет дом."
                        : string.Join(" · ", подоп),
                    СборТекст = сбор is null ? string.Empty
                        : $"Сбор: собрано {р(сбор.Собрано)} из {р(сбор.Цель)}" + (сбор.До is { } ск ? $" — до {ск:dd.MM.yyyy}" : string.Empty),
                    СборДоля = сбор is null || сбор.Цель <= 0 ? 0d : Math.Min(1d, (double)сбор.Собрано / сбор.Цель),
                    ДеньгиПодопечного = деньги.Получено == 0 && деньги.Потрачено == 0 ? "Пожертвования на него — «Пожертвование…»; расходы — в реестре с его проектом."
                        : $"За всё время: собрано {р(деньги.Получено)}, потрачено {р(деньги.Потрачено)}"
                            + (деньги.ИзСвоих > 0 ? $", из своих доложено {р(деньги.ИзСвоих)}" : string.Empty) + ".",
                };
            case РольПитомца.Помет:
                // One query fetches both parents by id. A parent that no longer exists is simply
                // missing from the dictionary and is not listed.
                var отец = база.Питомцы.AsNoTracking().Where(x => x.Ид == п.МатьИд || x.Ид == п.ОтецИд)
                    .ToDictionary(x => x.Ид, x => x.Название);
                var род = new List<string>();
                if (п.МатьИд is { } мать && отец.TryGetValue(мать, out var имя)) род.Add($"мать — {имя}");
                // An outside father's name is used only when no father in the base was found.
                if (п.ОтецИд is { } отцу && отец.TryGetValue(отцу, out var имя2)) род.Add($"отец — {имя2}");
                else if (п.ОтецЧужой is { } чужой) род.Add($"отец — {чужой}");
                // A known birth date wins. Otherwise the intake date is read as the expected date.
                if (п.ДатаРождения is { } родилась) род.Add($"родились {родилась:dd.MM.yyyy}");
                else if (п.ДатаПоступления is { } ожид) род.Add($"ожидается к {ожид:dd.MM.yyyy}");
                var дети = служба.Детёныши(п.Ид).Select(д =>
                {
                    var черты = new List<string>();
                    if (д.Пол != ПолПитомца.Не_указан) черты.Add(д.Пол == ПолПитомца.Самец ? "мальчик" : "девочка");
                    if (д.Порода is { } порода) черты.Add(порода);
                    var судьба = д.Выбытие == ВыбытиеПитомца.Умер ? "нет с нами"
                        : д.Статус switch
                        {
                            СтатусПитомца.Забронирован => "бронь" + (д.Кому is { } бк ? " — " + бк : string.Empty)
                                + (д.Задаток is { } зад ? ", задаток " + р(зад) : string.Empty),
                            СтатусПитомца.Продан => "продан" + (д.Кому is { } пк ? " — " + пк : string.Empty)
                                + (д.Цена is { } цен ? ", " + р(цен) : string.Empty),
                            СтатусПитомца.ОставленВПомёте => "оставлен себе",
                            _ => "свободен",
                        };
                    // Only young still free and still here get the highlighted tone.
                    var тон = д.Статус == СтатусПитомца.Свободен && д.Выбытие == ВыбытиеПитомца.Оставлен ? ТонСрока.Скоро : ТонСрока.Обычный;
                    return new СтрокаДетёныша(д.Ид, д.Название, string.Join(", ", черты), судьба, тон, д.Выбытие != ВыбытиеПитомца.Оставлен);
                }).ToList();
                var окуп = служба.Помёт(п.Ид);
                return с with
                {
                    Родители = string.Join(" · ", род), Детёныши = дети,
                    Окупаемость = окуп.Потрачено == 0 && окуп.Получено == 0
                        ? "Расходы на мать и щенков (вязка, ветеринар, корм, клеймение) и деньги от продаж — в реестре с проектом помёта; задатки и продажи пишутся и из «Бронь…» и «Продан…»."
                        : $"Потрачено {р(окуп.Потрачено)}, получено {р(окуп.Получено)}"
                            + (окуп.Задатки > 0 ? $", из них задатки {р(окуп.Задатки)}" : string.Empty)
                            + (окуп.Итог >= 0 ? $" — окупился, в плюсе {р(окуп.Итог)}." : $" — пока в минусе {р(-окуп.Итог)}.")
                            + (окуп.ПроданоНа > 0 ? $" Продано по договорённостям на {р(окуп.ПроданоНа)}." : string.Empty),
                    Вес = ПитомцыМодель.Малышей(п.Вид, Math.Max(1, окуп.Детёнышей)),
                    ДатаВеса = окуп.Детёнышей == 0 ? "щенков и котят — кнопкой «+ малыш»"
                        : $"свободно {окуп.Свободно} · бронь {окуп.Бронь} · продано {окуп.Продано} · оставлено {окуп.Оставлено}",
                };
            case РольПитомца.Ученик:
                var итог = служба.Расчёт(п.Ид);
                // Positive Долг means the owner owes, negative means paid ahead, zero means
                // settled.
                var расчёт = итог.Занятий == 0 && итог.Оплачено == 0 ? "Занятия — кнопкой «Занятие…», деньги от хозяина — «Оплата…»."
                    : $"Занятий {итог.Занятий} на {р(итог.НаСумму)}, оплачено {р(итог.Оплачено)} — "
                        + (итог.Долг > 0 ? $"не заплачено {р(итог.Долг)}." : итог.Долг < 0 ? $"оплачено вперёд {р(-итог.Долг)}" + (итог.ВпередЗанятий > 0 ? $" — ещё {итог.ВпередЗанятий} {Расписание.Склонить(итог.ВпередЗанятий, "занятие", "занятия", "занятий")}." : ".") : "в расчёте.");
                var хозяин = new List<string>();
                if (п.Хозяин is { } ход) хозяин.Add("хозяин — " + ход);
                if (п.Телефон is { } тел1) хозяин.Add(тел1);
                if (п.ЦенаЗанятия is { } цена) хозяин.Add("занятие — " + р(цена));
                return с with
                {
                    Вес = итог.Долг > 0 ? $"должен {р(итог.Долг)}" : итог.Долг < 0 ? $"вперёд {р(-итог.Долг)}" : "в расчёте",
                    ДатаВеса = $"занятий {итог.Занятий} на {р(итог.НаСумму)} · оплачено {р(итог.Оплачено)}",
                    ОХозяине = хозяин.Count == 0 ? "Хозяина и телефон — в карточке («Изменить…»)." : string.Join(" · ", хозяин),
                    Расчёт = расчёт,
                    Должен = итог.Долг > 0,
                    Занятия = служба.Занятия(п.Ид).Take(30)
                        .Select(з => new СтрокаЗанятия(з.Ид, з.Дата.ToString("dd.MM.yyyy"), з.Что, р(з.Цена))).ToList(),
                };
            case РольПитомца.Подворье:
                // The farm summary always covers the last 12 months, whatever period was chosen
                // for the costs above. This matches the "За 12 месяцев" wording.
                var окДвор = служба.Подворье(п.Ид, сегодня.AddMonths(-12).AddDays(1), сегодня);
                var себестоимость = окДвор.Виды.Select(в =>
                {
                    // в базе — за одну «шт»; здесь — за десяток, как принято говорить
                    var штучная = в.Мера == "шт";
                    // The value per piece becomes a value per ten. For example, 1250 per piece is
                    // shown as 12500 per десяток.
                    var себест = штучная ? в.СебестоимостьЕдиницы * 10 : в.СебестоимостьЕдиницы;
                    var рынок = штучная ? в.ЦенаРынка * 10 : в.ЦенаРынка;
                    var еди = штучная ? "десяток" : $"1 {в.Мера}";
                    // A kind with no value can still be costed when it is the only kind and there
                    // are expenses. With several kinds, or no expenses, the row asks for a market
                    // price instead.
                    if (в.Стоимость == 0 && (окДвор.Виды.Count > 1 || окДвор.Расходы == 0))
                        return $"{в.Что}: {Количеством(в.Количество, в.Мера)} · без цены рынка себестоимость не посчитать — укажите цену в «Продукция…»";
                    var пометка = в.ЦенаРынка > 0 ? $" (на рынке {р(рынок)})" : string.Empty;
                    return $"{в.Что}: {Количеством(в.Количество, в.Мера)}" + (в.Стоимость > 0 ? $" на {р(в.Стоимость)}" : string.Empty)
                        + $" · {еди} обходится в {р(себест)}{пометка}";
                }).ToList();
                return с with
                {
                    // у группы строка под весом — про поголовье
                    ДатаВеса = с.Группа ? "сколько голов — «Поголовье…»: прибыло и убыло; траты считаются и на голову" : с.ДатаВеса,
                    ОкупаемостьПодворья = окДвор.Продукция == 0 && окДвор.Расходы == 0
                        ? "Продукцию — кнопкой «Продукция…» (по цене рынка: и проданное, и съеденное самими), расходы — в реестре с проектом группы."
                        : $"За 12 месяцев: продукции на {р(окДвор.Продукция)}, расходы {р(окДвор.Расходы)} — "
                            + (окДвор.Окупается ? $"окупается, в плюсе {р(окДвор.Итог)}." : $"не окупается, в минусе {р(-окДвор.Итог)}."),
                    Себестоимость = себестоимость,
                    Продукция = служба.ПродукцияГруппы(п.Ид).Take(30)
                        .Select(з => new СтрокаПродукции(з.Ид, з.Дата.ToString("dd.MM.yyyy"), з.Что,
                            Количеством(з.Количество, з.Мера),
                            р((long)Math.Round(з.Количество * (decimal)з.ЦенаЗаЕдиницу, MidpointRounding.AwayFromZero)))).ToList(),
                    Поголовье = служба.ЖурналПоголовья(п.Ид).Take(20)
                        .Select(з => new СтрокаПоголовья(з.Дата.ToString("dd.MM.yyyy"),
                            (з.Изменение > 0 ? "+" : "−") + Math.Abs(з.Изменение), з.Причина ?? string.Empty)).ToList(),
                };
            default:
                return с;
        }
    }

    private static string Разница(long граммы, bool вГраммах)
        => граммы == 0 ? "без изменений" : (граммы > 0 ? "+" : "−") + СлужбаПитомцев.ВесСловами(Math.Abs(граммы), вГраммах);

    /// <summary>«За всё время» — с заведения карточки, первого веса или первой траты: что раньше.</summary>
    private static DateOnly НачалоВсего(КонтекстБазы база, Питомец п, DateOnly сегодня)
    {
        // The card's creation time in UTC is cut to its date and always counts as a candidate
        // start.
        var вехи = new List<DateOnly> { DateOnly.FromDateTime(п.СозданоUtc) };
        // Min over a nullable date gives null when the animal has no weighings, so an empty table
        // adds nothing instead of throwing.
        if (база.ВесПитомцев.AsNoTracking().Where(в => в.ПитомецИд == п.Ид).Min(в => (DateOnly?)в.Дата) is { } первыйВес)
            вехи.Add(первыйВес);
        // трата — строка разбиения с проектом карточки либо запись с ним, если у строки своего проекта нет
        if (п.ПроектИд is { } проект)
        {
            // An expense belongs to this card when its split row carries the card's project, or
            // when the split row has no project and its operation does. A split row tagged with
            // another project is left out even if its operation points here.
            var траты = база.Разбиения.AsNoTracking().Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
                .Where(х => х.р.ПроектИд == проект || (х.р.ПроектИд == null && х.о.ПроектИд == проект)).Min(х => (DateOnly?)х.о.Дата);
            if (траты is { } первая) вехи.Add(первая);
        }
        var начало = вехи.Min();
        // The start never lies after today. A weighing or expense dated ahead would otherwise give
        // a period that ends before it starts.
        return начало > сегодня ? сегодня : начало;
    }
}
