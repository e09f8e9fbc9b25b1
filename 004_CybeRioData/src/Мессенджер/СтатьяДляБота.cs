namespace CybeRio.Data.Мессенджер;

/// <summary>Статья дохода/расхода для ИИ (id + Название + почему — обоснование).</summary>
public sealed record СтатьяДляБота(Guid Ид, string Название, string Почему);

/// <summary>Счёт для ИИ (id + Название).</summary>
public sealed record СчётДляБота(Guid Ид, string Название);
