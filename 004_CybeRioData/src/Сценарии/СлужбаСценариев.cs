/*
 * Stores record scenarios, which are ordered sets of questions and operation lines, and turns
 * their formulas into real operations. A scenario is created empty by `Создать` and then filled by
 * `Сохранить`, which replaces all its questions and lines. `ИзЗаписи` builds a scenario from an
 * existing operation. `Умолчания` computes the question defaults, and `Предпросмотр` evaluates
 * each line's amount from the answers. `Провести` reuses that preview, writes the lines through
 * `СлужбаОпераций` inside one transaction and logs a run whose group id ties the written
 * operations together. `Запуски` and `ОтменитьЗапуск` read and undo runs by that group id.
 */
using CybeRio.Data;
using CybeRio.Data.Повторения;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Сценарии;

/// <summary>Сценарии записи — конторка с полочки: гостиница, продукты, машина. Задаётся вопросами, записывает одной кнопкой.</summary>
public sealed class СлужбаСценариев
{
    /// <summary>
    /// Shared context; every method reads and writes through it, and changes reach the database
    /// only at its `SaveChanges` calls.
    /// </summary>
    КонтекстБазы база;
    public СлужбаСценариев(КонтекстБазы база) => this.база = база;

    /// <summary>
    /// Loads questions and lines untracked; archived scenarios are skipped unless `сАрхивными` is
    /// true, and the result is sorted by `Порядок`, then by name.
    /// </summary>
    public IReadOnlyList<Сценарий> Список(bool сАрхивными = false) => база.Сценарии
        .Include(с => с.Вопросы).Include(с => с.Строки).AsNoTracking()
        .Where(с => сАрхивными || !с.Архивный).OrderBy(с => с.Порядок).ThenBy(с => с.Название).ToList();

    /// <summary>
    /// Returns null when no scenario has this id; the result is untracked, so later edits to it are
    /// not saved.
    /// </summary>
    public Сценарий? Прочитать(Guid ид) => база.Сценарии.Include(с => с.Вопросы).Include(с => с.Строки)
        .AsNoTracking().FirstOrDefault(с => с.Ид == ид);

