using Avalonia.Threading;
using System.Diagnostics;

namespace CybeRio.App.Views;

/// <summary>Лёгкое движение полос и столбиков: без него анализ просыпается «за раз». Общий ход: пуск
/// заводит таймер, он сам стопорится на последнем кадре.</summary>
public sealed class ХодАнимации
{
    /// <summary>
    /// Duration is in milliseconds: a run takes 450 ms from start to the final frame.
    /// </summary>
    private Avalonia.Visual _хозяин; private const double Длительность = 450; /// <summary>Ход анимации:
    /// один раз определяет человек в настройках, все графики движутся одним и тем же.</summary>
    public static bool Разрешена { get; set; }
    
    /// <summary>Можно ли сейчас: глобальный предел настройки плюс свой переключатель полки.</summary>
    public static bool Можно => Разрешена && Включена;

    private DispatcherTimer? _таймер; private readonly Stopwatch _часы;

    /// <summary>Доля хода: 0 — начало, 1 — как должно стоять.</summary>
    public double Доля { get; private set; }
    
    /// <summary>Идёт ли сейчас ход: пока нет, графику нечего пересчитывать.</summary>
    public bool Идёт => Доля < 1;

    /// <summary>
    /// The fraction starts at 1, so until the first start everything is drawn at its final values.
    /// </summary>
    public ХодАнимации(Avalonia.Visual хозяин) { _хозяин = хозяин; _часы = new Stopwatch(); Доля = 1; }

    public void Пуск()
    {
        // When animation is off, jump straight to the final state and never create the timer.
        if (!Можно) { Доля = 1; return; }
        Доля = 0;
        _часы.Restart();
        // The timer is created once and reused; a restart only resets the clock, so a run in
        // progress starts over from zero.
        _таймер ??= new DispatcherTimer(TimeSpan.FromMilliseconds(15), DispatcherPriority.Render, (_, _) => Шаг());
        _таймер.Start();
        _хозяин.InvalidateVisual();
    }

    private void Шаг()
    {
        // Progress is measured from elapsed time, not counted ticks, so skipped frames do not
        // stretch the run.
        var t = _часы.Elapsed.TotalMilliseconds / Длительность;
        if (t >= 1) { Доля = 1; _таймер?.Stop(); }
        else Доля = 1 - Math.Pow(1 - t, 3);
        _хозяин.InvalidateVisual();
    }

    public double Между(double было, double стало) => было + (стало - было) * Доля;

    /// <summary>Снимок: показанные сейчас высоты полос по ключам. Со второго раза графики начинают с них,
    /// а не возвращаются к нулю: полоска от прошлого числа выросла или села по месту.</summary>
    public static Dictionary<string, double[]> Снимок<Т>(IEnumerable<Т>? данные, Func<Т, string> ключ, Func<Т, double[]> значения, Dictionary<string, double[]> прежний, ХодАнимации ход)
    {
        var сейчас = new Dictionary<string, double[]>();
        if (данные is null) return сейчас;
        foreach (var е in данные)
        {
            var стало = значения(е);
            var было = прежний.GetValueOrDefault(ключ(е));
            var шаг = new double[стало.Length];
            for (var i = 0; i < стало.Length; i++)
                шаг[i] = ход.Между(было != null && i < было.Length ? было[i] : 0, стало[i]);
            сейчас[ключ(е)] = шаг;
        }

        return сейчас;
    }

    /// <summary>Свой переключатель полки поверх глобального предела.</summary>
    public static bool Включена { get; set; } = true;
}
