namespace CybeRio.Data.Настройки;

/// <summary>Семена гаммы — цвета, по которым построено всё остальное.</summary>
public sealed record СеменаГаммы(string Акцент, string Фон, string Расход)
{
    /// <summary>Привычная тёплая гамма.</summary>
    public static СеменаГаммы Тёплые { get; } = new("#2C5F4F", "#EDE8DF", "#9E3B2A");

    /// <summary>Яркая гамма.</summary>
    public static СеменаГаммы Яркие { get; } = new("#0063B1", "#EEF1F5", "#C8102E");

    /// <summary>Строка вида #RRGGBB.</summary>
    public static bool ЭтоЦвет(string? s)
        => s is { Length: 7 } && s[0] == '#' && s.Skip(1).All(Uri.IsHexDigit);

    /// <summary>Все три семени — цвета вида #RRGGBB.</summary>
    public bool Годные => ЭтоЦвет(Акцент) && ЭтоЦвет(Фон) && ЭтоЦвет(Расход);

    /// <summary>Привести семена в порядок: годный цвет в верхнем регистре, негодный — из тёплой гаммы.</summary>
    public static СеменаГаммы Выправить(string? акцент, string? фон, string? расход)
        => new(ЭтоЦвет(акцент) ? акцент!.ToUpperInvariant() : Тёплые.Акцент,
               ЭтоЦвет(фон) ? фон!.ToUpperInvariant() : Тёплые.Фон,
               ЭтоЦвет(расход) ? расход!.ToUpperInvariant() : Тёплые.Расход);
}
