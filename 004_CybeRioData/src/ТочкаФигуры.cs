namespace CybeRio.Data;

/// <summary>Точка на плоскости фигурки.</summary>
public readonly record struct ТочкаФигуры(double X, double Y)
{
    public double Удаление => Math.Sqrt(X * X + Y * Y);
}

/// <summary>
/// Фигурка «смыслов»: вершины правильного n-угольника, точка множества, пятно неразнесённого и ступень лупы.
/// Координаты вершин округляются до 12 знаков (так вместо −1,23·10⁻¹⁶ получается 0).
/// </summary>
public sealed record ФигураСмыслов(
    IReadOnlyList<ТочкаФигуры> Вершины,
    ТочкаФигуры? Точка,
    IReadOnlyList<ТочкаФигуры> Пятно,
    double ДоляНеразнесённого,
    int Лупа)
{
    /// <summary>Фигура есть, если вершин не меньше двух.</summary>
    public bool Есть => Вершины.Count >= 2;

    /// <summary>Вершины фигуры на единичном круге, с 12 знаками округления: для двух — (−1, 0) и (1, 0), для трёх и больше первая углом вверх (φ = −π/2 + i·2π/n).</summary>
    public static IReadOnlyList<ТочкаФигуры> ВершиныНа(int n)
    {
        if (n < 2) return [];
        if (n == 2) return [new ТочкаФигуры(-1, 0), new ТочкаФигуры(1, 0)];
        var всё = new ТочкаФигуры[n];
        for (var i = 0; i < n; i++)
        {
            // Starting at −π/2 puts vertex 0 straight up; for n = 4 the vertices are (0, −1), (1,
            // 0), (0, 1), (−1, 0).
            var φ = -Math.PI / 2 + i * 2 * Math.PI / n;
            // Rounding to 12 places turns cos(−π/2) ≈ 6·10⁻¹⁷ into exactly 0.
            всё[i] = new ТочкаФигуры(Math.Round(Math.Cos(φ), 12), Math.Round(Math.Sin(φ), 12));
        }
        return всё;
    }

    /// <summary>Ступень лупы по удалению от центра: 1 — не ближе 0,26, 2 — в кольце [0,16; 0,26), 3 — ближе 0,16.</summary>
    public static int ЛупаДо(double удаление) => удаление < 0.16 ? 3 : удаление < 0.26 ? 2 : 1;

    /// <summary>Фигурка смыслов множества из сумм: `суммы` — по одной на вершину, `неразнесено` — сумма без смысла (U) в копейках.</summary>
    public static ФигураСмыслов Построить(IReadOnlyList<long> суммы, long неразнесено)
    {
        var всё = ВершиныНа(суммы.Count);
        // Negative amounts count as zero, both here and in the per-vertex weights, so the point
        // stays inside the polygon.
        var u = (double)Math.Max(0, неразнесено);
        var вс = суммы.Sum(с => (double)Math.Max(0, с));
        var знамен = вс + u;
        if (всё.Count < 2)
            return new ФигураСмыслов(всё, null, [], знамен > 0 ? u / знамен : 1, 1);

        // Точка множества — вершины, взвешенные долями сумм; при нуле итога точки нет.
        ТочкаФигуры? точка = null;
        var x = 0d;
        var y = 0d;
        if (вс > 0)
        {
            for (var i = 0; i < всё.Count; i++)
            {
                // Weights sum to 1, so the point is a convex mix of vertices; sums 3 and 1 on two
                // vertices give x = 0.75·(−1) + 0.25·1 = −0.5.
                var доля = Math.Max(0, суммы[i]) / вс;
                x += доля * всё[i].X;
                y += доля * всё[i].Y;
            }
            точка = new ТочкаФигуры(x, y);
        }

        // Пятно: каждая вершина, смешанная с точкой множества в долях разнесённого и неразнесённого.
        if (знамен <= 0)
            return new ФигураСмыслов(всё, null, всё, 1, 1); // пусто вообще: вершины вместо множества

        var доляА = вс / знамен;
        var доляU = u / знамен;
        // Each blob vertex is (1−u)·point + u·vertex; with u = 0.5 and the point at the center,
        // the blob is the polygon at half size.
        var пятно = всё.Select(в => new ТочкаФигуры(x * доляА + доляU * в.X, y * доляА + доляU * в.Y)).ToList();
        // With no unassigned money the blob is empty and only the point's distance sets the zoom.
        var макс = доляU > 0 ? пятно.Max(п => п.Удаление) : 0d;
        // The farther of point and blob decides the zoom step; without a point the zoom stays at
        // 1.
        var лупа = точка is { } т ? ЛупаДо(Math.Max(т.Удаление, макс)) : 1;
        return new ФигураСмыслов(всё, точка, доляU > 0 ? пятно : [], доляU, лупа);
    }
}
