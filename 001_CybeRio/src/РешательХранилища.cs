/*
 * Breadth-first search over vault room states, plus conversion of move lists to and from a
 * space-separated text notation. Решить tries a shift of -1 and +1 for every item in each state,
 * records each new state key with the move that reached it, and rebuilds the route backward from
 * the first winning state. Because states are expanded in order of depth, the route found uses the
 * fewest moves.
 */
namespace CybeRio.Головоломка;

/// <summary>Решатель-валидатор комнат-хранилищ (круговой сдвиг по колонке)</summary>
public static class РешательХранилища
{
    /// <summary>BFS до решения; null — не решена. предел — ограничение числа осмотренных состояний</summary>
    public static (List<(string Предмет, int Сдвиг)>? маршрут, int осмотрено) Решить(
        КомнатаХранилища комната, int предел = 400_000)
    {
        var старт = new ПолеХранилища(комната);
        var ключ = старт.Ключ();
        // The start key maps to null. This null ends the backtracking loop below.
        var из = new Dictionary<string, (string пред, string предмет, int сдвиг)?> { [ключ] = null };
        var очередь = new Queue<ПолеХранилища>();
        очередь.Enqueue(старт);
        while (очередь.Count > 0)
        {
            var тек = очередь.Dequeue();
            var ключТек = тек.Ключ();
            foreach (var предмет in тек.Предметы)
            {
                foreach (var сдвиг in new[] { -1, +1 })
                {
                    // Ход changes the field it is called on, so each attempt runs on a copy. A
                    // null result means the move was rejected.
                    var следующее = тек.Копия();
                    if (следующее.Ход(предмет.Id, сдвиг) is null) continue;
                    var к = следующее.Ключ();
                    // Skipping keys already seen keeps the search finite.
                    if (из.ContainsKey(к)) continue;
                    из[к] = (ключТек, предмет.Id, сдвиг);
                    if (следующее.Победа)
                    {
                        var маршрут = new List<(string, int)>();
                        var ст = к;
                        // For start A, then B, then winning C, this walks C to B to A, collecting
                        // the moves in reverse order.
                        while (из[ст] is { } ш)
                        {
                            маршрут.Add((ш.предмет, ш.сдвиг));
                            ст = ш.пред;
                        }
                        маршрут.Reverse();
                        return (маршрут, из.Count);
                    }
                    очередь.Enqueue(следующее);
                    // The limit is checked after each new state is recorded, so the returned count
                    // can exceed предел by one.
                    if (из.Count > предел) return (null, из.Count);
                }
            }
        }
        return (null, из.Count);
    }

    /// <summary>"свеча+ плюшевый- лего-": + — положительный сдвиг, - — отрицательный</summary>
    public static string Запись(IEnumerable<(string Предмет, int Сдвиг)> ходы)
        => string.Join(" ", ходы.Select(h => h.Предмет + (h.Сдвиг > 0 ? "+" : "-")));

    /// <summary>
    /// The last character of each token gives the direction, and anything other than '+' reads as
    /// -1. For example, "лего-" gives ("лего", -1).
    /// </summary>
    public static List<(string Предмет, int Сдвиг)> Разбор(string запись)
        => запись.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                 .Select(т => (Предмет: т[..^1], Сдвиг: т[^1] == '+' ? +1 : -1))
                 .ToList();
}
