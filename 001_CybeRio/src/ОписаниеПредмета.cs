using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

// Описание предмета: один объект в комнате.
public sealed class ОписаниеПредмета
{
    [JsonPropertyName("кого")] public string Кого { get; set; }
    [JsonPropertyName("стена")] public bool Стена { get; set; }
    [JsonPropertyName("лужа")] public bool Лужа { get; set; }
    [JsonPropertyName("поворот")] public bool Поворот { get; set; }
    // Буквы и слово на предмете: какую букву показывает эта фигурка
    // и какое слово стоит в комнате. "" — не буквенный предмет.
    [JsonPropertyName("слово")] public string Слово { get; set; } = "";
    [JsonPropertyName("буква")] public string Буква { get; set; } = "";
}

// Поздравление: с какой долей уже выполненных задач эта надпись выпадает.
public sealed class Поздравление
{
    [JsonPropertyName("доля")] public double Доля { get; set; }
    [JsonPropertyName("текст")] public string Текст { get; set; } = "";
}

// Этаж игры в перечислении комнат.
public sealed class Этаж
{
    [JsonPropertyName("номер")] public int Номер { get; set; }
    [JsonPropertyName("название")] public string Название { get; set; } = "";
    [JsonPropertyName("пометка")] public string Пометка { get; set; } = "";
}

// Слой картинки.
public sealed class Слой
{
    [JsonPropertyName("f")] public string F { get; set; }
    [JsonPropertyName("d")] public string D { get; set; } = "";
    [JsonPropertyName("s")] public string S { get; set; }
    [JsonPropertyName("w")] public double W { get; set; } = 2;
    [JsonPropertyName("метка")] public string Метка { get; set; }
}

// Рисунок предмета: список слоёв.
public sealed class Рисунок
{
    [JsonPropertyName("растянуть")] public bool Растянуть { get; set; }
    [JsonPropertyName("слои")] public List<Слой> Слои { get; set; } = new();
}

// Описание кота: какие слои держит каждая часть и из каких частей состоит поза.
// Неизвестная поза заменяется позой «сидит».
public sealed class ОписаниеКота
{
    [JsonPropertyName("части")] public Dictionary<string, List<Слой>> Части { get; set; } = new();
    [JsonPropertyName("позы")] public Dictionary<string, List<string>> Позы { get; set; } = new();
    public IEnumerable<Слой> Поза(string имя)
    {
        // An unknown pose falls back to "сидит", and that pose must exist or the lookup throws.
        // Part names without layers are skipped.
        if (!Позы.TryGetValue(имя, out var состав))
            состав = Позы["сидит"];
        foreach (var част in состав)
            if (Части.TryGetValue(част, out var слои))
                foreach (var слой in слои)
                    yield return слой;
    }
}

public sealed class Уровень
{
    [JsonPropertyName("карта")] public List<string> Карта { get; set; } = new();

    // Слова, которые нужно составить, — каждое со своим местом на поле: [слово, x, y].
    [JsonPropertyName("слова")] public List<JsonElement[]> Слова { get; set; } = new();
    public IEnumerable<(string Слово, int X, int Y)> СловаНаПоле()
    {
        // Each entry must hold exactly the word, then x, then y. A non-number in position 1 or 2
        // makes GetInt32 throw.
        return Слова.Select(s => (Слово: s[0].GetString() ?? "", X: s[1].GetInt32(), Y: s[2].GetInt32()));
    }
    // Направления, поставленные перед стартом, — группа [x, y, на], на — R/L/U/D.
    [JsonPropertyName("направления")] public List<JsonElement[]> Направления { get; set; }

    public IEnumerable<(int X, int Y, char На)> НаправленияНаПоле()
    {
        return (Направления ?? new()).Select(s =>
            (X: s[0].GetInt32(), Y: s[1].GetInt32(), На: (s[2].GetString() ?? "R")[0]));
    }

    [JsonPropertyName("пояснения")] public Dictionary<string, string> Пояснения { get; set; }

    [JsonPropertyName("хранилище")] public КомнатаХранилища Хранилище { get; set; }

    [JsonPropertyName("склейка")] public КомнатаСклейки Склейка { get; set; }

    [JsonPropertyName("лесенка")] public КомнатаЛесенки Лесенка { get; set; }

    [JsonPropertyName("наПодумать")] public bool НаПодумать { get; set; }

    [JsonPropertyName("динамическиеСтены")] public bool ДинамическиеСтены { get; set; }
    [JsonPropertyName("безЦелиНеПеребирать")] public bool БезЦелиНеПеребирать { get; set; }

