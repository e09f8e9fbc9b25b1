namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Одна загрузка выписки/расчета отчета — чтобы ее можно было отменить целиком.
/// </summary>
public sealed record ЗагрузкаИмпорта(
    Guid Ид,
    DateTime КогдаUtc,
    string Что,
    string Откуда,
    IReadOnlyList<Guid> Записи,
    DateTime? ОтмененаUtc = null,
    IReadOnlyList<Guid>? Счета = null,
    IReadOnlyList<Guid>? Сверки = null);

/// <summary>
/// Состояние загрузки для списка: сколько ее записей осталось и сколько из них правили.
/// </summary>
public sealed record СостояниеЗагрузки(
    ЗагрузкаИмпорта Загрузка,
    int Осталось,
    int Правили,
    IReadOnlyList<string> Счета,
    int СЧеком = 0,
    IReadOnlyList<string>? ДругиеСчета = null);

/// <summary>
/// Что вернула ЗагрузкиИмпорта.Отменить.
/// </summary>
public sealed record ИтогОтменыЗагрузки(
    int Записей,
    int Счетов,
    int Сверок,
    IReadOnlyList<string> ОставленыСчета,
    int ОстатковСохранено = 0);
