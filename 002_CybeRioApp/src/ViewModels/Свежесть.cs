namespace CybeRio.App.ViewModels;

/// <summary>
/// Клеймо свежести для разового просчёта: версия данных и день.
/// Снимок считается заново только когда клеймо уехало или изменились параметры.
/// </summary>
/// <remarks>
/// ВерсияДанных — монотонный счётчик любой записи в базу (СессияБазы.ВерсияДанных).
/// Дата — локальный сегодняшний день без времени; в полночь клеймо уезжает само.
/// </remarks>
public sealed class Свежесть
{
    private readonly CybeRio.Data.Открытие.СессияБазы _сессия;

    /// <summary>
    /// Null means nothing has been computed yet, or it was reset.
    /// </summary>
    private (Ключ Клеймо, object? Параметры)? _посчитано;

    public Свежесть(CybeRio.Data.Открытие.СессияБазы сессия)
    {
        _сессия = сессия;
    }

    /// <summary>
    /// Локальный сегодняшний день, берётся заново при каждом обращении.
    /// </summary>
    private static DateOnly Сегодня => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Клеймо на момент начала просчёта.
    /// </summary>
    public Ключ Начать() => new(_сессия.ВерсияДанных, Сегодня);

    /// <summary>
    /// Свежо ли посчитанное: клеймо совпадает с текущим и параметры те же.
    /// </summary>
    public bool Свежо(object? параметры = null)
    {
        // Parameters are compared with object.Equals, so they need value equality (records,
        // strings, boxed numbers). Null matches only null.
        if (_посчитано is { } п && п.Клеймо.Версия == _сессия.ВерсияДанных && п.Клеймо.День == Сегодня)
            return object.Equals(п.Параметры, параметры);
        return false;
    }

    /// <summary>
    /// Запоминает клеймо и параметры законченного просчёта.
    /// </summary>
    public void Посчитано(Ключ ключ, object? параметры = null) => _посчитано = (ключ, параметры);

    /// <summary>
    /// Забывает посчитанное, следующий вызов <see cref="Свежо"/> вернёт false.
    /// </summary>
    public void Сбросить() => _посчитано = null;

    /// <summary>
    /// Выполняет собственную запись и оставляет свежими те части, что были свежи до неё.
    /// </summary>
    /// <remarks>
    /// Клеймо переносится на новую версию только если запись сдвинула версию ровно
    /// на ожидаемое число шагов: на один, когда <paramref name="пишет"/>, иначе ни на один.
    /// Иначе в базу писал ещё кто-то, и клейма остаются как есть.
    /// </remarks>
    /// <param name="сессия">Сессия базы, чья версия данных отслеживается.</param>
    /// <param name="пишет">Пишет ли запись в базу.</param>
    /// <param name="запись">Сама запись.</param>
    /// <param name="части">Все расчёты, касающиеся записанного.</param>
    public static void ЗаписатьСвоё(CybeRio.Data.Открытие.СессияБазы сессия, bool пишет, Action запись,
        params Свежесть[] части)
    {
        var до = сессия.ВерсияДанных;
        // Only parts whose stamp matched the version before the write are carried forward. A part
        // that was already stale stays stale. The day is not checked here, so a stale day is still
        // caught by Свежо.
        var свежие = части.Where(ч => ч._посчитано is { } п && п.Клеймо.Версия == до).ToList();

        запись();

        var после = сессия.ВерсияДанных;
        // For example, with the version at 41 and пишет true, it must end at 42. If it ends at 43,
        // someone else also wrote, so no stamp moves and the next Свежо call returns false.
        if (после - до != (пишет ? 1 : 0))
            return;

        foreach (var ч in свежие)
        {
            if (ч._посчитано is not { } п) continue;
            // Checked again because запись may itself reset or restamp a part. Only a stamp still
            // at the old version is moved.
            if (п.Клеймо.Версия == до)
                ч._посчитано = (п.Клеймо with { Версия = после }, п.Параметры);
        }
    }

    /// <summary>
    /// Клеймо: версия данных и день.
    /// </summary>
    public readonly record struct Ключ(long Версия, DateOnly День);
}