    [JsonPropertyName("здание")] public string Здание { get; set; }
    [JsonPropertyName("id")] public string Id { get; set; } = "";
    [JsonPropertyName("этаж")] public int Этаж { get; set; } = 1;
    [JsonPropertyName("комната")] public string Комната { get; set; } = "";
    [JsonPropertyName("название")] public string Название { get; set; } = "";
    [JsonPropertyName("пометка")] public string Пометка { get; set; } = "";
    [JsonPropertyName("печать")] public string Печать { get; set; } = "";
    [JsonPropertyName("старт")] public string Старт { get; set; } = "";
    [JsonPropertyName("победа")] public string Победа { get; set; } = "";

    [JsonPropertyName("подсказки")] public List<string> Подсказки { get; set; } = new();

    [JsonPropertyName("лучшийПуть")] public int? ЛучшийПуть { get; set; }

    // Три звезды — не хуже лучшего пути, две — не дольше чем на 30 %, иначе одна.
    // Без лучшего пути — одна звезда.
    public static int ЗвёздЗа(int ходов, int? лучший)
    {
        // A missing, zero or negative best path gives one star.
        if (лучший is > 0)
        {
            if (ходов <= лучший) return 3;
            // For example, with a best of 10 the limit is ceil(13) = 13. So 13 moves give two
            // stars and 14 give one. With a best of 7 the limit is ceil(9.1) = 10.
            return ходов <= Math.Ceiling(лучший.Value * 1.3) ? 2 : 1;
        }
        return 1;
    }
    public static List<Уровень> СписокИзJson(string json)
        => JsonSerializer.Deserialize<List<Уровень>>(Тема.БезЗаметок(json), Параметры) ?? new();

    private static readonly JsonSerializerOptions Параметры = new() { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
}

public sealed class ПредметХранилища
{
    [JsonPropertyName("id")] public string Id { get; set; } = "";
    [JsonPropertyName("вид")] public string Вид { get; set; } = "";
    [JsonPropertyName("len")] public int Len { get; set; } = 1;
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }

    [JsonPropertyName("гор")] public bool Гор { get; set; }
    [JsonPropertyName("катится")] public bool Катится { get; set; }
    [JsonPropertyName("тяжёлый")] public bool Тяжёлый { get; set; }
    // Предметы с одним резонансом и той же осью двигаются вместе.
    [JsonPropertyName("резонанс")] public string Резонанс { get; set; }
    // Сцепка: второй предмет не может отойти дальше длины.
    [JsonPropertyName("сцепка")] public СцепкаХранилища Сцепка { get; set; }
    [JsonPropertyName("недоступен")] public bool Недоступен { get; set; }
    // Хрупкий предмет разбивается, когда в него врезается тяжёлый катящийся.
    [JsonPropertyName("хрупкий")] public bool Хрупкий { get; set; }
    [JsonIgnore] public bool Разбит { get; set; }

    public IEnumerable<(int X, int Y)> Клетки()
    {
        for (var i = 0; i < Len; i++)
            yield return (X + (Гор ? i : 0), Y + (Гор ? 0 : i));
    }

    // Клетки такого предмета, если бы он стоял в x, y, — без изменения.
    public IEnumerable<(int X, int Y)> КлеткиПри(int x, int y)
    {
        for (var i = 0; i < Len; i++)
            yield return (x + (Гор ? i : 0), y + (Гор ? 0 : i));
    }

    public ПредметХранилища Копия() => new()
    {
        Id = Id, Вид = Вид, X = X, Y = Y, Гор = Гор, Len = Len,
        Катится = Катится, Тяжёлый = Тяжёлый, Резонанс = Резонанс,
        Сцепка = Сцепка is null ? null : new СцепкаХранилища { С = Сцепка.С, Длина = Сцепка.Длина },
        Недоступен = Недоступен, Хрупкий = Хрупкий, Разбит = Разбит,
    };
}

public sealed class СцепкаХранилища
{
    [JsonPropertyName("с")] public string С { get; set; } = "";
    [JsonPropertyName("длина")] public int Длина { get; set; }
}

public sealed class КомнатаХранилища
{
    [JsonPropertyName("ширина")] public int Ширина { get; set; }
    [JsonPropertyName("высота")] public int Высота { get; set; }
    [JsonPropertyName("выход")] public int[] Выход { get; set; } = new int[2];
    // Стекло: клетки, которые под тяжёлым предметом становятся дырами.
    [JsonPropertyName("стекло")] public List<int[]> Стекло { get; set; }
    [JsonPropertyName("предметы")] public List<ПредметХранилища> Предметы { get; set; } = new();
}

// Одно событие после хода — что и куда передвинулось (для анимации).
public sealed class СобытиеХранилища
{
    public string Что;        // id предмета
    public int Шагов;
    public bool Тянут;        // сцепка: передвинут второй предмет вслед
    public string Разбил;     // id хрупкого предмета, в который ударил тяжёлый
    public (int X, int Y)? Стекло; // клетка стекла, ставшая дырой
    public bool Звон => Стекло is not null; // стекло проломилось
}

