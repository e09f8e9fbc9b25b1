using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Счёт вклада в сводке: срок (дата окончания), ставка и остаток. Бессрочные счета имеют
/// <see cref="Окончание"/> = <c>null</c>.
/// </summary>
/// <param name="Ид">Идентификатор счёта.</param>
/// <param name="Название">Название счёта.</param>
/// <param name="Банк">Кредитная организация.</param>
/// <param name="Окончание">Дата окончания; пустая у счетов без заданного срока.</param>
/// <param name="СтавкаСотых">Ставка в сотых долях процента (6,5% = 650); пустая, если не задана.</param>
/// <param name="СтавкаИзНазвания">Ставка взята из названия счёта.</param>
/// <param name="Остаток">Остаток в сотых единицы хранения.</param>
/// <param name="Единица">Валюта хранения остатка.</param>
/// <param name="Знаков">Знаков после запятой в представлении остатка.</param>
/// <param name="ВБазовой">Остаток в базовой валюте, если валюта хранения другая.</param>
/// <param name="Архивный">Счёт архивный.</param>
/// <param name="Портфель">Брокерский счёт.</param>
public sealed record СчётВклада(
    Guid Ид,
    string Название,
    string Банк,
    DateOnly? Окончание,
    int? СтавкаСотых,
    bool СтавкаИзНазвания,
    long Остаток,
    string Единица,
    int Знаков,
    long? ВБазовой,
    bool Архивный,
    bool Портфель);

/// <summary>
/// Предложение по вкладу: прежние и новые банк и срок.
/// </summary>
public sealed record ПредложениеВклада(
    Guid Ид,
    string Название,
    string? БылБанк,
    string? Банк,
    DateOnly? БылоОкончание,
    DateOnly? Окончание)
{
    /// <summary>Банка не было, а теперь он задан.</summary>
    public bool МеняетБанк => БылБанк is null && Банк is not null;

    /// <summary>Изменился срок предложения.</summary>
    public bool МеняетСрок => БылоОкончание != Окончание;
}

/// <summary>
/// Срез вкладов на дату сводки.
/// </summary>
/// <param name="Порог">Порог даты окончания.</param>
/// <param name="Банки">Банки для выпадающего списка.</param>
/// <param name="Вклады">Счета вкладов.</param>
/// <param name="БезБанка">Счета, не привязанные к банку.</param>
/// <param name="Брокерские">Брокерские счета.</param>
/// <param name="Предложений">Число предложений.</param>
public sealed record СводкаВкладов(
    long Порог,
    IReadOnlyList<БанкВкладов> Банки,
    IReadOnlyList<СчётВклада> Вклады,
    IReadOnlyList<СчётВклада> БезБанка,
    IReadOnlyList<СчётВклада> Брокерские,
    int Предложений);
