/*
 * Answers a single-date query by reusing the multi-date lookup.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаТоваров
{
    /// <summary>
    /// Wraps the date in a one-element collection, then reads back that date's entry.
    /// </summary>
    public long ВТовареНаДату(DateOnly дата) => ВТовареПоДатам([дата])[дата];
}
