using System.Text.Json;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Параметр «Только квартира»: ввод трат без персональных данных — счетов, владельцев и
/// аккаунтов.</summary>
public static class ТолькоКвартира
{
    public const string Ключ = "база.толькоКвартира";

    /// <summary>
    /// A missing row or any value other than "1" means off.
    /// </summary>
    public static bool Включено(КонтекстБазы база) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение == "1";

    public static void Записать(КонтекстБазы база, bool включено)
    {
        // This query is tracked (no AsNoTracking), so changing Значение below is picked up by
        // SaveChanges.
        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        var значение = включено ? "1" : "0";
        if (настройка == null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = значение });
        else
            настройка.Значение = значение;
        база.SaveChanges();
    }
}

/// <summary>Пользовательские условия раскрашивания ленты — под общим значением (расход, доход) и под
/// примечанием. Пустое значение убирает условие.</summary>
public static class УсловияЛенты
{
    public const string КлючРасхода = "интерфейс.лента.условие.расход";
    public const string КлючДохода = "интерфейс.лента.условие.доход";
    public const string КлючПримечания = "интерфейс.лента.условие.примечание";

    public static string? Прочитать(КонтекстБазы база, string ключ) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;

    public static void Записать(КонтекстБазы база, string ключ, string? значение)
    {
        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // Null or empty removes the condition; whitespace-only text is stored as given.
        if (string.IsNullOrEmpty(значение))
        {
            if (настройка == null) return;
            база.Настройки.Remove(настройка);
        }
        else if (настройка == null)
        {
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        }
        else
        {
            настройка.Значение = значение;
        }
        база.SaveChanges();
    }
}

/// <summary>«Мой счёт»: какой из живых участников считает лежащий у него счёт своим, — в расчётах
/// учёта. Хранится в общей базе, в одной настройке: JSON ид счёта → ид участника. Группа считается за
/// участника, чей путь над нею, — так задел один раз ведёт всех вложенных.</summary>
public static class ЧейСчёт
{
    public const string Ключ = "счета.чей";

    public static Dictionary<Guid, Guid> Прочитать(КонтекстБазы база)
    {
        var сырое = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        if (string.IsNullOrWhiteSpace(сырое)) return new Dictionary<Guid, Guid>();
        // Unreadable JSON reads as no owners; the next Поставить then writes a map holding only
        // its own entry over the stored value.
        try { return JsonSerializer.Deserialize<Dictionary<Guid, Guid>>(сырое) ?? new Dictionary<Guid, Guid>(); }
        catch (JsonException) { return new Dictionary<Guid, Guid>(); }
    }

    /// <summary>Поставленный владелец счёта — если он есть и ещё живой; иначе null.</summary>
    public static Guid? Свой(КонтекстБазы база, Guid счётИд)
    {
        var карта = Прочитать(база);
        // Only the account's own entry counts here, not any parent group's, so an account whose
        // only owner comes from its group returns null.
        return карта.TryGetValue(счётИд, out var участник) && Живые(база).Contains(участник) ? участник : null;
    }

