using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Отмена;

/// <summary>Начатое действие: из него можно назвать, что сделано, и указать предмет.</summary>
public sealed class НачатоеДействие : IDisposable
{
    private readonly ЖурналОтмены.Сбор _сбор;
    private readonly bool _своё;
    private bool _закрыто;

    internal НачатоеДействие(ЖурналОтмены.Сбор сбор, bool своё)
    {
        _сбор = сбор;
        _своё = своё;
    }

    /// <summary>Единица оболочки внешнего действия, а не своё. Оболочка характеризует только себя: ни имя, ни предмет от вложенного не перезаписываются, и на закрытии оболочки журнал в стек не попадает.</summary>
    public bool Вложено => !_своё;

    /// <summary>Имя того, что сделано, для кнопок и истории.</summary>
    public НачатоеДействие Назвать(string название)
    {
        // A wrapper unit leaves the name to the outer action, so a nested call cannot overwrite
        // it.
        if (_своё) _сбор.Название = название;
        return this;
    }

    /// <summary>Предмет действия для стека отмены.</summary>
    public НачатоеДействие Предмет<T>(Guid? ид, string? имя = null, string? второе = null)
        => Предмет(typeof(T), ид, имя, второе);

    /// <summary>Предмет действия для стека отмены по типу записи.</summary>
    public НачатоеДействие Предмет(Type тип, Guid? ид, string? имя = null, string? второе = null)
    {
        // Same rule as the name: only the own action sets the subject.
        if (_своё) _сбор.Предмет = new ПредметОтмены(тип, ид, имя, второе);
        return this;
    }

    /// <summary>Закрывает только своё действие: журнал уходит в стек отмены; оболочка только передаёт результат.</summary>
    public void Dispose()
    {
        // Repeated Dispose is a no-op, so the journal is closed at most once.
        if (_закрыто) return;
        _закрыто = true;
        // Only the own action closes the journal. A wrapper's Dispose only marks itself closed.
        if (_своё) ЖурналОтмены.Закрыть(_сбор);
    }
}

/// <summary>Предмет действия в стеке отмены.</summary>
/// <param name="Тип">Тип записи таблицы.</param>
/// <param name="Ид">Ид записи.</param>
/// <param name="Имя">Имя записи, если есть.</param>
/// <param name="Второе">Второе имя записи, если есть.</param>
public sealed record ПредметОтмены(Type Тип, Guid? Ид, string? Имя, string? Второе);

/// <summary>Снимок одной строки таблицы до действия — достаточный, чтобы это действие отменить.</summary>
internal sealed class СнимокСтроки(Type тип, Guid ид, bool новая, Dictionary<string, object?>? исходные, bool стёрта, bool былаЖивой, EntityEntry строка)
{
    public Type Тип { get; } = тип;
    public Guid Ид { get; } = ид;

    /// <summary>Добавленная строка: отменить — удалить.</summary>
    public bool Новая { get; } = новая;

    /// <summary>Значения столбцов до правки.</summary>
    public Dictionary<string, object?>? Исходные { get; } = исходные;

    /// <summary>Мягко удалённая: отменить — вернуть.</summary>
    public bool Стёрта { get; } = стёрта;

    /// <summary>Жива была до удаления.</summary>
    public bool БылаЖивой { get; } = былаЖивой;

    /// <summary>Ревизия записи после действия.</summary>
    public DateTime? РевизияПосле { get; set; }

    /// <summary>Запись с ревизией: столбец ревизии есть только у <see cref="Запись"/>.</summary>
    public bool СРевизией => typeof(Запись).IsAssignableFrom(Тип);

    /// <summary>Мягкое удаление осталось мягким.</summary>
    public bool Мягкая { get; set; }

    /// <summary>Строка после действия есть.</summary>
    public bool ЕстьПосле { get; set; } = true;

    /// <summary>Значения столбцов после правки.</summary>
    public Dictionary<string, object?>? ЗначенияПосле { get; set; }

    public string? Ключ { get; set; }

    public string? ЗначениеПосле { get; set; }
    public EntityEntry? Строка { get; set; } = строка;
}

/// <summary>Действие, записанное в журнал отмены.</summary>
public sealed class ДействиеОтмены
{
    /// <summary>Ревизии записей до действия, по типу и ид.</summary>
    private readonly Dictionary<(Type Тип, Guid Ид), DateTime> _ревизииДо = [];

