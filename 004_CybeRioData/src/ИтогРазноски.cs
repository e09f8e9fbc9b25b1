namespace CybeRio.Data;

/// <summary>Что получилось, когда письмо разложили по дорожкам.</summary>
public sealed record ИтогРазноски(
    int Веток, int Статей, int Товаров, int Счетов, int Спорных)
{
    /// <summary>
    /// Disputed items are excluded from the total; only the four sorted lanes count.
    /// </summary>
    public int Всего => Веток + Статей + Товаров + Счетов;
}
