using System;

namespace CybeRio.Data;

/// <summary>
/// Счёт, который теоретически можно отправить в архив.
/// </summary>
public sealed record КандидатВАрхив(
    Guid Ид,
    string Название,
    string Где,
    Guid ЕдиницаИд,
    long Остаток,
    DateOnly? ПоследняяЗапись,
    int Записей,
    DateOnly Заведён,
    bool ПоУмолчанию,
    bool ИзПереноса = false);
