namespace CybeRio.Головоломка;

/// <summary>Игровое поле: предметы + грамматика правил</summary>
public sealed class Поле
{
    public readonly Тема Тема;
    public readonly Уровень Уровень;
    public List<Предмет> Предметы { get; private set; } = [];
    public Правила Правила { get; private set; }
    public bool Победа { get; private set; }
    public int Ходов => _история.Count;

    /// <summary>История для отмены: снимки предметов до хода</summary>
    private readonly Stack<List<Предмет>> _история = [];

    /// <summary>Пары предметов, поменявшихся клетками за ход</summary>
    private List<(Предмет, Предмет)> _встречи = [];

    /// <summary>«Я», которые после шага делят клетку с другим предметом нужной роли</summary>
    private List<Предмет> _задели = [];

    public Поле(Тема тема, Уровень уровень)
    {
        Тема = тема;
        Уровень = уровень;
        Предметы = Собрать(тема, уровень);
        Правила = Грамматика.Разобрать(тема, Предметы);
    }

    /// <summary>Расставить предметы и слова по клеткам карты</summary>
    public static List<Предмет> Собрать(Тема т, Уровень lv)
    {
        var a = new List<Предмет>();
        var id = 0;
        var рельсы = lv.НаправленияНаПоле().ToDictionary(d => (d.X, d.Y), d => Тема.Курсы[d.На]);
        for (var y = 0; y < lv.Карта.Count; y++)
        {
            for (var x = 0; x < lv.Карта[y].Length; x++)
            {
                var букв = lv.Карта[y][x];
                if (!т.БукваПредмет.TryGetValue(букв, out var имя)) continue;
                var (dx, dy) = Тема.Курсы.TryGetValue(букв, out var c)
                    ? c
                    : (рельсы.TryGetValue((x, y), out var дз) ? дз : (1, 0));
                a.Add(new Предмет { Id = id++, Слово = false, Имя = имя, X = x, Y = y, Dx = dx, Dy = dy });
            }
        }
        foreach (var (текст, x, y) in lv.СловаНаПоле())
            a.Add(new Предмет { Id = id++, Слово = true, Имя = текст, X = x, Y = y });
        return a;
    }

    // ---- Доступ к предметам с нужной ролью ----
    public bool Есть(Предмет o, string роль) => Правила.Есть(o, роль);
    public IEnumerable<Предмет> Все(string роль) => Предметы.Where(q => Есть(q, роль));
    /// <summary>Сам кот (не слово)</summary>
    public Предмет? Кот => Предметы.FirstOrDefault(q => !q.Слово && q.Имя == "кот");
    /// <summary>Роли, по которым вид рисует предметы. Спит — кот, который «Я»: сидит и отзывается на ходы</summary>
    public const string Я = "Я", Провал = "Провал", Груз = "Груз", Лёд = "Лёд", Спит = "Я";

    /// <summary>На что упрётся: толкаемые и обратимые уходят, остальное стоит</summary>
    bool Толкаемый(Предмет q) => q.Слово || Есть(q, "Груз") || Есть(q, "Прицеп");

    /// <summary>Шаг предмета и всего, что на его пути. false — стена или не пустить.
    /// идут — кого толкнём; сдвигаем их по разу и лишь тогда, когда пускают всех</summary>
    bool Шагнуть(Предмет o, int dx, int dy, Событие ev, HashSet<Предмет>? идут = null)
    {
        int tx = o.X + dx, ty = o.Y + dy;
        if (tx < 0 || ty < 0 || tx >= Тема.Поле.Ширина || ty >= Тема.Поле.Высота) return false;
        var на = Предметы.Where(q => !ReferenceEquals(q, o) && q.X == tx && q.Y == ty).ToList();
        foreach (var q in на)
        {
            if (Толкаемый(q)) continue;
            if (Есть(q, "Стоп")) return false;
            if (Есть(q, "Пост") && !Есть(o, "Допуск")) { if (!o.Слово) ev.Замок = (o.Имя, q.Id); return false; }
        }
        var все = идут ?? [];
        if (!все.Add(o)) return true;
        foreach (var q in на.Where(Толкаемый)) if (!Шагнуть(q, dx, dy, ev, все)) return false;
        if (идут is null) foreach (var q in все) { q.X += dx; q.Y += dy; }
        return true;
    }

