using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Одна запись для отдачи человеку, разбирающему очередь.</summary>
public sealed record ЗаписьДляЗанятия(
    Guid Ид, DateOnly Дата, long Сумма, string Счёт, string Кто, string Примечание, bool Похожа);
