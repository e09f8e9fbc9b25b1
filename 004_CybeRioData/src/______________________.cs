using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Bound to the finance database context passed through the primary constructor.
/// </summary>
public sealed class СлужбаПокупок(КонтекстБазы база)
{
}
