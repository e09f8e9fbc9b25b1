/*
 * Searches for move sequences that solve a push-puzzle level, with each state encoded as a sorted
 * string of its objects. Решить runs a breadth-first search over single moves, and РешитьМакро
 * runs a uniform-cost search in which each edge is a walk of the single Я object to a cell plus
 * one push; both return the move letters and the number of states recorded. Each expansion parses
 * a key back into fresh objects and hands them to Шаг, which mutates them through one turn: rule
 * parsing, moves and pushes, sliding, Мотор moves, transformations, removals and the win test.
 * When walls are static they stay outside the key in a set passed to every step, and one rules
 * cache is shared by all steps of a search.
 */
namespace CybeRio.Головоломка;

using System;
using System.Collections.Generic;
using System.Linq;

public static class Решатель
{
    /// <summary>
    /// Move letters with their offsets; 'W' has a zero offset and stands for waiting a turn, which
    /// still lets Мотор objects move and transformations run.
    /// </summary>
    public static readonly (char Ход, int dx, int dy)[] Ходы =
    {
        ('R', 1, 0), ('L', -1, 0), ('U', 0, -1), ('D', 0, 1), ('W', 0, 0),
    };

    /// <summary>
    /// Any letter other than R, L, U or D, including 'W', is shown as '·'.
    /// </summary>
    public static string Стрелки(string решение) =>
        string.Concat(решение.Select(static c => c switch
        {
            'R' => '→', 'L' => '←', 'U' => '↑', 'D' => '↓', _ => '·'
        }));

    /// <summary>BFS по состояниям: короткие решения.</summary>
    public static (string? решение, int посещено) Решить(Тема т, Уровень lv, int предел = 2_000_000)
    {
        // When the level does not flag dynamic walls, non-word objects whose names are in т.Стены
        // are pulled out into a fixed set of cells and left out of every key, which keeps keys
        // shorter; Шаг then checks that set directly.
        var objs = Поле.Собрать(т, lv);
        HashSet<(int X, int Y)>? wallset = lv.ДинамическиеСтены
            ? null
            : objs.Where(o => !o.Слово && т.Стены.Contains(o.Имя)).Select(o => (o.X, o.Y)).ToHashSet();
        var start = Ключ(wallset != null ? objs.Where(o => o.Слово || !т.Стены.Contains(o.Имя)) : objs);
        // With this flag set, only states where some Победа object still exists are expanded
        // further, so branches that destroy every goal are cut off.
        var back = lv.БезЦелиНеПеребирать;

        // A null parent marks the root; path reconstruction stops there.
        var parent = new Dictionary<string, (string prev, char hod)?> { [start] = null };
        var queue = new Queue<string>();
        queue.Enqueue(start);
        var rulesCache = new Dictionary<string, Правила>();
        while (queue.Count > 0)
        {
            var key = queue.Dequeue();
            foreach (var (ход, dx, dy) in Ходы)
            {
                // The key is re-parsed for each move because Шаг mutates the objects it receives,
                // so every move must start from an untouched copy.
                var os = Разобрать(key);
                var (next, победа, продолжим, патчил) = Шаг(т, os, dx, dy, wallset, rulesCache);
                var nk = Ключ(next);
                // A move that changes nothing, such as walking into a Стоп, or one that reaches an
                // already-seen state, is dropped; BFS order keeps the first path to each state as
                // a shortest one.
                if (nk == key || parent.ContainsKey(nk)) continue;
                parent[nk] = (key, ход);
                if (победа)
                {
                    var ходы = new List<char>();
                    string? k2 = nk;
                    // Walks parent links back from the winning state to the root, collecting move
                    // letters in reverse order.
                    while (parent[k2] is var p && p != null)
                    {
                        ходы.Add(p.Value.hod);
                        k2 = p.Value.prev;
                    }
                    ходы.Reverse();
                    return (new string(ходы.ToArray()), parent.Count);
                }
                // A state is queued only if some Я object survives, so states where every Я has
                // died are recorded but never expanded.
                if (продолжим && (!back || патчил))
                    queue.Enqueue(nk);
                // The limit counts recorded states, not queue length, and is checked after every
                // move, so the search can stop in the middle of expanding a state.
                if (parent.Count > предел) return (null, parent.Count);
            }
        }
        return (null, parent.Count);
    }