    /// <summary>Тянем за собоой всё, что стояло в клетке, с которой ушли</summary>
    void Потянуть(int fromX, int fromY, int dx, int dy, HashSet<Предмет> moved, Событие ev)
    {
        int bx = fromX - dx, by = fromY - dy;
        var тащим = Предметы.Where(q => q.X == bx && q.Y == by && !moved.Contains(q) && Есть(q, "Прицеп")).ToList();
        foreach (var q in тащим)
            if (Шагнуть(q, dx, dy, ev))
            {
                moved.Add(q);
                if (dx != 0) q.Лицо = dx;
                Потянуть(bx, by, dx, dy, moved, ev);
            }
    }

    /// <summary>Лёд: скользит, пока не упрётся в преграду. Идём с выпуклой кромки</summary>
    void Скользить(Dictionary<Предмет, (int, int)> pos0, Событие ev)
    {
        var предметы = Предметы
            .Where(o => pos0.TryGetValue(o, out var p0) && (p0.Item1 != o.X || p0.Item2 != o.Y))
            .Select(o => (o, dx: Math.Sign(o.X - pos0[o].Item1), dy: Math.Sign(o.Y - pos0[o].Item2)))
            .OrderByDescending(m => m.dx * m.o.X + m.dy * m.o.Y);
        foreach (var (o, dx, dy) in предметы.ToList())
        {
            bool s = false;
            while (Предметы.Any(q => !ReferenceEquals(q, o) && q.X == o.X && q.Y == o.Y && Есть(q, "Лёд")))
            {
                int tx = o.X + dx, ty = o.Y + dy;
                if (tx < 0 || ty < 0 || tx >= Тема.Поле.Ширина || ty >= Тема.Поле.Высота) break;
                var на = Предметы.Where(q => !ReferenceEquals(q, o) && q.X == tx && q.Y == ty).ToList();
                if (на.Any(q => Толкаемый(q) || Есть(q, "Стоп") || (Есть(q, "Пост") && !Есть(o, "Допуск")))) break;
                o.X = tx;
                o.Y = ty;
                s = true;
                if (на.Any(q => !Есть(q, "Лёд"))) break;
            }
            if (s) ev.Скользнули.Add(o.Id);
        }
    }

    /// <summary>Лужа топит всё, что с ней в одной клетке, и уходит сама. Возвращает утонувшие</summary>
    List<Предмет> Утопить()
    {
        var gone = new HashSet<Предмет>();
        foreach (var гр in Предметы.GroupBy(o => (o.X, o.Y)))
        {
            var в = гр.ToList();
            if (в.Count <= 1) continue;
            if (в.Any(q => Есть(q, "Топь")))
            {
                foreach (var o in в) gone.Add(o);
            }
        }
        Предметы = Предметы.Where(o => !gone.Contains(o)).ToList();
        return [.. gone];
    }

    /// <summary>Поглощается, если наткнулся на то, что может погубить. Возвращает погибших</summary>
    List<Предмет> Погубить()
    {
        var gone = Предметы.Where(y => Есть(y, "Я") && (_задели.Contains(y)
            || Предметы.Any(q => q.X == y.X && q.Y == y.Y && Есть(q, "Провал"))
            || Встретил(y, "Провал"))).ToList();
        Предметы = Предметы.Where(o => !gone.Contains(o)).ToList();
        return gone;
    }

    bool Встретил(Предмет y, string роль) =>
        _встречи.Any(p => (ReferenceEquals(p.Item1, y) && Есть(p.Item2, роль) && Предметы.Contains(p.Item2))
            || (ReferenceEquals(p.Item2, y) && Есть(p.Item1, роль) && Предметы.Contains(p.Item1)));

    /// <summary>Каждый предмет — какие роли у него сейчас, по его имени</summary>
    Dictionary<int, List<string>> РолиВсех()
    {
        var a = new Dictionary<int, List<string>>();
        foreach (var o in Предметы)
            if (!o.Слово) a[o.Id] = Тема.ВсеРоли.Where(p => Есть(o, p)).ToList();
        return a;
    }