// Состояние комнаты. Ход применяет все правила и возвращает список событий для анимации; null — ход не удался.
public sealed class ПолеХранилища
{
    public readonly КомнатаХранилища Комната;
    public List<ПредметХранилища> Предметы { get; private set; }
    public HashSet<(int X, int Y)> Дыры { get; private set; } = new();
    public HashSet<(int X, int Y)> Стекло { get; private set; }
    public bool Победа { get; private set; }
    public int Ширина => Комната.Ширина;
    public int Высота => Комната.Высота;
    public (int X, int Y) Выход => (Комната.Выход[0], Комната.Выход[1]);
    public int Ходов => _история.Count;

    private readonly Stack<Снимок> _история = new();

    public ПолеХранилища(КомнатаХранилища комната)
    {
        Комната = комната;
        // Items are copied so that moves never change the room description, which Заново reads
        // again.
        Предметы = комната.Предметы.Select(p => p.Копия()).ToList();
        Стекло = (комната.Стекло ?? new()).Select(c => (c[0], c[1])).ToHashSet();
    }

    public ПредметХранилища Предмет(string id) => Предметы.FirstOrDefault(p => p.Id == id);

    // Что стоит в клетке: предмет, «дыра», «стена» или null — сначала стены, потом дыры, потом предметы.
    public object Занято(int x, int y, ПредметХранилища кроме)
    {
        // Any cell outside the field counts as a wall, so items can never leave except a cart onto
        // the exit.
        if (x < 0 || y < 0 || x >= Ширина || y >= Высота) return "стена";
        if (Дыры.Contains((x, y))) return "дыра";
        foreach (var p in Предметы)
            if (p != кроме && !p.Разбит && p.Клетки().Any(c => c.X == x && c.Y == y))
                return p;
        return null;
    }

    private bool Свободно(ПредметХранилища p, int d)
    {
        var x0 = p.X + (p.Гор ? d : 0);
        var y0 = p.Y + (p.Гор ? 0 : d);
        foreach (var (x, y) in p.КлеткиПри(x0, y0))
        {
            // The exit cell is skipped for a cart even when it lies outside the field or is
            // occupied. This is how a cart can leave onto an exit placed on the border.
            if (p.Вид == "тележка" && x == Выход.X && y == Выход.Y) continue; // на цели — можно встать
            if (Занято(x, y, p) is not null) return false;
        }
        return true;
    }

    private bool Шаг(ПредметХранилища p, int d)
    {
        if (!Свободно(p, d)) return false;
        if (p.Гор) p.X += d; else p.Y += d;
        return true;
    }

    public bool УЦели(ПредметХранилища p)
        => p.Вид == "тележка" && p.Клетки().Any(c => c.X == Выход.X && c.Y == Выход.Y);

    private static int Расстояние(ПредметХранилища p, ПредметХранилища q)
    {
        // For two items on the same axis, only the coordinate along that axis is compared.
        if (p.Гор && q.Гор) return Math.Abs(p.X - q.X);
        if (!p.Гор && !q.Гор) return Math.Abs(p.Y - q.Y);
        return Math.Abs(p.X - q.X) + Math.Abs(p.Y - q.Y); // разные линии не бывает, но пусть будет
    }

