namespace CybeRio.Data;

/// <summary>
/// Расхождение измерений меры: <b>один смысл — два числа</b> — заявленное и фактическое.
/// </summary>
public sealed record РасхождениеСмысла(
    Guid Ид,
    string Название,
    double Заявлено,
    double НаДеле)
{
    /// <summary>Разница: насколько дело отличается от заявки. Ноль — без расхождения.</summary>
    public double Разница => НаДеле - Заявлено;
}
