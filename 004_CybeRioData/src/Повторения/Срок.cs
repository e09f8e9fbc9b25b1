using CybeRio.Core;

namespace CybeRio.Data.Повторения;

/// <summary>
/// Один срок повторения с суммой и состоянием.
/// </summary>
public sealed record Срок(
    DateOnly Дата,
    Guid ПовторениеИд,
    string Название,
    ВидОперации Вид,
    string Что,
    long Сумма,
    int Знаков, string Единица,
    bool СуммаУточняется,
    bool ЭтоСценарий,
    int Записей,
    long? УйдётВБазовой,
    long? ПридётВБазовой,
    Guid? ОперацияИд,
    СостояниеСрока Состояние );

/// <summary>
/// Сводка прошлых сумм по повторению.
/// </summary>
public sealed record ИсторияПовторения(
    int Всего,
    IReadOnlyList<(DateOnly Месяц, long Уйдёт)> Последние,
    long? ГодНазад, long? Сейчас,
    int Знаков, string Единица );
