/*
 * Models the word-gluing puzzle. ПолеСклейки holds its own copies of the labels and the list of
 * sold words. Ход slides one label until something blocks it, then glues the row that label ends
 * in: a segment spelling an unsold order word is sold and removed, or else, with traps on, a
 * segment spelling a trap word fuses into one wide label. РешательСклейки searches breadth-first
 * over copies of the field, keyed by Ключ.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

// Склейка слов.
//
// Блоки со словами толкают по полю до упора; стоящие в ряд одиночные блоки склеиваются в слово;
// склеенное слово из заказа продаётся, а слово-ловушка сливается в один широкий ярлык.

// Ярлык: склеенное (или одиночное) слово на участке пола.
public sealed class ЯрлыкСклейки
{
   [JsonPropertyName("id")]
   public string Id { get; set; } = "";
   [JsonPropertyName("текст")]
   public string Текст { get; set; } = "";
   [JsonPropertyName("x")]
   public int X { get; set; }
   [JsonPropertyName("y")]
   public int Y { get; set; }
   // Ширина участка пола (в клетках); склеенная ловушкой фраза занимает участок одним ярлыком.
   [JsonIgnore]
   public int W { get; set; } = 1;

   public ЯрлыкСклейки Копия() =>
      new() { Id = Id, Текст = Текст, X = X, Y = Y, W = W };
}

public sealed class КомнатаСклейки
{
   [JsonPropertyName("карта")]
   public List<string> Карта { get; set; } = new();
   [JsonPropertyName("заказ")]
   public List<string> Заказ { get; set; } = new();
   [JsonPropertyName("ловушки")]
   public List<string> Ловушки { get; set; } = new();
   [JsonPropertyName("ярлыки")]
   public List<ЯрлыкСклейки> Ярлыки { get; set; } = new();
   [JsonPropertyName("кот")]
   public int[] Кот { get; set; }
   [JsonPropertyName("загадки")]
   public Dictionary<string, string> Загадки { get; set; }

   /// <summary>
   /// Width is taken from the first row only; an empty map gives 0 by 0, and Стена then treats
   /// every cell as a wall.
   /// </summary>
   public int Ширина => Карта.Count > 0 ? Карта[0].Length : 0;
   public int Высота => Карта.Count;
}

// Событие хода.
public sealed class СобытиеСклейки
{
   public string Шаг;          // id сдвинутого ярлыка
   public int N = 0;           // насколько сдвинулся
   public string Продано;      // проданное слово
   public string Лишнее;       // слово в ловушке
   public int X, Y;
}

// Текущее состояние поля; та же модель служит и поиску решения, и отображению.
public sealed class ПолеСклейки
{
   public readonly КомнатаСклейки Комната;
   private readonly IReadOnlyDictionary<string, string[]> _словарь;
   public List<ЯрлыкСклейки> Ярлыки { get; private set; }
   public List<string> Продано { get; private set; } = new();
   /// <summary>
   /// When false, Склеить ignores trap words, so chains that sell nothing stay as separate labels.
   /// </summary>
   public bool Ловушки { get; set; } = true;

   private readonly Stack<Снимок> _история = new();

   public ПолеСклейки(КомнатаСклейки комната,
      IReadOnlyDictionary<string, string[]> словарь)
   {
      Комната = комната;
      _словарь = словарь;
      // Labels are copied, so moves never change the room's own list; W is not serialized, so
      // every loaded label starts one cell wide.
      Ярлыки = комната.Ярлыки.Select(я => я.Копия()).ToList();
   }

   public ЯрлыкСклейки Ярлык(string id) => Ярлыки.FirstOrDefault(я => я.Id == id);
   public int Ходов => _история.Count;
   public int Ширина => Комната.Ширина;
   public int Высота => Комната.Высота;
   /// <summary>
   /// An empty order counts as already won.
   /// </summary>
   public bool Победа => Комната.Заказ.All(Продано.Contains);
   public bool МожноОтменить => _история.Count > 0;

   /// <summary>
   /// Cells outside the map count as walls, so every slide stops at the edge.
   /// </summary>
   public bool Стена(int x, int y) =>
      x < 0 || y < 0 || x >= Ширина || y >= Высота || Комната.Карта[y][x] == '#';

   /// <summary>
   /// A wide label covers cells X through X+W-1 of its row; кроме lets a moving label ignore
   /// itself.
   /// </summary>
   public ЯрлыкСклейки Кто(int x, int y, ЯрлыкСклейки кроме = null) =>
      Ярлыки.FirstOrDefault(я =>!ReferenceEquals(я, кроме)
         && я.Y == y && я.X <= x && x < я.X + я.W);

   private bool Свободно(ЯрлыкСклейки я, int x, int y)
   {
      for (int k = 0; k < я.W; k++)
         if (Стена(x + k, y) || Кто(x + k, y, я) is not null) return false;
      return true;
   }

   // Возвращает события хода (null если ящику некуда) и попутно склеивает.
   public List<СобытиеСклейки> Ход(string id, int dx, int dy)
   {
      var я = Ярлык(id);
      if (я is null || Победа) return null;
      // The snapshot is taken before sliding but pushed only if the label moved, so a blocked move
      // leaves no undo entry.
      var с = СнятьСнимок();
      int n = 0;
      // The label moves one cell at a time while all its cells are free: a label at x=2 moving
      // right toward a wall at x=6 stops at x=5 with n=3. Only single labels glue afterwards.
      while (Свободно(я, я.X + dx, я.Y + dy))
      {
         я.X += dx; я.Y += dy; n++;
      }
      if (n == 0) return null;

      var события = new List<СобытиеСклейки> { new() { Шаг = id, N = n } };
      if (я.W == 1) события.AddRange(Склеить(я));
      _история.Push(с);
      return события;
   }

   private List<СобытиеСклейки> Склеить(ЯрлыкСклейки я)
   {
      // Цепь одиночных блоков в ряду, начиная с крайнего левого.
      int x0 = я.X;
      while (Кто(x0 - 1, я.Y) is { W: 1 }) x0--;
      // The chain starts at the leftmost single label touching я and runs right until a gap, wall
      // or wide label, so a wide label splits a row into separate chains.
      var цепь = new List<ЯрлыкСклейки>();
      for (int x = x0; Кто(x, я.Y) is { W: 1 } т; x++) цепь.Add(т);
      var тексты = цепь.Select(т => т.Текст).ToList();

      // Продаётся первое же подходящее слово из заказа
      foreach (string слово in Комната.Заказ)
      {
         // Order words are tried in list order, and at most one word is sold per move.
         if (Продано.Contains(слово)) continue;
         var место = Участок(слово);
         if (место is null) continue;
         Ярлыки = Ярлыки.Where(о => !место.Contains(о)).ToList();
         Продано.Add(слово);
         return new List<СобытиеСклейки> { new() { Продано = слово, X = место[0].X, Y = я.Y } };
      }
      if (Ловушки)
         foreach (string слово in Комната.Ловушки)
         {
            var место = Участок(слово);
            if (место is null) continue;
            Ярлыки = Ярлыки.Where(о => !место.Contains(о)).ToList();
            // The fused label joins the segment's ids with "+" and takes the segment length as its
            // width: ids a, b, c become "a+b+c" with W = 3.
            Ярлыки.Add(new ЯрлыкСклейки
            {
               Id = string.Join("+", место.Select(т => т.Id)), Текст = слово,
               X = место[0].X, Y = я.Y, W = место.Count
            });
            return new List<СобытиеСклейки> { new() { Лишнее = слово, X = место[0].X, Y = я.Y } };
         }
      return new List<СобытиеСклейки>();

      // Участок цепи, на котором по словарю читается слово
      List<ЯрлыкСклейки> Участок(string слово)
      {
         // A word missing from the dictionary never matches. Otherwise its spelling, a sequence of
         // block texts, is tried at each start i: texts [А, Б, В] with spelling [Б, В] match at
         // i=1, returning the second and third labels, which need not include the moved one.
         if (!_словарь.TryGetValue(слово, out var спр)) return null;
         for (int i = 0; i + спр.Length <= тексты.Count; i++)
            if (тексты.Skip(i).Take(спр.Length).SequenceEqual(спр)) return цепь.GetRange(i, спр.Length);
         return null;
      }
   }

   private Снимок СнятьСнимок() => new(
      Ярлыки.Select(я => я.Копия()).ToList(), new List<string>(Продано));

   private void Восстановить(Снимок с)
   {
      Ярлыки = с.Ярлыки.Select(я => я.Копия()).ToList();
      Продано = new List<string>(с.Продано);
   }

   public bool Отменить()
   {
      if (_история.Count == 0) return false;
      Восстановить(_история.Pop());
      return true;
   }

   public void Заново()
   {
      // Restart pushes the current state first, so it can be undone and it counts toward Ходов.
      _история.Push(СнятьСнимок());
      Ярлыки = Комната.Ярлыки.Select(я => я.Копия()).ToList();
      Продано = new List<string>();
   }

   // Ключ состояния для поиска (порядок ярлыков не важен)
   public string Ключ() =>
      string.Join(";", Ярлыки.Select(я => $"{я.Текст}@{я.X},{я.Y},{я.W}").OrderBy(s => s, StringComparer.Ordinal)) +
      "|" + string.Join(",", Продано.OrderBy(s => s, StringComparer.Ordinal));

   /// <summary>
   /// Carries labels, sold words and the trap flag but starts with an empty history.
   /// </summary>
   public ПолеСклейки Копия() => new(Комната, _словарь)
   {
      Ловушки = Ловушки,
      Ярлыки = Ярлыки.Select(я => я.Копия()).ToList(),
      Продано = new List<string>(Продано)
   };

   // Снимок для отмены ходов
   private sealed record Снимок(List<ЯрлыкСклейки> Ярлыки, List<string> Продано);
}

public static class РешательСклейки
{
   private static readonly (int dx, int dy)[] Стороны = { (-1, 0), (1, 0), (0, -1), (0, 1) };

   // BFS по (положения блоков, заказ) с запоминанием ходов. null → не найдено за лимит.
   public static (List<(string id, int dx, int dy)> ходы, int посещено)
      Решить(КомнатаСклейки комната, IReadOnlyDictionary<string, string[]> словарь,
         int предел = 400_000, bool ловушки = true)
   {
      var начало = new ПолеСклейки(комната, словарь) { Ловушки = ловушки };
      string начальный = начало.Ключ();
      // Maps each reached state key to its parent key and the move that first reached it; the
      // start maps to null, which ends path reconstruction.
      var пришёл = new Dictionary<string, (string родитель, string шаг, int dx, int dy)?>
      {
         [начальный] = null
      };
      var очередь = new Queue<ПолеСклейки>();
      очередь.Enqueue(начало);

      while (очередь.Count > 0)
      {
         var пол = очередь.Dequeue();
         string текущий = пол.Ключ();
         // Each move is tried on a fresh copy, so the dequeued state stays unchanged for the other
         // moves.
         foreach (var я in пол.Ярлыки.ToList())
            foreach (var (dx, dy) in Стороны)
            {
               var копия = пол.Копия();
               if (копия.Ход(я.Id, dx, dy) is null) continue;
               string ключ = копия.Ключ();
               if (пришёл.ContainsKey(ключ)) continue;
               пришёл[ключ] = (текущий, я.Id, dx, dy);
               // Victory is checked as states are generated, and states are expanded level by
               // level, so the first win found uses the fewest moves.
               if (копия.Победа)
               {
                  var ходы = new List<(string, int, int)>();
                  string к = ключ;
                  while (пришёл[к] is var п && п.HasValue)
                  {
                     ходы.Add((п.Value.шаг, п.Value.dx, п.Value.dy));
                     к = п.Value.родитель;
                  }
                  ходы.Reverse();
                  return (ходы, пришёл.Count);
               }

               очередь.Enqueue(копия);
               // Checked after each new state: once more than предел keys are known, the search
               // returns no moves along with the count.
               if (пришёл.Count > предел) return (null, пришёл.Count);
            }
      }

      return (null, пришёл.Count);
   }

   /// <summary>
   /// Writes each move as an id followed by an arrow: ("a", 1, 0) and ("b", 0, -1) give "a→ b↑".
   /// </summary>
   public static string Запись(IEnumerable<(string id, int dx, int dy)> ходы) =>
      string.Join(" ", ходы.Select(h => $"{h.id}{Стрелка(h.dx, h.dy)}"));

   public static string Стрелка(int dx, int dy) => dx switch
   {
      > 0 => "→",
      < 0 => "←",
      _ => dy < 0 ? "↑" : "↓",
   };
}