    public ИтогЗаписи Создать(string название, string? примечание = null)
    {
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0) return ИтогЗаписи.Плохо(new Возражение("название", "У сценария должно быть название."));
        // New scenarios go after the current maximum order: with orders 0, 1 and 4 the new one
        // gets 5. An empty table gives a null maximum and therefore 0.
        var с = new Сценарий { Название = название, Примечание = примечание,
            Порядок = база.Сценарии.Select(x => (int?)x.Порядок).Max() is { } по ? по + 1 : 0 };
        база.Сценарии.Add(с);
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(с.Ид);
    }

    /// <summary>Полная замена: сценарий — это список действий в порядке нажатия, надёргивать из него выборочно бессмысленно.</summary>
    public ИтогЗаписи Сохранить(Guid ид, string название, string? примечание,
        IReadOnlyList<ВопросП> вопросы, IReadOnlyList<СтрокаП> строки)
    {
        // Objections are collected over the whole input before anything is returned, so the caller
        // sees every problem at once rather than only the first.
        var возражения = new List<Возражение>();
        название = (название ?? string.Empty).Trim();
        if (название.Length == 0) возражения.Add(new Возражение("название", "У сценария должно быть название."));

        // Имена переменных — то самое, на что будут ссылаться формулы: у двух вопросов одно — формулы не поймут, о каком речь.
        var имена = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int пз = 0; пз < вопросы.Count; пз++)
        {
            // Keys are compared after cleaning and ignoring case, so "Цена" and "цена " collide. A
            // key made only of symbols cleans to an empty string and is rejected.
            string ключ = ЧистыйКлюч(вопросы[пз].Ключ);
            if (ключ.Length == 0) возражения.Add(new Возражение("вопрос", $"У вопроса {пз + 1} нет короткого имени для формул."));
            else if (!имена.Add(ключ)) возражения.Add(new Возражение("вопрос", $"Имя «{ключ}» у двух вопросов — формулы не поймут, о каком речь."));
        }

        for (int р = 0; р < строки.Count; р++)
        {
            var строка = строки[р];
            if (строка.СчётИд == Guid.Empty) возражения.Add(new Возражение("строка", $"Строка {р + 1}: не выбран счёт."));
            if (строка.Вид == ВидОперации.Перевод)
            {
                // A transfer needs a destination that is present and differs from the source;
                // other kinds need an article instead, and a transfer's article is not checked.
                if (строка.СчётКудаИд is not { } куда || куда == строка.СчётИд)
                    возражения.Add(new Возражение("строка", $"Строка {р + 1}: у перевода нужен второй счёт, не тот же самый."));
            }
            else if (строка.СтатьяИд is null)
                возражения.Add(new Возражение("строка", $"Строка {р + 1}: не выбрана статья."));
            if (string.IsNullOrWhiteSpace(строка.СуммаФормула))
                возражения.Add(new Возражение("строка", $"Строка {р + 1}: нет суммы или формулы."));
        }
        // Validation happens before the scenario is loaded, so bad input against a missing id
        // reports the input errors, not "not found".
        if (возражения.Count > 0) return new ИтогЗаписи(null, возражения);

        var с = база.Сценарии.Include(x => x.Вопросы).Include(x => x.Строки).FirstOrDefault(x => x.Ид == ид);
        if (с is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Сценарий не найден."));

        с.Название = название;
        с.Примечание = string.IsNullOrWhiteSpace(примечание) ? null : примечание.Trim();
        // Old questions and lines are deleted and saved before the new ones are inserted; the new
        // set fully replaces the old, with `Порядок` taken from list position.
        база.ВопросыСценариев.RemoveRange(с.Вопросы);
        база.СтрокиСценариев.RemoveRange(с.Строки);
        база.SaveChanges();

        for (int в = 0; в < вопросы.Count; в++)
            база.ВопросыСценариев.Add(new ВопросСценария
            {
                СценарийИд = ид, Порядок = в, Ключ = ЧистыйКлюч(вопросы[в].Ключ),
                Подпись = вопросы[в].Подпись.Trim().Length > 0 ? вопросы[в].Подпись.Trim() : вопросы[в].Ключ,
                Умолчание = string.IsNullOrWhiteSpace(вопросы[в].Умолчание) ? null : вопросы[в].Умолчание.Trim()
            });

        for (int н = 0; н < строки.Count; н++)
        {
            var строка = строки[н];
            база.СтрокиСценариев.Add(new СтрокаСценария
            {
                СценарийИд = ид, Порядок = н, Вид = строка.Вид, СчётИд = строка.СчётИд,
                СчётКудаИд = строка.Вид == ВидОперации.Перевод ? строка.СчётКудаИд : null,
                СтатьяИд = строка.Вид == ВидОперации.Перевод ? null : строка.СтатьяИд,
                ПроектИд = строка.ПроектИд, СуммаФормула = строка.СуммаФормула.Trim(),
                Примечание = string.IsNullOrWhiteSpace(строка.Примечание) ? null : строка.Примечание.Trim()
            });
        }
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    public ИтогЗаписи ПереключитьИзбранное(Guid ид)
    {
        var с = база.Сценарии.FirstOrDefault(x => x.Ид == ид);
        if (с is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Запись не найдена."));
        с.Избранное = !с.Избранное;
        // The maximum is read from the database before this change is saved, so it covers only the
        // other favourites. Favourites at 1 and 3 give 4, none give 1, and un-favouriting resets
        // the position to 0.
        с.ПорядокИзбранного = с.Избранное ? база.Сценарии.Where(x => x.Избранное).Select(x => (int?)x.ПорядокИзбранного).Max().GetValueOrDefault() + 1 : 0;
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    public ИтогЗаписи Удалить(Guid ид)
    {
        var с = база.Сценарии.FirstOrDefault(x => x.Ид == ид);
        if (с is null) return ИтогЗаписи.Плохо(new Возражение("ид", "Сценарий не найден."));
        // Журнал запусков уходит вместе со сценарием; записанные операции остаются.
        база.ЗапускиСценариев.RemoveRange(база.ЗапускиСценариев.Where(з => з.СценарийИд == ид));
        база.Сценарии.Remove(с);
        база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Сценарий из уже сделанной операции: её суммы становятся дефолтами вопросов, её счёт и статья — строкой.</summary>
    public ИтогЗаписи ИзЗаписи(Guid операцияИд)
    {
        // Only expense, income and transfer operations are accepted; other kinds return an
        // objection before anything is created.
        var операция = база.Операции.Include(x => x.Движения).Include(x => x.Разбиение).AsNoTracking().FirstOrDefault(x => x.Ид == операцияИд);
        if (операция is null) return ИтогЗаписи.Плохо(new Возражение("операцияИд", "Запись не найдена."));
        if (операция.Вид is not (ВидОперации.Расход or ВидОперации.Доход or ВидОперации.Перевод))
            return ИтогЗаписи.Плохо(new Возражение("операцияИд", "Сценарий собирается из расхода, дохода или перевода."));

        // The first positive movement is used below as the transfer destination.
        var первое = операция.Движения.FirstOrDefault(д => д.Сумма > 0);
        // The main movement comes from `СлужбаПовторений.ДвижениеПравила`, or from the first
        // movement when that returns null; its unit decides how amounts are formatted.
        var счёт = СлужбаПовторений.ДвижениеПравила(операция) ?? операция.Движения.First();
        var единица = база.Единицы.AsNoTracking().First(е => е.Ид == счёт.ЕдиницаИд);
        long сумма = Math.Abs(счёт.Сумма);
        var статья = операция.Разбиение.FirstOrDefault()?.СтатьяИд;
        // A transfer is named "Перевод", and otherwise the scenario takes the article name, or
        // "Запись" when there is no article.
        string название = операция.Вид == ВидОперации.Перевод ? "Перевод"
            : база.Статьи.AsNoTracking().FirstOrDefault(с => с.Ид == статья)?.Название ?? "Запись";

        // The empty scenario is created first so that `Сохранить` can apply its usual validation
        // and replacement to the generated questions and lines.
        var итог = Создать(название + " — сценарий");
        if (!итог.Удалось) return итог;
        var второй = СлужбаПовторений.ВтороеДвижение(операция, счёт);

        if (второй is not null)
        {
            // Два движения: первым вопросом — общая сумма, вторым — сколько из неё пришлось на второй счёт.
            string другой = база.Счета.AsNoTracking().Where(с => с.Ид == второй.СчётИд).Select(с => с.Название).FirstOrDefault() ?? "второй счёт";
            // Worked example with 2 decimals: a main movement of 150000 and a second of 50000 give
            // defaults "2000" and "500", and the lines evaluate to 1500 and 500.
            return Сохранить(итог.Запись!.Value, название + " — сценарий", null,
                new[] { new ВопросП(null, "сумма", "Сколько всего?", Сумма(сумма + Math.Abs(второй.Сумма))),
                        new ВопросП(null, "второй", $"Сколько из них — «{другой}»?", Сумма(Math.Abs(второй.Сумма))) },
                new[] { new СтрокаП(null, операция.Вид, счёт.СчётИд, null, статья, операция.ПроектИд, "сумма - второй", операция.Примечание),
                        new СтрокаП(null, операция.Вид, второй.СчётИд, null, статья, операция.ПроектИд, "второй", операция.Примечание) });
        }

        string строка = Сумма(сумма);
        return Сохранить(итог.Запись!.Value, название + " — сценарий", null,
            new[] { new ВопросП(null, "сумма", "Сколько?", строка) },
            new[] { new СтрокаП(null, операция.Вид, счёт.СчётИд,
                операция.Вид == ВидОперации.Перевод ? первое?.СчётИд : null, статья,
                операция.ПроектИд, "сумма", операция.Примечание) });

        // Converts minor units to a comma-decimal string. With 2 decimals, 123456 becomes
        // "1234,56"; with 3 decimals, 1234567 is formatted with "0.##" as "1234,57".
        string Сумма(long минорные)
        {
            decimal вМажоре = минорные;
            for (int з = 0; з < единица.ЗнаковПослеЗапятой; з++) вМажоре /= 10m;
            return вМажоре.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',');
        }
    }

    /// <summary>Дефолты вопросов вычислением в их порядке: «остаток/5» может ссылаться на «остаток».</summary>
    public Dictionary<string, decimal> Умолчания(Сценарий с)
    {
        // Questions are evaluated in order and each result is stored at once, so a later default
        // can use an earlier key. A default that is empty or fails to compute becomes 0.
        var счета = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        foreach (var вопрос in с.Вопросы.OrderBy(x => x.Порядок))
            счета[вопрос.Ключ] = Формула.Посчитать(вопрос.Умолчание, счета, out _) ?? 0m;
        return счета;
    }

    public IReadOnlyList<СтрокаПредпросмотра> Предпросмотр(Сценарий с, IReadOnlyDictionary<string, decimal> ответы)
    {
        // Accounts, articles and projects are loaded in full once, so the lookups for each line
        // need no further queries.
        var счета = база.Счета.Include(x => x.Единица).AsNoTracking().ToDictionary(x => x.Ид);
        var статьи = база.Статьи.AsNoTracking().ToDictionary(x => x.Ид, x => x.Название);
        var проекты = база.Проекты.AsNoTracking().ToDictionary(x => x.Ид, x => x.Название);
        var итоги = new List<СтрокаПредпросмотра>();
        var переменные = new Dictionary<string, decimal>(ответы, StringComparer.OrdinalIgnoreCase);
        // Running balance exposed to formulas as "остаток": income adds, while expenses and
        // transfers subtract. An income line of 1000 followed by "остаток/2" gives an expense of
        // 500 and leaves 500.
        decimal остаток = 0;

        foreach (var строка in с.Строки.OrderBy(x => x.Порядок))
        {
            счета.TryGetValue(строка.СчётИд, out var счёт);
            // An unknown account falls back to 2 decimals and an empty symbol; the unit symbol
            // falls back to its code when empty.
            int знаков = счёт?.Единица?.ЗнаковПослеЗапятой ?? 2;
            string символ = счёт?.Единица is { } е ? е.Символ.Length > 0 ? е.Символ : е.Код : string.Empty;
            string? беда = null;
            long минорные = 0;

            // Set before each line, so it overwrites any answer that uses the key "остаток".
            переменные["остаток"] = остаток;
            if (счёт is null) беда = "Счёт не найден.";
            else if (Формула.Посчитать(строка.СуммаФормула, переменные, out string? ошибка) is { } сумма)
            {
                if (сумма <= 0) беда = сумма == 0 ? "Сумма вышла нулевая — такая строка не запишется." : "Сумма вышла отрицательная — такая строка не запишется.";
                else
                {
                    // The balance grows by the amount rounded to minor units and converted back,
                    // so it matches what will be written.
                    минорные = Деньги.Округлить(сумма, знаков);
                    decimal вМажоре = (decimal)минорные / Деньги.Множитель(знаков);
                    остаток += строка.Вид == ВидОперации.Доход ? вМажоре : -вМажоре;
                }
            }
            else беда = ошибка ?? "Формула не считается.";

            // Lines with a problem still appear, with 0 minor units and `беда` set, so the caller
            // can show every line with its reason.
            итоги.Add(new СтрокаПредпросмотра(строка.Вид, счёт?.Название ?? "?",
                строка.СчётКудаИд is { } куда && счета.TryGetValue(куда, out var другой) ? другой.Название : null,
                строка.СтатьяИд is { } стат ? статьи.GetValueOrDefault(стат, "?") : null,
                строка.ПроектИд is { } пр ? проекты.GetValueOrDefault(пр) : null,
                минорные, знаков, символ, строка.Примечание, беда));
        }
        return итоги;
    }

    /// <summary>Всё записывается одной пачкой: не вышло одной строки — назад всё. И журнал — в той же пачке: запуск остаётся тогда и только тогда, когда реально записалось.</summary>
    public ИтогПроведения Провести(Guid сценарийИд, IReadOnlyDictionary<string, decimal> ответы, DateOnly дата, bool запланировано)
    {
        var с = Прочитать(сценарийИд);
        if (с is null) return new ИтогПроведения(null, null, Array.Empty<Guid>(), new[] { "Сценарий не найден." });
        var строки = с.Строки.OrderBy(x => x.Порядок).ToList();
        if (строки.Count == 0) return new ИтогПроведения(null, null, Array.Empty<Guid>(), new[] { "В сценарии нет строк." });

        // The preview lines come from the same scenario sorted by `Порядок`, so preview index `р`
        // matches `строки[р]` in the loop below.
        var предпросмотр = Предпросмотр(с, ответы);
        var беды = предпросмотр.Where(п => !п.Ладно).Select(п => п.Беда!).Distinct().ToList();
        if (беды.Count > 0) return new ИтогПроведения(null, null, Array.Empty<Guid>(), беды);

        var службаОпераций = new СлужбаОпераций(база);
        var группа = Guid.CreateVersion7();
        var записи = new List<Guid>();
        // A transaction is opened only when none is active; under an outer transaction, committing
        // or rolling back is left to its owner.
        var транзакция = база.Database.CurrentTransaction is null ? база.Database.BeginTransaction() : null;
        try
        {
            for (int р = 0; р < строки.Count; р++)
            {
                var строка = строки[р];
                var рассчитано = предпросмотр[р];
                ИтогЗаписи итог = строка.Вид == ВидОперации.Перевод
                    ? службаОпераций.ЗаписатьПеревод(дата, строка.СчётИд, строка.СчётКудаИд!.Value,
                        рассчитано.Сумма, null, строка.Примечание, null, null)
                    : строка.Вид == ВидОперации.Доход
                        ? службаОпераций.ЗаписатьДоход(дата, строка.СчётИд,
                            new[] { new СтрокаВвода(строка.СтатьяИд!.Value, рассчитано.Сумма) },
                            строка.КонтактИд, строка.УчастникИд, строка.ПроектИд,
                            строка.Примечание, 0L, null, null)
                        : службаОпераций.ЗаписатьРасход(дата, строка.СчётИд,
                            new[] { new СтрокаВвода(строка.СтатьяИд!.Value, рассчитано.Сумма) },
                            строка.МагазинИд, строка.УчастникИд, строка.ПроектИд,
                            строка.Примечание, строка.КонтактИд, 0L, null, null);
                if (!итог.Удалось)
                {
                    // Rolls back the lines already written and reports only the failing line,
                    // numbered from 1.
                    транзакция?.Rollback();
                    return new ИтогПроведения(null, null, Array.Empty<Guid>(),
                        new[] { $"Строка {р + 1}: " + string.Join(" ", итог.Возражения.Select(в => в.Текст)) });
                }
                записи.Add(итог.Запись!.Value);
                if (запланировано) службаОпераций.Запланировать(итог.Запись!.Value, true);
            }

            // Operations are stamped with the group id after all of them are written, and the
            // stamp is saved together with the run record.
            foreach (var л in база.Операции.Where(о => записи.Contains(о.Ид))) л.ГруппаИд = группа;

            var запуск = new ЗапускСценария
            {
                СценарийИд = сценарийИд, Дата = дата, ГруппаИд = группа,
                // Ответы — строкой для человека, в порядке вопросов: «ночей: 4; цена: 1500».
                Ответы = string.Join("; ", с.Вопросы.OrderBy(в => в.Порядок)
                    .Select(в => в.Подпись + ": " + (ответы.TryGetValue(в.Ключ, out var з)
                        ? з.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("ru-RU")) : "—")))
            };
            база.ЗапускиСценариев.Add(запуск);
            база.SaveChanges();
            транзакция?.Commit();
            return new ИтогПроведения(запуск.Ид, группа, записи, Array.Empty<string>());
        }
        finally { транзакция?.Dispose(); }
    }

    /// <summary>Журнал запусков сценария; число записей каждого запуска считается по его группе.</summary>
    public IReadOnlyList<ЗапускП> Запуски(Guid сценарийИд)
    {
        var запуски = база.ЗапускиСценариев.AsNoTracking().Where(з => з.СценарийИд == сценарийИд)
            .OrderByDescending(з => з.Дата).ThenByDescending(з => з.СозданоUtc).ToList();
        var группы = запуски.Select(з => з.ГруппаИд).ToList();
        // Counts the operations per run group in one query; a run whose operations were all
        // deleted gets 0 from `GetValueOrDefault`.
        var записей = база.Операции.AsNoTracking().Where(о => о.ГруппаИд != null && группы.Contains(о.ГруппаИд.Value))
            .GroupBy(о => о.ГруппаИд!.Value).ToDictionary(г => г.Key, г => г.Count());
        return запуски.Select(з => new ЗапускП(з.Ид, з.Дата, з.Ответы ?? string.Empty,
            записей.GetValueOrDefault(з.ГруппаИд), з.СозданоUtc)).ToList();
    }

    /// <summary>Удаляет все записи запуска и сам запуск одной транзакцией: не удалилась одна запись — назад всё.</summary>
    public ИтогЗаписи ОтменитьЗапуск(Guid запускИд)
    {
        var запуск = база.ЗапускиСценариев.FirstOrDefault(x => x.Ид == запускИд);
        if (запуск is null) return ИтогЗаписи.Плохо(new Возражение("запускИд", "Запуск не найден."));
        var службаОпераций = new СлужбаОпераций(база);
        using var транзакция = база.Database.BeginTransaction();
        // The ids are collected into a list before deleting; each deletion goes through
        // `СлужбаОпераций.Удалить`, and the first failure rolls back and is returned as it is.
        foreach (var ид in база.Операции.Where(о => о.ГруппаИд == запуск.ГруппаИд).Select(о => о.Ид).ToList())
        {
            var удалено = службаОпераций.Удалить(ид);
            if (!удалено.Удалось) { транзакция.Rollback(); return удалено; }
        }
        база.ЗапускиСценариев.Remove(запуск);
        база.SaveChanges();
        транзакция.Commit();
        return ИтогЗаписи.Хорошо(запускИд);
    }

    /// <summary>«Цена за ночь» → «цена_за_ночь»: короткое имя вопроса для формул.</summary>
    public static string ЧистыйКлюч(string ключ)
    {
        // Trims, lowercases, replaces every character that is not a letter or digit with '_', then
        // strips edge underscores. "  Ночей (шт) " becomes "ночей__шт", while null and "!!!" give
        // an empty string.
        var очищено = new string((ключ ?? string.Empty).Trim().ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()).Trim('_');
        return очищено;
    }
}
