namespace CybeRio.Data;

/// <summary>
/// Ряд точек остатка счёта. В <c>БезЦены</c> — подписи операций, на которые остаток не посчитался.
/// </summary>
public sealed record РядОстатков(List<ТочкаОстатка> Точки, List<string> БезЦены, long Было = 0);