    // ход: список событий для анимации или null, если ход не удался
    public List<СобытиеХранилища> Ход(string id, int d)
    {
        if (Победа) return null;
        var снимок = СнятьСнимок();
        var главный = Предметы.First(p => p.Id == id);
        // This returns before any change, so the snapshot taken above is simply dropped.
        if (главный.Недоступен) return null;

        // предметы с тем же резонансом и той же осью двигаются вместе
        var двигаются = главный.Резонанс is null
            ? new List<ПредметХранилища> { главный }
            : Предметы.Where(p => p.Резонанс == главный.Резонанс && p.Гор == главный.Гор).ToList();

        var хода = false;
        var события = new List<СобытиеХранилища>();
        foreach (var p in двигаются)
        {
            if (p.Разбит) continue;
            var прошёл = 0;
            // At least one step is always tried. A rolling item keeps going until it is blocked
            // or, if it is a cart, until it covers the exit.
            do { if (!Шаг(p, d)) break; прошёл++; } while (p.Катится && !УЦели(p));
            if (прошёл > 0) { хода = true; события.Add(new СобытиеХранилища { Что = p.Id, Шагов = прошёл }); }
            // тяжёлый, проехавший не один шаг, бьёт всё хрупкое перед собой
            if (прошёл >= 2 && p.Катится && p.Тяжёлый)
                foreach (var (x, y) in p.КлеткиПри(p.X + (p.Гор ? d : 0), p.Y + (p.Гор ? 0 : d)))
                    if (Занято(x, y, p) is ПредметХранилища за && за.Хрупкий)
                    {
                        // A broken item stays in the list, so indices stay aligned with snapshots.
                        // Занято ignores it, which frees its cells.
                        за.Разбит = true;
                        события.Add(new СобытиеХранилища { Разбил = за.Id });
                    }
        }
        // If nothing moved, nothing has changed yet, because breaking needs a roll of 2 or more
        // steps.
        if (!хода) return null;
        // сцепки: товарищ должен быть не дальше длины
        foreach (var p in Предметы)
        {
            if (p.Сцепка is null) continue;
            var друг = Предметы.FirstOrDefault(o => o.Id == p.Сцепка.С);
            if (друг is null) continue;
            var страхов = 0;
            // Each linked pair gets at most 20 pulls per move. After that the loop gives up, even
            // if the distance is still over Длина.
            while (Расстояние(p, друг) > p.Сцепка.Длина && страхов++ < 20)
            {
                // If p was among the items moved this turn, its partner is dragged. Otherwise p
                // itself is pulled toward the partner one step at a time.
                var тянут = двигаются.Contains(p) ? друг : p;
                var к = тянут == p ? друг : p;
                var к2 = тянут.Гор ? Math.Sign(к.X - тянут.X) : Math.Sign(к.Y - тянут.Y);
                // A pull that is blocked, or that has no direction along the puller's axis, undoes
                // the whole move through the snapshot. Nothing is pushed to history, and null is
                // returned.
                if (к2 == 0 || !Шаг(тянут, к2)) { Восстановить(снимок); return null; }
                события.Add(new СобытиеХранилища { Что = тянут.Id, Шагов = 1, Тянут = true });
            }
        }
        // стекло под тяжёлым предметом проламывается и становится дырой
        foreach (var p in Предметы)
            if (p.Тяжёлый)
                foreach (var c in p.Клетки())
                    if (Стекло.Remove(c))
                    {
                        Дыры.Add(c);
                        события.Add(new СобытиеХранилища { Стекло = c });
                    }

        // History is pushed only for a move that succeeds. Ходов counts these entries.
        _история.Push(снимок);
        // Any cart standing on the exit wins, not only the one that was moved.
        if (УЦели(главный) || Предметы.Any(p => p.Вид == "тележка" && УЦели(p))) Победа = true;
        return события;
    }

    private Снимок СнятьСнимок() => new(
        Предметы.Select(p => (p.X, p.Y, p.Разбит)).ToList(), new(Дыры), new(Стекло));

    private void Восстановить(Снимок с)
    {
        // Restoring matches snapshot entries to items by index. This relies on Предметы keeping
        // the same order and count, which holds because restart rebuilds it from the room in the
        // same order.
        for (var i = 0; i < Предметы.Count; i++)
        {
            Предметы[i].X = с.Предметы[i].X; Предметы[i].Y = с.Предметы[i].Y; Предметы[i].Разбит = с.Предметы[i].Разбит;
        }
        // Restoring always clears victory, since a snapshot is taken only while victory is false.
        Дыры = new(с.Дыры); Стекло = new(с.Стекло); Победа = false;
    }

    public bool МожноОтменить => _история.Count > 0;
    public bool Отменить()
    {
        if (_история.Count == 0) return false;
        Восстановить(_история.Pop());
        return true;
    }

    public void Заново()
    {
        // Restart is pushed as an undoable step, so it also increases Ходов.
        _история.Push(СнятьСнимок());
        var сначала = new ПолеХранилища(Комната);
        Предметы = сначала.Предметы; Стекло = сначала.Стекло; Дыры = new(); Победа = false;
    }

    // ключ позиции для перебора (поиск решения)
    public string Ключ() => string.Join(";", Предметы.Select(p => $"{p.X},{p.Y}{(p.Разбит ? "x" : "")}"))
        + "|" + string.Join(";", Дыры.Select(c => $"{c.X},{c.Y}").OrderBy(s => s, StringComparer.Ordinal));

    // полная копия поля без истории ходов
    public ПолеХранилища Копия()
    {
        // The constructor builds fresh items from the room, and they are then replaced with copies
        // of the current state. History starts empty, so the copy cannot undo.
        var п = new ПолеХранилища(Комната) { Предметы = Предметы.Select(p => p.Копия()).ToList(), Стекло = new(Стекло), Дыры = new(Дыры), Победа = Победа };
        return п;
    }

    // снимок поля до хода: предметы, дыры, стекло
    private sealed record Снимок(List<(int X, int Y, bool Разбит)> Предметы, HashSet<(int X, int Y)> Дыры, HashSet<(int X, int Y)> Стекло);
}