    /// <summary>Поиск по макроходам (uniform-cost): макроход — подход кота к клетке плюс один толчок,
    /// стоимость — число шагов подхода и толчка.</summary>
    public static (string? решение, int посещено) РешитьМакро(Тема т, Уровень lv, int предел = 2_000_000, Func<int, int, bool>? зонаПлашек = null)
    {
        var objs = Поле.Собрать(т, lv);
        HashSet<(int X, int Y)>? wallset = lv.ДинамическиеСтены
            ? null
            : objs.Where(o => !o.Слово && т.Стены.Contains(o.Имя)).Select(o => (o.X, o.Y)).ToHashSet();
        var start = Ключ(wallset != null ? objs.Where(o => o.Слово || !т.Стены.Contains(o.Имя)) : objs);
        var rulesCache = new Dictionary<string, Правила>();
        // Only the first name in т.Стены counts as the wall type for role checks; with no names it
        // becomes the empty string.
        var стена = т.Стены.FirstOrDefault() ?? "";
        var dist = new Dictionary<string, int> { [start] = 0 };
        var parent = new Dictionary<string, (string prev, string макро)?> { [start] = null };
        var pq = new PriorityQueue<string, int>();
        pq.Enqueue(start, 0);
        (int g, string prev, string макро)? best = null;
        while (pq.TryDequeue(out var key, out var g))
        {
            // The priority queue can hold stale entries for a state whose cost was later lowered;
            // they are skipped here.
            if (g > dist[key]) continue;
            // Once a candidate solution exists, the search stops at the first state costing at
            // least as much, or when the state limit is exceeded.
            if (best is { g: var bg } && (g >= bg || dist.Count > предел)) break;
            var os = Разобрать(key);
            var rules = РазборСКешем(т, os, rulesCache);
            var ты = os.Where(o => rules.Есть(o, "Я")).ToList();
            // A state is expanded only when exactly one object carries Я and no object carries
            // Стоп, Мотор or Победа; all other states are dropped without expansion.
            if (ты.Count != 1 || os.Any(o => rules.Есть(o, "Стоп") || rules.Есть(o, "Мотор") || rules.Есть(o, "Победа"))) continue;
            var кот = ты[0];
            var допуск = rules.Есть(кот, "Допуск");
            var wallStop = wallset != null && rules.Роли(стена).Contains("Стоп");
            // Cell-to-objects index for the current state, used by the walkability test below.
            var at = new Dictionary<(int, int), List<Предмет>>();
            foreach (var o in os)
            {
                if (!at.TryGetValue((o.X, o.Y), out var l)) at[(o.X, o.Y)] = l = new List<Предмет>();
                l.Add(o);
            }
            bool Толкаемый(Предмет t) => t.Слово || rules.Есть(t, "Груз") || rules.Есть(t, "Прицеп");
            // A cell is walkable for the cat if it is inside the field, is not a wall cell while
            // walls are Стоп, and holds nothing pushable, Стоп, Мотор or Победа; Пост blocks only
            // a cat without Допуск.
            bool Проходим((int x, int y) p)
            {
                if (p.x < 0 || p.y < 0 || p.x >= т.Поле.Ширина || p.y >= т.Поле.Высота) return false;
                if (wallStop && wallset!.Contains(p)) return false;
                if (!at.TryGetValue(p, out var l)) return true;
                foreach (var o in l)
                    if (!ReferenceEquals(o, кот) && (Толкаемый(o) || rules.Есть(o, "Стоп") || (rules.Есть(o, "Пост") && !допуск)
                        || rules.Есть(o, "Мотор") || rules.Есть(o, "Победа"))) return false;
                return true;
            }
            // Breadth-first flood from the cat's cell over walkable cells, storing for each cell
            // its step count and the move letters that reach it; for example, two steps right give
            // (2, "RR").
            var cost = new Dictionary<(int, int), (int, string)> { [(кот.X, кот.Y)] = (0, "") };
            var q = new Queue<(int, int)>();
            q.Enqueue((кот.X, кот.Y));
            while (q.Count > 0)
            {
                var (cx, cy) = q.Dequeue();
                foreach (var (h, mdx, mdy) in Ходы)
                {
                    // Waiting is not a walking step.
                    if (mdx == 0 && mdy == 0) continue;
                    var nb = (cx + mdx, cy + mdy);
                    if (cost.ContainsKey(nb) || !Проходим(nb)) continue;
                    cost[nb] = (cost[(cx, cy)].Item1 + 1, cost[(cx, cy)].Item2 + h);
                    q.Enqueue(nb);
                }
            }
            // вариант 1: кот сам доходит до цели
            foreach (var o in os.Where(y => !ReferenceEquals(y, кот) && rules.Есть(y, "Победа")))
                if (cost.TryGetValue((o.X, o.Y), out var c) && c.Item1 > 0
                    && (best == null || g + c.Item1 < best.Value.g))
                    best = (g + c.Item1, key, c.Item2);
            // вариант 2: кот встаёт позади толкаемого предмета и толкает его; после толчка
            // поле разбирается заново.
            foreach (var y in os.Where(x => Толкаемый(x)).ToList())
                foreach (var (h, hdx, hdy) in Ходы)
                {
                    if (hdx == 0 && hdy == 0) continue;
                    // To push right (dx = 1), the cat must stand at (y.X - 1, y.Y).
                    var sp = (y.X - hdx, y.Y - hdy); // клетка позади предмета
                    if (!cost.TryGetValue(sp, out var cp)) continue;
                    // A fresh copy is needed because Шаг mutates it; the cat is teleported to the
                    // approach cell without simulating the walk, which is safe only because the
                    // walk crossed no pushable object, Стоп, Мотор or Победа cell.
                    var копия = Разобрать(key);
                    // The cat is found in the copy by name and cell rather than by reference,
                    // since Разобрать builds new objects.
                    var котКопии = копия.First(z => z.X == кот.X && z.Y == кот.Y && z.Имя == кот.Имя && !z.Слово);
                    котКопии.X = sp.Item1; котКопии.Y = sp.Item2;
                    // The key before the push serves only to detect a push that moved nothing.
                    var akey = Ключ(копия);
                    var (next, победа, продолжим, патчил) = Шаг(т, копия, hdx, hdy, wallset, rulesCache);
                    var nk = Ключ(next);
                    if (nk == akey) continue;
                    // The optional zone predicate rejects any result that leaves a word object on
                    // a cell outside the zone.
                    if (зонаПлашек != null && next.Any(o => o.Слово && !зонаПлашек(o.X, o.Y))) continue;
                    // Cost is the approach steps plus one for the push; for example, three walking
                    // steps and a push from a state at cost 5 give 9.
                    var ng = g + cp.Item1 + 1;
                    // A winning push only records a candidate; the search goes on until no cheaper
                    // state remains in the queue.
                    if (победа) { if (best == null || ng < best.Value.g) best = (ng, key, cp.Item2 + h); continue; }
                    if (продолжим && (dist.TryGetValue(nk, out var old) == false || old > ng))
                    {
                        dist[nk] = ng;
                        parent[nk] = (key, cp.Item2 + h);
                        pq.Enqueue(nk, ng);
                        if (dist.Count > предел && best == null) return (null, dist.Count);
                    }
                }
        }
        if (best == null) return (null, dist.Count);
        // The last segment is the finishing macro; best.prev is the state it starts from, and
        // parent links lead back to the root, whose entry is null.
        var seg = new List<string> { best.Value.макро };
        string? cur = best.Value.prev;
        while (parent[cur!] is var p && p != null) { seg.Add(p.Value.макро); cur = p.Value.prev; }
        seg.Reverse();
        return (string.Concat(seg), dist.Count);
    }

