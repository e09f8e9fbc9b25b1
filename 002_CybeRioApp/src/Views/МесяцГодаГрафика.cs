namespace CybeRio.App.Views;

/// <summary>
/// Один столбик графика по месяцам.
/// </summary>
public sealed record МесяцГодаГрафика(
    string Подпись, string Полностью,
    long Значение, long? Факт,
    bool Текущий, bool Будущий,
    string Подсказка,
    bool БезДанных = false,
    long? Было = null,
    bool Нехватка = false);
