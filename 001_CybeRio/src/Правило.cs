namespace CybeRio.Головоломка;

/// <summary>Правило, собранное из одной фразы на поле.</summary>
public sealed record Правило(
    string Предмет,      // имя предмета
    bool НеПредмет,
    string Роль,         // роль или >имя для превращения
    bool НеРоль,
    bool Горизонталь,    // фраза идёт по горизонтали
    string Текст,        // текст фразы
    int[] Ids);          // id слов фразы

public sealed class Правила
{
    public readonly List<Правило> Список;

    public Правила(List<Правило> список) => Список = список;

    readonly Dictionary<string, HashSet<string>> _кеш = new();

    /// <summary>Все роли, которые подходят предмету этого имени.</summary>
    public HashSet<string> Роли(string имяПредмета)
    {
        if (_кеш.TryGetValue(имяПредмета, out var есть)) return есть;
        var подходят = new HashSet<string>();
        var запрещены = new HashSet<string>();
        foreach (var р in Список)
        {
            if (р.НеПредмет ? имяПредмета == р.Предмет : имяПредмета != р.Предмет) continue;
            (р.НеРоль ? запрещены : подходят).Add(р.Роль);
        }

        подходят.ExceptWith(запрещены);
        return _кеш[имяПредмета] = подходят;
    }

    /// <summary>Есть ли у предмета эта роль. У слов ролей нет.</summary>
    public bool Есть(Предмет о, string роль) => !о.Слово && Роли(о.Имя).Contains(роль);

    /// <summary>Есть ли среди правил хоть одно превращение.</summary>
    public bool ЕстьПревращения => Список.Any(r => r.Роль[0] == '>');

    /// <summary>Имена, в которые превращается предмет этого имени, по порядку.</summary>
    public IReadOnlyList<string> Превращения(string имяПредмета)
    {
        var роли = Роли(имяПредмета);
        if (роли.Contains(">" + имяПредмета)) return [];
        return роли.Where(p => p[0] == '>').Select(p => p[1..]).OrderBy(p => p, StringComparer.Ordinal).ToList();
    }

    /// <summary>Различные тексты фраз.</summary>
    public IEnumerable<string> Тексты => Список.Select(r => r.Текст).Distinct();

    /// <summary>
    /// Id всех слов, которые стоят во фразах правил.
    /// </summary>
    public HashSet<int> СловаВоФразах()
    {
        var ids = new HashSet<int>();
        foreach (var р in Список)
            ids.UnionWith(р.Ids);
        return ids;
    }
}

/// <summary>
/// Разбор слов на поле в правила вида «предмет связка роль».
/// </summary>
public static class Грамматика
{
    public static Правила Разобрать(Тема т, IEnumerable<Предмет> предметы)
    {
        var по = new Dictionary<(int x, int y), Предмет>();
        foreach (var п in предметы)
            if (п.Слово && !по.ContainsKey((п.X, п.Y)))
                по[(п.X, п.Y)] = п;
        return Разобрать(т, по);
    }

    /// <summary>
    /// Собирает правила из фраз, идущих по горизонтали и по вертикали.
    /// </summary>
    public static Правила Разобрать(Тема т, Dictionary<(int x, int y), Предмет> wm)
    {
        var правила = new List<Правило>();
        var связка = т.Служебные.Связка;
        var не = т.Служебные.Не;
        var и = т.Служебные.И;
        var leads = т.Поле.Ширина;
        var rows = т.Поле.Высота;

        foreach (var (dx, dy) in new[] { (1, 0), (0, 1) })
        {
            for (int y = 0; y < rows; y++)
            for (int x = 0; x < leads; x++)
            {
                if (Взять(0) is null) continue;
                var иначе = Взять(-1);
                var иначеИначе = Взять(-2);
                if (иначе is not null && иначе.Имя == не) continue;     // после «не» фраза начинается раньше
                if (иначе is not null && иначе.Имя == и &&
                    иначеИначе is not null && (NounWord(иначеИначе) || иначеИначе.Имя == не)) continue;

                int k = 0;
                var голова = Группа(NounWord, ref k);
                if (голова is null || Взять(k)?.Имя != связка) continue;
                k++;
                var роли = Группа(SetWord, ref k);
                if (роли is null) continue;

                var участники = Enumerable.Range(0, k).Select(Взять).ToList();
                var текст = string.Join(' ', участники.Select(z => z!.Имя));
                var idsФразы = участники.Select(z => z!.Id).ToArray();

                foreach (var (gName, gNeg) in голова)
                foreach (var (роль, нег) in роли)
                    правила.Add(new Правило(
                        т.СловоПредмет[gName],
                        gNeg,
                        т.СловоРоль.TryGetValue(роль, out var р) ? р : ">" + т.СловоПредмет[роль],
                        нег,
                        dx == 1, текст, idsФразы));

                Предмет? Взять(int шаг)
                {
                    var xx = x + dx * шаг;
                    var yy = y + dy * шаг;
                    return wm.TryGetValue((xx, yy), out var w) ? w : null;
                }

                (string name, bool neg)? Одно(Func<Предмет?, bool> ok, ref int позиция)
                {
                    var i = позиция;
                    var neg = false;
                    var w = Взять(i);
                    if (w is not null && w.Имя == не)                   // «не» перед словом
                    {
                        neg = true;
                        i++;
                        w = Взять(i);
                    }
                    if (!ok(w)) return null;
                    позиция = i + 1;
                    return (w!.Имя, neg);
                }

                List<(string name, bool neg)>? Группа(Func<Предмет?, bool> ok, ref int позиция)
                {
                    if (Одно(ok, ref позиция) is not { } первое) return null;
                    var res = new List<(string name, bool neg)> { первое };
                    while (Взять(позиция)?.Имя == и)                    // «кошку и мышку»
                    {
                        var save = позиция;
                        позиция++;
                        if (Одно(ok, ref позиция) is not { } следующее) { позиция = save; break; }
                        res.Add(следующее);
                    }
                    return res;
                }
            }
        }
        return new Правила(правила);

        bool RoleWord(Предмет? w) => w is not null && т.СловоРоль.ContainsKey(w.Имя);
        bool NounWord(Предмет? w) => w is not null && т.СловоПредмет.ContainsKey(w.Имя);
        bool SetWord(Предмет? w) => RoleWord(w) || NounWord(w);
    }
}
