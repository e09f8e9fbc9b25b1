namespace CybeRio.Core.Сущности;

/// <summary>Запись со своим порядком показа и названием.</summary>
public interface IСПорядком
{
    /// <summary>Идентификатор записи.</summary>
    Guid Ид { get; set; }

    /// <summary>Порядок показа.</summary>
    int Порядок { get; set; }

    /// <summary>Название.</summary>
    string Название { get; set; }
}

/// <summary>Запись дерева: родитель, путь от корня, порядок и название.</summary>
public interface IДерево
{
    /// <summary>Родитель пути.</summary>
    Guid? РодительИд { get; set; }

    /// <summary>Путь от корня.</summary>
    string Путь { get; set; }

    /// <summary>Порядок среди соседей.</summary>
    int Порядок { get; set; }

    /// <summary>Название.</summary>
    string Название { get; set; }
}
