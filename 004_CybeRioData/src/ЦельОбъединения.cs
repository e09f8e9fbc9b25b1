namespace CybeRio.Data;

/// <summary>Справочник, с которым можно объединить: его Ид и подпись для человека.</summary>
public sealed record ЦельОбъединения(Guid Ид, string Подпись);
