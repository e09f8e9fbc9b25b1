namespace CybeRio.Data;

using CybeRio.Core.Сущности;

/// <summary>Покупка — в питомцах и детях общий вид.</summary>
public sealed record НайденнаяПокупка(
    Guid РазбиениеИд,
    Guid ОперацияИд,
    DateOnly Дата,
    string Где,
    string Что,
    long Сумма,
    string СтатьяСейчас,
    Guid КудаСтатьяИд,
    string КудаСтатья,
    string Слово,
    bool ПоМагазину = false);
