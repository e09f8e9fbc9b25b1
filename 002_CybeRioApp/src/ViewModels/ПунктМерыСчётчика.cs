namespace CybeRio.App.ViewModels;

/// <summary>Пункт выбора меры учётного счётчика по котельному справочнику (диалог).</summary>
/// <param name="Ид">Ид записи справочника <c>MER</c>; <c>null</c> — пустой пункт.</param>
/// <param name="Название">Короткий код-название, например <c>кВт*ч</c>.</param>
/// <param name="Обозначение">Стандартное обозначение единицы, например <c>кВт·ч</c>; <c>null</c> — обозначения нет.</param>
public sealed record ПунктМерыСчётчика(
    System.Guid? Ид,
    string Название,
    string? Обозначение)
{
    /// <summary>Приглашение ввести новую запись справочника.</summary>
    public bool Приглашение { get; init; }

    /// <summary>Для приглашения: короткое название новой меры.</summary>
    public string ЗавестиНазвание { get; init; }

    /// <summary>Для приглашения: знаковость новой меры.</summary>
    public int ЗавестиЗнаков { get; init; }
}
