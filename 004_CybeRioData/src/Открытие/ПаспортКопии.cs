namespace CybeRio.Data.Открытие;

/// <summary>
/// Паспорт резервной копии базы.
/// </summary>
/// <param name="ИмяБазы">Имя базы.</param>
/// <param name="ВерсияСхемы">Версия схемы базы.</param>
/// <param name="ВерсияПрограммы">Версия программы.</param>
/// <param name="Снята">Время снятия копии.</param>
/// <param name="ОперацийВБазе">Число операций в базе.</param>
/// <param name="Устройство">Устройство, на котором снята копия.</param>
public sealed record ПаспортКопии(string ИмяБазы, int ВерсияСхемы, string ВерсияПрограммы,
    DateTimeOffset Снята, long ОперацийВБазе, string Устройство);