    /// <summary>
    /// Entries are sorted ordinally so that the same set of objects always yields the same key,
    /// whatever their list order; word entries leave out Dx and Dy. A word "Я" at (2,3) gives
    /// "w|Я|2|3".
    /// </summary>
    private static string Ключ(IEnumerable<Предмет> objs) =>
        string.Join(";", objs.Select(o => o.Слово
            ? $"w|{o.Имя}|{o.X}|{o.Y}"
            : $"o|{o.Имя}|{o.X}|{o.Y}|{o.Dx}|{o.Dy}").OrderBy(x => x, StringComparer.Ordinal));

    /// <summary>
    /// Inverse of Ключ: Ids are renumbered from 0 in key order, so they are not stable between
    /// states.
    /// </summary>
    private static List<Предмет> Разобрать(string key)
    {
        var objs = new List<Предмет>();
        int id = 0;
        foreach (var part in key.Split(';'))
        {
            var f = part.Split('|');
            objs.Add(f[0] == "w"
                ? new Предмет { Id = id++, Слово = true, Имя = f[1], X = int.Parse(f[2]), Y = int.Parse(f[3]) }
                : new Предмет { Id = id++, Слово = false, Имя = f[1], X = int.Parse(f[2]), Y = int.Parse(f[3]), Dx = int.Parse(f[4]), Dy = int.Parse(f[5]) });
        }
        return objs;
    }

