namespace CybeRio.Data.Засев;

/// <summary>Часть засева новой базы: базовый набор, раздел или демо-данные.</summary>
public interface IВкладчикЗасева
{
    /// <summary>Имя для журнала засева.</summary>
    string Имя { get; }

    /// <summary>Кладёт свою часть в базу через контекст засева.</summary>
    void Засеять(КонтекстЗасева к);
}
