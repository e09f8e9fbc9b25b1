namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Решение по одному разобранному чеку: что с ним решили и, если он связан с записью, — с какой.
/// </summary>
public sealed record РешениеПоЧеку(
    РазобранныйЧек Чек,
    СудьбаЧека Судьба,
    Guid? ЗаписьИд,
    string Подпись,
    DateOnly? ДатаЗаписи = null,
    string? МагазинЗаписи = null,
    string? МагазинЧека = null,
    bool ПараОтклонена = false,
    IReadOnlyCollection<Guid>? ОтклонённыеЗаписи = null,
    bool ВыбраноРукой = false);