    private static Правила РазборСКешем(Тема т, List<Предмет> objs, Dictionary<string, Правила> кеш)
    {
        // правила зависят только от слов, поэтому ключ кеша строится по словам и их клеткам
        var sk = string.Join(";", objs.Where(o => o.Слово).Select(o => $"{o.Имя}|{o.X}|{o.Y}").OrderBy(x => x, StringComparer.Ordinal));
        if (кеш.TryGetValue(sk, out var rulesCached)) return rulesCached;
        // The whole cache is dropped once it passes 300,000 entries, which keeps its memory
        // bounded at the cost of re-parsing.
        if (кеш.Count > 300_000) кеш.Clear();
        return кеш[sk] = Грамматика.Разобрать(т, objs);
    }

    // один ход: толчки, движение, превращения, исчезновения, гибель и победа.
    // wallset — клетки стен, вынесенных из состояния; null — стены лежат среди предметов.
    internal static (List<Предмет> next, bool win, bool продолжим, bool патчил) Шаг(Тема т, List<Предмет> objs, int dx, int dy,
        HashSet<(int X, int Y)>? wallset, Dictionary<string, Правила> кеш)
    {
        var rules = РазборСКешем(т, objs, кеш);
        var стена = т.Стены.FirstOrDefault() ?? "";
        // With walls held outside the state, a transformation involving the wall type throws. Any
        // wall role other than only Стоп makes the step rebuild the walls as real objects, run
        // with wallset null, and strip them back out of the result.
        if (wallset != null)
        {
            var роли = rules.Роли(стена);
            // превращение вынесенных стен не поддерживается
            if (роли.Any(p => p[0] == '>') || rules.Список.Any(r => r.Роль == ">" + стена))
                throw new InvalidOperationException("стены (" + стена + ") превращаются — уровню нужен флаг «динамическиеСтены»");
            if (роли.Count != 0 && !(роли.Count == 1 && роли.Contains("Стоп")))
            {
                // Rebuilt walls get Id -1 and default direction; they are removed by name
                // afterward, so wall positions never enter the returned list.
                var all = objs.Concat(wallset.Select(w => new Предмет { Id = -1, Имя = стена, X = w.X, Y = w.Y })).ToList();
                var (n2, ok2, cont2, patch2) = Шаг(т, all, dx, dy, null, кеш);
                return (n2.Where(o => o.Слово || o.Имя != стена).ToList(), ok2, cont2, patch2);
            }
        }
        var wallStop = wallset != null && rules.Роли(стена).Contains("Стоп");
        var at = new Dictionary<(int, int), List<Предмет>>();
        foreach (var o in objs)
        {
            if (!at.TryGetValue((o.X, o.Y), out var l))
                at[(o.X, o.Y)] = l = new List<Предмет>();
            l.Add(o);
        }
        // Positions before the turn, used to find what moved, what slides and which pairs swapped
        // cells.
        var pos0 = objs.ToDictionary(o => o, o => (o.X, o.Y));
        var толкнуты = new HashSet<Предмет>();
        bool Толкаемый(Предмет q) => q.Слово || rules.Есть(q, "Груз") || rules.Есть(q, "Прицеп");
        // идут — кого толкнём; сдвигаем их по разу и лишь тогда, когда пускают всех
        bool Проходим(Предмет o, int mdx, int mdy, HashSet<Предмет>? идут = null)
        {
            int nx = o.X + mdx, ny = o.Y + mdy;
            if (nx < 0 || ny < 0 || nx >= т.Поле.Ширина || ny >= т.Поле.Высота) return false;
            if (wallStop && wallset!.Contains((nx, ny))) return false;
            var тут = !at.TryGetValue((nx, ny), out var l) ? new List<Предмет>() : l.Where(q => !ReferenceEquals(q, o)).ToList();
            foreach (var q in тут)
            {
                if (!Толкаемый(q))
                {
                    if (rules.Есть(q, "Стоп")) return false;
                    if (rules.Есть(q, "Пост") && !rules.Есть(o, "Допуск")) return false;
                }
            }
            var все = идут ?? new HashSet<Предмет>();
            // An object already in the chain counts as passable, which ends the recursion on
            // loops.
            if (!все.Add(o)) return true;
            foreach (var q in тут)
                if (Толкаемый(q) && !Проходим(q, mdx, mdy, все)) return false;
            if (идут == null)
                foreach (var q in все)
                {
                    at[(q.X, q.Y)].Remove(q);
                    if (!at.TryGetValue((q.X + mdx, q.Y + mdy), out var dst))
                        at[(q.X + mdx, q.Y + mdy)] = dst = new List<Предмет>();
                    dst.Add(q);
                    q.X += mdx;
                    q.Y += mdy;
                }
            return true;
        }
        // толчок: за сдвинутым предметом тянутся стоящие позади него
        void Толчок(int fx, int fy, int mdx, int mdy, HashSet<Предмет> moved)
        {
            var b = (fx - mdx, fy - mdy);
            if (!at.TryGetValue(b, out var lb)) return;
            foreach (var q in lb.Where(q => !moved.Contains(q) && rules.Есть(q, "Прицеп")).ToList())
                if (Проходим(q, mdx, mdy))
                {
                    moved.Add(q);
                    Толчок(b.Item1, b.Item2, mdx, mdy, moved);
                }
        }
        // сдвинутый предмет, на клетке которого остался «Лёд», едет дальше в ту же сторону
        void патч(Dictionary<Предмет, (int, int)> p0)
        {
            var bulk = objs.Where(o => p0.TryGetValue(o, out var p) && (p.Item1 != o.X || p.Item2 != o.Y))
                .Select(o => (o, Math.Sign(o.X - p0[o].Item1), Math.Sign(o.Y - p0[o].Item2))).ToList();
            foreach (var (o, mdx, mdy) in bulk.OrderByDescending(m => m.Item2 * m.o.X + m.Item3 * m.o.Y))
            {
                List<Предмет> тут;
                do
                {
                    if (!at.TryGetValue((o.X, o.Y), out var наКлетке)
                        || !наКлетке.Any(q => !ReferenceEquals(q, o) && rules.Есть(q, "Лёд"))) break;
                    var tgt = (o.X + mdx, o.Y + mdy);
                    if (tgt.Item1 < 0 || tgt.Item2 < 0 || tgt.Item1 >= т.Поле.Ширина || tgt.Item2 >= т.Поле.Высота
                        || (wallStop && wallset!.Contains(tgt))) break;
                    тут = at.TryGetValue(tgt, out var l) ? l.Where(q => !ReferenceEquals(q, o)).ToList() : new List<Предмет>();
                    if (тут.Any(q => Толкаемый(q) || rules.Есть(q, "Стоп") || (rules.Есть(q, "Пост") && !rules.Есть(o, "Допуск"))))
                        break;
                    at[(o.X, o.Y)].Remove(o);
                    if (!at.TryGetValue(tgt, out var d2)) at[tgt] = d2 = new List<Предмет>();
                    d2.Add(o);
                    o.X = tgt.Item1; o.Y = tgt.Item2;
                } while (!тут.Any(q => !rules.Есть(q, "Лёд")));
            }
        }
        if (dx != 0 || dy != 0)
            foreach (var o in objs.Where(o => rules.Есть(o, "Я")).ToList())
            {
                // An Я already moved as part of another Я's push chain is not moved a second time.
                if (толкнуты.Contains(o)) continue;
                var bx = o.X; var by = o.Y;
                if (Проходим(o, dx, dy))
                {
                    толкнуты.Add(o);
                    Толчок(bx, by, dx, dy, толкнуты);
                }
            }
        патч(pos0);
        // Records which Я objects share a cell with Провал before the Мотор phase, so a Провал
        // that moves away afterward still kills them.
        var задели = objs.Where(y => rules.Есть(y, "Я")
            && objs.Any(q => !ReferenceEquals(q, y) && q.X == y.X && q.Y == y.Y && rules.Есть(q, "Провал"))).ToHashSet();
        var pos = objs.ToDictionary(o => o, o => (o.X, o.Y));
        var толкнуты2 = new HashSet<Предмет>();
        foreach (var o in objs.Where(o => rules.Есть(o, "Мотор")).ToList())
        {
            int dx2 = o.Dx, dy2 = o.Dy;
            int bx = o.X, by = o.Y;
            if (Проходим(o, dx2, dy2)) Толчок(bx, by, dx2, dy2, толкнуты2);
            else
            {
                // A blocked Мотор turns around and tries the opposite way in the same turn; the
                // reversed direction is kept even if that way is blocked too.
                o.Dx = -dx2; o.Dy = -dy2;
                if (Проходим(o, -dx2, -dy2)) Толчок(bx, by, -dx2, -dy2, толкнуты2);
            }
        }
        // Sliding is run again for objects moved by Мотор, measured from positions after the first
        // phase.
        патч(pos);
        // пары предметов, поменявшиеся клетками за ход
        var сдвинуты = objs.Where(o => pos0[o] != (o.X, o.Y)).ToList();
        var cross = new List<(Предмет a, Предмет b)>();
        for (int i = 0; i < сдвинуты.Count; i++)
            for (int j = i + 1; j < сдвинуты.Count; j++)
                if (pos0[сдвинуты[i]] == (сдвинуты[j].X, сдвинуты[j].Y) && pos0[сдвинуты[j]] == (сдвинуты[i].X, сдвинуты[i].Y))
                    cross.Add((сдвинуты[i], сдвинуты[j]));
        // Rules are parsed again because words may have moved this turn.
        rules = РазборСКешем(т, objs, кеш);
        if (rules.ЕстьПревращения)
        {
            var новые = new List<Предмет>();
            foreach (var o in objs)
            {
                if (o.Слово) continue;
                var вид = rules.Превращения(o.Имя);
                if (вид.Count == 0) continue;
                // The first result renames the object in place, and each extra result spawns a new
                // object on that cell with the same direction; for example, results [A, B] turn
                // the object into A and add a B.
                o.Имя = вид[0];
                foreach (var имя in вид.Skip(1))
                    новые.Add(new Предмет { Id = -1, Имя = имя, X = o.X, Y = o.Y, Dx = o.Dx, Dy = o.Dy });
            }
            objs.AddRange(новые);
            rules = РазборСКешем(т, objs, кеш);
        }
        var gone = new HashSet<Предмет>();
        foreach (var группа in objs.GroupBy(o => (o.X, o.Y)))
        {
            var клетка = группа.ToList();
            // Any cell holding a Топь together with at least one other object loses all of them,
            // the Топь included.
            if (клетка.Count > 1 && клетка.Any(q => rules.Есть(q, "Топь")))
                foreach (var q in клетка) gone.Add(q);
        }
        objs = objs.Where(o => !gone.Contains(o)).ToList();
        // An Я dies if it met Провал before the Мотор phase, shares a cell with Провал now, or
        // swapped cells with a Провал that survived the Топь removal.
        var dead = objs.Where(y => rules.Есть(y, "Я")
            && (задели.Contains(y) || objs.Any(q => q.X == y.X && q.Y == y.Y && rules.Есть(q, "Провал"))
                || cross.Any(p => (ReferenceEquals(p.a, y) && rules.Есть(p.b, "Провал") && !gone.Contains(p.b))
                    || (ReferenceEquals(p.b, y) && rules.Есть(p.a, "Провал") && !gone.Contains(p.a)))))
            .ToHashSet();
        objs = objs.Where(o => !dead.Contains(o)).ToList();
        // Rules are parsed once more because removed words can change them.
        rules = РазборСКешем(т, objs, кеш);
        var ты = objs.Where(o => rules.Есть(o, "Я")).ToList();
        var alive = objs.ToHashSet();
        // победа: «Я» на одной клетке с «Победой» или поменялся с ней клетками
        var победа = ты.Any(y => objs.Any(q => !ReferenceEquals(q, y) && q.X == y.X && q.Y == y.Y && rules.Есть(q, "Победа")))
            || ты.Any(y => cross.Any(p => (ReferenceEquals(p.a, y) && rules.Есть(p.b, "Победа") && alive.Contains(p.b))
                || (ReferenceEquals(p.b, y) && rules.Есть(p.a, "Победа") && alive.Contains(p.a))));
        // The third value reports whether any Я survives; the fourth reports whether any Победа
        // object still exists, which Решить uses for its pruning flag.
        return (objs, победа, ты.Count > 0, objs.Any(o => rules.Есть(o, "Победа")));
    }
}