    public static void Поставить(КонтекстБазы база, Guid счётИд, Guid? участникИд, bool сохранить = true)
    {
        var карта = Прочитать(база);
        // Clearing an account that has no entry returns without touching the setting or saving.
        if (участникИд != null) карта[счётИд] = участникИд.Value;
        else if (!карта.Remove(счётИд))
            return;

        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        // An empty map deletes the setting row instead of storing "{}", so Прочитать takes the
        // whitespace-check path.
        if (карта.Count == 0)
        {
            if (настройка != null) база.Настройки.Remove(настройка);
        }
        else
        {
            var json = JsonSerializer.Serialize(карта);
            if (настройка == null)
                база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = json });
            else
                настройка.Значение = json;
        }
        // Passing false lets the caller make several changes and save them together in one
        // SaveChanges.
        if (сохранить) база.SaveChanges();
    }

    /// <summary>Совокупный владелец счёта: у самого счёта, иначе у ближайшего над ним поставленного.
    /// Живым считается участник, что есть и не в архиве; счёт без живого владельца — ничей. Хозяин,
    /// плавающий к ближайшей родительской группе — чтобы один задел у семьи вёл все её счета.</summary>
    public static Guid? Чей(КонтекстБазы база, Guid счётИд)
    {
        var хозяева = Прочитать(база);
        // With no owners at all, the account tree is never queried.
        if (хозяева.Count == 0) return null;
        var живые = Живые(база);
        var родители = база.Счета.AsNoTracking().Select(с => new { с.Ид, с.РодительИд })
            .ToDictionary(с => с.Ид, с => с.РодительИд);
        return Чей(счётИд, хозяева, живые, родители);
    }

    /// <summary>Чей у кого: названия неархивных счетов (не групп) по их живым владельцам, по порядку путей.
    /// Под группой без своего задела встают и её вложенные счета — та же подстановка, что в
    /// <see cref="Чей"/>. Одной выборкой счетов.</summary>
    public static Dictionary<Guid, List<string>> СчетаУчастников(КонтекстБазы база)
    {
        var хозяева = Прочитать(база);
        if (хозяева.Count == 0) return new Dictionary<Guid, List<string>>();
        var живые = Живые(база);
        var счета = база.Счета.AsNoTracking()
            .Select(с => new { с.Ид, с.РодительИд, с.Название, с.ЭтоГруппа, с.Архивный, с.Путь })
            .ToList();
        // Parent links come from the same one query, so no second read of the accounts is needed.
        var родители = счета.ToDictionary(с => с.Ид, с => с.РодительИд);
        // Sorting by path comes before GroupBy, which keeps element order within each group, so
        // each member's list is in ordinal path order.
        var пары = счета.Where(с => !с.ЭтоГруппа && !с.Архивный)
            .OrderBy(с => с.Путь, StringComparer.Ordinal)
            .Select(с => (с.Название, Хозяин: Чей(с.Ид, хозяева, живые, родители)))
            .Where(х => х.Хозяин != null)
            .GroupBy(х => х.Хозяин!.Value)
            .ToDictionary(г => г.Key, г => г.Select(х => х.Название).ToList());
        return пары;
    }

    private static Guid? Чей(Guid счётИд, Dictionary<Guid, Guid> хозяева, HashSet<Guid> живые,
        Dictionary<Guid, Guid?> родители)
    {
        Guid? текущий = счётИд;
        // The 64-step cap ends the walk if parent links ever form a cycle; a chain deeper than 64
        // levels also yields null rather than a distant owner.
        for (var шаг = 0; текущий != null && шаг < 64; шаг++)
        {
            // An owner who is archived or missing does not stop the walk: the search goes on to
            // the parent, so a group's live owner takes over.
            if (хозяева.TryGetValue(текущий.Value, out var участник) && живые.Contains(участник))
                return участник;
            текущий = родители.GetValueOrDefault(текущий.Value);
        }
        return null;
    }

    private static HashSet<Guid> Живые(КонтекстБазы база) =>
        база.Участники.AsNoTracking().Where(у => !у.Архивный).Select(у => у.Ид).ToHashSet();
}

/// <summary>Запомненная ширина боковых панелей формы — между вьюхами и запусками, в файле рядом со
/// списком баз, а не в общей базе. Ключ задаёт вьюха.</summary>
public static class ШириныПанелей
{
    private const string ИмяФайла = "панели.json";
    private static readonly object Замок = new();
    private static Dictionary<string, double>? _кэш;

    public static double? Прочитать(string ключ)
    {
        lock (Замок)
        {
            // The file is read once per process; later changes to it by another process are not
            // seen.
            _кэш ??= Загрузить();
            return _кэш.TryGetValue(ключ, out var ширина) ? ширина : null;
        }
    }

    public static void Записать(string ключ, double ширина)
    {
        lock (Замок)
        {
            _кэш ??= Загрузить();
            // Widths are stored as whole numbers; Math.Round rounds halves to even, so 240.5
            // becomes 240 and 241.5 becomes 242.
            _кэш[ключ] = Math.Round(ширина);
            try
            {
                var путь = Открытие.СписокБаз.ГдеХранить(ИмяФайла);
                Directory.CreateDirectory(Path.GetDirectoryName(путь)!);
                File.WriteAllText(путь, JsonSerializer.Serialize(
                    _кэш,
                    new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    }));
            }
            catch
            {
                // Ширина осталась в памяти — файл запишется при следующем изменении.
            }
        }
    }

    private static Dictionary<string, double> Загрузить()
    {
        try
        {
            var путь = Открытие.СписокБаз.ГдеХранить(ИмяФайла);
            if (File.Exists(путь))
                return JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(путь))
                    ?? new Dictionary<string, double>();
        }
        catch
        {
            // Запертый или битый файл — ширины начнутся заново, от умолчаний.
        }
        return new Dictionary<string, double>();
    }
}
