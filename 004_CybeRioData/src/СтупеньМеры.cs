namespace CybeRio.Data;

/// <summary>
/// Одна ступень меры трат.
/// </summary>
public sealed record СтупеньМеры(int Номер, СмыслМеры Смысл, long Траты, bool КакЖили);

/// <summary>Смысл ступени: как она называется.</summary>
public sealed record СмыслМеры(System.Guid Ид, string Название, string Цвет, string Значок, long ВМесяц);
