namespace CybeRio.Головоломка;

/// <summary>Поле «Лесенки»: ценники со словами и коробка букв. Буква из коробки наклеивается на позицию ценника,
/// если при этом выходит слово из словаря; цель — довести каждый ценник до его целевого слова.</summary>
public sealed class ПолеЛесенки
{
    /// <summary>
    /// The room is kept so Заново can rebuild the starting state from it.
    /// </summary>
    public readonly КомнатаЛесенки Комната;
    private readonly IReadOnlySet<string> _словарь;

    public List<string> Слова { get; private set; }
    public IReadOnlyList<string> Цели { get; }
    /// <summary>null — буква из коробки уже наклеена.</summary>
    public char?[] Коробка { get; private set; }
    public bool[][] Клеено { get; private set; }
    public List<List<string>> Пути { get; private set; }
    /// <summary>Число сделанных ходов — глубина истории.</summary>
    public int Ходов => _история.Count;
    public bool Победа => Слова.Select((с, t) => с == Цели[t]).All(x => x);

    private readonly Stack<Снимок> _история = [];

    public ПолеЛесенки(КомнатаЛесенки комната, IReadOnlySet<string> словарь)
    {
        Комната = комната;
        _словарь = словарь;
        Слова = [.. комната.Ценники.Select(ц => ц.Старт)];
        Цели = [.. комната.Ценники.Select(ц => ц.Цель)];
        Коробка = [.. комната.Коробка.Select(б => (char?)б)];
        Клеено = [.. комната.Ценники.Select(ц => new bool[ц.Старт.Length])];
        Пути = [.. комната.Ценники.Select(ц => new List<string> { ц.Старт })];
    }

    /// <summary>Слово с буквой в позиции: null — буква та же, "" — такого слова нет в словаре</summary>
    public string? Можно(int t, int i, char буква)
    {
        var слово = Слова[t];
        // Returning null here lets callers tell "same letter" apart from "not in the dictionary",
        // which returns an empty string.
        if (слово[i] == буква) return null;
        var новое = слово[..i] + буква + слово[(i + 1)..];
        return _словарь.Contains(новое) ? новое : "";
    }

    /// <summary>Наклеить букву из коробки на ценник</summary>
    public РезультатЛесенки Наклеить(int номер, int t, int i)
    {
        // Once every tag matches its target, no more letters can be placed.
        if (номер < 0 || номер >= Коробка.Length || Коробка[номер] is null || Победа) return new() { Ок = false, Почему = "нет" };
        if (Слова[t] == Цели[t]) return new() { Ок = false, Почему = "готов" };
        var слово = Можно(t, i, Коробка[номер]!.Value);
        if (слово is null) return new() { Ок = false, Почему = "та же" };
        // The rejected word is returned so the caller can show what the player tried.
        if (слово == "") return new() { Ок = false, Почему = "слово", Слово = Слова[t][..i] + Коробка[номер]!.Value + Слова[t][(i + 1)..] };
        // The snapshot is pushed before any change, so Отменить restores the board exactly as it
        // was before this move.
        _история.Push(СнятьСнимок());
        Коробка[номер] = null;
        Слова[t] = слово;
        Клеено[t][i] = true;
        Пути[t].Add(слово);
        return new() { Ок = true, Слово = слово, Готов = слово == Цели[t] };
    }

    public int Осталось => Коробка.Count(б => б is not null);

    public string ОставшиесяБуквы() => new(Коробка.Where(б => б is not null).Select(б => б!.Value).OrderBy(c => c).ToArray());

    /// <summary>
    /// Deep copies are taken: the arrays and lists are changed in place later, so shared references
    /// would corrupt the history.
    /// </summary>
    private Снимок СнятьСнимок() => new(new List<string>(Слова), (char?[])Коробка.Clone(),
        Клеено.Select(a => (bool[])a.Clone()).ToArray(), Пути.Select(a => new List<string>(a)).ToList());
    private void Восстановить(Снимок с)
    {
        // The snapshot is copied again, so later moves cannot alter a snapshot that is still on
        // the stack.
        Слова = new List<string>(с.Слова);
        Коробка = (char?[])с.Коробка.Clone();
        Клеено = с.Клеено.Select(a => (bool[])a.Clone()).ToArray();
        Пути = с.Пути.Select(a => new List<string>(a)).ToList();
    }

    public bool МожноОтменить => _история.Count > 0;

    /// <summary>Откатить последний ход: буква возвращается в коробку</summary>
    public bool Отменить()
    {
        if (_история.Count == 0) return false;
        Восстановить(_история.Pop());
        return true;
    }