    /// <summary>Когда действие записано (UTC).</summary>
    internal DateTime Время { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// Байт, the revisions and СтрокСправочников are computed once, here. Rows added to the same
    /// list later do not change them.
    /// </summary>
    internal ДействиеОтмены(string название, IReadOnlyList<Guid> операции, int добавлено, int удалено, int изменено, List<СнимокСтроки> строки)
    {
        Название = название;
        Операции = операции;
        Добавлено = добавлено;
        Удалено = удалено;
        Изменено = изменено;
        Строки = строки;
        foreach (var с in строки)
        {
            // Each row costs a flat 200 plus its before and after values. For example, a row whose
            // before and after values are each a three-letter string and a DateTime gives 200 + (6
            // + 16) + (6 + 16) = 244.
            Байт += 200 + SumValueBytes(с.Исходные) + SumValueBytes(с.ЗначенияПосле);
            // Only record-typed rows whose before values hold a DateTime under "РевизияUtc" get a
            // pre-action revision. Added rows have no before values, so РевизияДо returns null for
            // them.
            if (с.СРевизией && с.Исходные?.GetValueOrDefault("РевизияUtc") is DateTime ревизия)
                _ревизииДо[(с.Тип, с.Ид)] = ревизия;
            // Counts rows that were not soft-deleted and whose type is not in ЧастиЗаписей.
            if (!с.Мягкая && !ЖурналОтмены.ЧастиЗаписей.Contains(с.Тип))
                СтрокСправочников++;
        }
    }

    /// <summary>Ревизия записи до действия, если была.</summary>
    internal DateTime? РевизияДо(Type тип, Guid ид) => _ревизииДо.TryGetValue((тип, ид), out var r) ? r : null;

    /// <summary>Занятое снимками (оценочно).</summary>
    internal long Байт { get; }

    /// <summary>Сколько строк без мягкого удаления не относятся к частям записей.</summary>
    public int СтрокСправочников { get; }

    /// <summary>Что сделано (для кнопок и истории).</summary>
    public string Название { get; }

    /// <summary>Ид операций этого действия.</summary>
    public IReadOnlyList<Guid> Операции { get; }

    /// <summary>Сколько записей добавлено.</summary>
    public int Добавлено { get; }

    /// <summary>Сколько записей помечено на удаление.</summary>
    public int Удалено { get; }

    /// <summary>Сколько записей изменено.</summary>
    public int Изменено { get; }

    /// <summary>Ид строки справочника типа <typeparamref name="T"/>, что задело действие (первой); не задело — null.</summary>
    public Guid? ИдыСправочника<T>() => Строки.FirstOrDefault(с => с.Тип == typeof(T))?.Ид;

    /// <summary>Предмет действия, если есть.</summary>
    public ПредметОтмены? Предмет { get; init; }

    /// <summary>Предмет действием заведён.</summary>
    public bool ПредметНовый { get; init; }

    /// <summary>Предмет действием удалён.</summary>
    public bool ПредметУдалён { get; init; }

    internal bool УбратьНовые { get; init; }

    /// <summary>Сколько строк в снимке.</summary>
    public int Строк => Строки.Count;

    /// <summary>Снимки строк до действия в порядке сохранения.</summary>
    internal List<СнимокСтроки> Строки { get; }

    /// <summary>Оценка байт значений: массив байт — его длина, строка — по два байта на знак, прочее — 16.</summary>
    internal static long SumValueBytes(Dictionary<string, object?>? значения)
    {
        // A missing dictionary, as for an added row's before values, adds nothing.
        if (значения == null) return 0;
        // Unmatched values, including null ones, count as 16. Byte arrays count their length and
        // strings two bytes per char, so "Еда" counts 6.
        return значения.Values.Sum(з => з switch
        {
            byte[] байты => байты.Length,
            string строка => строка.Length * 2L,
            _ => 16L,
        });
    }
}

/// <summary>Итог <c>Отменить</c>/<c>Повторить</c>: какое действие отменено (повторено) или почему не вышло.</summary>
/// <param name="Удалось">Отменено (повторено).</param>
/// <param name="Сообщение">Почему не вышло или замечание к сделанному; пусто, если замечаний нет.</param>
/// <param name="Действие">Отменённое (повторённое) действие или то, что не вышло.</param>
/// <param name="Беда">Исключение, если было.</param>
public sealed record ИтогОтмены(bool Удалось, string Сообщение, ДействиеОтмены? Действие, Exception? Беда = null);

/// <summary>Слова журнала отмены: подписи записей и тексты отказов.</summary>
public static class СловаОтмены
{
    /// <summary>Чего: «валюты» или «единицы учёта».</summary>
    public static string ЧегоЕдиницы(ВидЕдиницы вид) => вид is ВидЕдиницы.Валюта or ВидЕдиницы.Криптовалюта ? "валюты" : "единицы учёта";

    /// <summary>То, что завели: для подписей самой записи.</summary>
    public static string НоваяЕдиница(ВидЕдиницы вид) => вид is ВидЕдиницы.Валюта or ВидЕдиницы.Криптовалюта ? "новая валюта" : "новая единица учёта";

