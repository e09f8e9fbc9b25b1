namespace CybeRio.Data;
/// <summary>Скорость пробега машины: км в день и когда пробег дойдёт до данного числа км.</summary>
/// <param name="На">Дата точки.</param>
/// <param name="Км">Показание счётчика в той точке.</param>
/// <param name="КмВДень">Средний пробег в день.</param>
public sealed record СкоростьПробега(DateOnly На, long Км, double КмВДень)
{
    /// <summary>Когда пробег дойдёт до <paramref name="км"/> при этой скорости; null, если он уже
    /// пройден, скорость не положительна или ждать больше 3650 дней.</summary>
    public DateOnly? Когда(long км) =>
        км <= Км || КмВДень <= 0 ? null
            : Math.Ceiling((км - Км) / КмВДень) is var дней && !(дней > 3650)
                ? На.AddDays((int)дней)
                : null;
}
