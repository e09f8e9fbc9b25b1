using System.IO.Compression;
using System.Text.Json;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Позиция чека: название как в чеке, цена, количество и общая сумма (цена и сумма —
/// в минорных единицах валюты); дополнительно ИНН поставщика, мера, скидка и признак долга
/// за прошлые покупки.</summary>
public sealed record ПозицияЧека(string Название, long Цена, decimal Количество, long Сумма)
{
    /// <summary>ИНН поставщика; если нет — пустая строка.</summary>
    public string ИннПоставщика { get; init; } = string.Empty;

    /// <summary>Мера количества; если нет — пустая строка.</summary>
    public string Мера { get; init; } = string.Empty;

    /// <summary>Скидка в сотых процента; null — скидки нет.</summary>
    public int? СкидкаСотых { get; init; }

    /// <summary>Долг за прошлые покупки; нет — false.</summary>
    public bool ДолгПрошлых { get; init; }
}
