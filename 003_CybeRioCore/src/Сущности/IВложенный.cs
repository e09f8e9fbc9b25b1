namespace CybeRio.Core.Сущности;

/// <inheritdoc/>
public interface IВложенный : IСПорядком
{
    /// <summary>Родитель пути.</summary>
    Guid? РодительИд { get; set; }

    /// <summary>Ревизия состава группы (UTC).</summary>
    DateTime? ГруппаРевизияUtc { get; set; }
}