    /// <summary>Сделать срез. Возвращает событие, за которым смотрит рисовальщик</summary>
    public Событие Ход(int dx, int dy)
    {
        var ev = new Событие { Dx = dx, Dy = dy, Ждать = dx == 0 && dy == 0 };
        if (Победа) return ev;
        var снимок = Предметы.Select(o => o.Копия()).ToList();
        var было = new HashSet<string>(Правила.Тексты);
        var словаДо = РолиВсех();
        var pos0 = Предметы.ToDictionary(o => o, o => (o.X, o.Y));
        var управляемые = Все("Я").ToList();
        var задели = new HashSet<Предмет>();

        // 1. Игрок (YOU)
        var подталкивают = new HashSet<Предмет>();
        if (!ev.Ждать)
            foreach (var o in управляемые)
            {
                if (подталкивают.Contains(o)) { задели.Add(o); continue; }
                int ox = o.X, oy = o.Y;
                if (Шагнуть(o, dx, dy, ev))
                {
                    задели.Add(o);
                    подталкивают.Add(o);
                    if (dx != 0) o.Лицо = dx;
                    Потянуть(ox, oy, dx, dy, подталкивают, ev);
                }
                else ev.Упёрлись.Add(o.Id);
            }
        ev.Сдвинулись = задели.Count > 0;
        Скользить(pos0, ev);

        _задели = Все("Я").Where(y => Предметы.Any(q => !ReferenceEquals(q, y) && q.X == y.X && q.Y == y.Y && Есть(q, "Провал"))).ToList();

        // 2. Мотор шагает по своей стрелке, а упёршись — разворачивается
        var позЯ = Предметы.ToDictionary(o => o, o => (o.X, o.Y));
        var подталкиваемые = new HashSet<Предмет>();
        foreach (var o in Все("Мотор").ToList())
        {
            int sdx = o.Dx, sdy = o.Dy, mx = o.X, my = o.Y;
            if (Шагнуть(o, sdx, sdy, ev)) Потянуть(mx, my, sdx, sdy, подталкиваемые, ev);
            else // упёрся — идёт назад
            {
                o.Dx = -sdx; o.Dy = -sdy; // кувырок на месте
                if (Шагнуть(o, -sdx, -sdy, ev)) Потянуть(mx, my, -sdx, -sdy, подталкиваемые, ev);
            }
        }

        Скользить(позЯ, ev);

        // 4. Встречи: двое сдвинутых поменялись клетками
        var нижние = Предметы.Where(o => pos0[o] != (o.X, o.Y)).ToList();
        _встречи = [];
        for (int i = 0; i < нижние.Count; i++)
            for (int j = i + 1; j < нижние.Count; j++)
            {
                var a = нижние[i]; var b = нижние[j];
                var (ax, ay) = pos0[a];
                if (ax != b.X || ay != b.Y) continue;
                if (pos0[b] != (a.X, a.Y)) continue;
                _встречи.Add((a, b));
            }

        Правила = Грамматика.Разобрать(Тема, Предметы);
        // 5. Превращения: ПРЕДМЕТ ЕСТЬ ИМЯ — каждый предмет, который был этим прозвищем, превращается
        if (Правила.ЕстьПревращения)
        {
            var ещё = new List<Предмет>();
            int newId = Предметы.Max(o => o.Id) + 1;
            foreach (var o in Предметы)
            {
                if (o.Слово) continue;
                var цели = Правила.Превращения(o.Имя);
                if (цели.Count == 0) continue;
                ev.Превращения.Add((o.Id, o.Имя, цели[0]));
                o.Имя = цели[0];
                foreach (var имя in цели.Skip(1))
                    ещё.Add(new Предмет { Id = newId++, Имя = имя, X = o.X, Y = o.Y, Лицо = o.Лицо, Dx = o.Dx, Dy = o.Dy });
            }
            Предметы.AddRange(ещё);
            Правила = Грамматика.Разобрать(Тема, Предметы);
        }
        if (!Предметы.Select(o => (o.Id, o.Имя, o.X, o.Y, o.Dx, o.Dy)).SequenceEqual(снимок.Select(o => (o.Id, o.Имя, o.X, o.Y, o.Dx, o.Dy)))) _история.Push(снимок);
        ev.Утонули = Утопить();
        ev.Погибли = Погубить();
        Правила = Грамматика.Разобрать(Тема, Предметы);
        var стало = new HashSet<string>(Правила.Тексты);
        ev.Новые = стало.Where(t => !было.Contains(t)).ToList();
        ev.Пропавшие = было.Where(t => !стало.Contains(t)).ToList();

        // Кому из предметов за ход добавились или убавились роли
        var словаПосле = РолиВсех();
        foreach (var (id, now) in словаПосле)
            if (словаДо.TryGetValue(id, out var was))
            {
                var ещё = now.Where(p => !was.Contains(p)).ToList();
                var ушли = was.Where(p => !now.Contains(p)).ToList();
                if (ещё.Count > 0 || ушли.Count > 0)
                {
                    var o = Предметы.First(q => q.Id == id);
                    ev.Следствия.Add(new Следствие(id, o.X, o.Y, ещё, ушли));
                }
            }

        // GOAL
        var наЯ = Все("Я").ToList();
        foreach (var o in наЯ)
            if (задели.Contains(o))
                foreach (var q in Предметы.Where(q => !ReferenceEquals(q, o) && Есть(q, "Пост") && q.X == o.X && q.Y == o.Y)) ev.Прошли.Add(q.Id);
        // Никто не сдвинулся, а перед кем-то из «Я» стоит преграда
        ev.Затор = !ev.Сдвинулись && управляемые.Any(y => Предметы.Any(q => q.X == y.X + dx && q.Y == y.Y + dy && !q.Слово && Есть(q, "Стоп") && !Есть(q, "Груз")));

        ev.НиктоНеЯ = наЯ.Count == 0;
        Победа = наЯ.Any(y => Предметы.Any(q => !ReferenceEquals(q, y) && q.X == y.X && q.Y == y.Y && Есть(q, "Победа")) || Встретил(y, "Победа"));
        ev.Победа = Победа;
        return ev;
    }