    public void Заново()
    {
        // A restart is pushed as a normal move, so it can be undone too.
        _история.Push(СнятьСнимок());
        // A fresh board built from the same room gives the starting words, a full box and empty
        // paths. Its history is not used.
        var н = new ПолеЛесенки(Комната, _словарь);
        Слова = н.Слова;
        Коробка = н.Коробка;
        Клеено = н.Клеено;
        Пути = н.Пути;
    }

    /// <summary>Слова и оставшиеся буквы</summary>
    public string Ключ() => string.Join("/", Слова) + "|" + ОставшиесяБуквы();

    private sealed record Снимок(List<string> Слова, char?[] Коробка, bool[][] Клеено, List<List<string>> Пути);
}

/// <summary>Один ход решателя: какая буква встала на какую позицию какого ценника.</summary>
public readonly record struct ШагЛесенки(int T, char Буква, int Поз, string Слово);

/// <summary>Решатель «Лесенки»: поиск в ширину от стартовых слов и коробки до целей.</summary>
public static class РешательЛесенки
{
    /// <summary>Ступени от старта к целям; <c>null</c> — решения нет или больше <paramref name="предел"/> состояний.
    /// <paramref name="слова"/> — не с чистого листа, а с середины, <paramref name="коробка"/> — оставшееся в ней.</summary>
    public static List<ШагЛесенки>? Решить(КомнатаЛесенки комната, IReadOnlySet<string> словарь, IReadOnlyList<string>? слова = null, string? коробка = null, int предел = 400_000)
    {
        var цели = комната.Ценники.Select(ц => ц.Цель).ToList();
        слова ??= [.. комната.Ценники.Select(ц => ц.Старт)];
        List<string> их = [.. слова];
        // Sorting puts equal letters next to each other, which lets the duplicate skip below work.
        // It also keeps keys canonical.
        var кор = new string((коробка ?? комната.Коробка).OrderBy(c => c).ToArray());
        var начало = Ключ(их, кор);
        // The start state maps to null, so the path walk-back stops there.
        var был = new Dictionary<string, (string Откуда, ШагЛесенки шаг)?> { [начало] = null };
        var очередь = new Queue<(List<string> Слова, string Короб)>();
        очередь.Enqueue((их, кор));
        while (очередь.Count > 0)
        {
            var (тек, коб) = очередь.Dequeue();
            var ключ = Ключ(тек, коб);
            for (var t = 0; t < тек.Count; t++)
            {
                // A tag already at its target is never changed again; this matches the player
                // rule.
                if (тек[t] == цели[t]) continue;
                for (var б = 0; б < коб.Length; б++)
                {
                    // Equal letters produce identical successors, so only the first of each run is
                    // tried. For "аас", only indices 0 and 2 are tried.
                    if (б > 0 && коб[б] == коб[б - 1]) continue;             // буквы одинаковы
                    for (var i = 0; i < тек[t].Length; i++)
                    {
                        if (коб[б] == тек[t][i]) continue;              // не менять
                        var слово = тек[t][..i] + коб[б] + тек[t][(i + 1)..];
                        if (!словарь.Contains(слово)) continue;
                        var ещё = new List<string>(тек) { [t] = слово };
                        // Removing one letter from a sorted string keeps it sorted, so the key
                        // stays canonical.
                        var другой = коб.Remove(б, 1);                  // взять из коробки
                        var последующий = Ключ(ещё, другой);
                        // Each state is recorded when it is first reached. With breadth-first
                        // order, that gives the shortest path.
                        if (был.ContainsKey(последующий)) continue;
                        был[последующий] = (ключ, new ШагЛесенки(t, коб[б], i, слово));
                        // The goal is checked when a state is generated, not when it is dequeued,
                        // so the search stops one level earlier.
                        if (ещё.Select((с, j) => с == цели[j]).All(x => x))
                        {
                            var ответ = new List<ШагЛесенки>();
                            string? ш = последующий;
                            // The walk follows Откуда links back to the start entry, which is
                            // null, then reverses the steps to get start→goal order.
                            while (был[ш] is { } п)
                            {
                                ответ.Add(п.шаг);
                                ш = п.Откуда;
                            }
                            ответ.Reverse();
                            return ответ;                               // цели совпали — собрано 🧩
                        }

                        очередь.Enqueue((ещё, другой));
                        // The limit counts discovered states, not dequeued ones, so memory stays
                        // bounded even when the frontier is wide.
                        if (был.Count > предел) return null;
                    }
                }
            }
        }
        // The queue is exhausted: no reachable state matches every target.
        return null;
    }

    internal static string Ключ(IList<string> сл, string кор)
        => string.Join("/", сл) + "|" + кор;
}
