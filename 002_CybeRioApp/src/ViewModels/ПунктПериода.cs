/*
 * Period choice pairing a display name with a function turning one date into a start and end date.
 */
using System;

namespace CybeRio.App.ViewModels;

public sealed record ПунктПериода(string Название, Func<DateOnly, (DateOnly С, DateOnly По)> Границы)
{
    /// <summary>
    /// The text form is only the name, leaving out the function.
    /// </summary>
    public override string ToString()
    {
        return Название;
    }
}
