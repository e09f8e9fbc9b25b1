using System.Globalization;

namespace CybeRio.Core;

/// <summary>Сумма в минорных единицах (копейках): целое число, сравнимое и переводимое в long и обратно.</summary>
public readonly record struct Копейки(long Значение) : IComparable<Копейки>
{
    /// <summary>Копейки как число.</summary>
    public static implicit operator long(Копейки копейки) => копейки.Значение;

    /// <summary>Число как копейки.</summary>
    public static implicit operator Копейки(long значение) => new(значение);

    /// <inheritdoc/>
    public int CompareTo(Копейки другие) => Значение.CompareTo(другие.Значение);

    /// <inheritdoc/>
    public override string ToString() => Значение.ToString(CultureInfo.InvariantCulture);
}
