using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Строка поиска: операция (трата или доход) и имя её статьи — плоско, без вложений.</summary>
public sealed record СтрокаПоиска(
    Guid ОперацияИд,
    DateOnly Дата,
    ВидОперации Вид,
    string Имя,
    string? Подробно,
    long Сумма,
    string? Метка);