    /// <summary>Отказ вернуть узел под родителя, который теперь лежит внутри узла.</summary>
    public static string Кольцо(string? узел, string? родитель, bool повтор = false)
    {
        // Null or empty names fall back to the given word, unquoted.
        string с(string? имя, string пусто) => имя is { Length: > 0 } ? $"«{имя}»" : пусто;
        // With узел "Еда" and no родитель, this reads "Вернуть «Еда» под прежнее место не
        // получится: …".
        return $"{(повтор ? "Снова перенести" : "Вернуть")} {с(узел, "узел")} под {с(родитель, "прежнее место")} не получится: {с(родитель, "прежнее место")} теперь лежит внутри {с(узел, "узел")}. Перенесите вручную.";
    }

    /// <summary>Заведённое правило без части своих записей (первые три беды в строку).</summary>
    public static string НеЗавелось(IReadOnlyList<string> беды)
    {
        // An empty list gives an empty string, not the leading sentence.
        if (беды.Count == 0) return string.Empty;
        // Only the first three are shown. Each is trimmed and ends with exactly one period added
        // only if missing.
        string страница = string.Join(" ", беды.Take(3).Select(б => б.TrimEnd().EndsWith('.') ? б.TrimEnd() : б.TrimEnd() + "."));
        // With five problems this appends " И ещё 2.".
        if (беды.Count > 3) страница += $" И ещё {беды.Count - 3}.";
        return "Плановые записи правила заведены заново не все. " + страница + " Поправьте правило в «Календаре».";
    }

    /// <summary>Название записи в родительном падеже, на всё прочее — «записи справочника».</summary>
    public static string Чего(Type тип, bool группа = false) => тип?.Name switch
    {
        nameof(Счёт) => группа ? "группы" : "счёта",
        nameof(Статья) => "статьи",
        nameof(Проект) => "проекта",
        nameof(ЕдиницаУчёта) => "валюты",
        nameof(ЕдиницаИзмерения) => "единицы измерения",
        nameof(Магазин) => "магазина",
        nameof(Контакт) => "контакта",
        nameof(Участник) => "участника",
        nameof(Повторение) => "правила",
        nameof(МестоТовара) => "места",
        nameof(Товар) => "товара",
        _ => "записи справочника",
    };

    /// <summary>Множественное: «статей», «счетов», «правил».</summary>
    public static string Многих(Type тип) => тип?.Name switch
    {
        nameof(Счёт) => "счетов",
        nameof(Статья) => "статей",
        nameof(Проект) => "проектов",
        nameof(ЕдиницаУчёта) => "валют",
        nameof(ЕдиницаИзмерения) => "единиц измерения",
        nameof(Магазин) => "магазинов",
        nameof(Контакт) => "контактов",
        nameof(Участник) => "участников",
        nameof(Повторение) => "правил",
        _ => "записей справочника",
    };

    /// <summary>Подпись заведения записи справочника: «новый счёт», «новая статья», «новый проект», …</summary>
    public static string Новый(Type тип, bool группа = false) => тип?.Name switch
    {
        nameof(Счёт) => группа ? "новая группа" : "новый счёт",
        nameof(Статья) => "новая статья",
        nameof(Проект) => "новый проект",
        nameof(ЕдиницаУчёта) => "новая валюта",
        nameof(ЕдиницаИзмерения) => "новая единица измерения",
        nameof(Магазин) => "новый магазин",
        nameof(Контакт) => "новый контакт",
        nameof(Участник) => "новый участник",
        nameof(Повторение) => "новое правило",
        nameof(МестоТовара) => "новое место",
        nameof(Товар) => "новый товар",
        _ => "новая запись справочника",
    };

    /// <summary>
    /// Returns the accusative "new" form, its pronoun and the suggested way to close it, all
    /// agreeing in gender. Only Счёт depends on группа.
    /// </summary>
    private static (string Новый, string Его, string Закрыть) Вин(Type тип, bool группа) => тип.Name switch
    {
        nameof(Счёт) => группа ? ("новую группу", "её", "уберите её в архив") : ("новый счёт", "его", "уберите его в архив"),
        nameof(Статья) => ("новую статью", "её", "уберите её в архив"),
        nameof(Проект) => ("новый проект", "его", "закройте его"),
        nameof(ЕдиницаУчёта) => ("новую валюту", "её", "уберите её в архив"),
        nameof(ЕдиницаИзмерения) => ("новую единицу измерения", "её", "уберите её в архив"),
        nameof(Магазин) => ("новый магазин", "его", "уберите его в архив"),
        nameof(Контакт) => ("новый контакт", "его", "уберите его в архив"),
        nameof(Участник) => ("нового участника", "его", "уберите его в архив"),
        nameof(Повторение) => ("новое правило", "его", "остановите его"),
        nameof(МестоТовара) => ("новое место", "его", "уберите его в архив"),
        nameof(Товар) => ("новый товар", "его", "уберите его в архив"),
        _ => ("новую запись справочника", "её", "уберите её в архив"),
    };