    // ---- Отмена хода (undo) ----

    public bool МожноОтменить => _история.Count > 0;

    /// <summary>Отменить последний ход: вернуть предметы в позицию до хода и пересобрать правила</summary>
    public void Отменить()
    {
        if (_история.Count == 0) return;
        Предметы = _история.Pop();
        Победа = false;
        _встречи = [];
        Правила = Грамматика.Разобрать(Тема, Предметы);
    }

    /// <summary>«Заново»: вернуть предметы в стартовую позицию уровня. Текущая доска уходит в историю, так что отменить можно и его</summary>
    public void Заново()
    {
        _история.Push(Предметы.Select(o => o.Копия()).ToList());
        Предметы = Собрать(Тема, Уровень);
        Победа = false;
        _встречи = [];
        Правила = Грамматика.Разобрать(Тема, Предметы);
    }

    /// <summary>Снимок состояния для тестов и отладки: одна строка со всеми предметами — имя, клетка и направление</summary>
    public string Снимок() =>
        string.Join("|", Предметы.Select(o => $"{(o.Слово ? "w" : "o")} {o.Имя} {o.X} {o.Y}"
            + (o.Слово ? "" : $" {o.Dx} {o.Dy}"))
            .OrderBy(s => s, StringComparer.Ordinal));

    /// <summary>Собрать одну строку о событии хода</summary>
    public string? Сообщение(Событие ev, ref bool словаТонулиУже)
    {
        var т = Тема;
        var c = Уровень;
        var словаТонут = ev.Утонули.Where(q => q.Слово || !т.Предметы.TryGetValue(q.Имя, out var о) || !о.Лужа).ToList();
        if (ev.Победа) return c.Победа + т.Сообщение("пройдена");
        if (ev.Погибли.Any(q => q.Имя == "кот")) return т.Сообщение("минусКот");
        if (словаТонут.Any(q => !q.Слово && q.Имя == "кот")) return т.Сообщение("утонулКот");
        if (ev.Погибли.Count > 0 && !ev.Погибли.Any(q => q.Имя == "кот")) return т.Сообщение("минусСебя");
        if (ev.НиктоНеЯ && ev.Превращения.Any(p => p.Было == "кот" && p.Следы != "кот")) return т.Сообщение("котПревратился");
        if (ev.НиктоНеЯ) return т.Сообщение("никтоНеЯ");
        if (словаТонут.FirstOrDefault(q => q.Слово) is { } слово) { var s = т.Сообщение("словоУтонуло", null, null, слово.Имя) + (словаТонулиУже ? "" : т.Сообщение("словаТонут")); словаТонулиУже = true; return s; }
        if (словаТонут.FirstOrDefault(q => !q.Слово) is { } предмет) return т.Сообщение("утонулПредмет", null, null, т.Предметы[предмет.Имя].Слово);
        if (ev.Замок is (var имя, _))
        {
            if (имя == "кот" && Предметы.Any(q => !q.Слово && q.Имя != "кот" && Есть(q, "Допуск"))) return т.Сообщение("замокДругой");
            return т.Сообщение("замок", т.Кого(имя));
        }
        if (ev.Затор) return т.Сообщение("упёрлись");
        if (Кот is { } co && ev.Скользнули.Contains(co.Id) && ev.Новые.Count == 0 && ev.Пропавшие.Count == 0) return т.Сообщение("скользко");
        if (ev.Новые.Count > 0) return c.Пояснения?.TryGetValue(ev.Новые[0], out var по) == true ? по : т.Сообщение("заработало", null, ev.Новые[0]);
        if (ev.Пропавшие.Count > 0) return т.Сообщение("разорвано", null, ev.Пропавшие[0]);
        if (!ev.Сдвинулись && !ev.Ждать) return т.Сообщение("неПройти");
        return null;
    }
}

#if ПОВТОР
// Повтор: в сборке запись Следствие из Следствие.cs
public readonly record struct Следствие(int Id, int X, int Y, List<string> Прибыло, List<string> Убыло);
#endif