    /// <summary>Название записи в винительном падеже, без «новый».</summary>
    private static string ВинПросто(Type тип, bool группа) => тип.Name switch
    {
        nameof(Счёт) => группа ? "группу" : "счёт",
        nameof(Статья) => "статью",
        nameof(Проект) => "проект",
        nameof(ЕдиницаУчёта) => "валюту",
        nameof(ЕдиницаИзмерения) => "единицу измерения",
        nameof(Магазин) => "магазин",
        nameof(Контакт) => "контакт",
        nameof(Участник) => "участника",
        nameof(Повторение) => "правило",
        nameof(МестоТовара) => "место",
        nameof(Товар) => "товар",
        _ => "запись справочника",
    };

    /// <summary>
    /// When the referencing type equals the referenced one, the reference is a child in the same
    /// tree, hence "вложенный".
    /// </summary>
    private static string Кто(Type кто, Type на) => кто == на
        ? кто.Name switch { nameof(Статья) => "вложенная статья", nameof(Счёт) => "вложенный счёт", nameof(Проект) => "вложенный проект", _ => "вложенная запись" }
        : кто.Name switch
        {
            nameof(Повторение) => "правило календаря",
            nameof(СтрокаБюджета) or nameof(ПериодБюджета) => "бюджет",
            nameof(СтрокаСценария) or nameof(Сценарий) => "сценарий",
            nameof(Счёт) => "счёт",
            nameof(Статья) => "статья",
            nameof(Проект) => "проект",
            nameof(ЦенаЕдиницы) => "курс",
            nameof(Срок) => "срок",
            nameof(Счётчик) => "счётчик",
            nameof(Машина) => "машина",
            nameof(ВесПитомца) or nameof(Питомец) => "питомец",
            nameof(ПосещениеСемьи) or nameof(ЛекарствоСемьи) or nameof(ЧеловекСемьи) or nameof(ЗанятиеСемьи) => "семья",
            nameof(ПамятьИмпорта) => "память загрузки выписок",
            nameof(ДвижениеТовара) or nameof(Товар) => "товар",
            nameof(Сверка) => "сверка с банком",
            _ => "другая запись",
        };

    /// <summary>Не даёт отменить заведение, отмена которого оставила бы записи без счёта, статьи, проекта или валюты. При глаголе «Повторить» причина — удалить снова, иначе — убрать.</summary>
    internal static string Занято(КонтекстБазы база, Type тип, Guid ид, Type кто, bool заведение, string глагол)
    {
        // Query filters are ignored so that hidden rows also decide the wording. The group check
        // runs only for Счёт.
        var группа = тип == typeof(Счёт) && база.Счета.IgnoreQueryFilters().AsNoTracking().Any(с => с.Ид == ид && с.ЭтоГруппа);
        // The tuple order is fixed by Вин: d is the pronoun and i is the suggested closing step.
        var (новый, d, i) = Вин(тип, группа);
        // A missing row yields null here, so неВалюта stays false and the currency wording is
        // used.
        var неВалюта = тип == typeof(ЕдиницаУчёта)
            && база.Единицы.IgnoreQueryFilters().AsNoTracking().Where(е => е.Ид == ид).Select(е => (ВидЕдиницы?)е.Вид).FirstOrDefault() is { } вид
            && вид is not (ВидЕдиницы.Валюта or ВидЕдиницы.Криптовалюта);
        // Units that are neither Валюта nor Атрибут get the "единица учёта" wording instead of the
        // type's own.
        var c = неВалюта ? "новую единицу учёта" : новый;
        // An empty or missing name drops the quoted part entirely, leaving no empty «».
        var имя = ЖурналОтмены.ИмяСтроки(база, тип, ид); var имяСтр = имя is { Length: > 0 } ? $" «{имя}»" : string.Empty;
        // Types in СтрокиЗаписей get the "записаны записи" wording. Others name the referencing
        // record via Кто.
        var строки = ЖурналОтмены.СтрокиЗаписей.Contains(кто);
        // The first branch covers undoing a creation. The second covers deletion, where only the
        // exact verb "Повторить" switches to "удалить снова".
        return заведение
            ? строки
                ? $"На {c}{имяСтр} уже записаны записи — отменить {d} заведение нельзя; {i} или удалите, когда записей не будет."
                : $"На {c}{имяСтр} уже ссылается {Кто(кто, тип)} — отменить {d} заведение нельзя; {i} или удалите, когда ссылок не останется."
            : $"На {(неВалюта ? "единицу учёта" : ВинПросто(тип, группа))}{имяСтр} уже {(строки ? "записаны записи" : "ссылается " + Кто(кто, тип))} — {(глагол == "Повторить" ? $"удалить {d} снова" : $"убрать {d}")} нельзя.";
    }
}
